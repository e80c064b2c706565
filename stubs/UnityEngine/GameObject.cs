// Stand-in for Unity's GameObject: a named node of the scene holding a Transform and components.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal bool m_active = true, asset, keep, dying;
        readonly Transform tf;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            tf = new Transform { go = this };
            comps.Add(tf);
            Player.all.Add(this);
        }

        public Transform transform { get { return tf; } }
        public GameObject gameObject { get { return this; } }
        public int layer { get; set; }

        public bool activeSelf { get { return m_active; } }
        public bool activeInHierarchy { get { return !destroyed && Chain && !tf.root.go.asset; } }
        internal bool Chain { get { return m_active && (tf.m_parent == null || tf.m_parent.go.Chain); } }
        internal bool IsAsset { get { return tf.root.go.asset; } }
        public void SetActive(bool value)
        {
            if (m_active == value) return;
            m_active = value;
            Player.RefreshTree(this);
        }

        internal Component Add(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.type) == null) AddComponent(r.type);
            Component c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            comps.Add(c);
            return c;
        }
        internal Component AddComponent(Type componentType)
        {
            Component c = Add(componentType);
            if (c is MonoBehaviour b) Player.Refresh(b);
            return c;
        }
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public T GetComponent<T>()
        {
            foreach (Component c in comps) if (c is T t) return t;
            return default(T);
        }
        internal Component GetComponent(Type type)
        {
            foreach (Component c in comps) if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            var l = new List<T>();
            foreach (Component c in comps) if (c is T t) l.Add(t);
            return l.ToArray();
        }
        public T GetComponentInChildren<T>()
        {
            T[] a = GetComponentsInChildren<T>(false);
            return a.Length > 0 ? a[0] : default(T);
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var l = new List<T>();
            Collect(this, includeInactive, l);
            return l.ToArray();
        }
        static void Collect<T>(GameObject g, bool inactive, List<T> l)
        {
            if (!inactive && !g.Chain) return;
            foreach (Component c in g.comps) if (c is T t) l.Add(t);
            foreach (Transform k in g.tf.kids) Collect(k.go, inactive, l);
        }

        public void SendMessage(string methodName, object value = null)
        {
            if (!Player.Deliver(this, methodName, value, true))
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void SendMessageUpwards(string methodName, object value = null)
        {
            // No error is logged when no object receives the message; Unity's default
            // RequireReceiver option logs one.
            for (Transform t = tf; t != null; t = t.m_parent) Player.Deliver(t.go, methodName, value, true);
        }
        public void BroadcastMessage(string methodName, object value = null)
        {
            // Like SendMessageUpwards here, this logs nothing when no object receives the message,
            // unlike Unity's default.
            foreach (GameObject g in Player.Tree(this)) Player.Deliver(g, methodName, value, true);
        }

        // By name, or by path ("a/b", "/root/a/b"); only active objects are found.
        public static GameObject Find(string name)
        {
            string[] parts = name.Split('/');
            bool rooted = name.StartsWith("/");
            foreach (GameObject g in Player.all)
            {
                if (!g.activeInHierarchy || g.name != parts[parts.Length - 1]) continue;
                Transform t = g.tf;
                int i = parts.Length - 2;
                for (; i >= (rooted ? 1 : 0); i--) { t = t.m_parent; if (t == null || t.go.name != parts[i]) break; }
                if (i < (rooted ? 1 : 0) && (!rooted || t.m_parent == null)) return g;
            }
            return null;
        }
    }
}
