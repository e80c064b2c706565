/*
 * Drives one island marker on the task board map, choosing by the island's type between a pirate
 * ship, a trade boat, a tribe island or, for treasure, no sea object at all, and running the click
 * flow that goes with it. Create must run first: it stores the board and island, copies pirate and
 * order products into m_products, and for tribe islands resolves the opposing tribe from the cache
 * or asks the server. Server replies arrive through the two dispatcher events hooked in Awake and
 * are filtered by island or tribe id. Trade and pirate clicks chain a confirm dialog, an optional
 * diamond substitution and a reward panel, and those paths end in DestroyUI.
 */
using UnityEngine;
using System.Collections.Generic;

using CroodsLibs;
using static CroodsLibs.LocalData;

public class UIIslandItem : MonoBehaviour
{
    /// <summary>
    /// Create hides this icon for every island type. Awake reads its gameObject without a null
    /// check, so it must be assigned on the prefab.
    /// </summary>
    public UISprite UISpriteIcon;

    private UITaskBoard m_task_board;
    private TaskInst m_task_inst;
    private IslandInst m_island_inst;

    /// <summary>
    /// Awake disables this tween if one exists, and nothing else in this class touches it.
    /// </summary>
    private TweenAlpha m_icon_tw_alpha;

    /// <summary>
    /// Product id to count, filled by Create for pirate and order islands only. Dictionary.Add
    /// throws if an island lists the same product id twice.
    /// </summary>
    private Dictionary<int, int> m_products = new Dictionary<int, int>();
    private GameObject m_cur_bind_item;
    /// <summary>
    /// Title box over a tribe island; each update destroys the previous box before creating a new
    /// one.
    /// </summary>
    private UIRootBoxTitle m_box_title;
    /// <summary>
    /// Spinner shown while an online opponent search is pending; OnSearchIslandTribeData removes
    /// it.
    /// </summary>
    private EffectBase m_efffect_waiting;

    /// <summary>
    /// Opponent of a tribe island; while it is null, OnClickTribe does nothing.
    /// </summary>
    private TribeInst m_pk_tribe_inst;
    /// <summary>
    /// Set by OnClickOrderBoat and read later by OnOrderConfirm and DoOrderResult, so those
    /// callbacks depend on that click having happened.
    /// </summary>
    private OrderInst m_order_inst;
    /// <summary>
    /// Stays 0 unless the pirate's tribe data has a dialog; 0 means the pirate dialog keeps its
    /// default portrait.
    /// </summary>
    private int m_avatar_id;

    /// <summary>
    /// Lets DestroyUI run its destroy only once, because both the order-confirm path and the
    /// reward-finish path call it.
    /// </summary>
    private bool m_is_destroied;

    public IslandInst MyInst
    {
        get { return m_island_inst; }
    }

    /// <summary>
    /// OnDestroy removes both handlers again. Removing a freshly built delegate works because
    /// delegate equality compares target and method.
    /// </summary>
    void Awake()
    {
        if(NetworkDispatcher.Instance != null)
        {
            NetworkDispatcher.Instance.OnSearchIslandTribeData += new NetworkDispatcher.DgtOnSearchIslandTribeData(OnSearchIslandTribeData);
            NetworkDispatcher.Instance.OnGetTribeInstData += new NetworkDispatcher.DgtOnGetTribeInstData(OnGetTribeInstData);
        }
        m_icon_tw_alpha = UISpriteIcon.gameObject.GetComponent<TweenAlpha>();
        if (m_icon_tw_alpha != null)
        {
            m_icon_tw_alpha.enabled = false;
        }
    }

    void OnDestroy()
    {
        if (NetworkDispatcher.Instance != null)
        {
            NetworkDispatcher.Instance.OnSearchIslandTribeData -= new NetworkDispatcher.DgtOnSearchIslandTribeData(OnSearchIslandTribeData);
            NetworkDispatcher.Instance.OnGetTribeInstData -= new NetworkDispatcher.DgtOnGetTribeInstData(OnGetTribeInstData);
        }
    }

