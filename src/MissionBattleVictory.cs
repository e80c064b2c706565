/*
 * Battle mission counting deaths of team 1 avatars after its indicator has shown; achieving it
 * ends the battle with three stars.
 */
using UnityEngine;

public class MissionBattleVictory : MissionBase {

	bool m_is_started;

	protected override void Awake ()
	{
		base.Awake ();

		Avatar.OnAvatarDeath += OnAvatarDeath;
	}

	protected override void OnDestroy ()
	{
		base.OnDestroy ();

		Avatar.OnAvatarDeath -= OnAvatarDeath;
	}

	protected override void UpdateIndicator ()
	{
		base.UpdateIndicator ();
		// Deaths before this point are not counted.
		m_is_started = true;
	}

	void OnAvatarDeath (Avatar avatar)
	{
		if (m_is_started) {

			if(avatar.Team == 1){
				DoMissionAction (1);
			}
		}
	}

	protected override void DoMissionAchieved ()
	{
		base.DoMissionAchieved ();

		BattleManager.Instance.FinishStars = 3;
		BattleManager.Instance.GameOver ();
	}
}
