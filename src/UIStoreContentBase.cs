/*
 * Shows one store panel: a horizontal row of item prefabs for a store type and argument, the
 * tribe's money, diamond and wood balances, and a remaining count that the main store sums. Create
 * stores the owner and the tribe; UpdateItemList then picks the item source by store type, builds
 * or reuses one UIStoreItem per goods entry, and lays the items out. UpdateStatus refreshes the
 * balances, the item counts and which items are shown, and SetUIVisible handles the mask and open
 * notification. Purchases branch by goods type: buildings hand off to the building flow, and
 * diamonds are paid through the SDK on networked Android or completed locally otherwise.
 */
using UnityEngine;
using System.Collections.Generic;
using CroodsLibs;
using static CroodsLibs.LocalData;
using anysdk;

public class UIStoreContentBase : UIGameBehavier
{
    public delegate void DgtOnStoreContentOpened(UIStoreContentBase content, StoreType stype, int arg);
    /// <summary>
    /// Raised from SetUIVisible each time the panel ends up opened, including when UIMainStore
    /// reuses an existing panel.
    /// </summary>
    public static DgtOnStoreContentOpened OnStoreContentOpened;

    public StoreType MyStoreType;
    public int MyArg;
    public UICenterOnChild UICenterOnContents;
    public UIButton UIBtnReturn;
    public GameObject PrefabStoreItem;
    public GameObject ItemRoot;
    public UILabel UILabelMoney;
    public UILabel UILabelDiamond;
    public UILabel UILabelWoods;
    public GameObject MoneyRoot;
    [HideInInspector]    
    public TribeInst MyTribeInst;

    List<UIStoreItem> m_cur_store_icon_list;
    public List<UIStoreItem> CurStoreIconList { get { return m_cur_store_icon_list; } }


	protected override void Awake()
    {
		
        base.Awake();

        // A static SDK event; the matching removal in OnDestroy stops it from calling into a
        // destroyed panel.
        AnySDKIAP.OnAnySDKPaySuccess += OnAnySDKPaySuccess;

        m_cur_store_icon_list = new List<UIStoreItem>();

        // Centering stays off because items are positioned explicitly at 290-unit steps.
        if(UICenterOnContents)
            UICenterOnContents.enabled = false;
	}

    protected override void OnDestroy()
    {
        base.OnDestroy();

        AnySDKIAP.OnAnySDKPaySuccess -= OnAnySDKPaySuccess;
    }

    /// <summary>
    /// CreateItem adds to this while items are built, and UpdateStatus rebuilds it from zero.
    /// </summary>
    private int m_remain_count = 0;
    [HideInInspector]
    public UIMainStore OwnerUIStore;
    public int RemainCount { get { return m_remain_count; } }

    public virtual void Create(UIMainStore owner_ui, StoreType stype, int arg)
    {
        MyStoreType = stype;
        MyArg = arg;
        OwnerUIStore = owner_ui;
        MyTribeInst = TribeInfo.Instance.GetTribeInst(AccountInfo.TribeInstID);

        UpdateItemList();
    }

   

    public override void Refresh()
    {
        base.Refresh();

        Common.Instance.ShowMask(false);        
    }

    /// <summary>
    /// Slot index for the next shown item while items are being created.
    /// </summary>
    int m_item_count = 0;

