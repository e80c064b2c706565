/*
 * Runs one battle scene from setup to the return to the home scene. Awake creates any missing
 * shared managers and subscribes to static avatar, building, tribe and mission events. Start waits
 * for the player's tribe, then InitialBattle picks the attacking and target tribes, hero and
 * fighter roster by combat type. StartBattle resets the per-battle counters and builds the skill
 * and fighter buttons. Update then drives the countdown, the queued warrior spawns, the distance
 * bookkeeping, food recovery and replay playback, until GameOver settles the result, reports it
 * and hands off through the result UI and the fog transition.
 */
using UnityEngine;
using System.Collections;
using System;
using CroodsLibs;
using System.Collections.Generic;

public class BattleManager : MonoBehaviour
{

	/// <summary>
	/// Static hooks that other components can set. OnBattleInitialized fires at the end of
	/// InitialBattle, OnBattleStart at the end of StartBattle, and OnBattleInfoUpdated after a
	/// building with an instance is destroyed.
	/// </summary>
	public static BattleManager.DgtOnBattleInitialized OnBattleInitialized;
	public static BattleManager.DgtOnBattleStart OnBattleStart;
	public static BattleManager.DgtOnBattleInfoUpdated OnBattleInfoUpdated;

	/// <summary>
	/// Set in Awake to the latest BattleManager, and other code reaches the battle through it;
	/// Update and CreateWarrior also call back through Instance.
	/// </summary>
	public static BattleManager Instance;

	public GameObject PrefabCommon;
	public GameObject PrefabCommonNetwork;
	public GameObject PrefabGameData;
	public GameObject PrefabResourceManager;
	public GameObject PrefabBGMusic;
	public AudioClip AudioOnWin;
	public AudioClip AudioOnLose;
    public GameObject SceneRoot;
	public GameObject PrefabDialog;
	public GameObject PrefabGameResult;
	public GameObject TopRoot;
	public GameObject BottomRoot;
	public GameObject DynamicRoot;
	public GameObject EffectRoot;
	public UILabel UILabelCountDown;
	public UILabel UILabelTargetName;
	public UILabel UILabelMyName;
	public UILabel UILabelFPS;
	public UIButton UIBtnPause;
	public UIHeroTouchCtl UIBtnMoveLeft;
	public UIHeroTouchCtl UIBtnMoveRight;
	public UISlider HeroHp;
	public UIButton UIBtnLeftHero;
	public UISlider EnermyHp;
	public UIButton UIBtnRightEnermy;
	public GameObject UICenterRoot;
	public GameObject PrefabBtnFighter;
	public GameObject FighterBtnRoot;
	public GameObject PrefabBtnSkill;
	public List<GameObject> SkillBtnRoot;
	public UIHpBar UIMPbar;
	public UIHpBar UIFoodbar;
	public UISlider UISliderCollection;
	public UILabel UILabelCollection;
	public UISprite UISpriteCollection;
	public UILabel UILabelWoods;
	public UISprite UISpriteWoods;
	public GameObject PrefabEffectCollction;
	public GameObject UILayer;
	public GameObject FogRoot;
	public GameObject PrefabUIPause;

	/// <summary>
	/// Backing field for CurFood; all writes go through the property so the value stays clamped and
	/// the food bar stays in sync.
	/// </summary>
	private float m_cur_food;
	private int m_total_reward_woods;
	private int m_total_collection_count;
	/// <summary>
	/// Per-battle tally of collected products by product id. It is created fresh in StartBattle, so
	/// CurCollections returns null before the battle starts.
	/// </summary>
	private Dictionary<int, int> m_cur_collections;

	/// <summary>
	/// Food gained per second is FoodRecoverSpeed / 100, applied in Update's 0.1-second tick; the
	/// MyHero setter replaces it when the hero has a positive FoodRecover.
	/// </summary>
	public float FoodRecoverSpeed = 3;
	
	public float MaxFood = 1000;
	
	/// <summary>
	/// Clamps every assignment into the range 0 to MaxFood and refreshes the food bar only when the
	/// assigned value differs from the stored one. For example, with MaxFood 1000, setting 1250
	/// stores 1000 and setting -5 stores 0.
	/// </summary>
	public float CurFood {
		get { return m_cur_food; }
		set {
			if (m_cur_food != value) {
				m_cur_food = value;
				if (m_cur_food > MaxFood) {
					m_cur_food = MaxFood;
				} else if (m_cur_food < 0) {
					m_cur_food = 0;
				}
				UpdateFoodBar ();
			}
		}
	}

	public Dictionary<int, int> CurCollections {
		get { return m_cur_collections; }
	}

	
	[HideInInspector]
	public BattlePlayMode MyPlayMode;
	
	[HideInInspector]
	public CroodsLibs.AvatarInst HeroInst;

	//保存战斗中玩家建造的战争建筑
	[HideInInspector]
	public BetterList<CroodsLibs.BuildingInst> WarriorBuildingInstList;

	/// <summary>
	/// Prototype id used to generate the hero only in InitialBattle's fallback branch, when the
	/// combat type is none of Task, PK, Pirate, Island or Train and no replay is running.
	/// </summary>
	public int HeroID = 901;

	public int TaskID = 0;

	/// <summary>
	/// Looks up the task prototype for TaskID in the local task table and yields null when TaskID
	/// is negative or absent, so every caller checks for null before reading fields.
	/// </summary>
	public LocalData.TaskData MyTaskData {
		get {
			if (TaskID > -1 && LocalDataManager.Instance.DataBank.TaskDB.ContainsKey(TaskID)) {
				return LocalDataManager.Instance.DataBank.TaskDB[TaskID];
			}
			return null;
		}
	}

	[HideInInspector]
	public CroodsLibs.TribeInst TargetTribe;

	[HideInInspector]
	public CroodsLibs.TribeInst AttackerTribe;

	public float MyHeroMarginLeft = 100;

	[HideInInspector]
	public BetterList<CroodsLibs.AvatarInst> FighterInstList;

	private Avatar m_hero;
	private BetterList<BtnCreateSkill> m_skill_btn_list;
	private BetterList<BtnCreateFighterByFood> m_fighter_btn_list;
	private BetterList<GameObject> m_star_obj_list;

	/// <summary>
	/// Assigning a new hero records its grade, which OnCloseBattleResult later compares to detect a
	/// level-up. It also takes the hero's MaxFood and FoodRecover, but only when they are positive;
	/// otherwise the Inspector values stay.
	/// </summary>
	public Avatar MyHero {
		get {
			return m_hero;
		}
		set {
			if (m_hero != value) {
				m_hero = value;
				m_last_hero_grade = m_hero.MyInst.Grade;
				if (m_hero.MaxFood > 0) {
					MaxFood = m_hero.MaxFood;
				}
				if (m_hero.FoodRecover > 0) {
					FoodRecoverSpeed = m_hero.FoodRecover;
				}
			}
		}
	}

	public BetterList<BtnCreateSkill> SkillBtnList {
		get {
			return m_skill_btn_list;
		}
	}

	public BetterList<BtnCreateFighterByFood> FighterBtnList {
		get {
			return m_fighter_btn_list;
		}
	}

	public BetterList<GameObject> CurStarObjList {
		get {
			return m_star_obj_list;
		}
	}
	
	/// <summary>
	/// Horizontal camera offset computed in StartBattle that keeps the hero MyHeroMarginLeft units
	/// in from the left edge; every hero camera rebinding reuses it.
	/// </summary>
	private float m_hero_delta_cam;

	/// <summary>
	/// Skill chosen by OnHeroSelectSkill and waiting for a target position; -1 means nothing is
	/// selected.
	/// </summary>
	private int m_cur_sel_skill_id = -1;
	public int CurSelectSkillID {
		get {
			return m_cur_sel_skill_id;
		}
	}
	
	//战斗状态
	[HideInInspector]
	public BattleStage CurBattleStage = BattleStage.None;
	/// <summary>
	/// StartLineFromHome has no reader in BattleManager itself.
	/// </summary>
	public float StartLineFromHome = 1500; 

	//最近界面单位跟家的距离判断
	[HideInInspector]
	public float NearestWarriorsDist;
	
	[HideInInspector]
	public float NearestFriendsDist;
	
	[HideInInspector]
	public float NearestMonsterDist;

	[HideInInspector]
	public bool CameraShake;
	
	private GameObject m_game_result;
	/// <summary>
	/// Seconds spent in the Start stage. Update only advances it while the stage is Start, so a
	/// pause freezes it, and replay actions are matched against it.
	/// </summary>
	private float m_cur_battle_time;
	public float CurBattleTime {
		get {
			return m_cur_battle_time;
		}
	}
	
	[HideInInspector]
	public int SkillUsedCount;
	
	private int m_finish_stars;
	/// <summary>
	/// Caps the star count at 3 on every assignment; values below 3, including 0 or negatives, are
	/// stored as given.
	/// </summary>
	public int FinishStars {
		get {
			return m_finish_stars;
		}
		set {
			m_finish_stars = value;
			if (m_finish_stars > 3) {
				m_finish_stars = 3;
			}
		}
	}
	
	private bool m_is_win;
	private float m_max_time;
	/// <summary>
	/// Length of the battle countdown in seconds; Update ends the battle when the whole seconds
	/// left reach 0.
	/// </summary>
	public float SuperTime = 120;
	private int m_total_enermy_death_count;
	private int m_total_warrior_count;
	
	/// <summary>
	/// Index of the next recorded action to play back; Update advances it by at most one action per
	/// frame in replay mode.
	/// </summary>
	private int m_cur_replay_idx;
	private GameObject m_helper_manager_obj;

	private BetterList<MissionBase> m_cur_mission_item_list;
	private UIFogBoard m_fog_board;
	
	private EffectBase m_effect_collect;
	
	//参与时间记录
	private DateTime m_start_time;

	private GameBehaviour m_enermy_home;

	/// <summary>
	/// Pool drawn from by GenerateSoul, refilled in StartBattle with MaxSoulPerBattle ones followed
	/// by the same number of zeros.
	/// </summary>
	private BetterList<int> m_valid_soul_list = new BetterList<int>();
	
	/// <summary>
	/// Hands out sequential warrior ids starting at 7000001 after each StartBattle reset; the third
	/// call in a battle returns 7000003.
	/// </summary>
	public int GetNewWarriorID() {
		m_total_warrior_count++;
		return 7000000 + m_total_warrior_count;
	}
	
	/// <summary>
	/// Tribe instance id that WaitToStart is waiting on when the player's tribe is not yet loaded;
	/// 0 means nothing is pending.
	/// </summary>
	private int m_waito_init_tribe;
	/// <summary>
	/// Guards InitialBattle so the battle is set up once, even if both WaitToStart and the
	/// tribe-initialized event try to start it.
	/// </summary>
	private bool m_has_init_battle;
	/// <summary>
	/// Smallest x among the battle's buildings, with 10000 meaning none. CreateWarrior keeps
	/// friendly spawns behind it, and OnBuildingDestroied moves it along as buildings fall.
	/// </summary>
	private float m_nearest_bulding_pos_x;
	private List<Building> m_cur_building_list;

