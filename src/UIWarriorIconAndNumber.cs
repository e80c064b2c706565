/*
 * Fills a small warrior badge. A negative number hides the number label while zero is still shown,
 * the icon name is applied as given, and the background is green when is_my is set and red
 * otherwise.
 */
using UnityEngine;

public class UIWarriorIconAndNumber : MonoBehaviour
{
    public UILabel LabelNumber;
    public UISprite SpriteIcon;
    public UISprite SpriteBG;

    public void Create(int num, string icon, bool is_my)
    {
        if (LabelNumber != null)
        {
            if (num < 0)
            {
                LabelNumber.gameObject.SetActive(false);
            }
            else
            {
                LabelNumber.text = num.ToString();
            }
        }

        if (SpriteIcon != null)
        {
            SpriteIcon.spriteName = icon;
        }

        if (SpriteBG != null)
        {
            SpriteBG.spriteName = is_my ? "IconBGSmallGreen" : "IconBGSmallRed";
        }
    }
}
