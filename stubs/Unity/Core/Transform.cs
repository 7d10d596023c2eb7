// Stand-in for UnityEngine's Transform and RectTransform (Unity does not run here): local position,
// rotation and scale under a parent, world maths, children in sibling order.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Vector3 m_pos, m_scale = Vector3.one;
        internal Quaternion m_rot = Quaternion.identity;
        internal Vector3? m_eulerHint;
        internal Transform m_parent;
        internal List<Transform> m_children = new List<Transform>();

        protected internal Transform() { }

        public Vector3 localPosition { get => m_pos; set => m_pos = value; }
        public Quaternion localRotation { get => m_rot; set { m_rot = value; m_eulerHint = null; } }
        public Vector3 localScale { get => m_scale; set => m_scale = value; }
        public Vector3 localEulerAngles
        {
            get => Quaternion.NormalizeAngles(m_eulerHint ?? m_rot.eulerAngles);
            set { m_rot = Quaternion.Euler(value); m_eulerHint = value; }
        }
        public Vector3 position
        {
            get => m_parent == null ? m_pos : m_parent.TransformPoint(m_pos);
            set => m_pos = m_parent == null ? value : m_parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => m_parent == null ? m_rot : m_parent.rotation * m_rot;
            set => localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        /// <summary>
        /// This is a plain component-wise product of the local scales that ignores rotation, unlike
        /// Unity, which derives lossyScale from the full world matrix. The two give different
        /// values once a rotated child sits under a parent with non-uniform scale.
        /// </summary>
        public Vector3 lossyScale => m_parent == null ? m_scale : Vector3.Scale(m_parent.lossyScale, m_scale);
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 p)
        {
            var l = m_pos + m_rot * Vector3.Scale(m_scale, p);
            return m_parent == null ? l : m_parent.TransformPoint(l);
        }
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var l = Quaternion.Inverse(m_rot) * ((m_parent == null ? p : m_parent.InverseTransformPoint(p)) - m_pos);
            return new Vector3(Div(l.x, m_scale.x), Div(l.y, m_scale.y), Div(l.z, m_scale.z));
        }
        public Vector3 InverseTransformPoint(float x, float y, float z) => InverseTransformPoint(new Vector3(x, y, z));
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public Transform parent { get => m_parent; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
        public int childCount => m_children.Count;
        public Transform GetChild(int index) => m_children[index];
        List<Transform> Siblings => m_parent != null ? m_parent.m_children : m_go.IsAsset ? null : Engine.s_roots;

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, m_parent)) return;
            if (p != null && p.IsChildOf(this))
            {
                Debug.LogError("Cannot set the parent of " + name + " to one of its own children.");
                return;
            }
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            bool was = m_go.activeInHierarchy;
            Siblings?.Remove(this);
            m_parent = p;
            Siblings?.Add(this);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                var ps = p == null ? Vector3.one : p.lossyScale;
                m_scale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            if (was != m_go.activeInHierarchy) Engine.RefreshTree(m_go);
        }

        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t != null; t = t.m_parent) if (ReferenceEquals(t, parent)) return true;
            return false;
        }
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                t = t.m_children.Find(c => c.m_go.m_name == part);
                if (t == null) return null;
            }
            return t;
        }
        public void SetSiblingIndex(int index)
        {
            var s = Siblings;
            if (s == null) return;
            s.Remove(this);
            s.Insert(Mathf.Clamp(index, 0, s.Count), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);

        // Like Unity's, the enumerator reads GetChild(i) as it goes.
        public IEnumerator GetEnumerator() { for (int i = 0; i < m_children.Count; i++) yield return m_children[i]; }

        internal void CopyFrom(Transform s)
        {
            m_pos = s.m_pos; m_rot = s.m_rot; m_scale = s.m_scale; m_eulerHint = s.m_eulerHint;
            if (this is RectTransform d && s is RectTransform r)
            {
                d.anchorMin = r.anchorMin; d.anchorMax = r.anchorMax; d.pivot = r.pivot; d.sizeDelta = r.sizeDelta;
            }
        }
    }

    // Anchors, pivot and size as in Unity; anchoredPosition is kept in localPosition.
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        Rect ParentRect => m_parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);
        Vector2 Size
        {
            get { var pr = ParentRect; return sizeDelta + Vector2.Scale(pr.size, anchorMax - anchorMin); }
        }
        Vector2 AnchorRef
        {
            get
            {
                var pr = ParentRect;
                var a = anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot);
                return pr.position + Vector2.Scale(pr.size, a);
            }
        }
        public Rect rect { get { var s = Size; return new Rect(-pivot.x * s.x, -pivot.y * s.y, s.x, s.y); } }
        public Vector2 anchoredPosition
        {
            get => (Vector2)m_pos - AnchorRef;
            set { var p = AnchorRef + value; m_pos = new Vector3(p.x, p.y, m_pos.z); }
        }
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var pr = ParentRect;
            var d = sizeDelta;
            int i = (int)axis;
            float span = i == 0 ? pr.width * (anchorMax.x - anchorMin.x) : pr.height * (anchorMax.y - anchorMin.y);
            if (i == 0) d.x = size - span; else d.y = size - span;
            sizeDelta = d;
        }
    }
}
