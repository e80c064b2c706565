/*
 * Scales the target's model root by ScaleRate with a TweenScale that plays forward while the buff
 * is active and in reverse on release.
 */
using UnityEngine;

public class BuffSize : Buff
{
	#region size
	TweenScale m_tween_scale = null;
	public float ScaleRate = 1;
	protected override void AffectBuff()
	{
		if (TargetAvatar == null)
		{
			return;
		}

		base.AffectBuff();
	
		if (TargetAvatar.ModelRoot != null)
		{
			m_tween_scale = TargetAvatar.ModelRoot.GetComponent<TweenScale>();
			// The tween is configured only when it is first added. An existing one keeps its own
			// duration and endpoints, so ScaleRate applies only at that point.
			if (m_tween_scale == null)
			{
				m_tween_scale = TargetAvatar.ModelRoot.AddComponent<TweenScale>();
				m_tween_scale.duration = 1.5f;
				m_tween_scale.from = Vector3.one;
				m_tween_scale.to = Vector3.one * ScaleRate;
			}
			m_tween_scale.PlayForward();
		}
	}

	protected override void ReleaseBuff()
	{
		if (TargetAvatar == null)
		{
			return;
		}

		if (TargetAvatar.ModelRoot != null && m_tween_scale != null)
		{
			m_tween_scale.PlayReverse();
		}
		
		base.ReleaseBuff();
	} 
	#endregion
}
