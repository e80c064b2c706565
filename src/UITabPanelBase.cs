/*
 * Base panel with a column of tab icons and one content panel per tab. Awake makes empty lists for
 * subclasses to fill. Create resets the selection, and CreateFuncList builds an icon for each tab
 * plus a hidden content panel wherever a prefab exists at the same index. Refresh schedules
 * OnSelectFunc for the current tab after 0.2 s. That call activates and refreshes the matching
 * content, tells every icon through OnFuncSelected, and re-stacks the icons. Icons, content panels
 * and prefabs are matched by index.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UITabPanelBase: UIBuilding 
{
	// 访问参数
	public struct FuncMenu
	{
		public int ID;
		public string Name;
		public bool OnRight;
		public int DefaultID;
	}

	// 临时变量
	protected int m_remain_count;

	// 挂接参数
	public GameObject FuncRoot;
	public GameObject ContentRoot;
	public GameObject PrefabFuncIcon;
	public List<GameObject> PrefabFuncContentList;

	// 当前选择的功能索引
	protected int m_sel_func_idx;
	// 功能菜单实例化对象缓存
	protected BetterList<UITabFuncIcon> m_func_obj_list;
	// 功能菜单具体面板实例化对象缓存
	protected BetterList<UITabContentBase> m_func_content_list;

	// 子功能模块列表
	public List<FuncMenu> FuncTabList;

	// 访问属性
	public int RemainCount{get{return m_remain_count;}}
	/// <summary>
	/// Returns the index of the selected tab, not its FuncMenu.ID.
	/// </summary>
	public int CurFuncID{
		get{
			return m_sel_func_idx;
		}
	}
	public FuncMenu CurFunc{
		get{
			// An out-of-range index yields a default FuncMenu with ID 0.
			if(FuncTabList.Count > m_sel_func_idx){
				return FuncTabList[m_sel_func_idx];
			}
			return new FuncMenu();
		}
    }
	public BetterList<UITabFuncIcon> FuncIconList{
		get{
			return m_func_obj_list;
		}
	}

	public delegate void DgtOnFuncSelected(FuncMenu func);
	public DgtOnFuncSelected OnFuncSelected;

	public delegate void DgtOnUITabPanelBaseUpdated(UITabPanelBase owner_ui);
	public static DgtOnUITabPanelBaseUpdated OnUITabPanelBaseUpdated; 

	// public
	protected override void Awake()
	{
		base.Awake();
		FuncTabList = new List<FuncMenu>();
		
		m_func_obj_list = new BetterList<UITabFuncIcon>();
		m_func_content_list = new BetterList<UITabContentBase>();
	}

	public override void Create(Building owner)
	{
		base.Create(owner);
		m_sel_func_idx = 0;
		
		// 创建功能列表
		CreateFuncList();
	}

	private bool m_is_refreshed = false;
	public override void Refresh ()
	{
		base.Refresh ();

		// The flag keeps a second coroutine from starting while one is waiting. It is cleared once
		// the selection has run.
		if(m_is_refreshed == false){
			m_is_refreshed = true;
            
			// 等待气泡显示完后再刷新
			StartCoroutine(WaitToStart(0.2f));
        }
	}

	IEnumerator WaitToStart(float time)
	{
		yield return new WaitForSeconds(time);
		OnSelectFunc(CurFunc);
		m_is_refreshed = false;
	}
	protected void CreateFuncList()
	{
		// 清除之前的对象
		for(int i=0; i<m_func_obj_list.size; i++){
			Destroy(m_func_obj_list[i].gameObject);
		}
		m_func_obj_list.Clear();
		
		// 清除之前的菜单对象
		for(int i=0; i<m_func_content_list.size; i++){
			Destroy(m_func_content_list[i].gameObject);
		}
		m_func_content_list.Clear();
		
		for(int i=0; i<FuncTabList.Count; i++)
		{
			GameObject icon_obj = Common.CreateObject(PrefabFuncIcon, FuncRoot);
			icon_obj.name = "FuncTab_" + i.ToString();
			UITabFuncIcon func_icon = icon_obj.GetComponent<UITabFuncIcon>();
			func_icon.Create(OwnerBuilding, this, FuncTabList[i]);
			
			// 注册按钮点击回调函数
			if(func_icon.UIBtnMsgClick != null){
				// Every icon shares OnClickFuncIcon, which finds the clicked icon through
				// UIButton.current.
				EventDelegate.Add(func_icon.UIBtnMsgClick.onClick, OnClickFuncIcon);
			}
			
			m_func_obj_list.Add(func_icon);
			
			// Tabs beyond the prefab count get no content, so the content list can be shorter than
			// the icon list.
			if(i < PrefabFuncContentList.Count){
				GameObject one_content = PrefabFuncContentList[i];
				
				GameObject item_obj = Common.CreateObject(one_content, ContentRoot);
				UITabContentBase func_content = item_obj.GetComponent<UITabContentBase>();
				func_content.Create(OwnerBuilding, this, FuncTabList[i]);
				
				item_obj.SetActive(false);
				m_func_content_list.Add(func_content);
			}
			
		}
		
		UpdateFuncContentList();

		UpdateFuncIconPos();
	}

	private void UpdateFuncIconPos()
	{
		float x_pos = 0f;
		float y_pos = 0f;
		for(int i=0; i<m_func_obj_list.size; i++)
		{
			UITabFuncIcon func_temp = m_func_obj_list[i];
			
			if(func_temp.Selected == false)
			{
				// Unselected tabs are shifted 10 units left of the selected one.
				x_pos = -10f;
			}
			else
			{
				x_pos = 0f;
			}
			
			if(func_temp.UINumsIcon != null){
				func_temp.UINumsIcon.gameObject.SetActive(func_temp.Selected == false);
			}
			func_temp.transform.localPosition = new Vector3(x_pos, y_pos, 0);
			
			// Each icon goes below the previous one by its sprite height plus 10. For heights 140
			// and 125, the y positions are 0, -150 and -285.
			y_pos -= (func_temp.UISpriteBG.localSize.y + 10);
		}
		
	}

	public void UpdateFuncContentList()
	{
		// 更新剩余未完成数量
		m_remain_count = 0;
		for(int i=0; i<m_func_content_list.size; i++)
		{
			UITabContentBase content = m_func_content_list[i];
			// m_remain_count counts the tabs whose remaining count is positive; it does not add
			// the counts together.
			if(content.RemainCount > 0){
				m_remain_count ++;
			}

			UITabFuncIcon func_temp = m_func_obj_list[i];
			// 更新UI数字
			if(func_temp.UINumsIcon != null){
				func_temp.UINumsIcon.UpdateNums(content.RemainCount);
			}
		}	

		if(OnUITabPanelBaseUpdated != null){
			OnUITabPanelBaseUpdated(this);
		}
	}

	public void OnClickFuncIcon()
	{
		GameObject click_obj = UIButton.current.gameObject;
		UITabFuncIcon func_icon = click_obj.GetComponent<UITabFuncIcon>();
		OnSelectFunc(func_icon.MyFunc);
	}

	// 当前选中的面板内容
	private UITabContentBase m_cur_content;
	public UITabContentBase CurContent{
		get{
			return m_cur_content;
		}
	}

	// 查找
	protected FuncMenu FindFuncByID(int func_id)
	{
		for(int i=0; i<FuncTabList.Count; i++)
		{
			if(FuncTabList[i].ID == func_id){
				return FuncTabList[i];
			}
		}
		// No match returns a default FuncMenu, which OnSelectFunc will not find in the list.
		return new FuncMenu();
	}

	protected virtual void OnSelectFunc(FuncMenu func)
	{
		// IndexOf compares the struct field by field, so the entry must equal a list entry
		// exactly. Otherwise the result is -1 and nothing changes.
		int func_idx = FuncTabList.IndexOf(func);

		if(func_idx >= 0)
		{
			m_sel_func_idx = func_idx;

			// 更新菜单面板
            for (int i = 0; i < m_func_content_list.size; i++)
            {
                UITabContentBase content = m_func_content_list[i];
				if(content != null)
				{
					if(i == func_idx)
					{
						// 显示当前新菜单
						m_cur_content = content;
						// The content is re-created and refreshed on every selection, before it is
						// activated.
						m_cur_content.Create(OwnerBuilding);
						m_cur_content.Refresh();
						content.gameObject.SetActive(true);
						if(OnFuncSelected != null){
							OnFuncSelected(func);
						}
					}
					else
					{
						if(content.gameObject.activeSelf){
							content.gameObject.SetActive(false);
						}
					}
				}
            }
			
			// 选中的子功能切换到最前显示
			UpdateFuncIconPos();
		}
	}

	public override void CloseUI ()
	{
		// Every content panel is closed before the panel itself.
		for(int i=0; i<m_func_content_list.size; i++){
			m_func_content_list[i].CloseUI();
		}
		base.CloseUI ();
	}
}
