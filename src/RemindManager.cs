/*
 * Keeps the row of reminders on screen. AddReminder either creates a RemindItem from the prefab
 * under the root given to Initialize, or reuses the item already shown for the same target and
 * event; in both cases the item flashes. The list order sets each item's horizontal position.
 * Removal always goes through the item: RemoveReminder or a click destroys it, and the static
 * destroy event subscribed in Awake takes it out of the list and lays the row out again.
 */
using UnityEngine;

public class RemindManager : MonoBehaviour 
{
    /// <summary>
    /// 提醒事件
    /// </summary>
    public enum RemindEvent
    {
        FinishBuild     = 1,            // 指定建筑建造完成
        FinishProdce    = 2,            // 指定生产建筑生产完成
        FinishFarm      = 3,            // 收获指定农田作物
        StorageFull     = 4,            // 指定资源已满
        BuildingUpgrade = 5,            // 需要建筑升级   

        HeroUpgrade     = 101,          // 英雄可升级
        AvatarUpgrade   = 102,          // 子民可升级
    }

    public GameObject PrefabRemindItem;

    /// <summary>
    /// Keyed by the target's InstID. It keeps only the first item added for each target, so a
    /// second event for the same target is not stored here.
    /// </summary>
    private System.Collections.Generic.Dictionary<int, RemindItem> m_remind_db;
    /// <summary>
    /// Lookups and layout both go by this list and its order.
    /// </summary>
    private BetterList<RemindItem> m_remind_item_list;

    private Vector3 m_start_pos;

    private GameObject ItemRoot;

    public static RemindManager Instance = null;

	void Awake () 
    {
        // Each Awake overwrites the static, so Instance refers to the last manager that woke.
        Instance = this; 

        // Because the event is static, the destruction of any RemindItem calls back here.
        // OnDestroy removes the handler again.
        RemindItem.OnRemindItemDestory += OnRemindItemDestory;
        m_remind_db = new System.Collections.Generic.Dictionary<int, RemindItem>();
        m_remind_item_list = new BetterList<RemindItem>();
	} 

    void OnDestroy()
    {
        RemindItem.OnRemindItemDestory -= OnRemindItemDestory;
    }

    public void Initialize(GameObject root)
    {
        ItemRoot = root;
    }

	void Start () 
    {
        m_start_pos = Vector3.zero;
	}

    // 更新提醒列表的位置
    private void UpdateRemindListPos() 
    {
        // Items are spaced 110 units apart.
        float pos_offset = 110;

        int total_num = m_remind_item_list.size;

        for (int i = 0; i < m_remind_item_list.size; ++i) 
        {
            // Items are placed right to left. With 3 items, index 0 sits at x=220, index 1 at
            // x=110, and the newest, index 2, at the start position.
            m_remind_item_list[i].gameObject.transform.localPosition = m_start_pos + new Vector3((total_num - i - 1) * pos_offset, 0, 0);
        }
    }

    /// <summary>
    /// 添加提醒
    /// </summary>
    /// <param name="target">提醒对象</param>
    /// <param name="revent">提醒事件</param>
    public void AddReminder(GameBehaviour target, RemindEvent revent)
    {
        // A reminder already listed for this target and event only flashes again.
        RemindItem item = FindReminder(target, revent);
        if (item == null)
        {
            // An object is created only for a pair of target and event that is not shown yet.
            item = Common.CreateObject(PrefabRemindItem, ItemRoot).GetComponent<RemindItem>();
            item.Create(target, revent);
            InsertReminderItem(item);
        }
        item.StartFlash();
    }

    private void InsertReminderItem(RemindItem item)
    {
        m_remind_item_list.Add(item);

        // Dictionary.Add would throw on a duplicate key, so a target that is already stored is
        // skipped.
        if (!m_remind_db.ContainsKey(item.RemindTarget.InstID))
        {
            m_remind_db.Add(item.RemindTarget.InstID, item);
        }

        UpdateRemindListPos();
    }

    private RemindItem FindReminder(GameBehaviour target, RemindEvent revent)
    {
        if (m_remind_item_list != null)
        {
            for (int i = 0; i < m_remind_item_list.size; ++i)
            {
                var cur_item = m_remind_item_list[i];

                // Targets are compared by reference together with the event, and the first match
                // in list order is returned.
                if (cur_item.RemindTarget == target && cur_item.MyEvent == revent)
                {
                    return cur_item;
                }
            }
        }

        return null;
    }

    public void RemoveReminder(GameBehaviour target, RemindEvent revent)
    {
        var found_item = FindReminder(target, revent);

        if (found_item != null)
        {
            // The list is not edited here. The item's destroy event calls back into
            // OnRemindItemDestory, which removes it.
            found_item.DestoryItem();
        }
    }

    private void OnRemindItemDestory(RemindItem item)
    {
        // An item this list does not hold is ignored, and the row is not laid out again.
        if (m_remind_item_list != null && m_remind_item_list.Contains(item))
        {
            m_remind_item_list.Remove(item); // 不用清除对象池

            UpdateRemindListPos();
        }
    }
}