	private int m_last_hero_grade = 1;
	
	/// <summary>
	/// Creates any shared singletons that are absent, from their prefabs, before anything here uses
	/// them. It then subscribes to static events, which OnDestroy must undo so they do not keep
	/// calling a destroyed manager. The bottom controls stay hidden until StartBattle shows them.
	/// </summary>
	void Awake ()
	{
		Common.DebugLog(LogLevel.Log, "Start BattleManager Awake.");
		
		Instance = this;
		CurBattleStage = BattleStage.None;
		
		if (Common.Instance == null && PrefabCommon != null) {
			Instantiate (PrefabCommon);
		}
		
		if (CommonNetwork.Instance == null && PrefabCommonNetwork != null) {
			Instantiate (PrefabCommonNetwork);
		}
		
		if (GameDataManager.Instance == null && PrefabGameData != null) {
			Instantiate (PrefabGameData);
		}

		if (BGMusic.Instance == null && PrefabBGMusic != null) {
			Instantiate (PrefabBGMusic);
		}
		if (ResourceManager.Instance == null && PrefabResourceManager != null) {
			Instantiate (PrefabResourceManager);
		} 

		if (Common.Instance != null) {
			if (UILayer != null) {
				Common.Instance.UILayer = UILayer;
			}
			
			// The fog board covers the scene while loading; StartBattle clears it and DoContinue
			// fills it again before leaving.
			m_fog_board = Common.Instance.ShowFogBoard(FogRoot, true);
			m_fog_board.ShowTips(true);
		}
		
		TribeInfo.OnTribeInstInitialed += OnTribeInstInitialed;
		Avatar.OnAvatarSpawn += OnAvatarSpawn;
		Avatar.OnAvatarDeath += OnAvatarDeath;
		Building.OnBuidDestroied += OnBuildingDestroied;
		MissionBase.OnMissionFinished += OnMissionFinished;
		FighterInstList = new BetterList<AvatarInst>();
		WarriorBuildingInstList = new BetterList<BuildingInst>();
		m_skill_btn_list = new BetterList<BtnCreateSkill>();
		m_fighter_btn_list = new BetterList<BtnCreateFighterByFood>();
		m_star_obj_list = new BetterList<GameObject>();
		m_cur_mission_item_list = new BetterList<MissionBase>();
		
		if (UIBtnLeftHero != null) {
			EventDelegate.Add(UIBtnLeftHero.onClick, OnClickHeroHead);
		}
		if (UIBtnRightEnermy != null) {
			EventDelegate.Add(UIBtnRightEnermy.onClick, OnClickEnermyHome);
		}
		if (UIBtnPause != null) {
			EventDelegate.Add(UIBtnPause.onClick, OnClickPause);
		}
		if (UIBtnMoveLeft != null) {
			UIBtnMoveLeft.OnHeroLRPress += OnPressMoveLeft;
		}
		if (UIBtnMoveRight != null) {
			UIBtnMoveRight.OnHeroLRPress += OnPressMoveRight;
		}
		if (BottomRoot != null) {
			BottomRoot.SetActive (false);
		}

		// In channel builds the FPS label is destroyed and nulled, which turns off the FPS readout
		// in Update.
		if (Common.IsChannelVersion () && UILabelFPS != null) {
			Destroy(UILabelFPS);
			UILabelFPS = null;
		}
		
		Common.DebugLog(LogLevel.Log, "Finish BattleManager Awake.");
	}
	
	/// <summary>
	/// Undoes both the button handlers and the static event subscriptions from Awake, and the
	/// network handlers added in Start, so the next scene's events do not reach this destroyed
	/// object.
	/// </summary>
	void OnDestroy ()
	{
		if (UIBtnMoveLeft != null) {
			UIBtnMoveLeft.OnHeroLRPress -= OnPressMoveLeft;
		}
		
		if (UIBtnMoveRight != null) {
			UIBtnMoveRight.OnHeroLRPress -= OnPressMoveRight;
		}
		
		if (NetworkDispatcher.Instance != null) {
			NetworkDispatcher.Instance.OnCreateCombatInstData -= OnCreateCombatInstData;
			NetworkDispatcher.Instance.OnFinishCombatData -= OnFinishCombatData;
		}
		
		TribeInfo.OnTribeInstInitialed -= OnTribeInstInitialed;
		Avatar.OnAvatarSpawn -= OnAvatarSpawn;
		Avatar.OnAvatarDeath -= OnAvatarDeath;
		Building.OnBuidDestroied -= OnBuildingDestroied;
		MissionBase.OnMissionFinished -= OnMissionFinished;
	}
	
	/// <summary>
	/// Network result handlers are attached here rather than in Awake, and battle setup is handed
	/// to a coroutine so it can wait for asset unloading and the player's tribe.
	/// </summary>
	void Start ()
	{	
		Common.DebugLog(LogLevel.Log, "Start BattleManager Start.");
		
		m_start_time = CommonManager.Instance.CurDateTime;

		if (NetworkDispatcher.Instance != null) {
			NetworkDispatcher.Instance.OnCreateCombatInstData += OnCreateCombatInstData;
			NetworkDispatcher.Instance.OnFinishCombatData += OnFinishCombatData;
		}

		if (Common.Instance != null) {
			if (UILayer != null) {
				Common.Instance.UILayer = UILayer;
			}
			Common.Instance.CurGameState = Common.GameState.Battle;
			Common.InitialLocalData();
		}
		
		m_waito_init_tribe = 0;
		m_has_init_battle = false;
		StartCoroutine(WaitToStart());
		
		Common.DebugLog(LogLevel.Log, "Finish BattleManager Start.");
	}
	
	/// <summary>
	/// Starts the battle right away when there is no tribe instance id or the tribe is already
	/// loaded. Otherwise it records the id and lets OnTribeInstInitialed start the battle once that
	/// tribe arrives.
	/// </summary>
	private IEnumerator WaitToStart() {
		
		yield return Resources.UnloadUnusedAssets ();
		
		if (AccountInfo.TribeInstID == 0) {
			InitialBattle(BattlePlayMode.Normal);
		} else {
			CroodsLibs.TribeInst my_tribe = CroodsLibs.TribeInfo.Instance.GetTribeInst(AccountInfo.TribeInstID);
			if (my_tribe != null) {
				InitialBattle(BattlePlayMode.Normal);
			} else {
				m_waito_init_tribe = AccountInfo.TribeInstID;
				Common.DebugLog(LogLevel.Log, "m_waito_init_tribe = " + AccountInfo.TribeInstID.ToString());
			}
		}
	}
	
	/// <summary>
	/// Reacts only to the tribe WaitToStart is waiting for and clears the pending id first, so
	/// later tribe events do nothing.
	/// </summary>
	void OnTribeInstInitialed(TribeInst tribe_inst) {
		if (m_waito_init_tribe == tribe_inst.ID) {
			m_waito_init_tribe = 0;
			InitialBattle(BattlePlayMode.Normal);
		}
	}
	
