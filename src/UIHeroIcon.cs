/*
 * Shows a hero's name and icon for a selectable list item, and dims both while the item is not
 * selected.
 */
using UnityEngine;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class UIHeroIcon : UISelectableItem
{
	public UILabel UILableName;
	public UISprite UISpriteIcon;

	public override void Create(int inst_id)
	{
		base.Create(inst_id);

		AvatarInst inst_avatar = AvatarInfo.Instance.GetAvatarInst(ID);
		if (inst_avatar != null)
		{
			if (UILableName != null)
			{
				UILableName.text = inst_avatar.Name;
			}

			// The icon comes from the prototype entry for the avatar's ProtoID; an empty icon name
			// keeps the sprite already set.
			AvatarData proto_data = LocalDataManager.Instance.DataBank.AvatarDB[inst_avatar.ProtoID];
			if (UISpriteIcon != null)
			{
				if( proto_data.Icon != string.Empty)
					UISpriteIcon.spriteName = proto_data.Icon;
			}
		}
		UpdateState();
	}

	public override void OnClickSelect()
	{
		base.OnClickSelect();
		UpdateState();
	}

	public void UpdateState()
	{
		if (IsSelected)
		{
			if (UISpriteIcon != null)
			{
				UISpriteIcon.color = Color.white;
			}
			if (UILableName != null)
			{
				UILableName.color = Color.white;
			}
		}
		else
		{
			if (UISpriteIcon != null)
			{
				// Unselected items are drawn at half grey and half alpha; selected items are drawn
				// plain white.
				UISpriteIcon.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
			}
			if (UILableName != null)
			{
				UILableName.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
			}
		}
	}
}
