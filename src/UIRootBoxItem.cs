/*
 * Shows one box on a task's root path (treasure, trade boat, pirate or rival-tribe island) and
 * runs its interaction. It places the box next to board items, reveals it with a sound and a
 * dialog, and runs the confirm flows that pay products or diamonds and then hand out rewards.
 * Create must run before anything else, since the board, task instance and box instance it stores
 * are used everywhere. Every reward path ends in DestroyUI, which the shared flag makes safe to
 * reach more than once.
 */
using CroodsLibs;
using static CroodsLibs.LocalData;
using System.Collections.Generic;
using UnityEngine;

public class UIRootBoxItem : MonoBehaviour
{
    public delegate void DgtOnBoatTradeFinish(CroodsLibs.BoxInst inst);
    public delegate void DgtOnRootBoxShowed(UIRootBoxItem item);
    /// <summary>
    /// Raised after a box has been revealed and its dialog shown.
    /// </summary>
    public static DgtOnRootBoxShowed OnRootBoxShowed;
    public static DgtOnBoatTradeFinish OnBoatTradeFinish;
    public UIButton UIBtnClick;
    public UISprite UISpriteBG;
    public AudioClip AudioClipEvent;
    public AudioClip AudioClipPirate;
    private CroodsLibs.TaskInst m_task_inst;
    [HideInInspector]
    public CroodsLibs.BoxInst MyInst;
    private UITaskBoard m_task_board;
    private int m_pk_tribe_inst_id;
    private GameObject m_cur_bind_item;
    private TweenAlpha m_icon_tw_alpha;
    /// <summary>
    /// 根块的产出
    /// </summary>
    private Dictionary<int, int> m_cur_products = new Dictionary<int, int>();
    private bool m_is_destroied = false;
    /// <summary>
    /// Looks the rival tribe up again on every read, by the stored instance id.
    /// </summary>
    private TribeInst MyPKTribeInst
    {
        get
        {
            return TribeInfo.Instance.GetTribeInst(m_pk_tribe_inst_id);
        }
    }
    /// <summary>
    /// 根部宝箱奖励
    /// </summary>
    private UIRewardBox m_cur_reward_box;
    // Use this for initialization
    void Awake()
    {
        // The background fade is disabled here so that it plays only when SetItemVisible reveals
        // the box.
        m_icon_tw_alpha = UISpriteBG.gameObject.GetComponent<TweenAlpha>();
        if (m_icon_tw_alpha != null)
        {
            m_icon_tw_alpha.enabled = false;
        }
        // The child button found here replaces any inspector value and routes clicks to
        // OnClickBox.
        UIBtnClick = this.GetComponentInChildren<UIButton>();
        if (UIBtnClick != null)
        {
            EventDelegate.Add(UIBtnClick.onClick, OnClickBox);
        }
        if (NetworkDispatcher.Instance != null)
        {
            NetworkDispatcher.Instance.OnGetIslandByTribeAndPositionData += OnGetIslandByTribeAndPositionData;
        }
    }
    void OnDestroy()
    {
        // Removes a reward box this item created, and the island listener, together with the item.
        if (m_cur_reward_box != null)
        {
            GameObject.Destroy(m_cur_reward_box.gameObject);
        }
        if (NetworkDispatcher.Instance != null)
        {
            NetworkDispatcher.Instance.OnGetIslandByTribeAndPositionData -= OnGetIslandByTribeAndPositionData;
        }
    }
    public void DestroyUI()
    {
        // The flag makes repeated calls harmless, since both GetBoxInstRewards and the reward
        // window's finish callback reach here.
        if (!m_is_destroied)
        {
            m_is_destroied = true;
            GameObject.Destroy(this.gameObject);
        }
    }
    public void Create(UITaskBoard board, CroodsLibs.TaskInst task_inst, CroodsLibs.BoxInst box_inst)
    {
        m_task_board = board;
        MyInst = box_inst;
        m_task_inst = task_inst;
        // Products are copied per product id; two entries with the same id would make
        // Dictionary.Add throw.
        m_cur_products = new Dictionary<int, int>();
        for (int i = 0; i < MyInst.Products.Count; i++)
        {
            StorageInst storage_inst = MyInst.Products[i];
            m_cur_products.Add(storage_inst.ProductID, storage_inst.Count);
        }
        if (MyInst.MyType == CroodsLibs.BoxType.Treature)
        {
            if (UISpriteBG != null)
            {
                UISpriteBG.enabled = false;
            }
        }
        else if (MyInst.MyType == CroodsLibs.BoxType.Trade)
        {
            GameObject prefab_island_item = m_task_board.GetPrefabIslandItem(MyInst.TaskID, MyInst.Position);
            GameObject prefab_root_item = m_task_board.GetPrefabRootItem(MyInst.TaskID, MyInst.Position);
            if (prefab_island_item != null && prefab_root_item != null)
            {
                // A trade boat sits halfway between the island item and the root item of its
                // position; for example, world x 100 and 300 give 200.
                transform.localPosition = Vector3.Lerp(prefab_island_item.transform.position, prefab_root_item.transform.position, 0.5f);
            }
            UIBtnClick.normalSprite = "Boat1";
            UISpriteBG.depth = 5;
            UISpriteBG.MakePixelPerfect();
        }
        else if (MyInst.MyType == CroodsLibs.BoxType.PKTribe)
        {
            GameObject prefab_island_item = m_task_board.GetPrefabIslandItem(MyInst.TaskID, MyInst.Position);
            if (prefab_island_item != null)
            {
                transform.localPosition = prefab_island_item.transform.position;
            }
        }
        else if (MyInst.MyType == CroodsLibs.BoxType.Pirate)
        {
            // A pirate is placed at the root item one position further along the path.
            GameObject prefab_island_item = m_task_board.GetPrefabRootItem(MyInst.TaskID, MyInst.Position + 1);
            if (prefab_island_item != null)
            {
                transform.localPosition = prefab_island_item.transform.position;
            }
            UIBtnClick.normalSprite = "Pirate0";
            UISpriteBG.depth = 5;
            UISpriteBG.MakePixelPerfect();
        }
        // Boxes are revealed only once the run has reached them: Position 3 with CurRootSpot 2
        // stays hidden.
        SetItemVisible(MyInst.Position <= m_task_inst.CurRootSpot);
    }

