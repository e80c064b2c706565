/*
 * Builds the tribe-upgrade panel from the player's current tribe grade. Start creates the two
 * object lists and then calls UpdateStatues, so UpdateStatues must not run before Start.
 * UpdateStatues updates the grade label, stores the grade and rebuilds the row of building icons
 * for that grade. Each rebuild deactivates the previous icons and forgets them rather than
 * destroying them.
 */
using UnityEngine;
using CroodsLibs;
using System;
using System.Collections.Generic;
using static CroodsLibs.LocalData;

public class UITribeUpgraded : UIBuilding
{
    public UILabel UILabelTitle;
    public UILabel UILabelGrade;
	public GameObject BuildingRoot;
	public GameObject	ProductRoot;
	public GameObject	PrefabBuildingItem;
	public GameObject	PrefabProductItem;
    public UIButtonBase UIBtnConfirm;

	int					m_grade;
	List<GameObject>	m_cur_building_obj_list;
	List<GameObject>	m_cur_product_obj_list;
	
	protected override void Awake()
	{
		base.Awake();

        DragController.OnDragControlClick += OnDragControlClick;
		
		if ( UIBtnConfirm != null )
		{
			UIBtnConfirm.UIBtnMsgClick.target = this.gameObject;
			UIBtnConfirm.UIBtnMsgClick.functionName = "OnClickBtnClose";
		}

        MyFuncType = UIFuncType.TribeUpgrade;
	 }
	 
	protected override void Start () 
	{
		base.Start();
		
		m_cur_building_obj_list = new List<GameObject>();
		m_cur_product_obj_list = new List<GameObject>();
		
		UpdateStatues();
	}

	public void UpdateStatues()
	{
        if (UILabelGrade != null)
        {
            UILabelGrade.text = AccountInfo.MyTribe.Grade.ToString() + Localization.Get("Grade");
        }
		
		m_grade = AccountInfo.MyTribe.Grade;
		
		UpdateBuildingList();
	}

	
	protected override void OnDestroy()
	{
        base.OnDestroy();

        DragController.OnDragControlClick -= OnDragControlClick;
	}

	void UpdateBuildingList()
	{
		// 去除旧的
		for (int i = 0; i < m_cur_building_obj_list.Count; ++i)
		{
			// Old icons are only hidden; clearing the list drops the references, so they stay in
			// the hierarchy as inactive objects.
			m_cur_building_obj_list[i].SetActive(false);
		}
		m_cur_building_obj_list.Clear();

		List<TribeBuildingCountGrowthData> list = LocalDataManager.Instance.DataBank.GetBuildingByTribeGrade(m_grade);
		if (list.Count > 0 )
		{
			List<int> building_id_list = new List<int>();
			for (int i = 0; i < list.Count; ++i)
			{
				TribeBuildingCountGrowthData data = list[i];
				// Only buildings whose count at this grade is exactly 1 get an icon; entries with
				// any other count are left out.
				if (data.BuildingCount == 1 )
				{
					building_id_list.Add(data.BuildingID);
				}
			}
			
			float iconwidth = 180;
			// Starts half the row's width to the left. With 3 buildings, startx = -(180*3)/2 =
			// -270, so icons land at x = -270, -90 and 90. With none, the loop below creates
			// nothing.
			float startx = -(iconwidth * building_id_list.Count)/2;
			
			for (int i = 0; i < building_id_list.Count; ++i)
			{
				GameObject obj = Common.CreateObject(PrefabBuildingItem, BuildingRoot);
				UIStructureIcon icon = obj.GetComponent<UIStructureIcon>();
				icon.Create(this.OwnerBuilding, this, building_id_list[i]);
				obj.transform.localPosition = new Vector3(startx + iconwidth * i, 0, 0);
				
				m_cur_building_obj_list.Add(obj);
			}
		}
	}

	void UpdateProductList()
	{
		// 去除旧的
		for (int i = 0; i < m_cur_product_obj_list.Count; ++i)
		{
			m_cur_product_obj_list[i].SetActive(false);
		}
		m_cur_product_obj_list.Clear();
	
		int city_grade = 1;
		if ( WorldManager.Instance.MyHome != null )
		{
			city_grade = WorldManager.Instance.MyHome.MyInst.Grade;
		}
	}
}
