/*
 * Tab content that shows the master avatar's equipped items as a grid of icons. It badges the
 * items that can be upgraded or evolved right now and hosts one strengthen panel for the selected
 * equipment type. Create and Refresh load the master avatar and call UpdateEquipList, which
 * destroys and rebuilds the icons and counts actionable items into m_remain_count. It then
 * reselects the current type and asks the owning UIHome to refresh its function list. Clicking an
 * icon and rebuilding the list both go through SelectEquip, which plays a sound, creates or reuses
 * the strengthen panel and raises the static OnSelectEquip.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class UIHomeEquipList : UITabContentBase {

    public delegate void DgtOnEquipListOpen(UIHomeEquipList ownerui);
    /// <summary>
    /// Static, so one handler list is shared by every instance; it is raised at the end of Refresh.
    /// </summary>
    public static DgtOnEquipListOpen OnEquipListOpen;                  // 装备列表打开的消息

    public delegate void DgtOnSelectEquip(Building building, UIHomeEquipList owner_ui, EquipType equip_type);
    /// <summary>
    /// Static as well; it is raised by SelectEquip after the strengthen panel is shown.
    /// </summary>
    public static DgtOnSelectEquip OnSelectEquip;                      // 点击选择装备



    public List<UISprite> EquipList;

    public GameObject PrefabStrengthen;
    public GameObject PrefabEquipItem;
    public GameObject ItemRoot;
    public GameObject ContentRoot;
    /// <summary>
    /// Icons currently in the grid; this list owns them, and UpdateEquipList destroys them on each
    /// rebuild.
    /// </summary>
    BetterList<UIHomeEquipIcon> m_cur_item_obj_list;

    public UISprite SpriteTitle;

    public AudioClip AudioClipClickWeapon;
    public AudioClip AudioClipClickEquip;
    public AudioClip AudioClipClickOther;

    [HideInInspector]
    public UIHome OwnerUIHome;  // 拥有此界面的主界面

    /// <summary>
    /// When null, UpdateEquipList does nothing at all, leaving the old icons in place.
    /// </summary>
    protected AvatarInst m_cur_avatar0;
    private UIHomeEquipStrengthen m_cur_equip_strenghten; // 当前显示的装备
    public BetterList<UIHomeEquipIcon> CurItemList { get { return m_cur_item_obj_list; } }
    public UIHomeEquipStrengthen CurEquipStrengthen { get { return m_cur_equip_strenghten; } }

    /// <summary>
    /// Create does not set this, so it keeps its previous value (initially the enum's default)
    /// until Refresh resets it to Body.
    /// </summary>
    private CroodsLibs.LocalData.EquipType m_cur_equip_type;

    protected override void Awake() {
        base.Awake();
        m_cur_item_obj_list = new BetterList<UIHomeEquipIcon>();
    }

    public override void Create(Building owner, UITabPanelBase owner_tabs, UITabPanelBase.FuncMenu func){
        base.Create(owner, owner_tabs, func);
        // The cast yields null when the tab panel is not a UIHome; later uses check for that.
        OwnerUIHome = owner_tabs as UIHome;

        m_cur_avatar0 = AccountInfo.MyTribe.MasterAvatarInst;
        MyFuncType = UIFuncType.EquipStrength;
        UpdateEquipList();
    }


    // 更新在装物列表
    public void UpdateEquipList()
    {
        if (m_cur_avatar0 != null)
        {
            // 清空旧的
            for (int i = 0; i < m_cur_item_obj_list.size; i++)
            {
                if (m_cur_item_obj_list[i] != null)
                {
                    GameObject.Destroy(m_cur_item_obj_list[i].gameObject);
                }
            }
            m_cur_item_obj_list.Clear();

            // 重新生成
            m_cur_avatar0.EquipInstList.Sort(SortByType);
            m_remain_count = 0;
            for (int i = 0; i < m_cur_avatar0.EquipInstList.Count; i++)
            {
                EquipInst einst = m_cur_avatar0.EquipInstList[i];

                // Empty slots (ProtoID 0 or below) and prototypes missing from EquipDB are
                // skipped.
                if (einst.ProtoID > 0 && LocalDataManager.Instance.DataBank.EquipDB.ContainsKey(einst.ProtoID))
                {
                    GameObject eobj = Common.CreateObject(PrefabEquipItem, ItemRoot);
                    UIHomeEquipIcon uiitem = eobj.GetComponent<UIHomeEquipIcon>();                 

                    uiitem.Create(OwnerBuilding, OwnerUIHome, einst, einst.MyData);
                    // Every icon's button routes to OnClickEquipItem, which reads the clicked icon
                    // back from UIButton.current.
                    EventDelegate.Add(uiitem.UIBtnIcon.onClick, OnClickEquipItem);

                    // Position uses i, the index in the sorted list including skipped entries, so
                    // a skipped entry leaves an empty cell. Three rows fill each column; for
                    // example, i = 4 gives column 1 and row 1, which is x = 75, y = -55.
                    float px = -75 + (i / 3) * 150; // 当前列数
                    float py = 80 - ((i % 3) * 135); // 当前行数
                    eobj.transform.localPosition = new Vector3(px, py, 0f);

                    m_cur_item_obj_list.Add(uiitem);

                    int need_evolution_money = einst.GetUpgradeMoney();

                    // The badge shows 1 when the item can be upgraded and the tribe can pay the
                    // upgrade money. Otherwise it shows 1 only if evolution data exists, the grade
                    // has reached NeedGrade, and the home's storage holds the needed resources.
                    if (einst.CanUpgrade() && AccountInfo.MyTribe.ValidMoney(need_evolution_money))
                    {
                        m_remain_count++;
                        uiitem.UINumsIcon.UpdateNums(1);
                    }
                    else
                    {
                        EquipEvolutionData edevo = einst.GetEvolutionData();
                        if (edevo != null && einst.Grade >= edevo.NeedGrade && OwnerUIHome!=null && OwnerUIHome.MyTribeInst.ValidStorage(edevo.NeedResources))
                        {
                            m_remain_count++;
                            uiitem.UINumsIcon.UpdateNums(1);
                        }
                        else
                        {
                            uiitem.UINumsIcon.UpdateNums(0);
                        }
                    }
                }
            }

            // Reselecting after the rebuild keeps the strengthen panel in step with the refreshed
            // data.
            SelectEquip(m_cur_equip_type);
            if (OwnerUIHome != null)
            {
                OwnerUIHome.UpdateFuncContentList();
            }
        }
    }

    /// <summary>
    /// Ascending by Type; used as the comparison for the sort in UpdateEquipList.
    /// </summary>
    public int SortByType(EquipInst a, EquipInst b){
        return a.Type.CompareTo(b.Type);
    }

    public void OnClickEquipItem()
    {
        // Expects the UIHomeEquipIcon to sit on the same GameObject as the clicked button.
        UIHomeEquipIcon uieicon = UIButton.current.gameObject.GetComponent<UIHomeEquipIcon>();
        SelectEquip(uieicon.MyInst.MyType);
    }

    private void SelectEquip(EquipType type)
    {
        if (m_cur_equip_type != type)
        {
            m_cur_equip_type = type;
        }

        // Weapons, Body or Hair, and all other types each play their own clip when one is
        // assigned.
        if (type == EquipType.Weapon)
        {
            if (AudioClipClickWeapon != null)
            {
                Common.PlaySound(AudioClipClickWeapon);
            }
        }
        else if (type == EquipType.Body || type == EquipType.Hair)
        {
            if (AudioClipClickEquip != null)
            {
                Common.PlaySound(AudioClipClickEquip);
            }
        }
        else
        {
            if (AudioClipClickOther != null)
            {
                Common.PlaySound(AudioClipClickOther);
            }
        }

        CreateContent(type);
        if (OnSelectEquip != null)
        {
            OnSelectEquip(OwnerBuilding, this, type);
        }
    }


    public override void Refresh()
    {
        m_cur_avatar0 = AccountInfo.MyTribe.MasterAvatarInst;
        // Refresh always returns the selection to Body before rebuilding.
        m_cur_equip_type = EquipType.Body;

        UpdateEquipList();
        if (OnEquipListOpen != null)
        {
            OnEquipListOpen(this);
        }
    }

    /// <summary>
    /// 创建装备强化信息
    /// </summary>
    /// <param name="equip_type"></param>
    private void CreateContent(EquipType equip_type)
    {
        // The strengthen panel is created once, on first selection; later selections unhide it and
        // update it for the new type.
        if (m_cur_equip_strenghten == null)
        {
            if (SpriteTitle != null)
            {
                SpriteTitle.spriteName = "TitleEquipmentToStrengthen";
            }

            GameObject ui_obj = Common.CreateObject(PrefabStrengthen, ContentRoot);
            m_cur_equip_strenghten = ui_obj.GetComponent<UIHomeEquipStrengthen>();
            m_cur_equip_strenghten.Create(m_cur_avatar0, OwnerBuilding, equip_type, this);
        }
        else
        {
            m_cur_equip_strenghten.SetUIVisible(true);
            m_cur_equip_strenghten.UpdateInfos(equip_type);
        }
    }


    public override void CloseUI()
    {
        // Only deactivates the object, so icons and the strengthen panel survive for the next
        // opening.
        this.gameObject.SetActive(false);
    }
}
