/*
 * Drives one farm plot in the home scene. It binds to a farm record looked up by InstID, mirrors
 * that record's state in a FarmStateMachine, and turns player actions into calls on the record,
 * optional network submissions, sounds, effects and experience awards; those actions are clearing
 * weeds, seeding, gathering and instant growth. Create must run before the state machine exists;
 * until then OnClick returns early and the once-per-second tick does nothing. A click opens one
 * popup chosen by the current state and held in m_cur_ui_obj, and clicks on any other object close
 * it.
 */
using UnityEngine;
using System;
using CroodsLibs;

public class FarmBlock : GameBehaviour {
	public enum MenuType
	{
		Growing,
		Weeds,
		Gather,
		Seed
	}
	public AudioClip AudioOnGatherProduct;
	public AudioClip AudioOnSeeding;
	public GameObject PrefabUIFarm;
	public GameObject PrefabUIFarmInGrowth;
	public GameObject PrefabUIFarmWeeds;
	public UISprite UISpriteGrand;
	public EffectBase PrefabEffectSeeding;
	[HideInInspector]
	public FarmStateMachine CurStateMachine;
	[HideInInspector]
	public int Position;
	[HideInInspector]
	public float MaxGrowingTime;
	[HideInInspector]
	public int CurGrowingStage;
	[HideInInspector]
	public int MaxGrowingStage;
	[HideInInspector]
	public int ProductID;
	[HideInInspector]
	public int ProductCount = 1;
	[HideInInspector]
	public int QueueNum;
	/// <summary>
	/// Set by the last GatherFarm call; UpdateFarmPlants reads it at growing stage 0 to show the
	/// just-harvested sprite once, then clears it.
	/// </summary>
	private bool m_finish_gathering;
	/// <summary>
	/// Tween sequence step: 1 after UpdateFarmPlants shows the first-stage icon, 2 after
	/// OnGrandTweenFinished, and back to 0 after OnPlantTweenFinished hides the sprite.
	/// </summary>
	private int m_tw_step;
	/// <summary>
	/// Looked up on every access, so it follows InstID changes at once, and it is null when
	/// FarmInfo has no record for InstID.
	/// </summary>
	public FarmInst MyInst
	{
		get { return FarmInfo.Instance.GetFarmInst (InstID); }
	}
	public float CurGrowingTime
	{
		get
		{ 
			if (MyInst != null)
			{
				// Elapsed time is measured against the shared current date-time rather than frame
				// time. For example, a record started 90 seconds ago gives 90.
				double seconds = (CommonManager.Instance.CurDateTime - MyInst.StartGrowingTime).TotalSeconds;
				return (float)seconds;
			}
			return 0;
		}
	}
	protected override void Awake ()
	{
		base.Awake ();
		// Both handlers are removed in OnDestroy so that static and singleton events stop calling
		// a destroyed block.
		DragController.OnDragControlClick += OnDragControlClick;

		if (NetworkDispatcher.Instance != null) {
			NetworkDispatcher.Instance.OnCreateFarmInstData += OnCreateFarmInstData;
		}
	}
	
	protected override void OnDestroy ()
	{
		base.OnDestroy ();
		DragController.OnDragControlClick -= OnDragControlClick;

		if (NetworkDispatcher.Instance != null) {
			NetworkDispatcher.Instance.OnCreateFarmInstData -= OnCreateFarmInstData;
		}
	}

	void OnCreateFarmInstData (FarmInst inst)
	{
		// A server-created record replaces the local placeholder only if it matches this player's
		// tribe and this plot position; the old record is removed before InstID is repointed.
		if (inst.TribeInstID == WorldManager.Instance.MyTribeInstID && inst.Position == Position)
		{
			FarmInfo.Instance.RemoveFarmInst(InstID);
			InstID = inst.ID;
			// A record still in Pre replays the weed clearing, this time without spending
			// resources.
			if (MyInst.MyState == FarmBlockState.Pre)
			{
				TryWeeds(false);
			}
		}
	}
	
