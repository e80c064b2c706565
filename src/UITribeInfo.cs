/*
 * Drives the tribe status bar: it shows one tribe's money, woods and diamonds, its grade and
 * experience, and the red-number badges on the scene's shortcut buttons. Awake subscribes to a set
 * of static game, network and UI events, and OnDestroy removes that same set. After a battle
 * initializes or a home tribe finishes loading, TribeID is set and Initial rebuilds every widget
 * for that tribe. Resource events only record a start value and a target value; Update then counts
 * the labels from start to target over TotalFloatTime seconds, pulsing a scale tween. Mask events
 * hide the whole bar while a masking dialog is up.
 */
using UnityEngine;
using System.Collections.Generic;
using CroodsLibs;
using static CroodsLibs.LocalData;
using System.Linq;

public class UITribeInfo : MonoBehaviour 
{
    /// <summary>
    /// Raised by SetVisible only when the bar goes from hidden to shown, with this component as the
    /// argument.
    /// </summary>
    public static DgtOnTribeInfoOpened OnTribeInfoOpened;

    /// <summary>
    /// Seconds the resource counters take to run from the old value to the new one. With 1 second
    /// and money going from 100 to 300, Update shows 200 after half a second.
    /// </summary>
    public float TotalFloatTime = 1f;

	/// <summary>
	/// Shown by Initial only for the player's own home tribe, hidden while a task board is open and
	/// shown again when it closes.
	/// </summary>
	public GameObject UIRemindRoot;
    public UILabel UILabelRank;
    public UILabel UILabelGrade;
    public UILabel UILabelExp;
    public UISprite UISpriteExpCycle;
    public UISlider UISliderExp;
    public UISprite UISpriteIconMoney;
	public UISprite UISpriteIconWoods;
	public UISprite UISpriteIconDiamond;
	public UILabel UILabelMoney;
	public UILabel UILabelDiamond;
	public UILabel UILabelSoul;
    public UILabel UILabelMoneyMax;
    public UILabel UILabelWoodsMax;
	public UISlider UISliderMoney;
	public UISlider UISliderDiamond;
	public UISlider UISliderWoods;
	public UILabel UILabelWoods;
	public UILabel UILabelRocks;
	public UILabel UILabelDNA;
	public UIButton UIBtnPlusMoney;
	public UIButton UIBtnPlusWoods;
	public UIButton UIBtnPlusDiamond;
	public UIButton UIBtnPlusGrade;
    public UIButton UIBtnMessage;
    public UIButton UIBtnPK;
    public UIButton UIBtnMap;
    public UIButton UIBtnMission;
    public UIButton UIBtnOrder;
    public UIButton UIBtnWarrior;
    public UIButton UIBtnBackToHome;
    public UIButton UIBtnStore;
    public UIButton UIBtnHeroHome;
    public UIButton UIBtnGiftcard;
	/// <summary>
	/// Badge counters; each is refreshed by its own handler below and by Initial.
	/// </summary>
	public UINums UINumsPK;
	public UINums UINumsHero;
	public UINums UINumsMission;
	public UINums UINumsStore;
	public UINums UINumsWarrior;
	public UINums UINumsMap;
	public UINums UINumsOrder;
    public UINums UINumsRank;

    public UIProcessBar UIProcessExp;

    [HideInInspector]
    public int TribeID;
    /// <summary>
    /// Looked up again on every access, so it is null until TribeInfo knows the tribe for TribeID;
    /// Initial and Update return early in that case.
    /// </summary>
    public TribeInst MyTribe
    {
        get
        {
            return TribeInfo.Instance.GetTribeInst(TribeID);
        }
    }

	public TweenScale TweenScaleMoney;
	public TweenScale TweenScaleWoods;
	public TweenScale TweenScaleDiamond;

    /// <summary>
    /// Per-resource counter state: start is the value shown when the latest change arrived, target
    /// is the tribe's real value, and current is the value now on screen.
    /// </summary>
    private int m_start_money;
    private int m_start_woods;
	private int m_start_diamond;

	private int m_tar_money;
	private int m_tar_woods;
	private int m_tar_diamond;

	private int m_cur_money;
	private int m_cur_woods;
	private int m_cur_diamond;

    private UIFogBoard m_fog_board;
    /// <summary>
    /// Holds 0 or 1, because UpdateBtnMapNums stops counting at the first valid task.
    /// </summary>
    private int m_cur_valid_task_count = 0;

    /// <summary>
    /// -1 while no counter animation runs; otherwise the seconds elapsed since the last resource
    /// change.
    /// </summary>
    private float m_float_tick_time;
    /// <summary>
    /// Starts true in Start so that SetVisible only reacts to a real change of state.
    /// </summary>
    private bool m_cur_visible;

    public UISprite Money2ButtonShow;
    public TweenPosition Money2ButtonHide;
    public List<UISprite> Money2IconList;
    public List<UILabel> Money2ValueList;

    /// <summary>
    /// True while the second currency strip is slid open; a drag-control click collapses it.
    /// </summary>
    private bool moneyShowState;

    public UILabel UILabelTribeName;

    /// <summary>
    /// OnClickTipsGrade opens the tips popup only while this is null; this class assigns it only
    /// there.
    /// </summary>
    private UITribeTips m_tribe_tips;

    /// <summary>
    /// Main-task IDs whose island data was requested in InitialTaskDatas; the map button badge is
    /// computed once this list empties.
    /// </summary>
    private List<int> m_wait_update_island_list = new List<int>();

