/*
 * Holds background and icon sprites; its Create method does nothing.
 */
using UnityEngine;
using CroodsLibs;

public class UIPopAvatarIcon : MonoBehaviour {
	public UISprite UISpriteBG;
	public UISprite UISpriteIcon;


	public void Create(Avatar owner, OrderInst order_inst)
	{
	}
}
