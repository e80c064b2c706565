/*
 * Drives a building that upgrades one of the tribe's avatar instances at a time, with ProductID
 * holding that instance's ID and 0 when idle. Setting ProductID changes the instance, tells the
 * server when online and not local, and shows or hides the working effect and in-work UI. In the
 * home scene each update finishes the upgrade once its remaining time reaches zero while the
 * building is idle; the OnAvatarInstUpgrade event then resets ProductID, warns the player and
 * plays the finish effect. The in-work UI also offers finishing at once, falling back to a diamond
 * shortage dialog that can open the store.
 */
using UnityEngine;
using static CroodsLibs.LocalData;
using CroodsLibs;

public class BuildingTechnology : Building
{
	public GameObject PrefabUIInWork;
	private GameObject m_cur_ui_in_work_obj = null;
	[HideInInspector]
	public BetterList<AvatarInst> MyAvatarInstList;

	public override int ProductID {
		get {
			if ( MyInst != null ) {
				return MyInst.ProductID;
			}
			return 0;
		}
		set {
			// Nothing happens when the value is unchanged or ChangeProductID refuses it;
			// OnStartProduct fires only for a nonzero product.
			if ( MyInst != null && MyInst.ProductID != value && MyInst.ChangeProductID( value ) )
			{
				if ( AccountInfo.WorkingOnNetwork && !MyInst.IsLocal )
				{
					NetworkDispatcher.Instance.SubmitBuildingChangeProductID( MyInst.ID, MyInst.ProductID );
				}
				if ( MyInst.ProductID > 0 ) {
					PlayEffectWorking();
					ShowUIInWork();
					if ( OnStartProduct != null ) {
						OnStartProduct( this, value );
					}
				} else {
					CloseEffectWorking();
					CloseUIInWork();
				}
			}
		}
	}

	public override float CurProduceTime {
		get {
			if ( MyInst != null && MyInst.ProductID > 0 ) {
				// Elapsed upgrade time, e.g. total 600 and remaining 150 gives 450.
				return CurAvatarInst.TotalUpgradeTime - CurAvatarInst.RemainUpgradeTime;
			}
			return 0f;
		}
	}

