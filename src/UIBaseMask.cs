/*
 * Forwards the OnClick event this object receives to OnClickMask, if one is set.
 */
using UnityEngine;

public class UIBaseMask : MonoBehaviour {

	public delegate void DgtOnClickMask();
	public DgtOnClickMask OnClickMask;

	void OnClick()
	{
		if (OnClickMask != null)
		{
			OnClickMask();
		}
	}
}
