/*
 * Drives one placed building in the scene by mirroring a BuildingInst record, looked up by InstID
 * on every access, into meshes, makeups, effects, workers and a BuildingStateMachine. Create sets
 * the IDs and static data and calls ResetData before the mesh is built; Start then restores the
 * stored state and attaches makeups. Player actions such as upgrading, gathering, buying queue
 * slots or changing makeups update the instance first and, in network play for server-backed
 * instances, submit the same change through NetworkDispatcher. Static delegates broadcast state
 * changes, destruction, production and gathering, and home and battle behaviour branch on which
 * manager singleton exists.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

/// <summary>
/// This base class also checks for the subclasses BuildingFactory, BuildingTechnology and
/// BuildingBoss and casts to BuildingMine, so some subclass-specific rules are decided here rather
/// than in the subclasses.
/// </summary>
public class Building : GameBehaviour {
	/// <summary>
	/// Phases of the two-building swap driven by StartMoveStep, Update, PreFinishMove and
	/// FinishMoveStep, and of manual move mode. Any value other than None blocks clicks, the pop
	/// menu and the idle animation loop.
	/// </summary>
	public enum MoveStep
	{
		None = 0,
		PluckUp,
		NextPluckUp,
		Moving,
		PutDown,
	}

	/// <summary>
	/// The static delegates below are shared by every Building, so a handler receives events from
	/// all buildings and must check the building argument. The last two delegates belong to each
	/// instance.
	/// </summary>
	public delegate void DgtOnBuldingChangeState(Building building, CroodsLibs.BuildingInstState bstate);
	public static DgtOnBuldingChangeState OnBuldingChangeState;

	public delegate void DgtOnBuidDestroied(Building building);
	public static DgtOnBuidDestroied OnBuidDestroied;

	public delegate void DgtOnFinishBuid(Building building);
	public static DgtOnFinishBuid OnBuildingFinishBuild;

	public delegate void DgtOnCheckIn(Building building, Avatar avatar);
	public static DgtOnCheckIn OnBuildingCheckIn;

	public delegate void DgtOnStartProduct(Building building, int product_id);
	public static DgtOnStartProduct OnStartProduct;

	public delegate void DgtOnFinishProduct(Building building, int product_id, int count);
	public static DgtOnFinishProduct OnFinishProduct;

	public delegate void DgtOnStorageGatherToWarehouse(Building building);
	public static DgtOnStorageGatherToWarehouse OnStorageGatherToWarehouse;

	public delegate void DgtOnMakeupChange(Building building);
	public static DgtOnMakeupChange OnBuildingMakeupChange;

	public delegate void DgtOnBuildingUIOpen(Building building);
	public static DgtOnBuildingUIOpen OnBuildingUIOpen;

	public delegate void DgtOnQueueNumChanged(Building building);
	public static DgtOnQueueNumChanged OnQueueNumChanged;

	public delegate void DgtOnRemoveWorker(Building building, Avatar worker);
	public static DgtOnRemoveWorker OnRemoveWorker;

    public delegate void DgtOnBuyMakeup(int makeup_id);
    /// <summary>
    /// Raised by DoBuyMakeup after the new makeup has been attached and recorded.
    /// </summary>
    public DgtOnBuyMakeup OnBuildingBuyMakeup;

    public delegate void DgtOnUpdateMakeups(Building building);
    /// <summary>
    /// Raised at the end of UpdateMakeups, after the stored makeups have been re-attached.
    /// </summary>
    public DgtOnUpdateMakeups OnUpdateMakeups;

	/// <summary>
	/// Looked up by InstID on every read rather than cached, so changing InstID (as
	/// OnGetBuildingInstData does) re-points every member that uses it. It is null when no record
	/// exists for the ID, for example for a display-only copy built from prototype data.
	/// </summary>
	public CroodsLibs.BuildingInst MyInst
	{
		get
		{
			return CroodsLibs.BuildingInfo.Instance.GetBuildingInst(InstID);
		}
	}

	public CroodsLibs.TribeInst MyTribe
	{
		get
		{
			if (MyInst != null) {
				return CroodsLibs.TribeInfo.Instance.GetTribeInst (MyInst.TribeInstID);
			}

			return null;
		}
	}

	/// <summary>
	/// Static prototype data set in Create, either passed in or fetched from BuildingDB by ProtoID.
	/// </summary>
	public CroodsLibs.LocalData.BuildingData MyData
	{
		get
		{
			return m_building_data;
		}
	}

	/// <summary>
	/// TotalSeconds of CommonManager.CompareDateTime against the instance's creation time; 0 when
	/// there is no instance.
	/// </summary>
	public double CurBuildTime
	{
		get
		{
			if (MyInst != null) {
				return CroodsLibs.CommonManager.Instance.CompareDateTime (MyInst.CreateTime).TotalSeconds;
			}

			return 0d;
		}
	}

	public BetterList<BuildingProductItem> ProductItemList
	{
		get
		{
			return m_cur_product_obj_list;
		}
	}

	/// <summary>
	/// Production is allowed only while the state machine is in the idle state, so building,
	/// upgrading, destroyed or frozen buildings report false.
	/// </summary>
	public virtual bool CanProduce
	{
		get
		{
			return CurStateMachine.CurState is BuildingIdleState;
		}
	}

	/// <summary>
	/// Adds a storage check to CanProduce: with MaxStorage 10, a CurStorage of 9 still allows
	/// production, while 10 does not.
	/// </summary>
	public virtual bool CanProductInStorage
	{
		get
		{
			return CurStateMachine.CurState is BuildingIdleState && MyInst.CurStorage < MyInst.MaxStorage;
		}
	}

	/// <summary>
	/// TotalSeconds since the instance's StartWorkTime, computed only while CanProduce holds; any
	/// other state, or no instance, gives 0.
	/// </summary>
	public virtual float CurProduceTime
	{
		get
		{
			if (MyInst != null && CanProduce) {
				return (float)CroodsLibs.CommonManager.Instance.CompareDateTime (MyInst.StartWorkTime).TotalSeconds;
			}

			return 0f;
		}
	}

	public virtual int ProductID
	{
		get
		{
			if (MyInst != null) {
				return MyInst.ProductID;
			}

			return 0;
		}
		// Acts only on an actual change. It writes to the instance, submits the new ID when online
		// with a server-backed instance, and raises OnStartProduct only for positive IDs, so
		// setting 0 changes the record without that event.
		set
		{
			if (MyInst != null && MyInst.ProductID != value) {
				MyInst.ChangeProductID (value);
				if (AccountInfo.WorkingOnNetwork && !MyInst.IsLocal) {
					NetworkDispatcher.Instance.SubmitBuildingChangeProductID (MyInst.ID, MyInst.ProductID);
				}

				if (value > 0 && OnStartProduct != null) {
					OnStartProduct (this, value);
				}
			}
		}
	}

	public BetterList<Makeup> CurMakeUpList
	{
		get
		{
			return m_cur_makeup_list;
		}
	}

	public override CroodsLibs.LocalData.AvatarType MyAvatarType
	{
		get
		{
			return CroodsLibs.LocalData.AvatarType.Building;
		}
	}

	/// <summary>
	/// Resolved lazily. The first read with MineBuildingID above 0 takes the first scene building
	/// of that proto ID and copies a product from it into ProductID, a random one when the mine has
	/// RandomProduce. Once found it is cached, so ProductID is set only once; while none is found
	/// the search repeats on each read.
	/// </summary>
	public BuildingMine MyTargetMine
	{
		get
		{
			if (m_mine_target == null && MineBuildingID > 0) {
				Building[] mines = WorldManager.Instance.FindBuildingsByID (MineBuildingID);
				if (mines != null && mines.Length > 0) {
					m_mine_target = mines [0] as BuildingMine;
					if (m_mine_target != null) {
						if (m_mine_target.RandomProduce) {
							ProductID = m_mine_target.GetRandomProduct ();
						} else {
							ProductID = m_mine_target.ProductID;
						}
					}
				}
			}

			return m_mine_target;
		}
	}

	/// <summary>
	/// A fresh search on each read for all scene buildings whose proto ID equals the warehouse ID
	/// in the static data.
	/// </summary>
	public Building[] MyWarehouses
	{
		get
		{
			return WorldManager.Instance.FindBuildingsByID (MyData.WarehouseID);
		}
	}

	public bool StaticPosition = false;
	public bool IsBlockRoad = false;
	public bool WorkerStayInBuilding = false;
	public float WalkExtendLeft = -100f;
	public float WalkExtendRight = 100f;

	public AudioClip AudioOnClick;
	public AudioClip AudioOnBuilding;
	public AudioClip AudioOnFinishBuild;
	public AudioClip AudioOnHit;
	public AudioClip AudioOnDestroy;
	public AudioClip AudioOnPutDown;
	public AudioClip AudioOnPluckUp;
	public AudioClip AudioOnUpgrade;
	public AudioClip AudioOnCheckIn;
	public AudioClip AudioOnFinishWork;

	/// <summary>
	/// Effect prefabs; each effect is created by EffectManager only when its prefab is set, and
	/// several of them also require the home scene.
	/// </summary>
	public EffectBase PrefabEffectHit;
	public EffectBase PrefabEffectSteal;
	public EffectBase PrefabEffectInBuild;
	public EffectBase PrefabEffectFinishBuild;
	public EffectBase PrefabEffectWorking;
	public EffectBase PrefabEffectFinishWork;
	public EffectBase PrefabEffectFull;
	public EffectBase PrefabEffectEmpty;
	public EffectBase PrefabEffectEmptyMedium;
	public EffectBase PrefabEffectEmptySmall;
	public EffectBase PrefabEffectRange;

	/// <summary>
	/// Handles of running effects, kept so each is created once and can later be removed by its
	/// Close method.
	/// </summary>
	EffectBase m_cur_in_build_effect;
	EffectBase m_cur_working_effect;
	EffectBase m_cur_full_effect;

	//Building
	public GameObject PrefabMeshInBuild;
	/// <summary>
	/// Ruin mesh shown on destruction, either immediately or after the pre-destroy effect ends.
	/// </summary>
	public GameObject PrefabMeshDestroy;
	/// <summary>
	/// Alternative body meshes chosen in ResetData by a grade's 1-based UpgradeMeshIndex.
	/// </summary>
	public List<GameObject> PrefabUpgradeMeshList;

	/// <summary>
	/// Each PointName string below is compared with the names of the body mesh renderers in
	/// UpdateMesh; the matching object becomes the hidden anchor beside it, and makeups of the
	/// matching type are parented to it. An empty name never matches.
	/// </summary>
	public string FlagPointName;
	[HideInInspector] public GameObject FlagPoint = null;

	public string IdolPointName;
	[HideInInspector] public GameObject IdolPoint = null;

	public string FirePointName;
	[HideInInspector] public GameObject FirePoint = null;

	public string BellPointName;
	[HideInInspector] public GameObject BellPoint = null;

	public string RoofPointName;
	[HideInInspector] public GameObject RoofPoint = null;

	public string PhotoPointName;
	[HideInInspector] public GameObject PhotoPoint = null;

	public string FloorPointName;
	[HideInInspector] public GameObject FloorPoint = null;

	public string ProductPointName;
	[HideInInspector] public GameObject ProductRootPoint = null;

	public string WorkerPointName;
	[HideInInspector] public GameObject WorkerPoint = null;

	public string UpgradePointName;
	/// <summary>
	/// Unlike the single anchors, every renderer named UpgradePointName is collected here, and an
	/// Upgrade makeup is cloned onto each one.
	/// </summary>
	[HideInInspector] public BetterList<GameObject> UpgradePointList = new BetterList<GameObject>();

	public string OperationName;

	/// <summary>
	/// Copied from MyData in ResetData, together with the product fields below.
	/// </summary>
	[HideInInspector] public CroodsLibs.LocalData.BuildingType MyType;
	EffectBase m_effect_hit;

	/// <summary>
	/// Static data for the prototype; Create falls back to BuildingDB when the caller passes null.
	/// </summary>
	protected CroodsLibs.LocalData.BuildingData m_building_data;
	/// <summary>
	/// ProduceTime of the ProductDB entry keyed by this building's ProtoID, set only when such an
	/// entry exists.
	/// </summary>
	[HideInInspector] public float BuildTime;
	[HideInInspector] public int MineBuildingID;
	[HideInInspector] public CroodsLibs.LocalData.ProductType MyProductType;
	[HideInInspector] public int ProduceCount;
	/// <summary>
	/// Kept in step with the instance's queue count by ResetData and BuyQueueNum.
	/// </summary>
	[HideInInspector] public int QueueNum;
	[HideInInspector] public bool RandomProduce;
	protected  BetterList<BuildingProductItem> m_cur_product_obj_list;
	/// <summary>
	/// Avatars tied to this building as workers or members; entries are dropped on the avatar's
	/// death and pruned in ClearWorkers and UpdateWorkers.
	/// </summary>
	[HideInInspector] public BetterList<Avatar> BindAvatarList;
	[HideInInspector] public BetterList<Avatar> WaitingList;
	/// <summary>
	/// Makeup components created by CreateMakeupObject; emptied by ClearMakeup whenever the mesh
	/// changes or the building dies.
	/// </summary>
	BetterList<Makeup> m_cur_makeup_list;
	BuildingMine m_mine_target;
	/// <summary>
	/// Created in Awake with this building as owner; Start chooses its first state.
	/// </summary>
	[HideInInspector] public BuildingStateMachine CurStateMachine;
	[HideInInspector] public Avatar BuildingOwner;
	EffectBase m_effect_steal;
	/// <summary>
	/// Growth data for Grade+1 and for the current grade, filled by ResetData. Both stay null when
	/// BuildingGradeGrowthDB has no matching entry, and the current-grade data is never read for
	/// grade 1.
	/// </summary>
	protected CroodsLibs.LocalData.BuildingGradeGrowthData m_next_growth_data;
	protected CroodsLibs.LocalData.BuildingGradeGrowthData m_cur_upgrade_data;
	GameObject m_upgraded_mesh = null;
	/// <summary>
	/// Battle defender spawned by OnStartInBattle; spawned only while this is still null.
	/// </summary>
	protected Avatar m_cur_fighter = null;

	/// <summary>
	/// Floating upgrade hint and the in-build or upgrading overlay, both parented to this object.
	/// </summary>
	GameObject m_can_upgrade_icon = null;
	GameObject m_cur_inbuild_obj = null;

	/// <summary>
	/// Subscribes to the static and network events matched one-for-one in OnDestroy, and creates
	/// the lists and state machine so that Create and Start can use them. The hit effect is
	/// pre-cached only in battle, and only once.
	/// </summary>
	protected override void Awake ()
	{
		base.Awake ();

		DragController.OnDragControlClick += OnDragControlClick;
		CroodsLibs.BuildingInfo.OnBuildingUpgrade += OnBuildingUpgrade;
		HomeManager.OnBuildingQueueUpdated += OnBuildingQueueUpdated;
		Common.OnGameStateChanged += OnHomeStateChanged;

		CroodsLibs.TribeInfo.OnTribeWoodsAdd += OnTribeWoodsAdd;
		CroodsLibs.TribeInfo.OnTribeWoodsUse += OnTribeWoodsUse;

		Avatar.OnAvatarDeath += OnAvatarDeath;

		if (NetworkDispatcher.Instance != null) {
			NetworkDispatcher.Instance.OnGetBuildingInstData += OnGetBuildingInstData;
		}

		BindAvatarList = new BetterList<Avatar>();
		WaitingList = new BetterList<Avatar>();
		m_cur_makeup_list = new BetterList<Makeup>();
		m_cur_product_obj_list = new BetterList<BuildingProductItem>();
		CurStateMachine = new BuildingStateMachine (this);
		// Passed to SMUpdate in OnUpdateInHome as the time step of each repeat.
		m_update_inteval = 1f;

		if (BattleManager.Instance != null && PrefabEffectHit != null && m_effect_hit == null)
		{
			m_effect_hit = EffectManager.Instance.CacheEffect(PrefabEffectHit.gameObject, gameObject, false);
			m_effect_hit.OnEffectInstDestroy = OnEffectHitRemoved;
		}
	}

	/// <summary>
	/// Unsubscribes the same set as Awake; without this, the static delegates would keep calling
	/// into the destroyed building.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy ();

		DragController.OnDragControlClick -= OnDragControlClick;
		CroodsLibs.BuildingInfo.OnBuildingUpgrade -= OnBuildingUpgrade;
		HomeManager.OnBuildingQueueUpdated -= OnBuildingQueueUpdated;
		Common.OnGameStateChanged -= OnHomeStateChanged;

		CroodsLibs.TribeInfo.OnTribeWoodsAdd -= OnTribeWoodsAdd;
		CroodsLibs.TribeInfo.OnTribeWoodsUse -= OnTribeWoodsUse;

		Avatar.OnAvatarDeath -= OnAvatarDeath;

		if (NetworkDispatcher.Instance != null) {
			NetworkDispatcher.Instance.OnGetBuildingInstData -= OnGetBuildingInstData;
		}
	}

	/// <summary>
	/// Queue space affects the upgrade hint, so any queue change re-evaluates it.
	/// </summary>
	void OnBuildingQueueUpdated()
	{
		UpdateCanUpgradeStatus ();
	}

	/// <summary>
	/// Wood changes in this building's tribe can make an upgrade affordable or unaffordable; events
	/// for other tribes are ignored.
	/// </summary>
	void OnTribeWoodsAdd(int inst_id, int count)
	{
		if (MyInst != null) {
			if (inst_id == MyInst.TribeInstID) {
				UpdateCanUpgradeStatus ();
			}
		}
	}

	void OnTribeWoodsUse(int inst_id, int count)
	{
		if (MyInst != null) {
			if (inst_id == MyInst.TribeInstID) {
				UpdateCanUpgradeStatus ();
			}
		}
	}

	/// <summary>
	/// Reuses the cached hit effect. It is restarted only when it is not already enabled, and
	/// shifted half the body width to the right so that it sits mid-building.
	/// </summary>
	void PlayEffectHit()
	{
		if (m_effect_hit != null && !m_effect_hit.IsEnable)
		{
			m_effect_hit.ResetState();
			m_effect_hit.cachedTransform.localPosition = PrefabEffectHit.transform.localPosition + new Vector3(BodyRect.x/2f, 0f, 0f);
		}
	}

	void OnEffectHitRemoved()
	{
	}

	/// <summary>
	/// Only one steal effect exists at a time; OnEffectStealRemoved clears the handle when the
	/// effect is destroyed, which allows the next one.
	/// </summary>
	void PlayEffectSteal()
	{
		if (PrefabEffectSteal != null && m_effect_steal == null)
		{
			m_effect_steal = EffectManager.Instance.CreateEffect(true, PrefabEffectSteal.gameObject, gameObject);
			m_effect_steal.cachedTransform.localPosition += new Vector3(BodyRect.x/2f, 0f, 0f);
			m_effect_steal.OnEffectInstDestroy = OnEffectStealRemoved;
		}
	}

	void OnEffectStealRemoved()
	{
		m_effect_steal = null;
	}

	public CroodsLibs.LocalData.BuildingGradeGrowthData MyNextGrowthData
	{
		get
		{ 
			return m_next_growth_data; 
		}
	}

	public CroodsLibs.LocalData.BuildingGradeGrowthData MyCurGrowthData
	{
		get
		{ 
			return m_cur_upgrade_data; 
		}
	}

	/// <summary>
	/// Derives runtime stats from the instance when one exists, otherwise from static data, then
	/// adds the current grade's growth bonuses. For example, a data WorkTime of 60 and a grade-3
	/// growth WorkTime of 15 give 75, while zero growth values leave the base unchanged. m_cur_hp
	/// is set to MaxHP last, so calling this again refills HP.
	/// </summary>
	public virtual void ResetData()
	{
		m_cur_move_step = MoveStep.None;

		if (InstID > 0 && MyInst != null) {
			// With an instance, MaxHP is taken from the instance's current HP rather than from the
			// static HP.
			MaxHP = MyInst.CurHP;
			ProtoID = MyInst.ProtoID;
			QueueNum = MyInst.QueueNum;
			CurAtt = MyInst.CurAtt;
		} else if (MyData != null) {
			MaxHP = MyData.HP;
			CurAtt = MyData.Att;
		}

		if (MyData != null) {
			MyType = MyData.MyType;
			MyProductType = MyData.MyProductType;
			RandomProduce = MyData.RandomProduce;
			MineBuildingID = MyData.MineBuildingID;
			WorkTime = MyData.WorkTime;
			ProduceCount = MyData.ProduceCount;

			if (CroodsLibs.LocalDataManager.Instance.DataBank.ProductDB.ContainsKey (ProtoID)) {
				CroodsLibs.LocalData.ProductData product_data = CroodsLibs.LocalDataManager.Instance.DataBank.ProductDB [ProtoID];
				BuildTime = product_data.ProduceTime;
			}

			if (MyInst != null) {
				// Grade 1 never reads growth data; only grades above 1 that have an entry for that
				// grade apply bonuses.
				if (CroodsLibs.LocalDataManager.Instance.DataBank.BuildingGradeGrowthDB.ContainsKey(ProtoID) 
					&& MyInst.Grade > 1
					&& CroodsLibs.LocalDataManager.Instance.DataBank.BuildingGradeGrowthDB [ProtoID].ContainsKey (MyInst.Grade)) {
					
					m_cur_upgrade_data = CroodsLibs.LocalDataManager.Instance.DataBank.BuildingGradeGrowthDB [ProtoID] [MyInst.Grade];
					if(m_cur_upgrade_data.WorkTime != 0){
						WorkTime += m_cur_upgrade_data.WorkTime;
					}

					if(m_cur_upgrade_data.ProduceCount != 0){
						ProduceCount += m_cur_upgrade_data.ProduceCount;
					}

					// UpgradeMeshIndex is 1-based: index 2 needs at least two prefabs and picks
					// element 1, while 0 or an out-of-range index keeps the default mesh.
					if (m_cur_upgrade_data.UpgradeMeshIndex > 0) {
						if (PrefabUpgradeMeshList.Count >= m_cur_upgrade_data.UpgradeMeshIndex) {
							m_upgraded_mesh = PrefabUpgradeMeshList [m_cur_upgrade_data.UpgradeMeshIndex - 1];
						}
					}
				}

				// Next-grade data is only stored here for MyNextGrowthData; it is not added to any
				// stat.
				int next_grade = MyInst.Grade + 1;
				if (CroodsLibs.LocalDataManager.Instance.DataBank.BuildingGradeGrowthDB.ContainsKey(ProtoID) 
					&& CroodsLibs.LocalDataManager.Instance.DataBank.BuildingGradeGrowthDB[ProtoID].ContainsKey(next_grade)) 
				{
					m_next_growth_data = CroodsLibs.LocalDataManager.Instance.DataBank.BuildingGradeGrowthDB[ProtoID][next_grade];
				}
			}
		}

		m_cur_hp = MaxHP;
	}

	/// <summary>
	/// The upgraded mesh chosen by ResetData, when there is one, takes precedence over the cached
	/// default mesh for the proto ID.
	/// </summary>
	void UpdateBuildingMeshByState(bool calc_bounds)
	{
		GameObject target_prefab = null;
		if (m_upgraded_mesh != null) {
			target_prefab = m_upgraded_mesh;
		} else {
			target_prefab = WorldManager.Instance.GetBuildingMeshFromCache (ProtoID);
		}

		UpdateMesh (target_prefab, calc_bounds);
	}

	/// <summary>
	/// Must run before Start: it sets InstID and ProtoID, which MyInst and ResetData depend on,
	/// then builds the mesh with bounds calculation and places the model. for_disp marks a
	/// display-only copy, which skips periodic logic, the upgrade hint and the home or battle
	/// start-up.
	/// </summary>
	public virtual void Create(int inst_id, CroodsLibs.LocalData.BuildingData bdata, bool for_disp)
	{
		InstID = inst_id;
		ProtoID = bdata.ID;

		m_only_for_disp = for_disp;

		// In battle every building joins team 1 and gets an HP bar.
		if (BattleManager.Instance != null) {
			Team = 1;
			InitialHPBar ();
		}

		m_building_data = bdata;
		if (m_building_data == null && ProtoID > 0) {
			if (CroodsLibs.LocalDataManager.Instance.DataBank.BuildingDB.ContainsKey (ProtoID)) {
				m_building_data = CroodsLibs.LocalDataManager.Instance.DataBank.BuildingDB [ProtoID];
			}
		}

		ResetData ();

		UpdateBuildingMeshByState (true);
		InitialModelPositionAndCollision ();
	}

	void OnGetBuildingInstData(CroodsLibs.BuildingInst inst)
	{
		// A locally created instance waiting for its server copy is swapped to the server ID when
		// the proto and the position match. The local record is removed before InstID changes,
		// because MyInst resolves by InstID.
		if (MyInst != null && MyInst.IsLocal && !m_only_for_disp) {
			if (ProtoID == inst.ProtoID && MyInst.Position == inst.Position) {
				CroodsLibs.BuildingInfo.Instance.RemoveBuilding (InstID);
				InstID = inst.ID;
			}
		}
	}

	/// <summary>
	/// Puts the state machine into the state stored on the instance, falling back to idle for an
	/// unknown value or when there is no instance. This must come before UpdateMakeups, which
	/// attaches makeups only in the idle state.
	/// </summary>
	protected override void Start ()
	{
		base.Start ();

		if (MyInst != null) {
			switch (MyInst.MyState) {
			case CroodsLibs.BuildingInstState.PreBuild:
				CurStateMachine.SetCurState (BuildingPreBuildState.Instance);
				break;
			case CroodsLibs.BuildingInstState.InBuild:
				CurStateMachine.SetCurState (BuildingBuildState.Instance);
				break;
			case CroodsLibs.BuildingInstState.Idle:
				CurStateMachine.SetCurState (BuildingIdleState.Instance);
				break;
			case CroodsLibs.BuildingInstState.Upgrade:
				CurStateMachine.SetCurState (BuildingUpgradeState.Instance);
				break;
			case CroodsLibs.BuildingInstState.Destoy:
				CurStateMachine.SetCurState (BuildingDestroyState.Instance);
				break;
			default:
				CurStateMachine.SetCurState (BuildingIdleState.Instance);
				break;
			}

			// A building loaded already destroyed also shows its ruin mesh or its pre-destroy
			// effect.
			if (MyInst.MyState == CroodsLibs.BuildingInstState.Destoy) {
				ShowDestroyMesh ();
			}
		}
		else if(CurStateMachine != null){
			CurStateMachine.SetCurState (BuildingIdleState.Instance);
		}

		UpdateMakeups ();

		if (!OnlyForDisp) {
			if (HomeManager.Instance != null) {
				OnStartInHome ();
			} else if (BattleManager.Instance != null) {
				OnStartInBattle ();
			}
		}
	}

	protected virtual void OnStartInHome()
	{
		UpdateCanUpgradeStatus ();
	}

	/// <summary>
	/// Shows or removes the floating upgrade hint. It does nothing outside the home scene, for
	/// display copies, without an instance or tribe, or when the current tribe is not the player's.
	/// The hint appears only when the queue has room, the building is idle and not upgrading,
	/// upgrade data exists, the home grade allows the upgrade and the tribe holds the needed
	/// resources.
	/// </summary>
	void UpdateCanUpgradeStatus()
	{
		if (HomeManager.Instance == null || MyInst == null || MyInst.MyTribeInst == null || OnlyForDisp) {
			return;
		}

		if ( !Common.Instance.CheckCurrentMyTribe()) {
			return;
		}

		bool can_upgrade = false;
		if (!HomeManager.Instance.IsOutOfBuldingQueue && !MyInst.IsUpgrading && MyInst.MyState == CroodsLibs.BuildingInstState.Idle) {

			CroodsLibs.LocalData.BuildingGradeGrowthData growth_data = MyInst.GetUpgradeData ();
            if (growth_data != null && MyInst.CanUpgradeByHomeGrade() && MyInst.MyTribeInst.ValidStorage(growth_data.NeedResources)) {
				can_upgrade = true;
			}
		}

		if (can_upgrade) {
			// Created once and reused; clicking the hint behaves like clicking the building.
			if (m_can_upgrade_icon == null && Common.Instance.PrefabCanUpgradeIcon != null) {
				m_can_upgrade_icon = Common.CreateObject (Common.Instance.PrefabCanUpgradeIcon, gameObject);
				m_can_upgrade_icon.transform.localPosition = new Vector3 (BodyRect.x / 2f, BodyRect.y / 2f, 0f);

				UIButton can_upgrade_icon_button = m_can_upgrade_icon.GetComponent<UIButton> ();
				if (can_upgrade_icon_button != null) {
					EventDelegate.Add (can_upgrade_icon_button.onClick, OnClickCanUpgradeIcon);
				}
			}
		} else {
			// The field is not cleared here; Unity's overloaded null check treats the destroyed
			// icon as null afterwards, which lets a later call create a new one.
			if (m_can_upgrade_icon != null) {
				Destroy (m_can_upgrade_icon);
			}
		}
	}

	void OnClickCanUpgradeIcon()
	{
		OnClick ();
	}

	/// <summary>
	/// Spawns the building's defender once. It prefers the instance's bound fighter; otherwise it
	/// reuses the tribe's avatar of WarriorID or generates one and upgrades it to the building's
	/// grade. For example, a grade-1 avatar for a grade-3 building gets two Upgrade calls.
	/// </summary>
	protected virtual void OnStartInBattle()
	{
		//create fighter
		if ((m_cur_fighter == null) && ProtoID > 0) {
			if (MyData.WarriorID > 0 || MyInst.BindFighterInstID > 0) {
				int fighter_id = MyInst.BindFighterInstID;
				if (fighter_id == 0 && MyData.WarriorID > 0) {
					CroodsLibs.AvatarInst finst = MyTribe.FindAvatarInstByProtoID (MyData.WarriorID);
					if (finst == null) {
						finst = CroodsLibs.AvatarInfo.Instance.GenerateAvatarInst (MyData.WarriorID, MyTribe.ID, 0, false);
						for(int i=finst.Grade;i<MyInst.Grade;i++){
							finst.Upgrade ();
						}
					}
					fighter_id= finst.ID;
				}

				if( fighter_id > 0){
					Vector3 start_position;
					if (WorldManager.Instance.MyHome != null) {
						// Seeding with the fighter ID makes the offset repeat for the same
						// fighter. dist lies between 100 and 200, and the start X is the home X
						// plus dist minus half the body width, so dist 150 with width 200 gives
						// home X + 50. This reseeds Unity's shared random generator.
						UnityEngine.Random.seed = fighter_id;
						float dist = 100f*(1f+UnityEngine.Random.value);
						start_position = WorldManager.Instance.MyHome.CurPos - new Vector3 (BodyRect.x / 2f-dist, 0, 0);
					} else {
						start_position = new Vector3 (CurPos.x + BodyRect.x / 2f, 0, 0);
					}
					m_cur_fighter = AvatarManager.Instance.CreateAvatar (true, fighter_id, Common.GameState.Battle, Team, true, start_position);
				}
			}
		}

		if (m_cur_fighter != null) {
			// The search range equals the shooting distance but is never below 700: a distance of
			// 450 becomes 700, while 900 stays 900.
			m_cur_fighter.SearchRange = m_cur_fighter.ShootDistance;
			if (m_cur_fighter.SearchRange < 700f) {
				m_cur_fighter.SearchRange = 700f;
			}
		}
	}

    /// <summary>
    /// Display copies run no periodic logic. When no animation is playing and the building is not
    /// moving, a factory with a product plays Work and every other building plays Idle.
    /// </summary>
    protected override void UpdateRepeat()
    {
		if (!OnlyForDisp) {
            base.UpdateRepeat();

			if (BattleManager.Instance != null) {
                OnUpdateInBattle();
            }
            else {
                OnUpdateInHome();
            }

			if (m_cur_animation_list != null && m_cur_animation_list.size > 0 && m_cur_move_step == MoveStep.None) {
				if(!IsAnimationPlaying()){
					if (this is BuildingFactory && ProductID > 0) {
						PlayAnimation ("Work");
					} else {
						PlayAnimation ("Idle");
					}
				}
			}
        }
    }

    protected virtual void OnUpdateInBattle()
    {
        
    }

    /// <summary>
    /// The home state machine advances only here, once per repeat, using m_update_inteval as the
    /// step.
    /// </summary>
    protected virtual void OnUpdateInHome()
    {
        if (CurStateMachine != null)
        {
            CurStateMachine.SMUpdate(m_update_inteval);
        }
    }

    /// <summary>
    /// Runs every frame so that the swap timing does not depend on the repeat interval: 0.1 s after
    /// StartMoveStep, PreFinishMove moves this building.
    /// </summary>
    protected virtual void Update()
    {
		if(m_cur_move_step != MoveStep.None)
		{
			m_cur_move_time += Time.deltaTime;
			if (m_cur_move_step == MoveStep.NextPluckUp && m_cur_move_time > 0.1f)
			{
				PreFinishMove();
			}
        }
    }

	/// <summary>
	/// Fires for every building's upgrade, but only the upgraded building finishes it. Calling
	/// ResetData after switching to idle loads the new grade's stats and mesh, after which the mesh
	/// and makeups are rebuilt. Every building then re-checks its hint, because the tribe's
	/// resources or queue may have changed.
	/// </summary>
	protected virtual void OnBuildingUpgrade(CroodsLibs.BuildingInst inst)
	{
		if (MyInst != null && MyInst.ID == inst.ID) {
			FinishUpgrade ();
			CurStateMachine.ChangeState (BuildingIdleState.Instance);
			ResetData ();
			if (CurStateMachine.CurState is BuildingIdleState) {
				UpdateBuildingMeshByState (false);
				UpdateMakeups ();
				PlayAnimation ("Idle");
				PlayEffectIdle ();
			}

			PlayEffectFinishBuild ();
		}

		UpdateCanUpgradeStatus ();
	}

	/// <summary>
	/// A click on any other object closes this building's menu, unless the object is a makeup owned
	/// by this building, recognised by a name containing Makeup and by its Owner.
	/// </summary>
	void OnDragControlClick(GameObject obj)
	{
		if (obj != gameObject) {
			bool keep_state = false;
			if (obj.name.Contains ("Makeup")) {
				Makeup mup = obj.GetComponent<Makeup> ();
				if (mup.Owner == this) {
					keep_state = true;
				}
			}
			if (!keep_state) {
				ShowUI (false);
			}
		}
	}

	/// <summary>
	/// Stops the camera from following its target and centres it on the building over one second.
	/// </summary>
	public virtual void ShowUIOperation()
	{
		WorldManager.Instance.StopBindingCamera();
		WorldManager.Instance.MoveCameraToPos(CurPos, 1f);
	}

    protected UIBuilding m_cur_pop_menu;
    /// <summary>
    /// Ignored for another tribe, while moving, and during network play for a local instance that
    /// has no server ID yet. Opening needs the home scene and a non-destroyed state; closing
    /// happens only if this building opened a menu before.
    /// </summary>
    public virtual void ShowUI(bool show)
    {
		if ( !Common.Instance.CheckCurrentMyTribe()) {
			return;
		}

		if (m_cur_move_step != MoveStep.None) {
			return;
		}

		if (AccountInfo.WorkingOnNetwork && MyInst != null && MyInst.IsLocal) {
			return;
		}

		if (show) {
			if (!(CurStateMachine.CurState is BuildingDestroyState)) {
				if (HomeManager.Instance != null) {
					m_cur_pop_menu = UIManager.Instance.ShowBuildingPopMenu (this);
				}
			}
		} else {
			if (!show) {
				if (HomeManager.Instance != null) {
					if (m_cur_pop_menu != null) {
						UIManager.Instance.CloseBuildingPopMenu ();
					}							
				}
			}
		}
    }

	/// <summary>
	/// Same set-up as StartInBuild but with the upgrading overlay; both add the building to the
	/// home build queue.
	/// </summary>
	public void StartBuildingUpgrading()
	{
		ShowInBuild ();

		if (HomeManager.Instance != null) {
			if (m_cur_inbuild_obj == null) {
				m_cur_inbuild_obj = Common.CreateObject (UIManager.Instance.PrefabUIBuildingUpgrading, gameObject);
				m_cur_inbuild_obj.GetComponent<UIBuildingUpgrading> ().Create (this);
			}
			HomeManager.Instance.AddToBuildingQueue(this);
		}
	}

    /// <summary>
    /// Destroys every makeup object and empties the list; called before each mesh change and on
    /// death.
    /// </summary>
    void ClearMakeup()
    {
        for (int i = 0; i < m_cur_makeup_list.size; i++)
        {
            if (m_cur_makeup_list[i] != null) {
                Destroy(m_cur_makeup_list[i].gameObject);
            }
        }
        m_cur_makeup_list.Clear();
    }

	public void BuyMakeup(int makeup_id)
	{
	}

    private void OnPurchaseMakeupConfirm(GameBehaviour owner, CroodsLibs.LocalData.ProductData pdata)
    {
        if (owner == this)
        {
            DoBuyMakeup(pdata.ProductID);
        }
    }

    private void OnPurchaseMakeupCancel(GameBehaviour owner)
    {
    }

    /// <summary>
    /// Replaces the makeup of the same type: the old one is removed from the instance and the
    /// scene, then ChangeMakeup attaches and records the new one and the per-building buy event
    /// fires. makeup_id must exist in MakeupDB, because it is indexed directly.
    /// </summary>
    public void DoBuyMakeup(int makeup_id)
    {
        CroodsLibs.LocalData.MakeupData mdata = CroodsLibs.LocalDataManager.Instance.DataBank.MakeupDB[makeup_id];
        int old_id = RemoveMakeup(mdata.MyType);
        if (old_id > 0)
        {
            if (CroodsLibs.LocalDataManager.Instance.DataBank.ProductDB.ContainsKey(old_id))
            {
                CroodsLibs.LocalData.ProductData pdata = CroodsLibs.LocalDataManager.Instance.DataBank.ProductDB[old_id];
            }
        }

        ChangeMakeup(makeup_id);

        if (OnBuildingBuyMakeup != null)
        {
            OnBuildingBuyMakeup(makeup_id);
        }
    }

    /// <summary>
    /// Creates the prefab under root with identity rotation. Only objects that carry a Makeup
    /// component are initialised and tracked; otherwise null is returned and the object is left
    /// untracked.
    /// </summary>
    Makeup CreateMakeupObject(int makeup_id, GameObject prefab, GameObject root)
    {
        GameObject new_obj = Common.CreateMeshObject(prefab, root);
        new_obj.transform.localRotation = Quaternion.identity;
        Makeup new_mup = new_obj.GetComponent<Makeup>();
        if (new_mup != null)
        {
            new_mup.Create(this, makeup_id);
            m_cur_makeup_list.Add(new_mup);
        }

        return new_mup;
    }

	/// <summary>
	/// Removes the first makeup of the given type from the instance record and the scene, and
	/// returns its ProtoID, or 0 when none matches. The break stops the loop right after the list
	/// is modified.
	/// </summary>
	public int RemoveMakeup(CroodsLibs.LocalData.MakeupType mtype)
	{
		int old_id = 0;

		for (int i = 0; i < m_cur_makeup_list.size; i++) {
			Makeup mup = m_cur_makeup_list [i];
			if (mup.MyData != null && mup.MyData.MyType == mtype) {
				old_id = mup.ProtoID;
				if (MyInst != null) {
					MyInst.RemoveMakeup (old_id);
				}
				m_cur_makeup_list.Remove (mup);
				Destroy (mup.gameObject);
				break;
			}
		}

		return old_id;
	}

    /// <summary>
    /// Returns null and does nothing without ResourceManager or a MakeupDB entry. Otherwise it
    /// removes the makeup of that type, loads the prefab by name, attaches it, and records the ID
    /// on the instance and the server. Roof and Upgrade types are not recorded, so they exist only
    /// on the scene object. OnBuildingMakeupChange fires even if the prefab failed to load.
    /// </summary>
    public Makeup[] ChangeMakeup(int makeup_id)
    {
        Makeup[] mup_list = null;
        if (ResourceManager.Instance != null)
        {
            if (CroodsLibs.LocalDataManager.Instance.DataBank.MakeupDB.ContainsKey(makeup_id))
            {
                CroodsLibs.LocalData.MakeupData mdata = CroodsLibs.LocalDataManager.Instance.DataBank.MakeupDB[makeup_id];
                RemoveMakeup(mdata.MyType);

				GameObject mup_prefab = (GameObject)ResourceManager.Instance.Load(ResourceManager.ResourceType.Makeup, mdata.PrefabName);
                if (mup_prefab != null)
                {
					mup_list = AttachMakupPrefab (mdata.MyType, mup_prefab, makeup_id);
                }
                
                if (MyInst != null)
				{
					if (mdata.MyType != CroodsLibs.LocalData.MakeupType.Roof && mdata.MyType != CroodsLibs.LocalData.MakeupType.Upgrade) {
						MyInst.ChangeMakeup (makeup_id);

						if (AccountInfo.WorkingOnNetwork && !MyInst.IsLocal) {
							NetworkDispatcher.Instance.SubmitBuildingChangeMakeup (MyInst.ID, makeup_id);
						}
					}
				}

                if (OnBuildingMakeupChange != null)
                {
                    OnBuildingMakeupChange(this);
                }
            }
        }

		return mup_list;
    }

	/// <summary>
	/// Drops one existing makeup of the same type, then builds the new one. Upgrade makeups get one
	/// copy per upgrade point, and none when the mesh has no upgrade points. Other types go to
	/// their anchor: Boss shares IdolPoint, unknown types use the model root, and a missing anchor
	/// falls back to this object. When a render queue is set, makeups render 100 queues after the
	/// body.
	/// </summary>
	public Makeup[] AttachMakupPrefab(CroodsLibs.LocalData.MakeupType mtype, GameObject prefab, int id)
	{
		//check old
		for (int i = 0; i < m_cur_makeup_list.size; i++)
		{
			if (m_cur_makeup_list [i].MyData != null) {
				if (m_cur_makeup_list [i].MyData.MyType == mtype) {
					Destroy (m_cur_makeup_list [i].gameObject);
					m_cur_makeup_list.RemoveAt (i);
					break;
				}
			}
		}
			
		BetterList<Makeup> new_mup_list = new BetterList<Makeup> ();
		//create new	
		if (mtype == CroodsLibs.LocalData.MakeupType.Upgrade) {
			for (int i = 0; i < UpgradePointList.size; i++) {
				GameObject root = UpgradePointList [i];
				Makeup new_mup = CreateMakeupObject (id, prefab, root);
				new_mup_list.Add (new_mup);
			}
		} else {
			GameObject root = null;
			switch (mtype)
			{
			case CroodsLibs.LocalData.MakeupType.Flag:
				root = FlagPoint;
				break;
			case CroodsLibs.LocalData.MakeupType.Idol:
				root = IdolPoint;
				break;
			case CroodsLibs.LocalData.MakeupType.Bell:
				root = BellPoint;
				break;
			case CroodsLibs.LocalData.MakeupType.Fire:
				root = FirePoint;
				break;
			case CroodsLibs.LocalData.MakeupType.Roof:
				root = RoofPoint;
				break;
			case CroodsLibs.LocalData.MakeupType.Product:
				root = ProductRootPoint;
				break;
			case CroodsLibs.LocalData.MakeupType.Photo:
				root = PhotoPoint;
				break;
			case CroodsLibs.LocalData.MakeupType.Boss:
				root = IdolPoint;
				break;
			default:
				root = GetModelRoot ();
				break;
			}
				
			if (root == null) {
				root = gameObject;
			}

			Makeup new_mup = CreateMakeupObject (id, prefab, root);
			new_mup_list.Add (new_mup);
		}

        if ( RenderQueue > 0)
        {
            for (int i = 0; i < new_mup_list.size; i++)
            {
                new_mup_list[i].ChangeRenderQueue(RenderQueue + 100);
            }
        }

		return new_mup_list.ToArray ();
	}
		
	/// <summary>
	/// Maps the state object to the stored enum; a state not listed, such as the freeze state, is
	/// saved as Idle. The change is submitted only when the instance reports that it changed, but
	/// OnBuldingChangeState fires on every call.
	/// </summary>
	public void SaveBuildingState(BuildingState bstate)
	{
		CroodsLibs.BuildingInstState st = CroodsLibs.BuildingInstState.Idle;
		if (bstate is BuildingPreBuildState) {
			st = CroodsLibs.BuildingInstState.PreBuild;
		} else if (bstate is BuildingBuildState) {
			st = CroodsLibs.BuildingInstState.InBuild;
		} else if (bstate is BuildingDestroyState) {
			st = CroodsLibs.BuildingInstState.Destoy;
		} else if (bstate is BuildingUpgradeState) {
			st = CroodsLibs.BuildingInstState.Upgrade;
		} else if (bstate is BuildingIdleState) {
			st = CroodsLibs.BuildingInstState.Idle;
		}

		if (MyInst != null && MyInst.ChangeState (st)) {
			if (AccountInfo.WorkingOnNetwork && !MyInst.IsLocal) {
				NetworkDispatcher.Instance.SubmitBuildingChangeState (MyInst.ID, st);
			}
		}

		if (OnBuldingChangeState != null) {
			OnBuldingChangeState (this, st);
		}
	}

	/// <summary>
	/// Registers the avatar once in TempWorkerList and adds this building to its worker AI's queue;
	/// the result is always true.
	/// </summary>
	public virtual bool SetWorker(Avatar avatar)
	{
		bool set_ok = false;

		if (!TempWorkerList.Contains (avatar)) {
			TempWorkerList.Add (avatar);
		}

		if (avatar.CurAIWorker != null) {
			avatar.CurAIWorker.AttachWorkQueue (this);
		}
			set_ok = true;

		return set_ok;
	}

	/// <summary>
	/// Reverse of SetWorker, followed by OnRemoveWorker even when the avatar was not registered as
	/// a worker.
	/// </summary>
	public virtual void RemoveWorker(Avatar avatar)
	{
		if (avatar.CurAIWorker != null) {
			avatar.CurAIWorker.RemoveWorkQueue (this);
		}

		if (TempWorkerList.Contains (avatar)) {
			TempWorkerList.Remove (avatar);
		}

		if (OnRemoveWorker != null) {
			OnRemoveWorker (this, avatar);
		}
	}

	protected override void OnCheckInHome(Avatar avatar)
	{
		base.OnCheckInHome (avatar);
		if (OnBuildingCheckIn != null) {
			OnBuildingCheckIn (this, avatar);
		}
	}

	/// <summary>
	/// An avatar checking out of the home building also stops working for it.
	/// </summary>
	protected override void OnCheckOutHome(Avatar avatar)
	{
		base.OnCheckOutHome (avatar);
		RemoveWorker (avatar);
	}

	/// <summary>
	/// Arriving attackers are stacked upwards by 5 units times the current attacker count, so with
	/// 3 attackers the newcomer is raised by 15; above 10 attackers no offset is applied.
	/// </summary>
	protected override void OnCheckInBattle(Avatar avatar)
	{
		base.OnCheckInBattle (avatar);
		if (avatar.CurAIFighter != null) {
			avatar.CurAIFighter.ArrivedTarget (this);
			if (AttakerList.size <= 10) {
				avatar.SetPosition (avatar.cachedTransform.localPosition + new Vector3 (0, 5 * AttakerList.size, 0));
			}
		}
	}

	protected override void OnCheckOutBattle(Avatar avatar)
	{
		base.OnCheckOutBattle (avatar);
		if (AttakerList.Contains (avatar)) {
			AttakerList.Remove (avatar);
		}
	}

    /// <summary>
    /// True only for an idle instance whose proto has growth data for Grade+1; unlike
    /// UpdateCanUpgradeStatus, it does not check costs or queue space.
    /// </summary>
    public bool CanUpgrade()
	{
		bool can = false;

		if (MyInst != null && MyInst.MyState == CroodsLibs.BuildingInstState.Idle) {
			int next_grade = MyInst.Grade + 1;
			if (CroodsLibs.LocalDataManager.Instance.DataBank.BuildingGradeGrowthDB.ContainsKey (ProtoID) && CroodsLibs.LocalDataManager.Instance.DataBank.BuildingGradeGrowthDB [ProtoID].ContainsKey (next_grade)) {
				can = true;
			}
		}

		return can;
	}

	/// <summary>
	/// Refuses while a factory, technology or boss building has a product set, and shows a dialog
	/// instead. Otherwise the instance starts the upgrade, paid with resources or not according to
	/// use_res. On success the server is informed and the state machine enters the upgrade state;
	/// on failure a warning is shown.
	/// </summary>
	public bool DoUpgrade(bool use_res)
	{
		bool to_upgrade = false;
		if (MyInst != null) {
			if (ProductID > 0) {
				if (this is BuildingFactory || this is BuildingTechnology || this is BuildingBoss) {
					UIManager.Instance.CreateConfirmDialog (Localization.Get ("CanNotUpgrade"), Localization.Get ("BuildingInWorking"), Localization.Get ("Confirm"));
					return to_upgrade;
				}
			}

			to_upgrade = MyInst.StartUpgrade (use_res);
			if (to_upgrade) {
				if (AccountInfo.WorkingOnNetwork && !MyInst.IsLocal) {
					NetworkDispatcher.Instance.SubmitBuildingUpgrade (MyInst.ID, use_res);
				}

				CurStateMachine.ChangeState (BuildingUpgradeState.Instance);
			} else {
				CommonNetwork.Instance.BeginWarning (Localization.Get("UpgradeFailed"));
			}
		}

		return to_upgrade;
	}

	/// <summary>
	/// Visual side of a completed upgrade: removes the in-build visuals, queues a reminder, shows
	/// the building name with the upgrade message, and plays the sound and the Click animation.
	/// State changes are left to the caller.
	/// </summary>
	public void FinishUpgrade()
	{
		CloseInBuild ();

		if (RemindManager.Instance != null) {
			RemindManager.Instance.AddReminder (this, RemindManager.RemindEvent.BuildingUpgrade);
		}

		CommonNetwork.Instance.BeginWarning(MyData.Name+Localization.Get(RemindManager.RemindEvent.BuildingUpgrade.ToString()), Color.white);

		Common.PlaySound (AudioOnUpgrade);
		PlayAnimation ("Click");
	}

	/// <summary>
	/// Pays to finish the upgrade now through the instance and informs the server for server-backed
	/// instances; on failure a diamond-shortage dialog offers the Treasure store.
	/// </summary>
	public bool FinishUpgradeImmediately()
	{
		bool finished = false;

		if (MyInst != null) {
			if (MyInst.FinishUpgradingImmediately ()) {
				if (AccountInfo.WorkingOnNetwork && !MyInst.IsLocal) {
					NetworkDispatcher.Instance.SubmitBuildingUpgradeFinNow (MyInst.ID);
				}

				finished = true;
			} else {
                ConfirmDlg dlg = UIManager.Instance.ShowDiamondNotEnoughDialog();
                dlg.OnDlgConfirm = OnDlgConfirmStoreDiamond;
			}
		}

        return finished;
    }

    /// <summary>
    /// Opens the Treasure store, only when confirmed and only in the home scene.
    /// </summary>
    void OnDlgConfirmStoreDiamond(bool confirm)
    {
        if (confirm && HomeManager.Instance != null)
        {
			UIManager.Instance.ShowStore(CroodsLibs.LocalData.StoreType.Treasure, 1);
        }
    }

	/// <summary>
	/// Acts only when the instance accepts the cancel. The server is informed whenever network play
	/// is on; then the menu and in-build visuals are closed and the building dies through ToDie.
	/// </summary>
	public void CancelBuild()
	{
		if (CroodsLibs.BuildingInfo.Instance.CancelBuilding (InstID)) {
			if (AccountInfo.WorkingOnNetwork) {
				NetworkDispatcher.Instance.SubmitCancelBuilding (InstID);
			}

			ShowUI (false);
			CloseInBuild ();
			ToDie ();
		}
	}

	/// <summary>
	/// With no in-build mesh, nothing happens. Otherwise it shows the under-construction mesh,
	/// animation and effect, starts the looping sound (in the home state only) and calls up
	/// builders of the common worker proto.
	/// </summary>
	protected void ShowInBuild()
	{
		if (PrefabMeshInBuild != null)
		{
			UpdateMesh(PrefabMeshInBuild, false);
			PlayAnimation ("Work");
			PlayEffectInBuild ();
			if (Common.Instance.CurGameState == Common.GameState.Home) {
				PlaySound (AudioOnBuilding, true);
			}
			UpdateWorkers (CroodsLibs.CommonManager.Instance.WorkerProtoID);
		}
	}

	/// <summary>
	/// Stops the looping build sound on the map and resumes it on returning home while the building
	/// is being built or upgraded.
	/// </summary>
	void OnHomeStateChanged()
	{
		if (HomeManager.Instance != null && MyInst != null) {
			if (Common.Instance.CurGameState == Common.GameState.Map) {
				StopSound ();
			} else if (Common.Instance.CurGameState == Common.GameState.Home) {
				if (MyInst.MyState == CroodsLibs.BuildingInstState.InBuild || MyInst.MyState == CroodsLibs.BuildingInstState.Upgrade) {
					PlaySound (AudioOnBuilding, true);
				}
			}
		}
	}

	/// <summary>
	/// Undoes ShowInBuild by removing the effect, workers, overlay and sound.
	/// </summary>
	protected void CloseInBuild()
	{						
		CloseEffectInBuild ();
		ClearWorkers ();

		if (m_cur_inbuild_obj != null) {
			Destroy (m_cur_inbuild_obj);
			m_cur_inbuild_obj = null;
		}				
		StopSound ();
	}

    /// <summary>
    /// Closes the menu and build visuals and switches to idle, then adds a reminder, shows a
    /// message, raises the event, and plays the animation, sound and effect.
    /// </summary>
    public virtual void FinishBuild()
    {
        ShowUI(false);
		CloseInBuild ();

        if (CurStateMachine != null)
        {
            CurStateMachine.ChangeState(BuildingIdleState.Instance);
        }

		if (RemindManager.Instance != null) {
			RemindManager.Instance.AddReminder (this, RemindManager.RemindEvent.FinishBuild);
		}

		CommonNetwork.Instance.BeginWarning(MyData.Name+Localization.Get(RemindManager.RemindEvent.FinishBuild.ToString()), Color.white);

		if (OnBuildingFinishBuild != null) {
			OnBuildingFinishBuild (this);
		}

        PlayAnimation("Click");
		Common.PlaySound (AudioOnFinishBuild);
        PlayEffectFinishBuild();

        Common.DebugLog(LogLevel.Log, name + " Build Finish!");
    }

    /// <summary>
    /// Finishes through the instance, informs the server for non-local instances and runs
    /// FinishBuild; otherwise it shows the diamond-shortage dialog and returns false.
    /// </summary>
    public bool FinishBuildImmediately()
    {
        bool bflag = false;
        if (MyInst.FinishBuildImmediately())
        {
			if (AccountInfo.WorkingOnNetwork && !MyInst.IsLocal) {
				NetworkDispatcher.Instance.SubmitBuildingFinishNow (InstID);
			}

            FinishBuild();
            bflag = true;
        }
        else
        {
            ConfirmDlg dlg = UIManager.Instance.ShowDiamondNotEnoughDialog();
            dlg.OnDlgConfirm = OnDlgConfirmStoreDiamond;
        }

        return bflag;
    }

	/// <summary>
	/// Order matters here: makeups are cleared before the destroy state is entered, and the ruin is
	/// shown after it. In battle, a wood reward flies to the UI and is paid when the effect ends;
	/// outside replays, the death is recorded as a player action at the building's position.
	/// </summary>
	public override void ToDie()
	{
		base.ToDie ();
		Common.PlaySound (AudioOnDestroy);
		ClearMakeup ();
		CurStateMachine.ChangeState (BuildingDestroyState.Instance);
		ClearWorkers ();
		ShowDestroyMesh ();
		if (CroodsLibs.CommonManager.Instance.TaskRewardIncludeBuildingWoods && BattleManager.Instance != null && BattleManager.Instance.UISpriteWoods != null) {
			EffectBase eff = Common.Instance.CreateFlyingEffectWoods (1f, CurWorldPos, BattleManager.Instance.UISpriteWoods.gameObject);
			eff.OnEffectInstDestroy = OnEffectWoodsFinish;
		}

		if (BattleManager.Instance != null && BattleManager.Instance.MyPlayMode != BattlePlayMode.Replay) {
			BattleInfo.Instance.AddPlayerAction (CroodsLibs.ActionType.BuildingDeath, MyInst.Position, 0, 0f);
		}

		if (OnBuidDestroied != null) {
			OnBuidDestroied (this);
		}
	}

	/// <summary>
	/// Once the flying effect is done, pays the woods for destroying this proto at its grade.
	/// </summary>
	void OnEffectWoodsFinish()
	{
		if (BattleManager.Instance != null) {
			BattleManager.Instance.AddRewardWoods (CroodsLibs.BuildingInfo.Instance.GetWoodsByDestroy (MyInst.ProtoID, MyInst.Grade));
		}
	}

	/// <summary>
	/// Set from outside by a neighbouring building during a swap, to mark this one as lifted or put
	/// down.
	/// </summary>
	public MoveStep CurMoveStep
	{
		get
		{ 
			return m_cur_move_step; 
		}
		set
		{ 
			m_cur_move_step = value;
		}
	}

	/// <summary>
	/// Swap state: the neighbour being exchanged, the direction, the current phase and the seconds
	/// spent in that phase.
	/// </summary>
	float m_move_step_time = 0.2f;
	Building m_move_next_building;
	bool m_cur_move_to_left;
	protected MoveStep m_cur_move_step = MoveStep.None;
	float m_cur_move_time = 0f;
	/// <summary>
	/// Starts a swap with the building at Position - 1 (left) or Position + 1 (right); nothing
	/// happens when no building is there. The neighbour is lifted first, and Update performs the
	/// move 0.1 s later.
	/// </summary>
	public void StartMoveStep(bool to_left)
	{
		if (MyInst != null) {
			int pos = MyInst.Position;
			int next_pos = pos + 1;
			if (to_left) {
				next_pos = pos - 1;
			}

			m_move_next_building = WorldManager.Instance.GetBuildingByPosition (next_pos);
			if (m_move_next_building != null) {
				m_cur_move_step = MoveStep.NextPluckUp;
				m_cur_move_to_left = to_left;
				m_cur_move_time = 0f;

				m_move_next_building.CurMoveStep = MoveStep.PluckUp;
				m_move_next_building.PlayAnimation ("Pluck_up");
				Common.PlaySound (AudioOnPluckUp);
			}
		}
	}

	/// <summary>
	/// After the move this building returns to PluckUp, and the coroutine puts the neighbour down
	/// 0.2 s later.
	/// </summary>
	void FinishMoveStep()
	{
		if (m_cur_move_step == MoveStep.Moving) {
			m_cur_move_step = MoveStep.PluckUp;

			if (m_move_next_building != null) {
				StartCoroutine (WaitToPutDownNextBuilding (m_move_next_building));
			}
		}
	}

	/// <summary>
	/// Clears the neighbour's move phase so that it reacts to clicks again. The Put_down animation
	/// plays only for an idle building, while the sound always plays.
	/// </summary>
	IEnumerator WaitToPutDownNextBuilding(Building next_building)
	{
		yield return new WaitForSeconds (0.2f);
		next_building.CurMoveStep = MoveStep.None;
		if (next_building.MyInst.MyState == CroodsLibs.BuildingInstState.Idle) {
			next_building.PlayAnimation ("Put_down");
		}
		Common.PlaySound (AudioOnPutDown);
	}

	/// <summary>
	/// Enters manual move mode: opens the move UI, lifts the building, flashes the mesh, and shows
	/// the range when RangeMax is positive. EndMoveState leaves this mode.
	/// </summary>
	public void BeginMoveState()
	{
        UIManager.Instance.ShowBuildingMove(this);
		m_cur_move_step = MoveStep.PluckUp;
		m_move_step_time = PlayAnimation ("Pluck_up");
		Common.PlaySound (AudioOnPluckUp);

        if (CurMeshColor != null)
        {
            CurMeshColor.StartFlash(MeshColor.BlendMode.Plus, Color.white, new Color(0.2f,0.2f,0f,1f), 1f, 0f, true);
        }

		//show range
		if (MyData != null) {
			if (MyData.RangeMax > 0f) {
				PlayEffectRange (MyData.RangeMax);
			}
		}
	}

	/// <summary>
	/// Acts only while a move phase is active. A building in the pre-build state moves to the build
	/// state once it is put down.
	/// </summary>
	public void EndMoveState()
	{
		if (m_cur_move_step != MoveStep.None) {
			m_cur_move_step = MoveStep.None;
			Common.PlaySound (AudioOnPutDown);
			if (CurMeshColor != null) {
				CurMeshColor.StopFlash ();
			}

			if (CurStateMachine.CurState is BuildingPreBuildState) {
				CurStateMachine.ChangeState (BuildingBuildState.Instance);
			}

			if (MyInst.MyState == CroodsLibs.BuildingInstState.Idle) {
				PlayAnimation ("Put_down");
			}

			if (MyData.RangeMax > 0f) {
				CloseEffectRange ();
			}
		}
	}

	/// <summary>
	/// The phase guard makes this run once per swap. The phase changes to Moving before
	/// WorldManager moves the building, and the camera follows over 0.5 s.
	/// </summary>
	void PreFinishMove()
	{
		if (m_cur_move_step == MoveStep.NextPluckUp) {
			m_cur_move_step = MoveStep.Moving;
			m_cur_move_time = 0f;
			WorldManager.Instance.MoveBuilding(this, m_cur_move_to_left);
			WorldManager.Instance.MoveCameraToTarget (this, 0f, 0.5f);
			FinishMoveStep();
		}
	}

	/// <summary>
	/// Ignored once destroyed or while HP is below zero. For example, 50 HP and 80 damage give -30;
	/// outside replays HP is clamped to 0 and the building dies. In replay mode HP stays at -30, so
	/// the first check ignores later hits. A hit during Idle switches to the Hard animation.
	/// </summary>
	public override void TakeDamage(float damage, int att_type, GameBehaviour attacker)
	{
		if (CurStateMachine.CurState is BuildingDestroyState || CurHP < 0f) {
			return;
		}

		CurHP-=damage;
		if (CurHP <= 0f) {
			if (BattleManager.Instance == null || BattleManager.Instance.MyPlayMode != BattlePlayMode.Replay) {
				CurHP = 0f;
				ToDie ();
			}
		}

		if (IsAnimationPlaying ("Idle")) {
			PlayAnimation ("Hard");
		}

		PlayEffectHit ();
		Common.PlaySound (AudioOnHit);
	}

    public void ShowPreBuild()
    {
        ShowIdle();
    }

    /// <summary>
    /// Shows the build visuals, adds the in-build overlay once in the home scene, and enters the
    /// build queue.
    /// </summary>
    public void StartInBuild()
    {
        ShowInBuild();

		if (HomeManager.Instance != null) {
            if (m_cur_inbuild_obj == null && UIManager.Instance.PrefabUIInBuild != null) {
				m_cur_inbuild_obj = Common.CreateObject (UIManager.Instance.PrefabUIInBuild, gameObject);
				m_cur_inbuild_obj.GetComponent<UIBuildingInBuild> ().Create (this);
			}
            HomeManager.Instance.AddToBuildingQueue(this);
        }
    }

    void ShowIdle()
    {
        UpdateBuildingMeshByState(false);
        PlayAnimation("Idle");
        PlayEffectIdle();
    }

    public virtual void UpdateIdleState()
    {
        ShowIdle();
    }

    EffectBase m_effect_pre_destroy;
    /// <summary>
    /// With a pre-destroy effect, the ruin mesh waits until that effect ends in
    /// OnEffectPreDestroyFinish; otherwise the mesh swaps at once. The effect is created once, at
    /// DestroyPoint or else half a body width to the right.
    /// </summary>
    public void ShowDestroyMesh()
    {
        if (PrefabEffectPreDestroy != null)
        {
            if (m_effect_pre_destroy == null)
            {
                if (DestroyPoint != null)
                {
                    m_effect_pre_destroy = EffectManager.Instance.CreateEffect(true, PrefabEffectPreDestroy.gameObject, DestroyPoint);
                }
                else
                {
                    m_effect_pre_destroy = EffectManager.Instance.CreateEffect(true, PrefabEffectPreDestroy.gameObject, gameObject);
                    m_effect_pre_destroy.cachedTransform.localPosition += new Vector3(BodyRect.x/2f, 0f, 0f);
                }
                m_effect_pre_destroy.OnEffectInstDestroy = OnEffectPreDestroyFinish;
            }
        }
        else
        {
            if (PrefabMeshDestroy != null)
            {
                UpdateMesh(PrefabMeshDestroy, false);
            }
            PlayEffectDestroy();
        }
    }

    void OnEffectPreDestroyFinish()
    {
        if (PrefabMeshDestroy != null)
        {
            UpdateMesh(PrefabMeshDestroy, false);
        }
        PlayEffectDestroy();
    }

    /// <summary>
    /// Makeups are destroyed before the base class removes the mesh they are attached to.
    /// </summary>
    protected override void ClearMesh()
    {
        ClearMakeup();
        base.ClearMesh();
    }

    /// <summary>
    /// When the mesh actually changed, old makeups are dropped and the anchors are found again by
    /// renderer name; each renderer matches at most one name, checked in the listed order. HitPoint
    /// falls back to the first model root, and makeups are then re-attached to the new anchors.
    /// </summary>
    protected override void UpdateMesh(GameObject prefab, bool calc_bounds)
    {
		base.UpdateMesh (prefab, calc_bounds);

		if (m_mesh_changed)
        {
            ClearMakeup();
			UpgradePointList.Clear ();
            for (int i = 0; i < m_base_mesh_obj_list.size; i++)
            {
                MeshRenderer mr = m_base_mesh_obj_list[i];
                string name = mr.gameObject.name;
                if (string.IsNullOrEmpty(FlagPointName) == false && name.CompareTo(FlagPointName) == 0)
                {
                    FlagPoint = mr.gameObject;
                }
                else if (string.IsNullOrEmpty(FirePointName) == false && name.CompareTo(FirePointName) == 0)
                {
                    FirePoint = mr.gameObject;
                }
                else if (string.IsNullOrEmpty(IdolPointName) == false && name.CompareTo(IdolPointName) == 0)
                {
                    IdolPoint = mr.gameObject;
                }
                else if (string.IsNullOrEmpty(BellPointName) == false && name.CompareTo(BellPointName) == 0)
                {
                    BellPoint = mr.gameObject;
                }
                else if (string.IsNullOrEmpty(RoofPointName) == false && name.CompareTo(RoofPointName) == 0)
                {
                    RoofPoint = mr.gameObject;
                }
                else if (string.IsNullOrEmpty(ProductPointName) == false && name.CompareTo(ProductPointName) == 0)
                {
                    ProductRootPoint = mr.gameObject;
                }
                else if (string.IsNullOrEmpty(PhotoPointName) == false && name.CompareTo(PhotoPointName) == 0)
                {
                    PhotoPoint = mr.gameObject;
                }
				else if (string.IsNullOrEmpty(UpgradePointName) == false && name.CompareTo(UpgradePointName) == 0)
				{
					UpgradePointList.Add(mr.gameObject);
				}
                else if (string.IsNullOrEmpty(FloorPointName) == false && name.CompareTo(FloorPointName) == 0)
                {
                    FloorPoint = mr.gameObject;
                }
				else if (string.IsNullOrEmpty(HitPointName) == false && name.CompareTo(HitPointName) == 0)
				{
					HitPoint = mr.gameObject;
				}
				else if (string.IsNullOrEmpty(WorkerPointName) == false && name.CompareTo(WorkerPointName) == 0)
				{
					WorkerPoint = mr.gameObject;
				}
				else if (string.IsNullOrEmpty(IdlePointName) == false && name.CompareTo(IdlePointName) == 0)
				{
					IdlePoint = mr.gameObject;
				} else if (!string.IsNullOrEmpty (Idle2PointName) && name.CompareTo (Idle2PointName) == 0) {
					Idle2Point = mr.gameObject;
				}
            }

			if (HitPoint == null) {
				if (ModelRootList.Count > 0) {
					HitPoint = ModelRootList [0];
				} else if(ModelRoot != null){
					HitPoint = ModelRoot;
				}
			}

            UpdateMakeups();
        }
    }

    /// <summary>
    /// Re-attaches makeups only for idle buildings that have static data. With an instance, it
    /// applies every stored non-zero ID (skipped for display copies of the home), then the current
    /// grade's makeup with its 1-based TextureIndex, so index 2 uses the second upgrade texture.
    /// Without an instance, the prototype's default IDs are used.
    /// </summary>
    protected void UpdateMakeups()
    {
		if (MyData != null && CurStateMachine.CurState is BuildingIdleState)
		{
			if (MyInst != null) {
				if (!OnlyForDisp || MyData.MyType != CroodsLibs.LocalData.BuildingType.Home) {
					for (int i = 0; i < MyInst.Makeups.Length; i++) {
						int makeup_id = MyInst.Makeups [i];
						if (makeup_id > 0) {
							ChangeMakeup (makeup_id);
						}
					}
				}

				if (m_cur_upgrade_data != null && m_cur_upgrade_data.MakeupID > 0) {
					Makeup[] mup_list = ChangeMakeup (m_cur_upgrade_data.MakeupID);
					if (mup_list != null && mup_list.Length > 0 && m_cur_upgrade_data.TextureIndex > 0) {
						for (int i = 0; i < mup_list.Length; i++) {
							Makeup mup = mup_list [i];
							if (mup.CurMeshRenders != null && mup.UpgradeTextureList != null && m_cur_upgrade_data.TextureIndex > 0 && mup.UpgradeTextureList.Count >= m_cur_upgrade_data.TextureIndex) {
								Texture tex = mup.UpgradeTextureList [m_cur_upgrade_data.TextureIndex - 1];
								for (int j = 0; j < mup.CurMeshRenders.Length; j++) {
									MeshRenderer mr = mup.CurMeshRenders [j];
									if (mr != null && mr.material != null) {
										mr.material.mainTexture = tex;
									}
								}
							}
						}
					}
				}
			} else {
				for (int i = 0; i < m_building_data.MakeupIDs.Length; i++)
				{
					int makeup_id = m_building_data.MakeupIDs [i];
					if (makeup_id > 0) {
						ChangeMakeup (makeup_id);
					}
				}
			}

			if (OnUpdateMakeups != null) {
				OnUpdateMakeups (this);
			}
        }
    }

    /// <summary>
    /// Only one in-build effect exists at a time, shifted half the body width to the right.
    /// </summary>
    public void PlayEffectInBuild()
    {
        if (PrefabEffectInBuild != null && m_cur_in_build_effect == null)
        {
            m_cur_in_build_effect = EffectManager.Instance.CreateEffect(true, PrefabEffectInBuild.gameObject, gameObject);
            m_cur_in_build_effect.transform.localPosition += new Vector3(BodyRect.x / 2f, 0f, 0f);
        }
    }

    public void CloseEffectInBuild()
    {
        if (m_cur_in_build_effect != null)
        {
            m_cur_in_build_effect.RemoveEffect();
            m_cur_in_build_effect = null;
        }
    }

    public void PlayEffectFinishBuild()
    {
        if (PrefabEffectFinishBuild != null)
        {
            if (HomeManager.Instance != null)
            {
                EffectBase eff = EffectManager.Instance.CreateEffect(true, PrefabEffectFinishBuild.gameObject, gameObject);
                eff.transform.localPosition += new Vector3(BodyRect.x / 2f, 0f, 0f);
            }
        }
    }

	/// <summary>
	/// Home scene only, and created once. The effect attaches to IdlePoint when present, except for
	/// technology buildings, which are placed from the building origin with the half-width offset.
	/// </summary>
	protected virtual void PlayEffectWorking()
	{
		if (PrefabEffectWorking != null) {
			if (HomeManager.Instance != null) {
				if (m_cur_working_effect == null) {
					bool attach_to_idle = false;
					GameObject root = gameObject;

					bool is_technology = this is BuildingTechnology;
					if (IdlePoint != null && !is_technology) {
						attach_to_idle = true;
						root = IdlePoint;
					}

					m_cur_working_effect = EffectManager.Instance.CreateEffect (false, PrefabEffectWorking.gameObject, root);
					if (!attach_to_idle) {
						m_cur_working_effect.transform.localPosition += new Vector3 (BodyRect.x / 2f, 0f, 0f);
					} else if (is_technology) {
						m_cur_working_effect.ResetTransform ();
						m_cur_working_effect.transform.localPosition += new Vector3 (BodyRect.x / 2f, 0f, 0f);
					}
				}
			}
		}
	}

	/// <summary>
	/// One-shot version of the working effect, using the same anchor rule and adding the finish
	/// sound.
	/// </summary>
	protected virtual void PlayEffectFinishWork()
	{
		if (PrefabEffectFinishWork != null) {
			if (HomeManager.Instance != null) {
				bool attach_to_idle = false;
				GameObject root = gameObject;

				bool is_technology = this is BuildingTechnology;
				if (IdlePoint != null && !is_technology) {
					attach_to_idle = true;
					root = IdlePoint;
				}

				var eff = EffectManager.Instance.CreateEffect (false, PrefabEffectFinishWork.gameObject, root);
				if(!attach_to_idle){
					eff.transform.localPosition += new Vector3(BodyRect.x / 2f, 0f, 0f);
				}  else if (is_technology) {
					eff.ResetTransform ();
					eff.transform.localPosition += new Vector3 (BodyRect.x / 2f, 0f, 0f);
				}

				if (AudioOnFinishWork != null) {
					Common.PlaySound (AudioOnFinishWork);
				}
			}
		}
	}

	protected virtual void CloseEffectWorking()
	{
		if (m_cur_working_effect != null) {
			m_cur_working_effect.RemoveEffect ();
			m_cur_working_effect = null;
		}
	}

    /// <summary>
    /// Home scene only, and created once; offset -50 on Z as well as half the body width to the
    /// right.
    /// </summary>
    public void PlayEffectFull()
    {
        if (PrefabEffectFull != null)
        {
            if (HomeManager.Instance != null)
            {
                if (m_cur_full_effect == null)
                {
                    m_cur_full_effect = EffectManager.Instance.CreateEffect(true, PrefabEffectFull.gameObject, gameObject);
                    m_cur_full_effect.transform.localPosition += new Vector3(BodyRect.x / 2f, 0f, -50f);
                }
            }
        }
    }

    public void CloseEffectFull()
    {
        if (m_cur_full_effect != null)
        {
            m_cur_full_effect.RemoveEffect();
            m_cur_full_effect = null;
        }
    }

    /// <summary>
    /// Plays the empty effect and shows the product's icon on it when the product exists in
    /// ProductDB.
    /// </summary>
    public EffectBase PlayEffectEmpty(int product_id)
    {
        EffectBase eff = null;
        if (PrefabEffectEmpty != null)
        {
            eff = PlayEffectEmpty(PrefabEffectEmpty.gameObject);
            if (eff != null)
            {
                if (CroodsLibs.LocalDataManager.Instance.DataBank.ProductDB.ContainsKey(product_id))
                {
                    CroodsLibs.LocalData.ProductData pdata = CroodsLibs.LocalDataManager.Instance.DataBank.ProductDB[product_id];
                    eff.Create(pdata.Icon);
                }
            }
        }

        return eff;
    }

    /// <summary>
    /// Home scene only; returns null outside it or without a prefab.
    /// </summary>
    public EffectBase PlayEffectEmpty(GameObject prefab)
    {
        EffectBase eff = null;
        if (prefab != null)
        {
            if (HomeManager.Instance != null)
            {
                eff = EffectManager.Instance.CreateEffect(true, prefab, gameObject);
                eff.transform.localPosition += new Vector3(BodyRect.x / 2f, 0f, 0f);
            }
        }

        return eff;
    }

	EffectBase m_cur_range_effect_obj;
	/// <summary>
	/// Created once. The X scale is range / 100 and the Y scale is 0.75 times that, clamped to
	/// 1..5: range 400 gives 4 by 3, range 100 gives 1 by 1, and range 1000 gives 10 by 5.
	/// </summary>
	public void PlayEffectRange(float range)
	{
		if (m_cur_range_effect_obj == null) {
			if (PrefabEffectRange != null) {
				m_cur_range_effect_obj = EffectManager.Instance.CreateEffect (true, PrefabEffectRange.gameObject, gameObject);
				m_cur_range_effect_obj.transform.localPosition += new Vector3 (BodyRect.x / 2f, 0f, 0f);
				float x = 2 * range / 200f;
                float y = x*0.75f;
                if (y < 1f)
                {
                    y = 1f;
                }
                else if (y > 5f)
                {
                    y = 5f;
                }
                m_cur_range_effect_obj.transform.localScale = new Vector3(x, y, 1f);
			}
		}
	}

	public void CloseEffectRange()
	{
		if (m_cur_range_effect_obj != null) {
			m_cur_range_effect_obj.RemoveEffect ();
			m_cur_range_effect_obj = null;
		}
	}

    /// <summary>
    /// Clicks are ignored during a move. Otherwise the animation and sound play; in the home scene
    /// the menu opens, while in battle nothing more happens by default.
    /// </summary>
    public override void OnClick()
    {
		if (m_cur_move_step != MoveStep.None) {
			return;
		}
			
        base.OnClick();

        PlayAnimation("Click");
        Common.PlaySound(AudioOnClick);
        if (HomeManager.Instance != null)
        {
            OnClickInHome();
        }
        else if(BattleManager.Instance != null) {
            OnClickInBattle();
        }
    }

    protected virtual void OnClickInHome()
    {
        ShowUI(true);
    }

    protected virtual void OnClickInBattle()
    {

    }

	/// <summary>
	/// Moves up to count of product_id into the tribe. Any shortfall opens a warehouse-full dialog
	/// whose confirm jumps to a store building: product 4 goes to the money store, 5 to the woods
	/// store, others to the general store. Experience is granted for the amount actually moved, as
	/// goods for 4 and 5 and as products otherwise.
	/// </summary>
	public bool GatherStorage(int product_id, int count)
	{
		bool gathered = false;
		if (MyInst != null) {
			int gatherd_count = MyInst.GatherStorageToTribe (product_id, count);
			if (gatherd_count > 0) {
				if (AccountInfo.WorkingOnNetwork && !MyInst.IsLocal) {
					NetworkDispatcher.Instance.SubmitGatherStorage2Tribe (MyInst.ID, product_id, gatherd_count);
				}

				gathered = true;
			}

			if (gatherd_count < count) {
				ConfirmDlg dlg = UIManager.Instance.CreateConfirmDialog (Localization.Get ("WarehouseIsFull"), "", Localization.Get("GoToUpgradeWarehouse"));
				if (product_id == 4) {
					dlg.OnDlgConfirm = OnDlgConfirmMoneyStoreFull;
				} else if (product_id == 5) {
					dlg.OnDlgConfirm = OnDlgConfirmWoodsStoreFull;
				} else {
					dlg.OnDlgConfirm = OnDlgConfirmProductStoreFull;
				}
			}

			if (gathered) {
				if (OnStorageGatherToWarehouse != null) {
					OnStorageGatherToWarehouse (this);
				}

				PlayEffectEmpty (product_id);

				if (product_id == 4 || product_id == 5) {
					HomeManager.Instance.AddExpByType (this, CroodsLibs.LocalData.TribeExpEvent.GatherGoods, gatherd_count);
				} else {
					HomeManager.Instance.AddExpByType (this, CroodsLibs.LocalData.TribeExpEvent.GatherProducts, gatherd_count);
				}
			}
		}

		return gathered;
	}

    /// <summary>
    /// Gathers all storage and picks the effect size from how full it was, using integer thirds of
    /// MaxStorage. With MaxStorage 90, a storage of 20 is small, 45 is medium and 70 is large;
    /// large, and any size whose prefab is missing, uses PrefabEffectEmpty. Shortfall and
    /// experience work as in the other overload but are keyed on ProductID.
    /// </summary>
    public bool GatherStorage()
    {
        bool gathered = false;
		int gathered_count = 0;

		int gather_level = 0; // 0 - none 1 - small 2 - medium 3 - big
		if (MyInst != null && MyInst.CurStorage > 0) {
			if (MyInst.CurStorage > 0) {
				if (MyInst.CurStorage >= MyInst.MaxStorage / 3 && MyInst.CurStorage < MyInst.MaxStorage / 3 * 2) {
					gather_level = 2;
				} else if (MyInst.CurStorage >= MyInst.MaxStorage / 3 * 2) {
					gather_level = 3;
				} else {
					gather_level = 1;
				}
			}

			int old_cur_storage = MyInst.CurStorage;
			gathered_count = MyInst.GatherAllStorageToTribe ();
			if (gathered_count < old_cur_storage) {
				ConfirmDlg dlg = UIManager.Instance.CreateConfirmDialog (Localization.Get ("WarehouseIsFull"), "", Localization.Get("GoToUpgradeWarehouse"));
				if (ProductID == 4) {
					dlg.OnDlgConfirm = OnDlgConfirmMoneyStoreFull;
				} else if (ProductID == 5) {
					dlg.OnDlgConfirm = OnDlgConfirmWoodsStoreFull;
				} else {
					dlg.OnDlgConfirm = OnDlgConfirmProductStoreFull;
				}
			}

			if (gathered_count > 0) {
				if (AccountInfo.WorkingOnNetwork && !MyInst.IsLocal) {
					NetworkDispatcher.Instance.SubmitGatherAllStorage2Tribe (MyInst.ID);
				}

				gathered = true;
			}
		}


		if (gathered) {
			if (OnStorageGatherToWarehouse != null) {
				OnStorageGatherToWarehouse (this);
			}

			GameObject prefab = null;
			if (PrefabEffectEmpty != null) {
				prefab = PrefabEffectEmpty.gameObject;
			}
			if (gather_level == 1 && PrefabEffectEmptySmall != null) {
				prefab = PrefabEffectEmptySmall.gameObject;
			} else if(gather_level == 2 && PrefabEffectEmptyMedium != null) {
				prefab = PrefabEffectEmptyMedium.gameObject;
			}

			if (prefab != null) {
				PlayEffectEmpty (prefab);
			}

			if (ProductID == 4 || ProductID == 5) {
				HomeManager.Instance.AddExpByType (this, CroodsLibs.LocalData.TribeExpEvent.GatherGoods, gathered_count);
			} else {
				HomeManager.Instance.AddExpByType (this, CroodsLibs.LocalData.TribeExpEvent.GatherProducts, gathered_count);
			}
        }

        return gathered;
    }

    void OnDlgConfirmMoneyStoreFull(bool confirm)
    {
        if (confirm)
        {
			StoreFull (CroodsLibs.CommonManager.Instance.MoneyStoreProtoID);
        }
    }

	void OnDlgConfirmWoodsStoreFull(bool confirm)
	{
		if (confirm)
		{
			StoreFull (CroodsLibs.CommonManager.Instance.WoodsStoreProtoID);
		}
	}

	void OnDlgConfirmProductStoreFull(bool confirm)
	{
		if (confirm)
		{
			StoreFull (CroodsLibs.CommonManager.Instance.StoreProtoID);
		}
	}

	/// <summary>
	/// Opens the first scene building of the given proto as if the player had clicked it, in the
	/// home scene only.
	/// </summary>
	void StoreFull(int building_id)
	{
		if (HomeManager.Instance != null) {
			Building [] buildings = WorldManager.Instance.FindBuildingsByID (building_id);
			if (buildings != null && buildings.Length > 0) {
				buildings [0].OnClick ();
			}
		}
	}

	/// <summary>
	/// Picks one product of MyProductType by an index from 0 to Count - 1 chosen through
	/// NGUITools.RandomRange.
	/// </summary>
	public int GetRandomProduct()
	{
		int new_randow_id = 0;
		var list = CroodsLibs.LocalDataManager.Instance.DataBank.GetProductsByType (MyProductType);
		int rd = NGUITools.RandomRange(0, list.Count-1);
		new_randow_id = list [rd].ProductID;

		return new_randow_id;
	}

	/// <summary>
	/// Diamond price of the next queue slot from CommonManager, or 0 once the queue is at
	/// MaxQueueNum or when there is no instance.
	/// </summary>
	public int GetNewQueueNumDiamonds()
	{
		if (MyInst != null && MyInst.QueueNum < MyData.MaxQueueNum) {
			return CroodsLibs.CommonManager.Instance.ConvertQueueNumToDiamond (ProtoID, MyInst.QueueNum);
		}

		return 0;
	}

	/// <summary>
	/// A price of 0 means no purchase. Diamonds are spent before the slot is added, and QueueNum is
	/// then copied again from the instance.
	/// </summary>
	public bool BuyQueueNum()
	{
		bool sucess = false;
		int diamonds = GetNewQueueNumDiamonds ();
		if (diamonds > 0) {
			if (MyInst.MyTribeInst.UseDiamond (diamonds)) {
				sucess = MyInst.PlusQueueNum ();
				QueueNum = MyInst.QueueNum;
			} else {
				ConfirmDlg dlg = UIManager.Instance.ShowDiamondNotEnoughDialog();
				dlg.OnDlgConfirm = OnDlgConfirmStoreDiamond;
			}
		}

		return sucess;
	}

	/// <summary>
	/// First pass: temporary workers leave the bind list and stop work, and the non-permanent ones
	/// are removed. Second pass: the remaining bound avatars stop work, and non-permanent ones are
	/// removed unless this is their building.
	/// </summary>
	public virtual void ClearWorkers()
	{
		for (int i = 0; i < TempWorkerList.size; i++) {
			Avatar a = TempWorkerList [i];
			if (a != null) {
				if (BindAvatarList.Contains (a)) {
					BindAvatarList.Remove (a);
				}
				
				if (a.CurAIWorker != null) {
					a.CurAIWorker.EndWork ();
				}

				if (!a.MyInst.PermenantMember) {
					a.RemoveAvatar ();
				}
			}
		}

		//bind tribe worker and member
		for (int i = 0; i < BindAvatarList.size; i++) {
			Avatar a = BindAvatarList [i];
			if (a != null) {
				if (a.CurAIWorker != null) {
					a.CurAIWorker.EndWork ();
				}

				if (!a.MyInst.PermenantMember) {
					if (a.MyBuilding != this) {
						a.RemoveAvatar ();
					}
				}
			}
		}
	}

	/// <summary>
	/// Home scene only. Bound avatars matching worker_id (0 matches any) drop their current job or
	/// carrying, cancel walking, and are set as workers again. Non-matching or null entries are
	/// removed from the bind list, with i-- keeping the index on the next entry. If none matched, a
	/// new worker of worker_id is created and set to work; otherwise the data's default worker is
	/// created and only bound.
	/// </summary>
	public virtual void UpdateWorkers(int worker_id)
	{
		if (HomeManager.Instance != null) {
			int bind_count = 0;
			if (BindAvatarList.size > 0) {
				for (int i = 0; i < BindAvatarList.size; i++) {
					Avatar a = BindAvatarList [i];
					if (a != null) {
                        if(worker_id == 0 || a.ProtoID == worker_id)
                        {
                            if (a.CurAIWorker != null)
                            {
                                if (a.CurAIWorker.CurWorkingTarget != null)
                                {
                                    a.CurAIWorker.EndWork();
                                }
                                else if (a.CurAnimState == Avatar.AnimState.Carry)
                                {
                                    a.CurAIWorker.StopCarrying();
                                }
                            }
                            a.CurAIWorker.ClearWaitTargetList();
                            a.CancelWalk(true);
                            SetWorker(a);
					        BindAvatarToBuilding(a);
                            bind_count++;
                            continue;
                        }
					}

					BindAvatarList.RemoveAt (i);
					i--;
				}
			}

			if (bind_count == 0) {
                if (worker_id > 0)
                {
                    CreateWorker(worker_id, true);
                }
                else if (MyData.WorkerID > 0)
                {
                    CreateWorker(MyData.WorkerID, false);
                }
			}
		}
	}

	/// <summary>
	/// Generates a fresh avatar instance and spawns it at the building in the home state. The
	/// avatar is always bound, and registered as a worker only when set_worker is true.
	/// </summary>
	protected virtual Avatar CreateWorker(int proto_id, bool set_worker)
	{
		CroodsLibs.AvatarInst new_inst = CroodsLibs.AvatarInfo.Instance.GenerateAvatarInst(proto_id, 0, 1, false);
		Avatar new_worker = AvatarManager.Instance.CreateAvatar (true, new_inst.ID, Common.GameState.Home, 0, true, CurPos);
		if (new_worker != null) {
			new_worker.MyBuilding = this;
            if (set_worker)
            {
                SetWorker(new_worker);
            }
            BindAvatarToBuilding (new_worker);
		}

		return new_worker;
	}

	/// <summary>
	/// Each avatar is bound only once. The default worker proto is parented to WorkerPoint at its
	/// origin, while other avatars are moved at once to half a body width left of the building.
	/// CurIdlingTime is set to 1000.
	/// </summary>
	protected virtual void BindAvatarToBuilding(Avatar avatar)
	{
		if (!BindAvatarList.Contains (avatar)) {
			BindAvatarList.Add (avatar);

			avatar.MyBuilding = this;
			avatar.CurIdlingTime = 1000f;

			if (WorkerPoint != null && avatar.ProtoID == MyData.WorkerID) {
				avatar.gameObject.transform.parent = WorkerPoint.transform;
				avatar.gameObject.transform.localPosition = Vector3.zero;
			}
			else {
				avatar.MoveToTargetImmediatly (this, new Vector3 (-BodyRect.x / 2f, 0f, 0f), true, true);
			}
		}
	}

	/// <summary>
	/// Every out-of-control effect forces the freeze state. ReleaseOutOfControl returns to the
	/// previous state only when the count drops to 0, so overlapping effects unfreeze the building
	/// only after the last one ends.
	/// </summary>
	public override void AppendOutOfControl ()
	{
		base.AppendOutOfControl ();
		if (!(CurStateMachine.CurState is BuildingFreezeState)) {
			CurStateMachine.ChangeState (BuildingFreezeState.Instance);
		}
	}

	public override void ReleaseOutOfControl ()
	{
		base.ReleaseOutOfControl ();
		if (m_outofcontrol_count == 0 && (CurStateMachine.CurState is BuildingFreezeState)) {
			CurStateMachine.RevertToPrevState ();
		}
	}

	/// <summary>
	/// Dead avatars are dropped from the attacker and bind lists.
	/// </summary>
	protected virtual void OnAvatarDeath(Avatar avatar)
	{
		if (AttakerList.Contains (avatar)) {
			AttakerList.Remove (avatar);
		}

		if (BindAvatarList.Contains (avatar)) {
			BindAvatarList.Remove (avatar);
		}
	}
}
