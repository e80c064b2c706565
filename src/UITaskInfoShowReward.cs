/*
 * Switches a reward row's two backgrounds and its localized label between the "received" and "not
 * received" looks.
 */
using UnityEngine;

public class UITaskInfoShowReward : MonoBehaviour
{
    public UISprite ItemBg;
    public UISprite Bg;
    public UILabel Text;

    public void GetedCurStar(bool IsGet)
    {
        if(IsGet)
        {
            Bg.spriteName = "BgBlock15";
            Text.text = Localization.Get("HasGet");
            ItemBg.spriteName = "BgBlock4";
        }
        else
        {
            Bg.spriteName = "BgBlock14";  
            Text.text = Localization.Get("HasNotGet");
            // The label turns green only in the not-received state. The received branch leaves the
            // colour as it was.
            Text.color = new Color(0f,0.6f,0f);
            ItemBg.spriteName = "BgBlock4On";
        }
    }
}
