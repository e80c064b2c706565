/*
 * Switches the target's live state machine to ThiefState when the Thief state value is positive.
 * On release it reverts the state only when ReleaseBuffStateType returns zero and the avatar is
 * still in ThiefState.
 */
using UnityEngine;

public class BuffThief : Buff
{	
	#region thief
	protected override void AffectBuff()
	{
		if (TargetAvatar == null)
		{
			return;
		}
		base.AffectBuff();

		int hiddenstate = TargetBehavior.AppendBuffStateType(BuffStateType.Thief);
		if (hiddenstate > 0)
		{
           TargetAvatar.CurLiveStateMachine.ChangeState(ThiefState.Instance);
		}
	}

	protected override void ReleaseBuff()
	{
		if (TargetAvatar == null)
		{
			return;
		}

		int hiddenstate = TargetBehavior.ReleaseBuffStateType(BuffStateType.Thief);
		if (hiddenstate == 0)
		{
			if (TargetAvatar.CurLiveStateMachine.CurState is ThiefState)
			{
				TargetAvatar.CurLiveStateMachine.RevertToPrevState();
			}
		}

		base.ReleaseBuff();
	} 
	#endregion
}
