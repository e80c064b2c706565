/*
 * Picks the avatar for a boss building panel, preferring the building's bound fighter and
 * otherwise the tribe's instance of the building's warrior proto, then fills the info view with
 * it.
 */
using UnityEngine;
using CroodsLibs;

public class UIBoss : UIBuilding 
{
	public UIWarriorInfoBase AvatarInfoBase;
	
	[HideInInspector]
	public AvatarInst MyAvatarInst;
	
	protected override void Start()
	{
		base.Start();
		if(OwnerBuilding.MyInst.BindFighterInstID > 0)
		{
			MyAvatarInst = AvatarInfo.Instance.GetAvatarInst(OwnerBuilding.MyInst.BindFighterInstID);
		}
		else
		if(OwnerBuilding.MyData.WarriorID > 0)
		{
			MyAvatarInst = AccountInfo.MyTribe.FindAvatarInstByProtoID(OwnerBuilding.MyData.WarriorID);
		}
		
		if(MyAvatarInst != null && AvatarInfoBase != null)
		{
			AvatarInfoBase.Create(OwnerBuilding, MyAvatarInst, 
				true);
		}
	}
}
