/*
 * Acts as the single scene-wide entry point that opens, reuses, replaces and closes the game's UI
 * windows, each built from an Inspector-assigned prefab under the shared UI layer from Common.
 * Most windows are tracked in a private field: some Show methods create the window once and then
 * hand back the same object, while others destroy the previous one and build a fresh one. Several
 * windows share a single field, so opening one of them closes the other. Panels that register
 * themselves through AddUI are kept in UIObjList, and ShowStore closes all of them before the
 * store appears. Awake must run before Initialize, which pre-builds the hero and store windows and
 * then fires OnUIManagerInitialized.
 */
using UnityEngine;
using System.Collections.Generic;
using CroodsLibs;
using static CroodsLibs.LocalData;


public class UIManager : MonoBehaviour 
{
	//UIManager
	public static DgtOnUIManagerInitialized OnUIManagerInitialized;

	/// <summary>
	/// Set by the first UIManager to run Awake; a later instance neither replaces it nor gets its
	/// own UIObjList.
	/// </summary>
	public static UIManager Instance;

	public delegate void DgtOnUIManagerInitialized();

	//prefab
	public GameObject PrefabUITips;
	public GameObject PrefabConfirmDlg;
	public GameObject PrefabConfirmDlg2Btn;
	public GameObject PrefabConfirmDlgTrade;
	public GameObject PrefabInputDlg;
	public GameObject PrefabUIDiamondInstead;
	public GameObject PrefabUINotEnoughDNA;
	public GameObject PrefabUIWorkersBusy;
	public GameObject PrefabUIProductInfo;
	public GameObject PrefabUIOrderInfo;
	public GameObject PrefabUIAvatarIcon;
	public GameObject PrefabUIGetReward;
	public GameObject PrefabUIGetRewardMission;
	public GameObject PrefabUIRankBoard;
	public GameObject PrefabUIMessageList;
	public GameObject PrefabUIMission;
	public GameObject PrefabUIOrder;
	public GameObject PrefabUIHero;
	public GameObject PrefabUIStore;
	public GameObject PrefabUIMap;
	public GameObject PrefabUIFactory;
	public GameObject PrefabUIWarrior;
	public GameObject PrefabUITechnology;
	public GameObject PrefabUIBossUpMain;
	public GameObject PrefabUIWarriorUpMain;
	public GameObject PrefabUIWarriorUpgrade;
	public GameObject PrefabUIWarriorUpInfo;
	public GameObject PrefabUIBossUpInfo;
	public GameObject PrefabUIWarehouse;
	public GameObject PrefabUIBoss;
	public GameObject PrefabUIMakeups;
	public GameObject PrefabUIFriendshipBoard;
	public GameObject PrefabUIOption;
	public GameObject PrefabGatherProductItem;
	public GameObject PrefabPopPriceItem;

	public GameObject PrefabUIInBuild;
	public GameObject PrefabUIBuildingUpgrading;
	public GameObject PrefabUIBuildingInWork;
	public GameObject PrefabUIBuildingMove;
	public GameObject PrefabUIBuildingPopMenu;
	public GameObject PrefabUIBuildingInfo;
	public GameObject PrefabUIBuildingInfoUpgrade;

	/// <summary>
	/// Each field below holds the window currently open for its slot; a Show method that sees a
	/// non-null field reuses, refreshes or replaces that window instead of stacking another copy.
	/// </summary>
	private UIBuilding m_cur_building_move_obj;
	private UITaskBoard m_cur_task_board;
	private UIMissionBoard m_cur_mission_board;
	private GameObject m_cur_warrior_obj;
	private UIBuilding m_cur_buildingpop_obj;
	/// <summary>
	/// Shared by ShowBuildingInfo and ShowBuildingInfoUpgrqade, so only one building info panel of
	/// either kind exists at a time.
	/// </summary>
	private GameObject m_cur_info_obj;
	private UIMainStore m_cur_store;
	private UIHome m_cur_ui_hero;
	/// <summary>
	/// Shared by CreateDiamondInstead and CreateNotEnoughDNA, so opening either destroys whichever
	/// of the two was open.
	/// </summary>
	private GameObject m_cur_diamond_obj;
	private GameObject m_cur_factory_obj;
	private GameObject m_cur_warehouse_obj;
	private GameObject m_cur_order_obj;
	private GameObject m_cur_workers_busy_obj;
	private GameObject m_cur_productinfo_obj;
	private GameObject m_cur_orderinfo_obj;
	private GameObject m_cur_boss_obj;
	
	[HideInInspector]
	public BetterList<UIGameBehavier> UIObjList;

	/// <summary>
	/// One slot for all three confirm dialog variants; each CreateConfirmDialog destroys the
	/// previous dialog first.
	/// </summary>
	private GameObject m_cur_confirm_obj;
	
