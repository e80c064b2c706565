/*
 * Displays one attribute row: a title, a value and an optional bonus. The four-argument Create
 * only stores values and lets Start lay the labels out in a row. The five-argument Create fills
 * the icon, title and rounded value immediately and leaves Start idle.
 */
using UnityEngine;
using static CroodsLibs.LocalData;

public class UIAvatarAttribItem : MonoBehaviour
{
    public UILabel UILabelValue;
    public UILabel UILabelValueUp;
    public UISprite UISpriteIcon;
    public UILabel LableAttribTitle;

    private CroodsLibs.AvatarInst m_avatar_inst;
    private CroodsLibs.LocalData.AttribType m_attrib_type;
    private bool m_is_home;
    private float m_cur_value;
    private float m_up_value;

    /// <summary>
    /// Must run before Start, which does the layout only when this overload has set m_is_home.
    /// </summary>
    public void Create(CroodsLibs.AvatarInst avatar_inst, CroodsLibs.LocalData.AttribType atype, float cur_value, float up_value)
    {
        m_is_home = true;
        m_attrib_type = atype;
        m_cur_value = cur_value;
        m_up_value = up_value;
    }

    void Start()
    {
        if (m_is_home)
        {
            // Running x offset. Labels are placed after the title with gaps of 10 and 5, so a
            // 60-wide title and a 30-wide value put the value at 70 and the bonus at 105.
            int below_width = 0;
            if (LableAttribTitle != null)
            {
                LableAttribTitle.text = Localization.Get(m_attrib_type.ToString());
                below_width = LableAttribTitle.width;
            }


            if (UILabelValue != null)
            {
                // Values of -1 or less hide the value label.
                if (m_cur_value > -1)
                {
                    below_width += 10;
                    UILabelValue.text = m_cur_value.ToString();
                    UILabelValue.transform.localPosition = new Vector3(below_width, 0, 0);
                    below_width += UILabelValue.width;
                }
                else
                {
                    UILabelValue.gameObject.SetActive(false);
                }
            }

            if (UILabelValueUp != null)
            {
                // Only a positive bonus is shown, prefixed with a plus sign.
                if (m_up_value > 0)
                {
                    below_width += 5;
                    UILabelValueUp.text = "+" + m_up_value.ToString();
                    UILabelValueUp.transform.localPosition = new Vector3(below_width, 0, 0);
                }
                else
                {
                    UILabelValueUp.gameObject.SetActive(false);
                }
            }
        }
    }

    public void Create(CroodsLibs.LocalData.AttribType atype, float value, Color font_color, bool plus, bool show_title)
    {
        if (UISpriteIcon != null)
        {
            // The icon sprite name is "Property" followed by the attribute's enum name.
            UISpriteIcon.spriteName = "Property" + atype.ToString();
        }

        if (LableAttribTitle != null)
        {
            if (show_title)
            {
                LableAttribTitle.text = Localization.Get(atype.ToString());  
            }
            else
            {
                LableAttribTitle.gameObject.SetActive(false);       
            }
        }


        if (UILabelValue != null)
        {
            // Rounded up: 12.2 shows as "13", or as "+13" when plus is set.
            string slabel = Mathf.CeilToInt(value).ToString();
            if (plus)
            {
                slabel = "+" + slabel;
            }
            UILabelValue.text = slabel;
            UILabelValue.color = font_color;
        }
    }
}
