/*
 * Tints the target avatar's mesh with TargetColor while the buff is active and sets it back to
 * white on release, optionally leaving the eyes out. Avatars without a mesh color are left as they
 * are.
 */
using UnityEngine;

public class BuffColor : Buff
{
	#region color
	public Color TargetColor = Color.white;
	public bool ExcludeEyes = false;	

	protected override void AffectBuff()
	{
		if (TargetAvatar == null)
		{
			return;
		}

		base.AffectBuff();

		if (TargetAvatar.CurMeshColor != null)
		{
			TargetAvatar.CurMeshColor.ChangeColor(TargetColor, 0, 0, ExcludeEyes);
		}
	}
	protected override void ReleaseBuff()
	{
		if (TargetAvatar == null)
		{
			return;
		}

		if (TargetAvatar.CurMeshColor != null)
		{
			TargetAvatar.CurMeshColor.ChangeColor(Color.white, 0, 0, ExcludeEyes);
		}

		base.ReleaseBuff();
	} 
	#endregion
}
