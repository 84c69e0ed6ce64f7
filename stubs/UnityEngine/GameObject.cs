// Stand-in for UnityEngine.GameObject, Component, Behaviour, MonoBehaviour and coroutines (CoreModule).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelf_ = true, isAsset, pending;
        internal int sceneHandle;
        string tagValue = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            World.Register(this);
            components.Add(World.CreateComponent(this, typeof(Transform)));
        }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public int layer { get; set; }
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
        public Scene scene => new Scene(sceneHandle);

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
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponent(t) is null) AddComponent(t);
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
        public Component[] GetComponents(Type type) => components.FindAll(type.IsInstanceOfType).ToArray();
        public T[] GetComponents<T>()
        {
            var l = new List<T>();
            foreach (var c in components) if (c is T t) l.Add(t);
            return l.ToArray();
        }

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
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
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var l = new List<T>();
            CollectChildren(l, includeInactive, true);
            return l.Count > 0 ? l[0] : default;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); CollectChildren(l, includeInactive, false); return l.ToArray(); }

        void CollectChildren<T>(List<T> into, bool includeInactive, bool firstOnly)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (var c in components)
                if (c is T t) { into.Add(t); if (firstOnly) return; }
            foreach (var child in transform.children)
            {
                child.gameObject.CollectChildren(into, includeInactive, firstOnly);
                if (firstOnly && into.Count > 0) return;
            }
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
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

        public static GameObject Find(string name)
        {
            foreach (var go in World.objects)
                if (!go.isDestroyed && World.Live(go) && go.activeInHierarchy && go.name == name) return go;
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public Component() { go = World.constructing; }

        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public string tag { get => go.tag; set => go.tag = value; }
        public bool CompareTag(string tag) => go.CompareTag(tag);
        internal override string GetName() => go is null ? base.GetName() : go.name;
        internal override void SetName(string value) { if (go is null) base.SetName(value); else go.name = value; }

        public Component GetComponent(Type type) => go.GetComponent(type);
        public T GetComponent<T>() => go.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
        public Component[] GetComponents(Type type) => go.GetComponents(type);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public Component GetComponentInChildren(Type type) => go.GetComponentInChildren(type);
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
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
            if (routine == null) throw new NullReferenceException("routine is null");
            var co = new Coroutine(this, routine);
            Coroutines.running.Add(co);
            Coroutines.Step(co);
            return co;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var co in Coroutines.running) if (co.owner == this && co.root == routine) co.done = true;
        }
        public void StopAllCoroutines()
        {
            foreach (var co in Coroutines.running) if (co.owner == this) co.done = true;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal Func<bool> waiting;
        internal int stepFrame;
        internal bool done;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; root = routine; stack.Push(routine); }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (until < 0f) until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < until) return true;
                until = -1f;
                return false;
            }
        }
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

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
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
