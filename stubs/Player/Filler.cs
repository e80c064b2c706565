// Stands in for the Unity player's scene and prefab files: fills a component's public fields as the inspector would have them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;

namespace GameStart
{
    /// <summary>
    /// Fills the empty public fields of the game's components: a widget or other component field gets a child object
    /// named after the field carrying that type (UIBtnX is named BtnX, as the code finds the buttons by that name); a
    /// Prefab* field gets a blank prefab asset carrying the component the code takes from its instances (one per owner
    /// type and field); other GameObject/Transform fields get a child object; assets get blank assets. The prefabs and
    /// the game's components on the new objects are filled in turn.
    /// </summary>
    public static class Filler
    {
        static readonly Assembly game = typeof(HomeManager).Assembly;
        static readonly Dictionary<string, Type> types = new[] { game, typeof(UILabel).Assembly, typeof(GameObject).Assembly }
            .SelectMany(a => a.GetTypes()).Where(t => typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
            .GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.First());
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static readonly MethodInfo addComponent = typeof(GameObject).GetMethod("AddComponent", Type.EmptyTypes);

        // The component(s) a prefab field's instances carry, where its name does not say it (Prefab<T> or PrefabX for UIX),
        // then the components the code takes from the objects of other fields: "Owner: Field=Type+Type ...", a line
        // without owner for every owner.
        static readonly Dictionary<string, string> carries = Table(@"
: PrefabAttItem=UIAvatarAttribItem PrefabAttribItemWithBar=UICommonAttribItem PrefabGameData=GameDataManager PrefabHero=UIAvatarItem PrefabMoneyBar=UIPriceItem PrefabProcessItem=UIProcessBar PrefabRewardItem=UIPriceItem PrefabUIAttribItem=UIAvatarAttribItem PrefabUIInWork=UIBuildingInWork PrefabUIIndicator=UIHelpIndicator PrefabUIWarningDlg=WarningDlg PrefabWarriorItem=UIWarriorIcon
Avatar: PrefabTalk=AvatarTalk
BattleManager: PrefabBtnFighter=BtnCreateFighterByFood PrefabBtnSkill=BtnCreateSkill PrefabDialog=UIGodDialog PrefabGameResult=UIBattleResult PrefabUIPause=UIBattlePause
BuildingBattle: PrefabMeshWeapon=Animation
BuildingFactory: PrefabEmptyItem=UIButton PrefabProductItem=BuildingProductItem
BuildingProduction: PrefabProductMakeup=UISprite
Horse: PrefabMeshList0=MeshRenderer
Common: PrefabCanUpgradeIcon=UIButton PrefabUIFloatDownText=UIFloatUpText PrefabUIFloatUpTextBig=UIFloatUpText PrefabUIMaskDark=UIBaseMask PrefabUIMaskDialog=UIBaseMask PrefabUIMaskTransparent=UIBaseMask PrefabUIPointer=UIHelpIndicator PrefabUIPopTribeTips=UITribeTips
CommonNetwork: PrefabUIConnecting=ConnectingDlg
FarmBlock: PrefabUIFarm=UIFarmBlockMenu PrefabUIFarmInGrowth=UIFarmBlockInGrowth PrefabUIFarmWeeds=UIFarmBlockWeeds
GameBehaviour: PrefabHPBar=UIHpBar
HelperBase: PrefabUIDialog=UIGodDialog
Login: PrefabBoardcastItem=UIBoardcastMsg
Floats: PrefabMesh=Animation
Makeup: PrefabUIOperation=UITotemInfo
PoolBlock: PrefabFloat=Floats PrefabPoolComfirm=PoolComformDlg PrefabSelectFloatsMenu=PoolSelectFloats PrefabUIFloatPull=UIFloatPullUp
Product: PrefabWorkTool=Equip PrefabCarryItem=Equip
ProgressBarAddPoint: PrefabFg=UISprite SpriteFgLeft=UISprite SpriteFgRight=UISprite
ProgressBarAddValue: PrefabFgList=UISprite
TouchScreen: PrefabTargetMark=TweenPosition
UIAvatarInfo: PrefabAttribItem=UIAvatarAttribItem
UIAvatarRecruit: PrefabAvatar=UIAvatarItem
UIAvatarSelector: PrefabAvatarItem=UIAvatarDragItem
UIBuildingInfo: PrefabUIPropertyItem=UICommonAttribItem PrefabUIPropertyItemText=UICommonAttribItem
UIBuildingMakeups: PrefabMakeupIcon=UIBuildingMakeupIcon
UIChildTribeIcon: PrefabLableAddProductNum=UILabel+TweenPosition PrefabTributeIcon=UISprite
UICombatList: PrefabCombatItem=UIMessageCombatItem
UICombatTips: PrefabResourceItem=UIPriceItem
UIFactory: PrefabEmptySlot=UISlotNums PrefabProductItem=UIFactoryIcon PrefabWorkingItem=UIFactoryWorkItem
UIFactoryInfoBase: PrefabProductItem=UIPriceItem
UIFarmBlockMenu: PrefabUIFarmGatherItem=UIFarmItem
UIFriendshipBoard: PrefabTribeFriendshipItem=UIFriendshipItem PrefabTribeItem=UIChildTribeItem
UIGetReward: PriceItem=UIPriceItem+TweenScale
UIHome: PrefabFuncContentList0=UIHomeFuncProperty PrefabFuncContentList1=UIHomeFuncSkillList PrefabFuncContentList2=UIHomeEquipList PrefabFuncContentList3=UIHomeMounts
UIHomeEquip: PrefabFuncContentList0=UIHomeEquipFunc PrefabFuncContentList1=UIHomeEquipFunc
UIHomeEquipInfo: PrefabUIOperation=UIHomeEquip
UIHomeEquipList: PrefabEquipItem=UIHomeEquipIcon PrefabStrengthen=UIHomeEquipStrengthen
UIHomeFuncEquips: PrefabEquipIcon=UIHomeEquipIcon
UIHomeFuncProperty: PrefabLableFloatUp=UILabel PrefabPropertyBar=UIPropertyPointBar
UIHomeFuncSkillList: PrefabSkillItem=UIHomeSkillBlock
UIHomeFuncSkillTree: PrefabSkillItem=UIHomeFuncSkillItem
UIHomeHeroInfo: PrefabInfoItem=UIHomeInfoItem
UIHouse: PrefabHeroIcon=UIAvatarItem PrefabHeroInfoPad=UIHomeHeroInfo PrefabFuncContentList0=UIHouseFuncWarrior PrefabFuncContentList1=UIHouseFuncMakeup PrefabFuncContentList2=UIHouseFuncUpgrade
UIHouseFuncMakeup: PrefabMakerTypeButton=UIButtonBase PrefabMakerTypeContent=UIHouseFuncMakeupContent
UIHouseFuncMakeupContent: PrefabAttribItem=UIAvatarAttribItem PrefabMakeupIcon=UIHouseMakeupIcon
UIMainStore: PrefabBtnCatelog=UIStoreCatelog PrefabUIContent=UIStoreContentBase
UIManager: PrefabConfirmDlg2Btn=ConfirmDlg PrefabConfirmDlgTrade=ConfirmDlg PrefabGatherProductItem=BuildingProductItem PrefabPopPriceItem=UIPriceItem+TweenPosition PrefabUIAvatarIcon=UIButton PrefabUIBossUpInfo=UIWarriorUpgrade PrefabUIBossUpMain=UIWarriorUpMain PrefabUIBuildingInfoUpgrade=UIBuildingInfo PrefabUIGetRewardMission=UIGetReward PrefabUIHero=UIHome PrefabUIInBuild=UIBuildingInBuild PrefabUIMakeups=UIBuildingMakeups PrefabUIMap=UITaskBoard PrefabUIMessageList=UICombatList PrefabUIMission=UIMissionBoard PrefabUIOption=UIBattlePause PrefabUIOrder=UIOrderBoard PrefabUIOrderInfo=UIPopOrderInfo PrefabUIProductInfo=UIFactoryInfoBase PrefabUIStore=UIMainStore PrefabUIWarriorUpInfo=UIWarriorUpgrade
UIMessageCombatItem: PrefabWarriorIcon=UIWarriorIconAndNumber
UIMissionBoard: PrefabMissinItem=UIMissionItem
UIMissionItem: PrefabNeedsItem=UIPriceItem
UIMissionRewardFromO: PrefabNeedItem=UIPriceItem
UIOrderBoard: PrefabRejectItem=UIOrderItem
UIOrderInfo: PrefabProductItem=UIPriceItem
UIPopOrderInfo: PrefabProductItem=UIPriceItem
UIPortInfo: PrefabUIResItem=UIPriceItem
UIRankBoard: PrefabTribeBarItem=UIRankTribeItem
UIResources: PrefabUIItem=UIProductCycleItem
UIRewardBox: PrefabPriceItem=UIPriceItem+TweenPosition
UIRigthClickMenu: PrefabRightClickButton=UIButtonBase
UIStructureContent: PrefabItem=UIStructureIcon
UITabPanelBase: PrefabFuncIcon=UITabFuncIcon
UITaskBoard: PrefabBoxItem=UIRootBoxItem PrefabEnermyTribeIcon=UIChildTribeIcon PrefabLine=UISprite PrefabNoPowerConfirmDlg=UITribeNoPowerConfirmDlg PrefabPopCombatFull=UICombatTips PrefabPopCombatTips=UICombatTips PrefabTaskInfo=UITaskTribeInfo PrefabTribeBattleInfo=UITaskTribeInfo PrefabTribeBossIdolInfo=UITaskTribeInfo PrefabTribeFriendlyInfo=UITaskTribeInfo PrefabTribeHomeInfo=UITaskTribeInfo PrefabUIBoxTitle=UIRootBoxTitle PrefabUIBoxTitleBig=UIRootBoxTitle PrefabUIBoxTitleElite=UIRootBoxTitle PrefabUIEnermyTitle=UIRootBoxTitle PrefabWarriorIcon=UITaskWarriorIcon PrefabWarriorIconEmpty=UITaskWarriorIcon
UITaskTribeInfo: PrefabProductItem=UIPriceItem
UITotemInfo: PrefabAttribItem=UIAvatarAttribItem
UITribeNoPowerConfirmDlg: PrefabAvatarItem=UITaskWarriorIcon
UITribeOrderList: PrefabOrderWaiting=UIBaseOrderInfo
UITribeUpgraded: PrefabBuildingItem=UIStructureIcon PrefabProductItem=UIPriceItem
UIWarehouse: PrefabProductItem=UIPriceItem
UIWarriorInfoBase: PrefabAttribItem=UICommonAttribItem
UIWarriorUpMain: PrefabAvatarItem=UIWarriorIcon PrefabAvatarItemLock=UIWarriorIcon
UIWarriorUpgrade: PrefabAttribItem=UICommonAttribItem PrefabProductItem=UIPriceItem
RemindItem: UISpriteBG=UISprite+TweenColor
UIBuildingBoss: ProductInfoRoot=UIWarriorInfoBase WarriorListRoot=UIGrid
UIBuildingMakeups: ItemRoot=UIGrid
UIBuildingMove: UIBtnMoveLeft=UIButton+UIHeroTouchCtl UIBtnMoveRight=UIButton+UIHeroTouchCtl
UIEquipsChange: EquipRoot=UIGrid
UIFactory: ProductInfoRoot=UIFactoryInfoBase ProductListRoot=UIGrid
UIWarrior: PrefabProductItem=UIWarriorIcon ProductInfoRoot=UIWarriorInfoBase+UIButtonMessage
UIFriendshipBoard: ContentRoot=UICenterOnChild
UIGetReward: UISpriteItemBG=UISprite+TweenScale
UIHomeEquipFunc: NextEquipRoot=UIGrid
UIHomeFuncSkillItem: UISpriteBg=UISprite+TweenRotation
UIHomeInfoItem: ObjBG=TweenColor ObjValue=TweenColor
UIHorseItem: Bg=UISprite+UIButton
UIHouseFuncMakeup: TypeRoot=UIGrid
UIIslandItem: UISpriteIcon=UISprite+TweenAlpha
UIMissionBoard: MisInfoRoot=UIMissionItem
UIProductList: ItemRoot=UIGrid
UIResources: ObjRoot=UIGrid
UIRootBoxItem: UISpriteBG=UISprite+TweenAlpha
UITaskBoard: UIBtnBoat=UIButton+TweenRotation
UITechnology: WarriorListRoot=UIGrid");

        static readonly Dictionary<Type, Vector3> bodies = new Dictionary<Type, Vector3> { [typeof(Building)] = new Vector3(300, 300, 0), [typeof(Avatar)] = new Vector3(80, 160, 0) };

        // An effect that plays once lasts a second, as its art does; these loop until they are removed.
        static readonly Regex looping = new Regex("Idle|InBuild|Working|Full|Point|Nu$|Range|Dragging|Waiting|OnBuilding|Collction|Sky|Buff|Bullet|Indicator|Probe");

        // Objects the code finds by a name other than their field's.
        static readonly Dictionary<string, string> names = Table("UITribeInfo: UIBtnHeroHome=BtnHero");

        // Entries of the list fields the code indexes (one per star, price, attribute, tab, hero skill slot ...).
        static readonly Dictionary<string, string> counts = Table(@"
: StarList=3 StarRoot=3 Stars=3 UISpriteStarList=3 ListIconPrice0=3 ListLablePrice0=3
BattleManager: SkillBtnRoot=5
Horse: PrefabMeshList=1
UITribeInfo: Money2IconList=4 Money2ValueList=4
UIHomeFuncProperty: ProgressList=4 SignMinusList=4 SignPlusList=4 NeedPointList=4
UIHouseFuncWarrior: ProgressList=4
UIHome: PrefabFuncContentList=4
UIHomeEquip: PrefabFuncContentList=2
UIHouse: PrefabFuncContentList=3");

        // Text fields the prefabs set: the localization key of each building's operation button (Building.OperationName), the
        // part of a horse's mesh the rider sits on.
        static readonly Dictionary<string, string> texts = Table(@"
BuildingBattle: OperationName=Makeup
BuildingBoss: OperationName=RecruitBoss
BuildingFactory: OperationName=Make
BuildingHome: OperationName=Home
BuildingSpawn: OperationName=Makeup
BuildingTechnology: OperationName=Evolution
BuildingWarehouse: OperationName=Storage
BuildingWarrior: OperationName=RecruitWarrior
Horse: RidePointName=MeshList0(Clone)");

        // Flags a prefab's inspector sets on the component its instances carry: the boss screen lists bosses.
        static readonly Dictionary<string, string> flags = Table("UIManager: PrefabUIBossUpMain=IsBoss");

        // Fields the scene leaves empty: with a map camera the map would not be built from its prefab; an avatar item without
        // an icon shows the avatar's model (the dialogs, the recruit and hero panels play its animations); trained warriors are
        // not gathered from their building.
        static readonly Dictionary<string, string> empty = Table("HomeManager: MapCamera= MyTaskBoard=\nUIAvatarItem: UISpriteIcon=\nBuildingWarrior: PrefabProductItem=");

        // Parts one prefab of a class goes without: the own tribe's info and a rival's battle info show no favourite product
        // (a player's village is led by its hero, which is no product).
        static readonly Dictionary<string, string> bare = Table("UITaskBoard: PrefabTribeHomeInfo=ProductRoot PrefabTribeBattleInfo=ProductRoot");

        // Fields holding a component of their own object: the class takes it from there when empty, or its click handler
        // takes the item from the clicked button's object.
        static readonly Dictionary<string, string> self = Table(@"
UIButtonBase: UISpriteBG= UIBtnMsgClick=
UIBuildingItem: UIBtnMsgClick=
UITabFuncIcon: UISpriteBG=
UIChildTribeIcon: UIBtnClick=
UIBuildingMakeupIcon: UIBtnClick=
UIHomeEquipIcon: UIBtnIcon=
UIStoreCatelog: UIBtnCatelog=
UIIslandIcon: UIBtnClick=
UIHomeFuncSkillItem: UIBtnClick=");

        // The components a class takes from its own object, which its object therefore carries.
        static readonly Dictionary<string, string> own = Table(@"
: AvatarTalk=UIFlip BGMusic=AudioSource CameraShake=TweenPosition GameBehaviour=BoxCollider PoolBlock=BoxCollider PoolFish=Animation SliderColorGradient=UISlider UIBoat=TweenPosition
: UIBuildingDragItem=BoxCollider UIBuildingItem=UIButton UIButtonBase=TweenScale+UIButtonMessage+UISprite UIChildTribeIcon=BoxCollider UIFarmItem=BoxCollider
: UIFogBlock=TweenAlpha UIHouse=TweenPosition UITabFuncIcon=UISprite UITaskDrag=SpringPosition UIButton=BoxCollider+UISprite");

        static Dictionary<string, string> Table(string text)
        {
            var d = new Dictionary<string, string>();
            foreach (string line in text.Split('\n').Where(l => l.Contains(':')))
            {
                string owner = line.Substring(0, line.IndexOf(':')).Trim();
                foreach (string e in line.Substring(line.IndexOf(':') + 1).Split(' ', StringSplitOptions.RemoveEmptyEntries))
                    d[(owner.Length > 0 ? owner + "." : "") + e.Substring(0, e.IndexOf('='))] = e.Substring(e.IndexOf('=') + 1);
            }
            return d;
        }

        // The entry for this field of this component's class or the class declaring it, else for the field name alone.
        static bool Lookup(Dictionary<string, string> d, Component c, Type decl, string field, out string value)
        {
            return d.TryGetValue(c.GetType().Name + "." + field, out value) || d.TryGetValue(decl.Name + "." + field, out value) || d.TryGetValue(field, out value);
        }

        /// <summary>Forgets the prefab assets made so far (the engine forgot them on Reset).</summary>
        public static void Reset() { prefabs.Clear(); }

        public static Component Add(GameObject g, Type type)
        {
            if (type.IsAbstract) type = types.Values.Where(type.IsAssignableFrom).OrderBy(t => t.Name).First();
            var c = (Component)addComponent.MakeGenericMethod(type).Invoke(g, null);
            if (c is Renderer r) r.sharedMaterial = UnityEngine.Player.CreateAsset<Material>(g.name); // a model's parts come with their material
            Own(g, type);
            return c;
        }

        // Adds the components this type takes from its own object, unless the object has them.
        static void Own(GameObject g, Type type)
        {
            for (Type t = type; t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
                if (own.TryGetValue(t.Name, out string s))
                    foreach (Type o in s.Split('+').Select(x => types[x]))
                        if (!g.GetComponents<Component>().Any(o.IsInstanceOfType)) Add(g, o);
        }

        /// <summary>A child of the parent named after the field, carrying these components.</summary>
        public static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            var g = new GameObject(name.StartsWith("UIBtn") ? name.Substring(2) : name);
            g.transform.parent = parent.transform;
            foreach (Type t in components) Add(g, t);
            return g;
        }

        /// <summary>Fills the empty serialized public fields of one of the game's components (and what it gets in turn).</summary>
        public static T Fill<T>(T c, int depth = 0) where T : Component
        {
            for (Type t = c.GetType(); t.Assembly == game; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(HideInInspector), false) || f.IsDefined(typeof(NonSerializedAttribute), false)
                        || Lookup(empty, c, t, f.Name, out _)) continue;
                    object v = f.GetValue(c);
                    if (v is UnityEngine.Object o ? o : v != null) continue;
                    object n = Make(c, t, f.Name, f.FieldType, depth);
                    if (n != null) f.SetValue(c, n);
                }
            return c;
        }

        static object Make(Component c, Type decl, string name, Type type, int depth)
        {
            Type et = type.IsArray ? type.GetElementType() : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
            if (et != null)
            {
                // Unity never leaves a serialized list or array null; a sound array gets one clip.
                int n = Lookup(counts, c, decl, name, out string s) ? int.Parse(s) : type.IsArray && Asset(et) ? 1 : 0;
                IList list = type.IsArray ? Array.CreateInstance(et, n) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < n; i++)
                {
                    object x = Make(c, decl, name + i, et, depth);
                    if (type.IsArray) list[i] = x; else list.Add(x);
                }
                return list;
            }
            if (type == typeof(string)) return Lookup(texts, c, decl, name, out string text) ? text : null;
            if (Lookup(self, c, decl, name, out _))
                return c.GetComponents<Component>().FirstOrDefault(type.IsInstanceOfType) ?? Add(c.gameObject, type);
            if (IsPrefab(name) || type == typeof(EffectBase))
            {
                if (!(type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))) return null;
                GameObject p = Prefab(c, decl, name, type);
                return type == typeof(GameObject) ? p : p.GetComponents<Component>().FirstOrDefault(type.IsInstanceOfType);
            }
            if (type == typeof(Transform)) return Child(c.gameObject, name).transform;
            // Of the game's own components only widgets and the scene's pool are parts of a scene or prefab; fields of the
            // other kinds (Building, Avatar ...) and Owner* fields point at what the code sets at runtime.
            bool part = type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) && (type.Assembly != game || type.Name.StartsWith("UI")
                || type == typeof(PoolBlock) || type.Name.StartsWith("ProgressBar") || type == typeof(OrderItemTween));
            if (part && !name.StartsWith("Owner") && depth <= 8)
            {
                GameObject g = Child(c.gameObject, Lookup(names, c, decl, name, out string n) ? n : name, Carried(c, decl, name, type));
                foreach (Component k in g.GetComponents<Component>()) if (k.GetType().Assembly == game) Fill(k, depth + 1);
                return type == typeof(GameObject) ? g : (object)g.GetComponents<Component>().First(type.IsInstanceOfType);
            }
            return Asset(type) ? typeof(UnityEngine.Player).GetMethod("CreateAsset").MakeGenericMethod(type).Invoke(null, new object[] { name }) : null;
        }