	//初始化设定
	public void InitialBattle (BattlePlayMode pmode)
	{
        // A second call logs and returns, so the roster, world and button setup below run only
        // once per battle scene.
        if (m_has_init_battle) {
			Common.DebugLog(LogLevel.Log, "BattleManager m_has_init_battle !!!!");
			return;
		}

		Common.DebugLog(LogLevel.Log, "Start Initial Battle.");

		m_has_init_battle = true;
		
		CurBattleStage = BattleStage.None;
		
		// The pmode argument does not set MyPlayMode for normal play; only the auto-pilot flag or
		// a replay (below) change it.
		if (BattleInfo.Instance.AutoPilot) {
			MyPlayMode = BattlePlayMode.AutoPilot;
		}
		
		m_is_win = false;
		m_cur_replay_idx = 0;
		ClearButtonList ();
		
		AvatarManager.Instance.SetSequenceID(0);
		
		//清除上一次战斗的所有avatar
		FighterInstList.Clear ();
		WarriorBuildingInstList.Clear();
		// Removes avatars left over from an earlier battle. The list is copied first because
		// RemoveAvatar may change TotalAvatarList while it is being walked.
		if (WorldManager.Instance.TotalAvatarList.size > 0) {
			BetterList<Avatar> avatar_list = new BetterList<Avatar>();
			Avatar[] avatars = WorldManager.Instance.TotalAvatarList.ToArray();
			for (int i = 0; i < avatars.Length; i++) {
				avatar_list.Add(avatars[i]);
			}

			for(int i = 0; i < avatar_list.size; i++) {
				avatar_list[i].RemoveAvatar();
			}
		}
		
		//播放战斗BGM
		if (BGMusic.Instance != null) {
			BGMusic.Instance.PlayBGM ();
		}
		
		if (UISpriteWoods != null) {
			UISpriteWoods.gameObject.SetActive (CommonManager.Instance.TaskRewardIncludeBuildingWoods);
		}
		
		string enemy_pvp_tribe_name = string.Empty;
		// Chooses attacker, target and hero by combat type. A replay takes both tribes from the
		// recorded combat, PK, Pirate and Island look both tribes up by id, Train fights the
		// player's own tribe, and the final branch builds a target from task data or the first
		// tribe record.
		if (BattleInfo.Instance.IsReplay || pmode == BattlePlayMode.Replay) {
			AttackerTribe = BattleInfo.Instance.CurCombatInst.MyTribeInst;
			TargetTribe = BattleInfo.Instance.CurCombatInst.TargetTribeInst;
			
			if (AttackerTribe != null) {
				HeroInst = AttackerTribe.MasterAvatarInst;
			}
			
			MyPlayMode = BattlePlayMode.Replay;
		} else if (BattleInfo.Instance.CurCombatType == CombatType.Task) {
			AttackerTribe = TribeInfo.Instance.GetTribeInst (AccountInfo.TribeInstID);
			TaskID = BattleInfo.Instance.TaskID;
			// MyTaskData is read only inside the null check below, since a TaskID may be missing
			// from TaskDB.
			int enermy_grade = 0;
			if (MyTaskData != null) {
				TargetTribe = TribeInfo.Instance.GetTribeInstByProtoID (MyTaskData.TribeID);
				enermy_grade = MyTaskData.Grade;
				// Chapter 2 and boss tasks scale the enemy with progress: for example, a task
				// grade of 5 with CurRootSpot 2 gives grade 7 when the target tribe has to be
				// generated.
				if (MyTaskData.Chapter == 2 || MyTaskData.MyTaskType == LocalData.TaskType.Boss) {
					TaskInst curTask = AttackerTribe.FindTaskInstByProtoID (TaskID);
					if (curTask != null) {
						enermy_grade += curTask.CurRootSpot;
					}
				}
				if (TargetTribe == null) {
					TargetTribe = TribeInfo.Instance.GenerateTribeInst (0, MyTaskData.TribeID, string.Empty, 0, 0, false);
					TargetTribe.UpgradeTribeAllBuildings (enermy_grade);
				}
				TargetTribe.Name = MyTaskData.Name;
			}
			
			// A task with its own HeroID fights with a freshly generated level-1 hero instead of
			// the tribe's master avatar.
			if (MyTaskData != null && MyTaskData.HeroID > 0) {
				HeroInst = AvatarInfo.Instance.GenerateAvatarInst(MyTaskData.HeroID, 0, 1, false);
			} else {
				HeroInst = AttackerTribe.MasterAvatarInst;
			}
		} else if (BattleInfo.Instance.CurCombatType == CombatType.PK || BattleInfo.Instance.CurCombatType == CombatType.Pirate || BattleInfo.Instance.CurCombatType == CombatType.Island) {
			AttackerTribe = TribeInfo.Instance.GetTribeInst(BattleInfo.Instance.TribeInstID);
			TargetTribe = TribeInfo.Instance.GetTribeInst(BattleInfo.Instance.TargetTribeInstID);
			
			if (AttackerTribe != null) {
				HeroInst = AttackerTribe.MasterAvatarInst;
			}
		} else if (BattleInfo.Instance.CurCombatType == CombatType.Train) {
			AttackerTribe = TribeInfo.Instance.GetTribeInst(AccountInfo.TribeInstID);
			TargetTribe = AttackerTribe;
			
			if (AttackerTribe != null) {
				HeroInst = AttackerTribe.MasterAvatarInst;
			}
		} else {
			if (AccountInfo.TribeInstID > 0) {
				AttackerTribe = TribeInfo.Instance.GetTribeInst(AccountInfo.TribeInstID);
			} else if (AttackerTribe == null) {
				AttackerTribe = TribeInfo.Instance.GenerateTribeInst(0, 1, string.Empty, 0, 0, false);
			}
			
			if (BattleInfo.Instance.TaskID > 0) {
				TaskID = BattleInfo.Instance.TaskID;
				if (MyTaskData != null) {
					TargetTribe = TribeInfo.Instance.GetTribeInstByProtoID (MyTaskData.TribeID);
					if (TargetTribe == null) {
						TargetTribe = TribeInfo.Instance.GenerateTribeInst (0, MyTaskData.TribeID, string.Empty, 0, 0, false);
						TargetTribe.UpgradeTribeAllBuildings (MyTaskData.Grade);
					}
				}
			} else {
				LocalData.TribeData data = LocalDataManager.Instance.DataBank.TribeDB[0];
				TargetTribe = TribeInfo.Instance.GenerateTribeInst (0, data.ID, string.Empty, 0, 0, false);
				TargetTribe.UpgradeTribeAllBuildings (data.Grade);
			}
			
			HeroInst = AvatarInfo.Instance.GenerateAvatarInst(HeroID, 0, 1, false);
		}
		
		if (UILabelMyName != null) {
			UILabelMyName.text = AttackerTribe.Name;
		}
		
		if (UILabelTargetName != null && TargetTribe != null) {
			UILabelTargetName.text = TargetTribe.Name;
		}
		
		m_max_time = SuperTime * 2;
		
		m_total_enermy_death_count = 0;
		// Builds the world around the target tribe. When it has a home, that home is the enemy
		// whose HP drives the right-hand bar and whose icon goes on the enemy button; without one,
		// OnAvatarSpawn uses an enemy boss instead.
		if (TargetTribe != null) {
			WorldManager.Instance.InitialWorld(TargetTribe.ID, enemy_pvp_tribe_name);
			
			if (WorldManager.Instance.MyHome != null) {
				m_enermy_home = WorldManager.Instance.MyHome;
				WorldManager.Instance.MyHome.OnHPChanged = OnEnemyHpFall;
				if (UIBtnRightEnermy != null) {
					UIBtnRightEnermy.normalSprite = WorldManager.Instance.MyHome.MyData.Icon;
				}
			}
		}
		
		List<CroodsLibs.AvatarInst> warrior_insts = new List<CroodsLibs.AvatarInst>();
		// Roster source: a replay uses the recorded avatars, a battle with no combat type or an
		// attacker with no warriors gets a generated test lineup, and otherwise the attacker's
		// warriors plus its powered avatar are used.
		if (MyPlayMode == BattlePlayMode.Replay && BattleInfo.Instance.CurCombatInst != null) {
			foreach (AvatarInst one in BattleInfo.Instance.CurCombatInst.GetAvatarInsts()) {
				warrior_insts.Add(one);
			}
		} else if (BattleInfo.Instance.CurCombatType == CombatType.None || AttackerTribe != null && AttackerTribe.WarriorInstList.Count == 0) {
			// Test lineup: each child-tribe master is upgraded to grade 10, so a grade-4 master
			// gets 6 upgrades. The hero goes to grade 30 with matching equipment upgrades and
			// every skill learned and evolved three times.
			int enermy_grade = 10;
			TribeInst enermy_temp_tribe_inst = TribeInfo.Instance.GenerateTribeInst(0, 1, "TEMP", 0, 0, false);
			List<LocalData.TribeData> children = LocalDataManager.Instance.DataBank.GetTribesByType(LocalData.TribeType.Child);
			foreach (LocalData.TribeData child in children) {
				TribeInst tribeInst = TribeInfo.Instance.GenerateTribeInst(0, child.ID, child.Name, enermy_temp_tribe_inst.ID, child.MasterID, false);
				AvatarInst inst = tribeInst.MasterAvatarInst;
				if (inst != null) {
					for (int i = inst.Grade; i < enermy_grade; i++) {
						inst.Upgrade();
					}

					warrior_insts.Add(inst);
				}
			}

			if (HeroInst != null) {
				for (int i = HeroInst.Grade; i < (enermy_grade * 3); i++) {
					HeroInst.Upgrade();
					for (int j = 0; j < HeroInst.EquipInstList.Count; j++) {
						HeroInst.EquipInstList[j].Upgrade(false);
					}
				}
				//直接学习所有技能,并达到最终进化程度
				for (int i = 0; i < HeroInst.MyData.SkillIDs.Length; i++) {
					int skill_id = HeroInst.MyData.SkillIDs[i];
					if (!HeroInst.CheckSkillStudied(skill_id)) {
						HeroInst.StudySkill(skill_id, false);
					}

					for (int k = 0; k < 3; k++) {
						HeroInst.EvolutionSkill(skill_id, false);
					}
				}
			}
		} else {
			for (int i = 0; i < AttackerTribe.WarriorInstList.Count; i++) {
				warrior_insts.Add(AttackerTribe.WarriorInstList[i]);
			}

			AvatarInst power_avatar = AttackerTribe.GetPoweredAvatarInst();
			if (power_avatar != null) {
				warrior_insts.Add(power_avatar);
			}
		}
		
        for(int i = 0; i < warrior_insts.Count; i++) {
            AvatarInst one = warrior_insts[i];
            if (one != null) {
                // In normal play each fighter's Count starts at 0 and then counts warriors
                // deployed this battle, through UseBattleResources; GameOver reports these counts.
                if (MyPlayMode == BattlePlayMode.Normal) {
                    one.Count = 0;
                }

                if (!FighterInstList.Contains(one)) {
                    FighterInstList.Add(one);
                }
				WorldManager.Instance.CacheAvatars(one.ID, one.MyData.Space, 0, Common.GameState.Battle);
            }
        }

        // Sorts ascending by the prototype's Cost, so the fighter buttons built in StartBattle run
        // from cheapest to most expensive.
        FighterInstList.Sort(CompareAvatarByID);

		m_nearest_bulding_pos_x = 10000;
		m_cur_building_list = new List<Building>();
		for (int i = 0; i < WorldManager.Instance.BuildingList.size; i++) {
			Building building = WorldManager.Instance.BuildingList[i];
			m_cur_building_list.Add(building);
			if (building.CurPos.x < m_nearest_bulding_pos_x) {
				m_nearest_bulding_pos_x = building.CurPos.x;
			}
		}
		
		// Mission objects are created only for normal play with a real combat type, and only for
		// the attacker's missions still waiting to be achieved.
		if (MyPlayMode == BattlePlayMode.Normal && BattleInfo.Instance.CurCombatType != CombatType.None) {
			for (int i = 0; i < AttackerTribe.BattleMissionInstList.Count; i++) {
				MissionInst minst = AttackerTribe.BattleMissionInstList[i];
				if (minst.MyStep == MissionStep.WaitToAchieve) {
					MissionBase mbase = CreateMission(minst);
					m_cur_mission_item_list.Add(mbase);
				}
			}
		}
		
		if (PrefabEffectCollction != null && UISpriteCollection != null) {
			m_effect_collect = EffectManager.Instance.CacheEffect(PrefabEffectCollction, UISpriteCollection.gameObject, true);
		}
		
		if (Common.Instance.PrefabEffectFlyingSoul != null) {
			EffectManager.Instance.CacheEffect(Common.Instance.PrefabEffectFlyingSoul, UILayer, true);
		}
		
		if (Common.Instance.PrefabEffectFlyingWoods != null) {
			EffectManager.Instance.CacheEffect(Common.Instance.PrefabEffectFlyingWoods, UILayer, true);
		}

		if (OnBattleInitialized != null) {
			OnBattleInitialized.Invoke();
		}

		StartCoroutine(WaitToStartBattle());

		Common.DebugLog(LogLevel.Log, "Finish Initial Battle.");
    }

	/// <summary>
	/// Loads the mission prefab named by the mission data, parents it under this object and
	/// initializes it. A mission with no prefab name yields null, which WaitToDoMission checks for.
	/// </summary>
	private MissionBase CreateMission (MissionInst inst) {
		MissionBase ret = null;
		if (!string.IsNullOrEmpty (inst.MyData.PrefabName)) {
			GameObject prefab = (GameObject)ResourceManager.Instance.Load (ResourceManager.ResourceType.Mission, inst.MyData.PrefabName);
			GameObject obj = Common.CreateObject (prefab, gameObject);
			ret = obj.GetComponent<MissionBase> ();
			ret.Create (inst);
		}
		
		return ret;
	}

	private void TryDoCurMission () {
		StartCoroutine (WaitToDoMission ());
	}
	
	/// <summary>
	/// After a 0.3-second delay it looks only at the first mission left. It turns on that mission's
	/// indicator when the battle is running, the mission's step value is below 3 and its data
	/// forces an indicator.
	/// </summary>
	private IEnumerator WaitToDoMission() {
		
		yield return new WaitForSeconds(0.3f);
		
		if (m_cur_mission_item_list.size > 0 && CurBattleStage == BattleStage.Start) {
			MissionBase mission = m_cur_mission_item_list[0];
			if (mission != null && mission.MyInst.CurStepValue < 3 && mission.MyData.ForceIndicator) {
				mission.StartIndicator(true);
			}
		}
	}

	/// <summary>
	/// Removes and destroys the finished mission only if this battle created it, then gives the
	/// next mission in line a chance to show its indicator.
	/// </summary>
	void OnMissionFinished(MissionBase mission) {
		if (m_cur_mission_item_list.Contains(mission)) {
			m_cur_mission_item_list.Remove(mission);
			Destroy(mission.gameObject);
		}

		TryDoCurMission();
	}
	
