/*
 * Tracks a mission to complete one battle task, and guides the player from the map button through
 * the task board to that task's start button. Create reports completion when the task already has
 * stars, and fills OrderProductList with the task's enemy entry. When IndicateSkip is set,
 * UpdateIndicator fades the fog board and starts the task battle directly. Otherwise it begins a
 * pointer chain that OnTaskBoardOpened and OnTaskInfoOpened advance through m_cur_step, from
 * WaitUIMain to PointTask to PointStart. An upgrade of the home building can restart the indicator
 * once the task becomes valid.
 */
using UnityEngine;
using CroodsLibs ;

public class MissionTask : MissionBase
{
	private LocalData.TaskData m_task_data ;

    protected override void Awake()
    {
        base.Awake();
		UITaskBoard.OnTaskBoardOpened	+= OnTaskBoardOpened ;
		UITaskInfo.OnTaskInfoOpened		+= OnTaskInfoOpened ;
		BuildingInfo.OnBuildingUpgrade  += OnBuildingUpgrade ;
	}
	
	protected override void OnDestroy()
	{
		base .OnDestroy () ;
		UITaskBoard.OnTaskBoardOpened	-= OnTaskBoardOpened ;
		UITaskInfo.OnTaskInfoOpened		-= OnTaskInfoOpened ;
		BuildingInfo.OnBuildingUpgrade	-= OnBuildingUpgrade ;
	}

    public override bool IsValid
    {
        get
        {
			// A task is valid only if both its parent check and its home-grade check pass. The
			// second check runs only when the first succeeds.
			bool b = TaskInfo.Instance.ValidTaskByParent(AccountInfo.TribeInstID , MyData.TargetID) ;
			if( b)
			{
				b = TaskInfo.Instance.ValidTaskByHomeGrade(AccountInfo.TribeInstID , MyData.TargetID) ;
			}
			return b ;
		}
    }

	public override void Create (CroodsLibs.MissionInst inst)
	{
        base.Create(inst);
        TaskInst task_inst = AccountInfo.MyTribe.FindTaskInstByProtoID(MyData.TargetID);
        if (task_inst != null)
        {
            // Any earned star counts as completion and is reported as one action.
            if (task_inst.FinishStars > 0)
            {
                DoMissionAction(1);
            }
        }

        OrderProductList.Clear();
        // The task entry's EnermyID becomes a single order item with TotalCount as its count and
        // its numbers hidden.
        m_task_data = LocalDataManager.Instance.DataBank.TaskDB[MyData.TargetID];
        StorageInst enermy = new StorageInst();
        enermy.ProductID = m_task_data.EnermyID ;
        enermy.Count = MyData.TotalCount;
        enermy.ShowNums = false;
        OrderProductList.Add(enermy);
    }
	
	private void OnBattleResult( int task_id )
	{
		if( MyData.TargetID == 0 || task_id == MyData.TargetID )
		{
			DoMissionAction( 1 ) ;
		}
	}
	
	public override void StartIndicator( bool auto )
	{
		// An automatic start needs a valid task, while a manual start (auto false) always goes
		// ahead.
		if( IsValid || !auto )
		{
			base .StartIndicator( auto ) ;
		}
	}
	
	private void OnBuildingUpgrade( BuildingInst inst )
	{
		if( m_cur_step == MStep.None && IsCurrentMission)
		{
			// Only upgrades of the player's own home building retry the indicator, and only while
			// no step has begun and this is the current mission.
			if( WorldManager.Instance.MyHome != null && inst.ID == WorldManager.Instance.MyHome.MyInst.ID )
			{
				if( IsValid )
				{
					StartIndicator(true);
				}
			}
		}
	}
	
	protected override void UpdateIndicator ()
	{
		base .UpdateIndicator () ;
		if( MyData.IndicateSkip)
		{
			if( Common.Instance.FogBoard != null )
			{
				Common.Instance.FogBoard.AnimatedFillWindow() ;
				// OnUICoverFinish runs once the fill animation ends. It clears this callback and
				// then begins the task battle.
				Common.Instance.FogBoard.OnBGFinished = OnUICoverFinish ;
			}
		}
		else if( UIManager.Instance.CurTaskBoard != null && UIManager.Instance.CurTaskBoard.IsOpened )
		{
			m_cur_step = MStep.WaitUIMain ;
			OnTaskBoardOpened( UIManager.Instance.CurTaskBoard );
		}
		else
		{
			PoinToTribeButton( "BtnMap",false );
		}
	}
	
	private void OnUICoverFinish()
	{
		if( Common.Instance.FogBoard != null )
		{
			Common.Instance.FogBoard.OnBGFinished = null ;
		}
		BattleInfo.Instance.BeginTask(MyData.TargetID,false);
	}
	
	private void OnTaskBoardOpened( UITaskBoard board )
	{
		if( m_cur_step == MStep.WaitUIMain )
		{
			m_cur_step = MStep.PointTask ;
			// Any running camera move is stopped before moving to the target task's item.
			// MoveCameraToTask can return null, which the next check handles.
			board.StopMoveCameraTo();
			UITaskItem item = board.MoveCameraToTask(MyData.TargetID) ;
			if( item != null && item.MyChildIcon != null )
			{
				UIButton btn = item.MyChildIcon.UIBtnClick;
				if( btn != null )
				{
					Common.Instance.ShowUIPointerDelay(btn,true,0.3f,25) ;
				}
			}
		}
	}
	
	private void OnTaskInfoOpened(UITaskInfo ui )
	{
		if( m_cur_step == MStep.PointTask )
		{
			m_cur_step = MStep.PointStart ;
			// The step advances to PointStart even when a different task's info opens, but the
			// start button is pointed at only for the target task.
			if( ui.MyTaskData.ID == MyData.TargetID )
			{
				Common.Instance.ShowUIPointerDelay(ui.UIBtnStart,true,0.4f) ;
			}
		}
	}
}