    public void Create(UITaskBoard board, IslandInst island_inst)
    {
        m_task_board = board;
        m_island_inst = island_inst;
        // The task instance is looked up in the island's own tribe by the island's proto id; it is
        // later handed to the tribe battle panel.
        m_task_inst = island_inst.MyTribeInst.FindTaskInstByProtoID(island_inst.ProtoID);

        if (UISpriteIcon != null)
        {
            UISpriteIcon.enabled = false;
        }
        if (MyInst.MyType == IslandType.Treasure)
        {
            if (UISpriteIcon != null)
            {
                UISpriteIcon.enabled = false;
            }
        }
        else if (MyInst.MyType == IslandType.Pirate)
        {
            // Pirate and order boats use depth 5, above the depth 3 given to tribe island sprites.
            UISeaStuff item = m_task_board.CreateSeaStuff(this.gameObject, "Pirate0", new EventDelegate.Callback(OnClickPirate));
            item.UISpriteIcon.depth = 5;
            m_cur_bind_item = item.gameObject;

            // The products are copied so that later dialogs and storage checks work on a plain
            // id-to-count map.
            for (int i = 0; i < m_island_inst.Products.Count; i++)
            {
                StorageInst storage_inst = m_island_inst.Products[i];
                m_products.Add(storage_inst.ProductID, storage_inst.Count);
            }
        }
        else if(MyInst.MyType == IslandType.Order)
        {
            UISeaStuff item = m_task_board.CreateSeaStuff(this.gameObject, "Boat1", new EventDelegate.Callback(OnClickOrderBoat));
            item.UISpriteIcon.depth = 5;
            m_cur_bind_item = item.gameObject;

            for (int i = 0; i < m_island_inst.Products.Count; i++)
            {
                StorageInst storage_inst = m_island_inst.Products[i];
                m_products.Add(storage_inst.ProductID, storage_inst.Count);
            }
        }
        else if(MyInst.MyType == IslandType.Tribe)
        {
            // Seeding with the island ID makes the pick repeatable: the same island gets the same
            // index on every Create. Next(0, 5) returns 0 to 4, so the sprite is one of Island0 to
            // Island4.
            System.Random r = new System.Random(m_island_inst.ID);
            int index = r.Next(0, 5);
            UISeaStuff item = m_task_board.CreateSeaStuff(this.gameObject, "Island" + index.ToString(), new EventDelegate.Callback(OnClickTribe));
            item.UISpriteIcon.depth = 3;
            m_cur_bind_item = item.gameObject;

            // A TargetID above 0 means an opponent is already assigned. A cached tribe is shown at
            // once; otherwise an online request is sent and the reply arrives in
            // OnGetTribeInstData. When offline with no cached tribe, no title is shown.
            if (m_island_inst.TargetID > 0)
            {
                m_pk_tribe_inst = TribeInfo.Instance.GetTribeInst(m_island_inst.TargetID);
                if (m_pk_tribe_inst != null)
                {
                    UpdatePKTribe(m_pk_tribe_inst);
                }
                else if (AccountInfo.WorkingOnNetwork)
                {
                    NetworkDispatcher.Instance.SubmitGetTribeByID(m_island_inst.TargetID);
                }
            }
        }
    }

    /// <summary>
    /// Every item receives every tribe reply, so only a tribe island whose target matches the reply
    /// updates itself.
    /// </summary>
    void OnGetTribeInstData(TribeInst tribe_inst)
    {
        if (m_island_inst.MyType == IslandType.Tribe && m_island_inst.TargetID == tribe_inst.ID)
        {
            UpdatePKTribe(tribe_inst);
        }
    }