	/// <summary>
	/// Keeps the first combat instance the network delivers; later ones do not replace it.
	/// </summary>
	void OnCreateCombatInstData (CombatInst combat_inst)
	{
		if (BattleInfo.Instance.CurCombatInst == null) {
			BattleInfo.Instance.CurCombatInst = combat_inst;
		}
	}
	
	private IEnumerator WaitToStartBattle() {
		yield return new WaitForSeconds(0.2f);
		StartBattle ();
	}
	
	// 开始战斗
	public void StartBattle ()
	{
		Common.DebugLog(LogLevel.Log, "Start Battle.");
		
		if (CurBattleStage != BattleStage.Start) {
			ChangeBattleStatus(BattleStage.Start);
			
			//统计战斗时间记录
			anysdk.AnySDKAnalytics.logTimedEventBegin("battle_time");
			
			if (MyPlayMode != BattlePlayMode.Replay) {
				BattleInfo.Instance.StartCombatLog(AttackerTribe.ID, TargetTribe.ID);
			}
			
			if (TopRoot != null) {
				TopRoot.SetActive(true);
			}
			if (BottomRoot != null) {
				BottomRoot.SetActive(true);
			}
			if (DynamicRoot != null) {
				DynamicRoot.SetActive(true);
			}
			m_cur_battle_time = 0;
			m_finish_stars = 0;

			m_total_warrior_count = 0;

			m_valid_soul_list.Clear();
			// For example, with MaxSoulPerBattle 4 the pool is eight entries, four ones then four
			// zeros, so draws from it yield a soul or nothing.
			for (int i = 0; i < CommonManager.Instance.MaxSoulPerBattle * 2; i++) {
				if (i < CommonManager.Instance.MaxSoulPerBattle) {
					m_valid_soul_list.Add(1);
				} else {
					m_valid_soul_list.Add(0);
				}
			}

			m_cur_collections = new Dictionary<int, int>();
			m_total_collection_count = 0;
			m_total_reward_woods = 0;
			if (UISliderCollection != null) {
				UISliderCollection.value = 0;
			}
			
			SkillUsedCount = 0;
			if (MyHero == null) {
				// A new hero spawns 500 units past the world's start line, at half the maximum
				// avatar height.
				Vector3 pos = WorldManager.Instance.StartLine + new Vector3(500, 0, 0);
				pos.y = WorldManager.Instance.MaxAvatarY / 2;
				MyHero = AvatarManager.Instance.CreateAvatar(true, HeroInst.ID, Common.GameState.Battle, 0, true, pos, false);
			} else {
				MyHero.ResetState(0, true);
			}
			
			if (MyHero != null) {
				m_hero_delta_cam = Screen.width * WorldManager.Instance.CurAspect / 2 - MyHeroMarginLeft;
				WorldManager.Instance.SetBindingCamera(MyHero, m_hero_delta_cam, 0.3f);
				MyHero.OnHPChanged = OnHeroHPChanged;
				UITexture bg = WorldManager.Instance.UITextureWorldLayerList[0];
				if (bg != null) {
					m_tween_color_bg_color = bg.gameObject.GetComponent<TweenColor>();
					if (m_tween_color_bg_color == null) {
						m_tween_color_bg_color = bg.gameObject.AddComponent<TweenColor>();
					}
					// Prepares a looping white-to-red background tint whose curve rises from 0 to
					// 1 at mid-cycle and back to 0 over 2 seconds; it is left disabled here.
					Keyframe kf0 = new Keyframe(0f, 0f);
					Keyframe kf1 = new Keyframe(0.5f, 1f);
					Keyframe kf2 = new Keyframe(1f, 0f);
					m_tween_color_bg_color.animationCurve = new AnimationCurve(new Keyframe[]{kf0,kf1,kf2});
					m_tween_color_bg_color.duration = 2f;
					m_tween_color_bg_color.from = Color.white;
					m_tween_color_bg_color.to = Color.red;
					m_tween_color_bg_color.style = UITweener.Style.Loop;
					m_tween_color_bg_color.enabled = false;
				}
				
				if (UIBtnLeftHero != null) {
					UIBtnLeftHero.normalSprite = MyHero.MyData.Icon;
				}
				
				// Skill button i goes into SkillBtnRoot[i], so SkillBtnRoot needs at least as many
				// entries as the hero has skills.
				for (int i = 0; i < MyHero.SkillList.size; i++) {
					GameObject btn_obj = Common.CreateObject(PrefabBtnSkill, SkillBtnRoot[i]);
					BtnCreateSkill skill_btn = btn_obj.GetComponent<BtnCreateSkill>();
					skill_btn.Create(MyHero.SkillList[i].SkillID);
					m_skill_btn_list.Add(skill_btn);
				}
			}
			
			CurFood = 0;
			//Create fighter_btn
			for (int i = 0; i < FighterInstList.size; i++) {
				GameObject btn_obj = Common.CreateObject(PrefabBtnFighter, FighterBtnRoot);
				BtnCreateFighterByFood fighter_btn = btn_obj.GetComponent<BtnCreateFighterByFood>();
				fighter_btn.Create(FighterInstList[i]);
				// Fighter buttons sit 107 units apart in roster order, so the third button is at x
				// 214.
				Vector3 loc_pos = new Vector3(i * 107, 0, 0);
				btn_obj.transform.localPosition = loc_pos;
				m_fighter_btn_list.Add(fighter_btn);
			}
			
			if (MyPlayMode == BattlePlayMode.AutoPilot) {
				StartCoroutine (WaitToAutoPilot ());
			}

			TryDoCurMission ();
			
			// Two spawn queues indexed by team number, 0 for the player's side and 1 for the enemy
			// side; TryCreateWarrior adds to them and Update drains them.
			m_wait_to_create_list = new List<List<WaitCreateAvatar>> ();
			m_wait_to_create_list.Add (new List<WaitCreateAvatar>());
			m_wait_to_create_list.Add (new List<WaitCreateAvatar>());
			
			if (m_fog_board != null) {
				m_fog_board.AnimatedClearWindow();
				m_fog_board.OnBGFinished = OnFogFinishOnStart;
			}
			
			if (OnBattleStart != null) {
				OnBattleStart.Invoke();
			}
		}
	}
	
	/// <summary>
	/// Runs once after the opening fog animation ends: it unhooks itself and hides the fog root.
	/// </summary>
	private void OnFogFinishOnStart() {
		m_fog_board.OnBGFinished = null;
		if (FogRoot != null) {
			FogRoot.SetActive(false);
		}
	}
	
	/// <summary>
	/// Despite its name, it orders fighters by their prototype's Cost, lowest first.
	/// </summary>
	private int CompareAvatarByID(CroodsLibs.AvatarInst inst0, CroodsLibs.AvatarInst inst1) {
		return inst0.MyData.Cost.CompareTo(inst1.MyData.Cost);
	}
	
	/// <summary>
	/// Destroys the button objects from any earlier battle and empties both lists before new
	/// buttons are built.
	/// </summary>
	void ClearButtonList ()
	{
		for (int i = 0; i < m_skill_btn_list.size; i++) {
			Destroy(m_skill_btn_list[i].gameObject);
		}
		m_skill_btn_list.Clear();
		
		for (int i = 0; i < m_fighter_btn_list.size; i++) {
			Destroy(m_fighter_btn_list[i].gameObject);
		}
		m_fighter_btn_list.Clear();
	}
	
	void OnBattleDialogFinish ()
	{
		if (CurBattleStage == BattleStage.Dialog) {
			StartBattle ();
		}
	}
	
	/// <summary>
	/// Auto-pilot ends the battle after 2 seconds with the maximum 3 stars.
	/// </summary>
	private IEnumerator WaitToAutoPilot() {
		yield return new WaitForSeconds(2.0f);
		FinishStars = 3;
		GameOver();
	}
	
	/// <summary>
	/// In normal play it adds count to the instance's deployed Count; in other modes it changes
	/// nothing. It returns true in every case.
	/// </summary>
	public bool UseBattleResources (int inst_id, int count)
	{
		bool ret = false;
		if (MyPlayMode == BattlePlayMode.Normal) {
			AvatarInst inst = AvatarInfo.Instance.GetAvatarInst (inst_id);
			if (inst != null) {
				inst.Count += count;
			}
		}
		ret = true;
		
		return ret;
	}
	
	/// <summary>
	/// Asks the warrior's tribe to use storage and reports it to the server only when the tribe
	/// reports a positive result and the game is online.
	/// </summary>
	public void UseWarriorStorage(int inst_id, int count) {
		AvatarInst inst = AvatarInfo.Instance.GetAvatarInst(inst_id);
		if (inst != null && inst.MyTribeInst != null && inst.MyTribeInst.UseWarriorStorage(inst_id, count) > 0) {
			if (AccountInfo.WorkingOnNetwork) {
				NetworkDispatcher.Instance.SubmitUseWarriorStorage(inst.MyTribeInst.ID, inst.ID, count);
			}
		}
	}
	
	public void OnHeroSelectSkill(int skill_id) {
		m_cur_sel_skill_id = skill_id;
	}
	
	/// <summary>
	/// The selected skill is cleared only when the cast succeeds, so a failed cast keeps it
	/// selected for another tap.
	/// </summary>
	public void OnHeroPressSkillTarget(Vector2 pos) {
		if (MyHero != null) {
			if (MyHero.CastSkill(m_cur_sel_skill_id, pos.x)) {
				m_cur_sel_skill_id = -1;
			}
		}
	}
	
	private void OnClickReturnHome (GameObject obj)
	{
		DoContinue();
	}
	
	public void UpdateMPBar ()
	{
		if (MyHero != null && UIMPbar != null) {
            UIMPbar.SetFillAmount(MyHero.CurMP / MyHero.MaxMP);
            UIMPbar.SetLabelNums(Mathf.FloorToInt(MyHero.CurMP), Mathf.FloorToInt(MyHero.MaxMP));
		}
	}
	
	// 更新粮食条
	public void UpdateFoodBar ()
	{
		if (UIFoodbar != null) {
			UIFoodbar.SetFillAmount(CurFood / MaxFood);
			UIFoodbar.SetLabelNums(Mathf.FloorToInt(CurFood), Mathf.FloorToInt(MaxFood));
		}
	}
	
	// 消耗粮食
	public bool UseFood (float food)
	{
		bool ret = false;
		
		if (food <= CurFood) {
			CurFood = CurFood - food;
			ret = true;
		}
		
		return ret;
	}
	
	/// <summary>
	/// Reseeds Unity's random generator from the attacker tribe id, the task id and the enemy death
	/// count, so the same battle state draws the same pool slot. The drawn entry is removed, so
	/// each slot is used at most once.
	/// </summary>
	public int GenerateSoul(Avatar avatar) {
		int sid = 0;
		if (m_valid_soul_list.size > 0) {
			UnityEngine.Random.seed = AttackerTribe.ID * 10000 + TaskID * 100 + m_total_enermy_death_count;
			int idx = UnityEngine.Random.Range(0, m_valid_soul_list.size - 1);
			sid = m_valid_soul_list[idx];
			m_valid_soul_list.RemoveAt(idx);
		}
		return sid;
	}
	
