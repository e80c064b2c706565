/*
 * Runs a barracks that queues warrior production for the player's tribe. The producible list holds
 * tribe warriors whose prototype has a ProductDB entry, sorted by ID and rebuilt on home start and
 * when a child tribe is added to the player's tribe. TryProduce first tries to pay with resources
 * through BuildProduct; if that fails it opens a diamond-instead dialog showing the money or
 * resource cost, and confirming calls BuildProduct again without resources. A successful
 * BuildProduct fills a slot, informs the server, starts production or announces the queue change,
 * and counts the warrior as produced.
 */
using UnityEngine;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class BuildingWarrior : BuildingFactory
{
	public delegate void DgtOnProduceAddQueue( Building building, int inst_id );
	/// <summary>
	/// Static event raised with the building and avatar instance ID after each successful queue
	/// addition.
	/// </summary>
	public static DgtOnProduceAddQueue OnProduceAddQueue;

	[HideInInspector]
	public BetterList<AvatarInst> MyAvatarInstList;
	private BuildingInst m_last_square_inst;
	private BetterList<int> m_wait_initial_child_list = new BetterList<int>();

	protected override void Awake()
	{
		base.Awake();
		TribeInst.OnChildTribeAdded += OnChildTribeAdded;
		MyAvatarInstList = new BetterList<AvatarInst>();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		TribeInst.OnChildTribeAdded -= OnChildTribeAdded;
	}

	protected override void OnStartInHome()
	{
		// Makes TryProduce's fallback cost money (resource 4) rather than the product's resource
		// list.
		UseMoneyToProduce = true;
		UpdateWarriorList();
		base.OnStartInHome();
	}

	private void UpdateWarriorList()
	{
		MyAvatarInstList.Clear();
		for ( int i = 0; i < AccountInfo.MyTribe.WarriorInstList.Count; i++ ) {
			AddAvatarInstToList( AccountInfo.MyTribe.WarriorInstList[i] );
		}
		MyAvatarInstList.Sort( CompareAvatarByID );
	}

	private void AddAvatarInstToList( AvatarInst avatar_inst )
	{
		// Only warriors with a ProductDB entry are kept, since TryProduce reads that entry by
		// ProtoID.
		if ( avatar_inst.MyType == AvatarType.Warrior && LocalDataManager.Instance.DataBank.ProductDB.ContainsKey( avatar_inst.ProtoID ) ) {
			MyAvatarInstList.Add( avatar_inst );
		}
	}

	private int CompareAvatarByID( AvatarInst inst0, AvatarInst inst1 ) {
		return inst0.ID.CompareTo( inst1.ID );
	}

	public AvatarInst GetAvatarInstByID( int inst_id )
	{
		for ( int i = 0; i < MyAvatarInstList.size; i++ ) {
			var avatar_inst = MyAvatarInstList[i];
			if ( avatar_inst != null && avatar_inst.ID == inst_id ) {
				return avatar_inst;
			}
		}
		return null;
	}

	public void TryProduce( AvatarInst avatar_inst )
	{
		// Needs the instance in the list and a free slot, e.g. 2 in production with QueueNum 3
		// passes; otherwise the NoMoreQueue warning shows.
		if ( MyAvatarInstList.Contains( avatar_inst ) && MyInst.CurInProducingCount < QueueNum )
		{
			if ( !BuildProduct( avatar_inst, true ) ) {
				// Paying with resources failed: builds a cost record for the dialog, money as
				// resource 4 or the product's resources.
				ProductData pdb = LocalDataManager.Instance.DataBank.ProductDB[avatar_inst.ProtoID];
				ProductData new_pdata = new ProductData();
				new_pdata.ProductID = avatar_inst.ID;
				if ( UseMoneyToProduce ) {
					new_pdata.ResourceID1 = 4;
					new_pdata.ResourceNum1 = pdb.Money;
				} else {
					new_pdata.ProduceResources = pdb.ProduceResources;
				}
				// The barracks UI stays hidden while the dialog is open and is shown again by
				// either callback.
				if ( m_cur_ui_obj != null ) {
					m_cur_ui_obj.SetActive( false );
				}
				var di_ui = UIManager.Instance.CreateDiamondInstead( this, new_pdata );
				di_ui.OnPurchaseConfirm = OnPurchaseConfirm;
				di_ui.OnPurchaseCancel = OnPurchaseCancel;
				UIManager.Instance.SetWarriorVisible( false );
			}
		} else {
			CommonNetwork.Instance.BeginWarning( Localization.Get( "NoMoreQueue" ) );
		}
	}

	private void OnPurchaseConfirm( GameBehaviour owner, ProductData pdata )
	{
		if ( m_cur_ui_obj != null ) {
			m_cur_ui_obj.SetActive( true );
		}
		// The dialog hands back only ProductData, so the avatar is looked up again by ID.
		AvatarInst avatar_inst = GetAvatarInstByID( pdata.ProductID );
		if ( avatar_inst != null ) {
			BuildProduct( avatar_inst, false );
		}
		UIManager.Instance.SetWarriorVisible( true );
	}

	private void OnPurchaseCancel( GameBehaviour owner )
	{
		if ( m_cur_ui_obj != null )
		{
			m_cur_ui_obj.SetActive( true );
		}
		UIManager.Instance.SetWarriorVisible( true );
	}

	public bool BuildProduct( AvatarInst avatar_inst, bool use_resource )
	{
		bool result = false;
		// Every check must pass, ending with InsertWarriorSlot, which adds one unit and may spend
		// resources.
		if ( MyAvatarInstList.Contains( avatar_inst ) && MyInst.CurInProducingCount < QueueNum && MyInst != null && MyInst.InsertWarriorSlot( avatar_inst.ID, 1, use_resource ) )
		{
			result = true;
			if ( AccountInfo.WorkingOnNetwork ) {
				NetworkDispatcher.Instance.SubmitBuildingAddWarriorSlot( MyInst.ID, avatar_inst.ID, 1, use_resource );
			}
			PlayAnimation( "Click" );
			// An idle building (ProductID 0) starts producing; a busy one only announces the
			// longer queue.
			if ( ProductID == 0 ) {
				GenNewProduction( false );
			} else if ( OnProduceQueueUpdate != null ) {
				OnProduceQueueUpdate( this );
			}
			if ( OnProduceAddQueue != null ) {
				OnProduceAddQueue( this, avatar_inst.ID );
			}
			// The tribe's RemindAvatarCount drops only on a warrior's first production.
			if(avatar_inst.ProducedCount == 0)
			{
				avatar_inst.MyTribeInst.RemindAvatarCount--;
			}
			avatar_inst.AddProducedCount();
			if ( AccountInfo.WorkingOnNetwork && !MyInst.IsLocal  ) {
				NetworkDispatcher.Instance.SubmitWarriorProduceCount( avatar_inst.ID );
			}
		}
		return result;
	}

	public override bool FinishProduceImmediately( bool close_ui )
	{
		bool result = false;
		// Finishes only when the product fits in storage; on success the camera moves to the last
		// square building if it still exists.
		if ( CanProductInStorage ) {
			result = base.FinishProduceImmediately( close_ui );
			if ( result ) {
				if ( m_last_square_inst != null ) {
					Building building = WorldManager.Instance.GetBuildingByInstID( m_last_square_inst.ID );
					if ( building != null ) {
						WorldManager.Instance.MoveCameraToTarget( building, 0f, 1f );
					}
				}
			}
		}
		return result;
	}

	private void OnChildTribeAdded( CroodsLibs.TribeInst parent, CroodsLibs.TribeInst child )
	{
		// Only child tribes of the player's own tribe refresh the list.
		if ( parent.ID == AccountInfo.MyTribe.ID ) {
			UpdateWarriorList();
		}
	}

	protected override void OnClickInHome()
	{
		// A click plays the animation and sound and opens the pop menu rather than the barracks UI
		// directly.
		PlayAnimation( "Click" );
		Common.PlaySound( AudioOnClick );
		UIManager.Instance.ShowBuildingPopMenu( this );
	}

	public override void ShowUIOperation()
	{
		WorldManager.Instance.StopBindingCamera();
		WorldManager.Instance.MoveCameraToPos( CurPos, 1f );
		m_cur_ui_obj = UIManager.Instance.ShowWarrior( this );
	}
}
