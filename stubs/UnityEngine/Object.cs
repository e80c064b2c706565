// Stand-in for Unity's UnityEngine.Object: base of every engine object, with Unity's "destroyed equals null" rule.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int s_ids;
        internal int id = ++s_ids;
        internal bool destroyed;
        string m_name = "";

        public virtual string name { get { return m_name; } set { m_name = value; } }

        public int GetInstanceID() { return id; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        public override bool Equals(object o) { return ReferenceEquals(this, o) || (o == null && destroyed); }
        public override int GetHashCode() { return id; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = ReferenceEquals(a, null) || a.destroyed, bn = ReferenceEquals(b, null) || b.destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }

        // Destroy takes effect at the end of the frame.
        public static void Destroy(Object obj) { if (obj) Player.QueueDestroy(obj); }
        public static void DestroyImmediate(Object obj) { Player.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject g = target as GameObject ?? (target as Component)?.gameObject;
            if (g) g.transform.root.gameObject.keep = true;
        }

        /// <summary>
        /// Instantiate(null) returns null in this stub, unlike Unity, which throws an
        /// ArgumentException saying the object to instantiate is null.
        /// </summary>
        public static Object Instantiate(Object original) { return Player.Clone(original); }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (Object o in Player.FindAll(typeof(T))) return (T)o;
            return null;
        }

        internal Object Copy() { Object o = (Object)MemberwiseClone(); o.id = ++s_ids; o.name = name + "(Clone)"; return o; }
    }

    public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type type;
        public RequireComponent(Type requiredComponent) { type = requiredComponent; }
    }
}
