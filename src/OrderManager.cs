/*
 * Keeps the player's active orders in one list and a per-tribe index, and pairs each order from a
 * tribe with an avatar waiting at the gate. Start loads the saved orders once. It drops any whose
 * tribe id is set and differs from the player's tribe id, and any already Finished, then requests
 * a product order for each child tribe ruled by the player that lacks one. In network mode new
 * orders come back through OnCreateOrderInstData; offline they are generated locally. Product add
 * and use events from TribeInfo re-evaluate each order's Achieved flag, while finishing, rejecting
 * and timed deletion send avatars away, raise the static events the UI listens to, and report to
 * the server when networked.
 */
using UnityEngine;
using System.Collections.Generic;
using CroodsLibs;

// 任务(订单)管理器
public class OrderManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the instance that woke last; other classes reach the manager through it.
    /// </summary>
    public static OrderManager Instance;

    /// <summary>
    /// Static, so handlers stay attached until their owners remove them, as UIOrderBoard does in
    /// OnDestroy.
    /// </summary>
    public static DgtOnOrderReject OnOrderReject = null;
    public static DgtOnOrderFinish OnOrderFinish = null;
    public static DgtOnOrderRemove OnOrderRemove = null;
    public static DgtOnOrderCreated OnOrderCreated = null;
    public static DgtOnOrderListUpdate OnOrderListUpdate = null;
    public static DgtOnOrderAchieveStatusChange OnOrderAchieveStatusChange = null;

    /// <summary>
    /// Every order currently handled, including Rejected and Finished ones waiting for their delete
    /// timer in OnUpdateStatus.
    /// </summary>
    private BetterList<OrderInst> m_cur_order_list;
    public BetterList<OrderInst> CurOrderList
    {
        get
        {
            return m_cur_order_list;
        }
    }

    /// <summary>
    /// Avatars standing in for an order; an avatar leaves this list when it walks away, so the
    /// lookups below only see waiting ones.
    /// </summary>
    private BetterList<Avatar> m_cur_avatar_list;

    /// <summary>
    /// Checked only by CreateOrderByTribe; orders from CreateOrderByProducts or from the server are
    /// added without this cap.
    /// </summary>
    private int m_max_order_count = 9; // 最大订单数量

    /// <summary>
    /// Holds the same order objects keyed by OrderTribeInstID; only orders with a non-null
    /// OrderTribeInst are entered, and DeleteOrder takes them out again.
    /// </summary>
    private Dictionary<int, List<OrderInst>> m_orders_by_tribe = new Dictionary<int, List<OrderInst>>();

    /// <summary>
    /// Makes Start's loading run once per instance.
    /// </summary>
    private bool m_initialized = false;

    void Awake()
    {
        Instance = this;

        // Subscribed in Awake so storage changes are tracked before Start loads orders; OnDestroy
        // removes the same handlers from these static events.
        TribeInfo.OnTribeProductsAdd += this.OnTribeProductsAdd;
        TribeInfo.OnTribeProductsUse += this.OnTribeProductsUse;

        // Only hooked if the dispatcher already exists when this Awake runs.
        if (NetworkDispatcher.Instance != null)
        {
            NetworkDispatcher.Instance.OnCreateOrderInstData += this.OnCreateOrderInstData;
        }
        m_cur_order_list = new BetterList<OrderInst>();
        m_cur_avatar_list = new BetterList<Avatar>();
        m_initialized = false;
    }

    void OnDestroy()
    {
        TribeInfo.OnTribeProductsAdd -= this.OnTribeProductsAdd;
        TribeInfo.OnTribeProductsUse -= this.OnTribeProductsUse;

        if (NetworkDispatcher.Instance != null)
        {
            NetworkDispatcher.Instance.OnCreateOrderInstData -= this.OnCreateOrderInstData;
        }
    }

    void Start()
    {
        if (!m_initialized)
        {
            // 加载订单列表
            m_cur_order_list.Clear();
            m_orders_by_tribe.Clear();
            if (AccountInfo.MyTribe.OrderInstList.Count > 0)
            {
                for (int i = 0; i < AccountInfo.MyTribe.OrderInstList.Count; i++)
                {
                    OrderInst order_inst = AccountInfo.MyTribe.OrderInstList[i];
                    // 不是自己大本营的订单，或者已经被终结的订单，清除掉
                    if ((order_inst.OrderTribeInstID > 0 && order_inst.OrderTribeInstID != AccountInfo.TribeInstID) || order_inst.MyStatus == OrderState.Finished)
                    {
                        // Deleted with use_res false; if OrderInfo accepts the removal,
                        // DeleteOrder still reports it to the server when networked, even though
                        // the order was never added to the list.
                        DeleteOrder(order_inst, false);
                        continue;
                    }
                    // 因为是本地存储，退出游戏后，物品的完成状态可能发生改变，这里需要重新处理一次
                    if (!AccountInfo.WorkingOnNetwork)
                    {
                        // Offline only; in network mode the loaded state is used as it is.
                        OrderInfo.Instance.UpdateOrderInst(order_inst);
                    }
                    // is_new false makes any new avatar appear at the gate at once instead of
                    // walking in.
                    AddOrderToList(order_inst, false);
                }
            }
            // 自动计算生成战斗任务
            for (int i = 0; i < AccountInfo.MyTribe.ChildTribeInstList.Count; i++)
            {
                TribeInst child = AccountInfo.MyTribe.ChildTribeInstList[i];
                // Only tribes whose lord is the player get automatic orders; CreateOrderByTribe
                // repeats the same check.
                if (child.LordTribeInstID == AccountInfo.TribeInstID)
                {
                    bool need_product = true;
                    bool need_battle = false;

                    // Reads the per-tribe index that AddOrderToList filled above, so this has to
                    // run after the saved orders are loaded.
                    List<OrderInst> list = GetOrderInstListByTribe(child.ID);
                    for (int j = 0; j < list.Count; j++)
                    {
                        if (list[j].MyType == OrderType.Product)
                        {
                            need_product = false;
                        }
                        else if (list[j].MyType == OrderType.Battle)
                        {
                            need_battle = false;
                        }
                    }
                    if (need_product)
                    {
                        // Subject to the order cap; in network mode the order only appears once
                        // the server answers.
                        CreateOrderByTribe(child, OrderType.Product);
                    }
                    if (need_battle)
                    {
                        CreateOrderByTribe(child, OrderType.Battle);
                    }
                }
            }

            // Polls once a second, starting after one second, for orders whose delete timer has
            // run out.
            InvokeRepeating("OnUpdateStatus", 1, 1);

            if (OnOrderListUpdate != null)
            {
                OnOrderListUpdate();
            }

            m_initialized = true;
        }
    }

    // 每秒更新一次
    void OnUpdateStatus()
    {
        if (m_cur_order_list != null)
        {
            for (int i = 0; i < m_cur_order_list.size; i++)
            {
                OrderInst order_inst = m_cur_order_list[i];
                // Only Rejected and Finished orders expire; the countdown itself comes from
                // OrderInst.GetRemainDeleteSeconds.
                if (order_inst.MyStatus == OrderState.Rejected || order_inst.MyStatus == OrderState.Finished)
                {
                    if (order_inst.GetRemainDeleteSeconds() <= 0)
                    {
                        // DeleteOrder also sends the avatar away and may create the tribe's next
                        // product order.
                        DeleteOrder(order_inst, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Registers an order once: adds it to the list, gives it an avatar, evaluates its Achieved
    /// flag against all products, and indexes it by tribe. A repeated call with the same order does
    /// nothing.
    /// </summary>
    private void AddOrderToList(OrderInst order_inst, bool is_new)
    {
        if (!m_cur_order_list.Contains(order_inst))
        {
            m_cur_order_list.Add(order_inst);
            // The ordering tribe's master brings the order to the gate, or the one still waiting there takes it.
            if (order_inst.OrderTribeInst != null && order_inst.MyStatus != OrderState.Rejected)
            {
                // Avatars are matched by their own tribe id, so the avatar already waiting for a
                // tribe takes over its next order instead of a second one being spawned.
                Avatar avatar = FindAvatarByTribeInstID(order_inst.OrderTribeInstID);
                if (avatar == null)
                {
                    // The new avatar is built from the ordering tribe's master.
                    CreateOrderAvatar(order_inst.OrderTribeInst.MasterInstID, order_inst, is_new);
                }
                else
                {
                    avatar.CurOrderID = order_inst.ID;
                }
            }
            // product_id 0 makes CheckOrderIsAchieved test every product of the order.
            CheckOrderIsAchieved(order_inst, 0);
            if (order_inst.OrderTribeInst != null)
            {
                if (!m_orders_by_tribe.ContainsKey(order_inst.OrderTribeInstID))
                {
                    m_orders_by_tribe.Add(order_inst.OrderTribeInstID, new List<OrderInst>());
                }
                m_orders_by_tribe[order_inst.OrderTribeInstID].Add(order_inst);
            }
        }
    }

    private void CreateOrderByTribe(TribeInst tribe_inst, OrderType order_type)
    {
        // Returns without doing anything once the list holds m_max_order_count orders, e.g. 9 of
        // 9, or when the tribe's lord is not the player.
        if (m_cur_order_list.size >= m_max_order_count)
        {
            return;
        }
        if (tribe_inst.LordTribeInstID == AccountInfo.TribeInstID)
        {
            if (AccountInfo.WorkingOnNetwork)
            {
                // The order is not added here; it arrives later through OnCreateOrderInstData.
                NetworkDispatcher.Instance.SubmitCreateOrder(AccountInfo.MyTribe.ID, tribe_inst.ID, order_type);
            }
            else
            {
                OrderInst order_inst = OrderInfo.Instance.GenerateOrderInst(AccountInfo.MyTribe.ID, tribe_inst.ID, order_type);
                AddOrderToList(order_inst, true);
                if (OnOrderCreated != null)
                {
                    OnOrderCreated(order_inst);
                }
                if (OnOrderListUpdate != null)
                {
                    OnOrderListUpdate();
                }
            }
        }
    }

    // 自定义道具订单
    public OrderInst CreateOrderByProducts(string title, int island_inst_id, Dictionary<int, int> products)
    {
        // Builds an order for any product set, skipping the lord and cap checks, and returns it
        // already registered.
        OrderInst order_inst = OrderInfo.Instance.GenerateOrderInst(AccountInfo.MyTribe.ID, island_inst_id, products);
        AddOrderToList(order_inst, true);
        if (OnOrderCreated != null)
        {
            OnOrderCreated(order_inst);
        }
        if (OnOrderListUpdate != null)
        {
            OnOrderListUpdate();
        }
        return order_inst;
    }

    /// <summary>
    /// Returns the indexed list itself, so a caller that changes it changes the index; an unknown
    /// tribe gets a new empty list on each call.
    /// </summary>
    public List<OrderInst> GetOrderInstListByTribe(int tribe_inst_id)
    {
        if (m_orders_by_tribe.ContainsKey(tribe_inst_id))
        {
            return m_orders_by_tribe[tribe_inst_id];
        }
        return new List<OrderInst>();
    }


    /// <summary>
    /// Counts by MyStatus, not by the Achieved flag that CheckOrderIsAchieved sets.
    /// </summary>
    public int GetAchivedOrderCountByTribe(int tribe_inst_id)
    {
        int count = 0;
        List<OrderInst> order_list = GetOrderInstListByTribe(tribe_inst_id);
        if (order_list != null)
        {
            for (int i = 0; i < order_list.Count; i++)
            {
                OrderInst order_inst = order_list[i];
                if (order_inst.MyStatus == OrderState.Achieved)
                {
                    count++;
                }
            }
        }
        return count;
    }

    public int GetTotalAchivedOrderCount()
    {
        int count = 0;
        for (int i = 0; i < m_cur_order_list.size; i++)
        {
            OrderInst order_inst = m_cur_order_list[i];
            if (order_inst.MyStatus == OrderState.Achieved)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Counts the tribe's orders that are not yet Rejected or Finished, so Achieved ones are
    /// included.
    /// </summary>
    public int GetAvalibleOrderCountByTribe(int tribe_inst_id)
    {
        int count = 0;
        List<OrderInst> order_list = GetOrderInstListByTribe(tribe_inst_id);
        if (order_list != null)
        {
            for (int i = 0; i < order_list.Count; i++)
            {
                OrderInst order_inst = order_list[i];
                if (order_inst.MyStatus != OrderState.Rejected && order_inst.MyStatus != OrderState.Finished)
                {
                    count++;
                }
            }
        }
        return count;
    }

    // 被创建了新的订单（订单被创建时，才记录订单）
    private void OnCreateOrderInstData(OrderInst order_inst)
    {
        // Orders pushed for other tribes are ignored; the list and events change only for orders
        // owned by the player's tribe.
        if (order_inst.TribeInstID == AccountInfo.MyTribe.ID)
        {
            AddOrderToList(order_inst, true);
            if (OnOrderCreated != null)
            {
                OnOrderCreated(order_inst);
            }
            if (OnOrderListUpdate != null)
            {
                OnOrderListUpdate();
            }
        }
    }

    #region 建筑

    // 需要创建新的订单运送者
    private Avatar CreateOrderAvatar(int inst_id, OrderInst order_inst, bool is_new)
    {
        // Spawns the avatar at the home start point, shifted left by 1 to 1000 units because
        // integer Random.Range never returns its upper bound 0, then sends it to a spot left of
        // the gate.
        Avatar avatar = null;
        Vector3 start_pos = HomeManager.Instance.StartPoint.transform.localPosition;
        start_pos += new Vector3(UnityEngine.Random.Range(-1000, 0), 0, 0); // 随机偏移
        avatar = AvatarManager.Instance.CreateAvatar(true, inst_id, Common.GameState.Home, 0, true, start_pos, false);
        avatar.CurOrderID = order_inst.ID;

        if (avatar.CurAIWorker != null)
        {
            avatar.CurAIWorker.DefaultIdleTime = 10f;
        }

        avatar.CurIdlingTime = 100000f; // 需要在行走时，不能打断它
        // Without a gate the avatar stays near its start point and gets no building.
        if (WorldManager.Instance.MyGate != null)
        {
            avatar.MyBuilding = WorldManager.Instance.MyGate;
            // The target x runs from -600 to -100 relative to the gate; e.g. y = 250 gives (-250,
            // 0, 0).
            float y = UnityEngine.Random.Range(100f, 600f);
            Vector3 pos = new Vector3(-y, 0, 0);
            // New orders walk in; orders restored in Start are placed at the spot at once.
            if (is_new)
            {
                avatar.MoveToTarget(avatar.MyBuilding, pos, false, true);
            }
            else
            {
                avatar.MoveToTargetImmediatly(avatar.MyBuilding, pos);
            }
        }

        m_cur_avatar_list.Add(avatar);

        return avatar;
    }

    /// <summary>
    /// Matches by CurOrderID, so an avatar whose CurOrderID was reset to 0 is no longer found for
    /// its old order.
    /// </summary>
    private Avatar FindAvatarByOrder(OrderInst order_inst)
    {
        for (int i = 0; i < m_cur_avatar_list.size; i++)
        {
            Avatar avatar = m_cur_avatar_list[i];
            if (avatar.CurOrderID == order_inst.ID)
            {
                return avatar;
            }
        }
        return null;
    }

    private Avatar FindAvatarByTribeInstID(int tribe_inst_id)
    {
        for (int i = 0; i < m_cur_avatar_list.size; i++)
        {
            Avatar avatar = m_cur_avatar_list[i];
            // Returns the first avatar of that tribe in the list.
            if (avatar.MyInst.TribeInstID == tribe_inst_id)
            {
                return avatar;
            }
        }
        return null;
    }

    #endregion


    // 给了一个道具
    private void OnTribeProductsAdd(int tribe_inst_id, int product_id, int count)
    {
        // Rechecks only the added product, and only for orders whose status is not Achieved; an
        // order turns achieved only when this product meets its count and every other product does
        // too.
        for (int i = 0; i < m_cur_order_list.size; i++)
        {
            OrderInst order_inst = m_cur_order_list[i];
            if (order_inst.MyStatus != OrderState.Achieved)
            {
                CheckOrderIsAchieved(order_inst, product_id);
            }
        }
    }

    private void OnTribeProductsUse(int tribe_inst_id, int product_id, int count)
    {
        for (int i = 0; i < m_cur_order_list.size; i++)
        {
            OrderInst order_inst = m_cur_order_list[i];
            // Only orders flagged Achieved can lose the flag; the first product falling below its
            // required count clears it and fires the event once for that order.
            if (order_inst.Achieved)
            {
                for (int j = 0; j < order_inst.Products.Count; j++)
                {
                    StorageInst product_inst = order_inst.Products[j];
                    // E.g. an order needs 5 of product 7, and storage drops from 6 to 4 after use:
                    // 4 < 5, so the order is no longer achieved.
                    if (product_inst.ProductID == product_id && AccountInfo.MyTribe.GetRemainProductStorage(product_id) < product_inst.Count)
                    {
                        order_inst.Achieved = false;
                        if (OnOrderAchieveStatusChange != null)
                        {
                            OnOrderAchieveStatusChange(order_inst);
                        }
                        break;
                    }
                }
            }
        }
    }

    // 检查是否完成这个任务
    private void CheckOrderIsAchieved(OrderInst order, int product_id)
    {
        // First looks for the order entry that storage now covers for product_id; e.g. an order
        // needs 3 of product 12 and 2 of product 15, and product 12 is added with 3 in storage, so
        // change_index is 0.
        int change_index = -1;
        for (int j = 0; j < order.Products.Count; j++)
        {
            StorageInst product_inst = order.Products[j];
            if (product_inst.ProductID == product_id && AccountInfo.MyTribe.GetRemainProductStorage(product_id) >= product_inst.Count)
            {
                change_index = j;
                break;
            }
        }
        // 找到已经改变的product，或者直接设置为所有的product
        if (product_id == 0 || change_index > -1)
        {
            // Only then is the order re-evaluated; an added product that still falls short, or one
            // the order does not use, leaves the flag untouched. The entry at change_index is
            // already known to be covered and is skipped.
            bool is_achieved_new = true;
            for (int j = 0; j < order.Products.Count; j++)
            {
                if (change_index != j)
                {
                    StorageInst product_inst = order.Products[j];
                    // Continuing the example, 1 of product 15 in storage is below 2, so the order
                    // is not achieved.
                    if (AccountInfo.MyTribe.GetRemainProductStorage(product_inst.ProductID) < product_inst.Count)
                    {
                        is_achieved_new = false;
                        break;
                    }
                }
            }
            // The event and icon change happen only on a real change, so repeated storage events
            // stay quiet.
            if (order.Achieved != is_achieved_new)
            {
                order.Achieved = is_achieved_new;
                if (OnOrderAchieveStatusChange != null)
                {
                    OnOrderAchieveStatusChange(order);
                }
                Avatar avatar = FindAvatarByOrder(order);
                if (avatar != null && avatar.CurPopIconButton != null)
                {
                    // The bubble over the waiting avatar switches between the finish and alert
                    // sprites to match the new flag.
                    avatar.CurPopIconButton.normalSprite = order.Achieved ? "OrderFinish" : "OrderAlert";
                }
            }
        }
    }

    // 完成一个任务
    public void FinishOrder(OrderInst inst, bool use_res)
    {
        // Orders not in the list are ignored; OrderInst.FinishOrder decides the rewards, and an
        // empty reward list stops here, leaving the order listed.
        if (m_cur_order_list.Contains(inst))
        {
            List<StorageInst> final_reward_list = inst.FinishOrder(use_res);
            if (final_reward_list.Count > 0)
            {
                if (AccountInfo.WorkingOnNetwork)
                {
                    // Submitted before the reward UI shows; the local list changes only after the
                    // player closes it.
                    NetworkDispatcher.Instance.SubmitFinishOrder(inst.ID, use_res, 0);
                }
                // Only one order can wait here at a time; the reward UI's callback picks it up in
                // OnFinishGetRewards.
                m_wait_order_inst = inst; 
                if (UIManager.Instance != null)
                {
                    UIGetReward ui = UIManager.Instance.ShowUIGetRewardMission(CommonManager.Instance.ConvertStorageListToDict(final_reward_list));
                    ui.OnGetRewardFinish = this.OnFinishGetRewards;
                }
                else
                {
                    // Without a UI manager the finish completes at once.
                    OnFinishGetRewards();
                }
            }
        }
    }

    /// <summary>
    /// Completes a finish after the rewards are shown: the avatar leaves first, then listeners hear
    /// OnOrderFinish, then the order is deleted.
    /// </summary>
    private void OnFinishGetRewards()
    {
        if (m_wait_order_inst != null)
        {
            Avatar avatar = FindAvatarByOrder(m_wait_order_inst);
            if (avatar != null)
            {
                avatar.PlayAndTalk(true, Localization.Get("TalkFinishOrder"), null);
                // Clearing CurOrderID and removing the avatar here means DeleteOrder below cannot
                // find it, so it is not sent away a second time.
                avatar.CurOrderID = 0;
                avatar.WalkAway();
                m_cur_avatar_list.Remove(avatar);
            }
            if (OnOrderFinish != null)
            {
                OnOrderFinish(m_wait_order_inst);
            }
            if (OnOrderListUpdate != null)
            {
                OnOrderListUpdate();
            }
            // Deletes with use_res false, whatever use_res FinishOrder received.
            DeleteOrder(m_wait_order_inst, false);
            m_wait_order_inst = null;
        }
    }

    private OrderInst m_wait_order_inst = null;

    // 拒绝一个任务
    public void RejectOrder(OrderInst inst)
    {
        // Marks the order Rejected but keeps it listed; OnUpdateStatus deletes it once its delete
        // timer runs out.
        if (m_cur_order_list.Contains(inst))
        {
            // The server hears of it only if the status actually changed; the avatar leaves and
            // the events fire either way.
            if (inst.ChangeStatus(OrderState.Rejected))
            {
                // 上报给服务器
                if (AccountInfo.WorkingOnNetwork)
                {
                    NetworkDispatcher.Instance.SubmitChangeOrderByID(inst.ID, OrderState.Rejected);
                }
            }
            Avatar avatar = FindAvatarByOrder(inst);
            if (avatar != null)
            {
                avatar.PlayAndTalk(false, Localization.Get("TalkRejectOrder"), null);
                avatar.CurOrderID = 0;
                avatar.WalkAway();
                m_cur_avatar_list.Remove(avatar);
            }
            if (OnOrderReject != null)
            {
                OnOrderReject(inst);
            }
            if (OnOrderListUpdate != null)
            {
                OnOrderListUpdate();
            }
        }
    }

    // 删除一个任务
    public bool DeleteOrder(OrderInst inst, bool use_res)
    {
        // Everything depends on OrderInfo accepting the removal; if it refuses, the list, avatars
        // and server are left alone and false is returned.
        bool ret = false;
        if (OrderInfo.Instance.RemoveOrderInst(inst.ID, use_res))
        {
            // An order that OrderInfo knew but this list did not still counts as deleted and is
            // reported to the server.
            if (m_cur_order_list.Contains(inst))
            {
                // 先移除这个任务
                m_cur_order_list.Remove(inst);
                if (m_orders_by_tribe.ContainsKey(inst.OrderTribeInstID) && m_orders_by_tribe[inst.OrderTribeInstID].Contains(inst))
                {
                    m_orders_by_tribe[inst.OrderTribeInstID].Remove(inst);
                }

                // Orders without an ordering tribe have no avatar and get no follow-up order.
                TribeInst tribe_inst = inst.OrderTribeInst;

                // 这个任务的角色也要走了
                if (tribe_inst != null)
                {
                    Avatar avatar = FindAvatarByOrder(inst);
                    if (avatar != null)
                    {
                        avatar.WalkAway();
                        m_cur_avatar_list.Remove(avatar);
                    }
                }

                if (OnOrderRemove != null)
                {
                    OnOrderRemove(inst);
                }
                // 再创建这个任务的据点的下一个
                if (tribe_inst != null)
                {
                    // Always a product order, subject to the cap and lord check in
                    // CreateOrderByTribe; e.g. with 9 orders listed, this deletion leaves 8, so
                    // the replacement is allowed.
                    CreateOrderByTribe(tribe_inst, OrderType.Product);
                }
                if (OnOrderListUpdate != null)
                {
                    OnOrderListUpdate();
                }
            }
            // 上报给服务器
            if (AccountInfo.WorkingOnNetwork)
            {
                NetworkDispatcher.Instance.SubmitRemoveOrderByID(inst.ID, use_res);
            }
            ret = true;
        }
        return ret;
    }

    /// <summary>
    /// Handler signatures for the static events above.
    /// </summary>
    public delegate void DgtOnOrderAchieveStatusChange(OrderInst inst);
    public delegate void DgtOnOrderCreated(OrderInst inst);
    public delegate void DgtOnOrderFinish(OrderInst inst);
    public delegate void DgtOnOrderListUpdate();
    public delegate void DgtOnOrderReject(OrderInst inst);
    public delegate void DgtOnOrderRemove(OrderInst inst);
}
