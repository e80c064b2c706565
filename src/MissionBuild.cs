/*
 * Mission counting buildings of the TargetID proto, including any the tribe already owns when
 * Create runs. A build counts when it enters InBuild. While the player is in the build popup with
 * IndicateSkip, counting waits until the build finishes. Guidance leads home from the map, then to
 * the store button, the building catalog and the buy button, with m_cur_step moving through
 * WaitUIMain, PointButton and WaitUIBuildingPop.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class MissionBuild : MissionBase {

	protected override void Awake ()
	{
		base.Awake ();

		Building.OnBuildingFinishBuild += OnBuildingFinishBuild;
		Building.OnBuldingChangeState += OnBuldingChangeState;
		UIStoreContentBase.OnStoreContentOpened += OnStoreContentOpened;
		UIMainStore.OnStoreUpdate += OnStoreUpdate;
		Common.OnGameStateChanged += OnHomeStateChanged;
	}

	protected override void OnDestroy ()
	{
		base.OnDestroy ();

		Building.OnBuildingFinishBuild -= OnBuildingFinishBuild;
		Building.OnBuldingChangeState -= OnBuldingChangeState;
		UIStoreContentBase.OnStoreContentOpened -= OnStoreContentOpened;
		UIMainStore.OnStoreUpdate -= OnStoreUpdate;
		Common.OnGameStateChanged -= OnHomeStateChanged;
	}

	UIStoreContentBase m_cur_store_content;

	// Builds that were not counted at build start and are counted when they finish.
	HashSet<int> m_uncounted_builds = new HashSet<int> ();

	public override void Create (MissionInst inst)
	{
		base.Create (inst);

		// Existing buildings count at once; two owned with TotalCount 2 achieves the mission here.
		BuildingInst[] insts = AccountInfo.MyTribe.FindBuildingInstsByProtoID (MyData.TargetID);
		if (insts != null && insts.Length > 0) {
			DoMissionAction (insts.Length);
		}
	}

	void OnBuldingChangeState (Building building, BuildingInstState state)
	{
		if (building.ProtoID == MyData.TargetID) {

			if (state == BuildingInstState.InBuild) {

				// Marks the mission WaitToAchieve when this build reaches the total, as with
				// FinishCount 1 and TotalCount 2. The step changes only below step value 2, but
				// the WaitToAchieve event fires either way.
				if (MyInst.FinishCount + 1 >= MyData.TotalCount) {
					if (MyInst.CurStepValue < 2) {
						if (MyInst.ChangeMissionStep (MissionStep.WaitToAchieve)) {
							if (AccountInfo.WorkingOnNetwork && !MyInst.IsLocal) {
								NetworkDispatcher.Instance.SubmitMissionChangeSteps (MyInst.ID, MissionStep.WaitToAchieve);
							}
						}
					}

					if (OnMissionWaitToAchieve != null) {
						OnMissionWaitToAchieve (this);
					}
				}

				// Here counting waits for OnBuildingFinishBuild, and the player is pointed at this
				// building's finish button.
				if (m_cur_step == MissionBase.MStep.WaitUIBuildingPop && MyData.IndicateSkip) {
					m_uncounted_builds.Add (building.InstID);
					GameObject btn_obj = GameObject.Find ("BtnFinish_" + building.InstID.ToString ());
					if (btn_obj) {
						Common.Instance.ShowUIPointerDelay (btn_obj.GetComponent<UIButton> (), true, 0.3f);
					}
				} else {
					DoMissionAction (1);
				}
			}
		}
	}

	void OnBuildingFinishBuild (Building building)
	{
		// Remove succeeds only for recorded builds, so each deferred build counts once and builds
		// counted at start are not counted again.
		if (building.ProtoID == MyData.TargetID && m_uncounted_builds.Remove (building.InstID)) {
			DoMissionAction (1);
		}
	}

	protected override void UpdateIndicator ()
	{
		base.UpdateIndicator ();

		if (MyInst.CurStepValue < 3) {
			base.UpdateIndicator ();

			// From the map the player is first sent home; OnHomeStateChanged then reruns the
			// dialog and indicator, which now takes the store path.
			if (HomeManager.Instance != null && Common.Instance.CurGameState == Common.GameState.Map) {

				m_cur_step = MissionBase.MStep.WaitUITribeInfo;
				
				GameObject btn_obj = GameObject.Find ("BtnBackToHome");
				if (btn_obj) {
					Common.Instance.ShowUIPointerDelay (btn_obj.GetComponent<UIButton> (), false, 0.3f, new Vector3 (0f, 20f, 0f));
				}

			} else {
				PoinToTribeButton ("BtnStore", true);	
			}
		}
	}

	void OnHomeStateChanged()
	{
		if (!Common.Instance.CheckCurrentMyTribe ()) {
			return;
		}

		if (MyInst.CurStepValue < 3 && IsCurrentMission && HomeManager.Instance != null && Common.Instance.CurGameState == Common.GameState.Home) {
			TryToShowDialogAndIndicator ();
		}
	}

	/// <summary>
	/// Runs after the store button was pointed at, and points at the catalog tab matching the
	/// target building's type.
	/// </summary>
	void OnStoreUpdate(UIMainStore store)
	{
		if (m_cur_step == MStep.WaitUIMain) {
			m_cur_step = MStep.PointButton;
			
			BuildingData bdata = LocalDataManager.Instance.DataBank.BuildingDB[MyData.TargetID];
			
			for(int i = 0; i < store.CatelogList.size; ++i){
				UIStoreCatelog catelog = store.CatelogList[i];
				
				if(catelog.MyStoreType == StoreType.Building && catelog.MyArg == (int)bdata.MyType){
					Common.Instance.ShowUIPointerDelay (catelog.UIBtnCatelog, true, 0.3f);
					break;
				}
			}
		}
	}

	void OnStoreContentOpened (UIStoreContentBase content, StoreType stype, int arg)
	{
		if (MissionManager.Instance != null) {
			// Checking CurIndicateMission keeps other build missions from pointing in the same
			// store.
			if (m_cur_step == MStep.PointButton && MissionManager.Instance.CurIndicateMission == this && stype == StoreType.Building) {
				m_cur_step = MStep.WaitUIBuildingPop;
				StartCoroutine (WaitToPointItem (content, stype, arg));
			}
		}
	}

	/// <summary>
	/// After 0.3 seconds, points at the target's buy button if the opened category matches its
	/// type, and centres the list on that item.
	/// </summary>
	IEnumerator WaitToPointItem (UIStoreContentBase content, StoreType stype, int arg)
	{
		yield return new WaitForSeconds (0.3f);

		BuildingData bdata = LocalDataManager.Instance.DataBank.BuildingDB [MyData.TargetID];

		if (arg == bdata.Type) {
		
			for (int i = 0; i < content.CurStoreIconList.Count; ++i) {
				UIStoreItem item = content.CurStoreIconList [i];

				if (item.MyData.TheID == MyData.TargetID) {
					Common.Instance.ShowUIPointerDelay (item.UIBtnBuy, true, 0.3f);

					if (content.UICenterOnContents != null) {
						m_cur_store_content = content;
						content.UICenterOnContents.enabled = true;
						content.UICenterOnContents.CenterOn (item.transform);
						content.UICenterOnContents.onFinished = OnCenterOnChildFinish;
					}

					break;
				}
			}
		}
	}

	/// <summary>
	/// Centring is switched off again once it completes.
	/// </summary>
	void OnCenterOnChildFinish ()
	{
		m_cur_store_content.UICenterOnContents.enabled = false;
		m_cur_store_content = null;
	}
}
