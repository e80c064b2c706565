/*
 * Sizes a connecting message box so its background fits the tips text.
 */
using UnityEngine;

public class ConnectingDlg : MonoBehaviour {

    public UILabel UILabelTips;
    public UISprite UISpriteBG;

    public void Create(string tips)
    {
        // The background is the label width plus 100; with no label it falls back to 220, giving
        // 320.
        int real_width = 220;
        if (UILabelTips != null)
        {
            if (!string.IsNullOrEmpty(tips))
            {
                UILabelTips.text = tips;
            }
            real_width = UILabelTips.width;
        }
        if (UISpriteBG != null)
        {
            UISpriteBG.width = real_width + 100;
        }
    }
}
