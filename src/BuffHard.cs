/*
 * Holds the target in HardState and out of control until its current animation stops, at which
 * point UpdateBuffState releases the buff early.
 */
using UnityEngine;

public class BuffHard : Buff
{
	#region hard
	/// <summary>
	/// Guards ReleaseBuff so that the state, control and base release run once, whether they are
	/// reached from the animation ending or from the buff's normal end. AffectBuff clears it so the
	/// buff can be reused.
	/// </summary>
	bool m_released = false;
	protected override void AffectBuff()
	{
		if (TargetAvatar == null)
		{
			return;
		}

		base.AffectBuff();

		m_released = false;
		int hardstate = TargetBehavior.AppendBuffStateType(BuffStateType.Hard);
		if (hardstate > 0)
		{
			if (TargetAvatar.CurActStateMachine.CurState is HardState == false)
			{
				TargetAvatar.CurActStateMachine.ChangeState(HardState.Instance);
			}
		}

		TargetAvatar.AppendOutOfControl();
	}
	protected override void UpdateBuffState()
	{
		if (TargetAvatar == null)
		{
			return;
		}

		base.UpdateBuffState();
		if (TargetAvatar.IsAnimationPlaying() == false && m_cur_buff_step != BuffStep.Destroy)
		{
			ReleaseBuff();
		}
	}
	protected override void ReleaseBuff()
	{
		if (TargetAvatar == null)
		{
			return;
		}

		if (m_released == false)
		{
			m_released = true;

			int hardstate = TargetBehavior.ReleaseBuffStateType(BuffStateType.Hard);
			if (hardstate == 0)
			{
				if (TargetAvatar.CurActStateMachine.CurState is HardState)
				{
					TargetAvatar.CurActStateMachine.RevertToPrevState();
				}
			}

			TargetAvatar.ReleaseOutOfControl();

			base.ReleaseBuff();
		}
	} 
	#endregion
}
