using UnityEngine;
using CroodsLibs;
using static CroodsLibs.LocalData;

/// <summary>
/// A product unlocked by the next grade, shown in UIBuildingInfo: its icon and name.
/// </summary>
public class UIProductItem : UIBuildingItem
{
	public override void Create(GameBehaviour owner, UIGameBehavier owner_ui, int id)
	{
		base.Create(owner, owner_ui, id);

		ProductData pdata = LocalDataManager.Instance.DataBank.ProductDB[id];
		if (UISpriteIcon != null)
		{
			UISpriteIcon.spriteName = pdata.Icon;
			UISpriteIcon.MakePixelPerfect();
		}
		if (UILabelName != null)
		{
			UILabelName.text = pdata.Name;
		}
	}
}
