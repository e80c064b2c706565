// Stand-in for Unity's device side: Screen, Input, SystemInfo, Profiler and Caching of a headless desktop player.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { Escape = 27 }
    public enum ScreenOrientation { AutoRotation = 5 }

    public struct Resolution
    {
        public int width, height;
    }

    public struct Touch
    {
        public Vector2 position;
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        /// <summary>
        /// Always 1280 by 720, even after SetResolution; Unity reports the display's real mode.
        /// </summary>
        public static Resolution currentResolution { get { return new Resolution { width = 1280, height = 720 }; } }
        public static int sleepTimeout { get; set; }
        public static ScreenOrientation orientation { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; }
        public static bool autorotateToLandscapeRight { get; set; }
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }

        /// <summary>
        /// The fullscreen flag is ignored and the size changes at once, as nothing is drawn.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; }
    }

    // No touch screen and no mouse; keys come from the host (Player.PressKey) and are down for one frame.
    public static class Input
    {
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), next = new HashSet<KeyCode>();

        public static bool simulateMouseWithTouches { get; set; } = true;
        public static Touch[] touches { get { return new Touch[0]; } }
        public static Vector3 mousePosition { get; internal set; }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }

        internal static void NextFrame() { down.Clear(); down.UnionWith(next); next.Clear(); }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                byte[] h = System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                return Convert.ToHexString(h).ToLowerInvariant();
            }
        }
    }

    public static class Profiler
    {
        static uint Heap { get { return (uint)Math.Min(uint.MaxValue, GC.GetGCMemoryInfo().HeapSizeBytes); } }
        public static uint GetTotalAllocatedMemory() { return (uint)Math.Min(uint.MaxValue, GC.GetTotalMemory(false)); }
        public static uint GetTotalReservedMemory() { return (uint)Math.Min(uint.MaxValue, Environment.WorkingSet); }
        public static uint GetTotalUnusedReservedMemory() { return GetTotalReservedMemory() - Math.Min(GetTotalReservedMemory(), GetTotalAllocatedMemory()); }
        public static uint GetMonoHeapSize() { return Math.Max(Heap, GetMonoUsedSize()); }
        public static uint GetMonoUsedSize() { return GetTotalAllocatedMemory(); }
    }

    public static class Caching
    {
        // Downloads are never cached here, so there is nothing to remove.
        public static bool CleanCache() { return true; }
    }
}
