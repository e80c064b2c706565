/*
 * Create turns a map from product ID to amount into parallel icon and amount lists, then fills the
 * paired sprite and label slots in that order.
 */
using UnityEngine;
using System.Collections.Generic;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class UIBtnB2Money : MonoBehaviour
{
	public List<UISprite> ListIconPrice0;
	public List<UILabel> ListLablePrice0;
	
    public void Create(Dictionary<int, int> NeedRes)
    {
		BetterList<string> iconAsset = new BetterList<string>();
        BetterList<int> valueLeft = new BetterList<int>();
        foreach (KeyValuePair<int, int> kvp in NeedRes) {
            valueLeft.Add(kvp.Value);
			
			ProductData data = LocalDataManager.Instance.DataBank.ProductDB[kvp.Key];
			iconAsset.Add(data.Icon);
        }
		
		// Both lists gain one entry per key, so their sizes match; slots beyond the resource count
		// keep their earlier content.
		if(iconAsset.size == valueLeft.size)
		{
			// Fills only as many slots as there are resources.
			for(int i = 0; i < ListIconPrice0.Count && i < iconAsset.size; i++)
			{
				if(ListIconPrice0[i] != null)
				{
					ListIconPrice0[i].spriteName = iconAsset[i];
					ListIconPrice0[i].MakePixelPerfect();
				}
				// Labels share the icon index, so the label list must be at least as long as the
				// number of slots filled.
				if(ListLablePrice0[i] != null)
				{
					ListLablePrice0[i].text = valueLeft[i].ToString();
				}
			}
		}
    }
}