	/// <summary>
	/// Each subscription here has a matching removal in OnDestroy, and the two lists must stay in
	/// step, since the events are static and keep a handler's component reachable.
	/// </summary>
	void Awake()
	{
        BuildingInfo.OnBuildingUpgrade += OnBuildingUpgrade;
        Common.OnShowMask += OnShowMask;
        Building.OnBuildingFinishBuild += OnBuildingFinishBuild;
        OrderManager.OnOrderListUpdate += OnOrderListUpdate;
        OrderManager.OnOrderAchieveStatusChange += OnOrderAchieveStatusChange;

        BattleManager.OnBattleInitialized += OnBattleInitialized;
        HomeManager.OnHomeLoadTribeFinish += OnHomeLoadTribeFinish;

        MissionManager.OnMissionListUpdate += OnMissionListUpdate;
        MissionBase.OnMissionAchieved += OnMissionAchieved;
        MissionBase.OnMissionFinished += OnMissionFinished;

        TribeInfo.OnTribeMoneyAdd += OnTribeMoneyAdd;
        TribeInfo.OnTribeWoodsAdd += OnTribeWoodsAdd;
        TribeInfo.OnTribeMoneyUse += OnTribeMoneyUse;
        TribeInfo.OnTribeWoodsUse += OnTribeWoodsUse;
        TribeInfo.OnTribeDiamondAdd += OnTribeDiamondAdd;
        TribeInfo.OnTribeDiamondUse += OnTribeDiamondUse;
        TribeInst.OnTribeInstAddExp += OnTribeInstAddExp;
        TribeInst.OnTribeInstUpgrade += OnTribeInstUpgrade;
        TribeInst.OnTribeInstUpdate += OnTribeInstUpdate;
        TribeInst.OnChildTribeAdded += OnChildTribeAdded;
        TribeInst.OnTribeNameChange += OnTribeNameChange;
        TribeInst.OnTribeInstRefreshBattleTasks += OnTribeInstRefreshBattleTasks;
        AvatarInfo.OnAvatarInstStartUpgrading += OnAvatarInstStartUpgrading;
        AvatarInfo.OnAvatarInstUpgrade += OnAvatarInstUpgrade;

        // Network handlers are only attached when the dispatcher already exists when this
        // component wakes.
        if (NetworkDispatcher.Instance != null)
        {
            NetworkDispatcher.Instance.OnRefreshEnermyTribeData += OnRefreshEnermyTribeData;
            NetworkDispatcher.Instance.OnGetIslandsByTribeData += OnGetIslandsByTribeData;
            NetworkDispatcher.Instance.OnGetRankRewardData += OnGetRankRewardData;
            NetworkDispatcher.Instance.OnGetTribeInstData += OnGetTribeInstData;
            NetworkDispatcher.Instance.OnGetCurMissionInstListData += OnGetCurMissionInstListData;
        }

        UITaskBoard.OnTaskBoardOpened += OnTaskBoardOpened;
        UITaskBoard.OnTaskBoardClosed += OnTaskBoardClosed;
        UIMainStore.OnStoreUpdate += OnStoreUpdate;
        UIManager.OnUIManagerInitialized += OnUIManagerInitialized;
        UITabPanelBase.OnUITabPanelBaseUpdated += OnUITabPanelBaseUpdated;
        DragController.OnDragControlClick += OnDragControlClick;

        // SetDiamond updates only the label, so the diamond slider stays at this value.
        if (UISliderDiamond != null)
        {
            UISliderDiamond.value = 0f;
        }

        // Update starts a resource tween only when it is disabled, so all three must begin
        // disabled or the first change would not pulse.
        if (TweenScaleMoney != null)
        {
            TweenScaleMoney.enabled=false;
        }

        if (TweenScaleWoods != null)
        {
            TweenScaleWoods.enabled=false;
        }

        if (TweenScaleDiamond != null)
        {
            TweenScaleDiamond.enabled=false;
        }
	}

    /// <summary>
    /// Mirrors Awake; a handler left attached here would still be called on a destroyed component.
    /// </summary>
    void OnDestroy()
    {
        BuildingInfo.OnBuildingUpgrade -= OnBuildingUpgrade;
        Common.OnShowMask -= OnShowMask;
        Building.OnBuildingFinishBuild -= OnBuildingFinishBuild;
        OrderManager.OnOrderListUpdate -= OnOrderListUpdate;
        OrderManager.OnOrderAchieveStatusChange -= OnOrderAchieveStatusChange;

        BattleManager.OnBattleInitialized -= OnBattleInitialized;
        HomeManager.OnHomeLoadTribeFinish -= OnHomeLoadTribeFinish;

        MissionManager.OnMissionListUpdate -= OnMissionListUpdate;
        MissionBase.OnMissionAchieved -= OnMissionAchieved;
        MissionBase.OnMissionFinished -= OnMissionFinished;

        TribeInfo.OnTribeMoneyAdd -= OnTribeMoneyAdd;
        TribeInfo.OnTribeWoodsAdd -= OnTribeWoodsAdd;
        TribeInfo.OnTribeMoneyUse -= OnTribeMoneyUse;
        TribeInfo.OnTribeWoodsUse -= OnTribeWoodsUse;
        TribeInfo.OnTribeDiamondAdd -= OnTribeDiamondAdd;
        TribeInfo.OnTribeDiamondUse -= OnTribeDiamondUse;
        TribeInst.OnTribeInstAddExp -= OnTribeInstAddExp;
        TribeInst.OnTribeInstUpgrade -= OnTribeInstUpgrade;
        TribeInst.OnTribeInstUpdate -= OnTribeInstUpdate;
        TribeInst.OnChildTribeAdded -= OnChildTribeAdded;
        TribeInst.OnTribeNameChange -= OnTribeNameChange;
        TribeInst.OnTribeInstRefreshBattleTasks -= OnTribeInstRefreshBattleTasks;
        AvatarInfo.OnAvatarInstStartUpgrading -= OnAvatarInstStartUpgrading;
        AvatarInfo.OnAvatarInstUpgrade -= OnAvatarInstUpgrade;

        if (NetworkDispatcher.Instance != null)
        {
            NetworkDispatcher.Instance.OnRefreshEnermyTribeData -= OnRefreshEnermyTribeData;
            NetworkDispatcher.Instance.OnGetIslandsByTribeData -= OnGetIslandsByTribeData;
            NetworkDispatcher.Instance.OnGetRankRewardData -= OnGetRankRewardData;
            NetworkDispatcher.Instance.OnGetTribeInstData -= OnGetTribeInstData;
            NetworkDispatcher.Instance.OnGetCurMissionInstListData -= OnGetCurMissionInstListData;
        }

        UITaskBoard.OnTaskBoardOpened -= OnTaskBoardOpened;
        UITaskBoard.OnTaskBoardClosed -= OnTaskBoardClosed;
		UIMainStore.OnStoreUpdate -= OnStoreUpdate;
        UIManager.OnUIManagerInitialized -= OnUIManagerInitialized;
        UITabPanelBase.OnUITabPanelBaseUpdated -= OnUITabPanelBaseUpdated;
        DragController.OnDragControlClick -= OnDragControlClick;
    }