    /// <summary>
    /// Replaces the title box for a new opponent. Passing null only destroys the old box and leaves
    /// the item without a title.
    /// </summary>
    private void UpdatePKTribe(TribeInst inst)
    {
        m_pk_tribe_inst = inst;
        if (m_box_title != null)
        {
            GameObject.Destroy(m_box_title.gameObject);
        }
        if (m_pk_tribe_inst != null)
        {
            string auth_name = string.Empty;
            // The author name is left empty. The sixth argument is true when the opponent's
            // LordTribeInstID differs from the player's TribeInstID.
            m_box_title = m_task_board.CreateBoxTitle(this.gameObject, m_pk_tribe_inst.Name, auth_name, m_pk_tribe_inst.Grade, false, !(m_pk_tribe_inst.LordTribeInstID == AccountInfo.TribeInstID), false);
            if (m_box_title.UIBtnIcon != null)
            {
                // Clicking the title's icon opens the same battle info as clicking the island
                // itself.
                EventDelegate.Add(m_box_title.UIBtnIcon.onClick, new EventDelegate.Callback(OnClickTribe));
            }
        }
    }

    /// <summary>
    /// Drops the current title and looks for a new opponent. Online this is asynchronous: the reply
    /// comes to OnSearchIslandTribeData while a spinner shows. Offline, SearchPKTribe answers at
    /// once and the title is rebuilt in the same call.
    /// </summary>
    public void RefreshPKTribe(bool use_res)
    {
        if (m_island_inst != null)
        {
            if (m_box_title != null)
            {
                GameObject.Destroy(m_box_title.gameObject);
            }
            m_box_title = null;

            if (AccountInfo.WorkingOnNetwork)
            {                
                NetworkDispatcher.Instance.SubmitSearchIslandInstPkTribe(m_island_inst.ID, use_res);
                m_efffect_waiting = m_task_board.CreateIslandWaitingEffect(this.gameObject);
            }
            else
            {
                TribeInst inst = m_island_inst.SearchPKTribe(use_res);
                UpdatePKTribe(inst);
            }
        }
    }

    /// <summary>
    /// Replies are matched by island id. The new target is stored on the island before the title is
    /// rebuilt; online, the tribe with the island's TribeInstID is then requested.
    /// </summary>
    void OnSearchIslandTribeData(int island_inst_id, TribeInst tribe_inst)
    {
        if(island_inst_id == m_island_inst.ID)
        {
            if (m_efffect_waiting != null)
            {
                m_efffect_waiting.RemoveEffect();
                m_efffect_waiting = null;
            }             
            m_island_inst.SetTargetID(tribe_inst.ID);
            UpdatePKTribe(tribe_inst);
            if (AccountInfo.WorkingOnNetwork)
            {
                NetworkDispatcher.Instance.SubmitGetTribeByID(MyInst.TribeInstID);
            }
        }
    }

    void OnOrderDialogFinish()
    {
        OnClickOrderBoat();
    }

    void OnTribeDialogFinish()
    {
        OnClickTribe();
    }

    /// <summary>
    /// Opens the battle info for the opponent and binds this island to that panel.
    /// </summary>
    public void OnClickTribe()
    {
        if (m_pk_tribe_inst != null)
        {
            UITaskTribeInfo task_info = m_task_board.ShowTribeBattleInfo(m_pk_tribe_inst, m_task_inst, this.gameObject);
            task_info.BindIslandInstID(m_island_inst);
        }
    }

