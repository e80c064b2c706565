/*
 * Base for a tab's content panel. It keeps the tab's menu entry, its owning tab panel, and a
 * remaining count that the panel reads for its badges. Awake and OnDestroy are empty, so a
 * subclass's base.Awake stops here and does not reach UIBuilding's.
 */
using UnityEngine;

public class UITabContentBase : UIBuilding 
{
	// 属性
	protected int m_func_id;
	protected UITabPanelBase m_owner_tabs;
	// 访问属性
	public UITabPanelBase.FuncMenu MyFunc;
	protected int m_remain_count;
	// 访问属性
	public int RemainCount{get{return m_remain_count;}}

	// 初始化完成后才可以调用的函数
	public virtual void Create(Building owner, UITabPanelBase owner_tabs, UITabPanelBase.FuncMenu func)
	{
		Create(owner);
		MyFunc = func;
		m_owner_tabs = owner_tabs;
		// The count starts at zero, and subclasses may raise it.
		m_remain_count = 0;
	}

	protected override void Awake ()
	{
	}
	protected override void OnDestroy ()
	{
	}
}