	/// <summary>
	/// In a battle scene the money and woods plus buttons are hidden; the diamond plus button is
	/// left as it is.
	/// </summary>
	void Start()
	{
        m_cur_visible = true;

        if (BattleManager.Instance != null)
        {
            if (UIBtnPlusMoney != null)
            {
                UIBtnPlusMoney.gameObject.SetActive(false);
            }

            if (UIBtnPlusWoods != null)
            {
                UIBtnPlusWoods.gameObject.SetActive(false);
            }
        }
	}

    /// <summary>
    /// Rebuilds the bar for MyTribe. The resource targets are read first and then copied into the
    /// current values, so the labels jump straight to the real values instead of counting up.
    /// </summary>
    public void Initial()
    {
        if (MyTribe == null)
        {
            return;
        }

        UpdateTribeInfo();

        UpdateTribeMoney();
        UpdateTribeGrade(MyTribe);

        

		// Copying target into current here is what keeps the HUD from animating from zero when it
		// opens.
		m_cur_money = m_tar_money;
		m_cur_woods = m_tar_woods;
		m_cur_diamond = m_tar_diamond;

		SetMoney(m_cur_money);
		SetWoods(m_cur_woods);
        SetDiamond(m_cur_diamond);

        // Cancels the animation that UpdateTribeMoney just started by setting the tick time to 0.
        m_float_tick_time = -1;

        // When the loaded tribe is not the account's own, home-only buttons are hidden below.
        bool is_my_home_tribe = MyTribe.ID == AccountInfo.TribeInstID;

        if (UIRemindRoot != null)
        {
            UIRemindRoot.SetActive(is_my_home_tribe);
        }

        if (UIBtnMission != null)
        {
            UIBtnMission.gameObject.SetActive(is_my_home_tribe);
        }

        if (UIBtnStore != null)
        {
            UIBtnStore.gameObject.SetActive(is_my_home_tribe);
        }

        if (UIBtnOrder != null)
        {
            // The order button also needs home grade 3 or more; OnBuildingUpgrade turns it on when
            // the home reaches grade 3.
            UIBtnOrder.gameObject.SetActive(is_my_home_tribe && MyTribe.GetHomeGrade() >= 3);
        }

        if (UIBtnHeroHome != null)
        {
            UIBtnHeroHome.gameObject.SetActive(is_my_home_tribe);
        }

        if (UIBtnGiftcard != null)
        {
            UIBtnGiftcard.gameObject.SetActive(is_my_home_tribe);
        }

        if (UILabelTribeName != null)
        {
            UILabelTribeName.text = MyTribe.Name;
        }

		// The warrior button is shown only when a technology building exists; if the lookup
		// returns null, the button and its badge are left unchanged.
		if(UIBtnWarrior!=null){
			Building[] bl = WorldManager.Instance.FindBuildingsByID(CommonManager.Instance.TechnologyProtoID);
			if (bl != null)
			{
				bool btn_active = is_my_home_tribe && bl.Length > 0;
				UIBtnWarrior.gameObject.SetActive(btn_active);
				UpdateWarriorBtnNums();
			}
		}

        if (UIBtnMessage != null)
        {
            UIBtnMessage.gameObject.SetActive(is_my_home_tribe);
        }

        if (UIBtnPK != null)
        {
            // The PK button stays visible on other tribes, but its collider is turned off so it
            // takes no clicks.
            UIBtnPK.gameObject.GetComponent<BoxCollider>().enabled = is_my_home_tribe;
        }

        if (UINumsStore != null && UIManager.Instance!=null && UIManager.Instance.CurUIStore!=null)
        {
            UINumsStore.UpdateNums(UIManager.Instance.CurUIStore.RemainCount);
        }

        if (UINumsPK != null)
        {
            UINumsPK.UpdateNums(MyTribe.RemindDefenseCount);
        }

        if (UILabelRank != null)
        {
            UILabelRank.text = MyTribe.Star.ToString();
        }

        if (UINumsRank != null)
        {
            // The rank badge is a flag: 1 when a rank reward can be collected, 0 otherwise.
            UINumsRank.UpdateNums(MyTribe.CanGetRankReward() ? 1 : 0);
        }

        OnMissionListUpdate();

        if (UIBtnMap != null)
        {
            // Hidden until UpdateBtnMapNums runs, which is after every island request has been
            // answered, or at once when none was sent.
            UIBtnMap.gameObject.SetActive(false);
        }

        InitialTaskDatas();
    }

	/// <summary>
	/// The reward list is not read; the flag is recomputed from MyTribe.
	/// </summary>
	void OnGetRankRewardData(List<StorageInst> reward_list)
	{
		if (UINumsRank != null)
		{
			UINumsRank.UpdateNums(MyTribe.CanGetRankReward() ? 1 : 0);
		}
	}

