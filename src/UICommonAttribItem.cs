/*
 * Fills one attribute row with a name, an icon, value text and an optional progress bar. When an
 * upgraded value is given, the row shows the current value plus a green delta and a bar covering
 * both. Otherwise it shows the current value, optionally followed by "/max". The two-argument
 * overload only sets the name and ready-made value text.
 */
using UnityEngine;

public class UICommonAttribItem : MonoBehaviour
{
    public UILabel UILabelName;
    public UILabel UILabelValueCur;
    public UILabel UILabelValueMax;
    public UISprite UISpriteIcon;
    public UIProcessBar UIProcessValue;

    public UICommonAttribItem()
    {
    }

    public void Create(string name, string icon, float cur, float max, float up, bool show_max = false, bool is_time = false)
    {
        if (UILabelName != null)
        {
            UILabelName.text = name;
        }

        if (UISpriteIcon != null)
        {
            UISpriteIcon.spriteName = icon;
            UISpriteIcon.MakePixelPerfect();
        }

        // A positive up means there is an upgraded value to compare with the current one.
        if (up > 0)
        {
            string cur_st;
            if (is_time)
            {
                cur_st = Common.GetTimeStringBySeconds(Mathf.CeilToInt(cur));
            }
            else
            {
                cur_st = Mathf.CeilToInt(cur).ToString();
            }
            string up_st;
            // For example, cur 12.4 and up 15 give cur_st "13" and delta ceil(2.6) = 3, shown as
            // "+3".
            int delta = Mathf.CeilToInt(up - cur);
            if (is_time)
            {
                up_st = Common.GetTimeStringBySeconds(delta);
            }
            else
            {
                up_st = delta.ToString();
            }
            if (delta > 0)
            {
                up_st = "+" + up_st;
            }

            string s_cur = string.Empty;
            string s_up = string.Empty;
            // When cur is 0, only the delta shows, without colour; cur 0 and up 5 give "+5".
            if (cur != 0)
            {
                s_cur = cur_st;
                if (delta != 0)
                {
                    // The [60ff60]...[-] pair is NGUI colour markup around the delta.
                    s_up = "[60ff60] " + up_st + "[-]";
                }
            }
            else
            {
                s_up = up_st;
            }

            // With a max label, the current value and the delta go to separate labels; otherwise
            // they are joined in one.
            if (UILabelValueMax != null)
            {
                if (UILabelValueCur != null)
                {
                    UILabelValueCur.text = s_cur;
                }
                UILabelValueMax.text = s_up;
            }
            else if (UILabelValueCur != null)
            {
                UILabelValueCur.text = s_cur + s_up;
            }

            if (UIProcessValue != null)
            {
                // Both fractions are relative to max; for example, cur 30, up 45 and max 60 give
                // 0.5 and 0.75.
                UIProcessValue.UpdateProcess(cur / max, up / max);
            }
        }
        else
        {
            string s_val = Mathf.CeilToInt(cur).ToString();
            // For example, cur 7.2 with max 10 and show_max gives "8/10".
            if (show_max && max > 0)
            {
                s_val += "/" + Mathf.CeilToInt(max).ToString();
            }

            if (UILabelValueMax != null)
            {
                UILabelValueMax.text = s_val;
                if (UILabelValueCur != null)
                {
                    // The max label carries the whole value, so the current label is hidden.
                    UILabelValueCur.gameObject.SetActive(false);
                }
            }
            else if (UILabelValueCur != null)
            {
                UILabelValueCur.text = s_val;
            }

            if (UIProcessValue != null)
            {
                UIProcessValue.UpdateProcess(cur / max, 0);
            }
        }
    }

    public void Create(string name, string cur_st)
    {
        if (UILabelName != null)
        {
            UILabelName.text = name;
        }

        if (UILabelValueCur != null)
        {
            UILabelValueCur.text = cur_st;
        }
    }
}