	private UITechnology m_cur_technology;
	
	/// <summary>
	/// Shared by ShowWarriorUpMain and ShowBossUpMain; while it holds either window, both methods
	/// return it and create nothing.
	/// </summary>
	private UIWarriorUpMain m_warrior_up_main;

	/// <summary>
	/// Shared by both ShowWarriorUpgrade overloads, so only one upgrade window of either prefab is
	/// tracked.
	/// </summary>
	private UIWarriorUpgrade m_warrior_upgrde;

	private UIBuildingMakeups m_cur_building_makeups;

	private UIGetReward m_cur_ui_getreward;

	private UICombatList m_cur_combat_list;

	private GameObject m_cur_tips_obj;

	private UIFriendshipBoard m_friend_board;

	private GameObject m_ui_option_obj;

	private GameObject m_ui_rank_board;

	public UITaskBoard CurTaskBoard
	{
		get
		{
			return m_cur_task_board;
		}
	}

	public UIMissionBoard CurMissionBoard
	{
		get
		{
			return m_cur_mission_board;
		}
	}

	public UIMainStore CurUIStore
	{
		get
		{
			return m_cur_store;
		}
	}

	public UIHome CurUIHeroHome
	{
		get
		{
			return m_cur_ui_hero;
		}
	}

	void Awake()
	{
		// Only the first instance claims the singleton and builds the UI registry.
		if (UIManager.Instance == null)
		{
			UIManager.Instance = this;
			UIObjList = new BetterList<UIGameBehavier>();
		}
	}

	/// <summary>
	/// Needs UIObjList from Awake, because ShowStore calls ClearUIs on it.
	/// </summary>
	public void Initialize()
	{
		Common.DebugLog(LogLevel.Log, "Start UIManager Initialize. ");

		// Builds the hero window with for_cache true and closes it at once; the field keeps the
		// object, so later ShowUIHero calls refresh it instead of instantiating again.
		ShowUIHero(true);
		if (m_cur_ui_hero != null)
		{
			m_cur_ui_hero.CloseUI();
		}

		// Pre-builds the store the same way; CloseUI(false) hides it while m_cur_store stays set
		// for reuse by later ShowStore calls.
		ShowStore(StoreType.None, 0);
		if (m_cur_store != null)
		{
			m_cur_store.CloseUI(false);
		}

		if (UIManager.OnUIManagerInitialized != null)
		{
			OnUIManagerInitialized();
		}
		Common.DebugLog(LogLevel.Log, "Finish UIManager Initialize. ");
	}

	/// <summary>
	/// Closes only the registered panels whose IsOpened is true; closed ones stay in the list.
	/// </summary>
	public void ClearUIs()
	{
		for (int i = 0; i < UIObjList.size; ++i)
		{
			if (UIObjList[i].IsOpened)
			{
				UIObjList[i].CloseUI();
			}
		}
	}

	/// <summary>
	/// Adds a panel only once, so a duplicate call leaves the list unchanged.
	/// </summary>
	public void AddUI(UIGameBehavier obj)
	{
		if (!UIObjList.Contains(obj))
		{
			UIObjList.Add(obj);
		}
	}

	public void RemoveUI(UIGameBehavier obj)
	{
		if (UIObjList.Contains(obj))
		{
			UIObjList.Remove(obj);
		}
	}

	/// <summary>
	/// Instantiates a prefab under the common UI layer, the same call each Show method makes
	/// inline.
	/// </summary>
	GameObject CreateUIObject(GameObject prefab)
	{
		GameObject new_obj = Common.CreateObject(prefab, Common.Instance.UILayer);
		return new_obj;
	}

	/// <summary>
	/// Replaces any existing move panel, binds the new one to the building and points the camera at
	/// it.
	/// </summary>
	public void ShowBuildingMove(Building bulding)
	{
		if (this.PrefabUIBuildingMove != null)
		{
			CloseBuildingMove();
			
			GameObject uiObj = Common.CreateObject(this.PrefabUIBuildingMove, Common.Instance.UILayer);
			m_cur_building_move_obj = uiObj.GetComponent<UIBuilding>();
			m_cur_building_move_obj.Create(bulding);

			WorldManager.Instance.MoveCameraToTarget(bulding, 0.0f,1);
		}
	}

	public void CloseBuildingMove()
	{
		if (m_cur_building_move_obj != null)
		{
			m_cur_building_move_obj.CloseUI();
		}
		m_cur_building_move_obj = null;
	}

