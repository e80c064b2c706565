/*
 * Builds the main store screen: a grid of category buttons, each tied to one store content panel,
 * plus a remaining count summed from those panels. Create records the requested type and argument.
 * On first use it builds the buttons and panels; after that it only recounts. It then either opens
 * the requested panel directly or shows the grid. Panels are kept in a list and reused, matched by
 * store type and argument, with Treasure panels matched by type alone. Building creation and home
 * upgrades trigger a recount, and each recount notifies OnStoreUpdate listeners.
 */
using UnityEngine;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class UIMainStore : UIBuilding
{
    public delegate void DgtOnStoreUpdate(UIMainStore store);
    /// <summary>
    /// Static, so every listener hears every store instance; the store is passed so a listener can
    /// read RemainCount after a recount.
    /// </summary>
    public static DgtOnStoreUpdate OnStoreUpdate;

    public GameObject ContentRoot;
    public GameObject PrefabBtnCatelog;
    public GameObject PrefabUIContent;

    /// <summary>
    /// Category buttons in creation order. A size of zero means the buttons have not been built
    /// yet, which both Create and UpdateItemList test.
    /// </summary>
    BetterList<UIStoreCatelog> m_cur_catelog_list;
    /// <summary>
    /// Panels created so far. Lookups go through this list before any panel is created, so each
    /// type and argument pair gets one panel.
    /// </summary>
    BetterList<UIStoreContentBase> m_cur_content_list;

    [HideInInspector]
    public StoreType CurStoreType = StoreType.None;
    [HideInInspector]
    public int CurArg = 0;
    public BetterList<StoreCatelog> StoreCatelogList;
    /// <summary>
    /// Sum of the panels' RemainCount, rebuilt from zero by UpdateStatus and UpdateItemList.
    /// </summary>
    private int m_remain_count = 0;
    [HideInInspector]
    public TribeInst MyTribeInst;

    public BetterList<UIStoreCatelog> CatelogList { get { return m_cur_catelog_list; } }
    public int RemainCount { get { return m_remain_count; } }

	protected override void Awake () 
	{
		base.Awake();

        // These are static events, and removing the handlers in OnDestroy keeps them from calling
        // into a destroyed store.
        WorldManager.OnCreateBuilding += OnCreateBuilding;        
        BuildingInfo.OnBuildingUpgrade += OnBuildingUpgrade;

        m_cur_catelog_list = new BetterList<UIStoreCatelog>();
        StoreCatelogList = new BetterList<StoreCatelog>();
        m_cur_content_list = new BetterList<UIStoreContentBase>();
	}

    protected override void OnDestroy()
    {
        base.OnDestroy();

        WorldManager.OnCreateBuilding -= OnCreateBuilding;
        BuildingInfo.OnBuildingUpgrade -= OnBuildingUpgrade;
    }

    public void Create(StoreType stype, int arg)
    {
        CurStoreType = stype;
        CurArg = arg;
        // The tribe is looked up again on each Create, so a tribe change on the account is picked
        // up when the store reopens.
        MyTribeInst = TribeInfo.Instance.GetTribeInst(AccountInfo.TribeInstID);
        // The first call builds everything; later calls only refresh the counts of the existing
        // panels.
        if (m_cur_catelog_list.size == 0)
        {
            UpdateItemList();
        }
        else
        {
            UpdateStatus();
        }
        // A specific type goes straight to its panel, and ShowStoreContent then hides this grid;
        // None shows the grid itself.
        if (CurStoreType != StoreType.None)
        {
            ShowStoreContent(CurStoreType, CurArg);
        }
        else
        {
            SetUIVisible(true);
        }
    }

    public override void Refresh()
    {
        base.Refresh();

        // UIStoreContentBase.OnClickReturn calls this after closing its panel, so the grid comes
        // back with the mask shown.
        Common.Instance.ShowMask(false);        
    }

	/// <summary>
	/// Refreshes the panel behind each button and sums their RemainCount. This depends on every
	/// button already having a panel, which UpdateItemList ensures as it builds the buttons.
	/// </summary>
	public void UpdateStatus()
    {
        m_remain_count = 0;
        for (int i = 0; i < m_cur_catelog_list.size; i++)
        {
            UIStoreCatelog ui_cate = m_cur_catelog_list[i];
            UIStoreContentBase ui_content = FindContent(ui_cate.MyStoreType, ui_cate.MyArg);
            ui_content.UpdateStatus();
            // UINumsCount is optional on the prefab, and the Unity object bool check skips it when
            // it is missing.
            if(ui_cate.UINumsCount)
                ui_cate.UINumsCount.UpdateNums(ui_content.RemainCount);
            m_remain_count += ui_content.RemainCount;
        }

        if (OnStoreUpdate != null)
        {
            OnStoreUpdate(this);
        }
    }

    void OnCreateBuilding(Building building)
    {
        UpdateStatus();
    }

    void OnBuildingUpgrade(BuildingInst inst)
    {
        // Only home upgrades affect the counts here; upgrades of other building types are ignored.
        if (inst.MyType == BuildingType.Home)
        {
            UpdateStatus();
        }
    }

    void UpdateItemList()
    {
        // Needs both references assigned and runs only while no buttons exist, so repeated calls
        // never duplicate buttons.
        if (PrefabBtnCatelog != null &&
            ContentRoot != null &&
            m_cur_catelog_list.size == 0)
        {
            StoreCatelogList.Clear();
            // The default categories are added only when no type was requested. With a specific
            // type the list stays empty after Clear, so no buttons are built and the next Create
            // tries again.
            if (CurStoreType == StoreType.None)
            {
                StoreCatelog store_catalog;
                store_catalog = new StoreCatelog();
                store_catalog.MyStoreType = StoreType.Treasure;
                store_catalog.MyArg = 0;
                StoreCatelogList.Add(store_catalog);

                store_catalog = new StoreCatelog();
                store_catalog.MyStoreType = StoreType.Building;
                store_catalog.MyArg = 105;
                StoreCatelogList.Add(store_catalog);

                store_catalog = new StoreCatelog();
                store_catalog.MyStoreType = StoreType.Building;
                store_catalog.MyArg = 106;
                StoreCatelogList.Add(store_catalog);

                store_catalog = new StoreCatelog();
                store_catalog.MyStoreType = StoreType.Building;
                store_catalog.MyArg = 102;
                StoreCatelogList.Add(store_catalog);

                store_catalog = new StoreCatelog();
                store_catalog.MyStoreType = StoreType.Building;
                store_catalog.MyArg = 1000;
                StoreCatelogList.Add(store_catalog);

                store_catalog = new StoreCatelog();
                store_catalog.MyStoreType = StoreType.Makeup;
                store_catalog.MyArg = 0;
                StoreCatelogList.Add(store_catalog);
            }

            m_remain_count = 0;
            float offset_x = 300f;
            float offset_y = 300f;
            // With 300 spacing, init_x is -450 + 150 = -300 and init_y is 150. Six entries
            // therefore form a centred grid of three columns and two rows: x at -300, 0 and 300,
            // and y at 150 and -150.
            float init_x = -offset_x * 3 / 2f + offset_x / 2f;
            float init_y = offset_y / 2f;
            int i = 0;
            for (int j = 0; j < StoreCatelogList.size; j++)
            {
                StoreCatelog store_ctlg = StoreCatelogList[j];
                GameObject objBtn = Common.CreateObject(PrefabBtnCatelog, ContentRoot);
                UIStoreCatelog ui_ctlg = objBtn.GetComponent<UIStoreCatelog>();
                ui_ctlg.Create(store_ctlg.MyStoreType, store_ctlg.MyArg);
                // All buttons share one handler, which identifies the clicked category through
                // UIButton.current.
                EventDelegate.Add(ui_ctlg.UIBtnCatelog.onClick, OnClickCatelog);
                float pos_x = init_x + i % 3 * offset_x;
                float pos_Y = init_y - i / 3 * offset_y;
                objBtn.transform.localPosition = new Vector3(pos_x, pos_Y, 0);
                m_cur_catelog_list.Add(ui_ctlg);

                // An existing panel, such as one opened earlier through ShowStoreContent, is
                // reused. Otherwise a hidden panel is created so that its count exists before the
                // user opens it.
                UIStoreContentBase ui_content = FindContent(store_ctlg.MyStoreType, store_ctlg.MyArg);
                if (ui_content == null)
                    ui_content = CreateContent(store_ctlg.MyStoreType, store_ctlg.MyArg, false);
                
                if (ui_ctlg.UINumsCount)
                    ui_ctlg.UINumsCount.UpdateNums(ui_content.RemainCount);
                m_remain_count += ui_content.RemainCount;

                i++;
            }

            if (OnStoreUpdate != null)
            {
                OnStoreUpdate(this);
            }
        }
    }

    void OnClickCatelog()
    {
        UIStoreCatelog ui_catelog = UIButton.current.GetComponent<UIStoreCatelog>();
        ShowStoreContent(ui_catelog.MyStoreType, ui_catelog.MyArg);
    }

    /// <summary>
    /// The panel is placed under the shared UI layer rather than ContentRoot. It is initialised and
    /// counted, then registered so FindContent and ShowStoreContent can reuse it.
    /// </summary>
    UIStoreContentBase CreateContent(StoreType stype, int arg, bool visible)
    {
        GameObject objContent = Common.CreateObject(PrefabUIContent, Common.Instance.UILayer);
        UIStoreContentBase uiContent = objContent.GetComponent<UIStoreContentBase>();
        uiContent.Create(this, stype, arg);
        uiContent.UpdateStatus();
        uiContent.SetUIVisible(visible);
        m_cur_content_list.Add(uiContent);

        return uiContent;
    }

    /// <summary>
    /// A panel matches when its store type is the same and, except for Treasure, its argument is
    /// the same too; Treasure panels match any argument. Returns null when nothing matches.
    /// </summary>
    private UIStoreContentBase FindContent(StoreType stype, int arg)
    {
        for (int i = 0; i < m_cur_content_list.size; i++)
        {
            UIStoreContentBase ui_content = m_cur_content_list[i];
            if (ui_content.MyStoreType == stype &&
                (ui_content.MyStoreType == StoreType.Treasure ||
                ui_content.MyArg == arg))
            {
                return ui_content;
            }
        }
        return null;
    }

    public void ShowStoreContent(StoreType stype, int arg)
    {
        bool create_new = false;
        for (int i = 0; i < m_cur_content_list.size; i++)
        {
            UIStoreContentBase ui_content = m_cur_content_list[i];
            if (ui_content.MyStoreType == stype &&
                (ui_content.MyStoreType == StoreType.Treasure ||
                ui_content.MyArg == arg))
            {
                // A reused Treasure panel takes the requested argument before it refreshes, so its
                // item filtering in UpdateStatus follows the new value.
                ui_content.MyArg = arg;
                ui_content.SetUIVisible(true);
                ui_content.UpdateStatus();
                create_new = true;
                break;
            }
        }

        // Passing true hides the grid but leaves the mask up for the content panel that is taking
        // over.
        CloseUI(true);

        if (!create_new)
        {
            CreateContent(stype, arg, true);
        }
    }

    /// <summary>
    /// True keeps the mask for a panel that is about to open; false closes it, as the parameterless
    /// override does.
    /// </summary>
    public void CloseUI(bool goto_content)
    {
        if (!goto_content)
            Common.Instance.CloseMask();
        SetUIVisible(false);
    }

    public override void CloseUI()
    {
        Common.Instance.CloseMask();
        SetUIVisible(false);
    }
}