    /// <summary>
    /// Treasure goods are sorted by price. Building products are sorted by building grade and kept
    /// only when their BuildingDB type equals MyArg. Makeup takes every makeup product. Any other
    /// type takes the goods listed under its numeric type.
    /// </summary>
    void UpdateItemList()
    {
        m_item_count = 0;
        int st_t = (int)MyStoreType;
        if (MyStoreType == StoreType.Treasure)
        {
            if (LocalDataManager.Instance.DataBank.GoodsDB.ContainsKey(st_t))
            {
                List<GoodsData> goods = LocalDataManager.Instance.DataBank.GoodsDB[st_t];
                // This sorts the list held in the data bank in place, so later readers also see it
                // in price order.
                goods.Sort(CompareGoodsByPrice);
                for (int i = 0; i < goods.Count; i++)
                {
                    CreateItem(goods[i]);
                }
            }
        }
        else if (MyStoreType == StoreType.Building)
        {
            List<ProductData> products = LocalDataManager.Instance.DataBank.GetProductsByType(ProductType.Building);
            products.Sort(CompareProductByHomeGrade);
            for (int i = 0; i < products.Count; i++)
            {
                ProductData product = products[i];
                BuildingData bdata = LocalDataManager.Instance.DataBank.BuildingDB[product.ProductID];
                // For example, a panel created with MyArg 105 keeps only the products whose
                // building data type is 105.
                if (bdata.Type == MyArg)
                {
                    CreateItem(product.ProductID);
                }
            }
        }
        else if (MyStoreType == StoreType.Makeup)
        {
            List<ProductData> products = LocalDataManager.Instance.DataBank.GetProductsByType(ProductType.Makeup);
            for (int i = 0; i < products.Count; i++)
            {
                ProductData product = products[i];
                CreateItem(product.ProductID);
            }
        }
        else
        {
            if (LocalDataManager.Instance.DataBank.GoodsDB.ContainsKey(st_t))
            {
                List<GoodsData> goods = LocalDataManager.Instance.DataBank.GoodsDB[st_t];
                for (int i = 0; i < goods.Count; i++)
                {
                    CreateItem(goods[i]);
                }
            }
        }

        UpdateItemsPosition();
    }

    /// <summary>
    /// Treasure keeps the slots CreateItem assigned. Every other type is re-sorted and laid out
    /// again from index 0, and this applies to hidden items too.
    /// </summary>
    void UpdateItemsPosition()
    {
        if (MyStoreType != StoreType.Treasure)
        {
            m_cur_store_icon_list.Sort(CompareItems);
            for (int i = 0; i < m_cur_store_icon_list.Count; i++)
            {
                m_cur_store_icon_list[i].transform.localPosition = new Vector3(290 * i, 0, 0);
            }
        }
    }

    /// <summary>
    /// Items with RemainCount above zero come first, ordered by building grade; items at zero
    /// follow, ordered by NextHomeGrade. For example, counts of 2 and 0 return -1, which puts the
    /// first item ahead.
    /// </summary>
    int CompareItems(UIStoreItem item0, UIStoreItem item1)
    {
        if(item0.RemainCount > 0)
        {
            if(item1.RemainCount > 0)
            {
                return item0.MyProductData.BuildingGrade.CompareTo(item1.MyProductData.BuildingGrade);
            }
            else
            {
                return -1;
            }
        }
        else if(item1.RemainCount > 0)
        {
            return 1;
        }

        return item0.NextHomeGrade.CompareTo(item1.NextHomeGrade);
    }

    int CompareGoodsByPrice(GoodsData item0, GoodsData item1)
    {
        return item0.Price.CompareTo(item1.Price);
    }

    int CompareProductByHomeGrade(ProductData item0, ProductData item1)
    {
        return item0.BuildingGrade.CompareTo(item1.BuildingGrade);
    }

