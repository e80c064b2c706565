using UnityEngine;
using CroodsLibs;
using static CroodsLibs.LocalData;

/// <summary>
/// One product of a production cycle in UIResources: icon, name and amount. The index names the
/// object so the grid keeps the order.
/// </summary>
public class UIProductCycleItem : UIBuildingItem
{
	public UILabel UILabelCount;

	public void Create(GameBehaviour owner, UIGameBehavier owner_ui, int id, int index, int count)
	{
		Create(owner, owner_ui, id);
		gameObject.name = "CycleItem_" + index.ToString();

		ProductData pdata = LocalDataManager.Instance.DataBank.ProductDB[id];
		if (UISpriteIcon != null)
		{
			UISpriteIcon.spriteName = pdata.Icon;
		}
		if (UILabelName != null)
		{
			UILabelName.text = pdata.Name;
		}
		if (UILabelCount != null)
		{
			UILabelCount.text = "x" + count.ToString();
		}
	}
}
