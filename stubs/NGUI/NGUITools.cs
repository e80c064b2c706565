// Stand-in for NGUI's helper statics: NGUITools (sound, random, depth, parents), NGUIMath.SpringDampen and RealTime.
using UnityEngine;

public static class NGUITools
{
    static float mSoundVolume = 1f;
    static GameObject mSoundObject;

    public static float soundVolume
    {
        get { return mSoundVolume; }
        set { mSoundVolume = Mathf.Clamp01(value); }
    }

    // Both ends are included.
    public static int RandomRange(int min, int max)
    {
        if (min >= max) return min;
        return Random.Range(min, max + 1);
    }

    // Plays clip on a free source of a kept sound object, at volume times soundVolume.
    public static AudioSource PlaySound(AudioClip clip) { return PlaySound(clip, 1f, 1f); }

    public static AudioSource PlaySound(AudioClip clip, float volume) { return PlaySound(clip, volume, 1f); }

    public static AudioSource PlaySound(AudioClip clip, float volume, float pitch)
    {
        if (clip == null) return null;
        if (mSoundObject == null)
        {
            mSoundObject = new GameObject("NGUI Sound");
            Object.DontDestroyOnLoad(mSoundObject);
        }
        AudioSource source = null;
        foreach (AudioSource s in mSoundObject.GetComponents<AudioSource>())
            if (!s.isPlaying) { source = s; break; }
        if (source == null) source = mSoundObject.AddComponent<AudioSource>();
        source.clip = clip;
        source.loop = false;
        source.volume = volume * mSoundVolume;
        source.Play();
        return source;
    }

    public static T FindInParents<T>(GameObject go) where T : Component
    {
        for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
        {
            T comp = t.GetComponent<T>();
            if (comp != null) return comp;
        }
        return null;
    }

    // One more than the highest depth of any widget or panel in the hierarchy that holds go.
    public static int CalculateNextDepth(GameObject go)
    {
        Transform root = go.transform;
        while (root.parent != null) root = root.parent;
        int depth = -1;
        foreach (UIWidget w in root.GetComponentsInChildren<UIWidget>(true)) depth = System.Math.Max(depth, w.depth);
        foreach (UIPanel p in root.GetComponentsInChildren<UIPanel>(true)) depth = System.Math.Max(depth, p.depth);
        return depth + 1;
    }
}

public static class NGUIMath
{
    // Moves by the part of velocity that a spring of this strength covers in deltaTime, and
    // keeps the rest in velocity: over time the moves add up to the starting velocity.
    public static Vector2 SpringDampen(ref Vector2 velocity, float strength, float deltaTime)
    {
        float keep = (float)System.Math.Exp(-strength * deltaTime);
        Vector2 move = velocity * (1f - keep);
        velocity = velocity * keep;
        return move;
    }
}

// Time that runs on while the game's time scale is 0.
public static class RealTime
{
    static int mFrame = -1;
    static float mLastTime;
    static float mDelta;

    public static float time { get { return Time.realtimeSinceStartup; } }

    // Real seconds per frame since the last frame that asked.
    public static float deltaTime
    {
        get
        {
            int frame = Time.frameCount;
            if (frame != mFrame)
            {
                float now = Time.realtimeSinceStartup;
                int frames = mFrame < 0 || frame < mFrame ? 1 : frame - mFrame;
                mDelta = mFrame < 0 || now < mLastTime ? Time.deltaTime : (now - mLastTime) / frames;
                mFrame = frame;
                mLastTime = now;
            }
            return mDelta;
        }
    }
}