	public AvatarInst CurAvatarInst {
		get {
			if ( ProductID > 0 ) {
				return AvatarInfo.Instance.GetAvatarInst( ProductID );
			}
			return null;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		AvatarInfo.OnAvatarInstStartUpgrading += OnAvatarInstStartUpgrading;
		AvatarInfo.OnAvatarInstUpgrade += OnAvatarInstUpgrade;
		MyAvatarInstList = new BetterList<AvatarInst>();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		AvatarInfo.OnAvatarInstStartUpgrading -= OnAvatarInstStartUpgrading;
		AvatarInfo.OnAvatarInstUpgrade -= OnAvatarInstUpgrade;
	}

	private void OnAvatarInstStartUpgrading( AvatarInst inst )
	{
	}

	private void OnAvatarInstUpgrade( AvatarInst inst )
	{
		// Reacts only when the upgraded instance is the one this building works on.
		if ( ProductID == inst.ID ) {
			ProductID = 0;
			CommonNetwork.Instance.BeginWarning( inst.Name + Localization.Get( "AvatarUpgrade" ) );
			PlayEffectFinishWork();
		}
	}

	protected override void OnStartInHome()
	{
		base.OnStartInHome();
		if ( !Common.Instance.CheckCurrentMyTribe() ) {
			return;
		}
		UpdateWarriorList();
		// After loading, a saved product still upgrading resumes; since the setter ignores an
		// unchanged value, the effect and UI are started here directly. Otherwise the building
		// goes back to idle.
		if ( MyInst != null && MyInst.ProductID > 0 ) {
			AvatarInst avatar_inst = AvatarInfo.Instance.GetAvatarInst( MyInst.ProductID );
			if ( avatar_inst != null && avatar_inst.IsUpgrading ) {
				ProductID = MyInst.ProductID;
				PlayEffectWorking();
				ShowUIInWork();
			} else {
				ProductID = 0;
			}
		}

	}

	protected override void OnUpdateInHome()
	{
		base.OnUpdateInHome();
		if ( !Common.Instance.CheckCurrentMyTribe() ) {
			return;
		}
		if ( CurAvatarInst != null )
		{
			if ( MyInst != null && CurStateMachine.CurState is BuildingIdleState
			     && CurAvatarInst.IsUpgrading && CurAvatarInst.RemainUpgradeTime <= 0f )
			{
				AvatarInst avatar_inst = CurAvatarInst;
				// The server is told only when FinishUpgrading reports success.
				if ( avatar_inst.FinishUpgrading() ) {
					if ( AccountInfo.WorkingOnNetwork ) {
						NetworkDispatcher.Instance.SubmitAvatarUpFinNow( avatar_inst.ID );
					}
				}
			}
		}
	}

	private void UpdateWarriorList()
	{
		MyAvatarInstList.Clear();
		// Rebuilt from the tribe's WarriorInstList and sorted by instance ID so the order is
		// stable.
		for ( int i = 0; i < AccountInfo.MyTribe.WarriorInstList.Count; i++ ) {
			AvatarInst avatar_inst = AccountInfo.MyTribe.WarriorInstList[i];
			MyAvatarInstList.Add( avatar_inst );
		}
		MyAvatarInstList.Sort( CompareAvatarByID );
	}


	private int CompareAvatarByID( AvatarInst inst0, AvatarInst inst1 ) {
		return inst0.ID.CompareTo( inst1.ID );
	}

	public AvatarInst GetAvatarInstByID( int inst_id )
	{
		// Linear search; returns null when the ID is not in the list.
		for ( int i = 0; i < MyAvatarInstList.size; i++ ) {
			var avatar_inst = MyAvatarInstList[i];
			if ( avatar_inst != null && avatar_inst.ID == inst_id ) {
				return avatar_inst;
			}
		}
		return null;
	}

	public override void ShowUIOperation()
	{
		WorldManager.Instance.StopBindingCamera();
		WorldManager.Instance.MoveCameraToPos( CurPos, 1f );
		m_cur_ui_obj = UIManager.Instance.ShowWarriorUpMain( this ).gameObject;
	}

	private void ShowUIInWork()
	{
		// The in-work UI is created only while none exists, so repeat calls do nothing.
		if ( ProductID > 0 && PrefabUIInWork != null && m_cur_ui_in_work_obj == null )
		{
			string icon = string.Empty;
			AvatarInst avatar_inst = AvatarInfo.Instance.GetAvatarInst( ProductID );
			// The icon comes from the avatar's prototype entry in AvatarDB.
			AvatarData data = LocalDataManager.Instance.DataBank.AvatarDB[avatar_inst.ProtoID];
			icon = data.Icon;
			m_cur_ui_in_work_obj = Common.CreateObject( PrefabUIInWork, gameObject );
			UIBuildingInWork ui_in_work = m_cur_ui_in_work_obj.GetComponent<UIBuildingInWork>();
			ui_in_work.Create( this, ProductID, icon );
			ui_in_work.OnFinishImmediately = OnClickFinishImmediately;
		}
	}

	private void OnClickFinishImmediately()
	{
		if ( ProductID > 0 )
		{
			AvatarInst avatar_inst = AvatarInfo.Instance.GetAvatarInst( ProductID );
			// A false result leads to the diamond shortage dialog, whose confirm opens the
			// treasure store.
			if ( avatar_inst.FinishUpgradingImmediately() ) {
				if ( AccountInfo.WorkingOnNetwork && !avatar_inst.IsLocal ) {
					NetworkDispatcher.Instance.SubmitAvatarUpFinNow( avatar_inst.ID );
				}
				CloseUIInWork();
			} else {
				ConfirmDlg dlg = UIManager.Instance.ShowDiamondNotEnoughDialog();
				dlg.OnDlgConfirm = OnDlgConfirmStoreDiamond;
			}
		}
	}

	private void OnDlgConfirmStoreDiamond( bool confirm )
	{
		if ( confirm && HomeManager.Instance != null ) {
			UIManager.Instance.ShowStore( StoreType.Treasure, 1 );
		}
	}

	private void CloseUIInWork()
	{
		if ( m_cur_ui_in_work_obj != null ) {
			Destroy( m_cur_ui_in_work_obj );
		}
	}
}
