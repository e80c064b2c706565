/*
 * Battle mission that points at the fighter button for TargetID, or the first button when TargetID
 * is 0. It counts each spawn of a matching team 0 warrior.
 */
using UnityEngine;
using System.Collections;
using static CroodsLibs.LocalData;

public class MissionBattleWarrior : MissionBase {

	protected override void Awake ()
	{
		base.Awake ();
		
		Avatar.OnAvatarSpawn += OnAvatarSpawn;
	}
	
	protected override void OnDestroy ()
	{
		base.OnDestroy ();
		
		Avatar.OnAvatarSpawn -= OnAvatarSpawn;
	}

	protected override void UpdateIndicator ()
	{
		base.UpdateIndicator ();

		//Find the btn for the TargetID
		if (BattleManager.Instance.FighterBtnList.size > 0) {

			for(int i = 0; i < BattleManager.Instance.FighterBtnList.size; ++i){
				BtnCreateFighterByFood btn = BattleManager.Instance.FighterBtnList[i];

				if(MyData.TargetID == 0 || btn.MyInst.ProtoID == MyData.TargetID){

					if(btn.Enable){
						StartCoroutine(WaitToPointToButton(btn));
					}
					else{
						// A disabled button is pointed at once it becomes enabled.
						btn.OnBtnEnabled = OnFighterBtnEnabled;
					}

					break;
				}
			}
		}

	}

	void OnFighterBtnEnabled(BtnCreateIcon btn, bool enabled)
	{
		if(enabled){
			btn.OnBtnEnabled = null;
			StartCoroutine(WaitToPointToButton(btn));
		}
	}

	IEnumerator WaitToPointToButton(BtnCreateIcon btn)
	{
		yield return new WaitForSeconds(0.3f);

		// Checked after the delay so no pointer appears if the mission completed meanwhile.
		if (MyInst.FinishCount < MyData.TotalCount) {
			PointToBtn (btn);
		}
	}

	void PointToBtn(BtnCreateIcon btn)
	{
		Common.Instance.ShowUIPointerDelay (btn.UIBtnClick, true, 0.3f);
		btn.OnBtnClicked = OnBtnClicked;
	}

	/// <summary>
	/// Only detaches the callback; progress comes from OnAvatarSpawn.
	/// </summary>
	void OnBtnClicked (BtnCreateIcon btn)
	{
		btn.OnBtnClicked = null;
	}

	void OnAvatarSpawn (Avatar avatar)
	{
		if (avatar.MyAvatarType == AvatarType.Warrior) {

			if (avatar.Team == 0) {

				if (MyData.TargetID == 0 || (avatar.MyInst.ProtoID == MyData.TargetID ) ){
					DoMissionAction (1);
				}
			}
		}
	}
}
