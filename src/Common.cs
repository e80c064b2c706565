/*
 * Acts as a persistent game-wide hub: a single MonoBehaviour, reachable through Instance and kept
 * across scene loads, that holds inspector-assigned prefabs and audio and offers shared helpers.
 * Awake sets up the singleton, screen and frame settings and a subscription to new elite tasks.
 * Most UI helpers build on CreateObject and keep the object they made in a private field, so a
 * later Show call can replace or reuse it and a Close call can destroy it. Static helpers handle
 * logging, time and colour strings, angles and mesh cleanup. The static delegates tell listeners
 * about game state changes and masks.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using CroodsLibs;
using System.IO;
using System;



public class Common : MonoBehaviour {

	/// <summary>
	/// Home and Map are treated as "home" states: the CurGameState setter records whichever of them
	/// is being left in LastHomeState.
	/// </summary>
	public enum GameState{
		Home, //主界面，大地图，玩法界面
		Battle,
		Map,
		Loading,
	}

	public delegate void DgtOnLastLevelDestroy();
	public delegate void DgtOnGameStateChanged();
	public delegate void DgtOnShowMask(bool show);

	/// <summary>
	/// Raised with true when ShowMask or ShowMaskDialog creates a mask and with false when the
	/// matching Close method destroys one, so a listener cannot tell which of the two masks
	/// changed.
	/// </summary>
	public static DgtOnShowMask OnShowMask;
	public static DgtOnLastLevelDestroy OnLastLevelDestroy;
	public static DgtOnGameStateChanged OnGameStateChanged;

	/// <summary>
	/// DebugLog drops any message whose level sorts after this value in LogLevel's declaration
	/// order.
	/// </summary>
	public static LogLevel CurLogLevel = LogLevel.Log;
	/// <summary>
	/// Set by the first Common to run Awake; any later copy destroys itself.
	/// </summary>
	public static Common Instance = null;

	[HideInInspector]
	public int TalkCount;//全局对话次数
	public AudioClip AudioOnAddMoney;
	public AudioClip AudioOnUseMoney;
	public AudioClip AudioOnGoToBattle;

	public Shader MultiColorShader;

	public GameObject PrefabAudioSource;

	//ui
	public GameObject PrefabConfirmDlg;
	public GameObject PrefabUIFogBoard;
	public GameObject PrefabUIAvatarUpgrade;
	public GameObject PrefabUIAvatarRecruit;

	public GameObject PrefabUIAttribItemText;
	public GameObject PrefabEffectFlyingExp;
	public GameObject PrefabEffectFlyingWoods;
	public GameObject PrefabEffectFlyingMoney;
	public GameObject PrefabEffectFlyingDiamond;
	public GameObject PrefabEffectFlyingSoul;
	public GameObject PrefabEffectDeathOnly;
	public GameObject PrefabEffectDeathWithSoul;

	public GameObject PrefabUIFloatDownText;
	public GameObject PrefabUIFloatUpText;
	public GameObject PrefabUIFloatUpTextBig;
	public GameObject PrefabUIWarningDlg;

	public GameObject PrefabUIMaskTransparent;
	public GameObject PrefabUIMaskDark;
	public GameObject PrefabUIMaskDialog;
	public GameObject PrefabUICover;
	public GameObject PrefabUIBtnDiamond;
	public GameObject PrefabUIBtnDNA;
	public GameObject PrefabUIBtnMoney;
	public GameObject PrefabUIPopTribeTips;
	public GameObject PrefabUIPopMoneyTips;
	public GameObject PrefabBuildingModelItem;
	public GameObject PrefabPriceItem;


	public GameObject PrefabUIIndicator;
	public GameObject PrefabUIPointer;
	public GameObject PrefabUIGodDialog;
	public GameObject PrefabUINums;

	public GameObject PrefabCanUpgradeIcon;


    public GameObject UILayer;

	public UIAtlas UIAtlasHero;
	#region Private Members
	[HideInInspector]
	public int CurIslandInstID;
	/// <summary>
	/// Counter behind GetNewGameBehaviourID; it is pre-incremented, so the first ID handed out is
	/// 900000001.
	/// </summary>
	private int GameBehaviourID = 900000000;
	/// <summary>
	/// Starts as Loading, so the first assignment of any other state counts as a change and fires
	/// OnGameStateChanged.
	/// </summary>
	private GameState m_cur_game_state = GameState.Loading;
	private MapType m_cur_map_type;
	private bool m_is_runing;
	private GameObject m_cur_confirm_obj;

	private UIHelpIndicator m_cur_indicator;
	private GameObject m_cur_uipointer_target;

	private GameObject m_cur_mask_obj;
	private GameObject m_cur_mask_dialog_obj;

	private UIGodDialog m_cur_god_dialog;
	private UIAvatarUpgrade m_avatar_update;
	private UIAvatarRecruit m_avatar_recruit;
	private UIPopMoneyTips m_pop_money_tips;

	private UIFogBoard m_fog_board;
	/// <summary>
	/// A negative value means "not computed yet"; RootScale fills it on first read and then keeps
	/// it.
	/// </summary>
	private float m_root_scale = -1;
	/// <summary>
	/// -1 until CurrentVersion is set.
	/// </summary>
	private static int m_cur_version = -1;
	/// <summary>
	/// Holds elite task IDs for the player's tribe, each at most once, filled by
	/// OnTribeInstNewEliteTask.
	/// </summary>
	private BetterList<int> m_new_elite_task_id_list = new BetterList<int>();
	/// <summary>
	/// Maps the instance ID of a GameBehaviour to the big float texts stacked above it, so new
	/// texts can push older ones upward.
	/// </summary>
	private Dictionary<int, List<UIFloatUpText>> m_float_text_dicts = new Dictionary<int, List<UIFloatUpText>>();
	[HideInInspector]
	public GameState LastHomeState;

	#endregion

	#region Public Properties
	/// <summary>
	/// Static, so it can be read without an instance.
	/// </summary>
	public static string VersionFileName = "version.txt";
	/// <summary>
	/// Computed on first read as the inverse of the x scale of the HomeManager root, or of the
	/// BattleManager root if there is no home manager. With localScale.x of 0.5 the result is 2. If
	/// neither manager exists at that moment it becomes 1, and it is never recomputed after that.
	/// </summary>
	public float RootScale{
		get{
			if(m_root_scale < 0){
				if(HomeManager.Instance != null){
					m_root_scale = 1f/HomeManager.Instance.gameObject.transform.localScale.x;
				}
				else if(BattleManager.Instance != null){
					m_root_scale = 1f/BattleManager.Instance.gameObject.transform.localScale.x;
				}
				else{
					m_root_scale = 1;
				}
			}
			return m_root_scale;
		}
	}
	/// <summary>
	/// Each read changes state: it returns the next ID, so reading it twice gives two different
	/// values.
	/// </summary>
	public int GetNewGameBehaviourID{
		get{
			return ++GameBehaviourID;
		}
	}

	/// <summary>
	/// Uses the player's volume and pitch options, and does nothing when clip is null.
	/// </summary>
	public static void PlaySound(AudioClip clip){
		if(clip != null){
			NGUITools.PlaySound(clip, AccountInfo.Option.AudioVolume, AccountInfo.Option.AudioPitch);
		}
	}

	/// <summary>
	/// Assigning the current value again does nothing: the music and the change event only react to
	/// a real change. Before the new value is stored, a state of Home or Map being left is saved in
	/// LastHomeState, so callers can return to the home screen they came from. BGMusic.PlayBGM runs
	/// before the event fires.
	/// </summary>
	public GameState CurGameState{
		get{
			return m_cur_game_state;
		}
		set{
			if(m_cur_game_state != value){
				if(m_cur_game_state == GameState.Home || m_cur_game_state == GameState.Map){
					LastHomeState = m_cur_game_state;
				}
				m_cur_game_state = value;
				if(BGMusic.Instance != null){
					BGMusic.Instance.PlayBGM();
				}
				if(OnGameStateChanged != null){
					OnGameStateChanged();
				}
			}
		}
	}
	public MapType CurMapType{
		get{
			return m_cur_map_type;
		}
		set{
				m_cur_map_type = value;
		}
	}

	/// <summary>
	/// Adds a millisecond timestamp in brackets and writes to the Unity console. Warnings and
	/// errors also go to AnySDK analytics under the level name. Any other level that passes the
	/// filter is only logged to the console.
	/// </summary>
	public static void DebugLog(LogLevel level, string text){
		if(level <= CurLogLevel){
			StringBuilder sb = new StringBuilder();
			sb.Append("[");
			sb.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss fff"));
			sb.Append("] : ");
			sb.Append(text);
			text = sb.ToString();
			if(level == LogLevel.Warning){
				Debug.LogWarning(text);
				anysdk.AnySDKAnalytics.logError(level.ToString(), text);
			}
			else if(level == LogLevel.Error){
				Debug.LogError(text);
				anysdk.AnySDKAnalytics.logError(level.ToString(), text);
			}
			else{
				Debug.Log(text);
			}
		}
	}

	public static int CurrentVersion{
		get{
			return m_cur_version;
		}
		set{
			m_cur_version = value;
		}
	}

	/// <summary>
	/// Asks the AnySDK plugin on every read; the value is not cached.
	/// </summary>
	public static string ChannelID{
		get{
			return anysdk.AnySDK.getChannelId();
		}
	}

	// 0 非渠道版
	public static bool IsChannelVersion(){
		string channel_id = ChannelID;
		Common.DebugLog(LogLevel.Log, "sdk channelid = " + channel_id);
		if (string.IsNullOrEmpty(channel_id) || channel_id == "0" || channel_id == "999999") {
			return false;
		}

		return true;
	}
	#endregion

	#region  Public Functions
	/// <summary>
	/// A duplicate Common destroys itself before setting m_is_runing, so its OnDestroy does not
	/// unsubscribe a handler it never added.
	/// </summary>
	void Awake(){
		if(Instance != null){
			DebugLog(LogLevel.Log, "Common.Instance Alreay Exist!");
			Destroy(gameObject);
			return;
		}
		Instance = this;
		UnityEngine.Object.DontDestroyOnLoad(transform.gameObject);
		m_is_runing = true;
		// The resolution is fixed at 640 pixels high, and the width keeps the screen's aspect
		// ratio. For a 1920x1080 screen the width is ceil(1920 * 640 / 1080) = ceil(1137.8) =
		// 1138, so the game runs at 1138x640 in full screen.
		int small_wide = 640;
		int resolution_width = Screen.currentResolution.width;
		int resolution_height = Screen.currentResolution.height;
		int large_wide = Mathf.CeilToInt(resolution_width * ((float)small_wide / resolution_height));

		Screen.SetResolution(large_wide, small_wide, true);   
		Application.targetFrameRate = 30;
		Screen.sleepTimeout = 300;
		// Auto rotation is limited to the two landscape orientations.
		Screen.orientation = ScreenOrientation.AutoRotation;
		Screen.autorotateToLandscapeLeft = true;
		Screen.autorotateToLandscapeRight = true;
		Screen.autorotateToPortrait = false;
		Screen.autorotateToPortraitUpsideDown = false;

		TribeInst.OnTribeInstNewEliteTask += OnTribeInstNewEliteTask;

		TalkCount = 0;
	}

	/// <summary>
	/// m_is_runing is true only on the instance that subscribed in Awake.
	/// </summary>
	void OnDestroy(){
		if(m_is_runing){
			TribeInst.OnTribeInstNewEliteTask -= OnTribeInstNewEliteTask;
		}
	}

	/// <summary>
	/// The Escape key (the Android back button) pauses a battle when BattleManager exists. Outside
	/// a battle it toggles the options window: it destroys the open window, or asks UIManager to
	/// show one.
	/// </summary>
	void Update(){
		if(Input.GetKeyDown(KeyCode.Escape)){
			if(BattleManager.Instance != null){
				BattleManager.Instance.OnClickPause();
			}
			else if(UIManager.Instance != null){
				if(UIManager.Instance.CurOptionObj != null){
					Destroy(UIManager.Instance.CurOptionObj);
				}
				else{
					UIManager.Instance.ShowUIOption();
				}
			}
		}
	}

	public BetterList<int> NewEliteTaskIDList{
		get{
			return m_new_elite_task_id_list;
		}
	}

	/// <summary>
	/// Ignores tasks for any tribe other than the player's own (AccountInfo.TribeInstID) and adds
	/// each task ID only once.
	/// </summary>
	void OnTribeInstNewEliteTask(TribeInst tribe_inst, TaskInst task_inst, int task_id){
		if(tribe_inst.ID == AccountInfo.TribeInstID){
			if(!m_new_elite_task_id_list.Contains(task_id)){
				m_new_elite_task_id_list.Add(task_id);
			}
		}
	}
	/// <summary>
	/// Checks the home scene first: if HomeManager shows the player's tribe, the battle attacker is
	/// not checked. Returns false when neither manager is present.
	/// </summary>
	public bool CheckCurrentMyTribe(){
		bool check = false;
		if(HomeManager.Instance != null && HomeManager.Instance.MyTribe != null && HomeManager.Instance.MyTribe.ID == AccountInfo.TribeInstID){
			check = true;
		}
		else if(BattleManager.Instance != null && BattleManager.Instance.AttackerTribe != null && BattleManager.Instance.AttackerTribe.ID == AccountInfo.TribeInstID){
			check = true;
		}

		return check;
	}

	/// <summary>
	/// Runs only once per LocalDataManager; after that IsInitialized makes later calls do nothing.
	/// When the full model is shown, the platform enum value selects the data to load; otherwise
	/// the fixed value 5 is passed.
	/// </summary>
	public static void InitialLocalData(){
		if(!LocalDataManager.Instance.IsInitialized){
			DebugLog(LogLevel.Log, "Start InitialLocalData, " + CommonManager.Instance.CurDateTime.ToLongTimeString());

			LocalDataManager.Instance.Initialize();

			if(AccountInfo.ShowFullModel){
				LocalDataManager.Instance.LoadData((int)Application.platform);
			}
			else{
				LocalDataManager.Instance.LoadData(5);
			}

			DebugLog(LogLevel.Log, "Finish LocalDataManager.Instance.Initialize, " + CommonManager.Instance.CurDateTime.ToLongTimeString());
		}
	}
	/// <summary>
	/// Looks up the TextAsset "Local" + name + "Data" and stores its bytes as a stream under the
	/// key name + "Data". Nothing is added when the asset is missing. Dictionary.Add throws if that
	/// key is already present.
	/// </summary>
	private void GenMemoryStreamDB(string name, ref Dictionary<string, MemoryStream> dbs){
		MemoryStream ms = null;
		TextAsset text = (TextAsset)ResourceManager.Instance.Load(ResourceManager.ResourceType.XmlDB, "Local" + name + "Data");
		if(text != null){
			ms = new MemoryStream(text.bytes);
			dbs.Add(name + "Data", ms);
		}
	}

	/// <summary>
	/// UILayer is looked up only when the reference is null, which includes the case where the
	/// object it pointed to was destroyed with the previous scene.
	/// </summary>
	void OnLevelWasLoaded(int levelid){
		DebugLog(LogLevel.Log, "Common.OnLevelWasLoaded : " + levelid.ToString());
        if (UILayer == null) {
		    UILayer = GameObject.Find("UILayer");
        }
	}

	/// <summary>
	/// Clears the field even when the object is already gone, so the next dialog starts from a
	/// clean slate.
	/// </summary>
	public void CloseConfirmDialog(){
		if(m_cur_confirm_obj != null){
			Destroy(m_cur_confirm_obj);
		}
		m_cur_confirm_obj = null;
	}
	/// <summary>
	/// Closes any open confirm dialog first, so at most one exists at a time. Returns null, without
	/// creating anything, when PrefabConfirmDlg is not assigned.
	/// </summary>
	public ConfirmDlg CreateConfirmDialog(string title, string tips, string btn_text, Dictionary<int, int> products){
		CloseConfirmDialog();
		ConfirmDlg dlg = null;
		if(PrefabConfirmDlg != null){
			if(UILayer == null){
				UILayer = GameObject.Find("UILayer");
			}
			m_cur_confirm_obj = Common.CreateObject(PrefabConfirmDlg, UILayer);
			dlg = m_cur_confirm_obj.GetComponent<ConfirmDlg>() as ConfirmDlg;
			dlg.Create(title, tips, btn_text, products);
		}
		return dlg;
	}

	public static bool IsMobileDevice{
		get{
			return (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer);
		}
	}

	/// <summary>
	/// Renderer.material gives a per-renderer material instance, so changes to it do not affect
	/// other renderers that share the same material.
	/// </summary>
	public static Material GetMaterial(Renderer render){
		Material mtar = render.material;
		return mtar;
	}

	/// <summary>
	/// Gives the position relative to the main camera's local position, not pixel coordinates. For
	/// example, pos (300, 200) with the camera at (100, 50) gives (200, 150). Returns zero when
	/// there is no camera transform.
	/// </summary>
	public Vector2 ConvertWorldToScreen(Vector2 pos){
		Vector2 ret_pos = Vector2.zero;
		if(WorldManager.Instance.MainCameraTransform != null){
			Vector2 delta = pos - (Vector2)WorldManager.Instance.MainCameraTransform.localPosition;
			ret_pos.x = delta.x;
			ret_pos.y = delta.y;
		}

		return ret_pos;
	}
	public static string GetSecondsString(float total_seconds){
		return (total_seconds.ToString() + string.Empty + Localization.Get("Second"));
	}
	/// <summary>
	/// Shows only the largest unit, plus the next smaller one unless is_short is set. Hours are not
	/// reduced modulo 24, but they are only used when the day count is 0. For 3725 seconds: days 0,
	/// hours 1, minutes 62 % 60 = 2, seconds 5, giving "1" Hour "2" Minute, or just "1" Hour when
	/// short. A next-unit value of zero is left out.
	/// </summary>
	public static string GetTimeStringBySeconds(int total_seconds, bool is_short = false){
		int total_days = total_seconds/(60*60*24);
		int total_hours = total_seconds/(60*60);
		int total_minutes = (total_seconds/60)%60;
		int total_seconds2 = total_seconds%60;
		StringBuilder sb = new StringBuilder();
		if(total_days > 0){
			sb.Append(total_days);
			sb.Append(Localization.Get("Day"));
		}
		else if(total_hours > 0){
			sb.Append(total_hours);
			sb.Append(Localization.Get("Hour"));
			if(is_short == false && total_minutes > 0){
				sb.Append(total_minutes);
				sb.Append(Localization.Get("Minute"));
			}
		}
		else if(total_minutes > 0){
			sb.Append(total_minutes);
			sb.Append(Localization.Get("Minute"));
			if(is_short == false && total_seconds2 > 0){
				sb.Append(total_seconds2);
				sb.Append(Localization.Get("Second"));
			}
		}
		else {
			sb.Append(total_seconds2);
			sb.Append(Localization.Get("Second"));
		}

		return sb.ToString();
	}
	/// <summary>
	/// Uses the TimeSpan component properties. More than 2 whole days prints the day count; exactly
	/// 2 days and exactly 1 day use fixed words; then whole hours. Minutes are shown only above 5,
	/// so anything up to 5 minutes and 59 seconds reads as "just before". For example, 90 minutes
	/// ago gives Hours 1, so "1" HourAgo.
	/// </summary>
	public string GetTimeStringFromNow(DateTime from_time){
		StringBuilder sb = new StringBuilder();
		TimeSpan ts = DateTime.Now - from_time;
		if(ts.Days > 2){
			sb.Append(ts.Days);
			sb.Append(Localization.Get("DaysAgo"));
		}
		else if(ts.Days > 1){
			sb.Append(Localization.Get("BeforeYestoday"));
		}
		else if(ts.Days > 0){
			sb.Append(Localization.Get("Yestoday"));
		}
		else if(ts.Hours > 0){
			sb.Append(ts.Hours);
			sb.Append(Localization.Get("HourAgo"));
		}
		else if(ts.Minutes > 5){
			sb.Append(ts.Minutes);
			sb.Append(Localization.Get("MinuteAgo"));
		}
		else {
			sb.Append(Localization.Get("JustBefore"));
		}
		

		return sb.ToString();
	}

	/// <summary>
	/// A role that has names configured gets a random one drawn from indices 0 to Count-1. Any
	/// other role falls back to its avatar name, which requires role_id to be present in AvatarDB.
	/// </summary>
	public string GetRandomName(int role_id){
		if(LocalDataManager.Instance.DataBank.RoleNames.ContainsKey(role_id) && LocalDataManager.Instance.DataBank.RoleNames[role_id].Count > 0){
			List<string> names = LocalDataManager.Instance.DataBank.RoleNames[role_id];
			int index = NGUITools.RandomRange(0, names.Count-1);
			return names[index];
		}
		else{
			LocalData.AvatarData AvatarData = LocalDataManager.Instance.DataBank.AvatarDB[role_id];
			return AvatarData.Name;
		}
	}

	/// <summary>
	/// The current value is wrapped in an NGUI colour tag: green below the capacity, red when at or
	/// above it. cur 10, max 10 gives "[ff0000]10[-]/10".
	/// </summary>
	public static string GetStorageString(int cur, int max){
		string color = "[00ff00]";
		if(cur >= max){
			color = "[ff0000]";
		}
		string cur_nums = color + cur.ToString() + "[-]";
		return cur_nums + "/" + max.ToString();
	}
	/// <summary>
	/// The colour is applied to the needed amount and depends on whether the current amount covers
	/// it. needs 5, currents 3 gives "[ff0000]5[-]/3".
	/// </summary>
	public static string GetNeedNumString(int needs, int currents){
		string color = "[ff0000]";
		if(currents >= needs){
			color = "[00ff00]";
		}
		string cur_nums = color + needs.ToString() + "[-]";
		return cur_nums + "/" + currents.ToString();
	}

	/// <summary>
	/// The vectors are flattened onto the XY plane, and the sign comes from the z of their cross
	/// product. From (1,0) to (0,1) the cross z is 1, giving +90; to (0,-1) it gives -90. A cross z
	/// of 0 takes the negative branch, so opposite vectors give -180.
	/// </summary>
	public static float GetAngle(Vector3 from, Vector3 to){
		from = new Vector3(from.x, from.y, 0);
		to = new Vector3(to.x, to.y, 0);
		float turn_angle = 0;
		if(Vector3.Cross(from, to).z > 0){
			turn_angle = Vector2.Angle(from, to);
		}
		else{
			turn_angle = -Vector2.Angle(from, to);
		}
		return turn_angle;
	}

	/// <summary>
	/// Turns a mesh prefab into a static display copy. It strips Animations that have no clip,
	/// every Animator and every MeshCollider. DestroyImmediate is used so these components are
	/// already gone when the object is returned, not at the end of the frame.
	/// </summary>
	public static GameObject CreateMeshObject(GameObject prefab, GameObject parent){
		GameObject g = CreateObject(prefab, parent);
		if(g != null){
			Animation[] anims = g.GetComponentsInChildren<Animation>() as Animation[];
			foreach(Animation anim in anims){
				if(anim.clip == null){
					GameObject.DestroyImmediate(anim);
				}
			}
			Animator[] animators = g.GetComponentsInChildren<Animator>() as Animator[];
			foreach(var animator in animators){
				GameObject.DestroyImmediate(animator);
			}
			MeshCollider[] cols = g.GetComponentsInChildren<MeshCollider>() as MeshCollider[];
			foreach(var col in cols){
                GameObject.DestroyImmediate(col);
			}
			int total_count = 0;
			MeshRenderer[] renders = g.GetComponentsInChildren<MeshRenderer>() as MeshRenderer[];
			foreach(MeshRenderer render in renders){
				if(render != null){
					render.castShadows = false;
					render.receiveShadows = false;
					// Renderers with no material, or whose name contains "point", are hidden
					// rather than destroyed.
					if(render.sharedMaterial == null || render.name.ToLower().Contains("point")){
						render.enabled = false;
					}
					else{
						Vector3 scale = render.transform.localScale;
						// Any axis that is not exactly 1 resets the whole local scale to one.
						if(scale.x < 1.0f || scale.x > 1.0f || scale.y < 1.0f || scale.y > 1.0f || scale.z < 1.0f || scale.z > 1.0f){
							render.transform.localScale = Vector3.one;
						}
						MeshFilter mf = render.GetComponent<MeshFilter>();
						if(mf != null){
							// Reading MeshFilter.mesh gives this filter its own mesh instance,
							// which is then marked dynamic. The triangle tally counts index
							// entries, which is three per triangle.
							mf.mesh.MarkDynamic();
							if(mf.sharedMesh != null && mf.sharedMesh.triangles != null){
								total_count += mf.sharedMesh.triangles.Length;
							}
						}
					}
				}
			}
			// With 290 indices the warning stays silent and with 291 it fires, so the limit is
			// about 96 triangles in total.
			if(total_count > 290){
				Common.DebugLog(LogLevel.Warning, prefab.name + " 's TriangleCount = " + total_count);
			}
		}
		return g;
	}

	/// <summary>
	/// Returns null without instantiating when parent is null. After parenting, scale is reset to
	/// one and the prefab's own local position is copied, because setting transform.parent keeps
	/// the world transform and would otherwise distort both under a scaled parent.
	/// </summary>
	public static GameObject CreateObject(GameObject prefab, GameObject parent){
		if(parent != null){
			Common.DebugLog(LogLevel.Test, "Start Create Object, " + prefab.name);
			GameObject g = GameObject.Instantiate(prefab) as GameObject;
			if(g == null){
				Common.DebugLog(LogLevel.Warning, "Can't CreateObject : " + prefab.name);
			}
			else{
				g.transform.parent = parent.transform;
				g.transform.localScale = Vector3.one;
				g.transform.localPosition = prefab.transform.localPosition;
			}
			return g;
		}
		else{
			return null;
		}
	}
	// 指定位置创建prefab到parent下
	public static GameObject CreateObjectAtPos(GameObject prefab, GameObject parent, Vector3 pos, bool isLoc){
		// Any exception, such as a null prefab or parent, is logged and gives null. isLoc chooses
		// whether pos is local to parent or a world position.
		try{
			GameObject g = GameObject.Instantiate(prefab) as GameObject;
			g.transform.parent = parent.transform;
			g.transform.localScale = Vector3.one;
			if(isLoc){
				g.transform.localPosition = pos;
			}else{
				g.transform.position = pos;
			}
			return g;
		}catch(System.Exception ex){
			UnityEngine.Debug.LogException(ex);
			return null;
		}
	}
	/// <summary>
	/// Offline mode only, and only once per cache load, since HasLoaded blocks later calls. With no
	/// saved tribe it makes one for account 1 and role 1. Otherwise it registers the cached tribe
	/// again with TribeInfo. In both cases TribeInstID then points at that tribe.
	/// </summary>
	public void LoadGameData(){
		if(!AccountInfo.WorkingOnNetwork && GameDataManager.Instance != null){
			if(GameDataManager.Instance.MyData != null && !GameDataManager.Instance.MyData.HasLoaded){
				GameDataManager.Instance.MyData.LoadInCache();
				if(GameDataManager.Instance.MyData.MyTribeInst == null){
					int role_id = 1;
					AccountInfo.AccountID = 1;
					TribeInst tribe_inst = TribeInfo.Instance.GenerateTribeInst(AccountInfo.AccountID, role_id, string.Empty, 0, 0, false);
					GameDataManager.Instance.MyData.MyTribeInst = tribe_inst;
				}
				else{
					TribeInfo.Instance.UpdateTribeInst(GameDataManager.Instance.MyData.MyTribeInst);
				}
				AccountInfo.TribeInstID = GameDataManager.Instance.MyData.MyTribeInst.ID;
			}
		}
	}
	/// <summary>
	/// Sends one network request per building instance of that prototype in the tribe. Nothing is
	/// sent if the tribe is unknown or has none.
	/// </summary>
	public void RefreshBuildingDataFromNetwork(int tribe_inst_id, int building_id){
		TribeInst tribe_inst = TribeInfo.Instance.GetTribeInst(tribe_inst_id);
		if(tribe_inst != null){
			BuildingInst[] bis = tribe_inst.FindBuildingInstsByProtoID(building_id);
			if(bis != null && bis.Length > 0){
				for(int i=0; i<bis.Length; i++){
					NetworkDispatcher.Instance.SubmitGetBuildingByID(bis[i].ID);
				}
			}
		}
	}
	/// <summary>
	/// Creates one price item under root for each product. Returns an empty array when
	/// PrefabPriceItem is not set.
	/// </summary>
	public UIPriceItem[] GetItemsByProducts(List<StorageInst> products, GameObject root){
		BetterList<UIPriceItem> items = new BetterList<UIPriceItem>();
		if(PrefabPriceItem != null){
			for(int i=0; i<products.Count; i++){
				StorageInst cost = products[i];
				GameObject g = CreateObject(PrefabPriceItem, root);
				UIPriceItem item = g.GetComponent<UIPriceItem>() as UIPriceItem;
				item.Create(cost, -1, false, false);
				items.Add(item);
			}
		}
		return items.ToArray();
	}
	/// <summary>
	/// Unity calls this when the app goes to the background. In offline mode all game data is saved
	/// then, since the process may be killed afterwards.
	/// </summary>
	public void OnApplicationPause(bool is_pause){
		if(is_pause){
			if(!AccountInfo.WorkingOnNetwork && GameDataManager.Instance != null){
				GameDataManager.Instance.SaveAllData();
			}
		}
	}

	public UIHelpIndicator CurIndicator{
		get{
			return m_cur_indicator;
		}
	}
	/// <summary>
	/// Shares m_cur_indicator with the UI pointer methods, so showing a world indicator replaces
	/// any pointer and the other way round. This method does not clear m_cur_uipointer_target.
	/// </summary>
	public void ShowIndicator(GameBehaviour target){
		if(m_cur_indicator != null){
			Destroy(m_cur_indicator.gameObject);
		}
		m_cur_indicator = null;
		if(PrefabUIIndicator != null){
			GameObject g = CreateObject(PrefabUIIndicator, WorldManager.Instance.UIRootObj.gameObject);
			m_cur_indicator = g.GetComponent<UIHelpIndicator>() as UIHelpIndicator;
			m_cur_indicator.SetTarget(target, true);
		}
	}
	public UIHelpIndicator ShowUIPointer(UIButton target, bool point_left = true){
		UIHelpIndicator indicator = ShowUIPointer(target, point_left, Vector3.zero, false);
		return indicator;
	}
	public UIHelpIndicator ShowUIPointer(UIButton target, bool point_left, Vector3 delta_pos){
		UIHelpIndicator indicator = ShowUIPointer(target, point_left, delta_pos, false);
		return indicator;
	}
	public void ShowUIPointerDelay(UIButton target, bool point_left = true, float delay = 0.3f, int depth = 0){
		StartCoroutine(WaitToShowUIPointer(target, point_left, delay, Vector3.zero, depth));
	}
	public void ShowUIPointerDelay(UIButton target, bool point_left, float delay, Vector3 delta_pos, int depth = 0){
		StartCoroutine(WaitToShowUIPointer(target, point_left, delay, delta_pos, depth));
	}
	/// <summary>
	/// The delayed pointer is never permanent. depth overrides the panel depth only when it is
	/// above 0.
	/// </summary>
	IEnumerator WaitToShowUIPointer(UIButton target, bool point_left, float delay, Vector3 delta_pos, int depth){
		yield return new WaitForSeconds(delay);
		UIHelpIndicator indicator = ShowUIPointer(target, point_left, delta_pos);
		if(depth > 0){
			indicator.UIPanelThis.depth = depth;
		}
	}
	/// <summary>
	/// A request for the button that is already pointed at returns the existing indicator without
	/// building a new one. Any other target closes the old one first. The pointer is created as a
	/// child of the button, so it moves with it. Returns null when there is no prefab or no target.
	/// </summary>
	public UIHelpIndicator ShowUIPointer(UIButton target, bool point_left, Vector3 delta_pos, bool permanent){
		if(m_cur_indicator != null){
			if(m_cur_uipointer_target == null || m_cur_uipointer_target != target){
				CloseUIPointer();
			}
		}

		if(PrefabUIPointer != null && target != null && m_cur_indicator == null){
			GameObject g = CreateObject(PrefabUIPointer, target.gameObject);
			m_cur_indicator = g.GetComponent<UIHelpIndicator>() as UIHelpIndicator;
			m_cur_indicator.SetUITarget(target, point_left, delta_pos, permanent);
			m_cur_uipointer_target = target.gameObject;
		}
		return m_cur_indicator;
	}
	public void CloseUIPointer(){
		if(m_cur_indicator != null){
			m_cur_indicator.CloseUI();
			m_cur_indicator = null;
			m_cur_uipointer_target = null;
		}
	}

	public GameObject CurMaskObj{
		get{
			return m_cur_mask_obj;
		}
	}
	/// <summary>
	/// Only one mask exists at a time. While one is shown, a second call creates nothing, does not
	/// fire OnShowMask, and returns null rather than the existing mask. The mask is dark unless
	/// transparent is true.
	/// </summary>
	public UIBaseMask ShowMask(bool transparent){
		UIBaseMask base_mask = null;
		if(m_cur_mask_obj == null){
			GameObject mask_prefab = PrefabUIMaskDark;
			if(transparent){
				mask_prefab = PrefabUIMaskTransparent;
			}

			m_cur_mask_obj = CreateObject(mask_prefab, Common.Instance.UILayer);
			base_mask = m_cur_mask_obj.GetComponent<UIBaseMask>();
			if(OnShowMask != null){
				OnShowMask(true);
			}
		}
		return base_mask;
	}
	public void CloseMask(){
        if(m_cur_mask_obj != null){
            Destroy(m_cur_mask_obj);
            m_cur_mask_obj = null;
            if (OnShowMask != null)
            {
				OnShowMask(false);
            }
        }
	}

	public GameObject CurMaskDialogObj{
		get{
			return m_cur_mask_dialog_obj;
		}
	}
	/// <summary>
	/// Uses its own slot, separate from ShowMask, so a dialog mask and a plain mask can both be
	/// shown at once. As with ShowMask, a repeat call returns null.
	/// </summary>
	public UIBaseMask ShowMaskDialog(){
		UIBaseMask base_mask = null;
		if(m_cur_mask_dialog_obj == null){
			
			m_cur_mask_dialog_obj = CreateObject(PrefabUIMaskDialog, Common.Instance.UILayer);
			base_mask = m_cur_mask_dialog_obj.GetComponent<UIBaseMask>();
			if(OnShowMask != null){
				OnShowMask(true);
			}
		}
		return base_mask;
	}
	public void CloseMaskDialog(){
		if(m_cur_mask_dialog_obj != null){
			Destroy(m_cur_mask_dialog_obj);
			m_cur_mask_dialog_obj = null;
			if(OnShowMask != null){
				OnShowMask(false);
			}
		}
	}

	public UIGodDialog CurGodDialog{
		get{
			return m_cur_god_dialog;
		}
	}
	/// <summary>
	/// Any open god dialog is finished and destroyed first, so at most one exists.
	/// </summary>
	public UIGodDialog ShowGodDialog(int avatar_id, string words){
		CloseGodDialog();
		if(PrefabUIGodDialog != null && m_cur_god_dialog == null){
			GameObject g = CreateObject(PrefabUIGodDialog, UILayer);
			m_cur_god_dialog = g.GetComponent<UIGodDialog>() as UIGodDialog;
			m_cur_god_dialog.Talk(avatar_id, words);
		}
		return m_cur_god_dialog;
	}
	public UIGodDialog ShowGodDialog(int dialog_id){
		CloseGodDialog();
		if(PrefabUIGodDialog != null && m_cur_god_dialog == null){
			GameObject g = CreateObject(PrefabUIGodDialog, UILayer);
			m_cur_god_dialog = g.GetComponent<UIGodDialog>() as UIGodDialog;
			m_cur_god_dialog.Create(dialog_id);
		}
		return m_cur_god_dialog;
	}
	/// <summary>
	/// FinishDialog is called before the object is destroyed, so the dialog can run its
	/// end-of-dialog logic.
	/// </summary>
	public void CloseGodDialog(){
		if(m_cur_god_dialog != null){
			m_cur_god_dialog.FinishDialog();
			Destroy(m_cur_god_dialog.gameObject);
			m_cur_god_dialog = null;
		}
	}


	/// <summary>
	/// The local tribe is changed first, and the same change is sent to the server only when
	/// online. Returns what AddStorage returned, or 0 when the tribe is not found, in which case
	/// nothing is sent.
	/// </summary>
	public int AddTribeStorage(int tribe_id, int product_id, int nums){
		int tar = 0;
		TribeInst tribe_inst = TribeInfo.Instance.GetTribeInst(tribe_id);
		if(tribe_inst != null){
			tar = tribe_inst.AddStorage(product_id, nums);
			if(AccountInfo.WorkingOnNetwork){
				NetworkDispatcher.Instance.SubmitTribeAddStorage(tribe_id, product_id, nums);
			}
		}
		return tar;
	}
	/// <summary>
	/// Each attribute is base + growth * (grade - 1), rounded up, with grades below 1 treated as
	/// grade 1. For example, HP 100 with growth 12 at grade 3 gives ceil(100 + 12 * 2) = 124.
	/// Requires the equipment's GradeGrowthID to exist in EquipGradeGrowthDB.
	/// </summary>
	public Dictionary<LocalData.AttribType, int> GetEquipAttribs(LocalData.EquipData edata, int grade){
		LocalData.EquipGradeGrowthData egData = LocalDataManager.Instance.DataBank.EquipGradeGrowthDB[edata.GradeGrowthID];
		int efficient = grade-1;
		if(efficient < 0){
			efficient = 0;
		}
		Dictionary<LocalData.AttribType, int> attribs = new Dictionary<LocalData.AttribType, int>();
		attribs.Add(LocalData.AttribType.HP, Mathf.CeilToInt(edata.HP + egData.HP * efficient));
		attribs.Add(LocalData.AttribType.HPRecover, Mathf.CeilToInt(edata.HPRecover + egData.HPRecover * efficient));
		attribs.Add(LocalData.AttribType.MP, Mathf.CeilToInt(edata.MP + egData.MP * efficient));
		attribs.Add(LocalData.AttribType.MPRecover, Mathf.CeilToInt(edata.MPRecover + egData.MPRecover * efficient));
		attribs.Add(LocalData.AttribType.DEF, Mathf.CeilToInt(edata.Def1 + egData.Def1 * efficient));
		attribs.Add(LocalData.AttribType.AttSpeed, Mathf.CeilToInt(edata.AttSpeed + egData.AttSpeed * efficient));
		attribs.Add(LocalData.AttribType.MoveSpeed, Mathf.CeilToInt(edata.MoveSpeed + egData.MoveSpeed * efficient));
		attribs.Add(LocalData.AttribType.Physx, Mathf.CeilToInt(edata.Physx + egData.Physx * efficient));
		attribs.Add(LocalData.AttribType.Stength, Mathf.CeilToInt(edata.Stength + egData.Stength * efficient));
		attribs.Add(LocalData.AttribType.Intel, Mathf.CeilToInt(edata.Intel + egData.Intel * efficient));
		attribs.Add(LocalData.AttribType.Agile, Mathf.CeilToInt(edata.Agile + egData.Agile * efficient));
		attribs.Add(LocalData.AttribType.Food, Mathf.CeilToInt(edata.Food + egData.Food * efficient));
		attribs.Add(LocalData.AttribType.FoodRecover, Mathf.CeilToInt(edata.FoodRecover + egData.FoodRecover * efficient));
		attribs.Add(LocalData.AttribType.ATK, Mathf.CeilToInt(edata.Att + egData.Att * efficient));

		return attribs;
	}
	/// <summary>
	/// Lists only attributes whose value is above zero, each with an NGUI-coloured name and value,
	/// separated by two spaces.
	/// </summary>
	public string GetEquipAttribsText(LocalData.EquipData edata, int grade){
		string text = string.Empty;
		Dictionary<LocalData.AttribType, int> attribs = GetEquipAttribs(edata, grade);
		foreach(KeyValuePair<LocalData.AttribType, int> kv in attribs){
			if(kv.Value > 0){
				text += "[6f2800]" + Localization.Get(kv.Key.ToString()) + "[-] [b20000]+" + kv.Value.ToString() + "[-]  ";
			}
		}

		return text;
	}

	/// <summary>
	/// Before the new text is added, every big text already stacked on the same parent is moved up
	/// 40 units, so the newest one sits lowest. OnFloatUpTextFinish removes each text from the
	/// stack when it ends.
	/// </summary>
	public UIFloatUpText CreateFloatUpTextBig(GameBehaviour parent, Vector3 delta, Color color, string name, int count){
		UIFloatUpText ut = null;
		if(PrefabUIFloatUpText != null){
			GameObject g = CreateObject(PrefabUIFloatUpTextBig, parent.gameObject);
			ut = g.GetComponent<UIFloatUpText>() as UIFloatUpText;
			ut.Create(parent.gameObject, delta, color, name, count);
			ut.SetParent(parent);
			ut.OnFloatUpTextFinish = OnFloatUpTextFinish;
			int parent_id = parent.GetInstanceID();
			if(!m_float_text_dicts.ContainsKey(parent_id)){
				m_float_text_dicts.Add(parent_id, new List<UIFloatUpText>());
			}
			List<UIFloatUpText> texts = m_float_text_dicts[parent_id];
			for(int i=0; i<texts.Count; i++){
				texts[i].transform.localPosition += new Vector3(0, 40, 0);
			}
			texts.Add(ut);
		}
		return ut;
	}
	/// <summary>
	/// Finds the stack through the text's MyParent instance ID, the same key CreateFloatUpTextBig
	/// used. The list stays in the dictionary even when it becomes empty.
	/// </summary>
	void OnFloatUpTextFinish(UIFloatUpText floatup){
		int parent_id = floatup.MyParent.GetInstanceID();
		if(m_float_text_dicts.ContainsKey(parent_id)){
			List<UIFloatUpText> texts = m_float_text_dicts[parent_id];
			if(texts.Contains(floatup)){
				texts.Remove(floatup);
			}
		}
	}
	/// <summary>
	/// Same as the coloured overload below, but always green.
	/// </summary>
	public UIFloatUpText CreateFloatUpText(GameObject parent, Vector3 delta, string name, int count){
		UIFloatUpText ut = null;
		if(PrefabUIFloatUpText != null && parent != null){
			GameObject g = CreateObject(PrefabUIFloatUpText, parent);
			ut = g.GetComponent<UIFloatUpText>() as UIFloatUpText;
			ut.Create(parent, delta, Color.green, name, count);
		}
		return ut;
	}
	public UIFloatUpText CreateFloatUpText(GameObject parent, Vector3 delta, Color color, string name, int count){
		UIFloatUpText ut = null;
		if(PrefabUIFloatUpText != null && parent != null){
			GameObject g = CreateObject(PrefabUIFloatUpText, parent);
			ut = g.GetComponent<UIFloatUpText>() as UIFloatUpText;
			ut.Create(parent, delta, color, name, count);
		}
		return ut;
	}
	public UIFloatUpText CreateFloatDownText(GameObject parent, Vector3 delta, Color color, string name, int count){
		UIFloatUpText ut = null;
		if(PrefabUIFloatDownText != null && parent != null){
			GameObject g = CreateObject(PrefabUIFloatDownText, parent);
			ut = g.GetComponent<UIFloatUpText>() as UIFloatUpText;
			ut.Create(parent, delta, color, name, count);
		}
		return ut;
	}
	/// <summary>
	/// Waits delay seconds, then calls the green overload. Nothing is returned because the text
	/// does not exist yet.
	/// </summary>
	public void CreateFloatUpText(float delay, GameObject parent, Vector3 delta, string name, int count){
		StartCoroutine(WaitToCreateFloatUpText(delay, parent, delta, name, count));
	}

	IEnumerator WaitToCreateFloatUpText(float delay, GameObject parent, Vector3 delta, string name, int count){
		yield return new WaitForSeconds(delay);
		CreateFloatUpText(parent, delta, name, count);
	}
	public EffectBase CreateFlyingEffectWoods(float duration, Vector3 start_pos, GameObject target_ui_obj){
        return CreateFlyingEffect(PrefabEffectFlyingWoods, duration, start_pos, target_ui_obj);
    }

	public EffectBase CreateFlyingEffectMoney(float duration, Vector3 start_pos, GameObject target_ui_obj){
		
        return CreateFlyingEffect(PrefabEffectFlyingMoney, duration, start_pos, target_ui_obj);
    }
	public EffectBase CreateFlyingEffectDiamond(float duration, Vector3 start_pos, GameObject target_ui_obj){
		
		return CreateFlyingEffect(PrefabEffectFlyingDiamond, duration, start_pos, target_ui_obj);
	}
	
	public EffectBase CreateFlyingEffectExp(float duration, Vector3 start_pos, GameObject target_ui_obj) {
		return CreateFlyingEffect(PrefabEffectFlyingExp, duration, start_pos, target_ui_obj);
	}

    /// <summary>
    /// In a battle the effect is parented to the battle's dynamic root; elsewhere it goes under
    /// UILayer. An existing TweenPosition is reused, or one is added, and ResetToBeginning runs
    /// before duration and endpoints are set. The target's world position is multiplied by
    /// RootScale before both positions are made relative to the camera.
    /// </summary>
    public EffectBase CreateFlyingEffect(GameObject PrefabEffect, float duration, Vector3 start_pos, GameObject tar_ui_obj){

        GameObject parent = Common.Instance.UILayer;
        if (BattleManager.Instance != null)
        {
            parent = BattleManager.Instance.DynamicRoot;
        }
        EffectBase eff = EffectManager.Instance.CreateEffect(true, PrefabEffect, parent);
        if (eff != null)
        {
            eff.Duration = duration;
            TweenPosition tp = eff.GetComponent<TweenPosition>() as TweenPosition;
            if (tp == null)
            {
                tp = eff.gameObject.AddComponent<TweenPosition>() as TweenPosition;
            }
            tp.ResetToBeginning();
            tp.duration = duration;

            Vector3 tar_pos = tar_ui_obj.transform.position * RootScale;
            tar_pos = Common.Instance.ConvertWorldToScreen(tar_pos);
            Vector3 from_pos = Common.Instance.ConvertWorldToScreen(start_pos);
            tp.from = from_pos;
            tp.to = tar_pos;
            tp.PlayForward();
        }
        return eff;
    }
	
	/// <summary>
	/// Destroys any earlier upgrade window first, so only the latest stays alive.
	/// </summary>
	public UIAvatarUpgrade ShowUIAvatarUpdate(AvatarInst avatar_inst){
		if(m_avatar_update != null){
			Destroy(m_avatar_update.gameObject);
		}
		GameObject g = CreateObject(PrefabUIAvatarUpgrade, UILayer);
		m_avatar_update = g.GetComponent<UIAvatarUpgrade>() as UIAvatarUpgrade;
		m_avatar_update.Create(avatar_inst);

		return m_avatar_update;
	}
	/// <summary>
	/// Destroys any earlier recruit window first, so only the latest stays alive.
	/// </summary>
	public UIAvatarRecruit ShowUIAvatarRecruit(int proto_id){
		if(m_avatar_recruit != null){
			Destroy(m_avatar_recruit.gameObject);
		}
		GameObject g = CreateObject(PrefabUIAvatarRecruit, UILayer);
		m_avatar_recruit = g.GetComponent<UIAvatarRecruit>() as UIAvatarRecruit;
		m_avatar_recruit.Create(proto_id);

		return m_avatar_recruit;
	}
	/// <summary>
	/// The building is cloned through Create(inst, false) and then scaled. In ModelRootList only
	/// the first root is scaled and centred; the rest are hidden, so one model shows.
	/// </summary>
	public UIBuildingModelItem CreateBuildingModelItem(BuildingInst inst, GameObject parent, float scale){
		UIBuildingModelItem item = null;
		if(PrefabBuildingModelItem != null){
			GameObject g = CreateObject(PrefabBuildingModelItem, parent);
			item = g.GetComponent<UIBuildingModelItem>() as UIBuildingModelItem;
			item.Create(inst, false);
			if(item.ClonedBuilding != null){
				if(item.ClonedBuilding.ModelRoot != null){
					item.ClonedBuilding.ModelRoot.transform.localScale = Vector3.one * scale;
				}
				if(item.ClonedBuilding.ModelRootList != null){
					for(int i=0; i<item.ClonedBuilding.ModelRootList.Count; i++){
						GameObject g1 = item.ClonedBuilding.ModelRootList[i];
                        if(i==0){
                            g1.transform.localScale = Vector3.one * scale;
                            g1.transform.localPosition = Vector3.zero;
                        }
                        else{
                            g1.gameObject.SetActive(false);
                        }
					}
				}
			}
		}
		return item;
	}
	/// <summary>
	/// The tip is not tracked, so repeated calls stack tips; each sits at offset (100, -50) from
	/// parent.
	/// </summary>
	public UITribeTips ShowPopTribeTips(TribeInst tribe_inst, GameObject parent){
		UITribeTips tips = null;
		if(PrefabUIPopTribeTips != null){
			GameObject g = CreateObject(PrefabUIPopTribeTips, parent);
			tips = g.GetComponent<UITribeTips>() as UITribeTips;
			tips.Create(tribe_inst);
			tips.transform.localPosition = new Vector3(100, -50, 0);
		}
		return tips;
	}
	/// <summary>
	/// Destroys the previous money tip first, so at most one exists. Returns null if the prefab is
	/// not set.
	/// </summary>
	public UIPopMoneyTips ShowPopMoneyTips(GameObject parent, TribeInst tribe_inst, LocalData.ProductType restype){
		if(m_pop_money_tips != null){
			Destroy(m_pop_money_tips.gameObject);
			m_pop_money_tips = null;
		}
		if(PrefabUIPopMoneyTips != null){
			GameObject g = CreateObject(PrefabUIPopMoneyTips, parent);
			m_pop_money_tips = g.GetComponent<UIPopMoneyTips>();
			m_pop_money_tips.Create(tribe_inst, restype);
			m_pop_money_tips.transform.localPosition = new Vector3(0, -30, 0);
		}
		return m_pop_money_tips;
	}
	public UIFogBoard FogBoard{
		get{
			return m_fog_board;
		}
	}
	/// <summary>
	/// A single fog board is kept and moved between roots instead of being rebuilt. Reparenting
	/// resets scale and position to the new root. Visibility is set off and then on again, and
	/// Create runs with the new fill_window whether the board is new or reused.
	/// </summary>
	public UIFogBoard ShowFogBoard(GameObject fogroot, bool fill_window){
		if(m_fog_board == null){
			if(PrefabUIFogBoard != null){
				GameObject g = CreateObject(PrefabUIFogBoard, fogroot);
				m_fog_board = g.GetComponent<UIFogBoard>();
			}
		}
		else{
			//防止被parent delete掉，直接挪到fogroot下
			m_fog_board.transform.parent = fogroot.transform;
			m_fog_board.transform.localScale = Vector3.one;
			m_fog_board.transform.localPosition = Vector3.zero;
			m_fog_board.SetVisible(false);
			m_fog_board.SetVisible(true);
		}
		m_fog_board.Create(fill_window);
		return m_fog_board;
	}

	/// <summary>
	/// Checks in priority order: task combats first, then a defence win, then a lost island with a
	/// total time of about zero, and otherwise the home-lost message.
	/// </summary>
	public string GetCombatDefenseMessage(CombatInst combat_inst, bool iswin){
		string msg = Localization.Get("LostPlace");
		if(combat_inst.MyType == CombatType.Task){
			msg = Localization.Get("EliteArrived");
		}
		else if(iswin){
			msg = Localization.Get("DefenceWin");
		}
		else{
			if(combat_inst.MyType == CombatType.Island && Mathf.Approximately(combat_inst.TotalTime, 0)){
				msg = Localization.Get("LostIsland");
			}
			else{
				msg = Localization.Get("HomeLost");
			}
		}
		return msg;
	}
	#endregion
}
