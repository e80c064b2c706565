/*
 * Passes this object's press and release events to OnHeroLRPress, if it is set.
 */
using UnityEngine;

public class UIHeroTouchCtl : MonoBehaviour {

    public delegate void DgtOnHeroLeftOrRightPress(bool pressed);
    public DgtOnHeroLeftOrRightPress OnHeroLRPress;

    private void OnPress(bool isPressed)
    {
        if (OnHeroLRPress != null)
        {
            OnHeroLRPress(isPressed);
        }
    }

}
