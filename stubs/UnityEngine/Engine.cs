// Stand-in for Unity's player: the frame loop (UnityEngine.LowLevel.PlayerLoop and UnityEngine.PlayerLoop phases), Time, Debug, Application, Screen, and the driver API UnityEngine.StandIn.Engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.LowLevel;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    public static class Engine
    {
        public static Func<string, GameObject> SceneBuilder;
        public static Func<string, GameObject> PrefabProvider;
        // The asset database's answer for a path loaded without a type (e.g. an audio file): its type, or null.
        public static Func<string, Type> AssetType;
        public static bool QuitRequested;
        public static bool EchoLogs = true;
        public static event Action<string> Logged;
        internal static readonly string ResourcesRoot = Path.Combine(AppContext.BaseDirectory, "Resources");

        static bool booted;
        static readonly EngineSynchronizationContext context = new EngineSynchronizationContext();
        const int MaxFramesPerRun = 1_000_000;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Boot()
        {
            var caller = Assembly.GetCallingAssembly();
            InstallContext();
            if (booted) return;
            booted = true;
            foreach (var asm in EngineAssemblies(caller))
                foreach (var type in LoadableTypes(asm))
                    foreach (var m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() == null || m.GetParameters().Length != 0) continue;
                        try { m.Invoke(null, BindingFlags.DoNotWrapExceptions, null, null, null); }
                        catch (Exception ex) { Debug.LogException(ex); }
                    }
        }

        public static void Frame()
        {
            if (!booted) Boot();
            InstallContext();
            RunSystems(UnityEngine.LowLevel.PlayerLoop.current.subSystemList);
            World.ProcessDestroyQueue();
        }

        static void RunSystems(PlayerLoopSystem[] systems)
        {
            if (systems == null) return;
            foreach (var s in systems)
            {
                if (s.updateDelegate != null)
                {
                    try { s.updateDelegate(); }
                    catch (Exception ex) { Debug.LogException(ex); }
                }
                RunSystems(s.subSystemList);
            }
        }

        public static int RunFor(float seconds)
        {
            float end = Time.time + seconds, unscaledEnd = Time.unscaledTime + seconds;
            int frames = 0;
            while (frames < MaxFramesPerRun && !QuitRequested)
            {
                if (Time.timeScale > 0f ? Time.time >= end - 1e-5f : Time.unscaledTime >= unscaledEnd - 1e-5f) break;
                Frame();
                frames++;
            }
            return frames;
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++) Frame();
        }

        public static void Reset()
        {
            World.Reset();
            Coroutines.running.Clear();
            Time.Reset();
            Input.Reset();
            AsyncOperation.pending.Clear();
            Resources.cache.Clear();
            Physics2D.Reset();
            Camera.all.Clear();
            context.Clear();
            QuitRequested = false;
            booted = false;
        }

        public static void LoadScene(string name) => SceneManager.LoadNow(name);
        public static T BuildAsset<T>(Func<T> build) => World.BuildAsset(build);
        public static Object CreateBlank(Type type, string name)
        {
            Object o;
            if (type == typeof(GameObject)) o = World.BuildAsset(() => new GameObject(name));
            else if (typeof(Component).IsAssignableFrom(type)) o = World.BuildAsset(() => new GameObject(name).AddComponent(type));
            else if (typeof(ScriptableObject).IsAssignableFrom(type)) o = ScriptableObject.CreateInstance(type);
            else if (typeof(Material).IsAssignableFrom(type)) o = new Material(Shader.Find("Standard"));
            else if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                o = (Object)Activator.CreateInstance(type, true);
            else o = (Object)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            o.name = name;
            return o;
        }
        public static void SetPersistentDataPath(string path) => Application.savePath = path;

        public static void PressKey(KeyCode key) => Input.taps.Add(key);
        public static void HoldKey(KeyCode key, bool held) { if (held) Input.holds.Add(key); else Input.holds.Remove(key); }
        public static void SetMouse(Vector3 position) => Input.nextMouse = position;
        public static void Click() => Input.taps.Add(KeyCode.Mouse0);

        internal static void Log(LogType type, string message)
        {
            string line = type switch
            {
                LogType.Log => message,
                LogType.Warning => "Warning: " + message,
                _ => "Error: " + message,
            };
            if (EchoLogs) Console.Out.WriteLine(line);
            Logged?.Invoke(line);
        }

        static void InstallContext()
        {
            context.threadId = Thread.CurrentThread.ManagedThreadId;
            if (SynchronizationContext.Current != context) SynchronizationContext.SetSynchronizationContext(context);
        }

        internal static void RunPosted() => context.Run();

        static IEnumerable<Type> LoadableTypes(Assembly asm)
        {
            try { return asm.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        internal static IEnumerable<Type> AllTypes() => EngineAssemblies(null).SelectMany(LoadableTypes);

        static List<Assembly> EngineAssemblies(Assembly caller)
        {
            var own = typeof(Engine).Assembly;
            string ownName = own.GetName().Name;
            var seen = new HashSet<string>();
            var result = new List<Assembly>();
            var queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            if (caller != null) queue.Enqueue(caller);
            if (Assembly.GetEntryAssembly() is Assembly entry) queue.Enqueue(entry);
            while (queue.Count > 0)
            {
                var a = queue.Dequeue();
                if (a.IsDynamic || !seen.Add(a.FullName)) continue;
                var refs = a.GetReferencedAssemblies();
                if (a == own || refs.Any(r => r.Name == ownName)) result.Add(a);
                foreach (var r in refs)
                {
                    if (IsFramework(r.Name) || seen.Contains(r.FullName)) continue;
                    try { queue.Enqueue(Assembly.Load(r)); } catch (Exception) { }
                }
            }
            return result;
        }

        static bool IsFramework(string n) =>
            n.StartsWith("System", StringComparison.Ordinal) || n.StartsWith("Microsoft", StringComparison.Ordinal) ||
            n == "netstandard" || n == "mscorlib" || n.StartsWith("xunit", StringComparison.Ordinal) || n.StartsWith("testhost", StringComparison.Ordinal);

        // Engine work scheduled inside the player loop phases.
        internal static void TimeUpdate() => Time.Advance();
        internal static void InputUpdate() => Input.NewFrame();
        internal static void Preloading() => AsyncOperation.RunPending();
        internal static void PhysicsUpdate() => Physics2D.Simulate();
        internal static void BehaviourUpdate() => World.RunUpdate();
        internal static void CoroutineUpdate() => Coroutines.RunFrame();
        internal static void BehaviourLateUpdate() => World.RunLateUpdate();
    }

    internal sealed class EngineSynchronizationContext : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback cb, object state)> queue = new Queue<(SendOrPostCallback, object)>();
        internal int threadId;

        public override void Post(SendOrPostCallback d, object state) { lock (queue) queue.Enqueue((d, state)); }
        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread.ManagedThreadId == threadId) { d(state); return; }
            using var done = new ManualResetEventSlim();
            Post(s => { try { d(s); } finally { done.Set(); } }, state);
            done.Wait();
        }
        public override SynchronizationContext CreateCopy() => this;

        internal void Run()
        {
            int n;
            lock (queue) n = queue.Count;
            for (int i = 0; i < n; i++)
            {
                (SendOrPostCallback cb, object state) item;
                lock (queue) { if (queue.Count == 0) return; item = queue.Dequeue(); }
                try { item.cb(item.state); }
                catch (Exception ex) { Debug.LogException(ex); }
            }
        }

        internal void Clear() { lock (queue) queue.Clear(); }
    }
}

