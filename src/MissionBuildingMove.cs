/*
 * Mission counting building moves where the moved building or the other building in the event has
 * the target proto, or every move when TargetID is 0. Guidance marks a target building, then
 * points at the move button in its popup.
 */
using UnityEngine;

public class MissionBuildingMove : MissionBase {

	protected override void Awake ()
	{
		base.Awake ();

		WorldManager.OnBuildingMove += OnBuildingMove;
		UIBuildingPopMenu.OnBuildingPopOpened += OnBuildingPopOpened;
	}

	protected override void OnDestroy ()
	{
		base.OnDestroy ();
		
		WorldManager.OnBuildingMove -= OnBuildingMove;
		UIBuildingPopMenu.OnBuildingPopOpened -= OnBuildingPopOpened;
	}
	
	void OnBuildingMove (Building building, Building next_building)
	{
		if (MyData.TargetID == 0 || building.ProtoID == MyData.TargetID || next_building.ProtoID == MyData.TargetID) {
			DoMissionAction (1);
		}	
	}

	protected override void UpdateIndicator ()
	{
		base.UpdateIndicator ();
		
		Building[] buildings = WorldManager.Instance.FindBuildingsByID (MyData.TargetID);
		// Marks the first building of the target type and waits for its popup menu.
		if (buildings != null && buildings.Length > 0) {
			Common.Instance.ShowIndicator (buildings [0]);
			m_cur_step = MissionBase.MStep.WaitUIBuildingPop;
		}
	}

	void OnBuildingPopOpened (UIBuildingPopMenu ui)
	{
		// Only the target building's popup advances to pointing at the move button.
		if (m_cur_step == MissionBase.MStep.WaitUIBuildingPop && ui.OwnerBuilding.MyData.ID == MyData.TargetID) {
			m_cur_step = MissionBase.MStep.PointButton;

			GameObject btn_obj = GameObject.Find ("BtnMove");
			if (btn_obj) {
				Common.Instance.ShowUIPointerDelay(btn_obj.GetComponent<UIButton>(), true, 0.3f);
			}
		}
	}
}
