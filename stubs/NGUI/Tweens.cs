// Stand-in for NGUI's tweens (UITweener and TweenPosition/Scale/Alpha/Color/Rotation) and SpringPosition: they move a value over frames.
using System.Collections.Generic;
using UnityEngine;

// Runs its factor from 0 to 1 (or back) in duration seconds after delay, samples the value at
// each frame, and runs onFinished when a Once play ends.
public abstract class UITweener : MonoBehaviour
{
    public enum Style { Once, Loop, PingPong }

    public static UITweener current;

    public Style style = Style.Once;
    public AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
    public bool ignoreTimeScale = true;
    public float delay;
    public float duration = 1f;
    public int tweenGroup;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    bool mStarted;
    float mStartTime;
    float mFactor;
    float mSign = 1f;

    public float tweenFactor
    {
        get { return mFactor; }
        set { mFactor = Mathf.Clamp01(value); }
    }

    void Update()
    {
        float now = ignoreTimeScale ? RealTime.time : Time.time;
        if (!mStarted)
        {
            mStarted = true;
            mStartTime = now + delay;
        }
        if (now < mStartTime) return;

        float dt = ignoreTimeScale ? RealTime.deltaTime : Time.deltaTime;
        mFactor += (duration > 0f ? dt / duration : 1f) * mSign;
        bool finished = false;
        if (style == Style.Loop)
        {
            if (mFactor > 1f) mFactor -= Mathf.Floor(mFactor);
            else if (mFactor < 0f) mFactor += 1f - Mathf.Floor(mFactor + 1f);
        }
        else if (style == Style.PingPong)
        {
            if (mFactor > 1f) { mFactor = 2f - mFactor; mSign = -mSign; }
            else if (mFactor < 0f) { mFactor = -mFactor; mSign = -mSign; }
        }
        else finished = mSign > 0f ? mFactor >= 1f : mFactor <= 0f;
        mFactor = Mathf.Clamp01(mFactor);
        Sample(mFactor, finished);

        if (!finished) return;
        enabled = false;
        UITweener previous = current;
        current = this;
        EventDelegate.Execute(onFinished);
        current = previous;
    }

    void Sample(float factor, bool isFinished)
    {
        float f = Mathf.Clamp01(factor);
        OnUpdate(animationCurve != null && animationCurve.keys != null && animationCurve.keys.Length > 0
            ? animationCurve.Evaluate(f) : f, isFinished);
    }

    protected abstract void OnUpdate(float factor, bool isFinished);

    /// <summary>
    /// Play only sets the direction and enables the tweener, so the first step comes with the next
    /// Update; NGUI's Play also runs an Update at once.
    /// </summary>
    public void Play(bool forward)
    {
        mSign = forward ? 1f : -1f;
        if (!enabled) mStarted = false;
        enabled = true;
    }

    public void PlayForward() { Play(true); }

    public void PlayReverse() { Play(false); }

    public void Toggle() { Play(mSign < 0f); }

    // Back to the start of the current direction, with the delay to wait again.
    public void ResetToBeginning()
    {
        mStarted = false;
        mFactor = mSign < 0f ? 1f : 0f;
        Sample(mFactor, false);
    }

    public static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T tw = go.GetComponent<T>();
        if (tw == null) tw = go.AddComponent<T>();
        tw.duration = duration;
        tw.style = Style.Once;
        tw.mSign = 1f;
        tw.mFactor = 0f;
        tw.mStarted = false;
        tw.enabled = true;
        return tw;
    }
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    public Vector3 value
    {
        get { return transform.localPosition; }
        set { transform.localPosition = value; }
    }

    protected override void OnUpdate(float factor, bool isFinished) { value = from + (to - from) * factor; }

    /// <summary>
    /// A duration of 0 is not applied here at once: the next Update adds a whole factor, ends the
    /// play and runs onFinished. NGUI's Begin methods instead sample the end value at once and
    /// disable the tweener. The same holds for the other Begin methods below.
    /// </summary>
    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
    {
        TweenPosition tw = Begin<TweenPosition>(go, duration);
        tw.from = tw.value;
        tw.to = pos;
        return tw;
    }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    public Vector3 value
    {
        get { return transform.localScale; }
        set { transform.localScale = value; }
    }

    protected override void OnUpdate(float factor, bool isFinished) { value = from + (to - from) * factor; }

    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        TweenScale tw = Begin<TweenScale>(go, duration);
        tw.from = tw.value;
        tw.to = scale;
        return tw;
    }
}

