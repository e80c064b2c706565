/*
 * Shows one property row: icon, title, values and a segmented progress bar. In upgrade mode the
 * value label shows the maximum and a "+N" gain; otherwise the second label shows current over
 * maximum. The bar gets a green segment for the current value and, when there is a gain, a yellow
 * one, both scaled against a base chosen from the maximum and the gain.
 */
using UnityEngine;

public class UIPropertyItem : MonoBehaviour
{
    public UILabel UILabelTitle;
    public UILabel UILabelValue;
    public UILabel UILabelUpValue;
    public UISprite UISpriteIcon;
    public UISprite UISpriteBg;
    public ProgressBarAddValue MyPregress;


    public void Create(PropertyData pdata, bool IsUpgrade)
    {
        if(UISpriteIcon!=null && !string.IsNullOrEmpty(pdata.Icon))
        {
            UISpriteIcon.spriteName = pdata.Icon;
        }

        // title
        if (UILabelTitle != null)
            UILabelTitle.text = pdata.Title;

        //value
        if(IsUpgrade)
        {
            if (UILabelValue != null)
                UILabelValue.text = pdata.MaxValue.ToString();
            int UpValue = pdata.UpValue;
            if (UpValue < 0) UpValue = 0;
            if (UILabelUpValue != null && pdata.UpValue > 0)
                UILabelUpValue.text = "+" + UpValue.ToString();
        }
        else
        {
            if (UILabelValue != null)
                UILabelValue.text = "";
            if (UILabelUpValue != null)
                UILabelUpValue.text = pdata.CurValue.ToString() + "/" + pdata.MaxValue.ToString();
        }

        //bar
        if (MyPregress != null)
        {
            if (pdata.CurValue < 0)
                pdata.CurValue = 0;
            BetterList<float> list = new BetterList<float>();
            BetterList<string> colorlist = new BetterList<string>();
            float baseValue = 0;
            
            // Base rules: with no maximum, current plus gain is used, or 10 when both are zero, so
            // the division below never uses zero; otherwise the larger of the maximum and the gain
            // is used.
            if (pdata.MaxValue <= 0)
            {
                if (pdata.CurValue > 0 || pdata.UpValue > 0)
                {
                    baseValue = pdata.CurValue + pdata.UpValue;
                }
                else
                {
                    baseValue = 10;
                }
            }
            else if (pdata.UpValue == 0)
            {
                baseValue = pdata.MaxValue;
            }
            else if (pdata.UpValue >= pdata.MaxValue)
            {
                baseValue = pdata.UpValue;
            }
            else
            {
                baseValue = pdata.MaxValue;
            }

            list.Add(pdata.CurValue / baseValue);
            colorlist.Add("ProgressGreen");
            if (pdata.UpValue>0)
            {
                // Example: maximum 10, current 4 and gain 5 give a base of 10, a green fraction of
                // 0.4 and a yellow fraction of (5 + 10) / 10 = 1.5.
                list.Add((pdata.UpValue + baseValue) / baseValue);
                colorlist.Add("ProgressYellow");
            }



            MyPregress.Create(colorlist, list, 20, UISpriteBg.width - 4);
        }
    }
}
