/*
 * A spawn building whose ProductID holds the ID of an avatar instance that is being upgraded, not
 * a product. Setting it records the change on the building instance, reports it when networked,
 * and turns the working effect and the in-work UI on or off. Upgrade progress is read from that
 * avatar instance, and OnUpdateInHome completes the upgrade once no time remains. The building's
 * makeup follows the fighter bound to it and is refreshed on start, on bind changes and on this
 * building's upgrades. Static event handlers are added in Awake and removed in OnDestroy.
 */
using CroodsLibs;
using static CroodsLibs.LocalData;
using UnityEngine;

public class BuildingBoss : BuildingSpawn
{
    #region Fields
    public GameObject PrefabUIInWork;
	#endregion

	#region Fields
    GameObject m_cur_ui_in_work_obj = null;
    #endregion

    #region Properties
    public override int ProductID
	{
		get
		{
			if (MyInst != null)
			{
				return MyInst.ProductID;
			}
			return 0;
		}
		set
		{
			// Assigning the current value does nothing; the side effects run only when
			// ChangeProductID accepts the change.
			if (MyInst != null && MyInst.ProductID != value)
			{
				if (MyInst.ChangeProductID(value))
				{
					// Changes on local instances are not sent to the network.
					if (AccountInfo.WorkingOnNetwork && !MyInst.IsLocal)
					{
						NetworkDispatcher.Instance.SubmitBuildingChangeProductID(MyInst.ID, MyInst.ProductID);
					}
					if (MyInst.ProductID > 0)
					{
						PlayEffectWorking();
						ShowUIInWork();
					}
					else
					{
						CloseEffectWorking();
						CloseUIInWork();
					}
				}
			}
		}
	}
	public float ProduceTime
	{
		get
		{
			if (MyInst != null && MyInst.ProductID > 0 && CurAvatarInst != null)
			{
				return CurAvatarInst.TotalUpgradeTime;
			}
			return 0;
		}
	}
	public override float CurProduceTime
	{
		get
		{
			if (MyInst != null && MyInst.ProductID > 0 && CurAvatarInst != null)
			{
				// Elapsed time is total minus remaining; for example, a total of 600 with 150
				// remaining gives 450.
				return CurAvatarInst.TotalUpgradeTime - CurAvatarInst.RemainUpgradeTime;
			}
			return 0;
		}
	}
	public AvatarInst CurAvatarInst
	{
		get
		{
			if (ProductID > 0)
			{
				return AvatarInfo.Instance.GetAvatarInst(ProductID);
			}
			return null;
		}
	}
	#endregion

	#region Methods
	protected override void Awake()
    {
        base.Awake();
        AvatarInfo.OnAvatarInstUpgrade += OnAvatarInstUpgrade;
		BuildingInst.OnBuldingInstChangeBindFighter += OnBuldingInstChangeBindFighter;
        BuildingInfo.OnBuildingUpgrade += OnOtherBuildingUpgrade;
	}
    protected override void OnDestroy()
    {
        base.OnDestroy();
        AvatarInfo.OnAvatarInstUpgrade -= OnAvatarInstUpgrade;
		BuildingInst.OnBuldingInstChangeBindFighter -= OnBuldingInstChangeBindFighter;
		BuildingInfo.OnBuildingUpgrade -= OnOtherBuildingUpgrade;
	}
	protected override void OnStartInHome()
	{
		base.OnStartInHome();
		m_cur_tick_time = 0f;
		if (MyInst != null && MyInst.ProductID > 0)
		{
			PlayEffectWorking();
			ShowUIInWork();
		}
		if (MyInst.BindFighterInstID > 0)
		{
			OnBuldingInstChangeBindFighter(MyInst, MyInst.BindFighterInstID);
		}
	}
	private void OnBuldingInstChangeBindFighter(BuildingInst inst, int fighter_id)
	{
		// Applies only while the instance is Idle: a positive fighter ID switches to the makeup
		// matched to that fighter's proto, and zero or less removes the Boss makeup.
		if (MyInst != null && inst.ID == MyInst.ID && MyInst.MyState == BuildingInstState.Idle)
		{
			if (fighter_id > 0)
			{
				AvatarInst fighter_inst = AvatarInfo.Instance.GetAvatarInst(fighter_id);
				if (fighter_inst != null)
				{
					MakeupData mdata = LocalDataManager.Instance.DataBank.FindMakeupByWarriorID(fighter_inst.ProtoID);
					if (mdata != null)
					{
						ChangeMakeup(mdata.ID);
					}
				}
			}
			else
			{
				RemoveMakeup(MakeupType.Boss);
			}
		}
	}
	private void OnOtherBuildingUpgrade(BuildingInst inst)
	{
		if(MyInst!=null && MyInst.ID==inst.ID && MyInst.BindFighterInstID > 0)
		{
			// An upgrade of this building reapplies the bound fighter's makeup.
			OnBuldingInstChangeBindFighter(MyInst, MyInst.BindFighterInstID);
		}
	}
	protected override void OnUpdateInHome()
	{
		base.OnUpdateInHome();
		// Completion is tried only while the state machine is idle and the avatar still reports
		// upgrading with no time left.
		if (CurAvatarInst!=null && MyInst!=null && CurStateMachine.CurState is BuildingIdleState
			&& CurAvatarInst.IsUpgrading &&  CurAvatarInst.RemainUpgradeTime<=0)
		{
			AvatarInst inst = CurAvatarInst;
			if (inst.FinishUpgrading())
			{
				if (AccountInfo.WorkingOnNetwork)
				{
					NetworkDispatcher.Instance.SubmitAvatarUpFinNow(inst.ID);
				}
			}
		}
	}

