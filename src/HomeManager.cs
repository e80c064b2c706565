/*
 * Runs the home scene. It makes sure the shared singleton managers exist and waits until the
 * player's tribe data is complete. It then builds the village, spawns avatars and reopens whatever
 * map the last battle came from. TribeInstID holds the tribe on show. ReloadTribe switches that
 * tribe, rebuilds the world and avatars, and for a tribe bound to an island asks the server
 * whether it can be fought. Static game events feed a building queue, per-building count limits
 * and tribute warrior tracking. Update ticks once a second to regenerate tribe power and spawn
 * tribute carriers. An island battle starts only after both the fog animation and the server's
 * validity reply have arrived.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using CroodsLibs;
using static CroodsLibs.LocalData;

/// <summary>
/// Awake overwrites the static Instance, so other code reaches whichever HomeManager awoke most
/// recently.
/// </summary>
public class HomeManager : MonoBehaviour {

    /// <summary>
    /// Awake instantiates each shared manager prefab only when the prefab is assigned and that
    /// manager's singleton Instance is still null.
    /// </summary>
    public GameObject PrefabCommon;
    public GameObject PrefabCommonNetwork;
    public GameObject PrefabGameData;
    public GameObject PrefabResourceManager;
    public GameObject PrefabBGMusic;

    public Camera MapCamera;
    public UITaskBoard MyTaskBoard;
    public UITribeInfo UITribeInfoRoot;
    public UIButton UIBtnStartBattle;
    public PoolBlock MyPool;

    public GameObject UILayer;

    public GameObject FogRoot;
    public GameObject UIRemaindRoot;
    public GameObject FrontRoot;

    public GameObject BuildingRoot;
    public GameObject StartPoint;

    public GameObject PrefabUIManager;
    public GameObject PrefabStoryManager;
    public GameObject PrefabMissionManager;
    public GameObject PrefabOrderManager;
    public GameObject PrefabRemindManager;
    public GameObject PrefabHelperManager;
    public GameObject PrefabButterflySpawn;    

    /// <summary>
    /// Buildings currently being built or upgraded, in the order they were queued. TryNewBuild and
    /// TryUpgrade show entry 0 in the workers-busy dialog.
    /// </summary>
    private BetterList<Building> m_cur_in_build_list;

    /// <summary>
    /// The player's own tribe and its child tribes whose power was below
    /// CommonManager.MaxTribePower when the home was initialised. RefreshChildTribePower drops an
    /// entry once it has been refreshed.
    /// </summary>
    private BetterList<TribeInst> m_wait_inst_list = new BetterList<TribeInst>();
	/// <summary>
	/// Seconds since the last one-second tick in Update. Any negative value turns the tick off.
	/// ReloadTribe sets it to 0 only when the player's own tribe is shown.
	/// </summary>
	private float m_cur_tick_time = -1;

    /// <summary>
    /// Seconds counted toward the next tribute-avatar pass. Starting at 20, above the 15-second
    /// threshold, makes the first tick spawn carriers at once.
    /// </summary>
    private float m_refresh_time = 20f;

    /// <summary>
    /// Avatars from vassal tribes, keyed by ProtoID. OnAvatarCreate fills it, while InitialAvatars
    /// and OnAvatarDeath empty it. The key check stops RefreshChildTributeAvatars from spawning a
    /// second carrier for a proto that is already present.
    /// </summary>
    [HideInInspector]
    public Dictionary<int, Avatar> TributeWarrios;

    /// <summary>
    /// Horses spawned by CreateHorse. Every tribe reload in InitialAvatars destroys their
    /// GameObjects and empties the list.
    /// </summary>
    [HideInInspector]
    public BetterList<Horse> TotalHorseList;

    public int InBuildQueueNum = 1;

    /// <summary>
    /// Backing field for TribeInstID. Several handlers compare against it directly, and writes that
    /// go straight to this field would not raise OnSetTribe.
    /// </summary>
    private int m_tribe_id;

    /// <summary>
    /// True as soon as one building in the world is in the Upgrade or InBuild state. Buildings
    /// without an instance are skipped. With nothing in progress it is false.
    /// </summary>
    public bool IsOutOfBuldingQueue {
        get {
            int in_build_num = 0;
            for (int i = 0; i < WorldManager.Instance.BuildingList.size; i++) {
                Building building = WorldManager.Instance.BuildingList[i];
                if (building.MyInst == null) {
                    continue;
                }
                if (building.MyInst.MyState == BuildingInstState.Upgrade ||
                    building.MyInst.MyState == BuildingInstState.InBuild) {
                    in_build_num++;
                }
            }
			return in_build_num > 0;
        }
    }

    /// <summary>
    /// Created lazily so callers never get null, even before Awake has allocated the list.
    /// </summary>
    public BetterList<Building> CurInBuildList {
        get {
            if (m_cur_in_build_list == null) {
                m_cur_in_build_list = new BetterList<Building>();
            }
            return m_cur_in_build_list;
        }
    }
    
    /// <summary>
    /// OnSetTribe fires only when the value actually changes, so assigning the same ID twice raises
    /// it once.
    /// </summary>
    public int TribeInstID {
        get {
            return m_tribe_id;
        }
        set {
            if (m_tribe_id != value) {
                m_tribe_id = value;
                if (OnSetTribe != null) {
                    OnSetTribe(m_tribe_id);
                }
            }
        }
    }

    /// <summary>
    /// Looked up from TribeInfo on every access rather than cached. It follows TribeInstID at once,
    /// and it is null while that tribe is not loaded.
    /// </summary>
    public TribeInst MyTribe {
        get {
            return TribeInfo.Instance.GetTribeInst(TribeInstID);
        }
    }

    public delegate void DgtOnAvatarBecomeMember(Avatar avatar);
    public static DgtOnAvatarBecomeMember OnAvatarBecomeMember;

    public static DgtOnBuildingQueueUpdated OnBuildingQueueUpdated;
    public delegate void DgtOnBuildingQueueUpdated();

    public delegate void DgtOnBuildingStartBuild(Building building);
    public static DgtOnBuildingStartBuild OnBuildingStartBuild;

    public delegate void DgtOnHomeLoadTribeFinish();
    public static DgtOnHomeLoadTribeFinish OnHomeLoadTribeFinish;

    public delegate void DgtOnSetTribe(int tribe_id);
    public static DgtOnSetTribe OnSetTribe;

    public enum SceneState {
        None,
        Home,
        Battle,
        Map,
    }

    /// <summary>
    /// Limit for one building proto at the current home grade. NextUpHomeGrade is the grade where
    /// the limit next grows. It stays at the current grade while the tribe is still under the
    /// limit.
    /// </summary>
    public struct MaxBuildingCount {
        public int MaxCount;
        public int NextUpHomeGrade;
    }

    /// <summary>
    /// Per-proto limits for the player's own tribe, rebuilt by UpdateMaxBuildingCounts. Missing IDs
    /// read as 0 through the getters.
    /// </summary>
    private Dictionary<int, MaxBuildingCount> m_building_max_counts;

    /// <summary>
    /// Lets InitilazeHome run only once, although the start coroutine, the tribe-initialised event
    /// and the timed fallback can all reach it.
    /// </summary>
    private bool m_has_init_home = false;

    private UIFogBoard m_fog_board;

    public static HomeManager Instance;

    private DateTime m_start_time;

    /// <summary>
    /// True while the player's own tribe is the first one loaded. Tribute carriers then walk to the
    /// home building instead of appearing there.
    /// </summary>
    private bool m_is_first_loaded_mytribe = false;

    private GameObject m_cur_ui_manager_obj;

    /// <summary>
    /// Set whenever a PK validity request is sent. Replies that arrive while it is false are
    /// ignored.
    /// </summary>
    private bool m_is_waiting_check_valiable = false;

    public bool WaitToStartBattle {
        get; set;
    }

    private GameObject m_tribe_upgrade_obj;
    private GameObject m_missionmanager_obj;
    private GameObject m_ordermanager_obj;
    private GameObject m_butterflyspawn_obj;

    /// <summary>
    /// Remembers what the player tried to build or upgrade while the workers were busy, so
    /// confirming the workers dialog can retry it. Confirm and cancel both reset it.
    /// </summary>
    private int m_cur_trynewbuilding_id = 0;
    private Building m_cur_tryupgrade_building = null;

    /// <summary>
    /// Instance ID of the working building that blocked an upgrade. OnCanNotUpgradeDlgConfirm uses
    /// it to find that building's finish button by name.
    /// </summary>
    private int m_cur_building_id = 0;

    /// <summary>
    /// Island instance the shown tribe is bound to. With 0, OnClickStartBattle does nothing and
    /// validity replies are dropped.
    /// </summary>
    private int m_cur_bind_island_inst_id = 0;
    /// <summary>
    /// Battle start handshake: m_wait_to_start_battle waits for the server reply, m_wait_fog_finish
    /// waits for the fog animation, and m_tribe_pk_valible keeps the last reply.
    /// </summary>
    private bool m_wait_to_start_battle = false;
    private bool m_wait_fog_finish = false;
    private bool m_tribe_pk_valible = false;

    /// <summary>
    /// Sets up singletons, the fog board that covers the scene until WaitToClearFog, the static
    /// event hooks and the fresh collections. Network hooks wait until Start.
    /// </summary>
    void Awake() {
        Instance = this;

        if (Common.Instance == null && PrefabCommon != null) {
            Instantiate(PrefabCommon);
        }
        if (CommonNetwork.Instance == null && PrefabCommonNetwork != null) {
            Instantiate(PrefabCommonNetwork);
        }
        if (GameDataManager.Instance == null && PrefabGameData != null) {
            Instantiate(PrefabGameData);
        }
        if (BGMusic.Instance == null && PrefabBGMusic != null) {
            Instantiate(PrefabBGMusic);
        }
        if (ResourceManager.Instance == null && PrefabResourceManager != null) {
            Instantiate(PrefabResourceManager);
        }
        if (Common.Instance != null) {
            if (UILayer != null) {
                Common.Instance.UILayer = UILayer;
            }
            m_fog_board = Common.Instance.ShowFogBoard(FogRoot, true);
            m_fog_board.ShowTips(true);
        }
        
        // Each of these static subscriptions is removed one for one in OnDestroy. A static event
        // keeps a destroyed component reachable and goes on calling it if its removal is skipped.
        AvatarManager.OnAvatarCreate += OnAvatarCreate;
        TribeInst.OnTribeInstRefreshBattleTasks += OnTribeInstRefreshBattleTasks;
        TribeInfo.OnTribeInstInitialed += OnTribeInstInitialed;
        TribeInst.OnTribeInstUpgrade += OnTribeUpgrade;
        TribeInst.OnTribeInstPopGradeUp += OnTribeInstPopGradeUp;
        TribeInst.OnChildTribeAdded += OnChildTribeAdded;
        Avatar.OnAvatarDeath += OnAvatarDeath;
        Building.OnBuildingFinishBuild += OnBuildingFinishBuild;
        Building.OnBuidDestroied += OnBuidDestroied;
        BuildingInfo.OnBuildingStartUpgrade += OnBuildingStartUpgrade;
        BuildingInfo.OnBuildingUpgrade += OnBuildingUpgrade;

        TributeWarrios = new Dictionary<int, Avatar>();

        TotalHorseList = new BetterList<Horse>();

        m_cur_in_build_list = new BetterList<Building>();

        m_building_max_counts = new Dictionary<int, MaxBuildingCount>();

        m_has_init_home = false;

        if (PrefabUIManager != null && m_cur_ui_manager_obj == null) {
            m_cur_ui_manager_obj = Common.CreateObject(PrefabUIManager, this.gameObject);
        }
        if (PrefabButterflySpawn != null && m_butterflyspawn_obj == null) {
            m_butterflyspawn_obj = Common.CreateObject(PrefabButterflySpawn, this.gameObject);
        }
        
        Common.DebugLog(LogLevel.Log, "HomeManager Awake.");
    }

    /// <summary>
    /// Mirrors the subscriptions made in Awake and Start. The network ones are removed only while
    /// NetworkDispatcher still exists.
    /// </summary>
    void OnDestroy() {
        Common.DebugLog(LogLevel.Log, "Start HomeManager OnDestroy.");
        if (NetworkDispatcher.Instance != null) {
            NetworkDispatcher.Instance.OnFinshTaskInstData -= this.OnFinshTaskInstData;
            NetworkDispatcher.Instance.OnRefreshTribeTasksData -= this.OnRefreshTribeTasksData;
            NetworkDispatcher.Instance.OnRecruitBossToBindData -= this.OnRecruitBossToBindData;
            NetworkDispatcher.Instance.OnGetAvatarInstData -= this.OnGetAvatarInstData;
            NetworkDispatcher.Instance.OnGetBuildingInstData -= this.OnGetBuildingInstData;
            NetworkDispatcher.Instance.OnGetGiftCardData -= this.OnGetGiftCardData;
            NetworkDispatcher.Instance.OnCheckTribePKValiabelData -= this.OnCheckTribePKValiabelData;
        }
        AvatarManager.OnAvatarCreate -= OnAvatarCreate;
        TribeInst.OnTribeInstRefreshBattleTasks -= OnTribeInstRefreshBattleTasks;
        TribeInfo.OnTribeInstInitialed -= OnTribeInstInitialed;
        TribeInst.OnTribeInstUpgrade -= OnTribeUpgrade;
        TribeInst.OnTribeInstPopGradeUp -= OnTribeInstPopGradeUp;
        TribeInst.OnChildTribeAdded -= OnChildTribeAdded;
        Avatar.OnAvatarDeath -= OnAvatarDeath;
        Building.OnBuildingFinishBuild -= OnBuildingFinishBuild;
        Building.OnBuidDestroied -= OnBuidDestroied;
        BuildingInfo.OnBuildingStartUpgrade -= OnBuildingStartUpgrade;
        BuildingInfo.OnBuildingUpgrade -= OnBuildingUpgrade;
        Common.DebugLog(LogLevel.Log, "Finish HomeManager OnDestroy.");
    }
	
	/// <summary>
	/// Hooks the network replies, marks the game state as Home, loads the game data and takes the
	/// tribe ID from AccountInfo before waiting to initialise.
	/// </summary>
	void Start () {
        m_start_time = CommonManager.Instance.CurDateTime;
        if (NetworkDispatcher.Instance != null) {
            NetworkDispatcher.Instance.OnFinshTaskInstData += this.OnFinshTaskInstData;
            NetworkDispatcher.Instance.OnRefreshTribeTasksData += this.OnRefreshTribeTasksData;
            NetworkDispatcher.Instance.OnRecruitBossToBindData += this.OnRecruitBossToBindData;
            NetworkDispatcher.Instance.OnGetAvatarInstData += this.OnGetAvatarInstData;
            NetworkDispatcher.Instance.OnGetBuildingInstData += this.OnGetBuildingInstData;
            NetworkDispatcher.Instance.OnGetGiftCardData += this.OnGetGiftCardData;
            NetworkDispatcher.Instance.OnCheckTribePKValiabelData += this.OnCheckTribePKValiabelData;
        }

        Common.DebugLog(LogLevel.Log, "Start HomeManager Start. ");
        if (Common.Instance != null) {
            if (UILayer != null) {
                Common.Instance.UILayer = UILayer;
            }
            Common.Instance.CurGameState = Common.GameState.Home;
            Common.InitialLocalData();
        }
        Common.Instance.LoadGameData();
        // Going through the property raises OnSetTribe when the account's tribe differs from the
        // default of 0.
        TribeInstID = AccountInfo.TribeInstID;
        StartCoroutine(WaitToStart());
        Common.DebugLog(LogLevel.Log, "Finish HomeManager Start.");
	}

    /// <summary>
    /// Lets Resources.UnloadUnusedAssets finish before the home is built.
    /// </summary>
    private IEnumerator WaitToStart() {

        Common.DebugLog(LogLevel.Log, "Resources.UnloadUnusedAssets Start.");
        yield return Resources.UnloadUnusedAssets();
        Common.DebugLog(LogLevel.Log, "Resources.UnloadUnusedAssets Finish.");

        // Initialises at once when the tribe passes CheckDataIntegrity or when returning from a
        // battle. Otherwise it only logs, and OnTribeInstInitialed calls InitilazeHome later.
        if ((MyTribe != null && MyTribe.CheckDataIntegrity(false)) ||
            (BattleInfo.Instance != null && BattleInfo.Instance.CurCombatType != CombatType.None))
        {
            InitilazeHome();
        }
        else {
            string tribe_id = "NULL";
            if (MyTribe != null) {
                tribe_id = MyTribe.ID.ToString();
            }
            Common.DebugLog(LogLevel.Log, "WaitToStart Failed, MyTribe.ID = "+tribe_id);
        }
    }

    /// <summary>
    /// Fallback that initialises after 8 seconds whatever the data integrity. The m_has_init_home
    /// guard turns it into a no-op if initialisation already ran.
    /// </summary>
    private IEnumerator WaitToForceInitialHome() {
        yield return new WaitForSeconds(8f);
        Common.DebugLog(LogLevel.Warning, "ForceInitialHome: MyTribe.CheckDataIntegrity is waiting so long!!!");
        InitilazeHome();
    }

    /// <summary>
    /// Switches the state to Map only when UIManager exists. InitilazeHome later reads that state
    /// to decide whether to close the map and clear the fog.
    /// </summary>
    private void WaitToShowMap(MapType mtype, int taskid) {
        if (UIManager.Instance != null) {
            Common.Instance.CurGameState = Common.GameState.Map;
            UIManager.Instance.ShowMap(mtype, taskid);
        }
    }

    /// <summary>
    /// Reacts only to the player's own tribe, which is the case WaitToStart could not handle
    /// because its data was not yet complete.
    /// </summary>
    private void OnTribeInstInitialed(TribeInst tribe_inst) {
        if (AccountInfo.TribeInstID == tribe_inst.ID) {
            TribeInstID = AccountInfo.TribeInstID;
            InitilazeHome();
        }
    }

    /// <summary>
    /// Runs once. It computes building limits, creates the order and mission managers, queues
    /// low-power tribes, reloads the player's tribe and then reopens the map that matches the last
    /// battle type.
    /// </summary>
    private void InitilazeHome() {
        if (m_has_init_home) {
            return;
        }
        Common.DebugLog(LogLevel.Log, "HomeManager InitilazeHome. ");
        // Limits are computed before the guard flag is set. UpdateMaxBuildingCounts returns early
        // unless the shown tribe is the player's own.
        UpdateMaxBuildingCounts();

        m_has_init_home = true;
        if (UIManager.Instance != null) {
            UIManager.Instance.Initialize();
        }
        
        if (BuildingRoot != null && WorldManager.Instance != null) {
            WorldManager.Instance.BuildingStartPosX = BuildingRoot.transform.localPosition.x;
        }

        Common.DebugLog(LogLevel.Log, "Start Initial Managers. " );
        if (PrefabOrderManager != null && m_ordermanager_obj == null) {
            m_ordermanager_obj = Common.CreateObject(PrefabOrderManager, this.gameObject);
        }
        if (PrefabMissionManager != null && m_missionmanager_obj == null) {
            m_missionmanager_obj = Common.CreateObject(PrefabMissionManager, this.gameObject);
        }        
        if (RemindManager.Instance != null) {
            RemindManager.Instance.Initialize(UIRemaindRoot);
        }
        Common.DebugLog(LogLevel.Log, "Finish Initial Managers. ");

        // The power wait list and the battle task refresh apply only to the player's own tribe.
        // m_tribe_id stays 0 until a tribe ID has been assigned.
        if (m_tribe_id > 0 && m_tribe_id == AccountInfo.TribeInstID) {
            m_is_first_loaded_mytribe = true;

            for (int i = 0; i < MyTribe.ChildTribeInstList.Count; i++) {
                TribeInst inst = MyTribe.ChildTribeInstList[i];
                if (inst.Power < CommonManager.Instance.MaxTribePower) {
                    m_wait_inst_list.Add(inst);
                }
            }
            if (MyTribe.Power < CommonManager.Instance.MaxTribePower) {
                m_wait_inst_list.Add(MyTribe);
            }

            UpdateBattleTasksRepeated();
        }
        Common.Instance.CurGameState = Common.GameState.Home;
        // Always loads the player's own tribe with no island binding and without clearing fog. Fog
        // is handled further down.
        ReloadTribe(AccountInfo.TribeInstID, 0, false);


        if (BattleInfo.Instance != null && MyTribe != null) {
            if (BattleInfo.Instance.CurCombatType == CombatType.Task) {
                int map_task_id = 0;
                // Example after a task battle with stars earned: an elite task reopens the proto
                // of the task inst that targets it. A task with a single child opens that child,
                // and one with several children opens the first child of type Battle. A boss task
                // leaves 0. With no stars the same task is shown again.
                if (BattleInfo.Instance.FinishStars > 0) {
                    TaskData td = LocalDataManager.Instance.DataBank.TaskDB[BattleInfo.Instance.TaskID];
                    if (td != null) {
                        if (td.MyTaskType == TaskType.Elite) {
                            TaskInst ti = MyTribe.FindTaskInstByEnermyID(TaskType.None, td.ID);
                            if (ti != null) {
                                map_task_id = ti.ProtoID;
                            }
                        }
                        else if (td.MyTaskType == TaskType.Boss) {

                        } else {
                            TaskData[] cdatas = LocalDataManager.Instance.DataBank.GetTasksByParent(BattleInfo.Instance.TaskID);
                            if (cdatas != null && cdatas.Length > 0) {
                                if (cdatas.Length == 1) {
                                    map_task_id = cdatas[0].ID;
                                } else {
                                    for (int i = 0; i < cdatas.Length; i++) {
                                        if (cdatas[i].MyTaskType == TaskType.Battle) {
                                            map_task_id = cdatas[i].ID;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                } else {
                    map_task_id = BattleInfo.Instance.TaskID;
                }
                WaitToShowMap(MapType.Task, map_task_id);
            } else if (BattleInfo.Instance.CurCombatType == CombatType.Pirate) {
                WaitToShowMap(MapType.Boat, BattleInfo.Instance.TaskID);
            } else if (BattleInfo.Instance.CurCombatType == CombatType.Island) {
                // A nonzero CurIslandInstID means the player left from a boat view, so the boat
                // map for that island opens. Otherwise the target island opens.
                if (Common.Instance.CurIslandInstID > 0) {
                    WaitToShowMap(MapType.Boat, Common.Instance.CurIslandInstID);
                }
                else {
                    WaitToShowMap(MapType.Island, BattleInfo.Instance.TargetInstID);
                }
            } else if (BattleInfo.Instance.CurCombatType == CombatType.PK) {
                WaitToShowMap(MapType.Task, BattleInfo.Instance.TaskID);
            }
        }
        // The state is still Home only when no map was opened above. The task board is created and
        // closed at once, and the fog starts clearing.
        if (Common.Instance.CurGameState == Common.GameState.Home) {
            if (UIManager.Instance != null) {
                UITaskBoard tb = UIManager.Instance.ShowMap(MapType.None, 0, false);
                tb.CloseUI();
            }
            StartCoroutine(WaitToClearFog());
        }

        // Runs after the map choice because that choice reads CurCombatType, TaskID and
        // FinishStars.
        if (BattleInfo.Instance != null) {
            BattleInfo.Instance.Initial();
        }

        Common.DebugLog(LogLevel.Log, "Finish HomeManager InitilazeHome. ");
    }

    /// <summary>
    /// Adds each building at most once. OnBuildingQueueUpdated fires even when the building was
    /// already queued.
    /// </summary>
    public void AddToBuildingQueue(Building building) {
        if (!CurInBuildList.Contains(building)) {
            CurInBuildList.Add(building);
        }
        if (OnBuildingQueueUpdated != null) {
            OnBuildingQueueUpdated();
        }
    }

    /// <summary>
    /// Fires OnBuildingQueueUpdated even when the building was not in the queue.
    /// </summary>
    public void RemoveBuildingQueue(Building building) {
        if (CurInBuildList.Contains(building)) {
            CurInBuildList.Remove(building);
        }
        if (OnBuildingQueueUpdated != null) {
            OnBuildingQueueUpdated();
        }
    }


    /// <summary>
    /// Online, the answer arrives later through OnRefreshTribeTasksData. Offline, the tribe
    /// refreshes its battles locally.
    /// </summary>
    private void UpdateBattleTasksRepeated() {
        if (MyTribe != null) {
            if (AccountInfo.WorkingOnNetwork) {
                NetworkDispatcher.Instance.SubmitRefreshTribeInstTaskBattles(MyTribe.ID);
            }
            else {
                MyTribe.RefreshTaskBattles();
            }
        }
    }

    /// <summary>
    /// Routes the server reply into the same handler as the local TribeInst event. Replies for
    /// tribes not loaded in TribeInfo are dropped.
    /// </summary>
    private void OnRefreshTribeTasksData(int tribe_inst_id, TaskInst[] tasks) {
        TribeInst target = TribeInfo.Instance.GetTribeInst(tribe_inst_id);
        if (target != null) {
            OnTribeInstRefreshBattleTasks(target, tasks);
        }
    }

    /// <summary>
    /// Only rebinds buildings of the currently shown tribe, making the recruited avatar their bound
    /// fighter.
    /// </summary>
    private void OnRecruitBossToBindData(int building_inst_id, AvatarInst avatar_inst) {
        BuildingInst bi = BuildingInfo.Instance.GetBuildingInst(building_inst_id);
        if (bi != null && bi.TribeInstID == this.MyTribe.ID) {
            bi.ChangeBindFighterID(avatar_inst.ID);
        }
    }

    private void OnGetBuildingInstData(BuildingInst building_inst) {
        
    }

    private void OnGetAvatarInstData(AvatarInst avatar_inst) {

    }

    /// <summary>
    /// Adds the enemy tribe ID of every elite task to Common.NewEliteTaskIDList. A null task array
    /// adds nothing.
    /// </summary>
    private void OnTribeInstRefreshBattleTasks(TribeInst tribe_inst, TaskInst[] tasks) {
        if (tasks != null) {
            for (int i = 0; i < tasks.Length; i++) {
                TaskInst ti = tasks[i];
                if (ti.MyData.MyTaskType == TaskType.Elite) {
                    Common.Instance.NewEliteTaskIDList.Add(ti.CurEnermyTribeID);
                }
            }
        }
    }
    
    /// <summary>
    /// Switches the shown tribe. It resets the battle button and timers, rebuilds the world and
    /// avatars, raises OnHomeLoadTribeFinish and moves the camera to the home building.
    /// </summary>
    public void ReloadTribe(int tribe_inst_id, int island_inst_id, bool clear_fog) {
        Common.DebugLog(LogLevel.Log, "Start ReloadTribe. ");
        TribeInstID = tribe_inst_id;
        m_cur_bind_island_inst_id = island_inst_id;
        if (UIBtnStartBattle != null) {
            UIBtnStartBattle.gameObject.SetActive(false);
        }
        m_wait_to_start_battle = false;

        // A server check is needed only for an island-bound tribe, while online, whose lord is not
        // the player. The reply decides whether UIBtnStartBattle, hidden above, is shown again.
        if (m_cur_bind_island_inst_id > 0 && AccountInfo.WorkingOnNetwork && MyTribe.LordTribeInstID != AccountInfo.TribeInstID)
        {
                m_is_waiting_check_valiable = true;
                NetworkDispatcher.Instance.SubmitCheckTribePKValidate(tribe_inst_id);
        }

		// Turns on the one-second tick for the player's own tribe and off for any other.
		m_cur_tick_time = TribeInstID == AccountInfo.TribeInstID ? 0 : -1;

        // Resetting to 20 makes the next tick run RefreshChildTributeAvatars immediately.
        m_refresh_time = 20;

        // Once another tribe has been shown the flag stays false, so later tribute carriers are
        // placed at the home instead of walking there.
        if (m_is_first_loaded_mytribe && TribeInstID != AccountInfo.TribeInstID) {
            m_is_first_loaded_mytribe = false;
        }

        bool isMyTribe = TribeInstID == AccountInfo.TribeInstID;
        if (FrontRoot != null) {
            FrontRoot.SetActive(isMyTribe);
        }
        if (MyPool != null) {
            MyPool.gameObject.SetActive(isMyTribe);
        }

        // The world and avatars are rebuilt before OnHomeLoadTribeFinish fires, so listeners see
        // the new tribe.
        if (WorldManager.Instance != null) {
            WorldManager.Instance.InitialWorld(TribeInstID, string.Empty);
        }

        InitialAvatars();

        if (OnHomeLoadTribeFinish != null) {
            OnHomeLoadTribeFinish();
        }

        // The camera move and fog clearing happen only in Home state. While a map is open they are
        // skipped.
        if (Common.Instance.CurGameState == Common.GameState.Home) {
            if (WorldManager.Instance.MyHome != null) {
                WorldManager.Instance.MoveCameraToTarget(WorldManager.Instance.MyHome, 0, 1.0f);
            }
            if (clear_fog && m_fog_board != null) {
                StartCoroutine(WaitToClearFog());
            }
        }
        Common.DebugLog(LogLevel.Log, "Finish ReloadTribe. ");
    }


    /// <summary>
    /// Waits 0.1 seconds, then starts the fog animation. Its finish callback, OnFogClearFinish,
    /// detaches itself.
    /// </summary>
    private IEnumerator WaitToClearFog(){
        Common.DebugLog(LogLevel.Log, "WaitToClearFog. ");
        yield return new WaitForSeconds(0.1f);
        if (m_fog_board != null) {
            m_fog_board.AnimatedClearWindow();
            m_fog_board.OnBGFinished = OnFogClearFinish;
        }
    }

    private void OnFogClearFinish() {
        if (m_fog_board != null) {
            m_fog_board.OnBGFinished = null;
        }
    }

    /// <summary>
    /// Only for the player's own tribe. For every building proto it stores the limit at the current
    /// home grade and the next grade that raises it.
    /// </summary>
    private void UpdateMaxBuildingCounts() {
        if (TribeInstID != AccountInfo.TribeInstID) {
            return;
        }
        TribeInst curTribe = TribeInfo.Instance.GetTribeInst(TribeInstID);
        int cur_home_grade = curTribe.GetHomeGrade();
        m_building_max_counts.Clear();
        foreach(KeyValuePair<int, BuildingData> kvp in LocalDataManager.Instance.DataBank.BuildingDB) {
            int building_id = kvp.Key;
            if (!m_building_max_counts.ContainsKey(building_id)) {
                int max_count = LocalDataManager.Instance.DataBank.GetMaxBuildingCount(cur_home_grade, building_id);
                int cur_count = 0;
                BuildingInst[] insts = curTribe.FindBuildingInstsByProtoID(building_id);
                if (insts != null && insts.Length > 0){
                    cur_count = insts.Length;
                }
                int nextUp = cur_home_grade;
                // Example: home grade 3, limit 2, two already built. Grade 4 is checked, and if
                // its limit is still 2 then grade 5 is checked. This goes on until a larger limit
                // appears or grade 10 is reached, and that last grade is stored either way.
                if (cur_count >= max_count) {
                    int nextCount = max_count;
                    while (nextCount <= max_count &&
                            nextUp < 10) {
                        nextUp += 1;
                        nextCount = LocalDataManager.Instance.DataBank.GetMaxBuildingCount(nextUp, building_id);
                    }
                }
                MaxBuildingCount mbd = new MaxBuildingCount();
                mbd.MaxCount = max_count;
                mbd.NextUpHomeGrade = nextUp;

                m_building_max_counts.Add(building_id, mbd);
            }
        }
    }

    /// <summary>
    /// Returns 0 for unknown IDs, which includes every ID while another tribe's view left the table
    /// unfilled.
    /// </summary>
    public int GetMaxBuildingCount(int building_id) {
        int result = 0;
        if (m_building_max_counts.ContainsKey(building_id)) {
            result = m_building_max_counts[building_id].MaxCount;
        }
        return result;
    }

    public int GetNextUpHomeGrade(int building_id) {
        int result = 0;
        if (m_building_max_counts.ContainsKey(building_id)) {
            result = m_building_max_counts[building_id].NextUpHomeGrade;
        }
        return result;
    }

    /// <summary>
    /// Example at 60 fps: about 60 frames make one second. The tick refreshes at most one tribe's
    /// power and adds the elapsed time to m_refresh_time. Once 15 seconds have built up, it spawns
    /// tribute carriers and restarts the count.
    /// </summary>
    void Update() {
		if (m_cur_tick_time >= 0) {
			m_cur_tick_time += Time.deltaTime;
			if (m_cur_tick_time >= 1) {                
                RefreshChildTribePower(false);
                m_refresh_time += m_cur_tick_time;
                if (m_refresh_time >= 15) {
                    RefreshChildTributeAvatars();
                    m_refresh_time = 0;
                }
				m_cur_tick_time = 0;
			}
		}
    }

    /// <summary>
    /// Regenerates power for the first waiting tribe that is due. It warns with the powered
    /// avatar's name, or the tribe's name, when the tribe reaches full power.
    /// </summary>
    private void RefreshChildTribePower(bool force_refresh) {
        for (int i = 0; i < m_wait_inst_list.size; i++) {
            TribeInst ti = m_wait_inst_list[i];
            // With force_refresh the first entry is always taken. Otherwise an entry is taken only
            // while it is below max power and its remaining power time has run out.
            if (force_refresh || (ti.Power < CommonManager.Instance.MaxTribePower && ti.GetRemainPowerTime() <= 0)) {
                ti.RereshPowerByTime();
                if (AccountInfo.WorkingOnNetwork) {
                    NetworkDispatcher.Instance.SubmitRefreshTribeInstPowerByTime(ti.ID);
                }
                if (ti.Power >= CommonManager.Instance.MaxTribePower) {
                    string aname = ti.Name;
                    AvatarInst ai = ti.GetPoweredAvatarInst();
                    if (ai != null) {
                        aname = ai.Name;
                    }

                    CommonNetwork.Instance.BeginWarning(string.Format(Localization.Get("TribeHasFullPower"), aname));
                }
                // The loop stops right after removing, so it handles at most one tribe per call
                // and never reads the shifted indices.
                m_wait_inst_list.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// 处理任务的异步数据
    /// </summary>
    private void OnFinshTaskInstData(TaskInst task_inst) {

    }

    private void OnAccountValidateToken(int tribe_id) {

    }

    private void RequestTribeInst(int tribe_id) {

    }

    /// <summary>
    /// Announces only for direct child tribes of the shown tribe. The grade text comes from the
    /// localisation key "PopGrade" plus the new grade.
    /// </summary>
    private void OnTribeInstPopGradeUp(TribeInst tribe_inst, int old_grade, int grade) {
        if (tribe_inst.ParentID == m_tribe_id) {
            CommonNetwork.Instance.BeginWarning(string.Format(Localization.Get("PopGradeUpgrade"), tribe_inst.Name, Localization.Get("PopGrade" + tribe_inst.PopGrade)));
        }
    }

    /// <summary>
    /// Warns only when the upgraded tribe is the one being shown.
    /// </summary>
    private void OnTribeUpgrade(TribeInst inst, int old_grade, int grade) {
        if (m_tribe_id == inst.ID) {
            CommonNetwork.Instance.BeginWarning(Localization.Get("TribeUpgrade"));
        }
    }

    /// <summary>
    /// Waits one second, then creates the upgrade UI under Common's UILayer, anchored to the home
    /// building.
    /// </summary>
    private IEnumerator CreateUITribeUpgrade(GameObject prefab) {
        yield return new WaitForSeconds(1);
        m_tribe_upgrade_obj = Common.CreateObject(prefab, Common.Instance.UILayer);
        m_tribe_upgrade_obj.GetComponent<UITribeUpgraded>().Create(WorldManager.Instance.MyHome);
    }

    /// <summary>
    /// Clears the current avatars, the tribute map and the horses, then spawns an avatar for each
    /// instance of the shown tribe.
    /// </summary>
    private void InitialAvatars() {
        WorldManager.Instance.ClearCurAvatars();

        TributeWarrios.Clear();
        for (int i = 0; i < TotalHorseList.size; i++) {
            if (TotalHorseList[i] != null) {
                GameObject.Destroy(TotalHorseList[i].gameObject);
            }
        }
        TotalHorseList.Clear();

        if (MyTribe != null) {
            for (int i = 0; i < MyTribe.AvatarInstList.Count; i++) {
                AvatarInst inst = MyTribe.AvatarInstList[i];
                // Bosses are never spawned here. For the player's own tribe, warriors are skipped
                // as well. Other tribes show their warriors.
                if (inst.MyType != AvatarType.Boss &&
                    (MyTribe.ID != AccountInfo.TribeInstID || inst.MyType != AvatarType.Warrior)) {
                    CreateNormalAvatar(inst.ID);
                }
            }
        }
    }

    /// <summary>
    /// Spawns a carrier for each warrior from another tribe that has a product and a current
    /// tribute above 10, unless that proto is already tracked.
    /// </summary>
    private void RefreshChildTributeAvatars() {
        for (int i = 0; i < MyTribe.WarriorInstList.Count; i++) {
            AvatarInst inst = MyTribe.WarriorInstList[i];
            if (inst.MyType != AvatarType.Boss && 
                !TributeWarrios.ContainsKey(inst.ProtoID) &&
                inst.MyTribeInst != null &&
                inst.TribeInstID != MyTribe.ID &&
                inst.MyTribeInst.MyData.ProductID > 0 &&
                inst.MyTribeInst.GetCurrentTribute() > 10) {
                CreateOrderAvatar(inst.ID);
            }
        }
    }

    /// <summary>
    /// Places a wandering avatar near the home building with a long idle time.
    /// </summary>
    private void CreateNormalAvatar(int avatar_inst_id) {
        Vector3 start_pos = Vector3.zero;
        if (WorldManager.Instance.MyHome != null) {
            start_pos = WorldManager.Instance.MyHome.transform.localPosition;
        }
        // Reseeds Unity's shared generator, so later Random calls anywhere continue from this
        // seed.
        UnityEngine.Random.seed = avatar_inst_id + CommonManager.Instance.CurDateTime.Millisecond;
        // The offset spans (0 - 0.4) * 1500 = -600 to (1 - 0.4) * 1500 = 900 along x around the
        // home position.
        start_pos += new Vector3((UnityEngine.Random.value - 0.4f) * 1500, 0, 0);

        Avatar aa = AvatarManager.Instance.CreateAvatar(true,
                avatar_inst_id,
                Common.GameState.Home,
                0,
                true, start_pos);
        if (aa != null) {            
            if (aa.CurAIWorker != null) {
                aa.CurAIWorker.DefaultIdleTime = 3f;
            }
            aa.CurIdlingTime = 100000f;
            Common.DebugLog(LogLevel.Log, "Finish InitialAvatars : " + aa.MyInst.Name);
        }
        else {
            Common.DebugLog(LogLevel.Warning, "Fail to Create Avatar : " + avatar_inst_id);
        }
    }

    /// <summary>
    /// Spawns an avatar that carries its tribe's product to the home building and gets a gather
    /// item in the UI.
    /// </summary>
    private Avatar CreateOrderAvatar(int avatar_inst_id) {
        Avatar aa = null;
        Vector3 start_pos = Instance.StartPoint.transform.localPosition;
        // The integer Range excludes its upper bound, so the offset is -1000 to -1 and the avatar
        // starts left of StartPoint.
        start_pos += new Vector3(UnityEngine.Random.Range(-1000, 0), 0, 0);
        aa = AvatarManager.Instance.CreateAvatar(true,
            avatar_inst_id,
            Common.GameState.Home,
            0,
            true, start_pos);
        if (aa != null) {
            int in_product_id = aa.MyInst.MyTribeInst.MyData.ProductID;
            BuildingProductItem bpi = UIManager.Instance.ShowGatherProductItem(aa, in_product_id);
            aa.MyProductItem = bpi;
            if (aa.CurAIWorker != null) {
                aa.CurAIWorker.DefaultIdleTime = 1000000f;
            }
            aa.CurIdlingTime = 0;
            if (aa.CurAIWorker != null) {
                aa.CurAIWorker.StartCarrying(in_product_id, 0);
            }
            Building building = (Building)WorldManager.Instance.MyHome;
            if (building != null) {
                aa.MyBuilding = building;
                // On the player's first home load the carrier walks in. After that it is placed at
                // the home at once.
                if (m_is_first_loaded_mytribe) {
                    aa.MoveToTarget(aa.MyBuilding, Vector3.zero, false, true);
                } else {
                    aa.MoveToTargetImmediatly(aa.MyBuilding, Vector3.zero, false);
                }
            }
            Common.DebugLog(LogLevel.Log, "Finish InitialAvatars : " + aa.MyInst.Name);
        }
        else {
            Common.DebugLog(LogLevel.Warning, "Fail to Create Avatar : " + avatar_inst_id);
        }

        return aa;
    }

    /// <summary>
    /// Tracks avatars from vassal tribes, whose lord is the shown tribe. Display-only avatars are
    /// left out, and the first avatar of a proto is the one kept.
    /// </summary>
    private void OnAvatarCreate(Avatar avatar) {
        if (!avatar.OnlyForDisp && 
            avatar.MyInst.MyTribeInst != null &&
            avatar.MyInst.TribeInstID != MyTribe.ID && 
            avatar.MyInst.MyTribeInst.LordTribeInstID == MyTribe.ID && !TributeWarrios.ContainsKey(avatar.ProtoID)) {
            TributeWarrios.Add(avatar.ProtoID, avatar);
        }
    }

    /// <summary>
    /// Loads the horse prefab named in HorseDB and places it under AvatarRoot. A missing prefab is
    /// logged and nothing is added to TotalHorseList.
    /// </summary>
    public void CreateHorse(int id) {
        HorseData hd = LocalDataManager.Instance.DataBank.HorseDB[id];
        Horse horse = null;
        GameObject prefab = (GameObject)ResourceManager.Instance.Load(ResourceManager.ResourceType.Horse, hd.PrefabName);
        if (prefab != null) {
            GameObject hobj = Common.CreateObject(prefab, WorldManager.Instance.AvatarRoot);
            horse = hobj.GetComponent<Horse>();
            horse.Create(null, id);
            // The height is 0 to 150, and depth grows with it by PosZtoY, so higher horses also
            // sit further back.
            float height = UnityEngine.Random.value * 150;
            float depth = height * WorldManager.Instance.PosZtoY;
            horse.cachedTransform.localPosition += new Vector3(0, height, depth);
        }
        else {
            Debug.LogError("Error: Not Found Horse Prefab! " + hd.PrefabName);
        }
        if (horse != null) {
            TotalHorseList.Add(horse);
        }
    }

    /// <summary>
    /// Removes the entry only when the dying avatar is the tracked one, so a second avatar of the
    /// same proto cannot untrack the first.
    /// </summary>
    private void OnAvatarDeath(Avatar avatar) {
        if (TributeWarrios.ContainsKey(avatar.ProtoID) &&
            TributeWarrios[avatar.ProtoID] == avatar) {
            TributeWarrios.Remove(avatar.ProtoID);
        }
    }

    /// <summary>
    /// When a building is in progress, it shows the workers-busy dialog and remembers the request.
    /// Otherwise it pays from storage and builds, or offers diamonds. IDs not in ProductDB do
    /// nothing.
    /// </summary>
    public void TryNewBuild(int building_id, Building target) {
        if (IsOutOfBuldingQueue) {
            UIManager.Instance.ClearUIs();
            // Index 0 is the oldest queued building.
            Building building = CurInBuildList[0];
            UIWorkersBusy uiwb = UIManager.Instance.CreateWorkersBusy(building);
            uiwb.OnPurchaseConfirm = OnPurchaseWorkerFinishConfirm;
            uiwb.OnPurchaseCancel = OnPurchaseWorkerFinishCancel;
            m_cur_trynewbuilding_id = building_id;
        }
        else if (LocalDataManager.Instance.DataBank.ProductDB.ContainsKey(building_id)) {
            ProductData pdata = LocalDataManager.Instance.DataBank.ProductDB[building_id];
            Dictionary<int, int> gndict = pdata.ProduceResources;
            // The network submit runs only after UseStorage has returned true for the local
            // deduction.
            if (MyTribe != null && MyTribe.UseStorage(gndict)) {
                if (AccountInfo.WorkingOnNetwork) {
                    NetworkDispatcher.Instance.SubmitUseStorageAndDiamond(MyTribe.ID, gndict);
                }
                DoBuild(building_id);
            }
            else {
                UIDiamondInstead uidi = UIManager.Instance.CreateDiamondInstead(target, pdata);
                uidi.OnPurchaseConfirm = OnPurchaseBuildConfirm;
                uidi.OnPurchaseCancel = OnPurchaseBuildCancel;
            }
        }
    }

    /// <summary>
    /// Retries the stored build, or else the stored upgrade, after the workers were paid for, then
    /// clears both.
    /// </summary>
    private void OnPurchaseWorkerFinishConfirm() {
        if (m_cur_trynewbuilding_id > 0) {
            TryNewBuild(m_cur_trynewbuilding_id, null);
        }
        else if (m_cur_tryupgrade_building != null) {
            TryUpgrade(m_cur_tryupgrade_building);
        }
        m_cur_trynewbuilding_id = 0;
        m_cur_tryupgrade_building = null;
    }
    private void OnPurchaseWorkerFinishCancel() {
        m_cur_trynewbuilding_id = 0;
        m_cur_tryupgrade_building = null;
    }

    /// <summary>
    /// Places a new building in PreBuild state and pushes the woods one position right. Non-zero
    /// IDs only.
    /// </summary>
    public void DoBuild(int building_id) {
        if (building_id > 0) {
            BuildingData bd = LocalDataManager.Instance.DataBank.BuildingDB[building_id];
            int in_place = WorldManager.Instance.MaxBuildingPosition + 1;
            // Defense buildings with a target go after the last defense building instead of at the
            // end. Example: defenses at 2 (open) and 4 (blocking the road) give 3 and then 4, so
            // the new one takes the blocking building's slot.
            if (bd.MyType == BuildingType.Defense && bd.MyBuildingTarget != BuildingTargetType.None) {
                in_place = 0;
                for (int i = 0; i < WorldManager.Instance.BuildingList.size; i++) {
                    Building ba = WorldManager.Instance.BuildingList[i];
                    if (ba != null && ba.MyType == BuildingType.Defense && ba.MyInst.Position >= in_place) {
                        if (ba.IsBlockRoad) {
                            in_place = ba.MyInst.Position;
                        }
                        else {
                            in_place = ba.MyInst.Position + 1;
                        }
                    }
                }
            }
            Building building = WorldManager.Instance.CreateBuilding(building_id, in_place, true, BuildingInstState.PreBuild);
            if (WorldManager.Instance.MyWoods != null) {
                WorldManager.Instance.MyWoods.MyInst.ChangePosition(WorldManager.Instance.MyWoods.MyInst.Position + 1);
            }
            WorldManager.Instance.UpdateBuildingPos();
            UIManager.Instance.ClearUIs();
            if (OnBuildingStartBuild != null) {
                OnBuildingStartBuild(building);
            }
        }
    }

    private void OnPurchaseBuildConfirm(GameBehaviour owner, ProductData pdata) {    // 确定，用钻石代替
        DoBuild(pdata.ProductID);
    }
    private void OnPurchaseBuildCancel(GameBehaviour owner) {
       UIManager.Instance.ClearUIs();
    }

    private void OnBuidDestroied(Building building) {
        RemoveBuildingQueue(building);
    }

    /// <summary>
    /// Queues the upgrading building whatever tribe it belongs to.
    /// </summary>
    private void OnBuildingStartUpgrade(BuildingInst inst) {
        Building building = WorldManager.Instance.GetBuildingByInstID(inst.ID);
        if (building != null) {
            AddToBuildingQueue(building);
        }
    }

    /// <summary>
    /// Only for the shown tribe. It plays the exp effect, dequeues the building and recomputes
    /// limits when the home itself was upgraded.
    /// </summary>
    private void OnBuildingUpgrade(BuildingInst inst) {
        if (inst.TribeInstID == this.m_tribe_id) {
            Building building = WorldManager.Instance.GetBuildingByInstID(inst.ID);
            AddExpByType(building, TribeExpEvent.UpgradeBuilding, inst.Grade);
            if (building != null) {
                RemoveBuildingQueue(building);
            }
            if (inst.MyType == BuildingType.Home) {
                UpdateMaxBuildingCounts();
            } else {
                
            }
        }
    }

    private void OnBuildingFinishBuild(Building building) {
        AddExpByType(building, TribeExpEvent.CreateBuilding, 1);
        RemoveBuildingQueue(building);
    }

    /// <summary>
    /// Returns true only when DoUpgrade(true) runs from storage and succeeds. The dialog and
    /// diamond paths return false.
    /// </summary>
    public bool TryUpgrade(Building building) {
        bool result = false;
        if (building.CanUpgrade()) {
            if (building is BuildingFactory ||
                building is BuildingTechnology ||
                building is BuildingBoss)
            {
                // Factory, technology and boss buildings that are producing cannot upgrade. The
                // dialog points the player to that building's finish button.
                if (building.ProductID > 0) {
                    m_cur_building_id = building.MyInst.ID;
                    ConfirmDlg cd = UIManager.Instance.CreateConfirmDialog(Localization.Get("CanNotUpgrade"), Localization.Get("BuildingInWorking"), Localization.Get("Confirm"));
                    cd.OnDlgConfirm = OnCanNotUpgradeDlgConfirm;
                    return result;
                }
            }
            if (IsOutOfBuldingQueue) {
                Building cur_building = CurInBuildList[0];
                UIWorkersBusy uiwb = UIManager.Instance.CreateWorkersBusy(cur_building);
                uiwb.OnPurchaseConfirm = OnPurchaseWorkerFinishConfirm;
                uiwb.OnPurchaseCancel = OnPurchaseWorkerFinishCancel;
                m_cur_tryupgrade_building = building;
            }
            else {
                // Costs come from the growth data of the next grade for this proto.
                int buildings_grade = building.MyInst.Grade + 1;
                BuildingGradeGrowthData bgdata = LocalDataManager.Instance.DataBank.BuildingGradeGrowthDB[building.ProtoID][buildings_grade];
                if (MyTribe.ValidStorage(bgdata.NeedResources)) {
                    result = building.DoUpgrade(true);
                }
                else {
                    // A temporary ProductData whose ID holds the building instance ID, so
                    // OnDiamondConfirmUpgrade can match the building.
                    ProductData pdata = new ProductData();
                    pdata.ID = building.MyInst.ID;
                    pdata.ResourceID1 = bgdata.ResourceID1;
                    pdata.ResourceNum1 = bgdata.ResourceNum1;
                    pdata.ResourceID2 = bgdata.ResourceID2;
                    pdata.ResourceNum2 = bgdata.ResourceNum2;
                    pdata.ResourceID3 = bgdata.ResourceID3;
                    pdata.ResourceNum3 = bgdata.ResourceNum3;

                    UIDiamondInstead uidi = UIManager.Instance.CreateDiamondInstead(building, pdata);
                    uidi.OnPurchaseConfirm = OnDiamondConfirmUpgrade;
                    uidi.OnPurchaseCancel = OnDiamondCancelUpgrade;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Looks up the button named "BtnFinish_" plus the stored instance ID and points at it.
    /// </summary>
    private void OnCanNotUpgradeDlgConfirm(bool confirm) {
        if (confirm) {
            GameObject finish_obj = GameObject.Find("BtnFinish_" + m_cur_building_id.ToString());
            if (finish_obj != null) {
                Common.Instance.ShowUIPointerDelay(finish_obj.GetComponent<UIButton>());
            }
        }
    }

    /// <summary>
    /// Upgrades with diamonds only if the owner is the same building the cost was built for.
    /// </summary>
    private void OnDiamondConfirmUpgrade(GameBehaviour owner, ProductData pdata) {
        if (owner is Building && (((Building)owner).InstID == pdata.ID)) {
            ((Building)owner).DoUpgrade(false);
        }
    }
    private void OnDiamondCancelUpgrade(GameBehaviour owner) {

    }

    /// <summary>
    /// Plays the flying exp effect from the target.
    /// </summary>
    public void AddExpByType(GameBehaviour target, TribeExpEvent tevent, int nums) {
        CreateExpEffect(target);
    }

    private void CreateExpEffect(GameBehaviour target) {
        if (target != null) {
            // The effect flies from the target's world position to the exp label of the tribe info
            // UI.
            Common.Instance.CreateFlyingEffectExp(0.95f, target.CurWorldPos, Instance.UITribeInfoRoot.UILabelExp.gameObject);
        }
    }

    private void OnChildTribeAdded(TribeInst tribe_inst, TribeInst child_inst) {

    }


    /*
     * BattleTask
     */
    public void StartLoadingBattle() {
        // Forces one pending tribe's power refresh, then loads the battle level after a short
        // delay.
        RefreshChildTribePower(true);
        StartCoroutine(WaitToLoadBattle());
    }

    /// <summary>
    /// Moves the fog board under Common's transform before the level changes, so its lifetime
    /// follows that object instead of this scene.
    /// </summary>
    private IEnumerator WaitToLoadBattle() {
        if (m_fog_board != null) {
            m_fog_board.transform.parent = Common.Instance.transform;
        }
        yield return new WaitForSeconds(0.3f);
        Application.LoadLevel("battle");
    }

    /// <summary>
    /// A non-empty list is shown as a reward and added to storage. A null or empty list shows the
    /// expired-code warning.
    /// </summary>
    private void OnGetGiftCardData(List<StorageInst> products) {
        if (products != null && products.Count > 0) {
            UIManager.Instance.ShowUIGetReward(products.ToArray(), true);
            MyTribe.AddStorage(products);
        }
        else {
            CommonNetwork.Instance.BeginWarning(Localization.Get("CDKeyExpired"));
        }
    }


    public int CurBindIslandInstID {
        get {
            return m_cur_bind_island_inst_id;
        }
    }

    /// <summary>
    /// Covers the scene with fog and asks the server whether the tribe can be fought. Combat starts
    /// in whichever of the two callbacks arrives last. If ShowFogBoard returns null nothing
    /// happens.
    /// </summary>
    public void OnClickStartBattle() {
        if (m_cur_bind_island_inst_id > 0) {
            m_fog_board = Common.Instance.ShowFogBoard(FogRoot, false);
            if (m_fog_board != null) {
                m_fog_board.AnimatedFillWindow();
                m_fog_board.OnBGFinished = OnStartBattleFogFinish;
                m_wait_fog_finish = true;
                m_wait_to_start_battle = true;

                m_is_waiting_check_valiable = true;
                NetworkDispatcher.Instance.SubmitCheckTribePKValidate(TribeInstID);
            }
        }

    }

    /// <summary>
    /// After OnClickStartBattle, a valid reply starts combat only if the fog already finished, and
    /// an invalid one opens the map. After ReloadTribe it only warns and shows or hides the start
    /// button.
    /// </summary>
    private void OnCheckTribePKValiabelData(int tribe_inst_id, bool valiable) {
        if (m_is_waiting_check_valiable && TribeInstID == tribe_inst_id && m_cur_bind_island_inst_id > 0) {
            m_is_waiting_check_valiable = false;
            m_tribe_pk_valible = valiable;
            if (m_wait_to_start_battle) {
                m_wait_to_start_battle = false;
                if (valiable) {
                    if (!m_wait_fog_finish && m_cur_bind_island_inst_id > 0) {
                        BattleInfo.Instance.BeginCombatIslandTribe(m_cur_bind_island_inst_id);
                    }
                }
                else {
                    if (HomeManager.Instance.UITribeInfoRoot != null) {
                        HomeManager.Instance.UITribeInfoRoot.OnClickMap();
                    }
                }
            }
            else {
                if (!valiable) {
                    CommonNetwork.Instance.BeginWarning(Localization.Get("PKTribeOnline"));
                }
                if (UIBtnStartBattle != null) {
                    UIBtnStartBattle.gameObject.SetActive(valiable);
                }
            }
        }
    }

    /// <summary>
    /// If the server reply already came back valid, combat starts here. Otherwise the reply handler
    /// starts it.
    /// </summary>
    private void OnStartBattleFogFinish() {
        m_wait_fog_finish = false;
        if (m_fog_board != null) {
            m_fog_board.OnBGFinished = null;
        }
        if (!m_wait_to_start_battle && m_tribe_pk_valible && m_cur_bind_island_inst_id > 0) {
            BattleInfo.Instance.BeginCombatIslandTribe(m_cur_bind_island_inst_id);
        }
    }
}
