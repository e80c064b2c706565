/*
 * Tracks a mission to raise buildings of one prototype to the grade held in MyData.TotalCount, and
 * guides the player to the upgrade button. Awake subscribes to the building upgrade events, two
 * UI-open events and game-state changes, and OnDestroy removes each subscription. Create credits
 * any grade already reached. UpdateIndicator stores the first building still below the target
 * grade in m_target_building and sets m_cur_step. The pop-menu and info-panel handlers then move
 * that step from WaitUIBuildingPop to PointButton as each panel opens. Progress is added as the
 * building's grade minus FinishCount.
 */
using UnityEngine;

using BuildingInstState = CroodsLibs.BuildingInstState;
using BuildingInfo = CroodsLibs.BuildingInfo;

public class MissionBuildingUpgrade : MissionBase
{
	/// <summary>
	/// Set by UpdateIndicator and compared by reference in the UI handlers, so pointers only appear
	/// for panels that belong to this building.
	/// </summary>
	Building m_target_building=null;
	public MissionBuildingUpgrade() : base(){ }
	protected override void Awake ()
	{
		base.Awake ();
		
		BuildingInfo.OnBuildingStartUpgrade += OnBuildingStartUpgrade;
		BuildingInfo.OnBuildingUpgrade += OnBuildingUpgrade;
		
		UIBuildingPopMenu.OnBuildingPopOpened += OnBuildingPopOpened;
		UIBuildingInfo.OnBuildingInfoOpened += OnBuildingInfoOpened;

		Common.OnGameStateChanged += OnHomeStateChanged;
	}

	protected override void OnDestroy ()
	{
		base.OnDestroy ();

		BuildingInfo.OnBuildingStartUpgrade -= OnBuildingStartUpgrade;
		BuildingInfo.OnBuildingUpgrade -= OnBuildingUpgrade;
		
		UIBuildingPopMenu.OnBuildingPopOpened -= OnBuildingPopOpened;
		UIBuildingInfo.OnBuildingInfoOpened -= OnBuildingInfoOpened;

		Common.OnGameStateChanged -= OnHomeStateChanged;
	}

	public override void Create (CroodsLibs.MissionInst inst)
	{
		base.Create (inst);

		CroodsLibs.BuildingInst[] inst_list = AccountInfo.MyTribe.FindBuildingInstsByProtoID (MyData.TargetID);
		if( inst_list!=null && inst_list.Length>0 )
		{
			for(int i=0;i<inst_list.Length;++i )
			{
				CroodsLibs.BuildingInst building_inst = inst_list[i];
				// TotalCount is used as the target grade here, and only the first building at or
				// above it counts. With target 3, a building at grade 4 and FinishCount 1,
				// DoMissionAction receives 3.
				if( building_inst.Grade>=MyData.TotalCount )
				{
					DoMissionAction( building_inst.Grade - MyInst.FinishCount );
					break;
				}
			}
		}
		
		// The order list holds a single entry: the target prototype id paired with TotalCount.
		OrderProductList.Clear ();
		CroodsLibs.StorageInst order1=new CroodsLibs.StorageInst ();
		order1.ProductID=MyData.TargetID;
		order1.Count=MyData.TotalCount;
		OrderProductList.Add (order1);
	}

	protected override void UpdateIndicator ()
	{
		base.UpdateIndicator ();

		Building[] building_list = WorldManager.Instance.FindBuildingsByID (MyData.TargetID);
		if (building_list != null && building_list.Length > 0) {
			for (int i=0;i<building_list.Length;++i) {
				Building building = building_list [i];
				if (building.MyInst.Grade < MyData.TotalCount) {
					m_target_building = building;
					break;
				}
			}
		}
		
		if (m_target_building != null) {
			// Guidance is shown for an idle building, or for one already upgrading when skip
			// guidance is enabled.
			if (m_target_building.MyInst.MyState == BuildingInstState.Idle || (m_target_building.MyInst.MyState == BuildingInstState.Upgrade && MyData.IndicateSkip)) {
				if( HomeManager.Instance!=null && Common.Instance.CurGameState == Common.GameState.Map ) //在世界地图
				{
					// On the world map, the player is first pointed to the back-to-home button,
					// after a 0.3 s delay and with the pointer raised 20 units.
					m_cur_step = MStep.WaitUITribeInfo;
					GameObject go = GameObject.Find( "BtnBackToHome" ) as GameObject;
					if( go!=null )
					Common.Instance.ShowUIPointerDelay( go.GetComponent<UIButton>(), false, 0.3f, new Vector3 (0, 20, 0) );
				}
				else if (m_target_building.MyInst.MyState == BuildingInstState.Upgrade && MyData.IndicateSkip) {
					UIManager.Instance.ClearUIs ();
					// The building is already upgrading, so this reuses the start-upgrade handler
					// to point at its finish button.
					OnBuildingStartUpgrade (m_target_building.MyInst);
				} else {
					UIManager.Instance.ClearUIs ();
					Common.Instance.ShowIndicator (m_target_building);
					
					// After the building indicator is shown, the next step waits for the
					// building's pop menu to open.
					m_cur_step = MStep.WaitUIBuildingPop;
				}
			}
		}
	}

