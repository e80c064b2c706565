/*
 * Hides the target when AppendBuffStateType for Ghost returns a positive value: its live state
 * machine switches to HiddenState and its mesh fades to fully transparent white. Release restores
 * the previous live state and opaque white only when ReleaseBuffStateType returns zero, so the
 * avatar stays hidden while another ghost state remains.
 */
using UnityEngine;

public class BuffGhost : Buff
{	
	#region ghost
	protected override void AffectBuff()
	{
		if (TargetAvatar == null)
		{
			return;
		}
		base.AffectBuff();
        
		int ghootstate = TargetBehavior.AppendBuffStateType(BuffStateType.Ghost);
		if (ghootstate > 0)
		{
			TargetAvatar.CurLiveStateMachine.ChangeState(HiddenState.Instance);

			if (TargetAvatar.CurMeshColor != null)
			{
				TargetAvatar.CurMeshColor.ChangeColor(new Color(1f, 1f, 1f, 0.0f), 1, 0, false);
			}
		}
	}

	protected override void ReleaseBuff()
	{
		if (TargetAvatar == null)
		{
			return;
		}
		int ghootstate = TargetBehavior.ReleaseBuffStateType(BuffStateType.Ghost);
		if (ghootstate == 0)
		{
			if (TargetAvatar.CurLiveStateMachine.CurState is HiddenState)
			{
				TargetAvatar.CurLiveStateMachine.RevertToPrevState();
			}
			if (TargetAvatar.CurMeshColor != null)
			{
				TargetAvatar.CurMeshColor.ChangeColor(Color.white, 1, 0, false);
			}
		}

		base.ReleaseBuff();
	} 
	#endregion
}
