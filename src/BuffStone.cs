/*
 * Petrifies the target by stopping its animation when the Stone state value is positive and taking
 * its control. Animation speed 1 is restored when ReleaseBuffStateType returns zero. Avatars
 * flagged NoStone are skipped.
 */
using UnityEngine;

public class BuffStone : Buff
{
	#region stone
	protected override void AffectBuff()
	{
		if (TargetAvatar != null && TargetAvatar.MyData.NoStone)
		{
			return;	
		}

		base.AffectBuff();

		int stonestate = TargetBehavior.AppendBuffStateType(BuffStateType.Stone);
		if (stonestate > 0)
		{
			TargetBehavior.ChangeAnimSpeed(0);
		}
		TargetBehavior.AppendOutOfControl();	
	}
	protected override void ReleaseBuff()
	{
		if (TargetAvatar != null && TargetAvatar.MyData.NoStone)
		{
			return;
		}
		int stonestate = TargetBehavior.ReleaseBuffStateType(BuffStateType.Stone);
		if (stonestate == 0)
		{
			TargetBehavior.ChangeAnimSpeed(1);
		}
		TargetBehavior.ReleaseOutOfControl();

		base.ReleaseBuff();
	} 
	#endregion
}