// Euler angles from -> to.
public class TweenRotation : UITweener
{
    public Vector3 from;
    public Vector3 to;

    public Quaternion value
    {
        get { return transform.localRotation; }
        set { transform.localRotation = value; }
    }

    protected override void OnUpdate(float factor, bool isFinished) { value = Quaternion.Euler(from + (to - from) * factor); }
}

// The alpha of the widget on this object, or else of its panel.
public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    public float value
    {
        get
        {
            UIWidget w = GetComponent<UIWidget>();
            if (w != null) return w.alpha;
            UIPanel p = GetComponent<UIPanel>();
            return p != null ? p.alpha : 1f;
        }
        set
        {
            UIWidget w = GetComponent<UIWidget>();
            if (w != null) { w.alpha = value; return; }
            UIPanel p = GetComponent<UIPanel>();
            if (p != null) p.alpha = value;
        }
    }

    /// <summary>
    /// This stub does not clamp the alpha when a curve goes past 0 or 1, unlike NGUI, which
    /// interpolates with Mathf.Lerp and so stays between from and to.
    /// </summary>
    protected override void OnUpdate(float factor, bool isFinished) { value = from + (to - from) * factor; }

    public static TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        TweenAlpha tw = Begin<TweenAlpha>(go, duration);
        tw.from = tw.value;
        tw.to = alpha;
        return tw;
    }
}

// The colour of the widget on this object.
public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    public Color value
    {
        get { UIWidget w = GetComponent<UIWidget>(); return w != null ? w.color : Color.white; }
        set { UIWidget w = GetComponent<UIWidget>(); if (w != null) w.color = value; }
    }

    // Unclamped, so curves may go past the end colours.
    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = new Color(from.r + (to.r - from.r) * factor, from.g + (to.g - from.g) * factor,
            from.b + (to.b - from.b) * factor, from.a + (to.a - from.a) * factor);
    }

    public static TweenColor Begin(GameObject go, float duration, Color color)
    {
        TweenColor tw = Begin<TweenColor>(go, duration);
        tw.from = tw.value;
        tw.to = color;
        return tw;
    }
}

// Pulls its object towards target, strength per second, and calls onFinished on arrival.
public class SpringPosition : MonoBehaviour
{
    public delegate void OnFinished();

    public Vector3 target = Vector3.zero;
    public float strength = 10f;
    public bool worldSpace;
    public bool ignoreTimeScale;
    public OnFinished onFinished;

    void Update()
    {
        float dt = ignoreTimeScale ? RealTime.deltaTime : Time.deltaTime;
        Vector3 pos = worldSpace ? transform.position : transform.localPosition;
        pos = pos + (target - pos) * (1f - (float)System.Math.Exp(-strength * dt));
        // Arrival here is a fixed distance of 0.01 units. NGUI's SpringPosition measures arrival
        // against a threshold taken from the distance at the start.
        bool arrived = (target - pos).magnitude < 0.01f;
        if (arrived) pos = target;
        if (worldSpace) transform.position = pos; else transform.localPosition = pos;
        if (!arrived) return;
        enabled = false;
        if (onFinished != null) onFinished();
    }

    public static SpringPosition Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPosition sp = go.GetComponent<SpringPosition>();
        if (sp == null) sp = go.AddComponent<SpringPosition>();
        sp.target = pos;
        sp.strength = strength;
        sp.onFinished = null;
        sp.enabled = true;
        return sp;
    }
}
