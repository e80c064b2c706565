/*
 * Mission counted when a boat finishes a route for the target task, or for any task when TargetID
 * is 0. Its guidance follows UI events in order: map button, task board (WaitUIMain to PointTask),
 * port info (PointTask to PointButton), then the boat mode button. It closes the pointer when the
 * reward window opens.
 */
using UnityEngine;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class MissionBoat : MissionBase {

	BoxType m_box_type;

	protected override void Awake ()
	{
		base.Awake ();

		UITaskBoard.OnTaskBoardOpened += OnTaskBoardOpened;
		UITaskBoard.OnTaskBoardChangeMode += OnTaskBoardChangeMode;
		UIPortInfo.OnPortInfoOpened += OnPortInfoOpened;
		UIBoat.OnBoatFinishRoot += OnBoatFinishRoot;
		UIRootBoxItem.OnRootBoxShowed += OnRootBoxShowed;
		UIGetReward.OnGetRewardOpened += OnGetRewardOpened;
	}

	protected override void OnDestroy ()
	{
		base.OnDestroy ();

		UITaskBoard.OnTaskBoardOpened -= OnTaskBoardOpened;
		UITaskBoard.OnTaskBoardChangeMode -= OnTaskBoardChangeMode;
		UIPortInfo.OnPortInfoOpened -= OnPortInfoOpened;
		UIBoat.OnBoatFinishRoot -= OnBoatFinishRoot;
		UIRootBoxItem.OnRootBoxShowed -= OnRootBoxShowed;
		UIGetReward.OnGetRewardOpened -= OnGetRewardOpened;
	}

	public override void Create (MissionInst inst)
	{
		base.Create (inst);

		// TargetID is read as a BoxType here.
		m_box_type = (BoxType)MyData.TargetID;
	}
	
	protected override void UpdateIndicator ()
	{
		base.UpdateIndicator ();

		if (Common.Instance.CurGameState != Common.GameState.Map) {
			// Off the map, the pointer first leads to the map button.
			PoinToTribeButton ("BtnMap", false);	
		}
	}

	void OnTaskBoardOpened (UITaskBoard board)
	{
		if (m_cur_step == MissionBase.MStep.WaitUIMain) {
			m_cur_step = MissionBase.MStep.PointTask;

			// For a target task with a parent, the board scrolls to the parent task's item and
			// points at its button.
			if (MyData.TargetID > 0) {
				TaskData task = LocalDataManager.Instance.DataBank.TaskDB [MyData.TargetID];

				if (task.ParentID > 0) {
					TaskData ptask = LocalDataManager.Instance.DataBank.TaskDB [task.ParentID];
					UITaskItem preq_ui = board.FindTaskItem (ptask.ID);

					// Any running camera move is stopped first so this move replaces it.
					board.StopMoveCameraTo ();
					board.MoveCameraTo (0.15f, preq_ui.transform.localPosition);
					Common.Instance.ShowUIPointerDelay (preq_ui.UIBtnMsgClick, true, 0.3f);
				}
			}
		}
	}

	void OnPortInfoOpened (UIPortInfo ownerui)
	{
		if (m_cur_step == MissionBase.MStep.PointTask) {
			m_cur_step = MissionBase.MStep.PointButton;
			if (ownerui.UIBtnConfirm != null) {
				Common.Instance.ShowUIPointerDelay (ownerui.UIBtnConfirm, true, 0.3f);
			}
		}
	}

	void OnTaskBoardChangeMode (UITaskBoard board, bool boat_mode)
	{
		// Every mode change while at PointButton re-points at the boat button.
		if (m_cur_step == MissionBase.MStep.PointButton) {
			Common.Instance.ShowUIPointerDelay (board.UIBtnBoat, true, 0.3f);
		}
	}

	void OnRootBoxShowed (UIRootBoxItem item)
	{
	}

	void OnGetRewardOpened ()
	{
		// Hides the pointer once rewards are shown.
		if (m_cur_step == MissionBase.MStep.PointButton) {
			Common.Instance.CloseUIPointer();
		}
	}

	void OnBoatFinishRoot (UIBoat boat, TaskInst task_inst)
	{
		if (MyData.TargetID == 0 || task_inst.MyData.ID == MyData.TargetID) {
			DoMissionAction (1);
		}
	}

	void OnBoxGetRewards (BoxInst box, int tribe_inst_id)
	{
		if (m_box_type == box.MyType && tribe_inst_id == AccountInfo.MyTribe.ID) {
			DoMissionAction (1);
		}
	}

	void OnBoatBattleFinish (BoxInst box)
	{
		if (m_box_type == box.MyType && box.TribeInstID == AccountInfo.MyTribe.ID) {
			DoMissionAction (1);
		}
	}

	void OnBoatTradeFinish (BoxInst box)
	{
		if (m_box_type == box.MyType && box.TribeInstID == AccountInfo.MyTribe.ID) {
			DoMissionAction (1);
		}
	}
}
