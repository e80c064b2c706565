/*
 * Shows one horse in the mount list with its icon, background and state label, and keeps them in
 * step with the master avatar's mounted horse. Create binds the product data and the owning
 * UIHomeMounts, whose CurSelHorseID decides the highlight; clicks pass the horse back to that
 * owner. A horse-change event on the master avatar refreshes only the item that was current or has
 * just become current.
 */
using UnityEngine;
using CroodsLibs;

public class UIHorseItem : MonoBehaviour
{
    public UIButton UIBtnIcon;
    public UILabel LabelTips;
    public UISprite Icon;
    public UISprite Bg;
    public UISprite State;

    [HideInInspector]
    public int MyHorseID;
    UIHomeMounts father;
    CroodsLibs.LocalData.ProductData pData;

    bool m_is_current = false;

    void Awake()
    {
        CroodsLibs.AvatarInfo.OnAvatarInstChangeHorse += OnAvatarInstChangeHorse;
    }

    void OnDestroy()
    {
        CroodsLibs.AvatarInfo.OnAvatarInstChangeHorse -= OnAvatarInstChangeHorse;
    }

    public void Create(CroodsLibs.LocalData.ProductData curData, UIHomeMounts owner)
    {
        father = owner;
        pData = curData;
        MyHorseID = pData.ProductID;
        Icon.spriteName = curData.Icon;
        UpdateStatus();
    }

    public void UpdateStatus()
    {
        // Current means the master avatar rides this horse; ownership is asked of the tribe.
        m_is_current = pData.ID == AccountInfo.MyTribe.MasterAvatarInst.HorseInstID;

        bool is_has = AccountInfo.MyTribe.ExistsHorse(pData.ID);
        // Selection outranks ownership for the background: lit when selected, plain when owned,
        // grey when locked.
        if (father.CurSelHorseID == pData.ID)
        {
            Bg.GetComponent<UIButton>().normalSprite = "BGBlockOn";
        }
        else if (is_has)
        {
            Bg.GetComponent<UIButton>().normalSprite = "BGBlock";
        }
        else
        {
            Bg.GetComponent<UIButton>().normalSprite = "BGBlockGrey";
        }

        if (is_has)
        {
            if (m_is_current)
            {
                this.State.spriteName = "BGBottomRed";
                LabelTips.text = Localization.Get("HasEquipHorse");
            }
            else
            {
                this.State.spriteName = "BGBottomBrown";
                LabelTips.text = Localization.Get("NotEquipHorse");
            }
            Icon.color = Color.white;
        }
        else
        {
            Icon.color = Color.black;
            this.State.spriteName = "BGBottomGrey";
            LabelTips.text = Localization.Get("Locked");
        }
    }

    public void OnClickSelect()
    {
        father.OnSelectHorse(pData.ID);
    }

    void OnAvatarInstChangeHorse(CroodsLibs.AvatarInst inst)
    {
        if (inst.ID == AccountInfo.MyTribe.MasterAvatarInst.ID)
        {
            // m_is_current still holds the value from before the change, so the previously mounted
            // horse also refreshes and drops its equipped label.
            if (m_is_current || inst.HorseInstID == pData.ID)
            {
                UpdateStatus();
            }
        }
    }
}