	/// <summary>
	/// A product's first entry is stored as given. Later additions cap its per-product total at
	/// MaxSoulPerBattle and count only the part that fits: with a cap of 10, an existing 8 plus 5
	/// stores 10 and adds 2 to the total.
	/// </summary>
	public void AddCollect(int product_id, int num) {
		if (!m_cur_collections.ContainsKey(product_id)) {
			m_cur_collections.Add(product_id, num);
		} else {
			int cur_num = m_cur_collections[product_id] + num;
			if (cur_num <= CommonManager.Instance.MaxSoulPerBattle) {
				m_cur_collections[product_id] = cur_num;
			} else {
				num = num - (cur_num - CommonManager.Instance.MaxSoulPerBattle);
				m_cur_collections[product_id] = CommonManager.Instance.MaxSoulPerBattle;
			}
		}

		m_total_collection_count += num;
		if (UILabelCollection != null) {
			UILabelCollection.text = m_total_collection_count.ToString();
		}
		if (UISliderCollection != null) {
			// The collection slider shows the total against MaxSoulPerBattle; 6 collected with a
			// cap of 12 shows 0.5.
			UISliderCollection.value = (float)m_total_collection_count / CommonManager.Instance.MaxSoulPerBattle;
		}
		
		if (m_effect_collect != null) {
			m_effect_collect.ResetState();
		}
	}
	
	public void AddRewardWoods(int num) {
		m_total_reward_woods += num;
		if (UILabelWoods != null) {
			UILabelWoods.text = m_total_reward_woods.ToString();
		}
	}
	
	private IEnumerator WaitToGC() {
		yield return new WaitForEndOfFrame();
		
		GC.Collect();
	}

	private float m_cur_tick_time = 0;
	private float m_last_sec = 0;
	private float m_fps_tick_time = 0;
	private int m_last_fps = 0;
	
	/// <summary>
	/// One pending spawn order. TickTime counts down to the next spawn, and Count is how many
	/// warriors are still to be created for InstID.
	/// </summary>
	private struct WaitCreateAvatar {
		public float TickTime;
		public int InstID;
		public int Count;
	}

	private List<List<WaitCreateAvatar>> m_wait_to_create_list;
	
	// Update is called once per frame
	void Update ()
	{
		if (CurBattleStage != BattleStage.Start) {
			return;
		}
		
		m_cur_battle_time += Time.deltaTime;
		
		m_fps_tick_time += Time.deltaTime;
		if (m_fps_tick_time >= 1f) {
			if (UILabelFPS != null) {
				// The FPS shown is taken from the current frame's delta time only, and it turns
				// red below 15.
				int cur_fps = Mathf.FloorToInt(1.0f / Time.deltaTime);
				if (m_last_fps != cur_fps) {
					UILabelFPS.text = cur_fps.ToString();
					UILabelFPS.color = cur_fps < 15 ? Color.red : Color.green;
					m_last_fps = cur_fps;
				}
			}
			
			// Whole seconds left on the countdown. With SuperTime 120, at 119.4 seconds it
			// truncates to 0, which ends the battle through GameOver.
			int time = (int)(SuperTime - m_cur_battle_time);
			if (m_last_sec != time) {
				if (time <= 0) {
					time = 0;
					GameOver();
				}
				if (UILabelCountDown != null) {
					UILabelCountDown.text = Common.GetTimeStringBySeconds(time, false);
				}
				m_last_sec = time;
			}
			m_fps_tick_time = 0;
		}
		
		m_cur_tick_time += Time.deltaTime;
		if (m_cur_tick_time > 0.1f) {
			if (BattleManager.Instance.MyPlayMode == BattlePlayMode.Normal && m_wait_to_create_list != null) {
				for (int i = 0; i < 2; i++) {
					// Each queued order spawns a warrior on its first tick, because TickTime
					// starts at 0, then one per second until Count runs out. The struct is a copy,
					// so it is written back into the list, and a removed entry steps j back so the
					// next one is not skipped.
					for (int j = 0; j < m_wait_to_create_list[i].Count; j++) {
						WaitCreateAvatar one = m_wait_to_create_list[i][j];
						one.TickTime -= m_cur_tick_time;
						if (one.TickTime <= 0) {
							BattleManager.Instance.CreateWarrior(one.InstID, 0, i);

							one.TickTime = 1f;
							one.Count--;
							if (one.Count <= 0) {
								m_wait_to_create_list[i].RemoveAt(j);
								j--;
								continue;
							}
						}
						m_wait_to_create_list[i][j] = one;
					}
				}
			}
			
			// Each avatar's distance is measured to the opposite margin: team 0 toward MarginRight
			// and team 1 toward MarginLeft. Dead avatars get 10000 so they sort behind the living.
			for (int i = 0; i < WorldManager.Instance.TotalAvatarList.size; i++) {
				Avatar cur_one = WorldManager.Instance.TotalAvatarList[i];
				if (cur_one.CurLiveStateMachine.CurState is DeadState) {
					cur_one.CurDistToTarget = 10000f;
				} else {
					float target_x = WorldManager.Instance.MarginRight;
					if (cur_one.Team == 1) {
						target_x = WorldManager.Instance.MarginLeft;
					}
					cur_one.CurDistToTarget = Mathf.Abs(target_x - cur_one.CurPos.x);
				}
			}

			// Both lists are sorted nearest-first here, and later searches such as
			// FindNearestBlockedAvatar rely on that order between ticks.
			WorldManager.Instance.FriendList.Sort (CompareAvatarByDist);
			WorldManager.Instance.EnemyList.Sort (CompareAvatarByDist);

			NearestMonsterDist = 100000f;
			NearestFriendsDist = 100000f;
			NearestWarriorsDist = 100000f;
			bool warriors_dist_checked = false;
			// On the sorted friend list, the first team-0 avatar sets the nearest friend distance.
			// The scan stops after a second update, which is either that same avatar as the
			// nearest non-hero warrior or the first non-hero after a leading hero.
			for (int i = 0; i < WorldManager.Instance.FriendList.size; i++) {
				Avatar cur_one = WorldManager.Instance.FriendList[i];
				if (cur_one.Team == 0) {
					if (cur_one.CurDistToTarget < NearestFriendsDist) {
						NearestFriendsDist = cur_one.CurDistToTarget;
						if (warriors_dist_checked) {
							break;
						} else {
							warriors_dist_checked = true;
						}
					}
					if (cur_one.MyAvatarType != LocalData.AvatarType.Hero) {
						if (cur_one.CurDistToTarget < NearestWarriorsDist) {
							NearestWarriorsDist = cur_one.CurDistToTarget;
							if (warriors_dist_checked) {
								break;
							} else {
								warriors_dist_checked = true;
							}
						}
					}
				}
			}
			
			// The first team-1 entry in the sorted enemy list is the nearest monster, so the scan
			// stops there.
			for (int i = 0; i < WorldManager.Instance.EnemyList.size; i++) {
				Avatar cur_one = WorldManager.Instance.EnemyList[i];
				if (cur_one.Team == 1) {
					if (cur_one.CurDistToTarget < NearestMonsterDist) {
						NearestMonsterDist = cur_one.CurDistToTarget;
						break;
					}
				}
			}

			if (CurFood < MaxFood) {
				// Food grows with elapsed tick time: at speed 3, a 0.12-second tick adds 0.0036.
				CurFood += (FoodRecoverSpeed / 100) * m_cur_tick_time;
			}
			
			m_cur_tick_time = 0;
		}
		
		//检查角色的操作,回放的同一时间周期里多个操作是按添加顺序执行的，第一个执行完后，后面所有的马上执行,所以玩家操作AddPlayerAction时请保证时间先后顺序。目前这样设计主要是为了保证部署时间的精确性
		if (MyPlayMode == BattlePlayMode.Replay && BattleInfo.Instance.CurCombatInst != null) {
			if (BattleInfo.Instance.CurCombatInst.ActionInstList.Count > m_cur_replay_idx) {
				ActionInst action_inst = BattleInfo.Instance.CurCombatInst.ActionInstList[m_cur_replay_idx];
				if (m_cur_battle_time >= action_inst.ActionTime) {
					switch (action_inst.PlayerActionType) {
						case ActionType.CreateAvatar:{
							// For recorded creations the team is stored in TargetPosX, as
							// CreateWarrior records it, so any positive value means team 1.
							int team = 0;
							if (action_inst.TargetPosX > 0) {
								team = 1;
							}
							CreateWarrior(action_inst.TargetID, action_inst.TargetObjcetID, team);
						}
							break;
						case ActionType.UseSkill:{
							MyHero.CastSkill(action_inst.TargetID, action_inst.TargetPosX);
						}
							break;
						case ActionType.Movement:{
							MyHero.CancelWalk(false);
							MyHero.MoveToPos(new Vector3(action_inst.TargetPosX, MyHero.DefaultY, 0f), null);
						}
							break;
						case ActionType.AvatarDeath:{
							Avatar avatar = null;
							int team = 0;
							if (action_inst.TargetPosX > 0) {
								team = 1;
							}
							
							// The dead avatar is looked up by instance id if one exists, else by
							// prototype id, and otherwise by sequence id alone.
							AvatarInst inst = AvatarInfo.Instance.GetAvatarInst(action_inst.TargetID);
							if (inst != null) {
								avatar = WorldManager.Instance.FindAvatarByInstAndSequenceID(action_inst.TargetID, action_inst.TargetObjcetID);
							} else if (LocalDataManager.Instance.DataBank.AvatarDB.ContainsKey(action_inst.TargetID)){
								avatar = WorldManager.Instance.FindAvatarByProtoAndSequenceID(action_inst.TargetID, action_inst.TargetObjcetID);
							} else { 
								avatar = WorldManager.Instance.FindAvatarBySequenceID(action_inst.TargetObjcetID);
							}
							
							if (avatar != null) {
								avatar.ToDie();
							} else {
								Common.DebugLog(LogLevel.Warning, "FindAvatarBySequenceID Faild = " + action_inst.TargetObjcetID.ToString());
							}
						}
							break;
						case ActionType.BuildingDeath:{
							Building target = WorldManager.Instance.FindBuildingsByPosition(action_inst.TargetID);
							if (target != null) {
								target.ToDie();
							}
						}
							break;
						default:
							break;
					}
					
					m_cur_replay_idx++;
				}
			}
			
			if (m_cur_battle_time >= BattleInfo.Instance.CurCombatInst.TotalTime) {
				GameOver();
			}
		}
    }
	
