/*
 * Battle mission that waits for a monster within 500 units and the first skill button becoming
 * enabled, in either order. It then shows its dialog, points at an enabled skill button, and
 * counts one on the click.
 */
using UnityEngine;

public class MissionBattleSkill : MissionBase {

	bool m_find_target;
	bool m_skill_ready;

	protected override void Awake ()
	{
		base.Awake ();

		BattleManager.OnBattleStart += OnBattleStart;
	}

	protected override void OnDestroy ()
	{
		base.OnDestroy ();

		BattleManager.OnBattleStart -= OnBattleStart;
	}

	void OnBattleStart ()
	{
		if (BattleManager.Instance.SkillBtnList != null) {

			for(int i = 0; i < BattleManager.Instance.SkillBtnList.size; ++i){
				BtnCreateSkill btn = BattleManager.Instance.SkillBtnList[i];

				btn.OnBtnEnabled = OnSkillBtnEnabled;
				// The break leaves only the first skill button watched.
				break;
			}
		}
	}

	/// <summary>
	/// Does not call the base, so no dialog or start event happens yet; WaitUIMain only makes
	/// Update begin measuring distance.
	/// </summary>
	public override void StartIndicator(bool auto)
	{
		m_cur_step = MissionBase.MStep.WaitUIMain;
	}

	void Update()
	{
		if (m_cur_step == MissionBase.MStep.WaitUIMain && BattleManager.Instance.MyHero != null) {
			Avatar hero = BattleManager.Instance.MyHero;

			float dist = (hero.CurDistToTarget + BattleManager.Instance.NearestMonsterDist - WorldManager.Instance.MovementLength) / 2f;

			if(dist < 500f){
				m_find_target = true;

				if(m_skill_ready){
					// Leaving WaitUIMain stops Update from starting the dialog again.
					m_cur_step = MissionBase.MStep.WaitToAchieve;
					TryToShowDialogAndIndicator();
				}
			}
		}
	}

	void OnSkillBtnEnabled (BtnCreateIcon btn ,bool enabled)
	{
		if(enabled){
			btn.OnBtnEnabled = null;
			m_skill_ready = true;

			if(m_find_target){
				m_cur_step = MissionBase.MStep.WaitToAchieve;
				TryToShowDialogAndIndicator();
			}
		}
	}

	protected override void UpdateIndicator ()
	{
		// Points at the first enabled skill button before raising OnDoIndicator.
		for (int i = 0; i < BattleManager.Instance.SkillBtnList.size; ++i) {
			BtnCreateSkill btn = BattleManager.Instance.SkillBtnList [i];

			if(btn.Enable){
				PointToSkillBtn(btn);
				break;
			}
		}

		base.UpdateIndicator ();
	}

	void PointToSkillBtn(BtnCreateIcon btn)
	{
		Common.Instance.ShowUIPointerDelay (btn.UIBtnClick, true, 0.3f);
		btn.OnBtnClicked = OnSkillBtnClicked;
	}

	void OnSkillBtnClicked(BtnCreateIcon btn)
	{
		btn.OnBtnClicked = null;
		DoMissionAction (1);
	}
}
