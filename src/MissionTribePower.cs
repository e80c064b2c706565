/*
 * Tracks a mission to raise the power of a child tribe. It points from the map button to a warrior
 * icon on the task board, then to the full-power button in the tribe info view. Progress follows
 * the power value carried by power updates, and reaching TotalCount clears the task board's info.
 */
using UnityEngine;
using CroodsLibs ;

public class MissionTribePower : MissionBase
{
    protected override void Awake()
    {
        base.Awake();
		UITaskBoard.OnTaskBoardOpened					+= OnTaskBoardOpened ;
		UITaskTribeInfo.OnTaskTribeInfoOpened			+= OnTaskTribeInfoOpened ;
		TribeInst.OnTribeInstPowerUpdated				+= OnTribeInstPowerUpdated ;
	}
	
	protected override void OnDestroy()
	{
		base .OnDestroy () ;
		UITaskBoard.OnTaskBoardOpened					-= OnTaskBoardOpened ;
		UITaskTribeInfo.OnTaskTribeInfoOpened			-= OnTaskTribeInfoOpened ;
		TribeInst.OnTribeInstPowerUpdated				-= OnTribeInstPowerUpdated ;
	}

	protected override void UpdateIndicator ()
	{
        base.UpdateIndicator();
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
		if( m_cur_step == MStep.WaitUIMain )
		{
			m_cur_step = MStep.PointTask ;
			if( board != null && board.gameObject.activeSelf )
			{
				for( int i = 0 ; i < board.WarriorIconList.size ; ++i )
				{
					UITaskWarriorIcon icon = board.WarriorIconList[i] ;
					// Only tribes whose Power is below 100 are candidates. The first one that
					// matches TargetID (any one when TargetID is 0) gets the pointer.
					if( icon.MyTribeInst != null && icon.MyTribeInst.Power < 100 )
					{
						if( MyData.TargetID == 0 || icon.MyTribeInst.ProtoID == MyData.TargetID )
						{
							Common.Instance.ShowUIPointerDelay(icon.UIBtnClick,true,0.1f,25) ;
							break ;
						}
					}
				}
			}
		}
	}
	
	private void OnTaskTribeInfoOpened(UITaskTribeInfo ownerui )
	{
		if( MyData.TargetID == 0 || (ownerui.MyTribeInst != null && ownerui.MyTribeInst.ProtoID == MyData.TargetID ))
		{
			if( ownerui.TribePowerInfoRoot != null )
			{
				Common.Instance.ShowUIPointerDelay(ownerui.TribePowerInfoRoot.UIBtnFullPower,true,0.3f) ;
			}
		}
	}
	
	private void OnTribeInstPowerUpdated(TribeInst tribe_inst , int nums )
	{
		// The match uses the proto ID of tribe_inst.MyTribeInst, not of tribe_inst itself.
		if( MyData.TargetID == 0 || tribe_inst.MyTribeInst.ProtoID == MyData.TargetID )
		{
            // For example, Power 60 with FinishCount 40 passes an offset of 20.
            int offset = tribe_inst.Power - MyInst.FinishCount ;
			DoMissionAction(offset) ;
			
			// This is checked after DoMissionAction, so the updated FinishCount is compared.
			if( MyInst.FinishCount >= MyData.TotalCount )
			{
				//=== finished
				if( UIManager.Instance.CurTaskBoard != null )
				{
					UIManager.Instance.CurTaskBoard.ClearAllInfo() ;
				}
			}
		}
	}
}