namespace UnityEngine.LowLevel
{
    public struct PlayerLoopSystem
    {
        public delegate void UpdateFunction();
        public Type type;
        public PlayerLoopSystem[] subSystemList;
        public UpdateFunction updateDelegate;
    }

    public class PlayerLoop
    {
        internal static PlayerLoopSystem current = GetDefaultPlayerLoop();

        public static PlayerLoopSystem GetDefaultPlayerLoop()
        {
            PlayerLoopSystem S(Type t, PlayerLoopSystem.UpdateFunction f = null) => new PlayerLoopSystem { type = t, updateDelegate = f, subSystemList = new PlayerLoopSystem[0] };
            PlayerLoopSystem P(Type t, params PlayerLoopSystem[] subs) => new PlayerLoopSystem { type = t, subSystemList = subs };
            // Unity's default loop has many more subsystems per phase; this one keeps only those
            // driving the stub's time, loading, input, physics, scripts, coroutines and posted
            // tasks, and runs FixedUpdate once every frame, whereas Unity runs it as often as
            // fixed steps fit the elapsed time.
            return new PlayerLoopSystem
            {
                subSystemList = new[]
                {
                    P(typeof(UnityEngine.PlayerLoop.TimeUpdate), S(typeof(UnityEngine.PlayerLoop.TimeUpdate.WaitForLastPresentationAndUpdateTime), StandIn.Engine.TimeUpdate)),
                    P(typeof(UnityEngine.PlayerLoop.Initialization)),
                    P(typeof(UnityEngine.PlayerLoop.EarlyUpdate),
                        S(typeof(UnityEngine.PlayerLoop.EarlyUpdate.UpdatePreloading), StandIn.Engine.Preloading),
                        S(typeof(UnityEngine.PlayerLoop.EarlyUpdate.UpdateInputManager), StandIn.Engine.InputUpdate)),
                    P(typeof(UnityEngine.PlayerLoop.FixedUpdate), S(typeof(UnityEngine.PlayerLoop.FixedUpdate.Physics2DFixedUpdate), StandIn.Engine.PhysicsUpdate)),
                    P(typeof(UnityEngine.PlayerLoop.PreUpdate)),
                    P(typeof(UnityEngine.PlayerLoop.Update),
                        S(typeof(UnityEngine.PlayerLoop.Update.ScriptRunBehaviourUpdate), StandIn.Engine.BehaviourUpdate),
                        S(typeof(UnityEngine.PlayerLoop.Update.ScriptRunDelayedDynamicFrameRate), StandIn.Engine.CoroutineUpdate),
                        S(typeof(UnityEngine.PlayerLoop.Update.ScriptRunDelayedTasks), StandIn.Engine.RunPosted)),
                    P(typeof(UnityEngine.PlayerLoop.PreLateUpdate), S(typeof(UnityEngine.PlayerLoop.PreLateUpdate.ScriptRunBehaviourLateUpdate), StandIn.Engine.BehaviourLateUpdate)),
                    P(typeof(UnityEngine.PlayerLoop.PostLateUpdate)),
                },
            };
        }

