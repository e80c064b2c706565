// Stand-in for Unity's Transform: position, rotation and scale, local to the parent and composed into world space.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> kids = new List<Transform>();
        internal Vector3 lp, ls = Vector3.one;
        internal Quaternion lr = Quaternion.identity;

        public Vector3 localPosition { get { return lp; } set { lp = value; } }
        public Quaternion localRotation { get { return lr; } set { lr = value; } }
        public Vector3 localScale { get { return ls; } set { ls = value; } }

        public Vector3 position
        {
            get { return m_parent == null ? lp : m_parent.TransformPoint(lp); }
            set { lp = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }
        internal Quaternion rotation
        {
            get { return m_parent == null ? lr : m_parent.rotation * lr; }
            set { lr = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }
        internal Vector3 lossyScale { get { return m_parent == null ? ls : Vector3.Scale(m_parent.lossyScale, ls); } }

        internal Transform root { get { Transform t = this; while (t.m_parent != null) t = t.m_parent; return t; } }

        // Reparenting keeps the world position, rotation and scale, as Unity 4 does.
        public Transform parent
        {
            get { return m_parent; }
            set
            {
                if (value == m_parent) return;
                for (Transform t = value; t != null; t = t.m_parent) if (t == this) return;
                Vector3 p = position, s = lossyScale; Quaternion r = rotation;
                m_parent?.kids.Remove(this);
                m_parent = value;
                value?.kids.Add(this);
                position = p; rotation = r;
                ls = value == null ? s : Div(s, value.lossyScale);
                Player.RefreshTree(go);
            }
        }
        static Vector3 Div(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x == 0 ? a.x : a.x / b.x, b.y == 0 ? a.y : a.y / b.y, b.z == 0 ? a.z : a.z / b.z);
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 l = lr * Vector3.Scale(ls, p) + lp;
            return m_parent == null ? l : m_parent.TransformPoint(l);
        }
        internal Vector3 InverseTransformPoint(Vector3 p)
        {
            if (m_parent != null) p = m_parent.InverseTransformPoint(p);
            return Div(Quaternion.Inverse(lr) * (p - lp), ls);
        }

        public void Rotate(Vector3 axis, float angle) { lr = lr * Quaternion.AngleAxis(angle, axis); }

        public IEnumerator GetEnumerator() { return new List<Transform>(kids).GetEnumerator(); }
    }
}