    void OnGetRewardFinish()
    {
        DestroyUI();
    }

    /// <summary>
    /// Rival-tribe boxes are always kept hidden; making any other box visible replays the fade from
    /// the start and clears the fog at its position.
    /// </summary>
    void SetItemVisible(bool visible)
    {
        if (!m_is_destroied && this.gameObject != null)
        {
            if (MyInst.MyType == CroodsLibs.BoxType.PKTribe)
            {
                visible = false;
            }
            if (m_cur_bind_item != null)
            {
                m_cur_bind_item.SetActive(visible);
            }

            this.gameObject.SetActive(visible);
            if (visible)
            {
                if (m_icon_tw_alpha != null)
                {
                    m_icon_tw_alpha.ResetToBeginning();
                    m_icon_tw_alpha.PlayForward();
                }
                m_task_board.ImmediatelyClearFog(transform.localPosition);
            }
        }
    }

    /// <summary>
    /// Reveals the box and picks a dialog id per type with Random.Next, whose upper bound is
    /// exclusive: pirates always get 9001, trade 2001 or 2002, treasure 3001 or 3002, and rival
    /// tribe 1001 or 1002.
    /// </summary>
    public void ShowRootBox()
    {
        if (m_is_destroied || this.gameObject == null)
        {
            return;
        }
        SetItemVisible(true);
        AudioClip tw_clip = AudioClipEvent;
        System.Random random = new System.Random();
        int god_x = 0;
        if (MyInst.MyType == CroodsLibs.BoxType.Pirate)
        {
            god_x = random.Next(9001, 9002);
            if (AudioClipPirate != null)
            {
                tw_clip = AudioClipPirate;
            }
        }
        else if (MyInst.MyType == CroodsLibs.BoxType.Trade)
        {
            god_x = random.Next(2001, 2003);
        }
        else if (MyInst.MyType == CroodsLibs.BoxType.Treature)
        {
            god_x = random.Next(3001, 3003);
        }
        else if (MyInst.MyType == CroodsLibs.BoxType.PKTribe)
        {
            god_x = random.Next(1001, 1003);
            // For a rival tribe, the island at this position is fetched from the server when
            // online, with the reply arriving in OnGetIslandByTribeAndPositionData, or read
            // locally when offline; the camera then moves there over one second.
            if (AccountInfo.WorkingOnNetwork)
            {
                NetworkDispatcher.Instance.SubmitGetIslandInstByTribeAndPos(m_task_board.MyTribe.ID, m_task_inst.ProtoID, MyInst.Position);
            }
            else
            {
                IslandInst island_inst = IslandInfo.Instance.GetIslandByTribeAndPosition(m_task_board.MyTribe.ID, m_task_inst.ProtoID, MyInst.Position);
                if (island_inst != null)
                {
                    m_task_board.ShowIslandItem(island_inst, true);
                }
            }
            m_task_board.MoveCameraTo(1.0f, transform.localPosition);
        }
        // Any other box type keeps 0 and gets no dialog, sound or event.
        if (god_x > 0)
        {
            UIGodDialog ui_dlg = Common.Instance.ShowGodDialog(god_x);
            // Closing the dialog acts as a click on the box.
            ui_dlg.OnDialogFinish = OnBoxDialogFinish;
            if (tw_clip != null)
            {
                NGUITools.PlaySound(tw_clip);
            }
            if (OnRootBoxShowed != null)
            {
                OnRootBoxShowed(this);
            }
        }
    }

