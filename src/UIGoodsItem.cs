/*
 * Fills one goods row from a GoodsData record. The icon is set only when the data names one, and
 * each label is skipped when it is not assigned.
 */
using System;
using UnityEngine;
using CroodsLibs;


public class UIGoodsItem : MonoBehaviour
{
	public UISprite UISpriteIcon;
	public UILabel UILabelName;
	public UILabel UILabelCount;
	public UILabel UILabelPrice;

	[HideInInspector]
	public LocalData.GoodsData MyData;
	
	public void Create(LocalData.GoodsData gdata)
	{
		MyData = gdata;
		
		if (UISpriteIcon != null && !String.IsNullOrEmpty(MyData.Icon))
		{
			UISpriteIcon.spriteName = MyData.Icon;
			// Resizes the sprite to the new image's native pixel size after the sprite name
			// changes.
			UISpriteIcon.MakePixelPerfect();
		}

		if (UILabelName != null)
		{
			UILabelName.text = MyData.Name;
		}

		if (UILabelCount != null)
		{
			UILabelCount.text = MyData.Nums.ToString();
		}

		if (UILabelPrice != null)
		{
			UILabelPrice.text = MyData.Price.ToString();
		}
	}

	void OnClick()
	{
	}
}