	/// <summary>
	/// When the prefab is missing, nothing is closed and the method returns whatever pop menu was
	/// already open, which may be null.
	/// </summary>
	public UIBuilding ShowBuildingPopMenu(Building bulding)
	{
		if (this.PrefabUIBuildingPopMenu != null)
		{
			CloseBuildingPopMenu();

			GameObject uiObj = Common.CreateObject(this.PrefabUIBuildingPopMenu, Common.Instance.UILayer);
			m_cur_buildingpop_obj = uiObj.GetComponent<UIBuilding>();
			m_cur_buildingpop_obj.Create(bulding);

			// The camera is unbound before moving it to the building.
			WorldManager.Instance.StopBindingCamera();
			WorldManager.Instance.MoveCameraToTarget(bulding,0.0f,1);
		}
		return m_cur_buildingpop_obj;
	}

	public void CloseBuildingPopMenu()
	{
		if (m_cur_buildingpop_obj != null)
		{
			m_cur_buildingpop_obj.CloseUI();
			m_cur_buildingpop_obj = null;
		}
	}

	/// <summary>
	/// Destroys the previous info panel, then builds the upgrade variant; the true passed to Create
	/// separates it from ShowBuildingInfo, which passes false.
	/// </summary>
	public void ShowBuildingInfoUpgrqade(Building bulding)
	{
		if (m_cur_info_obj != null)
		{
			GameObject.Destroy(m_cur_info_obj);
		}
		if (this.PrefabUIBuildingInfoUpgrade != null)
		{
			m_cur_info_obj = Common.CreateObject(this.PrefabUIBuildingInfoUpgrade, Common.Instance.UILayer);
			UIBuildingInfo ui = m_cur_info_obj.GetComponent<UIBuildingInfo>();
			ui.Create(bulding, true);
		}
	}

	public void ShowBuildingInfo(Building bulding)
	{
		if (m_cur_info_obj != null)
		{
			GameObject.Destroy(m_cur_info_obj);
		}
		if (this.PrefabUIBuildingInfo != null)
		{
			m_cur_info_obj = Common.CreateObject(this.PrefabUIBuildingInfo, Common.Instance.UILayer);
			UIBuildingInfo ui = m_cur_info_obj.GetComponent<UIBuildingInfo>();
			ui.Create(bulding, false);
		}
	}

	//======================================================================================= UI CreateWindow

	public ConfirmDlg ShowDiamondNotEnoughDialog()
	{
		ConfirmDlg dlg = CreateConfirmDialog(Localization.Get("NotEnoughDiamond"), Localization.Get("OpenStoreToBuyDiamond"), Localization.Get("GoToStore"), null);
		dlg.OnDlgConfirm += new ConfirmDlg.DgtOnDlgConfirm(OnDlgConfirmStoreDiamond);
		return dlg;
	}

	/// <summary>
	/// Opens the Treasure store with arg 1 only when the player confirmed and a HomeManager exists;
	/// a cancel does nothing.
	/// </summary>
	void OnDlgConfirmStoreDiamond(bool confirm)
	{
		if (confirm && HomeManager.Instance != null)
		{
			Instance.ShowStore(StoreType.Treasure, 1);
		}
	}

	public void CloseConfirmDialog()
	{
		if (this.m_cur_confirm_obj != null)
		{
			GameObject.Destroy(this.m_cur_confirm_obj);
		}
		this.m_cur_confirm_obj = null;
	}

	/// <summary>
	/// One-button variant built from PrefabConfirmDlg; returns null when that prefab is missing.
	/// </summary>
	public ConfirmDlg CreateConfirmDialog(string title, string tips, string btn_text, Dictionary<int,int> products = null)
	{
		CloseConfirmDialog();
		ConfirmDlg dlg = null;
		if (this.PrefabConfirmDlg != null)
		{
			this.m_cur_confirm_obj = Common.CreateObject(this.PrefabConfirmDlg, Common.Instance.UILayer);
			dlg = this.m_cur_confirm_obj.GetComponent<ConfirmDlg>();
			dlg.Create(title, tips, btn_text, products);
		}
		return dlg;
	}

	/// <summary>
	/// Two-button variant built from PrefabConfirmDlg2Btn; it adds an icon name and a second button
	/// label.
	/// </summary>
	public ConfirmDlg CreateConfirmDialog(string title, string tips, string icon_name, string btn_text, string btnNo_text, Dictionary<int,int> products = null)
	{
		CloseConfirmDialog();
		ConfirmDlg dlg = null;
		if (this.PrefabConfirmDlg2Btn != null)
		{
			this.m_cur_confirm_obj = Common.CreateObject(this.PrefabConfirmDlg2Btn, Common.Instance.UILayer);
			dlg = this.m_cur_confirm_obj.GetComponent<ConfirmDlg>();
			dlg.Create(title, tips, icon_name, btn_text, btnNo_text, products);
		}

		return dlg;
	}