    /// <summary>
    /// Requests island data for each Island-type main task that MyTribe already has a task instance
    /// for, and only when online. With tasks 5 (island, instance present) and 7 (island, no
    /// instance), only 5 is requested and the map badge waits for its reply. Offline, nothing is
    /// queued and the badge updates right away.
    /// </summary>
    void InitialTaskDatas()
    {
        m_wait_update_island_list.Clear();
        if (LocalDataManager.Instance.DataBank.MainTaskList != null)
        {
            var task_list = LocalDataManager.Instance.DataBank.MainTaskList;
            
            for (int i = 0; i < task_list.Count; ++i)
            {
                var task_data = task_list[i];

                if (task_data.MyTaskType == TaskType.Island
                    && AccountInfo.WorkingOnNetwork)
                {
                    TaskInst task_inst = MyTribe.FindTaskInstByProtoID(task_data.ID);

                    if (task_inst != null)
                    {
                        NetworkDispatcher.Instance.SubmitGetIslandInstByTribeInst(MyTribe.ID, task_data.ID);
                        m_wait_update_island_list.Add(task_data.ID);
                    }
                }
            }
        }

        if(m_wait_update_island_list.Count==0)
        {
            UpdateBtnMapNums();
        }
    }

    /// <summary>
    /// Replies for task IDs that are not queued, or repeated replies, are ignored; the tribe ID of
    /// the reply is not compared. The badge is computed when the last queued ID is removed.
    /// </summary>
    void OnGetIslandsByTribeData(int tribe_inst_id, int task_id, IslandInst[] islands)
    {
        if (m_wait_update_island_list.Count > 0
            && m_wait_update_island_list.Contains(task_id))
        {
            m_wait_update_island_list.Remove(task_id);

            if (m_wait_update_island_list.Count == 0)
            {
                UpdateBtnMapNums();
            }
        }
    }

    /// <summary>
    /// Money changes restart the counter animation and also recount the warrior badge.
    /// </summary>
    void OnTribeMoneyAdd(int tribe_id, int count)
    {
        if (tribe_id == TribeID)
        {
            UpdateTribeMoney();
            UpdateWarriorBtnNums();
        }
    }

    /// <summary>
    /// Woods and diamond changes only restart the counter animation.
    /// </summary>
    void OnTribeWoodsAdd(int tribe_id, int count)
    {
		if (tribe_id == TribeID)
		{
			UpdateTribeMoney();
		}
    }

    void OnTribeMoneyUse(int tribe_id, int count)
    {
        if (tribe_id == TribeID)
        {
            UpdateTribeMoney();
            UpdateWarriorBtnNums();
        }
    }

    void OnTribeWoodsUse(int tribe_id, int count)
    {
		if (tribe_id == TribeID)
		{
			UpdateTribeMoney();
		}
    }

	void OnTribeDiamondAdd(int tribe_id, int count)
	{
		if (tribe_id == TribeID)
		{
			UpdateTribeMoney();
		}
	}

	void OnTribeDiamondUse(int tribe_id, int count)
	{
		if (tribe_id == TribeID)
		{
			UpdateTribeMoney();
		}
	}

    /// <summary>
    /// Refreshes max labels and grade; unlike OnGetTribeInstData it does not restart the resource
    /// counters.
    /// </summary>
    void OnTribeInstUpdate(TribeInst inst)
    {
        if (inst.ID == TribeID)
        {
            UpdateTribeInfo();
            UpdateTribeGrade(inst);
        }
    }

    void OnGetTribeInstData(TribeInst inst)
    {
        if (inst.ID == TribeID)
        {
            UpdateTribeInfo();
            UpdateTribeGrade(inst);
            UpdateTribeMoney();
        }
    }

    /// <summary>
    /// This and the other store, message, mission and order click handlers act only in the home
    /// scene, where HomeManager.Instance exists.
    /// </summary>
    public void OnClickPopGrade()
    {
        if (HomeManager.Instance != null)
        {
            UIManager.Instance.ShowFriendshipBoard();
        }
    }

    public void OnClickStore()
    {       
        if (HomeManager.Instance != null)
        {
            UIManager.Instance.ShowStore(StoreType.None, 0);            
        }
    }

    public void OnClickStoreMoney()
    {      
        if (HomeManager.Instance != null)
        {
            UIManager.Instance.ShowStore(StoreType.Treasure, 4);            
        }
    }

    public void OnClickStoreWoods()
    {        
        if (HomeManager.Instance != null)
        {
            UIManager.Instance.ShowStore(StoreType.Treasure, 5);            
        }
    }

    public void OnClickStoreDiamond()
    {       
        if (HomeManager.Instance != null)
        {
            UIManager.Instance.ShowStore(StoreType.Treasure, 1);            
        }
    }

    /// <summary>
    /// Moves the camera onto the player's home building over 0.5 seconds and then opens it as if
    /// clicked.
    /// </summary>
    public void OnClickPlusGrade()
    {
        if(WorldManager.Instance.MyHome!=null)
        {
            WorldManager.Instance.MoveCameraToTarget(WorldManager.Instance.MyHome, 0f, 0.5f);
            WorldManager.Instance.MyHome.OnClick();
        }
    }

    /// <summary>
    /// While another tribe is on screen, a fog transition plays first and OnFogFinish reloads the
    /// home tribe before opening the map; on the home tribe the map opens directly.
    /// </summary>
    public void OnClickMap()
    {
        if (HomeManager.Instance != null)
        {
            if (HomeManager.Instance.MyTribe.ID != AccountInfo.TribeInstID)
            {
                m_fog_board = Common.Instance.ShowFogBoard(HomeManager.Instance.FogRoot, false);
                if (m_fog_board != null)
                {
                    m_fog_board.AnimatedFillWindow();
                    m_fog_board.OnBGFinished = OnFogFinish;
                }
            }
            else
            {
                UIManager.Instance.ShowMap(MapType.None, 0, true);
            }
        }
    }

    /// <summary>
    /// The callback is cleared first so that it runs only once for this fog board.
    /// </summary>
    void OnFogFinish()
    {
        if (m_fog_board != null)
        {
            m_fog_board.OnBGFinished = null;
        }
        HomeManager.Instance.ReloadTribe(AccountInfo.TribeInstID, 0, false);
        UIManager.Instance.ShowMap(MapType.None, 0, true);
    }

