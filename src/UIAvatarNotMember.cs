/*
 * Fills an info panel for an avatar in Start: the icon, the four stats rounded up, and the name
 * with its proto name in brackets.
 */
using UnityEngine;

public class UIAvatarNotMember : UIAvatar 
{
	CroodsLibs.LocalData.AvatarData adata;
	public UILabel UILabelName;
	public UILabel UILabelInfo;
	public UISprite UISpriteIcon;
	
	public UILabel UIlableStrength;
	public UILabel UILablePhysx;
	public UILabel UILableAgile;
	public UILabel UIlableIntel;
	protected override void Start()
	{
		base.Start();
		adata = CroodsLibs.LocalDataManager.Instance.DataBank.AvatarDB[OwnerAvatar.ProtoID];
		
		UISpriteIcon.spriteName = adata.Icon;
		// Stats are rounded up, so 12.1 shows as 13; nothing here is null-checked, so every label
		// and sprite must be assigned.
		UIlableStrength.text = Mathf.CeilToInt(OwnerAvatar.Strength).ToString();
		UILablePhysx.text = Mathf.CeilToInt(OwnerAvatar.Physx).ToString();
		UILableAgile.text = Mathf.CeilToInt(OwnerAvatar.Agile).ToString();
		UIlableIntel.text = Mathf.CeilToInt(OwnerAvatar.Intel).ToString();
		UILabelName.text = OwnerAvatar.MyData.Name + "(" + adata.Name + ")";
		UILabelInfo.text = adata.Info;
	}
	private void SelfDestroy(GameObject obj)
	{
	}
}
