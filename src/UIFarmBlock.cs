/*
 * Provides the three popups that FarmBlock.ShowUI opens over a plot. The growth view has a
 * progress bar and a pay-to-finish button. The menu lists seeds or a gather item, or a lock notice
 * when the tribe grade is too low. The weeds view shows the clearing cost. Each popup keeps its
 * plot in OwnerFarm and calls back into it for actions.
 */
using UnityEngine;
using System.Collections.Generic;
using CroodsLibs;

public class UIFarmBlockInGrowth : UIGameBehavier
{
	public delegate void DgtOnUIFarmInGrowthOpened(UIFarmBlockInGrowth ownerui);
	public static DgtOnUIFarmInGrowthOpened OnUIFarmInGrowthOpened;
	public GameObject PrefabProcessItem;
	public GameObject ProcessRoot;
	public UIButton UIBtnFinish;
	public UILabel UILableFinish;
	[HideInInspector]
	public FarmBlock OwnerFarm;
	UIProcessBar m_process_bar;
	
	public void Create(FarmBlock owner)
	{
		base.Create(owner);
		OwnerFarm = owner;
		if (UIBtnFinish != null && OwnerFarm.ProductID > 0)
		{
			// The finish price is computed from the full growing time, not the remaining time.
			UILableFinish.text = CommonManager.Instance.ConvertTimeToDiamond(OwnerFarm.MaxGrowingTime).ToString();
			EventDelegate.Add(UIBtnFinish.onClick, OnClickFinish);
		}
		if (PrefabProcessItem != null && Owner != null && OwnerFarm.MyInst != null)
		{
			GameObject curprocessobj = Common.CreateObject(PrefabProcessItem, ProcessRoot);
			m_process_bar = curprocessobj.GetComponent<UIProcessBar>();
			// The bar gets the total time once here; Update then feeds it the elapsed seconds
			// every frame while a product is set.
			m_process_bar.SetTotalTime(OwnerFarm.MaxGrowingTime);
		}
	}
	
	protected override void Start()
	{
		base.Start();
		if (OnUIFarmInGrowthOpened != null)
		{
			OnUIFarmInGrowthOpened(this);
		}
	}
	
	protected override void Update ()
	{
		base.Update ();
		if (m_process_bar != null && Owner != null && OwnerFarm.ProductID > 0)
		{
			m_process_bar.UpdateProcessByTime(OwnerFarm.CurGrowingTime);
		}
	}
	
	public void OnClickFinish()
	{
		if (OwnerFarm.ProductID > 0 && OwnerFarm.FinishGrowthImmediately())
		{
			GameObject.Destroy(gameObject);
		}
	}
}

public class UIFarmBlockMenu : UIGameBehavier {
	public GameObject ItemRoot;
	public GameObject PrefabUIFarmProductItem;
	public GameObject PrefabUIFarmGatherItem;
	public GameObject PrefabLockItem;
	[HideInInspector]
	public FarmBlock OwnerFarm;
	public void Create(FarmBlock owner, FarmBlock.MenuType mtype) {
		Create (owner);
		OwnerFarm = owner;
		LocalData.BuildingData building = LocalDataManager.Instance.DataBank.BuildingDB[Owner.ProtoID];
		// A building above the tribe's home grade shows only a lock item, labelled with the
		// building's HomeGrade.
		if (building.TribeGrade > AccountInfo.MyTribe.GetHomeGrade()) {
			GameObject unlock_obj = Common.CreateObject(PrefabLockItem, ItemRoot);
			unlock_obj.GetComponent<UILockItem>().Create(Localization.Get("Farm"), building.HomeGrade);
		} else if (mtype == FarmBlock.MenuType.Seed && PrefabUIFarmProductItem != null)
		{
			float item_width = 110;
			// Items are 110 apart and start at −110, giving x = −110, 0 and 110 for i = 0, 1 and
			// 2, then 220 and up. Every item with i % 3 other than 1 is lowered by 35.
			float xoffset = -item_width*3/2 + item_width/2;
			int i=0;
			foreach(KeyValuePair<int, LocalData.ProductData> product in LocalDataManager.Instance.DataBank.ProductDB)
			{
				LocalData.ProductData pdata = product.Value;
				if (pdata.MyType == building.MyProductType)
				{
					GameObject cur_item = null;
					// A product above the home grade still takes a slot in the row, shown as a
					// lock.
					if (AccountInfo.MyTribe.GetHomeGrade() >= pdata.BuildingGrade) {
						cur_item = Common.CreateObject(PrefabUIFarmProductItem, ItemRoot);
						cur_item.GetComponent<UIFarmProductItem>().Create(OwnerFarm, base.gameObject, pdata.ProductID);
						cur_item.name = "Product_" + pdata.ProductID.ToString();
					} else {
						cur_item = Common.CreateObject(PrefabLockItem, ItemRoot);
						cur_item.GetComponent<UILockItem>().Create(Localization.Get("Home"), pdata.BuildingGrade);
					}
					float ypos = 0;
					if(i%3  != 1)
					{
						ypos = -35;
					}
					cur_item.transform.localPosition += new Vector3(xoffset + item_width*i, ypos, 0);
					i++;
				}
			}
			MyFuncType = LocalData.UIFuncType.FarmSeed;
		}
		else if (mtype == FarmBlock.MenuType.Gather && PrefabUIFarmGatherItem != null)
		{
			GameObject cur_gather = Common.CreateObject(PrefabUIFarmGatherItem, ItemRoot);
			cur_gather.GetComponent<UIFarmItem>().Create(OwnerFarm, base.gameObject);
			MyFuncType = LocalData.UIFuncType.FarmGather;
		}
	}
}

public class UIFarmBlockWeeds : UIGameBehavier
{
	public UILabel UILabelDiamonds;
	[HideInInspector]
	public FarmBlock OwnerFarm;
	
	public void Create(FarmBlock owner)
	{
		base.Create(owner);
		OwnerFarm = owner;
		if(UILabelDiamonds != null)
		{
			UILabelDiamonds.text = OwnerFarm.MyInst.GetWeedsMoney().ToString();
		}
	}

	public void OnClickWeeds()
	{
		// Weeding from this popup spends resources, and the popup closes whether or not the
		// weeding succeeded.
		OwnerFarm.TryWeeds(true);
		CloseUI();
	}
	
	public override void CloseUI ()
	{
		GameObject.Destroy(gameObject);
	}
}
