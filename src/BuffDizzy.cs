/*
 * Stuns the target by taking its control and, when AppendBuffStateType for Dizzy returns a
 * positive value, switching it to DieState with its HP bar shown. Release reverts the state and
 * hides the bar only when ReleaseBuffStateType returns zero, so another remaining dizzy state
 * keeps the stun. Avatars flagged NoDizzy are skipped.
 */
using UnityEngine;

public class BuffDizzy : Buff
{	
	#region dizzy
	protected override void AffectBuff()
	{
		if (TargetAvatar == null || TargetAvatar.MyData.NoDizzy)
		{
			return;
		}
		base.AffectBuff();

		TargetBehavior.AppendOutOfControl();

		int dizzystate = TargetBehavior.AppendBuffStateType(BuffStateType.Dizzy);
		if (dizzystate > 0)
		{
            if (TargetAvatar.CurActStateMachine.CurState is DieState == false)
			{
				TargetAvatar.CurActStateMachine.ChangeState(DieState.Instance);
			}
			if (TargetAvatar.CurHPBar != null)
			{
				TargetAvatar.CurHPBar.SetVisible(true);
			}
		}

	}
	protected override void ReleaseBuff()
	{
		if (TargetAvatar == null || TargetAvatar.MyData.NoDizzy)
		{
			return;
		}
		TargetBehavior.ReleaseOutOfControl();

		int dizzystate = TargetBehavior.ReleaseBuffStateType(BuffStateType.Dizzy);
		if (dizzystate == 0)
		{
            if (TargetAvatar.CurActStateMachine.CurState is DieState)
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
