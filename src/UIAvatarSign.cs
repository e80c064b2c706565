/*
 * Forwards a click on this sign to its owner avatar's OnClick.
 */
using UnityEngine;

public class UIAvatarSign : MonoBehaviour 
{
	public Avatar OwnerAvatar;
	
	public void Create(Avatar owner)
	{
		OwnerAvatar = owner;
	}
	
	void OnClick()
	{
		OwnerAvatar.OnClick();
	}
}
