// Stand-in for Unity's Animation, AnimationClip, AnimationCurve, AudioSource and AudioClip: clips and sounds
// run for their length in game time; nothing moves on screen and nothing is heard.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public sealed class AnimationClip : Object
    {
        // A placeholder clip lasts what the host set for its name (Player.SetClipLength), else Player.DefaultClipLength.
        public float length { get { return Player.ClipLength(name); } }
        public WrapMode wrapMode = WrapMode.Default;
        internal static AnimationClip Placeholder(string name) { return new AnimationClip { name = name }; }
    }

    [Serializable]
    public sealed class AnimationState
    {
        internal string name;
        internal AnimationClip clip;
        [NonSerialized] internal bool playing;
        [NonSerialized] float t;

        public float speed = 1f;
        internal float length { get { return clip.length; } }
        internal float time { get { return t; } set { t = value; } }
    }

    public sealed class Animation : Behaviour
    {
        List<AnimationState> states = new List<AnimationState>();

        public AnimationClip clip { get; set; }
        public bool isPlaying { get { return states.Exists(s => s.playing); } }

        // The game's art is missing, so any clip it asks for exists as a placeholder.
        AnimationState State(string name)
        {
            AnimationState s = states.Find(x => x.name == name);
            if (s == null)
            {
                AnimationClip c = clip && clip.name == name ? clip : AnimationClip.Placeholder(name);
                states.Add(s = new AnimationState { name = name, clip = c });
            }
            return s;
        }

        public AnimationState this[string name] { get { return State(name); } }
        public AnimationClip GetClip(string name) { return State(name).clip; }

        // Playing a clip that already plays does not restart it.
        public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
        {
            AnimationState s = State(animation);
            // The mode argument is ignored, so every other playing state stops whatever its layer;
            // Unity's StopSameLayer stops only states on the same layer.
            foreach (AnimationState o in states) if (o != s && o.playing) { o.playing = false; o.time = 0; }
            if (!s.playing) { s.playing = true; s.time = 0; }
            if (!Player.ticking.Contains(this)) Player.ticking.Add(this);
            // Always true here, since every name gets a placeholder clip; Unity returns false when
            // there is no clip to play.
            return true;
        }

        public void Stop()
        {
            foreach (AnimationState s in states) { s.playing = false; s.time = 0; }
        }

        internal override void Tick(float dt)
        {
            if (!enabled || !gameObject.activeInHierarchy) return;
            foreach (AnimationState s in states)
                if (s.playing && (s.time += dt * s.speed) >= s.length) { s.playing = false; s.time = 0; }
            if (!isPlaying) Player.ticking.Remove(this);
        }
    }

    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) : this(time, value, 0, 0) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }
    }

    [Serializable]
    public sealed class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; Array.Sort(this.keys, (a, b) => a.time.CompareTo(b.time)); }

        // Cubic Hermite between neighbouring keys; clamped outside them.
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                Keyframe a = keys[i - 1], b = keys[i];
                if (time > b.time) continue;
                float d = b.time - a.time;
                if (d <= 0) return b.value;
                float u = (time - a.time) / d, u2 = u * u, u3 = u2 * u;
                return (2 * u3 - 3 * u2 + 1) * a.value + (u3 - 2 * u2 + u) * d * a.outTangent
                    + (-2 * u3 + 3 * u2) * b.value + (u3 - u2) * d * b.inTangent;
            }
            return keys[keys.Length - 1].value;
        }
    }

    public sealed class AudioClip : Object
    {
        // A placeholder sound lasts what the host set for its name, like a placeholder animation clip.
        public float length { get { return Player.ClipLength(name); } }
    }

    public sealed class AudioSource : Behaviour
    {
        [NonSerialized] float played = -1;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool isPlaying { get { return played >= 0; } }

        public void Play()
        {
            if (!clip) return;
            played = 0;
            if (!Player.ticking.Contains(this)) Player.ticking.Add(this);
        }
        public void Stop() { played = -1; Player.ticking.Remove(this); }

        internal override void Tick(float dt)
        {
            if (!enabled || !gameObject.activeInHierarchy) return;
            if (!clip) { Stop(); return; }
            played += dt;
            if (played >= clip.length) { if (loop) played -= clip.length; else Stop(); }
        }
    }
}
