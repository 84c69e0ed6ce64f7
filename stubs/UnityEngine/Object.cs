// Stand-in for UnityEngine.Object and ScriptableObject (CoreModule): identity, Unity's "destroyed == null", Instantiate (deep clone), Destroy, FindObjectOfType, DontDestroyOnLoad.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        int instanceId = ++lastId;
        string objectName = "";
        internal bool isDestroyed;

        public string name { get => GetName(); set => SetName(value ?? ""); }
        internal virtual string GetName() => objectName;
        internal virtual void SetName(string value) { objectName = value; }
        /// <summary>
        /// IDs here count up from 1 for every new object, clones included, and Reset does not
        /// restart them. Unity gives objects created at runtime negative IDs, so only uniqueness of
        /// IDs matches Unity.
        /// </summary>
        public int GetInstanceID() => instanceId;
        internal void NewIdentity() { instanceId = ++lastId; isDestroyed = false; }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = x is null, yNull = y is null;
            if (xNull && yNull) return true;
            if (yNull) return x.isDestroyed;
            if (xNull) return y.isDestroyed;
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object o) => !(o is null) && !o.isDestroyed;
        public override bool Equals(object other)
        {
            if (other != null && !(other is Object)) return false;
            return this == (Object)other;
        }
        public override int GetHashCode() => instanceId;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static Object Instantiate(Object original) => World.Instantiate(original, null);
        public static Object Instantiate(Object original, Transform parent) => World.Instantiate(original, parent);
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);

        /// <summary>
        /// Unity also offers Destroy(obj, t) with a delay in seconds, while this stub only queues
        /// the object for the next ProcessDestroyQueue.
        /// </summary>
        public static void Destroy(Object obj) => World.QueueDestroy(obj);
        public static void DestroyImmediate(Object obj) => World.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object target) => World.DontDestroyOnLoad(target);
        public static Object FindObjectOfType(Type type) => World.FindObjects(type, true) is var l && l.Count > 0 ? l[0] : null;
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static T[] FindObjectsOfType<T>() where T : Object => World.FindObjects(typeof(T), false).ConvertAll(o => (T)o).ToArray();
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Constructing with new registers the object for FindObjectsOfType but sends no Awake or
        /// OnEnable. Unity instead logs a warning that CreateInstance must be used.
        /// </summary>
        public ScriptableObject() { World.scriptables.Add(new WeakReference<ScriptableObject>(this)); }
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            World.SendScriptableMessages(so);
            return so;
        }
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
    }

    // Internal state of the engine stand-in: object registry, lifecycle messages, destroy queue, cloning.
    internal static class World
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<WeakReference<ScriptableObject>> scriptables = new List<WeakReference<ScriptableObject>>();
        internal static readonly List<GameObject> pendingObjects = new List<GameObject>();
        internal static int pendingDepth, assetDepth;
        internal static GameObject constructing;
        internal const int NoScene = 0, DontDestroyScene = -1;
        internal static int activeScene = 1, lastScene = 1;
        internal static readonly Dictionary<int, string> sceneNames = new Dictionary<int, string> { [1] = "" };

        internal static void Reset()
        {
            foreach (var go in objects.ToArray()) MarkDestroyed(go);
            objects.Clear(); behaviours.Clear(); destroyQueue.Clear(); pendingObjects.Clear(); scriptables.Clear();
            pendingDepth = assetDepth = 0; constructing = null;
            activeScene = lastScene = 1; sceneNames.Clear(); sceneNames[1] = "";
        }

        internal static void Register(GameObject go)
        {
            objects.Add(go);
            if (assetDepth > 0) { go.sceneHandle = NoScene; go.isAsset = true; }
            else go.sceneHandle = activeScene;
            if (pendingDepth > 0 && !go.isAsset) { go.pending = true; pendingObjects.Add(go); }
        }

        internal static bool Live(GameObject go) => !go.isAsset && !go.pending && !go.isDestroyed;

        internal static Component CreateComponent(GameObject go, Type type)
        {
            var prev = constructing;
            constructing = go;
            try { return (Component)Activator.CreateInstance(type, true); }
            finally { constructing = prev; }
        }

        // Runs build with lifecycle messages held back for the objects it creates, then wakes them in creation order.
        internal static T Build<T>(Func<T> build)
        {
            int mark = pendingObjects.Count;
            pendingDepth++;
            try { return build(); }
            finally
            {
                pendingDepth--;
                if (pendingDepth == 0) WakeCreated(mark);
            }
        }

        static void WakeCreated(int mark)
        {
            var created = pendingObjects.GetRange(mark, pendingObjects.Count - mark);
            pendingObjects.RemoveRange(mark, pendingObjects.Count - mark);
            foreach (var go in created) go.pending = false;
            foreach (var go in created)
                if (!go.isDestroyed && go.activeInHierarchy) ActivateSelf(go);
        }

        internal static T BuildAsset<T>(Func<T> build)
        {
            assetDepth++;
            try { return build(); }
            finally { assetDepth--; }
        }

        // ---- lifecycle ----
        internal static void Activate(GameObject go)
        {
            if (!Live(go) || !go.activeInHierarchy) return;
            if (!ActivateSelf(go)) return;
            foreach (var child in go.transform.children.ToArray()) Activate(child.gameObject);
        }

        static bool ActivateSelf(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb) AwakeAndEnable(mb);
                if (go.isDestroyed || !go.activeInHierarchy) return false;
            }
            return true;
        }

        internal static void AwakeAndEnable(MonoBehaviour mb)
        {
            if (mb.isDestroyed) return;
            var go = mb.gameObject;
            if (!mb.awoken)
            {
                mb.awoken = true;
                behaviours.Add(mb);
                Messages.Send(mb, Messages.For(mb).Awake);
                if (mb.isDestroyed || !go.activeInHierarchy) return;
            }
            if (mb.enabled && !mb.enabledNow)
            {
                mb.enabledNow = true;
                Messages.Send(mb, Messages.For(mb).OnEnable);
            }
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb && mb.enabledNow)
                {
                    mb.enabledNow = false;
                    Messages.Send(mb, Messages.For(mb).OnDisable);
                }
            foreach (var child in go.transform.children.ToArray()) Deactivate(child.gameObject);
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            var go = mb.gameObject;
            if (go is null || !Live(go) || !mb.awoken || mb.isDestroyed || !go.activeInHierarchy) return;
            if (mb.enabled && !mb.enabledNow) { mb.enabledNow = true; Messages.Send(mb, Messages.For(mb).OnEnable); }
            else if (!mb.enabled && mb.enabledNow) { mb.enabledNow = false; Messages.Send(mb, Messages.For(mb).OnDisable); }
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            if (!Live(go)) return;
            bool now = go.activeInHierarchy;
            if (!wasActive && now) Activate(go);
            else if (wasActive && !now) Deactivate(go);
        }

        internal static void RunUpdate()
        {
            behaviours.RemoveAll(b => b.isDestroyed);
            var list = behaviours.ToArray();
            foreach (var mb in list)
                if (!mb.started && mb.enabledNow && !mb.isDestroyed)
                {
                    mb.started = true;
                    Messages.Send(mb, Messages.For(mb).Start);
                }
            foreach (var mb in list)
                if (mb.started && mb.enabledNow && !mb.isDestroyed) Messages.Send(mb, Messages.For(mb).Update);
        }

        internal static void RunLateUpdate()
        {
            foreach (var mb in behaviours.ToArray())
                if (mb.started && mb.enabledNow && !mb.isDestroyed) Messages.Send(mb, Messages.For(mb).LateUpdate);
        }

        internal static void SendScriptableMessages(ScriptableObject so)
        {
            var m = Messages.For(so.GetType());
            Messages.Send(so, m.Awake);
            Messages.Send(so, m.OnEnable);
        }

        // ---- destroy ----
        internal static void QueueDestroy(Object obj)
        {
            if (obj is null || obj.isDestroyed || destroyQueue.Exists(o => ReferenceEquals(o, obj))) return;
            destroyQueue.Add(obj);
        }

        internal static void ProcessDestroyQueue()
        {
            var due = destroyQueue.ToArray();
            destroyQueue.Clear();
            foreach (var o in due) DestroyNow(o);
        }

        internal static void DestroyNow(Object o)
        {
            if (o is null || o.isDestroyed) return;
            switch (o)
            {
                case GameObject go:
                    if (Live(go) && go.activeInHierarchy) Deactivate(go);
                    SendDestroy(go);
                    go.transform.parentTransform?.children.Remove(go.transform);
                    go.transform.parentTransform = null;
                    MarkDestroyed(go);
                    objects.RemoveAll(g => g.isDestroyed);
                    break;
                case Transform t:
                    Debug.LogError("Can't destroy Transform component of '" + t.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
                    break;
                case Component c:
                    if (c is MonoBehaviour mb)
                    {
                        if (mb.enabledNow) { mb.enabledNow = false; Messages.Send(mb, Messages.For(mb).OnDisable); }
                        if (mb.awoken) Messages.Send(mb, Messages.For(mb).OnDestroy);
                    }
                    c.gameObject?.components.Remove(c);
                    c.isDestroyed = true;
                    break;
                case ScriptableObject so:
                    var m = Messages.For(so.GetType());
                    Messages.Send(so, m.OnDisable);
                    Messages.Send(so, m.OnDestroy);
                    so.isDestroyed = true;
                    break;
                default:
                    o.isDestroyed = true;
                    break;
            }
        }

        static void SendDestroy(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb && mb.awoken && !mb.isDestroyed) Messages.Send(mb, Messages.For(mb).OnDestroy);
            foreach (var child in go.transform.children.ToArray()) SendDestroy(child.gameObject);
        }

        static void MarkDestroyed(GameObject go)
        {
            go.isDestroyed = true;
            foreach (var c in go.components) c.isDestroyed = true;
            foreach (var child in go.transform.children) MarkDestroyed(child.gameObject);
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go is null) return;
            if (!(go.transform.parent is null))
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            if (!go.isAsset) SetScene(go, DontDestroyScene);
        }

        internal static void SetScene(GameObject go, int scene)
        {
            go.sceneHandle = scene;
            foreach (var child in go.transform.children) SetScene(child.gameObject, scene);
        }

        internal static void UnloadScene(int scene)
        {
            foreach (var go in objects.ToArray())
                if (!go.isDestroyed && go.sceneHandle == scene && go.transform.parent is null) DestroyNow(go);
        }

        internal static List<Object> FindObjects(Type type, bool first)
        {
            var found = new List<Object>();
            foreach (var go in objects.ToArray())
            {
                if (go.isDestroyed || go.isAsset || go.pending || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) { found.Add(go); if (first) return found; }
                foreach (var c in go.components)
                    if (type.IsInstanceOfType(c)) { found.Add(c); if (first) return found; }
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
                foreach (var w in scriptables.ToArray())
                    if (w.TryGetTarget(out var so) && !so.isDestroyed && type.IsInstanceOfType(so)) { found.Add(so); if (first) return found; }
            return found;
        }

        // ---- Instantiate ----
        internal static Object Instantiate(Object original, Transform parent)
        {
            if (original is null || original.isDestroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            switch (original)
            {
                case GameObject go:
                    return CloneGameObject(go, parent, map);
                case Component c:
                    CloneGameObject(c.gameObject, parent, map);
                    return (Object)map[c];
                case ScriptableObject so:
                    var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                    map[so] = copy;
                    CopyFields(so, copy, map);
                    copy.name = so.name + "(Clone)";
                    SendScriptableMessages(copy);
                    return copy;
                default:
                    // Other Object types such as Material are cloned by a memberwise copy here, so
                    // reference fields like Material's float table stay shared with the original.
                    // Unity's Instantiate makes an independent copy.
                    var clone = (Object)CloneShallow(original);
                    clone.NewIdentity();
                    clone.name = original.name + "(Clone)";
                    return clone;
            }
        }

        static object CloneShallow(object o) => typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, null);

        static GameObject CloneGameObject(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            return Build(() =>
            {
                var pairs = new List<(Component, Component)>();
                var root = CreateShell(src, null, map, pairs);
                foreach (var (s, d) in pairs) CopyFields(s, d, map);
                root.name = src.name + "(Clone)";
                var rt = root.transform;
                if (parent != null) rt.SetParent(parent, false);
                else if (!(src.transform.parent is null))
                {
                    rt.position = src.transform.position;
                    rt.rotation = src.transform.rotation;
                }
                return root;
            });
        }

        static GameObject CreateShell(GameObject src, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name);
            map[src] = go;
            go.activeSelf_ = src.activeSelf_;
            go.layer = src.layer;
            go.tag = src.tag;
            if (src.transform is RectTransform && !(go.transform is RectTransform)) go.ReplaceTransform(typeof(RectTransform));
            go.transform.CopyFrom(src.transform);
            map[src.transform] = go.transform;
            if (parent != null) go.transform.AttachTo(parent);
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                var copy = CreateComponent(go, c.GetType());
                go.components.Add(copy);
                if (c is Behaviour b) ((Behaviour)copy).enabledFlag = b.enabledFlag;
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in src.transform.children) CreateShell(child.gameObject, go.transform, map, pairs);
            return go;
        }

        static readonly Assembly standInAssembly = typeof(World).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        static FieldInfo[] CopiedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var fields)) return fields;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                bool standIn = t.Assembly == standInAssembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsLiteral || typeof(Delegate).IsAssignableFrom(f.FieldType) || f.FieldType.IsPointer) continue;
                    if (standIn || IsSerializedField(f)) list.Add(f);
                }
            }
            fields = list.ToArray();
            fieldCache[type] = fields;
            return fields;
        }

        internal static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
            if (f.IsPublic) return true;
            foreach (var a in f.GetCustomAttributes(true))
            {
                var n = a.GetType().Name;
                if (n == "SerializeField" || n == "OdinSerializeAttribute" || n == "SerializeReference") return true;
            }
            return false;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var f in CopiedFields(src.GetType()))
            {
                var v = f.GetValue(src);
                if (Skip(v)) continue;
                f.SetValue(dst, CopyValue(v, map));
            }
        }

        static bool Skip(object v)
        {
            if (v == null) return false;
            if (v is Delegate) return true;
            var t = v.GetType();
            if (t.IsValueType || v is string || v is Object || t.IsArray || v is IList || v is IDictionary || IsGenericSet(t)) return false;
            var ns = t.Namespace ?? "";
            return ns == "System" || ns.StartsWith("System.", StringComparison.Ordinal);
        }

        static bool IsGenericSet(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(HashSet<>);

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object uo) return map.TryGetValue(uo, out var mapped) ? mapped : uo;
            var t = v.GetType();
            if (t.IsValueType || v is string || v is Type) return v;
            if (map.TryGetValue(v, out var done)) return done;
            if (v is Delegate) return null;
            if (v is Array a)
            {
                var n = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = n;
                for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map), i);
                return n;
            }
            // Unity's Instantiate copies only what its serializer handles, and it does not
            // serialize dictionaries or HashSets. In Unity such a field on the clone keeps
            // whatever the clone's own initializer set, whereas this stub deep-copies it.
            if (v is IDictionary d)
            {
                var n = (IDictionary)Activator.CreateInstance(t, true);
                map[v] = n;
                foreach (DictionaryEntry e in d)
                    if (!(e.Value is Delegate)) n[CopyValue(e.Key, map)] = CopyValue(e.Value, map);
                return n;
            }
            if (v is IList l && !t.IsArray)
            {
                var n = (IList)Activator.CreateInstance(t, true);
                map[v] = n;
                foreach (var e in l) if (!(e is Delegate)) n.Add(CopyValue(e, map));
                return n;
            }
            if (IsGenericSet(t))
            {
                var n = Activator.CreateInstance(t, true);
                map[v] = n;
                var add = t.GetMethod("Add");
                foreach (var e in (IEnumerable)v) add.Invoke(n, new[] { CopyValue(e, map) });
                return n;
            }
            // Unity copies a plain class value only when its type is marked Serializable. Outside
            // SerializeReference fields, it writes a separate copy for each field that refers to
            // the value. This stub copies any class and, through map, keeps one shared copy for
            // fields that shared the original.
            object obj;
            try { obj = Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { obj = RuntimeHelpers.GetUninitializedObject(t); }
            map[v] = obj;
            CopyFields(v, obj, map);
            return obj;
        }
    }

    internal sealed class Messages
    {
        internal sealed class Msg
        {
            public MethodInfo method; public bool hasArg;
        }
        /// <summary>
        /// Only these nine messages are ever looked up. Unity also calls FixedUpdate, OnValidate,
        /// OnApplicationQuit and other event methods, which this stub never finds.
        /// </summary>
        public Msg Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, OnTriggerEnter2D, OnTriggerExit2D;
        static readonly Dictionary<Type, Messages> cache = new Dictionary<Type, Messages>();

        public static Messages For(Object o) => For(o.GetType());
        public static Messages For(Type t)
        {
            if (cache.TryGetValue(t, out var m)) return m;
            m = new Messages
            {
                Awake = Find(t, "Awake"), OnEnable = Find(t, "OnEnable"), Start = Find(t, "Start"), Update = Find(t, "Update"),
                LateUpdate = Find(t, "LateUpdate"), OnDisable = Find(t, "OnDisable"), OnDestroy = Find(t, "OnDestroy"),
                OnTriggerEnter2D = Find(t, "OnTriggerEnter2D", typeof(Collider2D)), OnTriggerExit2D = Find(t, "OnTriggerExit2D", typeof(Collider2D)),
            };
            cache[t] = m;
            return m;
        }

        static Msg Find(Type type, string name, Type argType = null)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
                foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (mi.Name != name || mi.IsGenericMethodDefinition) continue;
                    var ps = mi.GetParameters();
                    if (ps.Length == 0) return new Msg { method = mi };
                    if (argType != null && ps.Length == 1 && ps[0].ParameterType.IsAssignableFrom(argType)) return new Msg { method = mi, hasArg = true };
                }
            return null;
        }

        public static void Send(Object target, Msg msg, object arg = null)
        {
            if (msg == null) return;
            try
            {
                var r = msg.method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, msg.hasArg ? new[] { arg } : null, null);
                // Any message returning IEnumerator is started as a coroutine whatever its name,
                // Awake included. Unity documents that Awake cannot act as a coroutine, while
                // Start can.
                if (r is IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex, target);
            }
        }
    }
}
