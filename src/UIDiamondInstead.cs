/*
 * Runs a dialog offering to cover a product's missing resources with diamonds. Create asks the
 * tribe which required resources are short, adds a price item for each shortage found in
 * ProductDB, sums their diamond cost, and lays the items out in rows of three. Confirm either
 * accepts outright when OnlyComfirm is set, or spends storage plus diamonds locally and submits to
 * the network when online. Success raises OnPurchaseConfirm, while failure raises OnPurchaseCancel
 * and replaces the UIs with the not-enough-diamonds dialog. The close button also reports a
 * cancel.
 */
using UnityEngine;
using System.Collections.Generic;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class UIDiamondInstead : UIGameBehavier
{
    public delegate void DgtOnPurchaseCancel(GameBehaviour owner);
    public delegate void DgtOnPurchaseConfirm(GameBehaviour owner, ProductData pdata);

    public DgtOnPurchaseConfirm OnPurchaseConfirm;
    public DgtOnPurchaseCancel OnPurchaseCancel;

    public bool OnlyComfirm;
    public UILabel UILabelTitle;
    public UIButton UIBtnClick;
    public UILabel UILabelBtn;
    public GameObject PrefabPriceItem;
    public GameObject ItemRoot;

    private int m_diamond;
    private BetterList<GameObject> m_cur_obj_list;

    private float m_width = 125;
    private float m_height = 100;

    protected ProductData m_product_data;
    private float m_start_pos_x;

    protected override void OnDestroy()
    {
        // The callbacks are dropped on destroy so the dialog stops referencing its listeners.
        if (OnPurchaseCancel != null)
        {
            OnPurchaseCancel = null;
        }

        if (OnPurchaseConfirm != null)
        {
            OnPurchaseConfirm = null;
        }

        base.OnDestroy();
    }

    public void Create(GameBehaviour owner, ProductData pdata)
    {
        Create(owner);

        m_product_data = pdata;

        m_cur_obj_list = new BetterList<GameObject>();

        // As used below, each key is a product ID and each value is the missing amount.
        Dictionary<int, int> nums = AccountInfo.MyTribe.ShortOfStorage(m_product_data.ProduceResources);

        if (nums.Count > 0)
        {
            foreach (KeyValuePair<int , int> kv in nums)
            {
                if (LocalDataManager.Instance.DataBank.ProductDB.ContainsKey(kv.Key))
                {
                    ProductData data = LocalDataManager.Instance.DataBank.ProductDB[kv.Key];
                    CreateItem(ProductType.Product, kv.Key, kv.Value);
                    // Each shortage converts its money value (unit Money times missing count) to
                    // diamonds, and the results add up into the button price.
                    m_diamond += CommonManager.Instance.ConvertMoneyToDiamond(data.Money * kv.Value);
                }
            }
        }

        UpdateItemsPos();

        if (UILabelBtn != null)
        {
            UILabelBtn.text = m_diamond.ToString();
        }
    }

    private void CreateItem(ProductType ptype, int item_id, int nums)
    {
        if (PrefabPriceItem != null)
        {
            GameObject obj = Common.CreateObject(PrefabPriceItem, ItemRoot);
            obj.GetComponent<UIPriceItem>().Create(ptype, item_id, nums);

            m_cur_obj_list.Add(obj);
        }
    }

    private void UpdateItemsPos()
    {
        // The start offset uses the total item count: 2 items give x = -62.5 and 62.5, while 5
        // items start at -250 and give row x values -250, -125, 0 and then -250, -125.
        m_start_pos_x = -(float)m_cur_obj_list.size * m_width / 2 + m_width / 2;
        for (int i = 0; i < m_cur_obj_list.size; i++)
        {
            float delta_x = m_start_pos_x + (i % 3) * m_width;
            // Integer division moves each group of three up by 100, so i = 3 sits at y 100.
            float delta_y = i / 3 * m_height;
            // The offset is added to the position the prefab was created at, not set as an
            // absolute position.
            m_cur_obj_list[i].transform.localPosition += new Vector3(delta_x, delta_y, 0);
        }
    }

    public void OnClickConfirm()
    {
        bool ret = false;
        if (OnlyComfirm)
        {
            // With OnlyComfirm, nothing is spent here; the confirm callback is left to act.
            ret = true;
        }
        else
        {
            ret = AccountInfo.MyTribe.UseStorageWithDiamond(m_product_data.ProduceResources);
            if (ret && AccountInfo.WorkingOnNetwork)
            {
                // The network submit happens only after local spending succeeded.
                NetworkDispatcher.Instance.SubmitUseStorageAndDiamond(AccountInfo.MyTribe.ID, m_product_data.ProduceResources);
            }
        }

        if (ret)
        {
            Common.PlaySound(Common.Instance.AudioOnUseMoney);

            if (OnPurchaseConfirm != null)
            {
                OnPurchaseConfirm(Owner, m_product_data);
            }
        }
        else
        {
            if (OnPurchaseCancel != null)
            {
                OnPurchaseCancel(Owner);
            }

            // On failure, open UIs are cleared before the not-enough-diamonds dialog appears.
            UIManager.Instance.ClearUIs();
            UIManager.Instance.ShowDiamondNotEnoughDialog();
        }

        // The dialog closes whether the purchase succeeded or failed.
        CloseUI();
    }

    public override void OnClickBtnClose()
    {
        base.OnClickBtnClose();

        if (OnPurchaseCancel != null)
        {
            OnPurchaseCancel(Owner);
        }
    }
}
