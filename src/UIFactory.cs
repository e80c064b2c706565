/*
 * Drives a factory building's panel. It lists the products the building can make, shows the
 * production queue as work items and empty slots, and keeps the storage, queue count, remaining
 * time and instant-finish price labels current. Create binds the panel to its BuildingFactory, and
 * Refresh rebuilds the product list and then the queue. Static storage and queue events are hooked
 * in Awake and unhooked in OnDestroy; they rerun the storage label or the whole queue build, but
 * only for this building. Clicking a product's info button swaps the produce view for an info
 * view, whose produce button queues that product.
 */
using UnityEngine;
using System.Collections.Generic;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class UIFactory : UIBuilding
{
	public GameObject WorkingRoot;

	public GameObject WaitingRoot;

	public GameObject TimeRoot;

	public GameObject ProduceRoot;

	public GameObject ProductInfoRoot;
	
	public GameObject PrefabProductItem;
	
	public GameObject PrefabProductLock;
	
	public GameObject PrefabWorkingItem;
	
	public GameObject PrefabQueueItem;
	
	public GameObject PrefabEmptySlot;

	public GameObject BtnQueueAddNum;
	
	public UIButton UIBtnProduceCurrent;
	
	public UIButton UIBtnFinish;

	public UILabel UILabelFinish;

	public UILabel UILabelTotalTime;
	
	public UILabel UILabelStorage;
	
	public UILabel UILabelProducing;
	
	public GameObject ProductListRoot;

	[HideInInspector]
	public BuildingFactory OwnerBuildingFactory;

	protected BetterList<GameObject> m_queue_obj_list;
	
	/// <summary>
	/// Widgets for queue slots, kept in queue order; UpdateWorkingList matches them to the
	/// building's queue by slot reference.
	/// </summary>
	protected BetterList<UIFactoryWorkItem> m_queue_item_list;

	protected float m_product_width = 160;
	
	protected float m_product_height = 200;

	/// <summary>
	/// Totals rebuilt by UpdateWorkingList: units queued, production seconds summed per unit, and
	/// the diamond price to finish everything.
	/// </summary>
	protected int m_total_count = 0;

	protected int m_total_products = 0;

	protected float m_total_time = 0;

	protected float m_total_diamond = 0;

	protected float m_product_start_x = 0;

	protected override void Awake()
	{
		base.Awake();
		
		m_cur_obj_list = new BetterList<GameObject>();

		// These static events fire for every building, so the handlers filter by owner.
		// Unsubscribing in OnDestroy with a freshly built delegate works because delegates compare
		// equal by target and method.
		BuildingInfo.OnBuildingStorageUpdate += new BuildingInfo.DgtOnBuldingStorageUpdate(this.OnChangeStorage);
		BuildingFactory.OnProduceQueueUpdate += new BuildingFactory.DgtOnProduceQueueUpdate(this.OnProduceQueueUpdate);

		m_queue_obj_list = new BetterList<GameObject>();
		m_queue_item_list = new BetterList<UIFactoryWorkItem>();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		BuildingInfo.OnBuildingStorageUpdate -= new BuildingInfo.DgtOnBuldingStorageUpdate(this.OnChangeStorage);
		BuildingFactory.OnProduceQueueUpdate -= new BuildingFactory.DgtOnProduceQueueUpdate(this.OnProduceQueueUpdate);
	}

	public override void Create(Building owner)
	{
		base.Create(owner);

		OwnerBuildingFactory = (BuildingFactory)this.OwnerBuilding;

		// For the default width of 160 this is -240 + 80 = -160, the center of the leftmost of
		// three columns centered on zero.
		m_product_start_x = -m_product_width * 3 / 2 + m_product_width / 2;
	}

	public override void Refresh()
	{
		base.Refresh();

		Common.Instance.ShowMask(false);

		this.ShowProduceRoot(true);

		m_cur_tick_time = 0;

		// UpdateWorkingList also refreshes the storage label, because the storage text adds the
		// queued units that it totals.
		UpdateProductList();

		UpdateWorkingList();

		UpdateStorageCount();

		// When the building cannot produce into storage, the time label shows a pause text and the
		// finish button is hidden; Update leaves the label alone in that state.
		if(!this.OwnerBuilding.CanProductInStorage)
		{
			if(this.UILabelTotalTime != null)
			{
				this.UILabelTotalTime.text = Localization.Get("PauseProduce");
			}

			if(this.UIBtnFinish != null)
			{
				this.UIBtnFinish.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// The produce view and the product info view are exclusive: showing one hides the other.
	/// </summary>
	public void ShowProduceRoot(bool show)
	{
		this.ProduceRoot.SetActive(show);
		this.ProductInfoRoot.SetActive(!show);
	}

	private BetterList<CroodsLibs.StorageInst> product_list = new BetterList<CroodsLibs.StorageInst>();
	
	private BetterList<CroodsLibs.StorageInst> last_product_list = new BetterList<CroodsLibs.StorageInst>();

	private BetterList<GameObject> m_cur_obj_list;

	private int lastPid;

	protected virtual void UpdateProductList()
	{
		for(int i = 0; i < m_cur_obj_list.size; ++i)
		{
			// DestroyImmediate removes the old icons within this frame, so the grid's Reposition
			// below counts only the new ones; Destroy would delay removal to the end of the frame.
			UnityEngine.Object.DestroyImmediate(m_cur_obj_list[i]);
		}

		m_cur_obj_list.Clear();

		if(PrefabProductItem != null)
		{
			// Products are sorted by required grade, ascending. Unlocked ones always show. The
			// first locked grade becomes min_grade, so its products also show (the icon marks them
			// locked), and higher grades are hidden. Example: building grade 3 with product grades
			// 1, 2, 4, 4, 6 shows the first four.
			int min_grade = 1000;

			var typeProducts = LocalDataManager.Instance.DataBank.GetProductsByType(OwnerBuildingFactory.MyProductType);

			typeProducts.Sort(CompareProductByBuildingGrade);

			for(int i = 0; i < typeProducts.Count; ++i)
			{
				ProductData pdata = typeProducts[i];

				if(pdata.BuildingGrade > OwnerBuilding.MyInst.Grade)
				{
					if(pdata.BuildingGrade < min_grade)
					{
						min_grade = pdata.BuildingGrade;
					}
				}

				if(pdata.BuildingGrade <= min_grade)
				{
					GameObject obj = Common.CreateObject(PrefabProductItem, ProductListRoot);

					obj.GetComponent<UIFactoryIcon>().Create(this.OwnerBuilding, this, pdata.ProductID);
					UIFactoryIcon uiicon = obj.GetComponent<UIFactoryIcon>();

					if(uiicon.UIBtnInfo != null)
					{
						// Each icon's info button calls OnClickFactoryInfo by method name, and
						// that handler finds the icon through the clicked button's parent.
						EventDelegate dlg = new EventDelegate(this, "OnClickFactoryInfo");
						uiicon.UIBtnInfo.onClick.Add(dlg);
					}
					
					obj.name = "FactoryItem_" + pdata.ProductID;

					m_cur_obj_list.Add(obj);
				}
			}

			this.ProductListRoot.GetComponent<UIGrid>().Reposition();
		}
	}

	private int CompareProductByBuildingGrade(ProductData pdata0, ProductData pdata1)
	{
		return pdata0.BuildingGrade.CompareTo(pdata1.BuildingGrade);
	}
	
	public void OnClickProduceCurrent()
	{
		// Zero means no product info view has been opened yet.
		if(m_cur_product_info_id > 0)
		{
			this.ShowProduceRoot(true);

			OwnerBuildingFactory.TryProduce(m_cur_product_info_id);
		}
	}
	
	private BetterList<GameObject> m_last_queue = new BetterList<GameObject>();

	private BetterList<GameObject> m_null_slot = new BetterList<GameObject>();

	protected virtual void UpdateWorkingList()
	{
		m_last_queue.Clear();

		for(int i=0; i<m_queue_obj_list.size; ++i)
		{
			m_last_queue.Add(m_queue_obj_list[i]);
		}

		last_product_list.Clear();
		for(int i = 0; i < product_list.size; ++i)
		{
			last_product_list.Add(product_list[i]);
		}

		product_list.Clear();

		if(TimeRoot != null)
		{
			TimeRoot.gameObject.SetActive(this.OwnerBuilding.ProductID > 0);
		}

		m_total_count = 0;
		m_total_products = 0;
		m_total_time = 0;
		m_total_diamond = 0;

		// With a non-empty queue, a widget is kept and refreshed while its slot object is still in
		// the queue. Other widgets are removed and destroyed, and i steps back so the item that
		// slid into that place is not skipped.
		if(OwnerBuildingFactory.MyInst.ProductQueueList.Count > 0)
		{
			for(int i = 0; i < m_queue_item_list.size; ++i)
			{
				UIFactoryWorkItem item = m_queue_item_list[i];

				if(OwnerBuildingFactory.MyInst.ProductQueueList.Contains(item.MyProduceSlot))
				{
					item.UpdateStatus();
				}
				else
				{
					m_queue_item_list.Remove(item);
					i--;

					GameObject.Destroy(item.gameObject);
				}
			}

			// New widgets are made only for queue positions past the existing widget count. The
			// break at index 7 means at most eight queue slots get a widget.
			for(int j = this.m_queue_item_list.size; j < OwnerBuildingFactory.MyInst.ProductQueueList.Count; ++j)
			{
				if(j > 7)
				{
					break;
				}

				var slot = OwnerBuildingFactory.MyInst.ProductQueueList[j];
				this.AddQueueItem(slot);
			}

			// Totals cover every queue slot, with or without a widget; slots with unknown product
			// IDs are ignored. The diamond price converts one unit's time at a time and sums the
			// results, e.g. two slots of 3 units each add six conversions.
			for(int i = 0; i < OwnerBuildingFactory.MyInst.ProductQueueList.Count; ++i)
			{
				var slot = OwnerBuildingFactory.MyInst.ProductQueueList[i];
				ProductData pdata = GetProductDataByID(slot.ProductID);
				if(pdata != null)
				{
					m_total_products += slot.Count;
					m_total_count += slot.Count;
					m_total_time += pdata.ProduceTime * slot.Count;

					for(int j = 0; j < slot.Count; ++j)
					{
						m_total_diamond += CommonManager.Instance.ConvertTimeToDiamond(pdata.ProduceTime);
					}
				}
			}

			ResetQueueItemPos();

			// The finish button shows the summed diamond price only when production into storage
			// is allowed; otherwise it is hidden.
			if(this.UILabelFinish != null && this.UIBtnFinish != null && this.OwnerBuilding.CanProductInStorage)
			{
				this.UIBtnFinish.gameObject.SetActive(true);
				this.UILabelFinish.text = m_total_diamond.ToString();
			}
			else if(this.UIBtnFinish != null && !this.OwnerBuilding.CanProductInStorage)
			{
				this.UIBtnFinish.gameObject.SetActive(false);
			}
		}
		else
		{
			// Empty queue: every widget and every placeholder slot is destroyed.
			for(int i = 0; i < m_queue_item_list.size; ++i)
			{
				GameObject.Destroy(m_queue_item_list[i].gameObject);
			}

			m_queue_item_list.Clear();

			for(int i = 0; i < m_null_slot.size; ++i)
			{
				UnityEngine.Object.Destroy(m_null_slot[i]);
			}

			m_null_slot.Clear();
		}

		if(this.UILabelProducing != null)
		{
			// Shows queued units against the building's queue capacity.
			UILabelProducing.text = Common.GetStorageString(m_total_count, OwnerBuilding.QueueNum);
		}

		lastPid = OwnerBuilding.ProductID;

		this.UpdateStorageCount();
	}

	/// <summary>
	/// Returns null, rather than failing, when the ID is not in the product table.
	/// </summary>
	protected virtual ProductData GetProductDataByID(int prod_id)
	{
		ProductData pdata = null;
		
		if(LocalDataManager.Instance.DataBank.ProductDB.ContainsKey(prod_id))
		{
			pdata = LocalDataManager.Instance.DataBank.ProductDB[prod_id];
		}

		return pdata;
	}
	
	private GameObject AddQueueItem(StorageInst slot)
	{
		GameObject obj = null;
		
		if(PrefabWorkingItem != null)
		{
			// Producing slots go under WorkingRoot and the others under WaitingRoot;
			// ResetQueueItemPos places them afterward.
			GameObject parent = this.WaitingRoot;
			
			if(slot.IsProducing)
			{
				parent = this.WorkingRoot;
			}

			obj = Common.CreateObject(PrefabWorkingItem, parent);
			
			UIFactoryWorkItem factory_item = obj.GetComponent<UIFactoryWorkItem>();
			factory_item.Create(this.OwnerBuilding, this, slot);
			
			obj.transform.localPosition = Vector3.zero;
			
			m_queue_item_list.Add(factory_item);
		}
		
		return obj;
	}

	private void ResetQueueItemPos()
	{
		// Placeholders are rebuilt from scratch on each call.
		for(int i = 0; i < m_null_slot.size; ++i)
		{
			UnityEngine.Object.Destroy(m_null_slot[i]);
		}
		
		m_null_slot.Clear();

		float x_step = 120f;
		float y_step = 95f;
		
		// wait_index counts only waiting items, so the three-column grid starts after the
		// producing item. Waiting items at list index 0 or 1 stay at (0,0); later ones use
		// wait_index. Example: wait_index 4 gives x = 1 * 120 = 120 and y = -(4 / 3) * 95 = -95.
		int wait_index = 0;
		for(int i = 0; i < m_queue_item_list.size; ++i)
		{
			UIFactoryWorkItem item = m_queue_item_list[i];
			
			if(item.MyProduceSlot.IsProducing)
			{
				item.gameObject.transform.parent = this.WorkingRoot.transform;
				item.gameObject.transform.localPosition = Vector3.zero;
			}
			else
			{
				float x_pos = 0;
				float y_pos = 0;
				
				if(i > 1)
				{
					x_pos = wait_index % 3 * x_step;
					y_pos = -wait_index / 3 * y_step;
				}
				
				item.gameObject.transform.localPosition = new Vector3(x_pos, y_pos, 0);
				++wait_index;
			}
		}

		
		if(PrefabEmptySlot != null)
		{
			// Free slots are the queue capacity minus the units beyond one per widget. Example:
			// capacity 5 and three slots holding 4 units gives 5 - (4 - 3) = 4, so one placeholder
			// is made at index 3. The count is capped at 7.
			int max_empty_num = OwnerBuilding.QueueNum;

			if(m_total_count != m_queue_item_list.size)
			{
				max_empty_num -= (m_total_count - m_queue_item_list.size);
			}

			if(max_empty_num > 7)
			{
				max_empty_num = 7;
			}

			for(int i = m_queue_item_list.size; i < max_empty_num; ++i)
			{
				GameObject obj = this.WaitingRoot;
				
				// Placeholder 0 fills the working spot at its prefab position. Placeholder i > 0
				// sits at grid cell i - 1, e.g. i = 4 lands at (0, -95). Slot numbers shown are
				// 1-based.
				if(i == 0)
				{
					obj = this.WorkingRoot;
				}
				
				GameObject empty_item = Common.CreateObject(PrefabEmptySlot, obj);
				
				UISlotNums slot_nums = empty_item.GetComponent<UISlotNums>();
				slot_nums.Create(i+1);

				if(i > 0)
				{
					float x_pos = 0;
					float y_pos = 0;
					
					int offset_index = i-1;
					
					x_pos = offset_index % 3 * x_step;
					y_pos = -offset_index / 3 * y_step;
					
					empty_item.transform.localPosition = new Vector3(x_pos, y_pos, 0);
				}

				m_null_slot.Add(empty_item);
			}
		}
	}

	protected virtual void UpdateStorageCount()
	{
		if(this.UILabelStorage != null)
		{
			// Shows stored plus queued units over capacity, e.g. 10 stored, 4 queued and a max of
			// 20 give 14/20.
			this.UILabelStorage.text = (this.OwnerBuilding.MyInst.CurStorage + m_total_products).ToString() + "/" + this.OwnerBuilding.MyInst.MaxStorage;
		}
	}

	private float m_cur_tick_time = 0;

	protected override void Update()
	{
		base.Update();

		// Refreshes the countdown about once a second. Remaining time is the summed queue time
		// minus the building's elapsed production time, rounded up, e.g. 300 - 42.5 = 257.5 shows
		// 258 seconds.
		m_cur_tick_time += Time.deltaTime;

		if(m_cur_tick_time > 1)
		{
			if(OwnerBuilding.CanProductInStorage)
			{
				float cost_time = m_total_time - OwnerBuilding.CurProduceTime;
                
                if (UILabelTotalTime != null)
                {
					UILabelTotalTime.text = Common.GetTimeStringBySeconds(Mathf.CeilToInt(cost_time));
                }
			}

			m_cur_tick_time = 0;
		}
	}

	public override void CloseUI()
	{
		base.CloseUI();

		Common.Instance.CloseMask();
	}

	public void OnClickFinishProduceImmediately()
	{
		if(OwnerBuilding.ProductID > 0)
		{
			// Closes the panel on success; a false return opens the not-enough-diamonds dialog.
			if(this.OwnerBuildingFactory.FinishProduceImmediately())
			{
				this.CloseUI();
			}
			else
			{
				UIManager.Instance.ShowDiamondNotEnoughDialog();
			}
		}
	}

	private void OnChangeStorage(CroodsLibs.BuildingInst inst)
	{
		// Ignores storage changes of other buildings, matched by instance ID.
		if(OwnerBuilding.MyInst != null && OwnerBuilding.MyInst.ID == inst.ID)
		{
			UpdateStorageCount();
		}
	}

	private void OnClickAddQueueNum(GameObject obj)
	{
		OwnerBuilding.BuyQueueNum();
	}

	protected void OnProduceQueueUpdate(Building building)
	{
		if(building == this.OwnerBuilding)
		{
			this.UpdateWorkingList();
		}
	}

	private int m_cur_product_info_id = 0;

	public void OnClickFactoryInfo()
	{
		this.ShowProduceRoot(false);

		// UIButton.current is the button whose click is being dispatched; its parent carries the
		// product icon.
		GameObject obj = UIButton.current.gameObject;
		
		UIFactoryIcon fi = obj.transform.parent.gameObject.GetComponent<UIFactoryIcon>();
		if(fi != null)
		{
			m_cur_product_info_id = fi.ProductID;

			ShowFactoryInfo(fi.ProductID);
		}
	}

	private void ShowFactoryInfo(int pid)
	{
		var info = this.ProductInfoRoot.GetComponent<UIFactoryInfoBase>();
		info.Create(this.OwnerBuilding, pid);

		if(this.UIBtnProduceCurrent != null)
		{
			// The produce button shows only when the building's grade meets the product's
			// requirement.
			UIBtnProduceCurrent.gameObject.SetActive(info.IsEnable);
		}
	}
}