    void OnFadeInMapFinish()
    {
    }

    public void OnClickMessage()
    {
        if (HomeManager.Instance != null)
        {
            UIManager.Instance.ShowMessageList();
        }
    }

    public void OnClickMission()
    {
        if (HomeManager.Instance != null)
        {
            UIManager.Instance.ShowMission(null);
        }
    }

    public void OnClickOrder()
    {
        if (HomeManager.Instance != null)
        {
            UIManager.Instance.ShowOrder();
        }
    }

    public void OnClickBackToHome()
    {
    }

	public void OnClickHeroHome()
	{
		if (HomeManager.Instance != null)
		{
            UIManager.Instance.ShowUIHero(false);            
		}
	}

    /// <summary>
    /// Opens the operation UI of the first technology building found.
    /// </summary>
    public void OnClickWarrior()
    {
        if (HomeManager.Instance != null)
        {
            Building[] bl = WorldManager.Instance.FindBuildingsByID(CommonManager.Instance.TechnologyProtoID);
            if (bl != null && bl.Length > 0)
            {
                bl[0].ShowUIOperation();
            }
        }
    }

    /// <summary>
    /// In battle the bar always follows the account's own tribe.
    /// </summary>
    void OnBattleInitialized()
    {
        TribeID = AccountInfo.TribeInstID;
        Initial();
    }

    /// <summary>
    /// At home the bar follows the tribe WorldManager has loaded, which may be another tribe.
    /// </summary>
    void OnHomeLoadTribeFinish()
    {
        TribeID = WorldManager.Instance.MyTribeInstID;
        Initial();
    }

    /// <summary>
    /// The order badge shows the number of achieved orders.
    /// </summary>
    void OnOrderListUpdate()
    {
        if (UINumsOrder != null)
        {
            UINumsOrder.UpdateNums(OrderManager.Instance.GetTotalAchivedOrderCount());
        }
    }

    void OnOrderAchieveStatusChange(OrderInst order)
    {
        if (UINumsOrder != null)
        {
            UINumsOrder.UpdateNums(OrderManager.Instance.GetTotalAchivedOrderCount());
        }
    }

    /// <summary>
    /// Sets the valid-task flag from the first main task TaskInfo accepts for the account's tribe,
    /// then shows the map button. With one valid task and 2 new combats, the badge reads 3.
    /// </summary>
    void UpdateBtnMapNums()
    {
        m_cur_valid_task_count = 0;
        if (LocalDataManager.Instance.DataBank.MainTaskList != null)
        {
            var task_list = LocalDataManager.Instance.DataBank.MainTaskList;
            for (int i = 0; i < task_list.Count; ++i)
            {
                var task_data = task_list[i];
                if (CroodsLibs.TaskInfo.Instance.ValidTask(AccountInfo.MyTribe.ID, task_data.ID))
                {
                    m_cur_valid_task_count++;
                    break;
                }
            }
        }

        if (UIBtnMap != null)
        {
            UIBtnMap.gameObject.SetActive(true);
        }

        UpdateMapNums();
    }

    /// <summary>
    /// Badge is the valid-task flag plus the tribe's new combat count; it relies on
    /// m_cur_valid_task_count from the last UpdateBtnMapNums.
    /// </summary>
    void UpdateMapNums()
    {
        int combat_count = MyTribe.GetNewCombatCount(true);
        if (UINumsMap != null)
        {
            UINumsMap.UpdateNums(m_cur_valid_task_count + combat_count);
        }
    }

    /// <summary>
    /// Avatar events are matched by the avatar's tribe having MyTribe as its parent, so only child
    /// tribes of the shown tribe count.
    /// </summary>
    void OnAvatarInstStartUpgrading(AvatarInst inst)
    {
        if (inst.MyTribeInst.ParentID == MyTribe.ID)
        {
            UpdateWarriorBtnNums();
        }
    }

    void OnAvatarInstUpgrade(AvatarInst inst)
    {
        if(inst.MyTribeInst != null && inst.MyTribeInst.ParentID == MyTribe.ID)
        {
            UpdateWarriorBtnNums();
        }
    }

    /// <summary>
    /// Counts child tribes whose master avatar passes CheckUpgradeValidate at the grade of the
    /// first technology building, or grade 0 without one. If any avatar is already upgrading, the
    /// badge is 0: with three children, two valid and the third upgrading, it shows 0.
    /// </summary>
    void UpdateWarriorBtnNums()
    {        
        int tech_grade = 0;
        Building[] bl = WorldManager.Instance.FindBuildingsByID(CommonManager.Instance.TechnologyProtoID);
        if (bl != null && bl.Length > 0)
        {
            tech_grade = bl[0].MyInst.Grade;
        }

        int nums = 0;
        for (int i = 0; i < MyTribe.ChildTribeInstList.Count; ++i)
        {
            AvatarInst inst = MyTribe.ChildTribeInstList[i].MasterAvatarInst;
            if (inst != null)
            {
                if (inst.IsUpgrading)
                {
                    nums = 0;
                    break;
                }

                if (inst.CheckUpgradeValidate(false, tech_grade))
                {
                    nums++;
                }
            }
        }

        if (UINumsWarrior != null)
        {
            UINumsWarrior.UpdateNums(nums);
        }
    }

    /// <summary>
    /// This event compares the tribe's TribeInstID, while most handlers compare ID.
    /// </summary>
    void OnTribeInstRefreshBattleTasks(TribeInst tribe_inst, TaskInst[] tasks)
    {
        if (tribe_inst.TribeInstID == MyTribe.ID)
        {
            UpdateMapNums();
        }
    }

