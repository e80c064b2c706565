// Stands in for the Unity player's scene files: builds the scenes login, home, battle and loading in code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CroodsLibs;
using UnityEngine;

namespace GameStart
{
    /// <summary>
    /// The scenes of the build: each builder makes the scene's root objects inactive, puts the game's classes on them,
    /// lets the Filler fill what the scene would fill, then activates the roots so Awake and Start run as in Unity.
    /// </summary>
    public static class Scenes
    {
        static readonly List<GameObject> roots = new List<GameObject>();

        /// <summary>Uses this persistent data folder, registers the scenes and loads the first one, as the player does on start.</summary>
        public static void Start(string scene, string dataPath)
        {
            UnityEngine.Player.PersistentDataPath = dataPath;
            UnityEngine.Player.RegisterScene("login", Login);
            UnityEngine.Player.RegisterScene("home", Home);
            UnityEngine.Player.RegisterScene("battle", Battle);
            UnityEngine.Player.RegisterScene("loading", Loading);
            // Resource prefabs whose names the code builds.
            UnityEngine.Player.RegisterPrefabComponent("Bundles/Task/", typeof(UITaskItem));
            UnityEngine.Player.RegisterPrefabComponent("Bundles/Root/PrefabUIBoat", typeof(UIBoatRootItem));
            UnityEngine.Player.RegisterPrefabComponent("Bundles/Root/PrefabUIIsland", typeof(UIIslandItem));
            UnityEngine.Player.RegisterPrefabComponent("Bundles/Skill/", typeof(FightSkill));
            UnityEngine.Player.RegisterPrefabComponent("Bundles/Helper/", typeof(UIMask));
            UnityEngine.Player.RegisterPrefabComponent("Bundles/Avatar/", typeof(Avatar));
            Filler.FillResources();
            // The hero's prefab carries the hero's AI, which keeps it behind the warriors.
            ((GameObject)Resources.Load("Bundles/Avatar/Hero")).GetComponent<Avatar>().PrefabAIFighter = UnityEngine.Player.CreatePrefab("AIHero", typeof(AvatarAIHero)).GetComponent<AvatarAIHero>();
            UnityEngine.Player.LoadScene(scene);
        }

        /// <summary>
        /// Forgets the run, as a fresh process would: the engine's objects, the prefabs, the game's data and account state,
        /// its server connections, and every static field or event handler of the game still pointing at a destroyed object.
        /// </summary>
        public static void Reset()
        {
            // its connections end with it, while the dispatcher that hears them close is still there
            if (NetworkDispatcher.Instance != null) { NetworkDispatcher.Instance.DisconnectLoginServer(); NetworkDispatcher.Instance.DisconnectGameServer(); }
            UnityEngine.Player.Reset();
            Filler.Reset();
            roots.Clear();
            CommonManager.Instance.ClearAllInsts();
            LocalDataManager.Instance = new LocalDataManager();
            BattleInfo.Instance = new BattleInfo();
            AccountInfo.WorkingOnNetwork = false;
            AccountInfo.AccountID = 0;
            AccountInfo.TribeInstID = 0;
            AccountInfo.Option = new AccountInfo.UserOption();
            Common.CurrentVersion = -1;
            NetworkDefine.ErrorStrings.Clear();
            foreach (Type t in typeof(HomeManager).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
                foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.IsLiteral || f.IsInitOnly) continue;
                    object v = f.GetValue(null);
                    // The dispatcher stays: late callbacks of the ended run's sockets still queue their events on it (the next
                    // NetworkDispatcher.Awake sees it destroyed and takes its place).
                    if (v is UnityEngine.Object o && !o && !(o is NetworkDispatcher)) f.SetValue(null, null);
                    else if (v is Delegate d)
                        f.SetValue(null, Delegate.Combine(d.GetInvocationList().Where(h => !(h.Target is UnityEngine.Object x) || x).ToArray()));
                }
        }

        static GameObject Root(string name, params Type[] components)
        {
            var g = new GameObject(name);
            g.SetActive(false);
            foreach (Type t in components) Filler.Add(g, t);
            roots.Add(g);
            return g;
        }

