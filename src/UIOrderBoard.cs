/*
 * Draws the current orders as a 3 by 3 grid of items plus a detail panel, kept in step with
 * OrderManager through its static events. Refresh rebuilds every item from
 * OrderManager.CurOrderList; after that, creations, rejections and removals are applied one item
 * at a time, with new and rejected items appearing after half a second. A list of free slot
 * indices decides where each new item goes. Handlers are attached in Awake and detached in
 * OnDestroy because the events are static.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CroodsLibs;

// 任务列表板
public class UIOrderBoard : UIGameBehavier
{
    public static DgtOnOrderBoardOpen OnOrderBoardOpen = null; // 开启订单列表时
    public static DgtOnProductInfoDeleteWhenMainWinClose OnProductInfoDeleteWhenMainWinClose = null;

    public GameObject PrefabOrderItem;
    public GameObject PrefabRejectItem;

    public GameObject ItemRoot;
    public UIPopOrderInfo OrderInfoRoot;

    /// <summary>
    /// Items on screen in creation order, not in slot order.
    /// </summary>
    private BetterList<UIOrderItem> m_cur_order_list;
    public BetterList<UIOrderItem> OrderItemList
    {
        get
        {
            return m_cur_order_list;
        }
    }

    /// <summary>
    /// Cell size of the grid; Awake sets start_x to -154, so the three columns sit at -154, 0 and
    /// 154.
    /// </summary>
    float width = 154;
    float height = 188;
    float start_x = 0;
    private OrderInst m_cur_order_inst;

    /// <summary>
    /// Free grid slots 0 to 8; a slot freed by a removal goes to the front so it is reused first.
    /// </summary>
    BetterList<int> m_empty_slot_list = new BetterList<int>();

    public override void OnDragControlClick(GameObject obj)
    {
        // A click on any object whose name lacks Board destroys the board.
        if (!obj.name.Contains("Board"))
        {
            Destroy(gameObject);
        }
    }

    public override void CloseUI()
    {
        Common.Instance.CloseMask();
        base.CloseUI();
    }

    protected override void Awake()
    {
        base.Awake();

        OrderManager.OnOrderListUpdate += this.OnOrderListUpdate;
        OrderManager.OnOrderFinish += this.OnOrderFinish;
        OrderManager.OnOrderCreated += this.OnOrderCreated;
        OrderManager.OnOrderReject += this.OnOrderReject;
        OrderManager.OnOrderRemove += this.OnOrderRemove;
        // OnOrderFinish also listens to OrderInst's own finish event.
        OrderInst.OnOrderInstFinish += this.OnOrderFinish;

        m_cur_order_list = new BetterList<UIOrderItem>();
        for (int i = 0; i < 9; i++)
        {
            m_empty_slot_list.Add(i);
        }
        start_x = -width * 3 / 2 + width / 2;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        OrderManager.OnOrderListUpdate -= this.OnOrderListUpdate;
        OrderManager.OnOrderFinish -= this.OnOrderFinish;
        OrderManager.OnOrderCreated -= this.OnOrderCreated;
        OrderManager.OnOrderReject -= this.OnOrderReject;
        OrderManager.OnOrderRemove -= this.OnOrderRemove;
        OrderInst.OnOrderInstFinish -= this.OnOrderFinish;

        if (OnProductInfoDeleteWhenMainWinClose != null)
        {
            OnProductInfoDeleteWhenMainWinClose();
        }
    }

    public override void Refresh()
    {
        base.Refresh();
        Common.Instance.ShowMask(false);
        // UpdateOrderList ends by closing the detail panel, so the first item's detail has to be
        // opened after it.
        UpdateOrderList();
        if (m_cur_order_list.size > 0)
        {
            UpdateOrderInfo(m_cur_order_list[0].MyInst);
        }
        if (OnOrderBoardOpen != null)
        {
            OnOrderBoardOpen(this);
        }
    }

    private void UpdateOrderList()
    {
        // 清除掉所有的item
        for (int i = 0; i < m_cur_order_list.size; i++)
        {
            Destroy(m_cur_order_list[i].gameObject);
        }
        m_cur_order_list.Clear();
        // 重新创建所有的item
        for (int i = 0; i < OrderManager.Instance.CurOrderList.size; i++)
        {
            OrderInst order_inst = OrderManager.Instance.CurOrderList[i];
            CreateOrderItem(order_inst, false, i);
        }

        CloseOrderInfo();
    }

    // 创建一个订单
    public void CreateOrderItem(OrderInst inst, bool is_new, int idx)
    {
        // Finished orders get no item.
        if (inst.MyStatus == OrderState.Finished)
        {
            return;
        }

        if (m_empty_slot_list.size > 0)
        {
            // -1 means take the free slot at the front of the list; a given index is also taken
            // out of the free list.
            if (idx < 0)
            {
                idx = m_empty_slot_list[0];
            }
            m_empty_slot_list.Remove(idx);
        }
        // Row-major layout: e.g. idx 4 is column 1, row 1, so x = -154 + 154 = 0 and y = -188,
        // shown at y = -158 after the 30 offset.
        float cur_x = start_x + idx % 3 * width;
        float cur_y = 0 - idx / 3 * height;
        GameObject obj = PrefabOrderItem;
        // The reject prefab is what lets OnOrderReject turn an item into its rejected form.
        if (inst.MyStatus == OrderState.Rejected)
        {
            obj = PrefabRejectItem;
        }
        GameObject item_obj = Common.CreateObject(obj, ItemRoot);
        item_obj.transform.localPosition = new Vector3(cur_x, cur_y + 30, 0);
        UIOrderItem item = item_obj.GetComponent<UIOrderItem>();
        item.Create(this, inst, idx);
        if (is_new)
        {
            item.PlayStartTween();
        }

        m_cur_order_list.Add(item);
    }

    // 更新任务的详细信息
    public void UpdateOrderInfo(OrderInst inst)
    {
        if (OrderInfoRoot != null)
        {
            // The detail panel is shown only for orders in the None or Achieved state; any other
            // state hides it.
            if (inst.MyStatus == OrderState.None || inst.MyStatus == OrderState.Achieved)
            {
                // Remembered so OnOrderFinish can tell whether the detail panel shows the finished
                // order.
                m_cur_order_inst = inst;
                OrderInfoRoot.gameObject.SetActive(true);
                OrderInfoRoot.Create(this, inst.ID);
            }
            else
            {
                CloseOrderInfo();
            }
        }
    }

    private void CloseOrderInfo()
    {
        if (OrderInfoRoot != null)
        {
            OrderInfoRoot.gameObject.SetActive(false);
        }
    }


    private void OnOrderListUpdate()
    {

    }

    // **************** 订单的创建和删除，需要有动画 ********************

    private void OnOrderCreated(OrderInst order_inst)
    {
        // 等待0.5s创建任务
        StartCoroutine(WaitToCreateItem(order_inst, -1));
    }

    private void OnOrderReject(OrderInst order_inst)
    {
        // Replaces the item in place: the rejected version is built in the same slot after half a
        // second, so the slot is not returned to the free list.
        UIOrderItem order_item = FindItemByOrder(order_inst);
        if (order_item != null)
        {
            StartCoroutine(WaitToCreateItem(order_inst, order_item.CurIndex));
            DestroyItem(order_item);
            CloseOrderInfo();
        }
    }

    private void DestroyItem(UIOrderItem item)
    {
        if (m_cur_order_list.Contains(item))
        {
            m_cur_order_list.Remove(item);
        }
        Destroy(item.gameObject);
    }

    private void OnOrderRemove(OrderInst order_inst)
    {
        UIOrderItem order_item = FindItemByOrder(order_inst);
        if (order_item != null)
        {
            // Put at the front so the next created order fills this slot.
            m_empty_slot_list.Insert(0, order_item.CurIndex);
            DestroyItem(order_item);
        }
    }

    // 等待创建任务
    private IEnumerator WaitToCreateItem(OrderInst order_inst, int idx)
    {
        yield return new WaitForSeconds(0.5f);
        CreateOrderItem(order_inst, true, idx);
    }

    private UIOrderItem FindItemByOrder(OrderInst order_inst)
    {
        for (int i = 0; i < m_cur_order_list.size; i++)
        {
            UIOrderItem item = m_cur_order_list[i];
            // Matched by ID, not by reference.
            if (item.MyInst.ID == order_inst.ID)
            {
                return item;
            }
        }
        return null;
    }

    // 订单完成
    private void OnOrderFinish(OrderInst inst)
    {
        // Hides the detail panel only when it shows the finished order.
        if (m_cur_order_inst != null && inst.ID == m_cur_order_inst.ID)
        {
            CloseOrderInfo();
        }
    }

    public delegate void DgtOnOrderBoardOpen(UIOrderBoard ownerui);
    public delegate void DgtOnProductInfoDeleteWhenMainWinClose();
}