        static bool Asset(Type t) { return typeof(UnityEngine.Object).IsAssignableFrom(t) && !typeof(Component).IsAssignableFrom(t) && t != typeof(GameObject) && !t.IsAbstract; }

        // The prefab asset behind this owner's field, made once and filled in turn.
        static GameObject Prefab(Component c, Type decl, string name, Type type)
        {
            string key = c.GetType().Name + "." + name;
            if (prefabs.TryGetValue(key, out GameObject p) && p) return p;
            p = UnityEngine.Player.CreatePrefab(name.StartsWith("Prefab") && name.Length > 6 ? name.Substring(6) : name);
            foreach (Type t in Carried(c, decl, name, type)) Add(p, t);
            foreach (EffectBase e in p.GetComponents<EffectBase>()) if (!looping.IsMatch(name)) e.Duration = 1f;
            prefabs[key] = p;
            if (Lookup(flags, c, decl, name, out string flag))
                foreach (Component k in p.GetComponents<Component>()) k.GetType().GetField(flag)?.SetValue(k, true);
            FillPrefab(p);
            if (Lookup(bare, c, decl, name, out string part))
                foreach (Component k in p.GetComponents<Component>())
                    if (k.GetType().GetField(part)?.GetValue(k) is GameObject x) { UnityEngine.Object.DestroyImmediate(x); k.GetType().GetField(part).SetValue(k, null); }
            return p;
        }

