/*
 * Holds inspector references to an icon sprite and a clickable button.
 */
using UnityEngine;

public class UISeaStuff : MonoBehaviour
{
    public UISprite UISpriteIcon;
    public UIButton UIBtnClick;
}
