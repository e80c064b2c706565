/*
 * Knocks the target avatar back along x by a distance fixed in Start, away in a direction set by
 * its team. With a positive duration, UpdateBuffState moves it a little each frame and releases
 * the buff once the distance is covered. Otherwise AffectBuff moves it in one step.
 */
using UnityEngine;

public class BuffBack : Buff
{	
	#region back
	float m_to_target_speed = 0;
	float m_back_dir = -1;
	float m_cur_back_dist = 0;
	float m_back_distance;
	protected override void Start()
	{
		base.Start();

		m_to_target_speed = 0;
		m_back_dir = -1;
		if (TargetBehavior.Team == 1)
		{
			m_back_dir = 1;
		}

		// Seeding with the target's buff count makes the random part repeat for that count.
		// AffectValue 100 gives a distance from 100 up to 110.
		Random.seed = TargetBehavior.TotalBuffCount;
		m_back_distance = MyData.AffectValue * (1f + Random.value / 10f);
	}
	protected override void AffectBuff()
	{
		if (TargetAvatar == null || TargetAvatar.MyData.NoBack)
		{
			return;
		}
		base.AffectBuff();

		TargetAvatar.AppendOutOfControl();

		if (m_duration > 0)
		{
			// The speed is constant so that the push ends at the duration; for example, 100 over
			// 0.5 s is 200 per second.
			m_to_target_speed = m_back_distance / m_duration;
			if (TargetAvatar.CurIsWalking)
			{
				TargetAvatar.CurIsWalking = false;
			}
		}
		else
		{
			TargetAvatar.SetPosition(TargetAvatar.cachedTransform.localPosition + new Vector3(m_back_dir * m_back_distance, 0, 0));
		}
	}
	protected override void ReleaseBuff()
	{
		if (TargetAvatar == null || TargetAvatar.MyData.NoBack)
		{
			return;
		}
		TargetAvatar.ReleaseOutOfControl();
		base.ReleaseBuff();
	}
	protected override void UpdateBuffState()
	{
		if (TargetAvatar == null || TargetAvatar.MyData.NoBack)
		{
			return;
		}
		base.UpdateBuffState();

		if (m_to_target_speed > 0)
		{
			float back_x = m_to_target_speed * Time.deltaTime;
			TargetAvatar.SetPosition(TargetAvatar.cachedTransform.localPosition + new Vector3(m_back_dir * back_x, 0, 0));
			m_cur_back_dist += back_x;
			if (m_cur_back_dist >= m_back_distance && m_cur_buff_step != BuffStep.Destroy)
			{
				ReleaseBuff();
			}
		}
	} 
	#endregion
}