    /// <summary>
    /// Builds an order from the island's products and copies its rewards into a map for the dialog.
    /// The island's rewards are claimed locally and, when online, on the server as soon as the
    /// dialog opens, before the player answers.
    /// </summary>
    public void OnClickOrderBoat()
    {
        m_order_inst = OrderManager.Instance.CreateOrderByProducts(string.Empty, MyInst.ID, m_products);
        Dictionary<int, int> rewards = new Dictionary<int, int>();
        for (int i = 0; i < m_order_inst.Rewards.Count; i++)
        {
            StorageInst storageInst = m_order_inst.Rewards[i];
            // Dictionary.Add throws if the order lists the same reward product twice.
            rewards.Add(storageInst.ProductID, storageInst.Count);
        }
        m_island_inst.GetRewards();
        if (AccountInfo.WorkingOnNetwork)
        {
            NetworkDispatcher.Instance.SubmitGetIslandRewards(m_island_inst.ID);
        }
        ConfirmDlg cdlg = UIManager.Instance.CreateConfirmDialog(Localization.Get("TradeTitle"), Localization.Get("TradeTips"), Localization.Get("TradeConfirm"), Localization.Get("TradeCancel"), m_products, rewards);
        cdlg.OnDlgConfirm = new ConfirmDlg.DgtOnDlgConfirm(OnOrderConfirm);
    }

    /// <summary>
    /// On confirm, the order finishes from storage when the tribe holds every product in
    /// m_products; otherwise a diamond substitution dialog opens. DestroyUI runs for both a confirm
    /// and a cancel.
    /// </summary>
    private void OnOrderConfirm(bool confirm)
    {
        if (confirm)
        {
            if (m_task_board.MyTribe.ValidStorage(m_products))
            {
                DoOrderResult(true);
            }
            else
            {
                // The substitution dialog receives the order's ID and the full product list it has
                // to cover.
                ProductData pdata = new ProductData();
                pdata.ID = m_order_inst.ID;
                pdata.ProduceResources = m_products;
                UIDiamondInstead di = UIManager.Instance.CreateDiamondInstead(null, pdata);
                di.OnPurchaseConfirm = new UIDiamondInstead.DgtOnPurchaseConfirm(OnPurchaseConfirmOrder);
            }
        }
        else
        {
            
        }
        DestroyUI();
    }

    /// <summary>
    /// Buying the missing products with diamonds finishes the order with use_res false.
    /// </summary>
    void OnPurchaseConfirmOrder(GameBehaviour owner, ProductData pdata)
    {
        DoOrderResult(false);
    }

    /// <summary>
    /// Rewards are copied before FinishOrder runs. The panel has no title and no click requirement,
    /// and closing it destroys this marker through OnGetRewardFinish.
    /// </summary>
    void DoOrderResult(bool use_res)
    {
        Dictionary<int, int> rewards = new Dictionary<int, int>();
        for (int i = 0; i < m_order_inst.Rewards.Count; i++)
        {
            rewards.Add(m_order_inst.Rewards[i].ProductID, m_order_inst.Rewards[i].Count);
        }
        OrderManager.Instance.FinishOrder(m_order_inst, use_res);

        ShowRewardResult(string.Empty, rewards, false);
    }

    /// <summary>
    /// Reads the pirate's tribe data by TargetID; if the entry is missing, the click does nothing.
    /// When the data has a dialog, the dialog plays first and its finish opens the pirate confirm;
    /// otherwise the confirm opens at once.
    /// </summary>
    public void OnClickPirate()
    {
        if (LocalDataManager.Instance.DataBank.TribeDB.ContainsKey(m_island_inst.TargetID))
        {
            TribeData tdata = LocalDataManager.Instance.DataBank.TribeDB[m_island_inst.TargetID];
            if (tdata.DialogID > 0)
            {
                m_avatar_id = tdata.MasterID;
                UIGodDialog dialog = Common.Instance.ShowGodDialog(tdata.DialogID);
                dialog.OnDialogFinish = new UIGodDialog.DgtOnDialogFinish(OnPirateDialogFinish);
            }
            else
            {
                OnPirateDialogFinish();
            }
        }
    }

