/*
 * Ranking board. Refresh creates its single tab once. Online, it asks the NetworkDispatcher for
 * the top MaxCount tribes and the player's rank; offline, it reads the list locally and draws it
 * at once. UpdateTribeList rebuilds the rows and adds an extra row for the player's tribe when it
 * is not listed. OnGetRankByTribeData replaces that extra row when the player's rank arrives.
 * UpdateGetRankRewards shows yesterday's rank and either claimable reward rows or a tip.
 */
using UnityEngine;

public class UIRankBoard : UIGameBehavier {

    public GameObject ItemRoot;
    public GameObject PrefabTabItem;
    public GameObject PrefabTribeBarItem;
    public GameObject ContentRoot;
    public UILabel UILabelYestedayRank;
    public GameObject RewardRoot;
    public GameObject PrefabRewardItem;
    public UILabel UILabelRewardTips;

    /// <summary>
    /// Upper end of the requested rank range, which starts at rank 1; the default asks for ranks 1
    /// to 30.
    /// </summary>
    public int MaxCount = 30;

    private BetterList<GameObject> m_cur_item_list = new BetterList<GameObject>();
    private BetterList<GameObject> m_cur_content_list = new BetterList<GameObject>();
    private System.Collections.Generic.List<UIPriceItem> m_reward_item_list = new System.Collections.Generic.List<UIPriceItem>();

    /// <summary>
    /// Set while rebuilding the list if the player's tribe appears in it; it decides whether a
    /// separate player row is needed.
    /// </summary>
    private bool m_owner_in_top = false;
    private UIRankTribeItem m_my_tribe_item = null;

    protected override void Awake()
    {
        base.Awake();

        if(NetworkDispatcher.Instance != null)
        {
            NetworkDispatcher.Instance.OnGetRankListData += OnGetRankListData;
            NetworkDispatcher.Instance.OnGetRankByTribeData += OnGetRankByTribeData;
        }

    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (NetworkDispatcher.Instance != null)
        {
            NetworkDispatcher.Instance.OnGetRankListData -= OnGetRankListData;
            NetworkDispatcher.Instance.OnGetRankByTribeData -= OnGetRankByTribeData;
        }
    }

    /// <summary>
    /// Looked up again on every access from the account's tribe ID.
    /// </summary>
    private CroodsLibs.TribeInst MyTribe
    {
        get
        {
            return CroodsLibs.TribeInfo.Instance.GetTribeInst(AccountInfo.TribeInstID);
        }
    }
    public override void Refresh()
    {
        base.Refresh();

        Common.Instance.ShowMask(false);

        UpdateItemList();

        // Online, the rows are drawn later by OnGetRankListData and OnGetRankByTribeData; offline,
        // the local list is drawn immediately.
        if (AccountInfo.WorkingOnNetwork)
        {
            NetworkDispatcher.Instance.SubmitGetTribeInstIdListByRank(1, MaxCount);
            NetworkDispatcher.Instance.SubmitGetTribeInstCurRankByStar(MyTribe.ID);
        }
        else
        {
            CroodsLibs.TribeRankInfo[] arr = CroodsLibs.TribeInfo.Instance.GetTribeInstIDListByRank(1, MaxCount);
            UpdateTribeList(arr);
        }

        UpdateGetRankRewards();
    }

    private void UpdateGetRankRewards()
    {
        if(UILabelYestedayRank != null)
        {
            UILabelYestedayRank.text = AccountInfo.MyTribe.LastRank.ToString();
        }
        // Existing reward rows are destroyed each time so that claims and refreshes do not stack
        // duplicates.
        for(int i = 0;i < m_reward_item_list.Count; i++)
        {
            Destroy(m_reward_item_list[i].gameObject);
        }
        m_reward_item_list.Clear();
        if (MyTribe.CanGetRankReward())
        {
            if (RewardRoot != null && PrefabRewardItem != null)
            {
                System.Collections.Generic.List<CroodsLibs.StorageInst> arr = CroodsLibs.LocalDataManager.Instance.DataBank.GetRewardsByRank(MyTribe.LastRank);
                for (int i = 0; i < arr.Count; i++)
                {
                    GameObject obj_reward_item = Common.CreateObject(PrefabRewardItem, RewardRoot);
                    UIPriceItem ui_price_item = obj_reward_item.GetComponent<UIPriceItem>();
                    ui_price_item.Create(arr[i], -1, false, false);
                    if (ui_price_item.UIBtnGet != null)
                    {
                        ui_price_item.UIBtnGet.onClick.Clear();
                        EventDelegate.Add(ui_price_item.UIBtnGet.onClick, OnClickGetRewardItem);
                    }
                    // ProductID holds the reward's index, which OnClickGetRewardItem passes back
                    // as the claim ID.
                    ui_price_item.ProductID = i;
                    // Rows step 100 units down, so the third sits at y -200.
                    obj_reward_item.transform.localPosition = new Vector3(0, -100 * m_reward_item_list.Count, 0);
                    m_reward_item_list.Add(ui_price_item);
                }
            }
        }
        else
        {
            if(UILabelRewardTips != null)
            {
                // A LastRank of 0 shows the no-reward tip; any other rank reaching this branch
                // shows the already-claimed tip.
                string text = MyTribe.LastRank == 0 ? Localization.Get("NoRankReward") : Localization.Get("RankRewardGeted");
                UILabelRewardTips.text = text;
            }
        }
    }

