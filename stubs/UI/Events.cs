// Stand-in for UnityEngine.Events (CoreModule): UnityEvent / UnityEvent<T0..T3> with runtime and persistent (scene-wired) listeners, UnityAction delegates.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    // A call wired in the scene/prefab data: a method on a target object, taking the event's arguments or none.
    [Serializable]
    internal sealed class PersistentCall
    {
        /// <summary>
        /// No call state or fixed argument is kept, so every wired call runs with the event's
        /// arguments or none; Unity also skips calls switched off and can pass a value set in the
        /// inspector.
        /// </summary>
        public Object target;
        public string methodName;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        internal List<PersistentCall> persistentCalls = new List<PersistentCall>();
        List<Delegate> calls = new List<Delegate>();

        internal abstract Type[] ArgumentTypes { get; }

        internal void AddCall(Delegate call) { if (call != null) calls.Add(call); }
        internal void RemoveCall(Delegate call) { calls.RemoveAll(c => c.Equals(call)); }

        public void RemoveAllListeners() => calls.Clear();

        // Persistent calls run first, then runtime listeners; changes made during an invocation apply to the next one.
        // Listeners whose target Unity object has been destroyed are skipped.
        internal Delegate[] BeginInvoke(object[] args)
        {
            var runtime = calls.ToArray();
            if (persistentCalls.Count == 0) return runtime;
            foreach (var p in persistentCalls.ToArray())
            {
                if (p.target == null) continue;
                var method = FindMethod(p);
                if (method == null)
                {
                    Debug.LogError("Invalid method " + p.methodName + " on " + p.target.GetType().Name + " for UnityEvent.");
                    continue;
                }
                try
                {
                    method.Invoke(p.target, method.GetParameters().Length == 0 ? null : args);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
            return runtime;
        }

        internal static bool Allowed(Delegate d) => !(d.Target is Object o) || o != null;

        MethodInfo FindMethod(PersistentCall p)
        {
            var types = ArgumentTypes;
            return GetValidMethodInfo(p.target.GetType(), p.methodName, types)
                ?? (types.Length > 0 ? GetValidMethodInfo(p.target.GetType(), p.methodName, Type.EmptyTypes) : null);
        }

        static MethodInfo GetValidMethodInfo(Type objectType, string functionName, Type[] argumentTypes)
        {
            for (var t = objectType; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != functionName) continue;
                    var ps = m.GetParameters();
                    if (ps.Length != argumentTypes.Length) continue;
                    bool ok = true;
                    for (int i = 0; i < ps.Length && ok; i++)
                        ok = ps[i].ParameterType.IsAssignableFrom(argumentTypes[i]);
                    if (ok) return m;
                }
            }
            return null;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        internal override Type[] ArgumentTypes => Type.EmptyTypes;
        public void AddListener(UnityAction call) => AddCall(call);
        public void RemoveListener(UnityAction call) => RemoveCall(call);
        public void Invoke()
        {
            foreach (var d in BeginInvoke(Array.Empty<object>())) if (Allowed(d)) ((UnityAction)d)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        internal override Type[] ArgumentTypes => new[] { typeof(T0) };
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);
        public void Invoke(T0 arg0)
        {
            foreach (var d in BeginInvoke(new object[] { arg0 })) if (Allowed(d)) ((UnityAction<T0>)d)(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        internal override Type[] ArgumentTypes => new[] { typeof(T0), typeof(T1) };
        public void AddListener(UnityAction<T0, T1> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1> call) => RemoveCall(call);
        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (var d in BeginInvoke(new object[] { arg0, arg1 })) if (Allowed(d)) ((UnityAction<T0, T1>)d)(arg0, arg1);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        internal override Type[] ArgumentTypes => new[] { typeof(T0), typeof(T1), typeof(T2) };
        public void AddListener(UnityAction<T0, T1, T2> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => RemoveCall(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (var d in BeginInvoke(new object[] { arg0, arg1, arg2 })) if (Allowed(d)) ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        internal override Type[] ArgumentTypes => new[] { typeof(T0), typeof(T1), typeof(T2), typeof(T3) };
        public void AddListener(UnityAction<T0, T1, T2, T3> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) => RemoveCall(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3)
        {
            foreach (var d in BeginInvoke(new object[] { arg0, arg1, arg2, arg3 })) if (Allowed(d)) ((UnityAction<T0, T1, T2, T3>)d)(arg0, arg1, arg2, arg3);
        }
    }
}

namespace UnityEngine.StandIn
{
    using UnityEngine.Events;

    // Wires a scene/prefab listener into a UnityEvent, as the editor's inspector does (a method name on a target object).
    public static class PersistentListeners
    {
        public static void Add(UnityEventBase unityEvent, Object target, string methodName)
            => unityEvent.persistentCalls.Add(new PersistentCall { target = target, methodName = methodName });
    }
}
