// Stand-in for UnityEngine 2D physics (Physics2DModule: Collider2D, BoxCollider2D, Rigidbody2D, Physics2D.Raycast, trigger messages) and Camera (CoreModule) for an orthographic camera on the 1920x1080 screen.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        public bool isTrigger { get; set; }
        public Rigidbody2D attachedRigidbody => gameObject.GetComponentInParent<Rigidbody2D>(true);
        public Bounds bounds => WorldBounds();
        /// <summary>
        /// A plain Collider2D has zero-size bounds at its offset in this stub, while Unity's bounds
        /// enclose the collider's shape.
        /// </summary>
        internal virtual Bounds WorldBounds() => new Bounds(transform.TransformPoint(offset), Vector3.zero);
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        // A box scaled (or sized) to nothing has no area and touches nothing, as Box2D makes no shape of it.
        internal bool Flat { get { var s = transform.lossyScale; return size.x * s.x == 0f || size.y * s.y == 0f; } }
        internal override Bounds WorldBounds()
        {
            var min = new Vector3(float.MaxValue, float.MaxValue, 0f);
            var max = new Vector3(float.MinValue, float.MinValue, 0f);
            var t = transform;
            for (int i = 0; i < 4; i++)
            {
                var local = new Vector3(offset.x + size.x * ((i & 1) == 0 ? -0.5f : 0.5f), offset.y + size.y * ((i & 2) == 0 ? -0.5f : 0.5f), 0f);
                var w = t.TransformPoint(local);
                min = Vector3.Min(min, w);
                max = Vector3.Max(max, w);
            }
            min.z = max.z = t.position.z;
            var b = new Bounds();
            b.center = (min + max) * 0.5f;
            b.extents = (max - min) * 0.5f;
            return b;
        }
    }

    public sealed class Rigidbody2D : Component { }

    public class Collision2D { }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Transform transform => collider is null ? null : collider.transform;
        public static implicit operator bool(RaycastHit2D hit) => !(hit.collider is null);
    }

    public static class Physics2D
    {
        const int IgnoreRaycastLayer = 2;
        static readonly HashSet<(Collider2D a, Collider2D b)> contacts = new HashSet<(Collider2D, Collider2D)>();

        // The project's layer collision matrix (Project Settings > Physics 2D); the host sets it as the game's settings had it.
        static readonly uint[] ignored = new uint[32];

        internal static void Reset() => contacts.Clear();

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore) { ignored[layer1] |= 1u << layer2; ignored[layer2] |= 1u << layer1; }
            else { ignored[layer1] &= ~(1u << layer2); ignored[layer2] &= ~(1u << layer1); }
        }

        static bool GetIgnoreLayerCollision(int layer1, int layer2) => (ignored[layer1] & (1u << layer2)) != 0;

        static List<Collider2D> ActiveColliders()
        {
            var list = new List<Collider2D>();
            foreach (var go in World.objects)
            {
                if (go.isDestroyed || !World.Live(go) || !go.activeInHierarchy) continue;
                foreach (var c in go.components)
                    if (c is Collider2D col && col.enabled && !(col is BoxCollider2D box && box.Flat)) list.Add(col);
            }
            return list;
        }

        static bool Overlap(Bounds a, Bounds b) => a.min.x < b.max.x && a.max.x > b.min.x && a.min.y < b.max.y && a.max.y > b.min.y;

        // Trigger contacts for this frame: Enter for new overlaps, Exit for ended ones, as Unity's trigger callbacks.
        internal static void Simulate()
        {
            // Only pairs with a trigger are tracked, and overlap is tested on world-aligned
            // bounds. OnTriggerStay2D and the collision messages are never sent, unlike Unity.
            var cols = ActiveColliders();
            var bounds = cols.ConvertAll(c => c.bounds);
            var bodies = cols.ConvertAll(c => c.attachedRigidbody);
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    if (!cols[i].isTrigger && !cols[j].isTrigger) continue;
                    if (GetIgnoreLayerCollision(cols[i].gameObject.layer, cols[j].gameObject.layer)) continue;
                    if (bodies[i] is null && bodies[j] is null) continue;
                    if (!(bodies[i] is null) && ReferenceEquals(bodies[i], bodies[j])) continue;
                    if (!Overlap(bounds[i], bounds[j])) continue;
                    var a = cols[i]; var b = cols[j];
                    if (a.GetInstanceID() > b.GetInstanceID()) (a, b) = (b, a);
                    now.Add((a, b));
                }
            var ended = new List<(Collider2D, Collider2D)>();
            foreach (var p in contacts) if (!now.Contains(p)) ended.Add(p);
            var begun = new List<(Collider2D, Collider2D)>();
            foreach (var p in now) if (!contacts.Contains(p)) begun.Add(p);
            contacts.Clear();
            contacts.UnionWith(now);
            foreach (var (a, b) in ended) { Send(a, b, false); Send(b, a, false); }
            foreach (var (a, b) in begun)
            {
                if (a.isDestroyed || b.isDestroyed) continue;
                Send(a, b, true);
                Send(b, a, true);
            }
        }

        static void Send(Collider2D self, Collider2D other, bool enter)
        {
            if (self.isDestroyed || self.gameObject is null || self.gameObject.isDestroyed) return;
            SendTo(self.gameObject, other, enter);
            var body = self.attachedRigidbody;
            if (!(body is null) && !ReferenceEquals(body.gameObject, self.gameObject)) SendTo(body.gameObject, other, enter);
        }

        static void SendTo(GameObject go, Collider2D other, bool enter)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb && mb.awoken && !mb.isDestroyed)
                {
                    var m = Messages.For(mb);
                    Messages.Send(mb, enter ? m.OnTriggerEnter2D : m.OnTriggerExit2D, other);
                }
        }

        /// <summary>
        /// Hits are found against each collider's world-aligned bounds rather than its shape, and
        /// the result carries only the collider. Unity also gives point, normal, distance and
        /// fraction.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            var best = new RaycastHit2D();
            float bestT = float.PositiveInfinity;
            var dir = direction.normalized;
            foreach (var col in ActiveColliders())
            {
                if (col.gameObject.layer == IgnoreRaycastLayer) continue;
                var b = col.bounds;
                if (!Slab(origin.x, dir.x, b.min.x, b.max.x, out float t0x, out float t1x)) continue;
                if (!Slab(origin.y, dir.y, b.min.y, b.max.y, out float t0y, out float t1y)) continue;
                float tEnter = Math.Max(Math.Max(t0x, t0y), 0f), tExit = Math.Min(t1x, t1y);
                if (tEnter > tExit || tEnter >= bestT) continue;
                bestT = tEnter;
                best = new RaycastHit2D { collider = col };
            }
            return best;
        }

        static bool Slab(float o, float d, float min, float max, out float t0, out float t1)
        {
            if (Math.Abs(d) < 1e-9f)
            {
                t0 = float.NegativeInfinity; t1 = float.PositiveInfinity;
                return o >= min && o <= max;
            }
            float a = (min - o) / d, b = (max - o) / d;
            t0 = Math.Min(a, b); t1 = Math.Max(a, b);
            return true;
        }
    }

    public sealed class Camera : Behaviour
    {
        const float NearClipPlane = 0.3f;
        internal static readonly List<Camera> all = new List<Camera>();
        public Camera() { all.Add(this); }

        public float orthographicSize { get; set; } = 5f;

        public static Camera main
        {
            get
            {
                // If no enabled camera is tagged MainCamera, this returns the first other live,
                // enabled camera, whereas Unity's Camera.main returns null.
                all.RemoveAll(c => c.isDestroyed);
                Camera first = null;
                foreach (var c in all)
                {
                    if (!c.enabled || c.gameObject is null || !World.Live(c.gameObject) || !c.gameObject.activeInHierarchy) continue;
                    if (c.gameObject.CompareTag("MainCamera")) return c;
                    if (first is null) first = c;
                }
                return first;
            }
        }

        Vector2 HalfExtents
        {
            get
            {
                float h = orthographicSize;
                return new Vector2(h * Screen.width / Screen.height, h);
            }
        }

        Vector3 ViewportToWorldPoint(Vector3 v)
        {
            var e = HalfExtents;
            var t = transform;
            var local = new Vector3((v.x * 2f - 1f) * e.x, (v.y * 2f - 1f) * e.y, v.z);
            return t.position + t.rotation * local;
        }
        Vector3 WorldToViewportPoint(Vector3 w)
        {
            var e = HalfExtents;
            var local = Quaternion.Inverse(transform.rotation) * (w - transform.position);
            return new Vector3(local.x / e.x * 0.5f + 0.5f, local.y / e.y * 0.5f + 0.5f, local.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 p) => ViewportToWorldPoint(new Vector3(p.x / Screen.width, p.y / Screen.height, p.z));
        public Vector3 WorldToScreenPoint(Vector3 w) { var v = WorldToViewportPoint(w); return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z); }
        public Ray ScreenPointToRay(Vector3 p)
        {
            var near = ScreenToWorldPoint(new Vector3(p.x, p.y, NearClipPlane));
            return new Ray(near, transform.forward);
        }
    }
}
