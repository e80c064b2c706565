/*
 * Battle mission that points at the move-right button and completes once the moving hero's
 * measured distance to the nearest monster falls below TotalCount.
 */
using UnityEngine;

public class MissionBattleMove : MissionBase
{
	Vector2 m_start_pos;
	Avatar m_hero;
	float m_move_time = 0f;
	bool m_is_moving;

	public override void Create (CroodsLibs.MissionInst inst)
	{
		base.Create (inst);

		m_start_pos = Vector2.zero;
		m_move_time = 0f;
	}

	protected override void OnDestroy ()
	{
		base.OnDestroy ();

		if(m_hero != null){
			m_hero.OnAvatarStartMove -= OnAvatarStartMove;
			m_hero.OnAvatarStopMove -= OnAvatarStopMove;
		}
	}
	
	protected override void UpdateIndicator ()
	{
		base.UpdateIndicator ();

		if (BattleManager.Instance.MyHero != null) {
			m_hero = BattleManager.Instance.MyHero;

			if(m_hero != null){
				m_hero.OnAvatarStartMove += OnAvatarStartMove;
				m_hero.OnAvatarStopMove += OnAvatarStopMove;
			}
		}

		PointToMoveBtn ();
	}

	void PointToMoveBtn()
	{
		GameObject obj = GameObject.Find ("BtnMoveRight");
		if (obj != null) {
			Common.Instance.ShowUIPointerDelay(obj.GetComponent<UIButton>(), true, 0.3f);
		}
	}

	void OnAvatarStartMove(Avatar avatar)
	{
		m_start_pos = avatar.CurPos;
		m_is_moving = true;
		m_hero = avatar;
	}

	void OnAvatarStopMove(Avatar avatar)
	{
		m_is_moving = false;
	}

	void Update()
	{
		if (m_is_moving) {
			// Half of the hero's distance to target plus the nearest monster distance, minus
			// MovementLength. For example, (700 + 500 - 200) / 2 gives 500, and with TotalCount
			// 600 the whole total is added in one call.
			float dist = (m_hero.CurDistToTarget + BattleManager.Instance.NearestMonsterDist - WorldManager.Instance.MovementLength) / 2f;

			if(dist < MyData.TotalCount){
				DoMissionAction(MyData.TotalCount);
			}
		}
	}

	protected override void DoMissionAchieved ()
	{
		base.DoMissionAchieved ();

		if (m_hero != null) {
			// Assigning null removes every handler on these delegates, not only this mission's.
			m_hero.OnAvatarStartMove = null;
			m_hero.OnAvatarStopMove = null;
		}
	}
}
