/*
 * A building panel that lists every makeup of one MakeupType as icons sorted by grade, with a
 * detail area beside them. Create builds the list and, if the building already wears a makeup of
 * that type, shows its details. UpdateInfo is the central refresh: it records the chosen makeup,
 * shows the warrior info window when the tribe owns that warrior or the purchase card otherwise,
 * toggles the equip button and refreshes every icon. Avatar events, subscribed in Awake and
 * removed in OnDestroy, re-run UpdateInfo or equip the current makeup when they concern this
 * tribe's avatar for it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class UIBuildingMakeups : UIBuilding
{
    public GameObject ItemRoot;                     // 物品Icon排列根点
    public GameObject PrefabMakeupIcon;             // 物品图标
    public UIBuildingMakeupIcon UIMakeInfo;         // 未购买时自己的通用介绍窗口
    public UIWarriorInfoBase UIWarriorInfo;         // 已购买武将的属性窗口(第一格)
    public UIButton UIBtnSelectOn;                  // 已购买武将的穿戴按钮
    public MakeupType MyMakeupType;

    BetterList<UIBuildingMakeupIcon> m_cur_icon_list;
    MakeupData m_cur_makeup_data;

    
    protected override void Awake()
    {
        base.Awake();
        // The event is static, so the handler must be removed in OnDestroy or the event would keep
        // a destroyed panel referenced. NetworkDispatcher may not exist, hence the null check.
        AvatarInst.OnAvatarInstUpdate += OnAvatarInstUpdate;
        if (NetworkDispatcher.Instance != null)
        {
            NetworkDispatcher.Instance.OnCreateAvatarInstData += OnCreateAvatarInstData;
        }
        
        // The icon list must exist before Create fills it. Both detail windows start hidden until
        // a makeup is chosen.
        m_cur_icon_list = new BetterList<UIBuildingMakeupIcon>();
        if (UIMakeInfo != null) UIMakeInfo.gameObject.SetActive(false);
        if (UIWarriorInfo != null) UIWarriorInfo.gameObject.SetActive(false);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        AvatarInst.OnAvatarInstUpdate -= OnAvatarInstUpdate;
        if (NetworkDispatcher.Instance != null)
        {
            NetworkDispatcher.Instance.OnCreateAvatarInstData -= OnCreateAvatarInstData;
        }
    }
    public void Create(Building owner, MakeupType makeup_type)
    {
        // The base Create sets OwnerBuilding, which the list and index lookups below depend on.
        Create(owner);
        MyMakeupType = makeup_type;
        UpdateMakeupList();
        // An index of -1 means no makeup of this type is worn, so the detail windows stay hidden.
        int index = OwnerBuilding.MyInst.GetMakupIndexByType(MyMakeupType);
        if (index > -1)
        {
            // Makeups holds makeup ids, which index MakeupDB.
            MakeupData mdata = LocalDataManager.Instance.DataBank.MakeupDB[OwnerBuilding.MyInst.Makeups[index]];
            UpdateInfo(mdata);
        }
    }
    public override void Refresh()
    {
        base.Refresh();
        Common.Instance.ShowMask(false);
    }
    public override void CloseUI()
    {
        base.CloseUI();
        Common.Instance.CloseMask();
    }
    private void UpdateMakeupList()
    {
        if (PrefabMakeupIcon != null && ItemRoot != null)
        {
            List<MakeupData> makeup_list = LocalDataManager.Instance.DataBank.GetMakeupListByType(MyMakeupType);
            // Sorts by grade in ascending order; for example, grades 3, 1, 2 become 1, 2, 3.
            makeup_list.Sort(CompareItemByGrade);
            for (int i = 0; i < makeup_list.Count; i++)
            {
                MakeupData mdata = makeup_list[i];
                CreateMakeupItem(mdata);
            }
            // The grid is repositioned once, after every icon has been added.
            ItemRoot.GetComponent<UIGrid>().Reposition();
        }
    }
    private int CompareItemByGrade(MakeupData item0, MakeupData item1)
    {
        return item0.Grade.CompareTo(item1.Grade);
    }

    private void CreateMakeupItem(MakeupData mdata)
    {
        GameObject item_obj = Common.CreateObject(PrefabMakeupIcon, ItemRoot);
        UIBuildingMakeupIcon icon = item_obj.GetComponent<UIBuildingMakeupIcon>();
        icon.Create(OwnerBuilding, mdata);
        if (icon.UIBtnClick != null)
        {
            // Every icon shares one handler, and the handler identifies the clicked icon through
            // UIButton.current.
            EventDelegate.Add(icon.UIBtnClick.onClick,OnClickMakeupIcon);
        }
        m_cur_icon_list.Add(icon);
    }

    private void OnClickMakeupIcon()
    {
        UIBuildingMakeupIcon uicon = UIButton.current.gameObject.GetComponent<UIBuildingMakeupIcon>();
        if (uicon != null)
        {
            UpdateInfo(uicon.MyData);
        }
    }

    private void OnCreateAvatarInstData(CroodsLibs.AvatarInst avatar_inst)
    {
        // Reacts only to a new avatar of this tribe whose proto matches the displayed makeup's
        // warrior. This is how a recruit sent to the server becomes visible.
        if (avatar_inst.TribeInstID == AccountInfo.MyTribe.ID &&
            m_cur_makeup_data != null && m_cur_makeup_data.WarriorID == avatar_inst.ProtoID)
        {
            UpdateInfo(m_cur_makeup_data);
        }
    }

    private void UpdateInfo(MakeupData mdata)
    {
        m_cur_makeup_data = mdata;
        //>>>>> 购买界面
        if (MakeupAlreadyBought(mdata))
        {
            if (UIMakeInfo != null) UIMakeInfo.gameObject.SetActive(false);
            ShowMakeupInst(mdata);
        }
        else
        {
            if (UIMakeInfo != null)
            {
                UIMakeInfo.gameObject.SetActive(true);
                // Re-running Create on the card refreshes its buy button and prices for the newly
                // chosen makeup.
                UIMakeInfo.Create(OwnerBuilding, mdata);
            }
            if (UIWarriorInfo != null) UIWarriorInfo.gameObject.SetActive(false);
        }
        //<<<<<
        //>>>>> 穿戴按钮
        if (UIBtnSelectOn != null)
        {
            // Equip is offered only for a makeup that is owned and not already worn.
            UIBtnSelectOn.gameObject.SetActive(MakeupAlreadyBought(mdata) && !MakeupInUse(mdata));
        }
        //<<<<<

        //>>>>> 底板图层装饰刷新
        for (int i = 0; i < m_cur_icon_list.size; i++)
        {
            UIBuildingMakeupIcon uicon = m_cur_icon_list[i];
            uicon.UpdateStatus();
            uicon.UpdateSelectOnStatus();
            uicon.SetHighlight(uicon.MyData.ID == mdata.ID);
        }
        //<<<<<
    }

    private void ShowMakeupInst(MakeupData mdata)
    {
        if (UIWarriorInfo != null && mdata.WarriorID > 0)
        {
            AvatarInst inst = AccountInfo.MyTribe.FindAvatarInstByProtoID(mdata.WarriorID);
            if (inst != null)
            {
                UIWarriorInfo.gameObject.SetActive(true);
                UIWarriorInfo.Create(OwnerBuilding, inst, true);
            }
        }
    }

    /// <summary>
    /// A makeup counts as bought when the tribe has an avatar of its WarriorID. One with WarriorID
    /// not positive is never bought.
    /// </summary>
    private bool MakeupAlreadyBought(MakeupData mdata)
    {
        bool bbought = false;
        if (mdata.WarriorID > 0)
        {
            AvatarInst inst = AccountInfo.MyTribe.FindAvatarInstByProtoID(mdata.WarriorID);
            bbought = inst != null;
        }
        return bbought;
    }
    private bool MakeupInUse(MakeupData mdata)
    {
        return OwnerBuilding.MyInst.GetMakupIndex(mdata.ID) >= 0;
    }

    // 网络事件：武将数据更新
    private void OnAvatarInstUpdate(AvatarInst avatar_inst)
    {
        // For Boss and Warrior panels, an update to this tribe's avatar of the shown makeup's
        // warrior equips that makeup and refreshes the panel.
        if (MyMakeupType == MakeupType.Boss || MyMakeupType == MakeupType.Warrior)
        {
            if (m_cur_makeup_data != null && avatar_inst.TribeInstID == AccountInfo.MyTribe.ID &&
                avatar_inst.ProtoID == m_cur_makeup_data.WarriorID)
            {
                OnMakeupSelectOn();
            }
        }
    }

    /// <summary>
    /// ChangeMakeup runs before UpdateInfo so the refresh sees the makeup as worn, which hides the
    /// equip button and sets the select marks.
    /// </summary>
    public void OnMakeupSelectOn()
    {
        if(OwnerBuilding != null && m_cur_makeup_data != null)
        {
            OwnerBuilding.ChangeMakeup(m_cur_makeup_data.ID);
            UpdateInfo(m_cur_makeup_data);
        }
    }

}
