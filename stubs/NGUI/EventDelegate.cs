// Stand-in for NGUI's EventDelegate: a callback (or a target's method named by string) kept in lists and run by widgets.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[System.Serializable]
public class EventDelegate
{
    public delegate void Callback();

    // Public fields are what a clone of the object copies.
    public MonoBehaviour target;
    public string methodName;
    public bool oneShot;
    Callback mCallback;

    public EventDelegate(Callback call) { mCallback = call; }

    public EventDelegate(MonoBehaviour target, string methodName)
    {
        this.target = target;
        this.methodName = methodName;
    }

    // False once the object behind the callback has been destroyed.
    public bool isValid
    {
        get
        {
            if (mCallback != null)
            {
                Object owner = mCallback.Target as Object;
                return !(mCallback.Target is Object) || owner != null;
            }
            return target != null && !string.IsNullOrEmpty(methodName);
        }
    }

    bool Is(Callback call)
    {
        return mCallback != null && mCallback.Equals(call);
    }

    public bool Execute()
    {
        if (!isValid) return false;
        if (mCallback == null)
        {
            MethodInfo m = target.GetType().GetMethod(methodName,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);
            if (m == null) return false;
            mCallback = (Callback)m.CreateDelegate(typeof(Callback), target);
        }
        mCallback();
        return true;
    }

    // Runs every delegate of the list; one-shot delegates leave the list once they have run.
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        foreach (EventDelegate del in list.ToArray())
        {
            if (del == null) continue;
            del.Execute();
            if (del.oneShot) list.Remove(del);
        }
    }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback) { return Add(list, callback, false); }

    // A callback already in the list is not added twice.
    public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
    {
        if (list == null) return null;
        foreach (EventDelegate del in list)
            if (del != null && del.Is(callback)) return del;
        EventDelegate added = new EventDelegate(callback);
        added.oneShot = oneShot;
        list.Add(added);
        return added;
    }

    public static void Add(List<EventDelegate> list, EventDelegate ev)
    {
        if (list != null && !list.Contains(ev)) list.Add(ev);
    }

    public static void Set(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return;
        list.Clear();
        list.Add(new EventDelegate(callback));
    }

    public static bool Remove(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return false;
        int i = list.FindIndex(del => del != null && del.Is(callback));
        if (i < 0) return false;
        list.RemoveAt(i);
        return true;
    }
}