        public static PlayerLoopSystem GetCurrentPlayerLoop() => Copy(current);
        public static void SetPlayerLoop(PlayerLoopSystem loop) { current = Copy(loop); }

        static PlayerLoopSystem Copy(PlayerLoopSystem s)
        {
            if (s.subSystemList != null) s.subSystemList = s.subSystemList.Select(Copy).ToArray();
            return s;
        }
    }
}

namespace UnityEngine.PlayerLoop
{
    public struct TimeUpdate { public struct WaitForLastPresentationAndUpdateTime { } }
    public struct Initialization { }
    public struct EarlyUpdate { public struct UpdatePreloading { } public struct UpdateInputManager { } }
    public struct FixedUpdate { public struct Physics2DFixedUpdate { } }
    public struct PreUpdate { }
    public struct Update { public struct ScriptRunBehaviourUpdate { } public struct ScriptRunDelayedDynamicFrameRate { } public struct ScriptRunDelayedTasks { } }
    public struct PreLateUpdate { public struct ScriptRunBehaviourLateUpdate { } }
    public struct PostLateUpdate { }
}

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
    /// <summary>
    /// Only three languages, with Unity's numbers.
    /// </summary>
    public enum SystemLanguage { English = 10, Indonesian = 20, Japanese = 22 }

    public static class Time
    {
        /// <summary>
        /// Every frame advances by this fixed 1/60 s, whereas Unity measures real elapsed time
        /// between frames.
        /// </summary>
        const float Step = 1f / 60f;
        public static float timeScale { get; set; } = 1f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// Equal to time here; Unity advances fixedTime in steps of Time.fixedDeltaTime.
        /// </summary>
        public static float fixedTime => time;
        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = Step;
            deltaTime = Step * timeScale;
            unscaledTime += unscaledDeltaTime;
            time += deltaTime;
        }
        internal static void Reset()
        {
            timeScale = 1f; deltaTime = unscaledDeltaTime = time = unscaledTime = 0f; frameCount = 0;
        }
    }

    public static class Debug
    {
        /// <summary>
        /// Always true here; Unity gives false in release players.
        /// </summary>
        public static bool isDebugBuild => true;
        public static void Log(object message) => StandIn.Engine.Log(LogType.Log, Text(message));
        /// <summary>
        /// The context is ignored; Unity attaches it to the log entry to link the message to that
        /// object.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => StandIn.Engine.Log(LogType.Warning, Text(message));
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => StandIn.Engine.Log(LogType.Error, Text(message));
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => StandIn.Engine.Log(LogType.Exception, exception.ToString());
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void LogAssertion(object message) => StandIn.Engine.Log(LogType.Assert, Text(message));
        static string Text(object message) => message is null ? "Null" : message.ToString();
    }

    public static class Application
    {
        /// <summary>
        /// Unity picks a per-platform user-data folder; this stub uses HOLOPARADE_SAVE_DIR when set
        /// and non-empty, else a save folder under the working directory.
        /// </summary>
        internal static string savePath = Environment.GetEnvironmentVariable("HOLOPARADE_SAVE_DIR") is string s && s.Length > 0
            ? s : Path.Combine(Directory.GetCurrentDirectory(), "save");

        public static string persistentDataPath => savePath;
        /// <summary>
        /// Unity returns the game data folder; this stub returns the application base directory.
        /// </summary>
        public static string dataPath => AppContext.BaseDirectory;
        /// <summary>
        /// Always English; Unity reports the operating system language.
        /// </summary>
        public static SystemLanguage systemLanguage => SystemLanguage.English;

        public static void Quit()
        {
            // Unity closes the player; this stub only logs and sets Engine.QuitRequested, which
            // ends Engine.RunFor.
            Debug.Log("Application.Quit");
            StandIn.Engine.QuitRequested = true;
        }

        /// <summary>
        /// Only logs; Unity opens the URL with the system's default handler.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080; Unity reports the current resolution.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
        /// <summary>
        /// Only a stored flag here; Unity switches the window mode.
        /// </summary>
        public static bool fullScreen { get; set; } = true;
    }

    public static class GUIUtility
    {
        /// <summary>
        /// Held in memory; Unity reads and writes the system clipboard.
        /// </summary>
        public static string systemCopyBuffer { get; set; } = "";
    }
}