	public void Create(int inst_id, int position)
	{
		// Without loaded local data the block stays unbound, and so does an inst_id of 0 or one
		// with no record: CurStateMachine stays null in those cases.
		if (LocalDataManager.Instance == null || LocalDataManager.Instance.DataBank == null) {
			return;
		}
		InstID = inst_id;
		Position = position;
		if (InstID > 0 && MyInst != null)
		{
			ProtoID = MyInst.ProtoID;
			ProductID = MyInst.ProductID;
			LocalData.BuildingData building = LocalDataManager.Instance.DataBank.BuildingDB[ProtoID];
			ProductCount = building.ProduceCount;
			WorkTime = building.WorkTime;
			LocalData.ProductData product = LocalDataManager.Instance.DataBank.ProductDB[ProductID];
			MaxGrowingTime = product.ProduceTime;
			MaxGrowingStage = 2;
			QueueNum = 1;
			CurStateMachine = new FarmStateMachine(this);
			// The first state is set with SetCurState, so only Enter runs; any other record state
			// leaves the machine with no current state.
			switch (MyInst.MyState)
			{
			case FarmBlockState.Pre:
				CurStateMachine.SetCurState(FarmPreState.Instance);
				break;
			case FarmBlockState.Waiting:
				CurStateMachine.SetCurState(FarmWaitingState.Instance);
				break;
			case FarmBlockState.Growing:
				CurStateMachine.SetCurState(FarmGrowingState.Instance);
				break;
			case FarmBlockState.GrowUp:
				CurStateMachine.SetCurState(FarmGrowUpState.Instance);
				break;
			default:
				break;
			}
		}
	}
	
	protected override void Start ()
	{
		base.Start ();
		// The first tick comes after one second, and each tick passes a fixed delta of 1.0
		// whatever time actually passed.
		InvokeRepeating("UpdateStateMachine", 1.0f, 1.0f);
	}
	
	void UpdateStateMachine()
	{
		if (CurStateMachine != null) {
			CurStateMachine.SMUpdate(1.0f);
		}
	}

	public void ChangeState(FarmBlockState new_state)
	{
		// Any open menu is closed first. The server hears of the change only if the record accepts
		// it, networking is on, and the record is not local-only. CurStateMachine is not touched
		// here.
		FarmBlockState old_state = MyInst.MyState;
		if (new_state != old_state) {
			ShowUI(false, MenuType.Gather);
			if (MyInst.ChangeState(new_state) && AccountInfo.WorkingOnNetwork && !MyInst.IsLocal)
			{
				NetworkDispatcher.Instance.SubmitFarmChangeState(MyInst.ID, new_state);
			}
		}
	}

	protected override void SetVisible (bool visible)
	{
		if (m_is_visible != visible) {
			m_is_visible = visible;
			UISpriteGrand.gameObject.SetActive(m_is_visible);
		}
	}

	void OnDragControlClick(GameObject obj)
	{
		if (obj != gameObject)
		{
			ShowUI(false, MenuType.Gather);
		}
	}

	public void TryWeeds(bool use_res)
	{
		// On success, a local-only record asks the server to create the farm, with the reply
		// handled in OnCreateFarmInstData; an existing record submits the weeding by ID. On
		// failure a purchase dialog shows the weeds cost, and confirming it retries with use_res
		// false.
		if (MyInst.DoWeeds(use_res)) 
		{
			if (AccountInfo.WorkingOnNetwork) {
				if(MyInst.IsLocal) {
					NetworkDispatcher.Instance.SubmitCreateFarm(WorldManager.Instance.MyTribeInstID, 201, Position);
				} else {
					NetworkDispatcher.Instance.SubmitFarmInstWeeds(MyInst.ID, use_res);
				}
			}
			FinishWeeds();
		} 
		else 
		{
			LocalData.ProductData product_data = new LocalData.ProductData();
			product_data.ResourceID1 = 4;
			product_data.ResourceNum1 = MyInst.GetWeedsMoney();

			UIDiamondInstead dlg = UIManager.Instance.CreateDiamondInstead(this, product_data);
			dlg.OnPurchaseConfirm = OnConfirmWeeds;
		}
	}
	
	void OnConfirmWeeds (GameBehaviour beh, LocalData.ProductData pdata) {
		TryWeeds (false);
	}
	
	void FinishWeeds()
	{ 
		CurStateMachine.ChangeState(FarmWaitingState.Instance);
		Common.PlaySound(AudioOnGatherProduct);
		// Passing 0 makes PlayEffectGathering look up ProductDB entry 0.
		PlayEffectGathering(0);
		HomeManager.Instance.AddExpByType(this, LocalData.TribeExpEvent.CreateFarm, 1);
	}
	