	/// <summary>
	/// Trade variant built from PrefabConfirmDlgTrade; here products and rewards are required and
	/// both go to the dialog.
	/// </summary>
	public ConfirmDlg CreateConfirmDialog(string title, string tips, string btn_text, string btnNo_text, Dictionary<int,int> products, Dictionary<int,int> rewards)
	{
		CloseConfirmDialog();
		ConfirmDlg dlg = null;
		if (this.PrefabConfirmDlgTrade != null)
		{
			this.m_cur_confirm_obj = Common.CreateObject(this.PrefabConfirmDlgTrade, Common.Instance.UILayer);
			dlg = this.m_cur_confirm_obj.GetComponent<ConfirmDlg>();
			dlg.Create(title, tips, btn_text, btnNo_text, products, rewards);
		}
		return dlg;
	}

	/// <summary>
	/// Input dialogs are not tracked in a field, so each call adds another one without closing
	/// earlier ones.
	/// </summary>
	public InputDlg CreateInputDialog(string tips, string defaultText, int inputLimit, int minChar)
	{
		InputDlg dlg = null;
		if (this.PrefabInputDlg != null)
		{
			GameObject objDlg = Common.CreateObject(this.PrefabInputDlg, Common.Instance.UILayer);
			dlg = objDlg.GetComponent<InputDlg>();
			dlg.Create(tips, defaultText, inputLimit, minChar);
		}
		return dlg;
	}

	public UIDiamondInstead CreateDiamondInstead(GameBehaviour owner, ProductData pdata)
	{
		if (m_cur_diamond_obj != null)
		{
			GameObject.Destroy(m_cur_diamond_obj);
			m_cur_diamond_obj = null;
		}

		UIDiamondInstead dlg = null;
		if (this.PrefabUIDiamondInstead != null)
		{
			m_cur_diamond_obj = Common.CreateObject(this.PrefabUIDiamondInstead, Common.Instance.UILayer);
			dlg = m_cur_diamond_obj.GetComponent<UIDiamondInstead>();
			dlg.Create(owner, pdata);
		}
		return dlg;
	}

	/// <summary>
	/// The UINotEnoughDNA component is stored in a UIDiamondInstead variable, so that type must be
	/// assignable to UIDiamondInstead.
	/// </summary>
	public UIDiamondInstead CreateNotEnoughDNA(GameBehaviour owner, ProductData pdata)
	{
		if (m_cur_diamond_obj != null)
		{
			GameObject.Destroy(m_cur_diamond_obj);
			m_cur_diamond_obj = null;
		}

		UIDiamondInstead dlg = null;
		if (this.PrefabUINotEnoughDNA != null)
		{
			m_cur_diamond_obj = Common.CreateObject(this.PrefabUINotEnoughDNA, Common.Instance.UILayer);
			dlg = m_cur_diamond_obj.GetComponent<UINotEnoughDNA>();
			dlg.Create(owner, pdata);
		}
		return dlg;
	}

	public UIWorkersBusy CreateWorkersBusy(Building busy_building)
	{
		if (m_cur_workers_busy_obj != null)
		{
			GameObject.Destroy(m_cur_workers_busy_obj);
			m_cur_workers_busy_obj = null;
		}
		
		UIWorkersBusy dlg = null;
		if (this.PrefabUIWorkersBusy != null)
		{
			m_cur_workers_busy_obj = Common.CreateObject(this.PrefabUIWorkersBusy, Common.Instance.UILayer);
			dlg = m_cur_workers_busy_obj.GetComponent<UIWorkersBusy>();
			dlg.Create(busy_building);
		}
		return dlg;
	}

	/// <summary>
	/// Builds the hero window only when none exists; otherwise Refresh is called and for_cache is
	/// ignored. The home comes from WorldManager's MyHome.
	/// </summary>
	public UIHome ShowUIHero(bool for_cache)
	{
		if (this.PrefabUIHero != null && m_cur_ui_hero == null)
		{
			GameObject uiObj = Common.CreateObject(PrefabUIHero, Common.Instance.UILayer);
			m_cur_ui_hero = uiObj.GetComponent<UIHome>();
			m_cur_ui_hero.Create(WorldManager.Instance.MyHome, for_cache);
		}
		else if (m_cur_ui_hero != null)
		{
			m_cur_ui_hero.Refresh();
		}
		return m_cur_ui_hero;
	}

	/// <summary>
	/// Closes every open registered panel first, so the store is the only one of them left visible.
	/// </summary>
	public UIMainStore ShowStore(StoreType stype, int arg)
	{
		ClearUIs();
		if (this.PrefabUIStore != null)
		{
			if (m_cur_store == null)
			{
				GameObject uiObj = Common.CreateObject(this.PrefabUIStore, Common.Instance.UILayer);

				m_cur_store = uiObj.GetComponent<UIMainStore>();
				m_cur_store.Create(stype, arg);
			}
			else
			{
				// A reused store is re-created with the new tab and arg and then refreshed.
				m_cur_store.Create(stype, arg);
				m_cur_store.Refresh();
			}
		}
		return m_cur_store;
	}

