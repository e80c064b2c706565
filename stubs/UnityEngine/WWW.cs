// Stand-in for Unity's WWW and AssetBundle: local files and file:// URLs are read; any other URL fails, as offline.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public sealed class WWW
    {
        readonly string url;
        readonly byte[] data;

        public WWW(string url)
        {
            this.url = url;
            string path = url.StartsWith("file://") ? url.Substring(7) : url;
            int scheme = path.IndexOf("://", StringComparison.Ordinal);
            if (scheme >= 0)
            {
                string host = path.Substring(scheme + 3).Split('/')[0];
                error = "Could not resolve host: " + host;
            }
            else if (File.Exists(path)) data = File.ReadAllBytes(path);
            else error = "Couldn't open file " + path;
            // The request is complete before the constructor returns, whereas Unity's WWW
            // downloads in the background and isDone turns true later.
            isDone = true;
        }

        /// <summary>
        /// The version is ignored and nothing is cached, whereas Unity keeps downloaded bundles in
        /// its cache by version and reuses them.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }

        public bool isDone { get; private set; }
        public string error { get; private set; }
        public string text { get { return data == null ? "" : TextAsset.Decode(data); } }
        public AssetBundle assetBundle { get { return data == null ? null : AssetBundle.Read(data, url); } }
    }

    public sealed class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public sealed class AssetBundle : Object
    {
        readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        // Unity's bundle format cannot be decoded here, so data that claims to be a bundle fails as undecodable data does.
        internal static AssetBundle Read(byte[] data, string source)
        {
            Debug.LogError("The asset bundle '" + source + "' can't be loaded because it was not built with the right version or build target.");
            return null;
        }

        public static AssetBundleCreateRequest CreateFromMemory(byte[] binary)
        {
            return new AssetBundleCreateRequest { assetBundle = Read(binary, "memory"), isDone = true, progress = 1f };
        }

        public Object mainAsset { get { return Load(name); } }
        public bool Contains(string name) { return assets.ContainsKey(name); }
        public Object Load(string name) { return assets.TryGetValue(name, out Object o) ? o : null; }
        public Object Load(string name, Type type) { Object o = Load(name); return type.IsInstanceOfType(o) ? o : null; }
        public Object[] LoadAll() { return new List<Object>(assets.Values).ToArray(); }
        public Object[] LoadAll(Type type) { return new List<Object>(assets.Values).FindAll(type.IsInstanceOfType).ToArray(); }
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (Object o in assets.Values) Player.DestroyNow(o);
            assets.Clear();
            destroyed = true;
        }
    }
}
