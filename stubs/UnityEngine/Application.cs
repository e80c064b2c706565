// Stand-in for Unity's Application, Time, Debug, Resources, TextAsset and PlayerPrefs, seen from a headless desktop player.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, IPhonePlayer = 8, WindowsEditor = 7, Android = 11, LinuxPlayer = 13 }

    public static class Application
    {
        /// <summary>
        /// Fixed to LinuxPlayer whatever the machine, unlike Unity, which reports the platform it
        /// runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static string persistentDataPath { get { return Directory.CreateDirectory(Player.PersistentDataPath).FullName; } }
        public static string dataPath { get { return Path.Combine(Player.AssetsRoot, "Assets"); } }
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
        public static int targetFrameRate { get; set; } = -1;
        public static string loadedLevelName { get; internal set; }
        public static int loadedLevel { get; internal set; } = -1;

        // The level loads at the end of the frame.
        public static void LoadLevel(string name) { Player.RequestLevel(name); }
        public static AsyncOperation LoadLevelAsync(string levelName) { return Player.RequestLevel(levelName); }

        public static void Quit() { Player.Quit(); }
        /// <summary>
        /// Only logs the address; Unity opens it in the system browser.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance(float step)
        {
            frameCount++;
            // Advances by the host's step, not by wall-clock time as in Unity, so it stays in step
            // with game time when timeScale is 1.
            realtimeSinceStartup += step;
            deltaTime = step * timeScale;
            time += deltaTime;
        }
        internal static void Reset() { time = deltaTime = realtimeSinceStartup = 0; frameCount = 0; timeScale = 1f; }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.Out.WriteLine(message); }
        public static void LogWarning(object message) { Console.Out.WriteLine(message); }
        public static void LogError(object message) { Console.Error.WriteLine(message); }
        public static void LogException(Exception exception) { Console.Error.WriteLine(exception); }
    }

    public static class Resources
    {
        // A TextAsset from Assets/Resources/<path>.xml|.txt|.bytes, or a placeholder prefab; null when missing.
        public static Object Load(string path) { return Player.LoadResource(path); }
        /// <summary>
        /// The operation comes back already done with progress 1; in Unity it finishes over later
        /// frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { GC.Collect(); return new AsyncOperation { isDone = true, progress = 1f }; }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        internal TextAsset(byte[] data) { this.data = data; }

        public string text { get { return Decode(data); } }
        public byte[] bytes { get { return data; } }
        public override string ToString() { return text; }

        internal static string Decode(byte[] b) { return new StreamReader(new MemoryStream(b), Encoding.UTF8, true).ReadToEnd(); }
    }

    // Kept in a file under persistentDataPath, one "type key value" line per entry.
    public static class PlayerPrefs
    {
        static Dictionary<string, object> prefs;
        static string FilePath { get { return Path.Combine(Player.PersistentDataPath, "PlayerPrefs.txt"); } }

        static Dictionary<string, object> Prefs
        {
            get
            {
                if (prefs != null) return prefs;
                prefs = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        string[] p = line.Split('\t');
                        if (p.Length != 3) continue;
                        string key = Uri.UnescapeDataString(p[1]), v = Uri.UnescapeDataString(p[2]);
                        prefs[key] = p[0] == "i" ? int.Parse(v) : p[0] == "f" ? float.Parse(v, System.Globalization.CultureInfo.InvariantCulture) : (object)v;
                    }
                return prefs;
            }
        }
        internal static void Unload() { prefs = null; }

        public static void SetInt(string key, int value) { Prefs[key] = value; }
        public static void SetFloat(string key, float value) { Prefs[key] = value; }
        public static void SetString(string key, string value) { Prefs[key] = value; }
        public static int GetInt(string key, int defaultValue = 0) { return Prefs.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { return Prefs.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return Prefs.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }

        public static void Save()
        {
            var sb = new StringBuilder();
            foreach (var p in Prefs)
            {
                string type = p.Value is int ? "i" : p.Value is float ? "f" : "s";
                string v = p.Value is float f ? f.ToString("R", System.Globalization.CultureInfo.InvariantCulture) : p.Value.ToString();
                sb.Append(type).Append('\t').Append(Uri.EscapeDataString(p.Key)).Append('\t').Append(Uri.EscapeDataString(v)).Append('\n');
            }
            Directory.CreateDirectory(Player.PersistentDataPath);
            File.WriteAllText(FilePath, sb.ToString());
        }
    }
}
