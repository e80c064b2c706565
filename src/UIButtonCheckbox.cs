/*
 * Flips Checked on each click and swaps the background between CheckedSpriteName and the base
 * sprite recorded by UIButtonBase.Awake.
 */
using UnityEngine;

public class UIButtonCheckbox : UIButtonBase
{
    public string CheckedSpriteName;
    public bool Checked;

    public override void OnClick()
    {
        base.OnClick();

        Checked = !Checked;
        if (Checked)
        {
            UISpriteBG.spriteName = CheckedSpriteName;
        }
        else
        {
            UISpriteBG.spriteName = m_sprite_name;
        }
    }
}
