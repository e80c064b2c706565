/*
 * A selectable tab for one child tribe. Create stores the tribe and shows its master avatar icon.
 * Clicks are broadcast through a static delegate that the friendship board subscribes to.
 * UpdateSelectStatus swaps the background to its "On" variant and enlarges the icon.
 */
using UnityEngine;

public class UIChildTribeItem : MonoBehaviour {
    public delegate void DgtOnChildTribeItemClick(UIChildTribeItem item);

    /// <summary>
    /// Static, so one subscriber list is shared by every item.
    /// </summary>
    public static DgtOnChildTribeItemClick OnChildTribeItemClick;

    public UISprite UISpriteBG;
    public UISprite UISpriteIcon;
    public UIButton UIBtnClick;

    private CroodsLibs.TribeInst m_tribe_inst;
    private string m_base_bg_name;

    public CroodsLibs.TribeInst MyTribe
    {
        get
        {
            return m_tribe_inst;
        }
    }
    void Awake()
    {
        if (UISpriteBG != null)
        {
            // The sprite name set on the prefab is kept as the base so the selected name can be
            // derived from it.
            m_base_bg_name = UISpriteBG.spriteName;
        }
    }

    void OnDestroy()
    {

    }

    public void Create(CroodsLibs.TribeInst tribe_inst)
    {
        m_tribe_inst = tribe_inst;
        if (UISpriteIcon != null)
        {
            UISpriteIcon.spriteName = m_tribe_inst.MasterAvatarInst.MyData.Icon;
        }
    }

    public void OnClickItem()
    {
        if (OnChildTribeItemClick != null)
        {
            OnChildTribeItemClick(this);
        }
    }

    public void UpdateSelectStatus(bool selected)
    {
        // For example, a base name "TabBG" gives "TabBGOn" when selected and stays "TabBG"
        // otherwise.
        string sprite_name = selected ? m_base_bg_name + "On" : m_base_bg_name;
        if (UIBtnClick != null)
        {
            UIBtnClick.normalSprite = sprite_name;
            UISpriteBG.MakePixelPerfect();
        }

        // A selected icon is drawn at 1.2 times normal size.
        float icon_scale = selected ? 1.2f : 1.0f;
        if (UISpriteIcon != null)
        {
            UISpriteIcon.transform.localScale = Vector3.one * icon_scale;
        }
    }
}
