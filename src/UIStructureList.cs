/*
 * A tab panel for structures. Awake makes one tab each for House, Production and Factory, using
 * the type's integer as the tab ID and its localized name as the label. Every tab is paired with
 * the same content prefab.
 */
using UnityEngine;
using System;

using static CroodsLibs.LocalData;

public class UIStructureList : UITabPanelBase 
{
	public UISprite UISpriteBG;
	public GameObject PrefabStructureContent;
	protected override void Awake()
	{
		base.Awake();
		WorldManager.OnCreateBuilding += OnBuildingCreated; 
		
		FuncTabList.Clear();
		foreach(BuildingType one_type in Enum.GetValues(typeof(BuildingType)))
		{
			if(one_type == BuildingType.House || one_type == BuildingType.Production || one_type == BuildingType.Factory)
			{
				int func_id = (int)one_type;
				FuncMenu new_fun = new FuncMenu();
				new_fun.ID = func_id;
				new_fun.Name = Localization.Get(one_type.ToString());
				new_fun.OnRight = true;
				FuncTabList.Add(new_fun);
				
				// The content prefab is added at the same index as its tab, because CreateFuncList
				// pairs them by index.
				PrefabFuncContentList.Add(PrefabStructureContent);
			}
		}
	}
	protected override void OnDestroy ()
	{
		base.OnDestroy ();
		WorldManager.OnCreateBuilding -= OnBuildingCreated;
	}
	
	private void OnBuildingCreated(Building building)
	{
	}
}