	/// <summary>
	/// Reads HomeManager.Instance without a null check, so a HomeManager must exist.
	/// </summary>
	public UITaskBoard ShowMap(MapType maptype, int task_id = 0, bool cover_fog = true)
	{
		// When HomeManager has a map camera, that camera is enabled, the WorldManager component is
		// disabled and HomeManager's task board is returned; maptype, task_id and cover_fog are
		// not used on this path.
		if (HomeManager.Instance.MapCamera != null)
		{
			HomeManager.Instance.MapCamera.enabled = true;
			WorldManager.Instance.enabled = false;
			m_cur_task_board = HomeManager.Instance.MyTaskBoard;
		}
		else if(this.PrefabUIMap != null)
		{
			if (m_cur_task_board == null)
			{
				GameObject uiObj = Common.CreateObject(this.PrefabUIMap, Common.Instance.UILayer);
				m_cur_task_board = uiObj.GetComponent<UITaskBoard>();
				m_cur_task_board.Create(maptype, task_id, cover_fog);
			}
			else
			{
				// A map board that already exists is made visible and redrawn with the new
				// arguments instead of being rebuilt.
				m_cur_task_board.SetUIVisible(true);
				m_cur_task_board.RefreshMap(maptype, task_id, cover_fog);
			}
		}
		return m_cur_task_board;
	}
	
	/// <summary>
	/// cur_mission is used only when the board is first created; later calls return the existing
	/// board unchanged.
	/// </summary>
	public UIMissionBoard ShowMission(MissionBase cur_mission)
	{
		if (this.PrefabUIMission != null && m_cur_mission_board == null)
		{
			GameObject uiObj = Common.CreateObject(this.PrefabUIMission, Common.Instance.UILayer);
			m_cur_mission_board = uiObj.GetComponent<UIMissionBoard>();
			m_cur_mission_board.Create(cur_mission);
		}
		return m_cur_mission_board;
	}

	public GameObject ShowOrder()
	{
		if (this.PrefabUIOrder != null && m_cur_order_obj == null)
		{
			m_cur_order_obj = Common.CreateObject(this.PrefabUIOrder, Common.Instance.UILayer);
			UIOrderBoard b = m_cur_order_obj.GetComponent<UIOrderBoard>();
			// The order board is created with a null argument.
			b.Create(null);
		}
		return m_cur_order_obj;
	}

	/// <summary>
	/// A null building falls back to the first building stored under the warrior proto ID; if there
	/// is none, nothing opens and the current field, possibly null, is returned.
	/// </summary>
	public GameObject ShowWarrior(Building building)
	{
		if (null == building && WorldManager.Instance.BuildListByProtoID.ContainsKey(CommonManager.Instance.WarriorProtoID))
		{
			BetterList<Building> warrior_list = WorldManager.Instance.BuildListByProtoID[CommonManager.Instance.WarriorProtoID];
			if (warrior_list.size > 0)
			{
				building = warrior_list[0];
			}
		}

		if (this.PrefabUIWarrior != null && building!=null)
		{
			if (m_cur_warrior_obj == null)
			{
				m_cur_warrior_obj = Common.CreateObject(this.PrefabUIWarrior, Common.Instance.UILayer);
				m_cur_warrior_obj.GetComponent<UIWarrior>().Create(building);
			}
			else
			{
				// An open warrior window is refreshed and keeps its original building; the one
				// passed in is ignored.
				m_cur_warrior_obj.GetComponent<UIWarrior>().Refresh();
			}
		}
		return m_cur_warrior_obj;
	}

	public void SetWarriorVisible(bool is_visible)
	{
		if (m_cur_warrior_obj != null)
		{
			m_cur_warrior_obj.GetComponent<UIWarrior>().SetUIVisible(is_visible);
		}
	}

	public UITechnology CurUITechnology
	{
		get
		{
			return m_cur_technology;
		}
	}

	public UITechnology ShowTechnology(Building building)
	{
		if (this.PrefabUITechnology != null && m_cur_technology == null)
		{
			GameObject uiObj = Common.CreateObject(this.PrefabUITechnology, Common.Instance.UILayer);
			m_cur_technology = uiObj.GetComponent<UITechnology>();
			m_cur_technology.Create(building);
		}
		return m_cur_technology;
	}
	
	public UIWarriorUpMain CurUIWarriorUpMain
	{
		get
		{
			return m_warrior_up_main;
		}
	}