	/// <summary>
	/// Resolves the warrior's cost using its tribe's power, or MaxTribePower when it has no tribe.
	/// Replays skip the food check. On success it queues as many warriors as the prototype's Space,
	/// counts them as deployed and returns that number; otherwise it returns 0.
	/// </summary>
	public int TryCreateWarriorByResources(int inst_id, int team = 0)
	{
		int ret = 0;
		AvatarInst inst = AvatarInfo.Instance.GetAvatarInst(inst_id);
		if (inst != null) {
			int attack_power = CommonManager.Instance.MaxTribePower;
			if (inst.MyTribeInst != null) {
				attack_power = inst.MyTribeInst.Power;
			}
			
			if (MyPlayMode == BattlePlayMode.Replay || UseFood(inst.GetActualCost(attack_power))) {
				ret = inst.MyData.Space;
				TryCreateWarrior(inst, team, ret);
				UseBattleResources(inst.ID, ret);
				if (MyPlayMode != BattlePlayMode.Replay && inst.MyTribeInst != null) {
					// Only outside replays, and only when the tribe reports that battle power was
					// used, is that usage sent to the server, and then only for a permanent tribe
					// while online.
					if(inst.MyTribeInst.UserPowerByBattleAvatar(1) && AccountInfo.WorkingOnNetwork && inst.MyTribeInst.Permanent) {
						NetworkDispatcher.Instance.SubmitUseTribeInstPowerByBattle(inst.TribeInstID, 1);
					}
				}
			}
		}
		return ret;
	}
	
	/// <summary>
	/// Queues an order on the given team's list; m_wait_to_create_list only exists after
	/// StartBattle, so calls must come after the battle has started.
	/// </summary>
	public void TryCreateWarrior(CroodsLibs.AvatarInst inst, int team, int count)
	{
		WaitCreateAvatar one = new WaitCreateAvatar();
		one.TickTime = 0;
		one.InstID = inst.ID;
		one.Count = count;

		m_wait_to_create_list[team].Add(one);
	}

	/// <summary>
	/// Enemy warriors spawn at the world's end line. Friendly ones spawn 800 units behind the hero,
	/// but never further forward than the nearest building: a hero at x 3000 with a building at
	/// 2500 gives a spawn at x 1700.
	/// </summary>
	public Avatar CreateWarrior (int inst_id, int sequence_id, int team)
	{
		Vector3 start_pos = WorldManager.Instance.EndLine;
		if (team == 0) {
			if (MyHero != null) {
				//不高于最近的建筑的位置往后退
				float cur_pos_x = MyHero.CurPos.x;
				if (cur_pos_x > m_nearest_bulding_pos_x) {
					cur_pos_x = m_nearest_bulding_pos_x;
				}
				
				start_pos = new Vector3(cur_pos_x - 800f, 0, 0);
			} else {
				start_pos = WorldManager.Instance.StartLine;
			}
		}
		
		Avatar avatar = null;
		AvatarInst inst = AvatarInfo.Instance.GetAvatarInst(inst_id);
		if (inst != null) {
			avatar = AvatarManager.Instance.CreateAvatar(true, inst_id, Common.GameState.Battle, team, true, start_pos, false);
			if (avatar != null) {
				avatar.SetPosition(new Vector3(start_pos.x, avatar.DefaultY, 0f));
				
				// Normal play records the creation with the new avatar's sequence id; a replay
				// instead reapplies the recorded sequence id so later recorded deaths can find the
				// same avatar.
				if (Instance.MyPlayMode == BattlePlayMode.Normal) {
					BattleInfo.Instance.AddPlayerAction(ActionType.CreateAvatar, inst_id, avatar.SequenceID, team);
				} else if (Instance.MyPlayMode == BattlePlayMode.Replay) {
					avatar.SetSequenceID(sequence_id);
				}
			}
		}
		
		return avatar;
	}
	
	/// <summary>
	/// Orders avatars by the distance Update stored in CurDistToTarget, nearest first.
	/// </summary>
	private int CompareAvatarByDist(Avatar avatar0, Avatar avatar1) {
		return avatar0.CurDistToTarget.CompareTo(avatar1.CurDistToTarget);
	}
	
	// 查找前方阻塞的Avatar
	public Avatar FindNearestBlockedAvatar (Vector3 loc_pos, int target_team, float shoot_range)
	{	
		Avatar ret = null;
		
		BetterList<Avatar> enemies = null;
		if (target_team == 0) {
			enemies = WorldManager.Instance.FriendList;
		} else {
			enemies = WorldManager.Instance.EnemyList;
		}
		for (int i = 0; i < enemies.size; i++) {
			Avatar one = enemies [i];
			if (one.CurLiveState != Avatar.AvatarLiveState.DeadState && one.FarFromHere (loc_pos) <= shoot_range) {
				ret = one;
				break;
			}
		}
		
		return ret;
	}
	
	/// <summary>
	/// Collects matching avatars of one team in list order, stopping once max_count are found; a
	/// max_count of 0 means no limit.
	/// </summary>
	public Avatar[] FindAvatarListByRange (Vector3 loc_pos, int team, int avatar_type_mask, float range_max, float range_min, int max_count = 0, bool only_front = true, bool include_ghost = false)
	{
		BetterList<Avatar> ret = new BetterList<Avatar>();
		
		BetterList<Avatar> enemies = null;
		if (team == 0) {
			enemies = WorldManager.Instance.FriendList;
		} else {
			enemies = WorldManager.Instance.EnemyList;
		}

		for (int i = 0; i < enemies.size; i++) {
			Avatar target = enemies [i];
			if (CheckTargetAvalible(target, loc_pos, team, avatar_type_mask, range_max, range_min, only_front, include_ghost)) {
				ret.Add(target);
				if (max_count > 0 && ret.size >= max_count) {
					break;
				}
			}
		}
		
		return ret.ToArray();
	}
	
