/*
 * Lists the tribe's avatars as a two-column grid of icons, showing bosses or warriors depending on
 * IsBoss. Refresh shows a mask, rebuilds the grid and then raises the static
 * OnUIWarriorUpMainOpened, so listeners see the finished WarriorItemList. Owned instances come
 * first as clickable items. Configured entries with no owned counterpart follow as locked items.
 * Clicking either kind opens the warrior upgrade view for that item through UIManager and hides
 * this panel.
 */
using CroodsLibs;
using static CroodsLibs.LocalData;
using System;
using UnityEngine;

public class UIWarriorUpMain : UIBuilding
{
    /// <summary>
    /// Static, so a listener hears every opening of any UIWarriorUpMain; raised at the end of
    /// Refresh.
    /// </summary>
    public static DgtOnUIWarriorUpMainOpened OnUIWarriorUpMainOpened;

    public bool IsBoss;
    public GameObject PrefabAvatarItem;
    public GameObject PrefabAvatarItemLock;
    public GameObject ItemRoot;

    /// <summary>
    /// Both item kinds share this list, and its size is the grid index of the next item.
    /// </summary>
    private BetterList<UIWarriorIcon> m_warrior_item_list = new BetterList<UIWarriorIcon>();

    /// <summary>
    /// IDs of owned entries, used to skip them when the locked entries are added.
    /// </summary>
    private BetterList<int> m_child_id_list = new BetterList<int>();

    public delegate void DgtOnUIWarriorUpMainOpened(UIWarriorUpMain owner_ui);

    public BetterList<UIWarriorIcon> WarriorItemList
    {
        get
        {
            return m_warrior_item_list;
        }
    }

    public override void Refresh()
    {
        base.Refresh();

        Common.Instance.ShowMask(false);
        UpdateAvatarList();
        if (OnUIWarriorUpMainOpened != null)
        {
            OnUIWarriorUpMainOpened(this);
        }
    }

    public override void CloseUI()
    {
        base.CloseUI();

        // Closes the mask that Refresh showed.
        Common.Instance.CloseMask();
    }

    #region Warrior
    private void UpdateAvatarList()
    {
        // Old icons are destroyed and both lists cleared first, because grid positions and the
        // owned-ID check rely on them starting empty.
        m_child_id_list.Clear();
        for (int i = 0; i < m_warrior_item_list.size; i++)
        {
            if (m_warrior_item_list[i] != null)
            {
                UnityEngine.Object.Destroy(m_warrior_item_list[i].gameObject);
            }
        }
        m_warrior_item_list.Clear();
        if (IsBoss)
        {
            for (int ai = 0; ai < AccountInfo.MyTribe.AvatarInstList.Count; ai++)
            {
                AvatarInst avatar_inst = AccountInfo.MyTribe.AvatarInstList[ai];
                if (avatar_inst != null && avatar_inst.MyData.MyType == AvatarType.Boss)
                {
                    CreateAvatarItem(avatar_inst);
                    // Boss instances are matched to boss data by ProtoID against AvatarData.ID.
                    m_child_id_list.Add(avatar_inst.ProtoID);
                }
            }

            for (int ai = 0; ai < LocalDataManager.Instance.DataBank.BossDataList.Count; ai++)
            {
                AvatarData avatar_data = LocalDataManager.Instance.DataBank.BossDataList[ai];
                // A boss with no owned instance is shown as a locked item.
                if (!m_child_id_list.Contains(avatar_data.ID))
                {
                    CreateAvatarItem(avatar_data);
                }
            }
        }
        else
        {
            for (int ai = 0; ai < AccountInfo.MyTribe.WarriorInstList.Count; ai++)
            {
                AvatarInst avatar_inst = AccountInfo.MyTribe.WarriorInstList[ai];
                if (avatar_inst != null)
                {
                    CreateAvatarItem(avatar_inst);
                    // Warriors are tracked by their tribe instance's ProtoID, which is compared
                    // with TribeData.ID below.
                    m_child_id_list.Add(avatar_inst.MyTribeInst.ProtoID);
                }
            }
            for (int ai = 0; ai < LocalDataManager.Instance.DataBank.GetTribesByType(TribeType.Child).Count; ai++)
            {
                TribeData tribe_data = LocalDataManager.Instance.DataBank.GetTribesByType(TribeType.Child)[ai];
                if (!m_child_id_list.Contains(tribe_data.ID))
                {
                    // A child tribe with no owned warrior is shown locked, using the avatar data
                    // of its MasterID.
                    AvatarData avatar_data = LocalDataManager.Instance.DataBank.AvatarDB[tribe_data.MasterID];
                    CreateAvatarItem(avatar_data);
                }
            }
        }
    }

