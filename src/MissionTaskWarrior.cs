/*
 * Tracks a mission to gain warriors of one avatar prototype in the player's tribe or its child
 * tribes. Create keeps the prototype in m_proto_id and rewrites TargetID to the matching child
 * tribe's master instance ID, or to 0 if there is none. It then syncs progress with that
 * instance's warrior count and builds one order item from the prototype. Warrior storage additions
 * from the player's tribe, or from a tribe whose parent it is, report their count when the avatar
 * matches m_proto_id. UpdateIndicator points at the map button unless the task board is already
 * open.
 */
using UnityEngine;
using CroodsLibs ;

public class MissionTaskWarrior : MissionBase
{
	private LocalData.ProductData m_product_data ;
	private int m_proto_id ;

    protected override void Awake()
    {
        base.Awake();
		UITaskBoard.OnTaskBoardOpened += OnTaskBoardOpened ;
		TribeInst.OnTribeInstAddWarriorStorage += OnTribeInstAddWarriorStorage ;
	}
	
	protected override void OnDestroy()
	{
		base .OnDestroy () ;
		UITaskBoard.OnTaskBoardOpened -= OnTaskBoardOpened ;
		TribeInst.OnTribeInstAddWarriorStorage -= OnTribeInstAddWarriorStorage ;
	}

	public override void Create (CroodsLibs.MissionInst inst)
	{
        base.Create(inst);
		m_proto_id = MyData.TargetID ;
		if( AccountInfo.MyTribe != null && m_proto_id > 0 )
		{
			TribeInst child_inst = AccountInfo.MyTribe.FindChildTribeInstByMasterID(m_proto_id) ;
			if( child_inst != null )
			{
				// TargetID is overwritten here, so later matching by prototype uses m_proto_id
				// instead.
				MyData.TargetID = child_inst.MasterInstID ;
				int count = child_inst.GetWarriorCountByInst(MyData.TargetID) ;
				// For example, 5 warriors with FinishCount 2 passes an offset of 3.
				int offset = count - MyInst.FinishCount ;
				DoMissionAction(offset) ;
			}
			else
			{
				MyData.TargetID = 0 ;
			}
		}
		
		OrderProductList.Clear() ;
		StorageInst product = new StorageInst() ;
		product.ProductID = m_proto_id ;
		product.Count = MyData.TotalCount ;
		OrderProductList.Add(product) ;
		m_product_data = LocalDataManager.Instance.DataBank.ProductDB[m_proto_id] ;
	}
	
	protected override void UpdateIndicator ()
	{
		base .UpdateIndicator () ;
		if( UIManager.Instance.CurTaskBoard != null && UIManager.Instance.CurTaskBoard.IsOpened )
		{
			OnTaskBoardOpened( UIManager.Instance.CurTaskBoard );
		}
		else
		{
			PoinToTribeButton( "BtnMap",false );
		}
	}
	
	private void OnTaskBoardOpened(UITaskBoard board )
	{
		// This only moves the step to PointTask; no pointer is shown here.
		if( m_cur_step == MStep.WaitUIMain )
		{
			m_cur_step = MStep.PointTask ;
		}
	}

    private void OnBuldingInstFinishProduce( BuildingInst building_inst , int product_id)
    {
		if( MyData.TargetID == 0 || MyData.TargetID == product_id )
		{
			DoMissionAction( 1 );
		}
    }
	
	private void OnTribeInstAddWarriorStorage( TribeInst tribe_inst , int avatar_inst_id , int count )
	{
		if( tribe_inst.ID == AccountInfo.MyTribe.ID || tribe_inst.ParentID == AccountInfo.MyTribe.ID )
		{
			AvatarInst inst = AvatarInfo.Instance.GetAvatarInst(avatar_inst_id) ;
			// Matches the avatar prototype against the saved prototype ID, since Create may have
			// changed TargetID to an instance ID or 0.
			if( inst != null && inst.ProtoID == m_proto_id )
			{
				DoMissionAction(count) ;
			}
		}
	}
}