	public void Gathering()
	{
		// Only a plot in the GrowUp state reacts. The gather effect uses ProductID before it is
		// reset to 0, and the experience award equals ProductCount. If GatherFarm refuses, a
		// dialog offers to open the warehouse instead.
		if (CurStateMachine.CurState is FarmGrowUpState)
		{
			m_finish_gathering = MyInst.GatherFarm();
			if (m_finish_gathering)
			{
				if (AccountInfo.WorkingOnNetwork) {
					NetworkDispatcher.Instance.SubmitGatherFarmByID(MyInst.ID);
				}
				PlayEffectGathering(ProductID);
				Common.PlaySound(AudioOnGatherProduct);
				ProductID = 0;
				CurStateMachine.ChangeState(FarmWaitingState.Instance);
				HomeManager.Instance.AddExpByType(this, LocalData.TribeExpEvent.GatherProducts, ProductCount);
			}
			else
			{
				ConfirmDlg dlg = UIManager.Instance.CreateConfirmDialog(Localization.Get("WarehouseIsFull"), string.Empty, Localization.Get("GoToUpgradeWarehouse"));
				dlg.OnDlgConfirm = OnDlgConfirmProductStoreFull;
			}
		}
	}
	
	void OnDlgConfirmProductStoreFull(bool confirm)
	{
		if (confirm)
		{
			// Only the first building with the store proto ID is opened; if none is found, nothing
			// happens.
			Building[] buildings = WorldManager.Instance.FindBuildingsByID(CommonManager.Instance.StoreProtoID);
			if(buildings != null && buildings.Length > 0)
			{
				buildings[0].OnClick();
			}
		}
	}

	public void Seeding(int product_id)
	{
		if (MyInst.SeedingFarm(product_id))
		{
			ProductID = product_id;
			// MaxGrowingTime is refreshed before the machine enters Growing, so the growth popup's
			// price and progress bar read the new product's duration.
			LocalData.ProductData product = LocalDataManager.Instance.DataBank.ProductDB[ProductID];
			MaxGrowingTime = product.ProduceTime;
			if (AccountInfo.WorkingOnNetwork && !MyInst.IsLocal) {
				NetworkDispatcher.Instance.SubmitFarmSeeding(MyInst.ID, ProductID);
			}
			CurStateMachine.ChangeState(FarmGrowingState.Instance);
			Common.PlaySound(AudioOnSeeding);
			PlayEffectSeeding();
			HomeManager.Instance.AddExpByType(this, LocalData.TribeExpEvent.SeedFarm, 1);
		}
	}
	
	public void UpdateFarmPlants()
	{
		if (UISpriteGrand != null)
		{
			string icon_str = string.Empty;
			// The product is looked up before branching, so ProductID must be in ProductDB even in
			// the Pre state.
			LocalData.ProductData product = LocalDataManager.Instance.DataBank.ProductDB[ProductID];
			if (CurStateMachine.CurState is FarmPreState)
			{
				// Seeding the global generator with tribe ID × 1000 + position keeps each plot's
				// variant stable; for example, tribe 5 at position 3 seeds 5003. Range's exclusive
				// upper bound gives 1 or 2. This also resets Unity's shared random sequence.
				UnityEngine.Random.seed = MyInst.TribeInstID *1000 + MyInst.Position;
				int idx = UnityEngine.Random.Range(1, 3);
				icon_str = "Mine0" + idx.ToString();
			}
			else if (CurStateMachine.CurState is FarmGrowUpState)
			{
				icon_str = product.Icon + "GrowUp";
			}
			else if (CurGrowingStage == 0)
			{
				// Right after a harvest the alternate empty sprite shows once; clearing the flag
				// makes the next update show the normal one.
				if (m_finish_gathering)
				{
					m_finish_gathering = false;
					icon_str = "Farm02";
				}
				else
				{
					icon_str = "Farm01";
				}
			}
			else if (CurGrowingStage == 1)
			{
				// Arms step 1 so that OnGrandTweenFinished continues the sequence.
				m_tw_step = 1;
				icon_str = product.Icon;
			}
			else
			{
				// Stage n ≥ 2 appends Grow(n−1); for example, stage 3 gives the icon name plus
				// "Grow2".
				icon_str = product.Icon + "Grow" + (CurGrowingStage - 1).ToString();
			}
			// Any empty name hides the sprite instead of showing it.
			if (icon_str != string.Empty)
			{
				UISpriteGrand.gameObject.SetActive(true);
				UISpriteGrand.spriteName = icon_str;
				UISpriteGrand.MakePixelPerfect();
			}
			else
			{
				UISpriteGrand.gameObject.SetActive(false);
			}
		}
	}

	void OnGrandTweenFinished()
	{
		if (m_tw_step == 1)
		{
			LocalData.ProductData product = LocalDataManager.Instance.DataBank.ProductDB[ProductID];
			UISpriteGrand.spriteName = product.Icon;
			m_tw_step = 2;
		}
	}

	void OnPlantTweenFinished()
	{
		if (m_tw_step == 2)
		{
			UISpriteGrand.gameObject.SetActive(false);
			m_tw_step = 0;
		}
	}