    void OnGetIslandByTribeAndPositionData(int tribe_inst_id, int task_id, int position, IslandInst island)
    {
        // Only the reply for this tribe, task and position shows the island.
        if (tribe_inst_id == m_task_board.MyTribe.ID && task_id == m_task_inst.ProtoID && position == MyInst.Position)
        {
            m_task_board.ShowIslandItem(island, true);
        }
    }
    void OnBoxDialogFinish()
    {
        OnClickBox();
    }

    public void OnClickBox()
    {
        if (MyInst.MyType == CroodsLibs.BoxType.Pirate)
        {
            // Pirates can only be dealt with on the boat map; elsewhere only a warning is shown.
            if (Common.Instance.CurMapType == MapType.Boat)
            {
                string pirate_icon = string.Empty;
                // The portrait comes from the bound tribe's master avatar, and stays empty when
                // that tribe is not in the database.
                if (LocalDataManager.Instance.DataBank.TribeDB.ContainsKey(MyInst.BindTargetID))
                {
                    TribeData bind_tribe_data = LocalDataManager.Instance.DataBank.TribeDB[MyInst.BindTargetID];
                    AvatarData master_avatar_data = LocalDataManager.Instance.DataBank.AvatarDB[bind_tribe_data.MasterID];
                    pirate_icon = master_avatar_data.Icon;
                }
                ConfirmDlg confirm_dlg = UIManager.Instance.CreateConfirmDialog(Localization.Get("PirateTitle"), Localization.Get("PirateTips"), pirate_icon,
                    Localization.Get("ForceBattle"), Localization.Get("GiveMoney"), m_cur_products);
                // The confirm button starts a battle and the cancel button pays the products; see
                // OnPirateConfirm.
                confirm_dlg.OnDlgConfirm = OnPirateConfirm;
            }
            else
            {
                CommonNetwork.Instance.BeginWarning(Localization.Get("PirateOnlyInBoat"));
            }
        }
        else if (MyInst.MyType == CroodsLibs.BoxType.Treature)
        {
            // Treasure pays out at once, with a reward window that waits for a click.
            GetBoxInstRewards(string.Empty, true);
        }
        else if (MyInst.MyType == CroodsLibs.BoxType.Trade)
        {
            // The dialog gets the box's products and a second table built from its Rewards list.
            Dictionary<int, int> need_products = new Dictionary<int, int>();
            for (int i = 0; i < MyInst.Rewards.Count; i++)
            {
                StorageInst storage_inst = MyInst.Rewards[i];
                need_products.Add(storage_inst.ProductID, storage_inst.Count);
            }
            ConfirmDlg confirm_dlg = UIManager.Instance.CreateConfirmDialog(Localization.Get("TradeTitle"), Localization.Get("TradeTips"), Localization.Get("TradeConfirm"),
                Localization.Get("TradeCancel"), m_cur_products, need_products);
            confirm_dlg.OnDlgConfirm = OnOrderConfirm;
        }
        else if (MyInst.MyType == CroodsLibs.BoxType.PKTribe)
        {
            // Rival-tribe boxes do nothing on click.
            if (MyInst.MyBindType == CroodsLibs.BindTargetType.TribeInst)
            {
            }
        }
    }