	protected override void InitialAvatars()
	{
		// Avatars are created only when a BattleManager exists.
		if (BattleManager.Instance != null)
		{
			base.InitialAvatars();
		}
	}

	public override void ShowUIOperation()
    {
		WorldManager.Instance.StopBindingCamera();
		WorldManager.Instance.MoveCameraToPos(CurPos, 1f);
		m_cur_ui_obj = UIManager.Instance.ShowBossUpMain(this).gameObject;
	}
	void ShowUIInWork()
	{
		// The null check on the stored UI object keeps a second in-work UI from being created.
		if (ProductID > 0 && PrefabUIInWork != null && m_cur_ui_in_work_obj == null)
		{
			string icon = string.Empty;
			AvatarInst cur_inst = AvatarInfo.Instance.GetAvatarInst(ProductID);
			if (cur_inst != null)
			{
				AvatarData adata = LocalDataManager.Instance.DataBank.AvatarDB[cur_inst.ProtoID];
				icon = adata.Icon;
				m_cur_ui_in_work_obj = Common.CreateObject(PrefabUIInWork, this.gameObject);
				UIBuildingInWork ui_bip = m_cur_ui_in_work_obj.GetComponent<UIBuildingInWork>();
				ui_bip.Create(this, ProductID, icon);
				ui_bip.OnFinishImmediately = OnClickFinishImmediately;
			}
			else
			{
				// If the avatar instance no longer exists, the ID is cleared through the property
				// setter, which also closes the working effect and the UI.
				ProductID = 0;
				CloseUIInWork();
			}
		}
	}
	void OnClickFinishImmediately()
	{
		if (ProductID > 0)
		{
			AvatarInst avatar_inst = AvatarInfo.Instance.GetAvatarInst(ProductID);
			if (avatar_inst.FinishUpgradingImmediately())
			{
				if (AccountInfo.WorkingOnNetwork && !avatar_inst.IsLocal)
				{
					NetworkDispatcher.Instance.SubmitAvatarUpFinNow(avatar_inst.ID);
				}
				CloseUIInWork();
			}
			else
			{
				// A false result from FinishUpgradingImmediately leads to the diamond shortage
				// dialog, and confirming it opens the Treasure store.
				ConfirmDlg dlg_cmp = UIManager.Instance.ShowDiamondNotEnoughDialog();
				dlg_cmp.OnDlgConfirm = OnDlgConfirmStoreDiamond;
			}
		}
	}
	void OnDlgConfirmStoreDiamond(bool confirm)
	{
		if (confirm && HomeManager.Instance != null)
		{
			UIManager.Instance.ShowStore(StoreType.Treasure, 1);
		}
	}
	void OnAvatarInstUpgrade(AvatarInst inst)
	{
		// When the tracked avatar finishes upgrading, ProductID is reset to 0, which through the
		// setter closes the effect and UI, and a warning names the avatar.
		if (ProductID == inst.ID)
		{
			ProductID = 0;
			CommonNetwork.Instance.BeginWarning(inst.Name + Localization.Get("AvatarUpgrade"));
		}
	}
	void CloseUIInWork()
	{
		if (m_cur_ui_in_work_obj != null)
		{
			Destroy(m_cur_ui_in_work_obj);
		}
	}
	#endregion
}
