/*
 * Makes the target avatar vanish and strike a chosen enemy. AffectBuff searches for enemies in
 * range, binds to the last one returned and hides the target's model. It then hands out the owner
 * and target buff lists, and either strikes at once or schedules the normal-skill damage to land
 * before the owning skill ends. The bound enemy's death releases the buff, which shows the model
 * again.
 */
using UnityEngine;

public class BuffNinja : Buff
{
	Avatar m_cur_bind_target = null;

	float m_wait_to_attack_time = 0;
	Vector3 m_last_pos = Vector3.zero;

	#region ninja
	protected override void AffectBuff()
	{
		EffectPoint = TargetBehavior.gameObject;
		if (TargetAvatar != null)
		{
			int team = 2;
			// If the search finds no avatar, base.AffectBuff is never called and the buff does
			// nothing.
			Avatar[] avatars = BattleManager.Instance.FindAvatarListByRange(TargetAvatar.CurPos, TargetAvatar.TargetTeam, team, 500, 0, 20, false, false);
			if (avatars != null && avatars.Length > 0)
			{
				m_cur_bind_target = avatars[avatars.Length - 1];
				m_cur_bind_target.OnAvatarToDie = OnAvatarToDie;

				TargetAvatar.CurTarget = m_cur_bind_target;
				TargetAvatar.ModelRoot.SetActive(false);

				if (OwnerBuffList != null && OwnerBuffList.Count > 0)
				{
					for (int i = 0; i < OwnerBuffList.Count; i++)
					{
						TargetAvatar.AddBuff(OwnerBuffList[i], OwnerSkill, TargetType.Friend);
					}
				}
				if (TargetBuffList != null && TargetBuffList.Count > 0)
				{
					for (int i = 0; i < TargetBuffList.Count; i++)
					{
						m_cur_bind_target.AddBuff(TargetBuffList[i], OwnerSkill, TargetType.Enemy);
					}
				}

				if (TargetAvatar.CurNormalSkill != null)
				{
					// Leaves room for the shoot and bullet delays plus 0.4 s. For example, a
					// duration of 2 with delays of 0.3 and 0.5 gives a wait of 0.8 s.
					float wait_time = OwnerSkill.MyData.Duration - TargetAvatar.CurNormalSkill.ShootDelay -
						TargetAvatar.CurNormalSkill.BulletDelay - 0.4f;
					if (wait_time <= 0)
					{
						DoAttack();
					}
					else
					{
						m_wait_to_attack_time = wait_time;
					}
				}

				base.AffectBuff();
			}
		}
	} 
	#endregion

	protected override void UpdateBuffState()
	{
		base.UpdateBuffState();

		if (m_wait_to_attack_time > 0)
		{
			// The wait counts down each frame, and DoAttack runs on the frame it first reaches
			// zero.
			m_wait_to_attack_time -= Time.deltaTime;
			if (m_wait_to_attack_time <= 0)
			{
				DoAttack();
			}
		}
	}

	void DoAttack()
	{
		{
			m_cur_bind_target.TakeDamage(TargetAvatar.CurNormalSkill.TotalDamage, 0, TargetAvatar);
			if (OwnerSkill != null)
			{
				OwnerSkill.PlayEffectHit(m_cur_bind_target);
			}
		}
	}

	protected override void PlayEffectBuff()
	{
		if (m_cur_effect != null)
		{
			if (m_cur_bind_target != null)
			{
				GameObject target_obj = m_cur_bind_target.gameObject;
				m_cur_effect.ResetState();
				// The effect is attached to the bound enemy rather than the target, keeping the
				// prefab's local offset.
				m_cur_effect.cachedTransform.parent = target_obj.transform;
				m_cur_effect.cachedTransform.localScale = Vector3.one;
				m_cur_effect.cachedTransform.localPosition = m_prefab_effect.transform.localPosition;
			}
		}
	}

	int CompareAvatarDist(Avatar avatar0, Avatar avatar1)
	{
		return avatar1.ShootDistance.CompareTo(avatar0.ShootDistance);
	}

	void OnAvatarToDie(Avatar avatar)
	{
		avatar.OnAvatarToDie = null;
		ReleaseBuff();
	}
	protected override void ReleaseBuff()
	{
		base.ReleaseBuff();
		if (TargetAvatar != null && m_cur_bind_target != null)
		{
			TargetAvatar.ModelRoot.SetActive(true);
			m_cur_bind_target = null;
		}
	}
	
}