    /// <summary>
    /// An enemy refresh for the account's own tribe recounts the whole map badge.
    /// </summary>
    void OnRefreshEnermyTribeData(int tribe_inst_id, int enermy_tribe_id)
    {
        if (tribe_inst_id == AccountInfo.MyTribe.ID)
        {
            UpdateBtnMapNums();
        }
    }

    void OnChildTribeAdded(TribeInst tribe_inst, TribeInst child_inst)
    {
        if (MyTribe != null && tribe_inst.ID == MyTribe.ID)
        {
            UpdateWarriorBtnNums();
        }
    }

    /// <summary>
    /// UpdateTribeGrade ignores tribes other than MyTribe, so no filter is needed here.
    /// </summary>
    void OnTribeInstUpgrade(TribeInst inst, int old_grade, int grade)
    {
        UpdateTribeGrade(inst);
    }

    void OnTribeInstAddExp(TribeInst inst, int add_exp)
    {
        UpdateTribeGrade(inst);
    }

    /// <summary>
    /// With Exp 150 and NeedExp 600, the rate is 0.25 and the label reads "150/600". Without
    /// next-grade data the rate stays 0 and the label shows Exp alone.
    /// </summary>
    void UpdateTribeGrade(TribeInst inst)
    {
        if (MyTribe != null && MyTribe.ID == inst.ID)
        {
            float exp_rate = 0f;
            string exp_str = MyTribe.Exp.ToString();
            TribeGradeExpData tgpd = MyTribe.NextGradeExpData;
            if (tgpd != null)
            {
                exp_rate = (float)MyTribe.Exp / (float)tgpd.NeedExp;
                exp_str = exp_str + "/" + tgpd.NeedExp.ToString();
            }

            if(UILabelExp!=null)
            {
                UILabelExp.text = exp_str;
            }

            if(UISpriteExpCycle!=null)
            {
                UISpriteExpCycle.fillAmount = exp_rate;
            }

            if (UISliderExp != null)
            {
                UISliderExp.value = exp_rate;
            }

            if (UILabelGrade != null)
            {
                UILabelGrade.text = MyTribe.Grade.ToString();
            }
        }
    }

    /// <summary>
    /// Refreshes only the storage capacity labels; current amounts are handled by the counter
    /// animation.
    /// </summary>
    void UpdateTribeInfo()
    {
        if (MyTribe != null)
        {
            if (UILabelMoneyMax != null)
            {
                UILabelMoneyMax.text = Localization.Get("Max") + ": " + MyTribe.MaxMoney;
            }

            if (UILabelWoodsMax != null)
            {
                UILabelWoodsMax.text = Localization.Get("Max") + ": " + MyTribe.MaxWoods;
            }
        }
    }

    /// <summary>
    /// Store and hero badges can only be read once the UI manager has built those panels.
    /// </summary>
    void OnUIManagerInitialized()
    {
        if (UIManager.Instance != null)
        {
            if (UINumsStore != null && UIManager.Instance.CurUIStore != null)
            {
                UINumsStore.UpdateNums(UIManager.Instance.CurUIStore.RemainCount);
            }

            if (UINumsHero != null && UIManager.Instance.CurUIHeroHome != null)
            {
                UINumsHero.UpdateNums(UIManager.Instance.CurUIHeroHome.RemainCount);
            }
        }
    }

    /// <summary>
    /// Only updates from the home panel change the hero badge.
    /// </summary>
    void OnUITabPanelBaseUpdated(UITabPanelBase owner_ui)
    {
        if(owner_ui is UIHome)
        {
            if (UINumsHero != null && UIManager.Instance.CurUIHeroHome != null)
            {
                UINumsHero.UpdateNums(UIManager.Instance.CurUIHeroHome.RemainCount);
            }
        }
    }

    void OnStoreUpdate(UIMainStore store_ui)
    {
        if(UINumsStore!=null)
        {
            UINumsStore.UpdateNums(store_ui.RemainCount);
        }
    }

    /// <summary>
    /// The start value is the value shown now, so a change arriving mid-animation continues from
    /// the screen. If money shows 250 on the way from 100 to 300 and then becomes 500, the new run
    /// goes from 250 to 500.
    /// </summary>
    void UpdateTribeMoney()
    {
		if (MyTribe != null)
		{
			m_start_money = m_cur_money;
			m_start_woods = m_cur_woods;
			m_start_diamond = m_cur_diamond;

			m_tar_money = MyTribe.Money;
			m_tar_woods = MyTribe.Woods;
			m_tar_diamond = MyTribe.Diamond;

            m_float_tick_time = 0;
		}
    }