        static bool IsPrefab(string name) { return name.StartsWith("Prefab") || name.StartsWith("prefab") || name == "PriceItem"; }

        // The components the field's object carries: the table's, else the field's type, else the type a Prefab field names
        // (PrefabEffect* an effect).
        static Type[] Carried(Component c, Type decl, string name, Type type)
        {
            if (Lookup(carries, c, decl, name, out string s)) return s.Split('+').Select(x => types[x]).ToArray();
            if (typeof(Component).IsAssignableFrom(type)) return new[] { type };
            string n = name.StartsWith("Prefab") ? name.Substring(6) : "";
            return types.TryGetValue(n, out Type t) || types.TryGetValue("UI" + n, out t) ? new[] { t } : n.StartsWith("Effect") ? new[] { typeof(EffectBase) } : Type.EmptyTypes;
        }

        static GameObject FillPrefab(GameObject p)
        {
            foreach (Component k in p.GetComponentsInChildren<Component>(true)) if (k.GetType().Assembly == game) Fill(k, 1);
            return p;
        }

        /// <summary>
        /// Fills the resource prefabs the tables name (Bundles/&lt;table&gt;/&lt;PrefabName&gt;, skills per avatar type), and the
        /// boat and island route items of the tasks with a route, as the build's prefabs are filled.
        /// </summary>
        public static void FillResources()
        {
            var paths = new List<string> { "Task/PrefabTaskHome" };
            foreach (string table in new[] { "Avatar", "Buff", "Building", "Equip", "Fish", "Horse", "Makeup", "Mission", "Product", "Skill", "Task" })
                foreach (Match row in Regex.Matches(((TextAsset)Resources.Load("Bundles/XmlDB/Local" + table + "Data")).text, "<Data [^>]*>"))
                {
                    string prefab = Regex.Match(row.Value, "PrefabName=\"([^\"]*)\"").Groups[1].Value, id = Regex.Match(row.Value, " ID=\"(\\d+)\"").Groups[1].Value;
                    if (table == "Skill") paths.AddRange(Enum.GetNames(typeof(CroodsLibs.LocalData.AvatarType)).Select(a => "Skill/" + a + "/" + prefab));
                    else if (prefab.Length > 0) paths.Add(table + "/" + prefab);
                    int.TryParse(Regex.Match(row.Value, "RootStep=\"(\\d+)\"").Groups[1].Value, out int steps);
                    for (int i = 0; table == "Task" && i <= steps && steps > 0; i++) paths.AddRange(new[] { "Root/PrefabUIBoat" + id + "_" + i, "Root/PrefabUIIsland" + id + "_" + i });
                }
            foreach (string path in paths.Distinct())
                if (Resources.Load("Bundles/" + path) is GameObject p)
                {
                    foreach (MonoBehaviour k in p.GetComponents<MonoBehaviour>()) Own(p, k.GetType());
                    FillPrefab(p);
                    // The body of a building's or avatar's art, which its prefab's collider spans (GameBehaviour's BodyRect).
                    foreach (var b in bodies) if (p.GetComponents<Component>().Any(b.Key.IsInstanceOfType)) (p.GetComponent<BoxCollider>() ?? (BoxCollider)Add(p, typeof(BoxCollider))).size = b.Value;
                }
        }
    }
}
