/*
 * Shows a tribe's current product and battle orders as side-by-side items under ItemRoot. Create
 * picks one order of each type and shows a waiting item for a rejected or finished order and an
 * info item otherwise. Product items go to the front of the list and battle items to the back.
 * Order events for the same tribe add, swap or remove items and lay them out again, and any drag
 * or click on the task board closes the panel.
 */
using UnityEngine;
using System.Collections.Generic;
using CroodsLibs;

public class UITribeOrderList : UIGameBehavier
{
    public GameObject ItemRoot;
    public GameObject PrefabBattleOrder;
    public GameObject PrefabProductOrder;
    public GameObject PrefabOrderWaiting;

    private TribeInst m_tribe_inst;
    private BetterList<UIBaseOrderInfo> m_cur_item_list = new BetterList<UIBaseOrderInfo>();

    protected override void Awake()
    {
        base.Awake();

        // These static subscriptions are removed in OnDestroy, so a closed panel stops receiving
        // order events.
        UITaskDrag.OnTaskBoardOnDrag += OnTaskBoardOnDrag;
        UITaskDrag.OnTaskBoardOnClick += OnTaskBoardOnClick;
        OrderManager.OnOrderCreated += OnOrderCreated;
        OrderManager.OnOrderReject += OnOrderReject;
        OrderManager.OnOrderFinish += OnOrderFinish;
        OrderManager.OnOrderRemove += OnOrderRemove;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        UITaskDrag.OnTaskBoardOnDrag -= OnTaskBoardOnDrag;
        UITaskDrag.OnTaskBoardOnClick -= OnTaskBoardOnClick;
        OrderManager.OnOrderCreated -= OnOrderCreated;
        OrderManager.OnOrderReject -= OnOrderReject;
        OrderManager.OnOrderFinish -= OnOrderFinish;
        OrderManager.OnOrderRemove -= OnOrderRemove;
    }

    void OnTaskBoardOnDrag(bool ondrag)
    {
        CloseUI();
    }

    void OnTaskBoardOnClick()
    {
        CloseUI();
    }

    public void Create(TribeInst tribe_inst)
    {
        m_tribe_inst = tribe_inst;

        OrderInst battle_order = null;
        OrderInst product_order = null;
        List<OrderInst> order_list = OrderManager.Instance.GetOrderInstListByTribe(tribe_inst.ID);
        // If several orders share a type, the last one in the list is shown.
        for (int i = 0; i < order_list.Count; ++i)
        {
            OrderInst order = order_list[i];
            if (order.MyType == OrderType.Product)
            {
                product_order = order;
            }
            else if (order.MyType == OrderType.Battle)
            {
                battle_order = order;
            }
        }

        if (product_order != null)
        {
            if (product_order.MyStatus == OrderState.Rejected || product_order.MyStatus == OrderState.Finished)
            {
                ShowOrderWaiting(product_order);
            }
            else
            {
                ShowOrderInfo(product_order);
            }
        }

        if (battle_order != null)
        {
            if (battle_order.MyStatus == OrderState.Rejected || battle_order.MyStatus == OrderState.Finished)
            {
                ShowOrderWaiting(battle_order);
            }
            else
            {
                ShowOrderInfo(battle_order);
            }
        }

        UpdateItemPosition();
    }

    void UpdateItemPosition()
    {
        for (int i = 0; i < m_cur_item_list.size; ++i)
        {
            // Items sit 400 units apart starting at -200; for example, two items land at -200 and
            // 200.
            m_cur_item_list[i].transform.localPosition = new Vector3(-200 + 400 * i, 0, 0);
        }
    }

    void ShowOrderInfo(OrderInst order_inst)
    {
        GameObject prefab = PrefabProductOrder;
        if (order_inst.MyType == OrderType.Battle)
        {
            prefab = PrefabBattleOrder;
        }

        GameObject item_obj = Common.CreateObject(prefab, ItemRoot);
        UIBaseOrderInfo item = item_obj.GetComponent<UIBaseOrderInfo>();
        item.Create(order_inst.ID);

        if (order_inst.MyType == OrderType.Battle)
        {
            m_cur_item_list.Add(item);
        }
        else
        {
            // Inserting product items at index 0 keeps them left of battle items whatever order
            // they arrive in.
            m_cur_item_list.Insert(0, item);
        }
    }

    void ShowOrderWaiting(OrderInst order_inst)
    {
        // With no waiting prefab, the order gets no item.
        if (PrefabOrderWaiting != null)
        {
            GameObject item_obj = Common.CreateObject(PrefabOrderWaiting, ItemRoot);
            UIBaseOrderInfo item = item_obj.GetComponent<UIBaseOrderInfo>();
            item.Create(order_inst.ID);

            if (order_inst.MyType == OrderType.Battle)
            {
                m_cur_item_list.Add(item);
            }
            else
            {
                m_cur_item_list.Insert(0, item);
            }
        }
    }

    void OnOrderCreated(OrderInst order_inst)
    {
        if (order_inst.OrderTribeInstID == m_tribe_inst.ID)
        {
            ShowOrderInfo(order_inst);
            UpdateItemPosition();
        }
    }

    void OnOrderReject(OrderInst order_inst)
    {
        if (order_inst.OrderTribeInstID == m_tribe_inst.ID)
        {
            // The order's info item is swapped for a waiting item on the same side of the list.
            RemoveItemByOrder(order_inst);
            ShowOrderWaiting(order_inst);
            UpdateItemPosition();
        }
    }

    void OnOrderFinish(OrderInst order_inst)
    {
        if (order_inst.OrderTribeInstID == m_tribe_inst.ID)
        {
            RemoveItemByOrder(order_inst);
            ShowOrderWaiting(order_inst);
            UpdateItemPosition();
        }
    }

    void OnOrderRemove(OrderInst order_inst)
    {
        if (order_inst.OrderTribeInstID == m_tribe_inst.ID)
        {
            // The removed item's object is destroyed, and positions are updated
            // afterwards.
            RemoveItemByOrder(order_inst);
            UpdateItemPosition();
        }
    }

    void RemoveItemByOrder(OrderInst order_inst)
    {
        for (int i = 0; i < m_cur_item_list.size; ++i)
        {
            if (m_cur_item_list[i].MyInst.ID == order_inst.ID)
            {
                // The list entry is dropped and the item's GameObject is destroyed.
                Destroy(m_cur_item_list[i].gameObject);
                m_cur_item_list.RemoveAt(i);
                // Stopping after the first match also avoids skipping the element that RemoveAt
                // shifts into index i.
                break;
            }
        }
    }

    public override void CloseUI()
    {
        // Closing destroys the whole panel, and OnDestroy then removes its subscriptions.
        Destroy(gameObject);
    }
}