	public UIWarriorUpMain ShowWarriorUpMain(Building building)
	{
		if (this.PrefabUIWarriorUpMain != null && m_warrior_up_main == null)
		{
			GameObject uiObj = Common.CreateObject(this.PrefabUIWarriorUpMain, Common.Instance.UILayer);
			m_warrior_up_main = uiObj.GetComponent<UIWarriorUpMain>();
			m_warrior_up_main.Create(building);
		}
		return m_warrior_up_main;
	}

	/// <summary>
	/// Uses its own prefab but the same field as ShowWarriorUpMain, so it cannot open while a
	/// warrior up window is tracked.
	/// </summary>
	public UIWarriorUpMain ShowBossUpMain(Building building)
	{
		if (this.PrefabUIBossUpMain != null && m_warrior_up_main == null)
		{
			GameObject uiObj = Common.CreateObject(this.PrefabUIBossUpMain, Common.Instance.UILayer);
			m_warrior_up_main = uiObj.GetComponent<UIWarriorUpMain>();
			m_warrior_up_main.Create(building);
		}
		return m_warrior_up_main;
	}

	/// <summary>
	/// Built from PrefabUIWarriorUpgrade with a live AvatarInst.
	/// </summary>
	public UIWarriorUpgrade ShowWarriorUpgrade(Building building, UIBuilding ownerui, AvatarInst avatar_inst)
	{
		if (m_warrior_upgrde == null)
		{
			GameObject prefab = this.PrefabUIWarriorUpgrade;
			GameObject uiObj = Common.CreateObject(prefab, Common.Instance.UILayer);
			m_warrior_upgrde = uiObj.GetComponent<UIWarriorUpgrade>();
			m_warrior_upgrde.Create(building, ownerui, avatar_inst);
		}
		return m_warrior_upgrde;
	}
	/// <summary>
	/// Built from PrefabUIWarriorUpInfo with AvatarData, but stored in the same field as the
	/// AvatarInst overload.
	/// </summary>
	public UIWarriorUpgrade ShowWarriorUpgrade(Building building, UIBuilding ownerui, AvatarData avatar_data)
	{
		if (this.PrefabUIWarriorUpInfo != null && m_warrior_upgrde == null)
		{
			GameObject uiObj = Common.CreateObject(this.PrefabUIWarriorUpInfo, Common.Instance.UILayer);
			m_warrior_upgrde = uiObj.GetComponent<UIWarriorUpgrade>();
			m_warrior_upgrde.Create(building, ownerui, avatar_data);
		}
		return m_warrior_upgrde;
	}

	public GameObject ShowFactory(Building building)
	{
		if (this.PrefabUIFactory != null && m_cur_factory_obj == null)
		{
			m_cur_factory_obj = Common.CreateObject(this.PrefabUIFactory, Common.Instance.UILayer);
			m_cur_factory_obj.GetComponent<UIFactory>().Create(building);
		}
		return m_cur_factory_obj;
	}

	public GameObject ShowWarehouse(Building building)
	{
		if (this.PrefabUIWarehouse != null && m_cur_warehouse_obj == null)
		{
			m_cur_warehouse_obj = Common.CreateObject(this.PrefabUIWarehouse, Common.Instance.UILayer);
			m_cur_warehouse_obj.GetComponent<UIWarehouse>().Create(building);
		}
		return m_cur_warehouse_obj;
	}

	/// <summary>
	/// Product id 0 opens nothing. Each accepted call creates a new panel without closing the
	/// previous one, and the field keeps only the latest.
	/// </summary>
	public GameObject ShowProductInfo(Building owner, int productid)
	{
		if (this.PrefabUIProductInfo != null && productid != 0)
		{
			m_cur_productinfo_obj = Common.CreateObject(this.PrefabUIProductInfo, Common.Instance.UILayer);
			m_cur_productinfo_obj.GetComponent<UIFactoryInfoBase>().Create(owner, productid);
		}
		return m_cur_productinfo_obj;
	}

	public GameObject ShowPopupOrderInfo(int order_id, Avatar avatar)
	{
		// Needs a positive order id and no popup already tracked; otherwise the existing popup, or
		// null, is returned.
		if (this.PrefabUIOrderInfo != null && order_id>0 && m_cur_orderinfo_obj==null)
		{
			m_cur_orderinfo_obj = Common.CreateObject(this.PrefabUIOrderInfo, Common.Instance.UILayer);
			m_cur_orderinfo_obj.GetComponent<UIPopOrderInfo>().Create(avatar, order_id);
		}
		return m_cur_orderinfo_obj;
	}

	public GameObject ShowAvatarIcon(GameObject parent, Vector3 pos)
	{
		GameObject aicon = null;
		if (this.PrefabUIAvatarIcon != null )
		{
			// The icon is parented to the given object rather than the UI layer, placed at pos in
			// local space, and not tracked.
			aicon = Common.CreateObject(this.PrefabUIAvatarIcon, parent);
			aicon.transform.localPosition = pos;
		}
		return aicon;
	}

