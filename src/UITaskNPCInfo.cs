/*
 * Popup for the enemy tribe currently attached to a task instance. Create fills in the tribe's
 * name and description from the tribe table, and the icon from the avatar of the tribe's master.
 * It then lists the instance's base NPC rewards. The popup destroys itself on close, reject or
 * battle, and also when the task board is dragged or clicked, so it never outlives a map
 * interaction.
 */
using UnityEngine;
using System;
using CroodsLibs;

public class UITaskNPCInfo : MonoBehaviour
{
    public UILabel UILabelName;
    public UILabel UILabelInfo;
    public UISprite UISpriteIcon;

    public GameObject RewardRoot;
    public GameObject PrefabPriceItem;

    private TaskInst m_task_inst;

    protected BetterList<GameObject> m_cur_price_list = new BetterList<GameObject>();

    private LocalData.TribeData m_tribe_data;

    private void Awake()
    {
        // These are static events, so the matching removals in OnDestroy are needed to stop calls
        // into destroyed popups.
        UITaskDrag.OnTaskBoardOnDrag += OnTaskBoardOnDrag;
        UITaskDrag.OnTaskBoardOnClick += OnTaskBoardOnClick;
    }


    private void OnDestroy()
    {
        UITaskDrag.OnTaskBoardOnDrag -= OnTaskBoardOnDrag;
        UITaskDrag.OnTaskBoardOnClick -= OnTaskBoardOnClick;
    }

    void OnTaskBoardOnDrag(bool ondrag)
    {
        CloseUI();
    }

    void OnTaskBoardOnClick()
    {
        CloseUI();
    }

    public void OnClickBtnClose()
    {
        CloseUI();
    }

    public void Create(UITaskBoard board, TaskInst task_inst)
    {
        this.m_task_inst = task_inst;

        // If the enemy tribe is not in the table, the labels and icon keep their prefab values,
        // but the rewards are still listed.
        if (LocalDataManager.Instance.DataBank.TribeDB.ContainsKey(task_inst.CurEnermyTribeID))
        {
            m_tribe_data = LocalDataManager.Instance.DataBank.TribeDB[m_task_inst.CurEnermyTribeID];
            var avatar_data = LocalDataManager.Instance.DataBank.AvatarDB[m_tribe_data.MasterID];

            if (UILabelName != null)
            {
                UILabelName.text = m_tribe_data.Name;
            }
            if (UILabelInfo != null)
            {
                UILabelInfo.text = m_tribe_data.Info;
            }
            if (UISpriteIcon != null)
            {
                UISpriteIcon.spriteName = avatar_data.Icon;
            }
        }

        UpdatePriceList();
    }

    public void OnClickReject()
    {
        // The reject is sent to the task instance before the popup is destroyed.
        m_task_inst.RejectEnermyTribe();
        CloseUI();
    }

    public void OnClickBattle()
    {
        CloseUI();
    }

    private void CloseUI()
    {
        GameObject.Destroy(this.gameObject);
    }

    private void UpdatePriceList()
    {
        // Does nothing unless the task instance, the prefab and the root are all set.
        if (m_task_inst != null
            && PrefabPriceItem != null
            && RewardRoot != null)
        {
            var reward = m_task_inst.GetBaseNPCReward();
            for (int i = 0; i < reward.Count; i++)
            {
                var item = reward[i];
                var obj = Common.CreateObject(PrefabPriceItem, RewardRoot);
                var price = obj.GetComponent<UIPriceItem>();
                price.Create(LocalData.ProductType.Product, item.ProductID, item.Count);
                // Each item is placed 50 units below the one before it. The list size is read
                // before Add, so three rewards land at y 0, -50 and -100.
                obj.transform.localPosition = new Vector3(0, -50 * m_cur_price_list.size, 0);
                m_cur_price_list.Add(obj);
            }
        }
    }


}
