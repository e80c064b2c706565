/*
 * Marks a selectable avatar entry; on Awake it gathers every child tweener in group 0, disables it
 * and keeps it in m_tw_obj_list.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIAvatarSelectorItem : UIAvatarItem 
{
	public UIButtonMessage UIBtnMsgIcon;
	public UISprite UISpriteSelector;
	
	[HideInInspector]
	public UIAvatarSelector OwnerUISelector;
	[HideInInspector]
	public bool Selected = false;
	
	public bool MultiSelect = false;
	
	List<UITweener> m_tw_obj_list;
	
	protected override void Awake()
	{
		base.Awake();
		
		m_tw_obj_list = new List<UITweener>();
		UITweener[] p_tws = this.GetComponentsInChildren<UITweener>( );
		foreach(UITweener tween in p_tws )
		{
			// Tweeners in other groups keep their enabled state.
			if(tween.tweenGroup == 0)
			{
				tween.enabled = false;
				m_tw_obj_list.Add(tween);
			}
		}
	}
}
