/*
 * Shows what the owning building has in storage as a grid of price items, four per row. Refresh
 * hides the common mask and rebuilds the grid. UpdateProductList writes the current/max storage
 * text, destroys the previous icons, and lays out one icon per product that passes its filters.
 * CloseUI closes the mask before handing off to the base close.
 */
using UnityEngine;
using CroodsLibs;
using System;
using static CroodsLibs.LocalData;

public class UIWarehouse : UIBuilding
{
	public GameObject	WorkingRoot;
	public GameObject	ProductRoot;
	public GameObject	PrefabProductItem;

    public UILabel      UILabelStorage;
    public UILabel      UILabelTips;

    BetterList<GameObject> m_cur_obj_list;

	protected override void Awake()
	{
		base.Awake();

        m_cur_obj_list = new BetterList<GameObject>();
	}
	
	public override void Refresh()
	{
		base.Refresh();

        Common.Instance.ShowMask(false);

		UpdateProductList();
	}

    void UpdateProductList()
    {
        if (UILabelStorage != null)
        {
            UILabelStorage.text = Common.GetStorageString(OwnerBuilding.MyInst.CurStorage, OwnerBuilding.MyInst.MaxStorage);
        }

        for (int i = 0; i < m_cur_obj_list.size; ++i)
        {
            Destroy(m_cur_obj_list[i]);
        }
        m_cur_obj_list.Clear();

        float content_hight = UIPanelBG.baseClipRegion.y;
        float p_w = 210;
        float p_h = 120;
        int line_nums = 4;

        // With p_w = 210 and 4 columns, start_x = -420 + 210 = -210, so the columns sit at x =
        // -210, 0, 210 and 420. start_y places the first row half an item height above the bottom
        // of the panel's clip region.
        float start_x = -p_w * line_nums /2 + p_w;
        float start_y = -content_hight/2 + p_h/2;

        int cur_nums = 0;

        // 已经生产的
        for (int i = 0; i < OwnerBuilding.MyInst.Products.Count; ++i)
        {
            StorageInst storage = OwnerBuilding.MyInst.Products[i];
            int id = storage.ProductID;

            // Product ID 12, empty stacks, IDs missing from ProductDB, and Spirit or DNA products
            // are skipped. Skipped entries take no grid slot, because cur_nums only advances for
            // icons that are created.
            if (id == 12)
            {
                continue;
            }

            if (storage.Count <= 0)
            {
                continue;
            }

            if (!LocalDataManager.Instance.DataBank.ProductDB.ContainsKey(id))
            {
                continue;
            }

            ProductData product_data = LocalDataManager.Instance.DataBank.ProductDB[id];
            if (product_data.MyType == ProductType.Spirit || product_data.MyType == ProductType.DNA)
            {
                continue;
            }

            GameObject obj = Common.CreateObject(PrefabProductItem, ProductRoot);
            UIPriceItem icon = obj.GetComponent<UIPriceItem>();
            icon.Create(ProductType.Product, id, storage.Count, -1, false);

            float x_offset = (cur_nums % line_nums) * p_w;
            // The negation and division are integer math before the multiply. For cur_nums = 5, -5
            // / 4 = -1, giving -120 (second row). For cur_nums = 3, -3 / 4 = 0, giving the first
            // row.
            float y_offset = -cur_nums / line_nums * p_h;
            // Adds to the position the prefab was created with instead of replacing it.
            obj.transform.localPosition += new Vector3(start_x + x_offset, start_y + y_offset, 0);

            m_cur_obj_list.Add(obj);

            ++cur_nums;
       }
    }

    public void ShowTips(string tips)
    {
        if (UILabelTips != null)
        {
            UILabelTips.text = tips;
        }
    }

	public override void CloseUI()
	{
        Common.Instance.CloseMask();

		base.CloseUI();
	}
}