    /// <summary>
    /// Rewrites the balance labels, refreshes each item and rebuilds the remaining sum. Visibility
    /// is also reset here, replacing the choice CreateItem made.
    /// </summary>
    public void UpdateStatus()
    {
        if (UILabelMoney != null)
        {
            UILabelMoney.text =  MyTribeInst.Money + "";
        }

        if (UILabelDiamond != null)
        {
            UILabelDiamond.text = MyTribeInst.Diamond + "";
        }

        if (UILabelWoods != null) {
            UILabelWoods.text = MyTribeInst.Woods + "";
        }

        m_item_count = 0;
        m_remain_count = 0;
        for (int i = 0; i < m_cur_store_icon_list.Count; i++)
        {
            m_cur_store_icon_list[i].UpdateStatus();
            m_remain_count += m_cur_store_icon_list[i].RemainCount;

            // For these three argument values, only items whose product type as an int equals
            // MyArg stay active; for any other argument every item is shown.
            if (MyArg == 1 || MyArg == 4 || MyArg == 5)
            {
                if ((int)(m_cur_store_icon_list[i].MyProductData.MyType) != MyArg)
                {
                    m_cur_store_icon_list[i].gameObject.SetActive(false);
                }
                else
                {
                    m_cur_store_icon_list[i].gameObject.SetActive(true);
                }
            }
            else
            {
                m_cur_store_icon_list[i].gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Matching by goods ID means that calling Create again reuses the existing item objects
    /// instead of instantiating new ones.
    /// </summary>
    UIStoreItem FindStoreItemByID(GoodsData gdata)
    {
        for (int i = 0; i < m_cur_store_icon_list.Count; i++)
        {
            UIStoreItem item = m_cur_store_icon_list[i];
            if (item.MyData.ID == gdata.ID)
            {
                return item;
            }
        }

        return null;
    }

    /// <summary>
    /// Goods are resolved from the product ID, and IDs without a goods entry are skipped.
    /// </summary>
    void CreateItem(int product_id)
    {
        GoodsData gdata = GoodsInfo.Instance.GetGoodsData(product_id);
        if (gdata != null)
        {
            CreateItem(gdata);
        }
    }

    void CreateItem(GoodsData gdata)
    {
        UIStoreItem item = FindStoreItemByID(gdata);
        if (item == null)
        {
            GameObject objIcon = Common.CreateObject(PrefabStoreItem, ItemRoot);
            item = objIcon.GetComponent<UIStoreItem>();
            m_cur_store_icon_list.Add(item);
        }

        item.Create(this, gdata);
        
        // MyArg 0 shows everything; otherwise only goods whose TheID equals MyArg are shown and
        // take a slot. With MyArg 0, the third item sits at x 580.
        if (MyArg == 0 || MyArg == gdata.TheID)
        {
            item.gameObject.SetActive(true);
            item.gameObject.transform.localPosition = new Vector3(290 * m_item_count, 0f, 0f);
            m_item_count++;
        }
        else
        {
            item.gameObject.SetActive(false);
        }

        // Hidden items still add to the remaining count.
        m_remain_count += item.RemainCount;
    }

    /// <summary>
    /// Beyond hiding the panel, this asks UIManager to clear its UIs and closes the mask.
    /// </summary>
    public override void CloseUI()
    {
        SetUIVisible(false);
        UIManager.Instance.ClearUIs();
        Common.Instance.CloseMask();        
    }

    /// <summary>
    /// Goes back to the owning store grid through Refresh. A panel with no owner instead asks
    /// UIManager for the store with StoreType.None.
    /// </summary>
    public void OnClickReturn()
    {
        CloseUI();
        if (OwnerUIStore != null)
        {
            OwnerUIStore.Refresh();
        }
        else
        {
            UIManager.Instance.ShowStore(StoreType.None, 0);
        }
    }

    /// <summary>
    /// A successful SDK payment only shows a notice and closes the panel; no diamonds are added in
    /// this handler.
    /// </summary>
    void OnAnySDKPaySuccess(string msg)
    {
        CommonNetwork.Instance.BeginWarning(Localization.Get("SubmitPaySuccess"));
        CloseUI();
    }

    GoodsData m_cur_goods_data;
    /// <summary>
    /// Building goods clear the UIs and go to HomeManager.TryNewBuild with TheID. Treasure goods
    /// whose TheID is the Diamond product type go through payment. Any other goods type does
    /// nothing.
    /// </summary>
    public void OnTryPurchase(GoodsData gdata)
    {
        if (gdata.MyType == StoreType.Building)
        {
            UIManager.Instance.ClearUIs();
            HomeManager.Instance.TryNewBuild(gdata.TheID, null);
        }
        else if (gdata.MyType == StoreType.Treasure)
        {
            ProductType product = (ProductType)(gdata.TheID);
            if (product == ProductType.Diamond)
            {
                Common.DebugLog(LogLevel.Log, "OnTryPurchase : " + gdata.GoodsID);
                Common.DebugLog(LogLevel.Log, "Application.platform : " + Application.platform);

                // Only networked Android builds pay through AnySDKIAP; offline play or any other
                // platform completes the purchase directly through GoodsInfo.
                if (AccountInfo.WorkingOnNetwork && Application.platform == RuntimePlatform.Android)
                {
                    TribeInst tinst = MyTribeInst;
					// When no tribe is found, no payment request is sent and no message is shown.
					if(tinst != null)
					{
	                    // Order fields for payForProduct. The goods Code fills both the product id
	                    // and the name, and the tribe ID fills both the role id and the name.
	                    Dictionary<string, string> productInfo = new Dictionary<string, string>();
	                    productInfo["Product_Id"] = gdata.Code;
	                    productInfo["Product_Name"] = gdata.Code;
	                    productInfo["Product_Price"] = gdata.Price+"";
	                    productInfo["Product_Count"] = "1";
	                    productInfo["Role_Id"] = (tinst.ID).ToString();
	                    productInfo["Role_Name"] = (tinst.ID).ToString();
	                    productInfo["Role_Grade"] = (tinst.Grade).ToString();
	                    productInfo["Role_Balance"] = (tinst.Diamond).ToString();
	                    productInfo["Server_Id"] = (ServerInfo.GameServerCurrent.ID).ToString();
	                    productInfo["EXT"] = "TestPay_" + gdata.ID;
	                    AnySDKIAP.payForProduct(productInfo);
	                    Common.DebugLog(LogLevel.Log, "AnySDKIAP.payForProduct : " + gdata.GoodsID);
					}
                }
                else
                {
                    // The server report and the closing of the panel both happen only when the
                    // local purchase succeeds.
                    if (GoodsInfo.Instance.FinishPurchase(MyTribeInst.ID, gdata.GoodsID))
                    {
                        Common.DebugLog(LogLevel.Log, "FinishPurchase : " + gdata.GoodsID);
                        if (AccountInfo.WorkingOnNetwork)
                        {
                            NetworkDispatcher.Instance.SubmitBuyGoods(MyTribeInst.ID, gdata.GoodsID);
                        }
                        CloseUI();
                    }
                }
            }
        }
    }

    void OnPurchaseBuildConfirm(GameBehaviour owner, ProductData pdata)
    {
        // Acts only when a goods entry is held and its GoodsID equals the confirmed product.
        // Diamonds are charged locally first and reported to the server only when networked.
        if (m_cur_goods_data != null && m_cur_goods_data.GoodsID == pdata.ProductID)
        {
            if (GoodsInfo.Instance.FinishPurchaseWithDiamond(MyTribeInst.ID, m_cur_goods_data.ID))
            {
                if (AccountInfo.WorkingOnNetwork)
                {
                    NetworkDispatcher.Instance.SubmitBuyGoodsWithDiamond(MyTribeInst.ID, m_cur_goods_data.ID);
                }
            }
        }
    }

    void OnPurchaseBuildCancel(GameBehaviour owner)
    {
        SetUIVisible(true);
    }

    /// <summary>
    /// Outside Android, Diamond goods add gdata.Nums diamonds to the tribe and report this when
    /// networked. The panel closes whatever the goods type.
    /// </summary>
    void FinishPurchase(GoodsData gdata)
    {
        if (gdata.MyType == StoreType.Treasure)
        {
            ProductType product = (ProductType)(gdata.TheID);
            if (product == ProductType.Diamond && Application.platform != RuntimePlatform.Android)
			{
				MyTribeInst.AddDiamond(gdata.Nums);
				if (AccountInfo.WorkingOnNetwork)
				{
					NetworkDispatcher.Instance.SubmitAddEXPStarSoulDiamond(MyTribeInst.ID, gdata.Nums, ProductType.Diamond);
				}
			}
        }

        CloseUI();
    }

    public override void SetUIVisible(bool visible)
    {
        base.SetUIVisible(visible);

        // The base call sets m_is_opened. An opened panel shows the mask and notifies listeners; a
        // closed one removes the mask.
        if (m_is_opened)
        {
            Common.Instance.ShowMask(false);

            if (OnStoreContentOpened != null)
            {
                OnStoreContentOpened(this, MyStoreType, MyArg);
            }
        }
        else
        {
            Common.Instance.CloseMask();
        }
    }

}
