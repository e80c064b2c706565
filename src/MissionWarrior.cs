/*
 * Tracks a mission to produce warriors, either of one avatar prototype or of any kind when the
 * prototype is 0, and points the player through the warrior building UI to the matching warrior
 * icon. Create rewrites TargetID from the prototype to the child tribe's master instance ID. With
 * prototype 0, it instead resets progress and reports the tribe's total warrior count. Finished
 * products report their counts, and queued orders raise m_cur_queue_count so RemainCount drops
 * before production ends. OnChildTribeAdded fills in TargetID when a child tribe whose master has
 * the prototype is added later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CroodsLibs ;

public class MissionWarrior : MissionBase
{
	private LocalData.ProductData m_product_data ;
	private int m_proto_id ;
	/// <summary>
	/// Counts production orders queued for the target instance. It is only ever incremented, in
	/// OnProduceAddQueue, and it lowers RemainCount.
	/// </summary>
	private int m_cur_queue_count ;
	/// <summary>
	/// Icon of the target warrior, found when the warrior UI opens. It stays null when TargetID is
	/// 0 or no icon matches.
	/// </summary>
	private UIWarriorIcon m_cur_warrior_icon = null ;

    protected override void Awake()
    {
        base.Awake();
		Building.OnFinishProduct	+= OnFinishProduct ;
		BuildingWarrior.OnProduceAddQueue += OnProduceAddQueue ;
		UIWarrior.OnUIWarriorOpened += OnUIWarriorOpened ;
		TribeInst.OnChildTribeAdded += OnChildTribeAdded ;
	}
	
	protected override void OnDestroy()
	{
		base .OnDestroy () ;
		Building.OnFinishProduct	-= OnFinishProduct ;
		BuildingWarrior.OnProduceAddQueue -= OnProduceAddQueue ;
		UIWarrior.OnUIWarriorOpened -= OnUIWarriorOpened ;
		TribeInst.OnChildTribeAdded -= OnChildTribeAdded ;
	}

	public override void Create (CroodsLibs.MissionInst inst)
	{
        base.Create(inst);
		m_proto_id = MyData.TargetID ;
		if( AccountInfo.MyTribe != null )
		{
			if( m_proto_id > 0 )
			{
				TribeInst child_inst = AccountInfo.MyTribe.FindChildTribeInstByMasterID(m_proto_id) ;
				if( child_inst != null )
				{
					MyData.TargetID = child_inst.MasterInstID ;
					int count = AccountInfo.MyTribe.GetWarriorCountByInst(MyData.TargetID) ;
					DoMissionAction(count - MyInst.FinishCount) ;
				}
				else
				{
					MyData.TargetID = 0 ;
				}
			}
			else
			{
				// With no prototype every warrior counts. The finish count is cleared, and on the
				// server too when online, and then the whole total warrior count is reported.
				MyInst.ClearFinishCount() ; // proto = 0 for all 
				if( AccountInfo.WorkingOnNetwork )
				{
					NetworkDispatcher.Instance.SubmitCleanMissionFinishCount(MyInst.ID) ;
				}
				int count = AccountInfo.MyTribe.GetTotalWarriorCount() ;
				DoMissionAction(count) ;
			}
		}
		
		OrderProductList.Clear() ;
		StorageInst product = new StorageInst() ;
		product.ProductID = m_proto_id ;
		product.Count = MyData.TotalCount ;
		OrderProductList.Add(product) ;
		m_product_data = LocalDataManager.Instance.DataBank.ProductDB[m_proto_id] ;
	}
	
	private void OnFinishProduct( Building building , int inst_id , int count )
	{
		if( building.ProtoID == CommonManager.Instance.WarriorProtoID )
		{
			// With a target set, only products of that instance count. With TargetID 0, every
			// finished product of a warrior building counts.
			if(MyData.TargetID > 0)
			{
				if( inst_id == MyData.TargetID )
				{
					DoMissionAction( count ) ;
				}
			}
			else
			{
				DoMissionAction( count ) ;
			}
		}
	}
	
	private void OnProduceAddQueue( Building building , int inst_id )
	{
		if( building.ProtoID == CommonManager.Instance.WarriorProtoID )
		{
			if( MyData.TargetID > 0 && inst_id == MyData.TargetID )
			{
				m_cur_queue_count ++ ;
				
				// While pointing at a warrior, a queue that covers the remaining count closes the
				// pointer unless IndicateSkip is set. Otherwise the pointer is refreshed after the
				// coroutine's wait.
				if( m_cur_step == MStep.PointWarrior )
				{
	                if (RemainCount <= 0 && !MyData.IndicateSkip)
	                {
						Common.Instance.CloseUIPointer() ;
					}
					else
					{
						StartCoroutine(WaitToPointWarriorIcon()) ;
					}
				}
			}
		}
	}
	
	protected override void UpdateIndicator ()
	{
		base .UpdateIndicator () ;
		PoinToTribeButton( "BtnWarrior" ,true) ;
	}
	
	private void OnUIWarriorOpened( UIWarrior ui )
	{
		if( m_cur_step == MStep.WaitUIMain )
		{
			m_cur_step = MStep.PointWarrior ;
			if( MyData.TargetID > 0 )
			{
				for( int i = 0 ; i < ui.CurWarriorIconList.size; ++i )
				{
					UIWarriorIcon icon = ui.CurWarriorIconList[i];
					if( icon.MyAvatarInst.ID == MyData.TargetID )
					{
						m_cur_warrior_icon = icon  ;
						break ;
					}
				}
				// The coroutine waits 0.3 seconds before calling UpdateWarriorIconPoiter. If no
				// icon matched, nothing is shown.
				StartCoroutine(WaitToPointWarriorIcon()) ;
			}
		}
	}
	
	private void UpdateWarriorIconPoiter()
	{
		if( m_cur_warrior_icon != null )
		{
			if( RemainCount > 0 )
			{
				// The last argument is true only while more than one unit remains.
				Common.Instance.ShowUIPointer(m_cur_warrior_icon.UIBtnMsgClick,true,Vector3.zero,(RemainCount > 1)) ;
			}
			else if( MyData.IndicateSkip )
			{
				GameObject obj = GameObject.Find( "BtnFinishImmediately") ;
				if( obj != null )
				{
					Common.Instance.ShowUIPointerDelay(obj.GetComponent<UIButton>(),true,0.3f) ;
				}
			}
		}
	}
	
	public int RemainCount
	{
		get
		{
			// For example, TotalCount 10, FinishCount 3 and 4 queued gives 3. The result can go
			// below zero.
			return MyData.TotalCount - MyInst.FinishCount - m_cur_queue_count ;
		}
	}
	
	private IEnumerator WaitToPointWarriorIcon()
	{
		yield return new WaitForSeconds(0.3f) ;
		UpdateWarriorIconPoiter() ;
	}
	
	private void OnChildTribeAdded( TribeInst parent_inst , TribeInst child_inst )
	{
		// TargetID is filled only while it is still 0, so it binds to the first matching child
		// added to the player's tribe.
		if( MyData.TargetID == 0 && parent_inst.ID == AccountInfo.MyTribe.ID )
		{
			AvatarInst host_inst = AvatarInfo.Instance.GetAvatarInst(child_inst.MasterInstID) ;
			if( host_inst != null && host_inst.ProtoID == m_proto_id )
			{
				MyData.TargetID = host_inst.ID ;
			}
		}
	}
}