	public GameObject ShowUIBoss(Building building)
	{
		// Uses Unity's object-to-bool conversion for the prefab check instead of comparing with
		// null.
		if (this.PrefabUIBoss && m_cur_boss_obj == null)
		{
			m_cur_boss_obj = Common.CreateObject(this.PrefabUIBoss, Common.Instance.UILayer);
			m_cur_boss_obj.GetComponent<UIBuilding>().Create(building);
		}
		return m_cur_boss_obj;
	}
	

	public UIBuildingMakeups ShowUIMakeups(Building building, MakeupType makeup_type)
	{
		if (this.PrefabUIMakeups != null)
		{
			if (m_cur_building_makeups == null)
			{
				GameObject uiObj = Common.CreateObject(this.PrefabUIMakeups, Common.Instance.UILayer);
				m_cur_building_makeups = uiObj.GetComponent<UIBuildingMakeups>();
				m_cur_building_makeups.Create(building, makeup_type);
			}
			else
			{
				// A reused makeups window is re-created for the new building and type, then made
				// visible.
				m_cur_building_makeups.Create(building, makeup_type);
				m_cur_building_makeups.SetUIVisible(true);
			}
		}
		return m_cur_building_makeups;
	}
	
	public UIGetReward ShowUIGetReward(StorageInst[] products, bool need_click)
	{
		// Destroys any open reward window first, so the null check below always passes and each
		// call shows a fresh window.
		CloseUIGetReward();
		if (this.PrefabUIGetReward != null && m_cur_ui_getreward == null)
		{
			GameObject uiObj = Common.CreateObject(this.PrefabUIGetReward, Common.Instance.UILayer);
			m_cur_ui_getreward = uiObj.GetComponent<UIGetReward>();
			m_cur_ui_getreward.Create(products, need_click);
		}
		return m_cur_ui_getreward;
	}

	public UIGetReward ShowUIGetReward(Dictionary<int, int> products, bool need_click)
	{
		CloseUIGetReward();
		if (this.PrefabUIGetReward != null && m_cur_ui_getreward == null)
		{
			GameObject uiObj = Common.CreateObject(this.PrefabUIGetReward, Common.Instance.UILayer);
			m_cur_ui_getreward = uiObj.GetComponent<UIGetReward>();
			m_cur_ui_getreward.Create(products, need_click);
		}
		return m_cur_ui_getreward;
	}

	/// <summary>
	/// Mission variant with its own prefab; it always passes need_click as false.
	/// </summary>
	public UIGetReward ShowUIGetRewardMission(Dictionary<int, int> products)
	{
		CloseUIGetReward();
		if (this.PrefabUIGetRewardMission != null && m_cur_ui_getreward == null)
		{
			GameObject uiObj = Common.CreateObject(this.PrefabUIGetRewardMission, Common.Instance.UILayer);
			m_cur_ui_getreward = uiObj.GetComponent<UIGetReward>();
			m_cur_ui_getreward.Create(products, false);
		}
		return m_cur_ui_getreward;
	}

	public void CloseUIGetReward()
	{
		if (m_cur_ui_getreward != null)
		{
			GameObject.Destroy(m_cur_ui_getreward.gameObject);
			m_cur_ui_getreward = null;
		}
	}

	public UICombatList CurCombatList
	{
		get
		{
			return m_cur_combat_list;
		}
	}

	/// <summary>
	/// The combat list is instantiated without a Create call and is returned as it is.
	/// </summary>
	public UICombatList ShowMessageList()
	{
		if (this.PrefabUIMessageList != null && m_cur_combat_list == null)
		{
			GameObject uiObj = Common.CreateObject(this.PrefabUIMessageList, Common.Instance.UILayer);
			m_cur_combat_list = uiObj.GetComponent<UICombatList>();
		}
		return m_cur_combat_list;
	}

	public void CloseMessageList()
	{
		if (m_cur_combat_list != null)
		{
			m_cur_combat_list.CloseUI();
			m_cur_combat_list = null;
		}
	}

	/// <summary>
	/// Replaces any previous tip; the tip lives under the UI layer, and Create receives the parent
	/// it relates to.
	/// </summary>
	public void ShowUITips(GameObject parent, string text)
	{
		if (m_cur_tips_obj != null)
		{
			GameObject.Destroy(m_cur_tips_obj);
		}

		if (this.PrefabUITips != null)
		{
			m_cur_tips_obj = Common.CreateObject(this.PrefabUITips, Common.Instance.UILayer);
			m_cur_tips_obj.GetComponent<UITips>().Create(parent, text);
		}
	}

