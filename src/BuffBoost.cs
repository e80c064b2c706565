/*
 * Raises the target avatar's skill chance by the buff's AffectValue while the buff is active, and
 * turns the boost off again on release.
 */
using UnityEngine;

public class BuffBoost : Buff
{	
	#region energy
	protected override void AffectBuff()
	{
		if (TargetAvatar == null)
		{
			return;
		}

		base.AffectBuff();

		TargetAvatar.BoostSkillChance(true, MyData.AffectValue);
	}
	protected override void ReleaseBuff()
	{
		if (TargetAvatar == null)
		{
			return;
		}

		TargetAvatar.BoostSkillChance(false, 0);
		base.ReleaseBuff();
	} 
	#endregion
}