    /// <summary>
    /// Advances the counters while the tick time is 0 or more. On the frame the rate passes 1,
    /// start is set to target, so each resource takes its else branch, shows the exact target and
    /// stops its tween.
    /// </summary>
    void Update()
    {
        if (MyTribe == null)
        {
            return;
        }

        if (m_float_tick_time >= 0)
        {
            m_float_tick_time += Time.deltaTime;
            float rate = m_float_tick_time / TotalFloatTime;
            if (rate > 1f)
            {
                rate = 1f;
				m_float_tick_time = -1f; //flag tick finish
                m_start_money = m_tar_money;
				m_start_woods = m_tar_woods;
				m_start_diamond = m_tar_diamond;
            }

			// The tween is restarted only when disabled, so it is not reset every frame of a run.
			if (m_tar_money != m_start_money)
            {
				//scale money
				if(TweenScaleMoney != null && TweenScaleMoney.enabled == false)
				{
					TweenScaleMoney.ResetToBeginning();
					TweenScaleMoney.PlayForward();
				}

				// FloorToInt rounds toward lower values in both directions: going from 300 to 100
				// at rate one third gives floor(-66.7) = -67, so 233 is shown.
				m_cur_money = Mathf.FloorToInt((m_tar_money - m_start_money) * rate) + m_start_money;
				SetMoney(m_cur_money);
            }
            else
            {
				//stop money scale
				if(TweenScaleMoney != null)
				{
					TweenScaleMoney.enabled=false;
				}

				SetMoney(m_tar_money);
				m_cur_money = m_tar_money;
            }

			if (m_tar_woods != m_start_woods)
			{
				//scale woods
				if(TweenScaleWoods != null && TweenScaleWoods.enabled == false)
				{
					TweenScaleWoods.ResetToBeginning();
					TweenScaleWoods.PlayForward();
				}

				m_cur_woods = Mathf.FloorToInt((m_tar_woods - m_start_woods) * rate) + m_start_woods;
				SetWoods(m_cur_woods);
			}
			else
			{
				//stop woods scale
				if(TweenScaleWoods != null)
				{
					TweenScaleWoods.enabled=false;
				}

				SetWoods(m_tar_woods);
				m_cur_woods = m_tar_woods;
			}

			if (m_tar_diamond != m_start_diamond)
			{
				//scale diamonds
				if(TweenScaleDiamond != null && TweenScaleDiamond.enabled == false)
				{
					TweenScaleDiamond.ResetToBeginning();
					TweenScaleDiamond.PlayForward();
				}

				m_cur_diamond = Mathf.FloorToInt((m_tar_diamond - m_start_diamond) * rate) + m_start_diamond;
				SetDiamond(m_cur_diamond);
			}
			else
			{
				//stop diamonds scale
				if(TweenScaleDiamond != null)
				{
					TweenScaleDiamond.enabled=false;
				}

				SetDiamond(m_tar_diamond);
				m_cur_diamond = m_tar_diamond;
			}
        }
    }

    /// <summary>
    /// The slider is the share of capacity: 450 of 1000 gives 0.45; with a capacity of 0 the slider
    /// is shown full.
    /// </summary>
    void SetMoney(int nums)
    {
        if (UILabelMoney != null)
        {
            UILabelMoney.text = nums.ToString();
        }

        if (UISliderMoney != null)
        {
			if (MyTribe.MaxMoney != 0)
			{
				UISliderMoney.value = (float)nums / (float)MyTribe.MaxMoney;
			}
			else
			{
				UISliderMoney.value = 1;
			}
        }
    }

    void SetWoods(int nums)
    {
		if (UILabelWoods != null)
		{
			UILabelWoods.text = nums.ToString();
		}

        if (UISliderWoods != null )
		{
			if (MyTribe.MaxWoods != 0)
			{
				UISliderWoods.value = (float)nums / (float)MyTribe.MaxWoods;
			}
			else
			{
				UISliderWoods.value = 1;
			}
		}
    }

	/// <summary>
	/// Diamonds have no capacity, so only the label changes.
	/// </summary>
	void SetDiamond(int nums)
	{
		if (UILabelDiamond != null)
		{
			UILabelDiamond.text = nums.ToString();
		}
	}

    /// <summary>
    /// Acts only on a change of state and raises OnTribeInfoOpened each time the bar becomes
    /// visible.
    /// </summary>
    void SetVisible(bool show)
    {
        if (m_cur_visible != show)
        {
            this.gameObject.SetActive(show);
            m_cur_visible = show;

            if(m_cur_visible && OnTribeInfoOpened!=null)
            {
                OnTribeInfoOpened(this);
            }
        }
    }

    /// <summary>
    /// The bar hides when a mask is shown with a mask or mask dialog object present, and reappears
    /// only when the mask is removed and both objects are gone; otherwise it keeps its state.
    /// </summary>
    void OnShowMask(bool show)
    {
        if (!show && Common.Instance.CurMaskDialogObj ==null && Common.Instance.CurMaskObj ==null)
        {
            SetVisible(true);
        }
        else if (show)
        {
            if (Common.Instance.CurMaskDialogObj != null || Common.Instance.CurMaskObj != null)
            {
                SetVisible(false);
            }
        }
    }

    void OnTaskBoardOpened(UITaskBoard uiboard)
    {
        if (UIRemindRoot != null)
        {
            UIRemindRoot.SetActive(false);
        }


    }

    void OnTaskBoardClosed(UITaskBoard uiboard)
    {
        if (UIRemindRoot != null)
        {
            UIRemindRoot.SetActive(true);
        }


    }