	/// <summary>
	/// Pre-fills the current tribe name only when asked, and opens the dialog with an input limit
	/// of 10 and a minimum of 3 characters.
	/// </summary>
	public InputDlg ShowChangeTribeName(bool show_current)
	{
		string current_name = string.Empty;
		if (show_current)
		{
			current_name = AccountInfo.MyTribe.Name;
		}
		InputDlg dialog = CreateInputDialog(Localization.Get("InputYourTribeName"), current_name, 10, 3);
		// Plain assignment replaces any handler already set on this dialog, so only the tribe-name
		// handler runs.
		dialog.OnDlgInput = new InputDlg.DgtOnDlgInput(OnDlgTribeNameInput);
		return dialog;
	}

	/// <summary>
	/// The name is sent to the server only when the local ChangeName succeeds and the account is
	/// working on the network.
	/// </summary>
	void OnDlgTribeNameInput(string name)
	{
		if (AccountInfo.MyTribe.ChangeName(name) && AccountInfo.WorkingOnNetwork)
		{
			NetworkDispatcher.Instance.SubmitTribeNameChange(AccountInfo.MyTribe.TribeInstID, name);
		}
	}

	/// <summary>
	/// Reads products.Keys, so products must not be null; an empty dictionary creates nothing.
	/// </summary>
	public void ShowPopGetProducts(GameObject root, Vector3 pos, Dictionary<int,int> products)
	{
		int j = 0;
		// Each product gets a price item under root that floats up 200 units, each stacked 90
		// units above the one before. Example: the third product (j = 2) moves from pos + (0, 180)
		// to pos + (0, 380).
		foreach (int product_id in products.Keys)
		{
			GameObject item_obj = Common.CreateObject(PrefabPopPriceItem, root);
			item_obj.GetComponent<UIPriceItem>().Create(ProductType.Product, product_id, products[product_id], -1, false);
			// The price item prefab must carry a TweenPosition; it is reset before playing so it
			// always starts from its from position.
			TweenPosition tp = item_obj.GetComponent<TweenPosition>();
			tp.from = pos+new Vector3(0.0f,0 + 90*j,0.0f);
			tp.to = pos + new Vector3(0.0f, 200 + 90 * j, 0.0f);
			tp.ResetToBeginning();
			tp.PlayForward();
			j++;
		}
	}

	/// <summary>
	/// The item becomes a child of the target, so it moves with it; the result is null when the
	/// prefab is missing.
	/// </summary>
	public BuildingProductItem ShowGatherProductItem(GameBehaviour target, int product_id)
	{
		if (this.PrefabGatherProductItem != null)
		{
			GameObject item = Common.CreateObject(this.PrefabGatherProductItem, target.gameObject);
			// Avatars get the item at height BodyRect.y; buildings get x = BodyRect.x / 2 and y =
			// 250, so BodyRect.x of 300 gives x 150. Any other target keeps the prefab's local
			// position.
			if (target is Avatar)
			{
				item.transform.localPosition = new Vector3(0.0f, target.BodyRect.y, 0.0f);
			}
			else if (target is Building)
			{
				item.transform.localPosition = new Vector3(target.BodyRect.x / 2, 250, 0.0f);
			}
			BuildingProductItem bpi = item.GetComponent<BuildingProductItem>();
			bpi.Create(target, product_id);
			return bpi;
		}
		return null;
	}

	/// <summary>
	/// Always destroys the current board and builds a new one, so each call starts from a fresh
	/// board.
	/// </summary>
	public UIFriendshipBoard ShowFriendshipBoard()
	{
		if (m_friend_board != null)
		{
			GameObject.Destroy(m_friend_board.gameObject);
			m_friend_board = null;
		}

		if (this.PrefabUIFriendshipBoard != null)
		{
			GameObject uiObj = Common.CreateObject(this.PrefabUIFriendshipBoard, Common.Instance.UILayer);
			m_friend_board = uiObj.GetComponent<UIFriendshipBoard>();
		}
		return m_friend_board;
	}

	//======================================================================================= UI CreateWindow END

	public GameObject CurOptionObj
	{
		get
		{
			return m_ui_option_obj;
		}
	}
	/// <summary>
	/// Creates the options window only once and calls no Create on it; CurOptionObj exposes it.
	/// </summary>
	public void ShowUIOption()
	{
		if (this.PrefabUIOption != null && m_ui_option_obj == null)
		{
			m_ui_option_obj = Common.CreateObject(this.PrefabUIOption, Common.Instance.UILayer);
		}
	}

	/// <summary>
	/// Creates the rank board once; later calls return the same object.
	/// </summary>
	public GameObject ShowUIRankBoard()
	{
		if (this.PrefabUIRankBoard != null && m_ui_rank_board == null)
		{
			m_ui_rank_board = Common.CreateObject(this.PrefabUIRankBoard, Common.Instance.UILayer);
		}
		return m_ui_rank_board;
	}
}