	public override void OnClick ()
	{
		if (CurStateMachine == null) {
			return;
		}
		base.OnClick();
		if (CurStateMachine.CurState is FarmGrowUpState)
		{
			ShowUI(true, MenuType.Gather);
		}
		else if (CurStateMachine.CurState is FarmGrowingState)
		{
			ShowUI(true, MenuType.Growing);
		}
		else if (CurStateMachine.CurState is FarmWaitingState)
		{
			ShowUI(true, MenuType.Seed);
		}
		else if (CurStateMachine.CurState is FarmPreState)
		{
			ShowUI(true, MenuType.Weeds);
		}
	}
	
	void ShowUI(bool show, MenuType mtype)
	{
		// Menus open and close only while the player is viewing their own tribe. A show request
		// with a menu already open keeps the existing menu, even if its type differs.
		if (!Common.Instance.CheckCurrentMyTribe())
		{
			return;
		}
		if (show)
		{
			if (m_cur_ui_obj == null)
			{
				GameObject ui_prefab = PrefabUIFarm;
				if (mtype == MenuType.Growing)
				{
					ui_prefab = PrefabUIFarmInGrowth;
				}
				else if (mtype == MenuType.Weeds)
				{
					ui_prefab = PrefabUIFarmWeeds;
				}
				// The Gather and Seed menus share PrefabUIFarm and UIFarmBlockMenu; only the
				// Growing and Weeds menus have their own prefabs.
				m_cur_ui_obj = Common.CreateObject(ui_prefab, Common.Instance.UILayer);
				if (mtype == MenuType.Growing)
				{
					m_cur_ui_obj.GetComponent<UIFarmBlockInGrowth>().Create(this);
				}
				else if (mtype == MenuType.Weeds)
				{
					m_cur_ui_obj.GetComponent<UIFarmBlockWeeds>().Create(this);
				}
				else
				{
					m_cur_ui_obj.GetComponent<UIFarmBlockMenu>().Create(this, mtype);
				}
				// The menu is placed at the block's screen position, shifted by (166, 15).
				m_cur_ui_obj.transform.localPosition = Common.Instance.ConvertWorldToScreen(CurWorldPos) + new Vector2(166, 15);
			}
		}
		else
		{
			if (m_cur_ui_obj != null)
			{
				GameObject.Destroy(m_cur_ui_obj);
				m_cur_ui_obj = null;
			}
		}
	}
	
	public void PlayEffectSeeding()
	{
		if (PrefabEffectSeeding != null)
		{
			GameObject eff_seeding = Common.CreateObject(PrefabEffectSeeding.gameObject, gameObject);
			eff_seeding.GetComponent<EffectBase>().OnEffectInstDestroy += OnEffectSeedingDestoy;
			// The effect is shifted right by two thirds of BodyRect.x; the gathering effect below
			// uses the same offset.
			eff_seeding.transform.localPosition += new Vector3(BodyRect.x/3*2,0,0);
		}
		else
		{
			OnEffectSeedingDestoy();
		}
	}

	void OnEffectSeedingDestoy()
	{
	}

	public void PlayEffectGathering(int product_id)
	{
		LocalData.ProductData product = LocalDataManager.Instance.DataBank.ProductDB[product_id];
		// Gathering shows no effect if the product prefab doesn't load or has no EffectProduced.
		GameObject product_prefab = (GameObject)ResourceManager.Instance.Load(ResourceManager.ResourceType.Product, product.PrefabName);
		if (product_prefab != null)
		{
			Product p = product_prefab.GetComponent<Product>();
			if (p.EffectProduced != null)
			{
				GameObject eff_gather = Common.CreateObject(p.EffectProduced.gameObject, gameObject);
				eff_gather.transform.localPosition += new Vector3(BodyRect.x/3*2,0,0);
			}
		}
	}
	
	public bool FinishGrowthImmediately()
	{
		bool result = false;
		if (ProductID > 0 && MyInst.MyState == FarmBlockState.Growing)
		{
			// The instant grow-up is submitted to the server before the local record is checked.
			// Only if the record agrees does the plot move to GrowUp, and only then does the
			// method return true.
			if (AccountInfo.WorkingOnNetwork && !MyInst.IsLocal) {
				NetworkDispatcher.Instance.SubmitFarmGrowUpNow(MyInst.ID);
			}
			if (MyInst.GrownUpImmediately())
			{
				GrowUp();
				result = true;
			}
		}
		return result;
	}

	public void GrowUp()
	{
		if (CurStateMachine != null)
		{
			CurStateMachine.ChangeState(FarmGrowUpState.Instance);
		}
	}
}