    private void OnClickGetRewardItem()
    {
        UIButton btn = UIButton.current;
        // The clicked button's parent carries the UIPriceItem, which identifies the pressed reward
        // row.
        UIPriceItem item = btn.transform.parent.GetComponent<UIPriceItem>();
        if(item != null)
        {
            int id = item.ProductID;
            System.Collections.Generic.List<CroodsLibs.StorageInst> arr = MyTribe.GetRankReward(id);
            if(arr != null && arr.Count > 0)
            {
                if(AccountInfo.WorkingOnNetwork)
                {
                    NetworkDispatcher.Instance.SubmitGetRankReward(MyTribe.ID, id);
                }

                UIManager.Instance.ShowUIGetReward(arr.ToArray(), false);
            }

            // Rebuilt after every click so the rows match the tribe's current claim state.
            UpdateGetRankRewards();
        }
    }

    public override void CloseUI()
    {
        base.CloseUI();

        Common.Instance.CloseMask();
    }

    private void OnGetRankListData(CroodsLibs.TribeRankInfo[] tribe_list)
    {
        UpdateTribeList(tribe_list);
    }

    private void OnGetRankByTribeData(int tribe_inst_id, int rank)
    {
        // Only the player's own rank is handled, and only when the tribe is outside the listed
        // top, because only then does the extra row exist.
        if (tribe_inst_id == MyTribe.ID && !m_owner_in_top)
        {
            if (m_my_tribe_item != null)
            {
                // Its entry is taken out of the content list so the new row takes the same slot.
                m_cur_content_list.Remove(m_my_tribe_item.gameObject);
                Destroy(m_my_tribe_item.gameObject);
            }
            m_my_tribe_item = CreateContentItem(AccountInfo.TribeInstID);
        }
    }

    private void UpdateItemList()
    {
        if (PrefabTabItem != null && ItemRoot != null && m_cur_item_list.size == 0)
        {
            GameObject obj = Common.CreateObject(PrefabTabItem, ItemRoot);
            m_cur_item_list.Add(obj);
        }
    }

    private void UpdateTribeList(CroodsLibs.TribeRankInfo[] tribe_list)
    {

        for (int i = 0; i < m_cur_content_list.size; i++)
        {
            Destroy(m_cur_content_list[i].gameObject);
        }
        m_cur_content_list.Clear();
        // Reset before scanning so the result from an earlier list does not carry over.
        m_owner_in_top = false;
        if (tribe_list != null && tribe_list.Length > 0)
        {
            for (int i = 0; i < tribe_list.Length; i++)
            {
                CroodsLibs.TribeRankInfo info = tribe_list[i];
                if(AccountInfo.TribeInstID == info.TribeInstID)
                {
                    m_owner_in_top = true;
                }
                CreateContentItem(info);
            }
        }
        if(!m_owner_in_top)
        {
            // The player's row goes last, below the listed tribes, and is kept so a later rank
            // reply can replace it.
            m_my_tribe_item = CreateContentItem(AccountInfo.TribeInstID);
        }
    }

    private UIRankTribeItem CreateContentItem(CroodsLibs.TribeRankInfo info)
    {
        GameObject obj_info = Common.CreateObject(PrefabTribeBarItem, ContentRoot);
        UIRankTribeItem ui_tribe_item = obj_info.GetComponent<UIRankTribeItem>();
        ui_tribe_item.Create(this, info);
        // Position comes from the current count, so rows stack 100 units apart in creation order.
        obj_info.transform.localPosition = new Vector3(0, -100 * m_cur_content_list.size, 0);
        m_cur_content_list.Add(obj_info);
        return ui_tribe_item;
    }

    private UIRankTribeItem CreateContentItem(int inst_id)
    {
        GameObject obj_info = Common.CreateObject(PrefabTribeBarItem, ContentRoot);
        UIRankTribeItem ui_tribe_item = obj_info.GetComponent<UIRankTribeItem>();
        ui_tribe_item.Create(this, inst_id);
        // Same layout as the rank-info overload, so the player's extra row continues the column.
        obj_info.transform.localPosition = new Vector3(0, -100 * m_cur_content_list.size, 0);
        m_cur_content_list.Add(obj_info);
        return ui_tribe_item;

    }
}
