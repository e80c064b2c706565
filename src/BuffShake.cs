/*
 * Shakes the target and takes its control while the buff is active. For non-hero avatars without
 * NoBack, when the Shake state value is 1, it copies TweenPositionShake's path onto a
 * TweenPosition on the model root and plays it for the buff's duration. If the target is the
 * player's hero, a camera shake object is spawned, and it is destroyed on release.
 */
using UnityEngine;

public class BuffShake : Buff
{
	#region shake
	public GameObject PrefabCameraShake = null;
	public TweenPosition TweenPositionShake = null;
	GameObject m_shake_obj = null;
	protected override void AffectBuff()
	{
		if (TargetAvatar == null)
		{
			return;
		}

		base.AffectBuff();

		if (TargetAvatar.MyData.NoBack == false)
		{
			int shake_state = TargetBehavior.AppendBuffStateType(BuffStateType.Shake);
			if (shake_state == 1 && TargetAvatar.MyAvatarType != CroodsLibs.LocalData.AvatarType.Hero &&
				TweenPositionShake != null && TweenPositionShake.duration > 0)
			{
				// An existing TweenPosition on the model root is reused, so this code adds at most
				// one.
				TweenPosition tween_pos = TargetAvatar.ModelRoot.GetComponent<TweenPosition>();
				if (tween_pos == null)
				{
					tween_pos = TargetAvatar.ModelRoot.AddComponent<TweenPosition>();
				}
				tween_pos.from = TweenPositionShake.from;
				tween_pos.to = TweenPositionShake.to;
				tween_pos.animationCurve = TweenPositionShake.animationCurve;
				tween_pos.duration = m_duration;
				tween_pos.ResetToBeginning();
				tween_pos.PlayForward();
			}
		}
		TargetAvatar.AppendOutOfControl();

		if (TargetAvatar == BattleManager.Instance.MyHero && PrefabCameraShake != null)
		{
			m_shake_obj = Common.CreateObject(PrefabCameraShake, TargetAvatar.gameObject);
		}
	}

	protected override void ReleaseBuff()
	{
		if (TargetAvatar == null)
		{
			return;
		}

		TargetAvatar.ReleaseOutOfControl();
		if (TargetAvatar.MyData.NoBack == false)
		{
			TargetBehavior.ReleaseBuffStateType(BuffStateType.Shake);
		}

		if (TargetAvatar == BattleManager.Instance.MyHero && m_shake_obj != null)
		{
			Object.Destroy(m_shake_obj);
			m_shake_obj = null;
		}

		base.ReleaseBuff();
	} 
	#endregion
}
