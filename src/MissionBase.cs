/*
 * Tutorial-style mission base. Create binds a MissionInst to its MissionData and re-checks
 * progress that is already met. Subclasses call DoMissionAction from game events, and reaching
 * TotalCount raises OnMissionAchieved. StartIndicator runs an optional dialog, then
 * UpdateIndicator, which subclasses extend to point at buttons while m_cur_step records which UI
 * they wait for. Every live mission hears the static start event, so only the starting mission
 * keeps its step.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class MissionBase : MonoBehaviour {

	/// <summary>
	/// Guidance states for the pointer sequence, held in m_cur_step and kept apart from the
	/// MissionStep stored on MyInst.
	/// </summary>
	public enum MStep
	{
		None
		,WaitUIBuildingPop
		,WaitUITribeInfo
		,WaitUIMain
		,WaitUIStore
		,PointButton
		,PointSkip
		,PointTask
		,PointStart
		,PointWarrior
		,WaitToAchieve
		,WaitToReward
		,Finish
	}

	public delegate void DgtOnMissionStartInidicator(MissionBase mission);
	public static DgtOnMissionStartInidicator OnMissionStartInidicator;

	public delegate void DgtOnMissionAchieved(MissionBase mission);
	public static DgtOnMissionAchieved OnMissionAchieved;

	public delegate void DgtOnMissionFinished(MissionBase mission);
	public static DgtOnMissionFinished OnMissionFinished;

	public delegate void DgtOnMissionWaitToAchieve(MissionBase mission);
	public static DgtOnMissionWaitToAchieve OnMissionWaitToAchieve;

	public delegate void DgtOnDoIndicator(MissionBase mission);
	public DgtOnDoIndicator OnDoIndicator;

	[HideInInspector]
	public MissionInst MyInst;

	[HideInInspector]
	public MissionData MyData;

	public virtual bool IsValid{ 
		get{
			return m_is_valid;
		}
	}

	public List<StorageInst> OrderProductList = new List<StorageInst>();

	protected MStep m_cur_step = MStep.None;

	public MStep CurStep{
		get{ 
			return m_cur_step;
		}
	}

	protected bool m_is_current_mission;

	public bool IsCurrentMission{
		get{ 
			return m_is_current_mission;
		}
	}

	protected virtual void Awake()
	{
		MissionBase.OnMissionStartInidicator += OnOtherMissionStartInidicator;
		UITribeInfo.OnTribeInfoOpened += OnTribeInfoOpened;
	}

	protected virtual void OnDestroy()
	{
		MissionBase.OnMissionStartInidicator -= OnOtherMissionStartInidicator;
		UITribeInfo.OnTribeInfoOpened -= OnTribeInfoOpened;
	}

	protected virtual void Start () {
	
	}

	public virtual void Create(MissionInst inst)
	{
		MyInst = inst;
		MyData = LocalDataManager.Instance.DataBank.GetMissionDataByID(MyInst.ProtoID);

		if(MyInst.MyStep != MissionStep.Achieve){
			DoMissionAction(0);
		}
	}

	/// <summary>
	/// Adds count and fires DoMissionAchieved once the total is reached, only for the player's own
	/// tribe and while CurStepValue is below 3. A zero count adds nothing unless the total is
	/// already met, so Create's DoMissionAction(0) only re-checks completion: FinishCount 5 with
	/// TotalCount 5 still triggers achievement. Server submits happen only online for non-local
	/// instances.
	/// </summary>
	public void DoMissionAction(int count){

		if (!Common.Instance.CheckCurrentMyTribe ()) {
			return;
		}

		if (MyInst.CurStepValue < 3) {

			if (count != 0 || MyInst.FinishCount >= MyInst.MyData.TotalCount) {
				MyInst.AddFinishCount (count);

				if (AccountInfo.WorkingOnNetwork && !MyInst.IsLocal) {
					NetworkDispatcher.Instance.SubmitMissionAddFinCount (MyInst.ID, count);
				}
			}

			if (MyInst.FinishCount >= MyData.TotalCount) {

				DoMissionAchieved (); 
			}
		}
	}

	protected virtual void DoMissionAchieved(){

		if (OnMissionAchieved != null) {
			OnMissionAchieved (this);
		}

		// With ForceIndicator the reward is claimed automatically, 0.2 seconds later, through
		// GetReward.
		if(MyData.ForceIndicator){
			StartCoroutine (WaitToGetReward ());
		}
	}

	IEnumerator WaitToGetReward()
	{
		yield return new WaitForSeconds (0.2f);
		GetReward ();
	}

	/// <summary>
	/// Shows the dialog or indicator first, then tells every mission which one is now current.
	/// </summary>
	public virtual void StartIndicator(bool auto = true)
	{
		if (!Common.Instance.CheckCurrentMyTribe ()) {
			return;
		}

		//Begin the dialog first.
		TryToShowDialogAndIndicator();

		if (OnMissionStartInidicator != null) {
			OnMissionStartInidicator (this);
		}
	}

	protected bool m_is_dialog_opened;

	/// <summary>
	/// Another mission's start resets this one's guidance step, so only one mission reacts to UI
	/// events.
	/// </summary>
	void OnOtherMissionStartInidicator(MissionBase mission)
	{
		m_is_current_mission = (mission == this);

		if(!m_is_current_mission){
			m_cur_step = MStep.None;
		}
	}

	protected void TryToShowDialogAndIndicator()
	{
		//Begin the dialog first.
		if (!ShowDialog ()) {
			StartCoroutine (WaitToUpdateIndicator ());
		}
	}

	IEnumerator WaitToUpdateIndicator()
	{
		yield return new WaitForSeconds (0.2f);

		UpdateIndicator ();
	}

	protected virtual void UpdateIndicator()
	{
		if (OnDoIndicator != null) {
			OnDoIndicator (this);
		}
	}

	/// <summary>
	/// Returns true while a dialog is pending or open, which holds the indicator back until
	/// OnFinishDialog runs. A dialog opens only for a positive DialogID while the instance is at
	/// MissionStep.None; with DialogID 0 this returns false and the indicator appears after 0.2
	/// seconds.
	/// </summary>
	public virtual bool ShowDialog()
	{
		if(MyData.DialogID > 0 && !m_is_dialog_opened && MyInst.MyStep == MissionStep.None){

			StartCoroutine(WaitToCreateDialog(MyData.DialogID));

			m_is_dialog_opened = true;
		}

		return m_is_dialog_opened;
	}

	IEnumerator WaitToCreateDialog(int dialog_id)
	{
		yield return new WaitForSeconds (0.3f);

		UIGodDialog dialog = Common.Instance.ShowGodDialog(dialog_id);
		dialog.OnDialogFinish = OnFinishDialog;

		if (BattleManager.Instance != null) {
			BattleManager.Instance.ChangeBattleStatus (BattleManager.BattleStage.Pause);
		}
	}

	void OnFinishDialog(){

		m_is_dialog_opened = false;

		// Moving to MissionStep.Dialog stops ShowDialog from reopening the dialog; the step is
		// sent to the server only for DialogOnce missions.
		if (MyInst.MyStep == MissionStep.None && MyInst.ChangeMissionStep (MissionStep.Dialog)) {

			if (MyData.DialogOnce) {
				if (AccountInfo.WorkingOnNetwork && !MyInst.IsLocal) {
					NetworkDispatcher.Instance.SubmitMissionChangeSteps (MyInst.ID, MissionStep.Dialog);
				}
			}
		}

		if (BattleManager.Instance != null) {
			BattleManager.Instance.RevertBattleStatus ();
		}
		
		UpdateIndicator ();
	}

	/// <summary>
	/// Works only in MissionStep.Achieve and only when MyInst.GetReward succeeds. OnMissionFinished
	/// fires at once, or after the finish dialog closes when FinishDialogID is set.
	/// </summary>
	public void GetReward(){

		if (MyInst.MyStep == MissionStep.Achieve) {
			if (MyInst.GetReward()) {

				if (AccountInfo.WorkingOnNetwork && !MyInst.IsLocal) {
					NetworkDispatcher.Instance.SubmitMissionGetReward (MyInst.ID);
				}

				if (MyData.FinishDialogID > 0) {
					UIGodDialog dialog = Common.Instance.ShowGodDialog (MyData.FinishDialogID);
					dialog.OnDialogFinish = OnFinishDialogFinish;
				} else {

					if (OnMissionFinished != null) {
						OnMissionFinished (this);
					}
				}
			}
		}
	}

	void OnFinishDialogFinish()
	{
		if (OnMissionFinished != null) {
			OnMissionFinished (this);
		}
	}

	protected bool m_is_valid = true;

	protected string m_cur_tribe_btn_name;
	protected bool m_point_to_left;

	/// <summary>
	/// If the button is not on screen yet, its name and side are kept and WaitUITribeInfo lets
	/// OnTribeInfoOpened point at it later.
	/// </summary>
	protected void PoinToTribeButton(string btn_name, bool point_to_left = true)
	{
		UIManager.Instance.ClearUIs ();
		m_cur_tribe_btn_name = btn_name;

		GameObject obj = GameObject.Find (m_cur_tribe_btn_name);
		if (obj != null) {
			m_cur_step = MissionBase.MStep.WaitUIMain;
			Common.Instance.ShowUIPointerDelay(obj.GetComponent<UIButton>(), point_to_left, 0.3f, new Vector3(0f,20f,0f));
		} else {
			m_point_to_left = point_to_left;
			m_cur_step = MissionBase.MStep.WaitUITribeInfo;
		}

	}

	/// <summary>
	/// Clearing the stored name afterwards makes this deferred pointing happen only once.
	/// </summary>
	void OnTribeInfoOpened(UITribeInfo ui)
	{
		if (m_cur_step == MStep.WaitUITribeInfo && !string.IsNullOrEmpty(m_cur_tribe_btn_name) && HomeManager.Instance != null && Common.Instance.CurGameState == Common.GameState.Home) {
			m_cur_step = MissionBase.MStep.WaitUIMain;
			GameObject obj = GameObject.Find (m_cur_tribe_btn_name);

			if (obj != null) {
				Common.Instance.ShowUIPointerDelay(obj.GetComponent<UIButton>(), m_point_to_left, 0.3f, new Vector3(0f,20f,0f));
			}

			m_cur_tribe_btn_name = string.Empty;
		}
	}
}