	/// <summary>
	/// The type test passes when all of the target's type bits are inside the mask. A front-only
	/// check requires a team-0 target's front edge at or left of loc_pos and a team-1 target's at
	/// or right of it. The distance must lie in the inclusive range from range_min to range_max.
	/// </summary>
	public bool CheckTargetAvalible (Avatar target, Vector3 loc_pos, int team, int avatar_type_mask, float range_max, float range_min, bool only_front, bool include_ghost)
	{
		int one_type = (int)target.MyAvatarType;
		if (target.Team == team 
		    && (one_type & avatar_type_mask) == one_type 
            && target.CurLiveState != Avatar.AvatarLiveState.DeadState)
		{
			if (include_ghost || target.CurLiveState != Avatar.AvatarLiveState.HiddenState) {
				Vector3 pos = target.CurEdgeFrontPos;
				if (!only_front || ((pos.x <= loc_pos.x && team == 0) || (pos.x >= loc_pos.x && team == 1))) {
					float dist = target.FarFromHere (loc_pos);
					if (dist <= range_max && dist >= range_min) {
						return true;
					}
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// Returns live, non-passable buildings within dist of pos, ignoring any more than 10 units to
	/// the left of pos.
	/// </summary>
	public Building[] FindBuildingsByDist(Vector3 pos, float dist) {
		List<Building> ret = new List<Building>();
		
		for (int i = 0; i < WorldManager.Instance.BuildingList.size; i++) {
			Building one = WorldManager.Instance.BuildingList[i];
			if (one == null || one.MyType == LocalData.BuildingType.Passable || one.CurStateMachine.CurState is BuildingDestroyState) {
				continue;
			}
			if (one.CurPos.x < pos.x - 10f) {
				continue;
			}
			if (one.FarFromHere(pos) <= dist) {
				ret.Add(one);
			}
		}
		
		return ret.ToArray ();
	}
	
	/// <summary>
	/// Also ignores build slots and buildings with no target type. It keeps the first building left
	/// after filtering and replaces it with any later one that compares closer; it returns null
	/// when none qualify.
	/// </summary>
	public Building FindNearestBuilding(Vector3 pos, bool only_forward) {
		Building ret = null;

		float cur_dist = 100000f;
		for (int i = 0; i < WorldManager.Instance.BuildingList.size; i++) {
			Building one = WorldManager.Instance.BuildingList[i];
			if (one == null || one is BuildSlot || one.MyType == LocalData.BuildingType.Passable || one.MyData.MyBuildingTarget == LocalData.BuildingTargetType.None || one.CurStateMachine.CurState is BuildingDestroyState) {
				continue;
			}
			if (only_forward) {
				if (one.CurPos.x < pos.x - 10f) {
					continue;
				}
			}
			if (ret == null || one.FarFromHere(pos) < cur_dist) {
				ret = one;
				cur_dist = Mathf.Abs(one.CurPos.x - pos.x);
			}
		}
		
		return ret;
	}

	/// <summary>
	/// When the world has no home, an enemy boss spawning becomes the enemy target: its HP feeds
	/// the enemy bar and its icon goes on the enemy button.
	/// </summary>
	public void OnAvatarSpawn (Avatar avatar)
	{
		if (WorldManager.Instance.MyHome == null) {
			if (avatar.Team == 1 && avatar.MyAvatarType == LocalData.AvatarType.Boss) {
				m_enermy_home = avatar;
				avatar.OnHPChanged = OnEnemyHpFall;
				if (UIBtnRightEnermy != null) {
					UIBtnRightEnermy.normalSprite = avatar.MyData.Icon;
				}
			}
		}
	}
	
	/// <summary>
	/// Deaths count only while the battle is running or paused. The hero's death ends it with 0
	/// stars, and an enemy boss's death in a world without a home ends it with stars rated by the
	/// hero's HP.
	/// </summary>
	public void OnAvatarDeath (Avatar avatar)
	{
		if (CurBattleStage == BattleStage.Start || CurBattleStage == BattleStage.Pause) {
			if (avatar == MyHero) {
				FinishStars = 0;
				GameOver();
			} else if (avatar.Team != 0) {
				m_total_enermy_death_count++;
				if (avatar.MyAvatarType == LocalData.AvatarType.Boss && WorldManager.Instance.MyHome == null) {
					FinishStars = CalcStarsByHeroHP();
					GameOver();
				}
			}
		}
	}
	
	/// <summary>
	/// For example, 40 of 100 HP gives 1 star, 65 gives 2, and 80 or more gives 3.
	/// </summary>
	int CalcStarsByHeroHP() {
		int ret = 0;
		
		float hp_percent = MyHero.CurHP / MyHero.MaxHP;
		if (hp_percent < 0.5f) {
			ret = 1;
		} else if (hp_percent < 0.8f) {
			ret = 2;
		} else {
			ret = 3;
		}

		return ret;
	}
	
	private IEnumerator WaitToDieAvatars(float delay, List<Avatar> avatar_list) {
		yield return new WaitForSeconds(delay);
		
		for (int i = 0; i < avatar_list.Count; i++) {
			avatar_list[i].ToDie();
		}
	}
	
	private int m_cur_task_more_stars;
	
	// 战斗结束，清理战场，并重置战斗主逻辑
	public void GameOver ()
	{
		if (CurBattleStage == BattleStage.Over) {
			return;
		}
		
		ChangeBattleStatus(BattleStage.Over);

		if (SceneRoot != null) {
			SpringPosition.Begin(SceneRoot, SceneRoot.transform.localPosition + new Vector3(0, -60f, 0), 5);
		}
		if (WorldManager.Instance.AvatarRoot != null) {
			SpringPosition.Begin(WorldManager.Instance.AvatarRoot, WorldManager.Instance.AvatarRoot.transform.localPosition + new Vector3(0, -60f, 0), 5);
		}
		if (WorldManager.Instance.BlockRoot != null) {
			SpringPosition.Begin(WorldManager.Instance.BlockRoot, WorldManager.Instance.BlockRoot.transform.localPosition + new Vector3(0, -60f, 0), 5);
		}

		// A replay takes win and stars from the recording; live play counts any star above 0 as a
		// win.
		if (MyPlayMode == BattlePlayMode.Replay && BattleInfo.Instance.CurCombatInst != null) {
			m_is_win = BattleInfo.Instance.CurCombatInst.AttackWin;
			FinishStars = BattleInfo.Instance.CurCombatInst.FinishStars;
		} else {
			m_is_win = FinishStars > 0;
		}
		BattleInfo.Instance.FinishStars = FinishStars;

		anysdk.AnySDKAnalytics.logTimedEventEnd("battle_time");
		
		Common.PlaySound(m_is_win ? AudioOnWin : AudioOnLose);
		
		List<Avatar> dies_list = new List<Avatar>();
		for (int i = 0; i < WorldManager.Instance.TotalAvatarList.size; i++) {
			Avatar one = WorldManager.Instance.TotalAvatarList[i];

			one.ClearBuffs ();
			one.ClearAllBullets ();
			
			if (one.CurLiveStateMachine != null && one.CurLiveStateMachine.CurState is NormalState) {
				one.CancelWalk (true);
			}
			
			if (one.MyAvatarType != LocalData.AvatarType.Hero) {
				if (one.CurActStateMachine != null) {
					// Non-hero avatars on the winning side cheer; when the player wins, enemy
					// avatars are queued to die one second later.
					if (m_is_win && one.Team == 0 || !m_is_win && one.Team == 1) {
						one.CurActStateMachine.ChangeState (CheerState.Instance);
					} else if (m_is_win && one.Team == 1) {
						dies_list.Add (one);
					}
					
					if (one.CurHPBar != null) {
						Destroy (one.CurHPBar.gameObject);
					}
				}
			}
		}

		//显示假死的敌方战斗单位
		if (dies_list.Count > 0) {
			StartCoroutine(WaitToDieAvatars(1f, dies_list));
		}
		
		TaskInst task_inst = null;
		// Stars gained beyond the task's previous best: 3 now after a best of 1 gives 2.
		m_cur_task_more_stars = FinishStars;
		if (MyTaskData != null) {
			task_inst = AttackerTribe.FindTaskInstByProtoID(MyTaskData.ID);
			if (task_inst != null) {
				m_cur_task_more_stars -= task_inst.FinishStars;
			}
		}
		
		if (MyPlayMode != BattlePlayMode.Replay) {
			
			// The roster's prototype ids, deployed counts and grades are sent as the combat's
			// default warriors when UpdateAvatarInsts reports a change and the game is online.
			List<int> warrior_ids = new List<int>();
			List<int> warrior_nums = new List<int>();
			List<int> warrior_grades = new List<int>();
			
			for (int i = 0; i < FighterInstList.size; i++) {
				AvatarInst inst = FighterInstList[i];
				warrior_ids.Add(inst.ProtoID);
				warrior_nums.Add(inst.Count);
				warrior_grades.Add(inst.Grade);
			}
			
			if (AttackerTribe != null && AttackerTribe.AccountID > 0) {
				//玩家进攻的战斗强制替换子部落的力量值，servertime在跨天的时候验证是否需要重置
				if (AttackerTribe.RefreshChildTribePowerTime() && AccountInfo.WorkingOnNetwork && AttackerTribe.Permanent) {
					NetworkDispatcher.Instance.SubmitRefreshTribeInstChildTribePowerTime(AttackerTribe.ID);
				}
			}
			
			if (BattleInfo.Instance.CurCombatInst != null) {
				CombatInst combat_inst = BattleInfo.Instance.CurCombatInst;
				if (combat_inst.UpdateAvatarInsts (warrior_ids.ToArray (), warrior_nums.ToArray (), warrior_grades.ToArray ())
				    && AccountInfo.WorkingOnNetwork) {
					NetworkDispatcher.Instance.SubmitCombatSetDefaultWarriors (combat_inst.ID, warrior_ids.ToArray (), warrior_nums.ToArray (), warrior_grades.ToArray ());
				}
				// Online, the result is submitted and DoFinishBattle runs from either
				// OnFinishCombatData or the 5-second fallback, whichever comes first. Offline, the
				// combat is finished locally and its rewards are shown.
				if (AccountInfo.WorkingOnNetwork) {
					CommonNetwork.Instance.ShowConnecting(Localization.Get("Waiting"));
					NetworkDispatcher.Instance.SubmitCombatInstFin (combat_inst.ID, CurBattleTime, m_is_win, FinishStars, m_total_collection_count);
					StartCoroutine(WaitCombatToFinish(5f));
				} else {
					List<StorageInst> warehouse_list = combat_inst.FinishCombat(CurBattleTime, m_is_win, FinishStars, m_total_collection_count);
					DoFinishBattle(warehouse_list);
				}
			} else {
				DoFinishBattle(null);
			}
		} else {
			DoFinishBattle(null);
		}
	}
		
	IEnumerator WaitCombatToFinish(float delay) {
		yield return new WaitForSeconds (delay); 
		
		DoFinishBattle (null);
	}
	
	// 执行战斗结束统计以及回放
	private void DoFinishBattle(List<StorageInst> reward_list) {
		if (!m_has_do_finish) {
			m_has_do_finish = true;
			
			CommonNetwork.Instance.CloseConnecting();
			
			m_wait_to_show_reward_list = reward_list;
			if (MyTaskData != null && m_is_win && MyTaskData.WinDialogID > 0) {
				UIGodDialog ui = Common.Instance.ShowGodDialog(MyTaskData.WinDialogID);
				ui.OnDialogFinish = OnWinDialogFinish;
			} else {
				StartCoroutine(WaitoToResultUI(0.75f));
			}
		}
	}
	
	private void OnWinDialogFinish() {
		StartCoroutine(WaitoToResultUI(0));
	}
	
	private bool m_has_do_finish;
	
	/// <summary>
	/// Handles only the reply for the current combat. On a win it requests the updated task, tribe,
	/// role and storage buildings that the battle may have changed, then continues to the result
	/// flow.
	/// </summary>
	void OnFinishCombatData (int combat_inst_id, List<CroodsLibs.StorageInst> reward_list)
	{
		if (BattleInfo.Instance.CurCombatInst != null && BattleInfo.Instance.CurCombatInst.ID == combat_inst_id) {
			NetworkDispatcher.Instance.SubmitCombatInstGet(BattleInfo.Instance.CurCombatInst.ID);
			//战斗成功的情况下
			if (FinishStars > 0) {
				if (BattleInfo.Instance.CurCombatInst.MyType == CombatType.PK) {
					if (BattleInfo.Instance.TaskID > 0) {
						NetworkDispatcher.Instance.SubmitTaskInstByTribeInstandProto (BattleInfo.Instance.CurCombatInst.TribeInstID, BattleInfo.Instance.TaskID);
					}
					if (BattleInfo.Instance.CurCombatInst.TargetTribeInst.ParentID > 0) {
						NetworkDispatcher.Instance.SubmitGetTribeByID(BattleInfo.Instance.CurCombatInst.TargetTribeInstID);
					}
				} else if (BattleInfo.Instance.CurCombatInst.MyType == CombatType.Task && MyTaskData != null) {
					if (BattleInfo.Instance.TaskID > 0) {
						NetworkDispatcher.Instance.SubmitTaskInstByTribeInstandProto (BattleInfo.Instance.CurCombatInst.TribeInstID, BattleInfo.Instance.TaskID);
					}
					//个人经验更新
					if (MyTaskData.Exp > 0 && MyHero != null && MyHero.MyInst.PermenantMember) {
						NetworkDispatcher.Instance.SubmitGetRoleByID(MyHero.MyInst.ID);
					}
					// Elite tasks look up their task instance by enemy id instead, and skip the
					// tribe refresh that other task types request.
					TaskInst task_inst = AttackerTribe.FindTaskInstByProtoID(TaskID);
					if (MyTaskData.MyTaskType == LocalData.TaskType.Elite) {
						task_inst = AttackerTribe.FindTaskInstByEnermyID(LocalData.TaskType.None, TaskID);
					} else {
						NetworkDispatcher.Instance.SubmitGetTribeByID(BattleInfo.Instance.CurCombatInst.TribeInstID);
					}
					//关卡胜利
					if (task_inst != null) {
						NetworkDispatcher.Instance.SubmitGetTaskInstByID(task_inst.ID);
					}
				}
				//属性刷新
				Common.Instance.RefreshBuildingDataFromNetwork(BattleInfo.Instance.CurCombatInst.TribeInstID, CommonManager.Instance.WoodsStoreProtoID);
				Common.Instance.RefreshBuildingDataFromNetwork(BattleInfo.Instance.CurCombatInst.TribeInstID, CommonManager.Instance.MoneyStoreProtoID);
				Common.Instance.RefreshBuildingDataFromNetwork(BattleInfo.Instance.CurCombatInst.TribeInstID, CommonManager.Instance.StoreProtoID);
			}
			
			DoFinishBattle (reward_list);
		}
	}
	
	private List<StorageInst> m_wait_to_show_reward_list;
	
	private IEnumerator WaitoToResultUI(float delay) {
		yield return new WaitForSeconds (delay);
		
		// Winning a child-tribe task first shows the recruit screen for that tribe's master and
		// hides the battle HUD; the result UI follows once recruiting finishes.
		if (m_is_win && BattleInfo.Instance.CurCombatType == CombatType.Task && MyTaskData.MyTaskType == LocalData.TaskType.ChildTribe) {
			LocalData.TribeData tribe_data = LocalDataManager.Instance.DataBank.TribeDB[MyTaskData.BindTribeID];
			UIAvatarRecruit recruit_ui = Common.Instance.ShowUIAvatarRecruit(tribe_data.MasterID);
			recruit_ui.OnAvatarRecruitFinish = OnAvatarRecruitFinish;
						
			if (TopRoot != null) {
				TopRoot.SetActive (false);
			}
			if (BottomRoot != null) {
				BottomRoot.SetActive (false);
			}
			if (DynamicRoot != null) {
				DynamicRoot.SetActive (false);
			}
		} else {
			DoShowResultUI();
		}
	}
	
	private void OnAvatarRecruitFinish () {
		DoShowResultUI();
	}
	
	/// <summary>
	/// Creates the result panel once. If the prefab or root is missing or the panel already exists,
	/// it goes straight to OnAnimationFinish.
	/// </summary>
	private void DoShowResultUI() {
		if (PrefabGameResult != null && UICenterRoot != null && m_game_result == null) {
			m_game_result = Common.CreateObject(PrefabGameResult, UICenterRoot);
			UIBattleResult result = m_game_result.GetComponent<UIBattleResult>();
			result.Create(m_is_win, FinishStars, m_wait_to_show_reward_list);
			result.OnAnimationFinish = OnAnimationFinish;
			if (TopRoot != null) {
				TopRoot.SetActive(false);
			}
			if (BottomRoot != null) {
				BottomRoot.SetActive(false);
			}
			if (DynamicRoot != null) {
				DynamicRoot.SetActive(false);
			}
		} else {
			OnAnimationFinish();
		}
	}
	
	/// <summary>
	/// Auto-pilot leaves at once. Other modes wait 10 seconds, and only normal play then leaves on
	/// its own, so a replay stays on the result screen.
	/// </summary>
	private void OnAnimationFinish() {
		if (MyPlayMode == BattlePlayMode.AutoPilot) {
			DoContinue();
		} else {
			StartCoroutine (WaitToClose());
		}
	}
	
	private IEnumerator WaitToClose() {
		yield return new WaitForSeconds(10f);
		
		if (MyPlayMode == BattlePlayMode.Normal) {
			DoContinue();
		}
	}
	
	/// <summary>
	/// When the hero gained a grade, it shows the upgrade screen and records the new grade so the
	/// next call continues to the home scene.
	/// </summary>
	public void OnCloseBattleResult() {
		if (MyHero.MyInst.Grade > m_last_hero_grade) {
			Common.Instance.ShowUIAvatarUpdate(MyHero.MyInst);
			m_last_hero_grade = MyHero.MyInst.Grade;
		} else {
			DoContinue();
		}
	}
	
	private bool m_has_continue = false;
	
	/// <summary>
	/// Leaves once: it refills the fog, or skips straight to OnFogFinish when there is no fog
	/// board, then loads the home scene.
	/// </summary>
	public void DoContinue() {
		if (!m_has_continue) {
			m_has_continue = true;
			if (m_fog_board != null) {
				if (FogRoot != null) {
					FogRoot.SetActive(true);
				}
				m_fog_board.AnimatedFillWindow();
				m_fog_board.OnBGFinished = OnFogFinish;
			} else {
				OnFogFinish();
			}
		}
	}
	
	public void OnFogFinish() {
		Common.DebugLog(LogLevel.Log, "m_fog_board.OnBGFinished");
		
		if (m_fog_board != null) {
			m_fog_board.OnBGFinished = null;
			// Unhooks the fog callback and reparents the board under Common.Instance's transform
			// before the home scene loads.
			m_fog_board.transform.parent = Common.Instance.transform;
		}
		
		BattleInfo.Instance.LoadingSceneName = "home";
		StartCoroutine (WaitToLoadScene ());
	}
	
	/// <summary>
	/// Sets LoadingSceneName and waits 0.3 seconds before loading the home scene.
	/// </summary>
	private IEnumerator WaitToLoadScene() {
		yield return new WaitForSeconds(0.3f);
		Application.LoadLevel("home");
	}
	
	public void OnClickHeroHead() {
		if (MyHero != null) {
			WorldManager.Instance.SetBindingCamera(MyHero, m_hero_delta_cam, 0.5f);
		}
	}
	
	public void OnClickEnermyHome() {
		if (m_enermy_home != null) {
			WorldManager.Instance.SetBindingCamera(m_enermy_home, 0, 0.5f);
		}
	}
	
	//战斗暂停
	public void OnClickPause() {
		if (CurBattleStage == BattleStage.Start) {
			ChangeBattleStatus(BattleStage.Pause);
			ShowUIPause();
		} else if (CurBattleStage == BattleStage.Pause) {
			ChangeBattleStatus(BattleStage.Start);
			CloseUIPause();
		}
	}
	
	private BattleStage m_org_battle_status;
	
	/// <summary>
	/// Remembers the previous stage for RevertBattleStatus, then freezes or releases every avatar
	/// depending on whether the new stage is Pause.
	/// </summary>
	public void ChangeBattleStatus(BattleStage state) {
		if (CurBattleStage != state) {
			m_org_battle_status = CurBattleStage;
			CurBattleStage = state;
			UpdateAllAvatarStatus(CurBattleStage == BattleStage.Pause);
		}
	}
	
	public void RevertBattleStatus() {
		if (m_org_battle_status != CurBattleStage) {
			CurBattleStage = m_org_battle_status;
			UpdateAllAvatarStatus(CurBattleStage == BattleStage.Pause);
		}
	}

	/// <summary>
	/// Dialog is a waiting stage that OnBattleDialogFinish leaves by starting the battle; Over is
	/// terminal for GameOver.
	/// </summary>
	public enum BattleStage {
		None,
		Dialog,
		Start,
		Pause,
		Over
	}

	public delegate void DgtOnBattleInfoUpdated();
	public delegate void DgtOnBattleInitialized();
	public delegate void DgtOnBattleStart();
	
	private GameObject m_cur_pause_obj;
	public GameObject CurPauseObj {
		get {
			return m_cur_pause_obj;
		}
	}
	
	public void ShowUIPause() {
		if (PrefabUIPause != null && m_cur_pause_obj == null) {
			m_cur_pause_obj = Common.CreateObject(PrefabUIPause, UILayer);
		}
	}
	
	public void CloseUIPause() {
		if (m_cur_pause_obj != null) {
			Destroy(m_cur_pause_obj);
			m_cur_pause_obj = null;
		}
	}
	
	private int m_cur_press_state;
	
	public void OnPressMoveLeft(bool press) {
		int state = 1;
		UpdateHeroMoveState(press, state);
	}
	
	public void OnPressMoveRight(bool press) {
		int state = 2;
		UpdateHeroMoveState(press, state);
	}
	
	/// <summary>
	/// Press state is a bit mask, 1 for left and 2 for right, and right wins when both are held.
	/// Pressing left then right moves forward, and releasing right moves backward again. Each
	/// change is recorded as a movement toward a point 2000 units past the margin, or at the
	/// current x on release, so a replay walks the same way.
	/// </summary>
	private void UpdateHeroMoveState(bool press, int move_state) {
		if (MyHero != null && MyPlayMode == BattlePlayMode.Normal) {
			if (press) {
				m_cur_press_state = m_cur_press_state | move_state;
			} else {
				if (move_state == (m_cur_press_state & move_state)) {
					m_cur_press_state = m_cur_press_state - move_state;
				}
			}
			
			if (m_cur_press_state == 0) {
				MyHero.CancelWalk(true);
				BattleInfo.Instance.AddPlayerAction(ActionType.Movement, 0, 0, MyHero.CurPos.x);
			} else if ((m_cur_press_state & 2) == 2) {
				MyHero.MoveForward();
				WorldManager.Instance.SetBindingCamera(MyHero, m_hero_delta_cam, 0.3f);
				BattleInfo.Instance.AddPlayerAction(ActionType.Movement, 0, 0, WorldManager.Instance.MarginRight + 2000);
			} else if ((m_cur_press_state & 1) == 1) {
				MyHero.MoveBackward();
				WorldManager.Instance.SetBindingCamera(MyHero, m_hero_delta_cam, 0.3f);
				BattleInfo.Instance.AddPlayerAction(ActionType.Movement, 0, 0, WorldManager.Instance.MarginLeft - 2000);
			}
		}
	}
	
	/// <summary>
	/// Pausing takes control away from every avatar and stops its animation; resuming restores
	/// control and normal animation speed.
	/// </summary>
	private void UpdateAllAvatarStatus(bool pause) {
		for (int i = 0; i < WorldManager.Instance.TotalAvatarList.size; i++) {
			Avatar one = WorldManager.Instance.TotalAvatarList[i];
			if (pause) {
				one.AppendOutOfControl();
				one.ChangeAnimSpeed(0);
			} else {
				one.ReleaseOutOfControl();
				one.ChangeAnimSpeed(1);
			}
		}
	}
	
	/// <summary>
	/// A paused battle is resumed first so the avatars are released before GameOver sets their end
	/// poses.
	/// </summary>
	public void OnClickQuit() {
		if (CurBattleStage == BattleStage.Pause) {
			OnClickPause();
		}
		GameOver();
	}
	
	/// <summary>
	/// Ignores buildings without an instance. The next building in the list, or 10000 if there is
	/// none, becomes the friendly spawn limit. Destroying the home, or the gate in a world without
	/// a home, gives 3 stars and ends the battle one second later.
	/// </summary>
	private void OnBuildingDestroied(Building building) {
		if (building.MyInst != null) {
			for (int i = 0; i < m_cur_building_list.Count; i++) {
				Building one = m_cur_building_list[i];
				if (one == building) {
					if (m_cur_building_list.Count > (i + 1)) {
						m_nearest_bulding_pos_x = m_cur_building_list[i+1].CurPos.x;
					} else {
						m_nearest_bulding_pos_x = 10000f;
					}
					
					m_cur_building_list.RemoveAt(i);
					break;
				}
			}
			
			if (WorldManager.Instance.MyHome != null) {
				if (building.MyType == LocalData.BuildingType.Home) {
					// The right point margin grows by the home's body width before the camera
					// binds to the destroyed home.
					WorldManager.Instance.RightPointMargin += WorldManager.Instance.MyHome.BodyRect.x;
					WorldManager.Instance.SetBindingCamera(building, 1);

					FinishStars = 3;
					StartCoroutine(WaitToGameOver());
				}
			} else {
				if (building.MyType == LocalData.BuildingType.Gate)
				{
					FinishStars = 3;
					StartCoroutine(WaitToGameOver());
				}
			}
			
			if (OnBattleInfoUpdated != null) {
				OnBattleInfoUpdated();
			}
		}
	}
	
	private IEnumerator WaitToGameOver() {
		yield return new WaitForSeconds(1f);
		
		GameOver();
	}

	private bool m_is_bg_color_tweening = false;
	TweenColor m_tween_color_bg_color = null; 
	
	/// <summary>
	/// Updates the hero HP bar and starts the hero's red flash below 30% HP, for example at 25 of
	/// 100. The flag stops it from restarting on every hit and stops the flash once HP climbs back
	/// to 30% or more.
	/// </summary>
	private void OnHeroHPChanged(GameBehaviour target) {
		if (HeroHp != null) {
			float per = target.CurHP / target.MaxHP;
			HeroHp.value = per;
			
			if (MyHero != null && MyHero.CurMeshColor != null) {
				if (per < 0.3f && !m_is_bg_color_tweening) {
					m_is_bg_color_tweening = true;
					MyHero.CurMeshColor.StartFlash(MeshColor.BlendMode.None, Color.white, Color.red, 1f, 0f, false);
				} else if (per >= 0.3f && m_is_bg_color_tweening) {
					m_is_bg_color_tweening = false;
					MyHero.CurMeshColor.StopFlash();
				}
			}
		}
	}
	
	/// <summary>
	/// Shows the enemy home's or boss's current HP as a fraction of its maximum on the enemy bar.
	/// </summary>
	private void OnEnemyHpFall(GameBehaviour target) {
		if (EnermyHp != null) {
			float per = target.CurHP / target.MaxHP;
			EnermyHp.value = per;
		}
	}
}