        static T Put<T>(GameObject parent, string name) where T : Component { return Filler.Child(parent, name, typeof(T)).GetComponent<T>(); }

        // Fills every game component of the new roots, then activates them in order.
        static void Activate()
        {
            GameObject[] list = roots.ToArray();
            roots.Clear();
            foreach (GameObject r in list)
                foreach (MonoBehaviour b in r.GetComponentsInChildren<MonoBehaviour>(true))
                    if (b.GetType().Assembly == typeof(HomeManager).Assembly) Filler.Fill(b);
            foreach (GameObject r in list) r.SetActive(true);
        }

        static void Login()
        {
            GameObject ui = Root("UIRoot", typeof(UIRoot), typeof(Login));
            var login = ui.GetComponent<Login>();
            login.LoginBoxRoot = Filler.Child(ui, "LoginBoxRoot", typeof(TweenScale));
            login.UIInputUsername = Put<UIInput>(login.LoginBoxRoot, "UIInputUsername");
            login.UIInputPassword = Put<UIInput>(login.LoginBoxRoot, "UIInputPassword");
            login.UIBtnStart = Put<UIButton>(login.LoginBoxRoot, "BtnStart");
            login.UIBtnNew = Put<UIButton>(login.LoginBoxRoot, "BtnNew");
            login.UIBtnChkAuto = Put<UIButtonCheckbox>(login.LoginBoxRoot, "BtnChkAuto");
            Activate();
        }

        // The world both home and battle show: camera, background layers and the roots WorldManager fills.
        static GameObject World(GameObject ui)
        {
            var wm = Root("WorldManager", typeof(WorldManager)).GetComponent<WorldManager>();
            wm.UIRootObj = ui.GetComponent<UIRoot>();
            wm.MainCamera = Put<Camera>(ui, "MainCamera");
            wm.MainCameraTransform = wm.MainCamera.transform;
            wm.WorldBGRoot = Filler.Child(ui, "WorldBGRoot");
            for (int i = 1; i <= 3; i++)
            {
                // the layers show the tribe's scene texture, SceneBG/Home0 for every tribe (tables.md)
                var layer = Put<UITexture>(wm.WorldBGRoot, "WorldLayer" + i);
                layer.mainTexture = UnityEngine.Player.CreateAsset<Texture>("Home0");
                if (i == 1) { Filler.Add(layer.gameObject, typeof(BoxCollider)); Filler.Add(layer.gameObject, typeof(DragController)); }
            }
            wm.WorldLayerSky = Filler.Child(wm.WorldBGRoot, "WorldLayerSky");
            wm.FarmRoot = Filler.Child(wm.WorldBGRoot, "FarmRoot");
            wm.BlockRoot = Filler.Child(wm.WorldBGRoot, "BlockRoot");
            // the map hides the world background but not the avatars (its dialogs show them)
            wm.AvatarRoot = Filler.Child(ui, "AvatarRoot");
            return wm.WorldBGRoot;
        }

        static void Home()
        {
            GameObject ui = Root("UIRoot", typeof(UIRoot), typeof(HomeManager));
            var home = ui.GetComponent<HomeManager>();
            home.UILayer = Filler.Child(ui, "UILayer");
            home.UITribeInfoRoot = Put<UITribeInfo>(home.UILayer, "UITribeInfo");
            Filler.Child(home.UILayer, "LeftRoot");
            Filler.Child(home.UILayer, "RightRoot");
            GameObject world = World(ui);
            home.MyPool = Put<PoolBlock>(world, "MyPool");
            Filler.Child(world, "PrefabMineRocks");
            foreach (Type t in new[] { typeof(RemindManager), typeof(StoryManager), typeof(HelperManager), typeof(VisiterSpawn), typeof(CustomTribeInsts) })
                Root(t.Name, t);
            Activate();
        }

        static void Battle()
        {
            GameObject ui = Root("UIRoot", typeof(UIRoot), typeof(BattleManager));
            World(ui);
            Root("TouchScreen", typeof(TouchScreen), typeof(BoxCollider));
            Activate();
        }

        static void Loading()
        {
            Root("UIRoot", typeof(UIRoot), typeof(Loading));
            Activate();
        }
    }
}
