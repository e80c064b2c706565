// Stand-in for the Unity player itself: the frame loop, messages, coroutines, destruction, cloning,
// scene loading and resources, with the host API used by the start program and the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Player
    {
        /// <summary>Seconds of game time one frame lasts.</summary>
        public static float FrameStep = 0.02f;
        /// <summary>Length of a placeholder animation clip whose length was not set.</summary>
        public static float DefaultClipLength = 1f;
        static string s_data, s_root;

        /// <summary>Folder behind Application.persistentDataPath (PlayerPrefs and the game's saves).</summary>
        public static string PersistentDataPath
        {
            get { return s_data ??= Path.Combine(Path.GetTempPath(), "UnityPlayerData"); }
            set { s_data = value; PlayerPrefs.Unload(); }
        }
        /// <summary>Folder holding Assets/Resources and Assets/StreamingAssets.</summary>
        public static string AssetsRoot
        {
            get { return s_root ??= FindRoot(Directory.GetCurrentDirectory()) ?? FindRoot(AppContext.BaseDirectory) ?? Directory.GetCurrentDirectory(); }
            set { s_root = value; }
        }
        static string FindRoot(string dir)
        {
            for (var d = new DirectoryInfo(dir); d != null; d = d.Parent)
                if (Directory.Exists(Path.Combine(d.FullName, "Assets"))) return d.FullName;
            return null;
        }

        internal static readonly List<GameObject> all = new List<GameObject>();
        static readonly List<MonoBehaviour> live = new List<MonoBehaviour>(), toStart = new List<MonoBehaviour>();
        static readonly List<Object> toDestroy = new List<Object>();
        static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<Component> ticking = new List<Component>();
        static readonly List<string> sceneOrder = new List<string>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
        static readonly Dictionary<string, Type> prefabTypes = new Dictionary<string, Type>();
        static readonly Dictionary<string, float> clipLengths = new Dictionary<string, float>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        static string pendingLevel;
        static AsyncOperation pendingOp;
        static int phase;

        class Invocation { public MonoBehaviour b; public string name; public float at, rate; }

        // ---- host API ----

        /// <summary>Registers the code that builds the scene of this name (its root objects).</summary>
        public static void RegisterScene(string name, Action build)
        {
            if (!scenes.ContainsKey(name)) sceneOrder.Add(name);
            scenes[name] = build;
        }

        /// <summary>Loads a scene now, as Application.LoadLevel does at the end of a frame.</summary>
        public static void LoadScene(string name) { Load(name); }

        /// <summary>Runs frames of FrameStep seconds until the given game time has passed.</summary>
        public static void Run(float seconds)
        {
            int n = (int)Math.Ceiling(seconds / FrameStep - 1e-4);
            for (int i = 0; i < n; i++) Step();
        }

        /// <summary>Runs one frame: Start, Update, Invoke, coroutines, animations, LateUpdate, end of frame, Destroy, level load.</summary>
        public static void Step()
        {
            Time.Advance(FrameStep);
            Input.NextFrame();
            RunStarts();
            // Step sends no FixedUpdate or OnGUI message itself, and every frame advances time by
            // the fixed FrameStep. Unity's player loop also calls those messages and measures a
            // varying deltaTime between frames.
            foreach (MonoBehaviour b in live.ToArray()) if (b.on && b.started) Call(b, "Update");
            RunInvokes();
            RunRoutines(false);
            foreach (Component c in ticking.ToArray()) c.Tick(Time.deltaTime);
            foreach (MonoBehaviour b in live.ToArray()) if (b.on && b.started) Call(b, "LateUpdate");
            RunRoutines(true);
            Object[] dead = toDestroy.ToArray();
            toDestroy.Clear();
            foreach (Object o in dead) DestroyNow(o);
            if (pendingLevel != null)
            {
                string level = pendingLevel;
                AsyncOperation op = pendingOp;
                pendingLevel = null; pendingOp = null;
                Load(level);
                if (op != null) { op.progress = 1f; op.isDone = true; }
            }
        }

        /// <summary>A blank prefab asset: a template GameObject outside the scene that gets no messages until instantiated.</summary>
        public static GameObject CreatePrefab(string name, params Type[] components)
        {
            var g = new GameObject(name) { asset = true };
            foreach (Type t in components) g.AddComponent(t);
            return g;
        }

        /// <summary>The component carried by placeholder prefabs loaded from resource paths starting with this prefix.</summary>
        public static void RegisterPrefabComponent(string resourcePathPrefix, Type component) { prefabTypes[resourcePathPrefix] = component; }

        /// <summary>Sets the length of the placeholder animation clips of this name.</summary>
        public static void SetClipLength(string clipName, float seconds) { clipLengths[clipName] = seconds; }

        /// <summary>A scene object by name or path ("Root/Child"); active ones first, then inactive ones.</summary>
        public static GameObject Find(string nameOrPath)
        {
            GameObject g = GameObject.Find(nameOrPath);
            if (g) return g;
            string[] parts = nameOrPath.Trim('/').Split('/');
            foreach (GameObject o in SceneObjects())
            {
                Transform t = o.transform;
                int i = parts.Length - 1;
                while (i >= 0 && t != null && t.go.name == parts[i]) { t = t.m_parent; i--; }
                if (i < 0) return o;
            }
            return null;
        }

        /// <summary>Every GameObject in the scene (not prefab assets), in creation order.</summary>
        public static GameObject[] SceneObjects() { return all.Where(g => !g.IsAsset).ToArray(); }

        /// <summary>Delivers a message to the scripts of an active object, as SendMessage does; false if none receives it.</summary>
        public static bool Send(GameObject obj, string method, object arg = null) { return Deliver(obj, method, arg, arg != null); }

        /// <summary>The key is down (Input.GetKeyDown) during the next frame.</summary>
        public static void PressKey(KeyCode key) { Input.next.Add(key); }

        /// <summary>A blank asset (Material, Texture, AudioClip, AnimationClip, Mesh ...) of this name, for the fields a scene or prefab would fill.</summary>
        public static T CreateAsset<T>(string name) where T : Object
        {
            T o = (T)Activator.CreateInstance(typeof(T), true);
            o.name = name;
            return o;
        }

        /// <summary>Set once Application.Quit ran: the host should stop running frames.</summary>
        public static bool HasQuit { get; private set; }

        /// <summary>Sends OnApplicationPause(paused) to every script, as when the app goes to or comes back from the background.</summary>
        public static void Pause(bool paused) { foreach (MonoBehaviour b in live.ToArray()) if (b.on) Call(b, "OnApplicationPause", paused, true); }

        internal static void Quit()
        {
            if (HasQuit) return;
            foreach (MonoBehaviour b in live.ToArray()) if (b.on) Call(b, "OnApplicationQuit");
            PlayerPrefs.Save();
            HasQuit = true;
        }

        /// <summary>Forgets every object, scene, resource, timer, preference and registration.</summary>
        public static void Reset()
        {
            foreach (GameObject g in all) { g.destroyed = true; foreach (Component c in g.comps) c.destroyed = true; }
            all.Clear(); live.Clear(); toStart.Clear(); toDestroy.Clear(); routines.Clear(); invokes.Clear(); ticking.Clear();
            sceneOrder.Clear(); scenes.Clear(); resources.Clear(); prefabTypes.Clear(); clipLengths.Clear();
            pendingLevel = null; pendingOp = null; HasQuit = false;
            Application.loadedLevelName = null; Application.loadedLevel = -1;
            Time.Reset();
            Input.down.Clear(); Input.next.Clear();
            PlayerPrefs.Unload();
        }

        // ---- messages ----

        static MethodInfo Method(Type type, string name, bool arg)
        {
            string key = type.FullName + "|" + name + "|" + arg;
            if (methods.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    int n;
                    if (m.Name != name || m.IsGenericMethodDefinition || (n = m.GetParameters().Length) > 1) continue;
                    if (found == null || (n == 1) == arg) found = m;
                }
            return methods[key] = found;
        }

        internal static bool Call(MonoBehaviour b, string name, object arg = null, bool hasArg = false)
        {
            MethodInfo m = Method(b.GetType(), name, hasArg);
            if (m == null) return false;
            try
            {
                object r = m.Invoke(b, m.GetParameters().Length == 0 ? null : new[] { arg });
                if (r is IEnumerator e && b.go.activeInHierarchy) StartCoroutine(b, e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (ArgumentException e) { Debug.LogException(e); }
            return true;
        }

        internal static bool Deliver(GameObject g, string name, object arg, bool hasArg)
        {
            if (!g.activeInHierarchy) return false;
            bool found = false;
            foreach (Component c in g.comps.ToArray())
                if (c is MonoBehaviour b && !b.destroyed) found |= Call(b, name, arg, hasArg);
            return found;
        }

        internal static List<GameObject> Tree(GameObject g, List<GameObject> list = null)
        {
            list ??= new List<GameObject>();
            list.Add(g);
            foreach (Transform t in g.transform.kids) Tree(t.go, list);
            return list;
        }

        internal static IEnumerable<Object> FindAll(Type type)
        {
            foreach (GameObject g in all.ToArray())
                if (g.activeInHierarchy)
                    foreach (Component c in g.comps)
                        if (type.IsInstanceOfType(c) && (!(c is Behaviour b) || b.m_enabled)) yield return c;
        }

        // Awake once the object is active in the hierarchy; OnEnable/OnDisable as active-and-enabled changes.
        internal static void Refresh(MonoBehaviour b)
        {
            if (b.destroyed) return;
            bool act = b.go.activeInHierarchy;
            if (act && !b.awoken)
            {
                b.awoken = true;
                live.Add(b);
                Call(b, "Awake");
                if (b.destroyed) return;
                act = b.go.activeInHierarchy;
            }
            if (!act) StopCoroutines(b, c => true);
            bool want = act && b.m_enabled;
            if (want == b.on) return;
            b.on = want;
            if (!want) { Call(b, "OnDisable"); return; }
            Call(b, "OnEnable");
            if (!b.started) toStart.Add(b);
        }

        internal static void RefreshTree(GameObject g)
        {
            foreach (Component c in g.comps.ToArray()) if (c is MonoBehaviour b) Refresh(b);
            foreach (Transform t in g.transform.kids.ToArray()) RefreshTree(t.go);
        }

        static void RunStarts()
        {
            while (toStart.Count > 0)
            {
                MonoBehaviour[] l = toStart.ToArray();
                toStart.Clear();
                foreach (MonoBehaviour b in l)
                    if (!b.started && b.on) { b.started = true; Call(b, "Start"); }
            }
        }

        // ---- destruction ----

        internal static void QueueDestroy(Object o) { toDestroy.Add(o); }

        internal static void DestroyNow(Object o)
        {
            if (!o) return;
            if (o is GameObject g)
            {
                if (g.dying) return;
                List<GameObject> tree = Tree(g);
                foreach (GameObject x in tree) x.dying = true;
                foreach (GameObject x in tree)
                    foreach (Component c in x.comps.ToArray())
                        if (c is MonoBehaviour b && b.on) { b.on = false; Call(b, "OnDisable"); }
                foreach (GameObject x in tree)
                    foreach (Component c in x.comps.ToArray())
                        if (c is MonoBehaviour b) Kill(b);
                g.transform.m_parent?.kids.Remove(g.transform);
                foreach (GameObject x in tree)
                {
                    foreach (Component c in x.comps) { c.destroyed = true; ticking.Remove(c); }
                    x.destroyed = true;
                    all.Remove(x);
                }
            }
            else if (o is Transform)
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (o is Component c)
            {
                if (c is MonoBehaviour b)
                {
                    if (b.on) { b.on = false; Call(b, "OnDisable"); }
                    Kill(b);
                }
                c.go.comps.Remove(c);
                ticking.Remove(c);
                c.destroyed = true;
            }
            else o.destroyed = true;
        }

        static void Kill(MonoBehaviour b)
        {
            StopCoroutines(b, c => true);
            invokes.RemoveAll(i => i.b == b);
            if (b.awoken) Call(b, "OnDestroy");
            live.Remove(b);
            b.destroyed = true;
        }

        // ---- coroutines and Invoke ----

        internal static Coroutine StartCoroutine(MonoBehaviour b, IEnumerator routine)
        {
            if (!b.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + b.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = b };
            c.stack.Push(routine);
            routines.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                if (c.stack.Count == 0) { End(c); return; }
                IEnumerator e = c.stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception x) { Debug.LogException(x); End(c); return; }
                if (c.done) return;
                if (!more) { c.stack.Pop(); continue; }
                object y = e.Current;
                if (y is IEnumerator n) { c.stack.Push(n); continue; }
                c.wait = y;
                c.frame = Time.frameCount;
                c.phase = phase;
                if (y is WaitForSeconds w) c.until = Time.time + w.seconds;
                return;
            }
        }

        static void End(Coroutine c) { c.done = true; routines.Remove(c); }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            object w = c.wait;
            if (w is WaitForEndOfFrame) return endOfFrame && c.phase < phase;
            if (endOfFrame || Time.frameCount <= c.frame) return false;
            if (w is WaitForSeconds) return Time.time >= c.until - 1e-4f;
            if (w is Coroutine o) return o.done;
            if (w is WWW www) return www.isDone;
            if (w is AsyncOperation op) return op.isDone;
            // Any other yielded value resumes in the next frame's first coroutine pass. A yield
            // meant to wait for the physics step therefore resumes in the Update phase here, where
            // Unity would resume it after FixedUpdate.
            return true;
        }

        static void RunRoutines(bool endOfFrame)
        {
            phase++;
            foreach (Coroutine c in routines.ToArray()) if (!c.done && Ready(c, endOfFrame)) Advance(c);
        }

        internal static void StopCoroutines(MonoBehaviour b, Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in routines.ToArray()) if (c.owner == (object)b && which(c)) End(c);
        }

        internal static void AddInvoke(MonoBehaviour b, string name, float time, float rate)
        {
            invokes.Add(new Invocation { b = b, name = name, at = Time.time + time, rate = rate });
        }

        internal static void CancelInvoke(MonoBehaviour b, string name) { invokes.RemoveAll(i => i.b == (object)b && (name == null || i.name == name)); }

        static void RunInvokes()
        {
            foreach (Invocation i in invokes.ToArray())
            {
                if (!invokes.Contains(i) || Time.time < i.at - 1e-4f) continue;
                if (i.rate < 0) invokes.Remove(i);
                else i.at += Math.Max(i.rate, FrameStep);
                if (!Call(i.b, i.name)) Debug.LogError("Trying to Invoke method: " + i.b.GetType().Name + "." + i.name + " couldn't be called.");
            }
        }

        // ---- cloning ----

        internal static Object Clone(Object original)
        {
            GameObject src = original as GameObject ?? (original as Component)?.go;
            if (src == null) return original ? original.Copy() : null;
            var map = new Dictionary<Object, Object>();
            GameObject root = Shell(src, null, map);
            foreach (var p in map.ToArray())
                if (p.Key is Component c && !(c is Transform)) CopyFields(c, (Component)p.Value, map);
            root.name = src.name + "(Clone)";
            root.transform.lp = src.transform.position;
            root.transform.lr = src.transform.rotation;
            RefreshTree(root);
            return map[original];
        }

        static GameObject Shell(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var g = new GameObject(src.name) { layer = src.layer, m_active = src.m_active };
            map[src] = g;
            map[src.transform] = g.transform;
            Transform t = g.transform;
            t.lp = src.transform.lp; t.lr = src.transform.lr; t.ls = src.transform.ls;
            if (parent != null) { t.m_parent = parent; parent.kids.Add(t); }
            foreach (Component c in src.comps)
            {
                if (c is Transform) continue;
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.go = g;
                if (c is Behaviour b) ((Behaviour)n).m_enabled = b.m_enabled;
                g.comps.Add(n);
                map[c] = n;
            }
            foreach (Transform k in src.transform.kids) Shell(k.go, t, map);
            return g;
        }

        // Copies what Unity would serialize: public fields of the game's types (all fields of the engine's own) holding
        // values, strings, engine objects, [Serializable] classes, or arrays and lists of those. Lists, arrays and
        // [Serializable] classes are copied, not shared; references into the cloned hierarchy are remapped to the clone.
        static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0)
        {
            for (Type t = from.GetType(); t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && (engine || f.IsPublic) && !f.IsDefined(typeof(NonSerializedAttribute), false) && Serialized(Element(f.FieldType) ?? f.FieldType))
                        f.SetValue(to, Copy(f.GetValue(from), f.FieldType, map, depth));
            }
        }

        static Type Element(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 ? t.GetElementType() : typeof(object);
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
        }

        static bool Serialized(Type t)
        {
            return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || Custom(t);
        }

        static bool Custom(Type t)
        {
            return t.IsClass && !t.IsAbstract && !t.IsGenericType && t.IsDefined(typeof(SerializableAttribute), false)
                && t.Namespace?.StartsWith("System") != true && !typeof(Delegate).IsAssignableFrom(t);
        }

        static object Copy(object v, Type type, Dictionary<Object, Object> map, int depth)
        {
            if (v == null || type.IsValueType || v is string) return v;
            if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
            Type et = Element(type);
            if (type.IsArray)
            {
                var a = (Array)v;
                Array n = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(Copy(a.GetValue(i), et, map, depth), i);
                return n;
            }
            if (et != null)
            {
                var n = (IList)Activator.CreateInstance(type);
                foreach (object x in (IList)v) n.Add(Copy(x, et, map, depth));
                return n;
            }
            // A [Serializable] object nested more than seven levels below the component comes out
            // null in the clone. Unity's serializer stops at its own depth limit of ten instead.
            if (depth >= 7) return null;
            Type vt = v.GetType();
            object c = vt.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(vt, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(vt);
            CopyFields(v, c, map, depth + 1);
            return c;
        }

        // ---- scenes ----

        internal static AsyncOperation RequestLevel(string name)
        {
            if (!scenes.ContainsKey(name))
            {
                Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            pendingLevel = name;
            return pendingOp = new AsyncOperation();
        }

        static void Load(string name)
        {
            if (!scenes.TryGetValue(name, out Action build))
            {
                Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            foreach (GameObject g in all.ToArray())
                if (!g.destroyed && !g.IsAsset && g.transform.m_parent == null && !g.keep) DestroyNow(g);
            bool first = Application.loadedLevelName == null;
            Application.loadedLevelName = name;
            Application.loadedLevel = sceneOrder.IndexOf(name);
            try { build(); }
            catch (Exception e) { Debug.LogException(e); }
            // as in Unity, the first scene of the run gets no OnLevelWasLoaded
            if (!first) foreach (MonoBehaviour b in live.ToArray()) if (b.on) Call(b, "OnLevelWasLoaded", Application.loadedLevel, true);
        }

        // ---- resources ----

        internal static Object LoadResource(string path)
        {
            if (resources.TryGetValue(path, out Object o) && o) return o;
            string file = Path.Combine(AssetsRoot, "Assets", "Resources", path);
            string name = path.Substring(path.LastIndexOf('/') + 1);
            foreach (string ext in new[] { ".xml", ".txt", ".bytes" })
                if (File.Exists(file + ext)) o = new TextAsset(File.ReadAllBytes(file + ext)) { name = name };
            if (o == null)
            {
                Type type = prefabTypes.Where(p => path.StartsWith(p.Key)).OrderByDescending(p => p.Key.Length).Select(p => p.Value).FirstOrDefault();
                if (type == null && path.StartsWith("Bundles/") && path.Split('/').Length == 3) type = ComponentType(name);
                // No other asset file is read from disk. A path matching a registered prefix, or
                // "Bundles/<folder>/<ComponentName>", yields a blank prefab carrying only that
                // component, where Unity would load the real saved asset.
                if (type != null) o = CreatePrefab(name, type);
            }
            if (o != null) resources[path] = o;
            return o;
        }

        static Type ComponentType(string name)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type t in types) if (t.Name == name && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract) return t;
            }
            return null;
        }

        internal static float ClipLength(string clip) { return clipLengths.TryGetValue(clip, out float s) ? s : DefaultClipLength; }
    }
}