    /// <summary>
    /// Storage upgrades change the max labels, a technology upgrade changes which avatars can
    /// upgrade, and the home reaching exactly grade 3 unlocks the order button that Initial gates
    /// on grade 3 or more.
    /// </summary>
    void OnBuildingUpgrade(BuildingInst inst)
    {
        if (inst.TribeInstID == MyTribe.ID)
        {
            if (inst.ProtoID == CommonManager.Instance.MoneyStoreProtoID || inst.ProtoID == CommonManager.Instance.WoodsStoreProtoID)
            {
                UpdateTribeInfo();
            }
            else if (inst.ProtoID == CommonManager.Instance.TechnologyProtoID)
            {
                UpdateWarriorBtnNums();
            }
            else if (inst.MyType == BuildingType.Home)
            {
                if (inst.Grade == 3 && UIBtnOrder != null && UIBtnOrder.gameObject.activeSelf==false)
                {
                    UIBtnOrder.gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Shows the warrior button when MyTribe's technology building finishes; its badge is not
    /// recounted here.
    /// </summary>
    void OnBuildingFinishBuild(Building building)
    {
        if (building.MyInst.TribeInstID == MyTribe.ID)
        {
            if (building.ProtoID == CommonManager.Instance.TechnologyProtoID)
            {
                if (UIBtnWarrior != null && UIBtnWarrior.gameObject.activeSelf == false)
                {
                    UIBtnWarrior.gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Destroys the tweener whose finish callback is running, found through UITweener.current.
    /// </summary>
    void OnFinishBtnCreate()
    {
        UITweener active = UITweener.current;
        if (active != null)
        {
            Destroy(active);
        }
    }

    void OnMissionListUpdate()
    {
        UpdateMissionAchievedNums();
    }

    /// <summary>
    /// Counts current missions whose step is Achieve, meaning completed but not yet turned in.
    /// </summary>
    void UpdateMissionAchievedNums()
    {
        if (UINumsMission != null && MissionManager.Instance != null)
        {
            int nums = 0;
            for (int i = 0; i < MissionManager.Instance.CurMissionList.size; ++i)
            {
                MissionBase mission = MissionManager.Instance.CurMissionList[i];
                if (mission.MyInst.MyStep == MissionStep.Achieve)
                {
                    nums++;
                }
            }

            UINumsMission.UpdateNums(nums);
        }
    }

    void OnMissionAchieved(MissionBase mission)
    {
        UpdateMissionAchievedNums();        
    }

    void OnMissionFinished(MissionBase mission)
    {
        UpdateMissionAchievedNums();
    }

    /// <summary>
    /// Mission lists for other tribes are ignored.
    /// </summary>
    void OnGetCurMissionInstListData(int tribe_inst_id, List<MissionInst> mission_list)
    {
        if (tribe_inst_id == MyTribe.ID)
        {
            UpdateMissionAchievedNums();
        }
    }

    /// <summary>
    /// Slides the second currency strip from x 35 to x -585 and hides the open button. Icons and
    /// counts are filled only when the label list has one entry per DNA product; each count is that
    /// product's amount in the account tribe, the last match winning, or 0 when absent.
    /// </summary>
    public void Show2ndMoney()
    {
        Money2ButtonShow.gameObject.SetActive(false);
        Money2ButtonHide.from = new Vector3(35, 0, 0);
        Money2ButtonHide.to = new Vector3(-585, 0, 0);
        Money2ButtonHide.PlayForward();

        // init dna data
        ProductData[] dna_data = LocalDataManager.Instance.DataBank.GetDNAProducts();

        if (Money2ValueList.Count == dna_data.Length)
        {
            for (int i = 0; i < Money2ValueList.Count; ++i)
            {
                Money2IconList[i].spriteName = dna_data[i].Icon;

                int nums = 0;
                for (int j = 0; j < AccountInfo.MyTribe.ProductList.Count; ++j)
                {
                    if (AccountInfo.MyTribe.ProductList[j].ProductID == dna_data[i].ProductID)
                    {
                        nums = AccountInfo.MyTribe.ProductList[j].Count;
                    }
                }

                Money2ValueList[i].text = nums.ToString();
            }
        }

        moneyShowState = true;
    }

    /// <summary>
    /// The finish callback is added as one-shot, so the open button reappears once per hide.
    /// </summary>
    public void Hide2ndMoney()
    {
        Money2ButtonHide.PlayReverse();
        EventDelegate.Add(Money2ButtonHide.onFinished, OnHide2ndMoneyFinish, true);
        moneyShowState = false;
    }

    void OnHide2ndMoneyFinish()
    {
        Money2ButtonShow.gameObject.SetActive(true);
    }

    /// <summary>
    /// Any drag-control click collapses the open strip.
    /// </summary>
    void OnDragControlClick(GameObject obj)
    {
        if (moneyShowState)
        {
            Hide2ndMoney();
        }
    }

    /// <summary>
    /// Opens the rename dialog only when Common confirms the current tribe is the player's own.
    /// </summary>
    public void ChangeTribeName()
    {
        if (!Common.Instance.CheckCurrentMyTribe())
        {
            return;
        }

        UIManager.Instance.ShowChangeTribeName(true);
    }

    public void OnClickBtnPK()
    {
        if (UIBtnPK != null)
        {
            UIManager.Instance.ShowUITips(UIBtnPK.gameObject, Localization.Get("TipsPK"));
        }
    }

    /// <summary>
    /// Opens the account tribe's tips anchored on the grade label, and only when no tips popup is
    /// stored yet.
    /// </summary>
    public void OnClickTipsGrade()
    {
        if (UILabelRank != null && m_tribe_tips == null)
        {
            m_tribe_tips = Common.Instance.ShowPopTribeTips(AccountInfo.MyTribe, UILabelGrade.gameObject);
        }
    }

    public void OnClickRank()
    {
        UIManager.Instance.ShowUIRankBoard();
    }

    public void OnClickOption()
    {
        UIManager.Instance.ShowUIOption();
    }

    void OnTribeNameChange(TribeInst inst)
    {
        if (inst.ID == MyTribe.ID)
        {
            if (UILabelTribeName != null)
            {
                UILabelTribeName.text = MyTribe.Name;
            }
        }
    }

    /// <summary>
    /// The clicked button's sprite name selects the tips: "Money" shows money tips and any other
    /// name shows woods tips.
    /// </summary>
    public void OnClickMoneyIcon()
    {
        GameObject obj = UIButton.current.gameObject;

        UISprite sprite = obj.GetComponent<UISprite>();

        if (sprite.spriteName == "Money")
        {
            Common.Instance.ShowPopMoneyTips(obj, MyTribe, ProductType.Money);
        }
        else
        {
            Common.Instance.ShowPopMoneyTips(obj, MyTribe, ProductType.Woods);
        }
    }

    public void OnClickGiftCard()
    {
       InputDlg dlg = UIManager.Instance.CreateInputDialog(Localization.Get("PleaseInputGiftCard"), string.Empty, 8, 8);
       dlg.OnDlgInput = OnDlgGiftCardInput;
    }

    /// <summary>
    /// The entered code is sent only while working online; offline input is dropped.
    /// </summary>
    void OnDlgGiftCardInput(string giftCard)
    {
        if (AccountInfo.WorkingOnNetwork)
        {
            NetworkDispatcher.Instance.SubmitTribeUseGiftCard(AccountInfo.MyTribe.TribeInstID, giftCard); 
        }
    }

    /// <summary>
    /// Signature of OnTribeInfoOpened; the argument is the bar that became visible.
    /// </summary>
    public delegate void DgtOnTribeInfoOpened(UITribeInfo ui);

}
