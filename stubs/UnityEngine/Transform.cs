// Stand-in for UnityEngine.Transform and RectTransform (CoreModule): hierarchy, local/world pose, RectTransform anchoring.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPos;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;

        protected Transform() { }

        internal virtual void CopyFrom(Transform src)
        {
            localPos = src.localPos;
            localRot = src.localRot;
            localScl = src.localScl;
        }

        public Vector3 localPosition { get => localPos; set => localPos = value; }
        public Quaternion localRotation { get => localRot; set => localRot = value; }
        public Vector3 localScale { get => localScl; set => localScl = value; }
        public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRot = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => parentTransform is null ? localPos : parentTransform.TransformPoint(localPos);
            set => localPos = parentTransform is null ? value : parentTransform.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentTransform is null ? localRot : parentTransform.rotation * localRot;
            set => localRot = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentTransform is null ? localScl : Vector3.Scale(parentTransform.lossyScale, localScl);
        public Vector3 forward { get => rotation * Vector3.forward; }

        public Vector3 TransformPoint(Vector3 p)
        {
            var local = localPos + localRot * Vector3.Scale(localScl, p);
            return parentTransform is null ? local : parentTransform.TransformPoint(local);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (!(parentTransform is null)) p = parentTransform.InverseTransformPoint(p);
            return Divide(Quaternion.Inverse(localRot) * (p - localPos), localScl);
        }

        static Vector3 Divide(Vector3 a, Vector3 b) =>
            new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);

        public Transform parent { get => parentTransform; set => SetParent(value, true); }
        public int childCount => children.Count;
        public bool IsChildOf(Transform p)
        {
            for (var t = this; !(t is null); t = t.parentTransform) if (ReferenceEquals(t, p)) return true;
            return false;
        }

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentTransform)) return;
            if (!(p is null) && p.IsChildOf(this))
            {
                Debug.LogError("Cannot make a Transform a child of itself or of one of its children.");
                return;
            }
            var go = gameObject;
            bool wasActive = go.activeInHierarchy;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            AttachTo(p);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                localScale = p is null ? ws : Divide(ws, p.lossyScale);
            }
            World.ActiveChanged(go, wasActive);
        }

        internal void AttachTo(Transform p)
        {
            parentTransform?.children.Remove(this);
            parentTransform = p;
            if (p is null) return;
            p.children.Add(this);
            World.SetScene(gameObject, p.gameObject.sceneHandle);
        }
    }

    public sealed class RectTransform : Transform
    {
        Vector2 m_anchorMin = new Vector2(0.5f, 0.5f), m_anchorMax = new Vector2(0.5f, 0.5f), m_pivot = new Vector2(0.5f, 0.5f), m_sizeDelta = new Vector2(100f, 100f);

        internal override void CopyFrom(Transform src)
        {
            base.CopyFrom(src);
            if (src is RectTransform r)
            {
                m_anchorMin = r.m_anchorMin; m_anchorMax = r.m_anchorMax; m_pivot = r.m_pivot; m_sizeDelta = r.m_sizeDelta;
            }
        }

        Rect ParentRect => parentTransform is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);
        Vector2 AnchorReference
        {
            get
            {
                var pr = ParentRect;
                return new Vector2(
                    pr.x + pr.width * Mathf.LerpUnclamped(m_anchorMin.x, m_anchorMax.x, m_pivot.x),
                    pr.y + pr.height * Mathf.LerpUnclamped(m_anchorMin.y, m_anchorMax.y, m_pivot.y));
            }
        }

        public Vector2 anchorMin { get => m_anchorMin; set => KeepPosition(() => m_anchorMin = value); }
        public Vector2 anchorMax { get => m_anchorMax; set => KeepPosition(() => m_anchorMax = value); }
        public Vector2 pivot { get => m_pivot; set => m_pivot = value; }
        public Vector2 sizeDelta { get => m_sizeDelta; set => m_sizeDelta = value; }
        public Vector2 anchoredPosition
        {
            get { var r = AnchorReference; var lp = localPosition; return new Vector2(lp.x - r.x, lp.y - r.y); }
            set { var r = AnchorReference; localPosition = new Vector3(r.x + value.x, r.y + value.y, localPosition.z); }
        }

        void KeepPosition(Action change)
        {
            var a = anchoredPosition;
            change();
            anchoredPosition = a;
        }

        public Rect rect
        {
            get
            {
                var pr = ParentRect;
                float w = pr.width * (m_anchorMax.x - m_anchorMin.x) + m_sizeDelta.x;
                float h = pr.height * (m_anchorMax.y - m_anchorMin.y) + m_sizeDelta.y;
                return new Rect(-m_pivot.x * w, -m_pivot.y * h, w, h);
            }
        }
    }
}