    void OnOrderConfirm(bool confirm)
    {
        if (confirm)
        {
            // SubmitProducts(true) is applied locally first. When it returns false, a diamond
            // substitute dialog opens, and its purchase callback grants the rewards.
            bool succeed = MyInst.SubmitProducts(true);
            if (succeed)
            {
                if (AccountInfo.WorkingOnNetwork)
                {
                    NetworkDispatcher.Instance.SubmitSubmitBoxInstProducts(MyInst.ID, true);
                }
                GetBoxInstRewards(Localization.Get("TradeReward"), false);
            }
            else
            {
                ProductData data = new ProductData();
                data.ID = MyInst.ID;
                data.ProduceResources = m_cur_products;
                UIDiamondInstead order_instead = UIManager.Instance.CreateDiamondInstead(null, data);
                order_instead.OnPurchaseConfirm = OnPurchaseConfirmOrder;
            }
        }
        else
        {

        }
    }

    void OnPurchaseConfirmOrder(GameBehaviour owner, ProductData pdata)
    {
        GetBoxInstRewards(Localization.Get("TradeReward"), false);
    }

    void OnPirateConfirm(bool confirm)
    {
        // A declined pirate dialog means paying: it follows the same pay, diamond-substitute and
        // reward steps as a trade, but reports false to the server.
        if (!confirm)
        {
            bool succeed = MyInst.SubmitProducts(true);
            if (succeed)
            {
                if (AccountInfo.WorkingOnNetwork)
                {
                    NetworkDispatcher.Instance.SubmitSubmitBoxInstProducts(MyInst.ID, false);
                }
                GetBoxInstRewards(Localization.Get("PirateReward"), false);
            }
            else
            {
                ProductData data = new ProductData();
                data.ProductID = MyInst.ID;
                data.ProduceResources = m_cur_products;
                UIDiamondInstead order_instead = UIManager.Instance.CreateDiamondInstead(null, data);
                order_instead.OnPurchaseConfirm = OnDiamondConfirmPirate;
            }
        }
        else
        {
            // Accepting hands the box id and the background object to the board to start the
            // battle.
            m_task_board.OnBeginPirateBattle(MyInst.ID, UISpriteBG.gameObject);
        }
    }

    void OnDiamondConfirmPirate(GameBehaviour owner, ProductData pdata)
    {
        GetBoxInstRewards(Localization.Get("PirateReward"), false);
    }

    /// <summary>
    /// Rewards are taken locally and shown before the server is told, and the item is destroyed
    /// right away while the reward window stays open.
    /// </summary>
    void GetBoxInstRewards(string title, bool need_click)
    {
        Dictionary<int, int> rewards = MyInst.GetRewards();
        ShowRewardResult(title, rewards, need_click);
        if (AccountInfo.WorkingOnNetwork)
        {
            NetworkDispatcher.Instance.SubmitGetBoxInstRewards(MyInst.ID);
        }
        DestroyUI();
    }

    void ShowRewardResult(string title, Dictionary<int, int> rewards, bool need_click)
    {
        UIGetReward ui_reward = UIManager.Instance.ShowUIGetReward(rewards, need_click);
        ui_reward.OnGetRewardFinish = OnGetRewardFinish;
        // An empty title keeps the reward window's default title.
        if (!string.IsNullOrEmpty(title))
        {
            ui_reward.SetTitle(title);
        }
    }

    /// <summary>
    /// Drags and presses on the box are passed to the map's drag controller so the map can still be
    /// panned over it.
    /// </summary>
    void OnDrag(Vector2 delta)
    {
        if (m_task_board != null)
        {
            m_task_board.DragMapControler.OnDrag(delta);
        }
    }
    void OnPress(bool isDown)
    {
        if (m_task_board != null)
        {
            m_task_board.DragMapControler.OnPress(isDown);
        }
    }
}