    private void OnPirateDialogFinish()
    {
        ConfirmDlg cdlg = UIManager.Instance.CreateConfirmDialog(Localization.Get("PirateTitle"), Localization.Get("PirateTips"),
            string.Empty, Localization.Get("GiveMoney"), Localization.Get("ForceBattle"), m_products);
        cdlg.OnDlgConfirm = new ConfirmDlg.DgtOnDlgConfirm(OnPirateConfirm);
        // Shows the pirate master's avatar icon in the dialog when one was recorded from the tribe
        // data.
        if (m_avatar_id > 0)
        {
            AvatarData adata = LocalDataManager.Instance.DataBank.AvatarDB[m_avatar_id];
            cdlg.UISpriteIcon.spriteName = adata.Icon;
            cdlg.UISpriteIcon.MakePixelPerfect();
        }
    }

    /// <summary>
    /// On confirm, SubmitProducts(true) either succeeds, leading to rewards with the pirate title
    /// and, when online, a server submit, or fails and opens a diamond dialog. That dialog takes
    /// the island ID in ProductID, unlike the order path, which uses ID. A cancel does nothing.
    /// </summary>
    private void OnPirateConfirm(bool confirm)
    {
        if (confirm)
        {
            if (m_island_inst.SubmitProducts(true))
            {
                GetIslandRewards(Localization.Get("PirateReward"), false);
                if (AccountInfo.WorkingOnNetwork)
                {
                    NetworkDispatcher.Instance.SubmitSubmitIslandProducts(m_island_inst.ID, true);
                }
            }
            else
            {
                ProductData pdata = new ProductData();
                pdata.ProductID = MyInst.ID;
                pdata.ProduceResources = m_products;
                UIDiamondInstead di = UIManager.Instance.CreateDiamondInstead(null, pdata);
                di.OnPurchaseConfirm = new UIDiamondInstead.DgtOnPurchaseConfirm(OnDiamondConfirmPirate);
                di.OnPurchaseCancel = new UIDiamondInstead.DgtOnPurchaseCancel(OnDiamondCancelPirate);
            }
        }
        else
        {
        }
    }

    /// <summary>
    /// Takes the rewards the island gives locally, shows them, and then, when online, reports the
    /// claim to the server.
    /// </summary>
    private void GetIslandRewards(string title, bool need_click)
    {
        Dictionary<int, int> rewards = m_island_inst.GetRewards();
        
        ShowRewardResult(title, rewards, need_click);
        if (AccountInfo.WorkingOnNetwork)
        {
            NetworkDispatcher.Instance.SubmitGetIslandRewards(m_island_inst.ID);
        }
    }

    /// <summary>
    /// Closing the reward panel destroys this marker. An empty title keeps the panel's default.
    /// </summary>
    private void ShowRewardResult(string title, Dictionary<int, int> rewards, bool need_click)
    {
        UIGetReward ui_gr = UIManager.Instance.ShowUIGetReward(rewards, need_click);
        ui_gr.OnGetRewardFinish = new UIGetReward.DgtOnGetRewardFinish(OnGetRewardFinish);
        if (!string.IsNullOrEmpty(title))
        {
            ui_gr.SetTitle(title);
        }
    }

    void OnGetRewardFinish()
    {
        DestroyUI();
    }

    /// <summary>
    /// The flag turns a second call into a no-op, so the GameObject is destroyed at most once.
    /// </summary>
    private void DestroyUI()
    {
        if (!m_is_destroied)
        {
            m_is_destroied = true;
            GameObject.Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// After a diamond purchase the pirate rewards are granted without calling SubmitProducts
    /// again.
    /// </summary>
    private void OnDiamondConfirmPirate(GameBehaviour owner, ProductData pdata)
    {
        GetIslandRewards(Localization.Get("PirateReward"), false);
    }

    /// <summary>
    /// Cancelling the diamond dialog leaves the marker on the map.
    /// </summary>
    private void OnDiamondCancelPirate(GameBehaviour owner)
    {
        
    }

    /// <summary>
    /// Drags and presses that start on the marker are passed to the board's map controller so the
    /// map still pans; they are skipped before Create sets the board.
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