    private void CreateAvatarItem(AvatarInst avatar_inst)
    {
        if (PrefabAvatarItem != null && ItemRoot != null)
        {
            GameObject obj = Common.CreateObject(PrefabAvatarItem, ItemRoot);
            UIWarriorIcon item = obj.GetComponent<UIWarriorIcon>();
            item.Create(OwnerBuilding, this, avatar_inst);
            // The warrior bound to the building as its fighter gets the highlighted sprite.
            if (OwnerBuilding.MyInst.BindFighterInstID == avatar_inst.ID)
            {
                if (item.UIBtnMsgClick != null)
                {
                    item.UIBtnMsgClick.normalSprite = "BGBlockOn";
                }
            }
            // OnClickAvatarItem reads the UIWarriorIcon from the clicked button's own GameObject
            // via UIButton.current.
            EventDelegate.Add(item.UIBtnMsgClick.onClick, OnClickAvatarItem);
            int count = m_warrior_item_list.size;
            // Two columns at x -225 and 225, with integer division giving the row. Example: count
            // 3 gives x 225 and y -142; count 4 gives x -225 and y -284.
            float xx = (count % 2) * 450f - 225f;
            float yy = -count / 2 * 142f;
            obj.transform.localPosition = new Vector3(xx, yy, 0f);
            m_warrior_item_list.Add(item);
        }
    }

    private void CreateAvatarItem(AvatarData avatar_data)
    {
        if (PrefabAvatarItemLock != null && ItemRoot != null)
        {
            GameObject obj = Common.CreateObject(PrefabAvatarItemLock, ItemRoot);
            UIWarriorIcon item = obj.GetComponent<UIWarriorIcon>();
            item.Create(OwnerBuilding, this, avatar_data);
            // Locked items continue the same grid after the owned ones.
            EventDelegate.Add(item.UIBtnMsgClick.onClick, OnClickAvatarItemLocked);
            int count = m_warrior_item_list.size;
            float xx = (count % 2) * 450f - 225f;
            float yy = -count / 2 * 142f;
            obj.transform.localPosition = new Vector3(xx, yy, 0f);
            m_warrior_item_list.Add(item);
        }
    }

    private void OnClickAvatarItem()
    {
        UIWarriorIcon ui_warrior_icon = UIButton.current.gameObject.GetComponent<UIWarriorIcon>();
        if (ui_warrior_icon != null)
        {
            // Passes the owned instance; the locked handler passes the avatar data instead.
            UIManager.Instance.ShowWarriorUpgrade(OwnerBuilding, this, ui_warrior_icon.MyAvatarInst);
            SetUIVisible(false);
        }
    }

    private void OnClickAvatarItemLocked()
    {
        UIWarriorIcon ui_warrior_icon = UIButton.current.gameObject.GetComponent<UIWarriorIcon>();
        if (ui_warrior_icon != null)
        {
            UIManager.Instance.ShowWarriorUpgrade(OwnerBuilding, this, ui_warrior_icon.MyData);
            SetUIVisible(false);
        }
    }
    #endregion
}
