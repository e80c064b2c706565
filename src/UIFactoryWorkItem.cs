/*
 * Shows one production queue slot: the product icon and count, plus, for the slot in production, a
 * progress bar driven by the building's elapsed time. UIFactory creates it with a slot, calls
 * UpdateStatus when the queue changes, and destroys it when the slot leaves the queue. Its buttons
 * reduce the slot or finish production at once.
 */
using UnityEngine;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class UIFactoryWorkItem : UIBuildingItem
{
	[HideInInspector]
	public BuildingFactory OwnerBuildingFactory;

	public UIButton UIBtnFinish;

	public GameObject PrefabProcessItem;
	
	public GameObject ProcessRoot;
	
	public UILabel UILabelCount;

	public StorageInst MyProduceSlot;

	public int ProductID = 0;

	protected UIProcessBar m_process_bar;

	private float m_cur_tick_time = 0;

	public virtual void Create(Building owner, UIBuilding owner_ui, StorageInst slot)
	{
		Create(owner, owner_ui, slot.ProductID);

		this.MyProduceSlot = slot;
		ProductID = slot.ProductID;

		// Null if the owner is not a BuildingFactory.
		OwnerBuildingFactory = this.OwnerBuilding as BuildingFactory;

		m_cur_tick_time = 0;

		UpdateStatus();
	}

	public void UpdataSlot(StorageInst slot)
	{
		this.MyProduceSlot = slot;
		ProductID = slot.ProductID;

		UpdateStatus();
	}

	protected virtual ProductData GetProductDataByID(int prod_id)
	{
		ProductData pdata = null;
		
		if(LocalDataManager.Instance.DataBank.ProductDB.ContainsKey(prod_id))
		{
			pdata = LocalDataManager.Instance.DataBank.ProductDB[prod_id];
		}
		
		return pdata;
	}

	public void UpdateStatus()
	{
		if(OwnerBuilding == null)
		{
			return;
		}

		ProductData pdata = GetProductDataByID(MyProduceSlot.ProductID);
		if(pdata != null)
		{
			if(UISpriteIcon != null)
			{
				UISpriteIcon.spriteName = pdata.Icon;
			}
			
			if(this.UILabelCount != null)
			{
				UILabelCount.text = "x" + MyProduceSlot.Count;
			}
			
			if(MyProduceSlot.IsProducing)
			{
				// The bar is created once, the first time the slot is seen producing. Its total
				// time is reset from the building's production time on every status update.
				if(PrefabProcessItem != null && m_process_bar == null)
				{
					GameObject process_obj = Common.CreateObject(PrefabProcessItem, this.ProcessRoot);
					m_process_bar = process_obj.GetComponent<UIProcessBar>();
					m_process_bar.SetWidth(200, false);
				}
				
				if(m_process_bar != null)
				{
					m_process_bar.SetTotalTime(this.OwnerBuilding.MyInst.ProduceTime);
				}
			}
			else
			{
				if(this.UIBtnFinish != null)
				{
					this.UIBtnFinish.gameObject.SetActive(false);
				}
			}
		}
		else
		{
			// A product ID missing from the table shows the slot as empty.
			if(UILabelName != null)
			{
				UILabelName.text = Localization.Get("Empty");
			}
			
			if(this.UIBtnFinish != null)
			{
				this.UIBtnFinish.gameObject.SetActive(false);
			}
			
			if(UISpriteIcon != null)
			{
				UISpriteIcon.gameObject.SetActive(false);
			}
			
			if(this.UILabelCount != null)
			{
				UILabelCount.text = string.Empty;
			}
		}
	}
	
	protected override void Update()
	{
		base.Update();
		
		if(this.OwnerBuilding == null)
		{
			return;
		}
		
		m_cur_tick_time += Time.deltaTime;

		// Progress refreshes about twenty times a second, and only while the building has a
		// product in production.
		if(m_cur_tick_time > 0.05f)
		{
			if(m_process_bar != null && OwnerBuilding != null && OwnerBuilding.ProductID > 0)
			{
				m_process_bar.UpdateProcessByTime(OwnerBuilding.CurProduceTime);
			}

			m_cur_tick_time = 0;
		}
	}

	public void OnClickMinus()
	{
		this.OwnerBuildingFactory.ReduceItemInProduceQueue(this.MyProduceSlot, true);
	}

	public void OnClickFinish()
	{
		// Does nothing while the building has no product in production.
		if(OwnerBuilding.ProductID > 0)
		{
			OwnerBuildingFactory.FinishProduceImmediately();
		}
	}
}
