// Stand-in for UnityEngine.GameObject, Component, Behaviour, MonoBehaviour and coroutines (CoreModule).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelf_ = true, isAsset, pending;
        internal int sceneHandle;
        string tagValue = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            World.Register(this);
            components.Add(World.CreateComponent(this, typeof(Transform)));
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is stored here; Unity requires a layer in the range 0 to 31 and logs an error
        /// otherwise.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted here; Unity rejects a tag not defined in the Tag Manager with an
        /// error.
        /// </summary>
        public string tag { get => tagValue; set => tagValue = value ?? "Untagged"; }
        public bool CompareTag(string tag) => tagValue == tag;
        public bool activeSelf => activeSelf_;
        public bool activeInHierarchy
        {
            get
            {
                for (var t = transform; !(t is null); t = t.parentTransform)
                    if (!t.gameObject.activeSelf_) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelf_ == value) return;
            bool was = activeInHierarchy;
            activeSelf_ = value;
            World.ActiveChanged(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type " + componentType);
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
                return componentType.IsInstanceOfType(transform) ? transform : ReplaceTransform(componentType);
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.m_Type0) is null) AddComponent(req.m_Type0);
            var c = World.CreateComponent(this, componentType);
            components.Add(c);
            if (c is MonoBehaviour mb && World.Live(this) && activeInHierarchy) World.AwakeAndEnable(mb);
            return c;
        }

        internal Transform ReplaceTransform(Type type)
        {
            var old = transform;
            var nt = (Transform)World.CreateComponent(this, type);
            nt.CopyFrom(old);
            nt.parentTransform = old.parentTransform;
            if (!(old.parentTransform is null))
            {
                var siblings = old.parentTransform.children;
                siblings[siblings.IndexOf(old)] = nt;
            }
            nt.children.AddRange(old.children);
            foreach (var child in nt.children) child.parentTransform = nt;
            components[0] = nt;
            old.isDestroyed = true;
            return nt;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T t) return t;
            return default;
        }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>()
        {
            var l = new List<T>();
            foreach (var c in components) if (c is T t) l.Add(t);
            return l.ToArray();
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return null;
            var c = GetComponent(type);
            if (!(c is null)) return c;
            foreach (var child in transform.children)
            {
                c = child.gameObject.GetComponentInChildren(type, includeInactive);
                if (!(c is null)) return c;
            }
            return null;
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = transform; !(t is null); t = t.parentTransform)
            {
                var go = t.gameObject;
                if (!includeInactive && !go.activeInHierarchy) continue;
                var c = go.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public Component() { go = World.constructing; }

        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        internal override string GetName() => go is null ? base.GetName() : go.name;
        internal override void SetName(string value) { if (go is null) base.SetName(value); else go.name = value; }

        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;
        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (this is MonoBehaviour mb) World.EnabledChanged(mb);
            }
        }
        public bool isActiveAndEnabled => enabledFlag && !(go is null) && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, enabledNow, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // No activity check here, so a routine starts on an inactive object; Unity refuses
            // that with an error and returns null.
            if (routine == null) throw new NullReferenceException("routine is null");
            var co = new Coroutine(this, routine);
            Coroutines.running.Add(co);
            Coroutines.Step(co);
            return co;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal Func<bool> waiting;
        internal int stepFrame;
        internal bool done;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    internal static class Coroutines
    {
        internal static readonly List<Coroutine> running = new List<Coroutine>();

        internal static void Step(Coroutine co)
        {
            co.stepFrame = Time.frameCount;
            co.waiting = null;
            while (!co.done && co.stack.Count > 0)
            {
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex, co.owner); co.done = true; return; }
                if (!moved) { co.stack.Pop(); continue; }
                var y = top.Current;
                switch (y)
                {
                    case IEnumerator inner: co.stack.Push(inner); continue;
                    case WaitForSeconds w: { float until = Time.time + w.seconds; co.waiting = () => Time.time < until; return; }
                    case Coroutine other: co.waiting = () => !other.done; return;
                    case AsyncOperation op: co.waiting = () => !op.isDone; return;
                    // WaitForEndOfFrame and WaitForFixedUpdate fall here and resume next frame
                    // like null, whereas Unity resumes them at the end of this frame or after the
                    // next fixed update.
                    default: return;
                }
            }
            co.done = true;
        }

        internal static void RunFrame()
        {
            foreach (var co in running.ToArray())
            {
                if (co.done || co.owner.isDestroyed || !co.owner.gameObject.activeInHierarchy) { co.done = true; continue; }
                if (co.stepFrame == Time.frameCount) continue;
                if (co.waiting != null && co.waiting()) continue;
                Step(co);
            }
            running.RemoveAll(c => c.done);
        }
    }
}