	void OnHomeStateChanged()
	{
		if(!Common.Instance.CheckCurrentMyTribe() ) return;
		
		// Guidance is re-shown on returning home only while the mission step value is below 3. The
		// enum values are compared as ints.
		if (MyInst.CurStepValue < 3 && IsCurrentMission && HomeManager.Instance!=null && (int)Common.Instance.CurGameState == (int)Common.GameState.Home) {
			TryToShowDialogAndIndicator ();
		}
	}

	void OnBuildingStartUpgrade(CroodsLibs.BuildingInst inst)
	{
		if (inst.TribeInstID == AccountInfo.MyTribe.ID && inst.ProtoID == MyData.TargetID) {
			// Short-circuiting means ChangeMissionStep only runs while the step value is below 2.
			// The server is notified only if that change succeeds, the account is online and the
			// mission is not local.
			if (MyInst.CurStepValue < 2 && MyInst.ChangeMissionStep (CroodsLibs.MissionStep.WaitToAchieve) && AccountInfo.WorkingOnNetwork && !MyInst.IsLocal) {
				NetworkDispatcher.Instance.SubmitMissionChangeSteps (MyInst.ID, CroodsLibs.MissionStep.WaitToAchieve);
			}
			
			if (MyData.IndicateSkip) {
				// The finish button is looked up by the name "BtnFinish_" plus the instance id
				// after 0.3 s. If no such object is found, no pointer is shown.
				StartCoroutine (WaitToPointSkip (inst.ID, 0.3f));
			}
		}
	}
	
	System.Collections.IEnumerator WaitToPointSkip(int inst_id,float delay)
	{
		yield return new WaitForSeconds (delay);
		
		GameObject go_btn_finish = GameObject.Find ("BtnFinish_" + inst_id.ToString ());
		if (go_btn_finish != null) {
			Common.Instance.ShowUIPointerDelay (go_btn_finish.GetComponent<UIButton> (), true, 0);
		}
	}

	void OnBuildingUpgrade(CroodsLibs.BuildingInst inst)
	{
		if (inst.TribeInstID == AccountInfo.MyTribe.ID && inst.ProtoID == MyData.TargetID) {
			// Only the grade gained beyond FinishCount is added. A building reaching grade 3 with
			// FinishCount 2 adds 1.
			DoMissionAction( inst.Grade-MyInst.FinishCount );
		}
	}

	void OnBuildingPopOpened(UIBuildingPopMenu ownerui)
	{
		if (m_cur_step == MStep.WaitUIBuildingPop && ownerui.OwnerBuilding == m_target_building) {
			// The state is checked again because the building may have changed state since the
			// indicator was shown.
			if (m_target_building.MyInst.MyState == BuildingInstState.Idle || (m_target_building.MyInst.MyState == BuildingInstState.Upgrade && MyData.IndicateSkip)) {
				m_cur_step = MStep.PointButton;
				GameObject go = GameObject.Find( "BtnUpgrade" ) as GameObject;
				if( go!=null )
				{
					Common.Instance.ShowUIPointerDelay(go.GetComponent<UIButton>() );
				}
			}
		}
	}

	void OnBuildingInfoOpened(UIBuildingInfo ownerui)
	{
		if (m_cur_step == MStep.PointButton && ownerui.OwnerBuilding == m_target_building) {
			if (m_target_building.MyInst.MyState == BuildingInstState.Idle || (m_target_building.MyInst.MyState == BuildingInstState.Upgrade && MyData.IndicateSkip)) {
				// The pointer goes to the info panel's own upgrade button after 0.2 s. It does not
				// use a global name lookup.
				Common.Instance.ShowUIPointerDelay(ownerui.UIBtnUpgrade, true, 0.2f);
			}
		}
	}
}
