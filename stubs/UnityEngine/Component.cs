// Stand-in for Unity's Component, Behaviour and MonoBehaviour: parts attached to a GameObject, and the game's scripts.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }
        public override string name { get { return go.name; } set { go.name = value; } }
        public Renderer renderer { get { return go.GetComponent<Renderer>(); } }

        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public T[] GetComponents<T>() { return go.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }

        public void SendMessage(string methodName, object value = null) { go.SendMessage(methodName, value); }
        public void SendMessageUpwards(string methodName, object value = null) { go.SendMessageUpwards(methodName, value); }
        public void BroadcastMessage(string methodName, object value = null) { go.BroadcastMessage(methodName, value); }

        // Per-frame work of engine parts that run over time (animations, sounds), while in Player.ticking.
        internal virtual void Tick(float dt) { }
    }

    public class Behaviour : Component
    {
        internal bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set { if (m_enabled == value) return; m_enabled = value; if (this is MonoBehaviour b && go) Player.Refresh(b); }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, on, started;

        public Coroutine StartCoroutine(IEnumerator routine) { return Player.StartCoroutine(this, routine); }
        // Unity stops by name only the coroutines started by name; the game starts none that way.
        public void StopCoroutine(string methodName) { }

        public void Invoke(string methodName, float time) { Player.AddInvoke(this, methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { Player.AddInvoke(this, methodName, time, repeatRate); }
        public void CancelInvoke() { Player.CancelInvoke(this, null); }
        public void CancelInvoke(string methodName) { Player.CancelInvoke(this, methodName); }
    }
}
