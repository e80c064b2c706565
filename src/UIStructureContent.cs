/*
 * Builds and lays out a vertical list of building icons for one structure tab. Create records the
 * tab's function ID. Start walks BuildingDB and, for each building whose type matches a recorded
 * ID and that has a ProductDB entry, creates one UIStructureIcon, then sorts the icons by
 * ascending home grade. Refresh returns the panel to its starting position and calls
 * UpdateBuildingList. That method shows every unlocked icon plus the icons at the next locked
 * grade, and hides the rest.
 */
using UnityEngine;
using System.Collections.Generic;

using CroodsLibs;
using static CroodsLibs.LocalData;

public class UIStructureContent : UITabContentBase {

	//挂接参数
	public GameObject ItemRoot;
	public GameObject PrefabItem;

	// 缓存数据
	private BetterList<UIStructureIcon> m_cur_icon_list;
	private BetterList<ProductData> m_product_data_list;
	[HideInInspector] public UIStructureList OwnerUIStructureList;
	private BetterList<int> m_func_id_list;
	private UIDrawCall.Clipping StartClipping;
	private Vector3 StartPos;
	protected override void Awake()
	{
		base.Awake();
		m_cur_icon_list = new BetterList<UIStructureIcon>();
		m_product_data_list = new BetterList<ProductData>();
		m_func_id_list = new BetterList<int>();
		// Soft clipping is set here, and the panel's starting local position is saved so Refresh
		// can put the panel back there.
		UIPanelBG.clipping=UIDrawCall.Clipping.SoftClip;
		StartPos = UIPanelBG.gameObject.transform.localPosition;


	}
	public override void Create(Building owner, UITabPanelBase owner_tabs, UITabPanelBase.FuncMenu func)
	{
		base.Create(owner, owner_tabs, func);
		OwnerUIStructureList = owner_tabs as UIStructureList;
		// Start compares these IDs with each building's (int)MyType, so a tab's ID must be the
		// BuildingType value, as UIStructureList sets it.
		m_func_id_list.Add(func.ID);
		if(func.ID==103){

			MyFuncType=UIFuncType.StructureHouse;

		}else if(func.ID==105){
			
			MyFuncType=UIFuncType.StructureProducion;
			
		}else if(func.ID==106){

			MyFuncType=UIFuncType.StructureFactory;

		}
	}
	protected override void Start()
	{
        base.Start();

		// 清除所有数据
		for(int i=0; i<m_cur_icon_list.size; i++){
			// Removes icons from any earlier build so the list is not doubled.
			Destroy(m_cur_icon_list[i].gameObject);
		}
		m_cur_icon_list.Clear();

		// 依次读取所有数据
		foreach (KeyValuePair<int, BuildingData> pair in LocalDataManager.Instance.DataBank.BuildingDB)
		{
			int building_id = pair.Value.ID;
			if(m_func_id_list.Contains((int)pair.Value.MyType) 
			   && LocalDataManager.Instance.DataBank.ProductDB.ContainsKey(building_id))
			{
				ProductData product_data = LocalDataManager.Instance.DataBank.ProductDB[building_id];
				m_product_data_list.Add(product_data);

				// The icon gets ProductID as its building ID and uses it as the key into both
				// BuildingDB and ProductDB.
				CreateItem(product_data.ProductID);
			}
		}
		m_cur_icon_list.Sort (CompareGrade);
	}

	public override void Refresh ()
	{
		base.Refresh ();
		if(StartClipping!=UIDrawCall.Clipping.None){
			UIPanelBG.gameObject.transform.localPosition=StartPos;
		}
		UpdateBuildingList();
	}

	private int CompareGrade(UIStructureIcon a0, UIStructureIcon a1)
	{
		int ret = a0.HomeGrade.CompareTo(a1.HomeGrade);
		return ret;
	}

	/// <summary>
	/// Depends on the ascending grade order from Start. Example with home grade 2 and icon grades
	/// 1, 2, 3, 3, 5: the icons at 1 and 2 are shown. The first 3 is shown and lowers the limit to
	/// 3, so the second 3 is also shown and 5 is hidden.
	/// </summary>
	private void UpdateBuildingList()
	{
		int home_grade = WorldManager.Instance.MyHome.MyInst.Grade;
		int min_lock_grade = 100;
		int shown_num = 0;
		float item_size = 220f;

		for(int i=0; i<m_cur_icon_list.size; i++)
		{
			UIStructureIcon building_item = m_cur_icon_list[i];
			int building_id = building_item.BuildingID;
			
			if(building_item.HomeGrade <= min_lock_grade)
			{
				building_item.SetVisible(true);
				building_item.UpdateStatus(OwnerBuilding);
				// Icons stack down from y = -160 in 220-unit steps: -160, -380, -600 and so on.
				building_item.gameObject.transform.localPosition = new Vector3(0, -50-item_size/2 - shown_num * item_size, 0);
				shown_num ++;

				// Only the first grade above the home grade becomes the limit. Later icons at that
				// same grade still pass the <= test.
				if(building_item.HomeGrade > home_grade && building_item.HomeGrade < min_lock_grade){
					min_lock_grade = building_item.HomeGrade;
				}
			}
			else
			{
				building_item.SetVisible(false);
			}
		}
	}

	private UIStructureIcon CreateItem(int building_id)
	{
		GameObject item_obj = Common.CreateObject(PrefabItem, ItemRoot);
		item_obj.name = "Structure_" + building_id.ToString();
		UIStructureIcon item_part = item_obj.GetComponent<UIStructureIcon>();
		if(item_part != null)
		{
			item_part.Create(OwnerBuilding, this, building_id);
			m_cur_icon_list.Add(item_part);
		}
		return item_part;
	}    	
}
