using UnityEngine;

/// <summary>
/// Cost line in the building pop menu: the small resource icon and the amount needed.
/// </summary>
public class UINeedResShow : MonoBehaviour
{
    public UISprite UISpriteIcon;
    public UILabel UILabelNums;

    /// <summary>
    /// icon is the small resource sprite, e.g. "MoneyS".
    /// </summary>
    public void Create(string icon, int nums)
    {
        if (UISpriteIcon != null)
        {
            UISpriteIcon.spriteName = icon;
        }
        if (UILabelNums != null)
        {
            UILabelNums.text = nums.ToString();
        }
    }
}
