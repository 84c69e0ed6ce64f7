// Stand-in for UnityEngine.Resources, AsyncOperation/ResourceRequest (CoreModule) and UnityEngine.SceneManagement: assets by path (JSON master data, placeholders, host-built prefabs) and scene loading through the host's scene table.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal static readonly List<AsyncOperation> pending = new List<AsyncOperation>();
        Action<AsyncOperation> onCompleted;
        internal Func<AsyncOperation, bool> step;
        internal int createdFrame;
        bool done;

        internal AsyncOperation(Func<AsyncOperation, bool> step)
        {
            this.step = step;
            createdFrame = Time.frameCount;
            pending.Add(this);
        }

        public bool isDone => done;
        public float progress { get; internal set; }
        public event Action<AsyncOperation> completed
        {
            add { if (done) value?.Invoke(this); else onCompleted += value; }
            remove { onCompleted -= value; }
        }

        internal void Complete()
        {
            if (done) return;
            progress = 1f;
            done = true;
            var c = onCompleted;
            onCompleted = null;
            try { c?.Invoke(this); }
            catch (Exception ex) { Debug.LogException(ex); }
        }

        internal static void RunPending()
        {
            foreach (var op in pending.ToArray())
            {
                if (op.createdFrame >= Time.frameCount) continue;
                bool finished;
                try { finished = op.step(op); }
                catch (Exception ex) { Debug.LogException(ex); finished = true; }
                if (finished) { pending.Remove(op); op.Complete(); }
            }
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        readonly Func<Object> load;
        Object loaded;
        bool hasLoaded;
        internal ResourceRequest(Func<Object> load) : base(op => { ((ResourceRequest)op).Load(); return true; }) { this.load = load; }
        void Load() { if (!hasLoaded) { hasLoaded = true; loaded = load(); } }
        public Object asset { get { Load(); return loaded; } }
    }

    public static class Resources
    {
        internal static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();
        static readonly Dictionary<string, Type> scriptableTypes = new Dictionary<string, Type>();

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type systemTypeInstance)
        {
            var key = (path, systemTypeInstance);
            if (cache.TryGetValue(key, out var hit) && !hit.isDestroyed) return hit;
            var result = Find(path, systemTypeInstance);
            if (!(result is null)) cache[key] = result;
            return result;
        }
        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
        public static ResourceRequest LoadAsync(string path, Type type) => new ResourceRequest(() => Load(path, type));
        public static AsyncOperation UnloadUnusedAssets()
        {
            // The operation is done before it is returned and unloads nothing, whereas Unity's
            // frees assets that are no longer referenced.
            var op = new AsyncOperation(_ => true);
            AsyncOperation.pending.Remove(op);
            op.Complete();
            return op;
        }

        static Object Find(string path, Type type)
        {
            string root = StandIn.Engine.ResourcesRoot;
            string name = path.Substring(path.LastIndexOf('/') + 1);
            if (type == typeof(Object) && StandIn.Engine.AssetType?.Invoke(path) is Type known) type = known;
            foreach (var ext in new[] { ".json", ".txt" })
            {
                string file = Path.Combine(root, path + ext);
                if (!File.Exists(file)) continue;
                string text = File.ReadAllText(file);
                Type soType = typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(ScriptableObject) ? type : ScriptableType(name);
                if (soType != null && type.IsAssignableFrom(soType))
                {
                    var so = (ScriptableObject)Activator.CreateInstance(soType, true);
                    JsonUtility.FromJsonOverwrite(text, so);
                    so.name = name;
                    World.SendScriptableMessages(so);
                    return so;
                }
                if (type.IsAssignableFrom(typeof(TextAsset))) return new TextAsset(text) { name = name };
            }
            // A sprite or audio clip with no file at the path still comes back as a blank asset
            // here, where Unity's Resources.Load returns null for a missing asset.
            if (type == typeof(Sprite) || type == typeof(AudioClip))
                return StandIn.Engine.CreateBlank(type, name);
            if (type.IsAssignableFrom(typeof(GameObject)) || typeof(Component).IsAssignableFrom(type))
            {
                var provider = StandIn.Engine.PrefabProvider;
                var prefab = provider == null ? null : World.BuildAsset(() => provider(path));
                if (prefab is null) return null;
                if (type.IsInstanceOfType(prefab)) return prefab;
                return prefab.GetComponent(type);
            }
            return null;
        }

        static Type ScriptableType(string name)
        {
            if (scriptableTypes.TryGetValue(name, out var t)) return t;
            t = null;
            foreach (var candidate in StandIn.Engine.AllTypes())
                if (candidate.Name == name && typeof(ScriptableObject).IsAssignableFrom(candidate) && !candidate.IsAbstract) { t = candidate; break; }
            scriptableTypes[name] = t;
            return t;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Only Single exists here; Unity also has Additive.
    /// </summary>
    public enum LoadSceneMode { Single = 0 }

    public struct Scene
    {
        readonly int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }
        public int handle => m_Handle;
        public string name => World.sceneNames.TryGetValue(handle, out var n) ? n : handle == World.DontDestroyScene ? "DontDestroyOnLoad" : null;
        public GameObject[] GetRootGameObjects()
        {
            var roots = new List<GameObject>();
            foreach (var go in World.objects)
                if (!go.isDestroyed && go.sceneHandle == handle && go.transform.parent is null) roots.Add(go);
            return roots.ToArray();
        }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene(World.activeScene);
        /// <summary>
        /// The mode argument is not read: each load unloads the other named scenes, as Single does
        /// in Unity.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) =>
            new AsyncOperation(op =>
            {
                if (op.progress < 0.9f) { op.progress = 0.9f; return false; }
                LoadNow(sceneName);
                return true;
            });

        internal static void LoadNow(string sceneName)
        {
            int handle = ++World.lastScene;
            World.sceneNames[handle] = sceneName;
            World.activeScene = handle;
            foreach (var old in new List<int>(World.sceneNames.Keys))
                if (old != handle)
                {
                    World.UnloadScene(old);
                    World.sceneNames.Remove(old);
                }
            var builder = StandIn.Engine.SceneBuilder;
            if (builder != null) World.Build(() => builder(sceneName));
        }
    }
}
