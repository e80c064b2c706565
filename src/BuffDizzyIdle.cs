/*
 * Holds the target idle by taking its control and, when AppendBuffStateType for Dizzy returns a
 * positive value, switching it to IdleState with its HP bar shown. Release reverts the state and
 * hides the bar only when ReleaseBuffStateType returns zero and the avatar is still idle. There is
 * no NoDizzy exemption here.
 */
using UnityEngine;

public class BuffDizzyIdle : Buff
{
	#region dizzyidle
	protected override void AffectBuff()
	{
		if (TargetAvatar == null)
		{
			return;
		}

		base.AffectBuff();

		TargetAvatar.AppendOutOfControl();

		int dizzystate = TargetBehavior.AppendBuffStateType(BuffStateType.Dizzy);
		if (dizzystate > 0)
		{		
			if (TargetAvatar.CurActStateMachine.CurState is IdleState == false)
			{
				TargetAvatar.CurActStateMachine.ChangeState(IdleState.Instance);
			}

			if (TargetAvatar.CurHPBar != null)
			{
				TargetAvatar.CurHPBar.SetVisible(true);
			}
		}
	}
	protected override void ReleaseBuff()
	{
		if (TargetAvatar == null)
		{
			return;
		}

		TargetAvatar.ReleaseOutOfControl();

		int dizzystate = TargetBehavior.ReleaseBuffStateType(BuffStateType.Dizzy);
		if (dizzystate == 0)
		{
			if (TargetAvatar.CurActStateMachine.CurState is IdleState)
			{
				TargetAvatar.CurActStateMachine.RevertToPrevState();
			}

			if (TargetAvatar.CurHPBar != null)
			{
				TargetAvatar.CurHPBar.SetVisible(false);
			}
		}
		
		base.ReleaseBuff();
	}

	#endregion
}
