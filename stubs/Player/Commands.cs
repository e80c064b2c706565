// Stands in for the Unity player's input and screen: typed commands that click, type, wait and show what would be drawn.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;

namespace GameStart
{
    /// <summary>
    /// click &lt;object&gt; &lt;handler&gt; (object: name, path or name#n) | input &lt;object&gt; &lt;text&gt; | key &lt;KeyCode&gt; | wait &lt;seconds&gt; | show | quit.
    /// </summary>
    public class Commands
    {
        readonly bool realTime;

        /// <summary>Set once quit was typed or the game quit itself.</summary>
        public bool Quit { get { return quit || UnityEngine.Player.HasQuit; } }
        bool quit;

        /// <param name="realTime">Whether frames take their time on the clock (the program) or run at once (tests).</param>
        public Commands(bool realTime) { this.realTime = realTime; }

        /// <summary>Runs one frame, in real time if so made.</summary>
        public void Frame()
        {
            UnityEngine.Player.Step();
            if (realTime) Thread.Sleep((int)(UnityEngine.Player.FrameStep * 1000));
        }

        public void Execute(string line, TextWriter output)
        {
            string[] w = line.Trim().Split((char[])null, 3, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) return;
            GameObject g = w.Length > 1 ? Find(w[1]) : null;
            if (w[0] == "click" && w.Length == 3) Click(g, w[1], w[2], output);
            else if (w[0] == "input" && w.Length >= 2)
            {
                UIInput field = g != null ? g.GetComponent<UIInput>() : null;
                if (field == null) output.WriteLine("no active input named " + w[1]);
                else field.value = w.Length == 3 ? w[2] : "";
            }
            else if (w[0] == "drag" && w.Length >= 2) Drag(g, w[1], w.Length == 3 ? GameObject.Find(w[2]) : null, output);
            else if (w[0] == "key" && w.Length == 2 && Enum.TryParse(w[1], out KeyCode key)) UnityEngine.Player.PressKey(key);
            else if (w[0] == "wait" && w.Length == 2 && float.TryParse(w[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float s))
                for (int i = (int)Math.Ceiling(s / UnityEngine.Player.FrameStep - 1e-4); i > 0 && !Quit; i--) Frame();
            else if (w[0] == "show" && w.Length == 1)
                foreach (GameObject r in UnityEngine.Player.SceneObjects().Where(o => o.transform.parent == null)) Show(r.transform, 0, output);
            else if (w[0] == "quit" && w.Length == 1) Stop();
            else output.WriteLine("unknown command: " + line.Trim());
        }

        // An object by name or path; name#n picks the n-th active object of that name, in creation order (store items, catalogs ...).
        static GameObject Find(string name)
        {
            int i = name.LastIndexOf('#');
            if (i < 0 || !int.TryParse(name.Substring(i + 1), out int n)) return GameObject.Find(name);
            return UnityEngine.Player.SceneObjects().Where(o => o.activeInHierarchy && o.name == name.Substring(0, i)).Skip(n - 1).FirstOrDefault();
        }

        // The click of a button wired to this handler: the components of the object, or else of its nearest parent, that have
        // it run it (as a message reaches every component of its object), with UIButton.current naming the clicked button meanwhile.
        static void Click(GameObject g, string name, string handler, TextWriter output)
        {
            if (g == null) { output.WriteLine("no active object named " + name); return; }
            for (Transform t = g.transform; t != null; t = t.parent)
            {
                bool ran = false;
                foreach (MonoBehaviour b in t.gameObject.GetComponents<MonoBehaviour>())
                    for (Type type = b.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
                    {
                        MethodInfo m = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                            .FirstOrDefault(x => x.Name == handler && (x.GetParameters().Length == 0 || x.GetParameters().Length == 1 && x.GetParameters()[0].ParameterType == typeof(GameObject)));
                        if (m == null) continue;
                        UIButton previous = UIButton.current;
                        UIButton.current = g.GetComponent<UIButton>();
                        try { m.Invoke(b, m.GetParameters().Length == 0 ? null : new object[] { g }); }
                        catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                        finally { UIButton.current = previous; }
                        ran = true;
                        break;
                    }
                if (ran) return;
            }
            output.WriteLine("no handler " + handler + " on " + name + " or its parents");
        }

        // A drag of the object (drag <object> [<target>]): the press, one drag step, the trigger of the target's collider
        // when it is named and both colliders are on (the physics' part), and the release.
        static void Drag(GameObject g, string name, GameObject target, TextWriter output)
        {
            if (g == null) { output.WriteLine("no active object named " + name); return; }
            UnityEngine.Player.Send(g, "OnPress", true);
            UnityEngine.Player.Send(g, "OnDrag", Vector2.zero);
            if (target != null && target.GetComponent<Collider>() is Collider c && c.enabled && (g.GetComponent<Collider>() == null || g.GetComponent<Collider>().enabled))
                UnityEngine.Player.Send(g, "OnTriggerEnter", c);
            UnityEngine.Player.Send(g, "OnPress", false);
        }

        // The renderer's part: one line per active object carrying a label or input with text or one of the game's components.
        static void Show(Transform t, int depth, TextWriter output)
        {
            GameObject g = t.gameObject;
            if (!g.activeSelf) return;
            string[] game = g.GetComponents<MonoBehaviour>().Where(b => b.GetType().Assembly == typeof(HomeManager).Assembly).Select(b => b.GetType().Name).ToArray();
            UILabel label = g.GetComponent<UILabel>();
            UIInput input = g.GetComponent<UIInput>();
            string text = label != null ? label.text : input != null ? input.value : null;
            text = string.IsNullOrEmpty(text) ? null : text.Replace("\n", "\\n");
            if (game.Length > 0 || text != null)
            {
                output.WriteLine(new string(' ', 2 * depth) + g.name + (game.Length > 0 ? " [" + string.Join(", ", game) + "]" : "") + (text != null ? ": " + text : ""));
                depth++;
            }
            foreach (Transform k in t) Show(k, depth, output);
        }

        // Quits as the player does: OnApplicationQuit, then every object is destroyed (so the game saves what it saves on destroy).
        public void Stop()
        {
            if (quit) return;
            quit = true;
            Application.Quit();
            foreach (GameObject r in UnityEngine.Player.SceneObjects().Where(o => o.transform.parent == null)) UnityEngine.Object.DestroyImmediate(r);
        }
    }
}
