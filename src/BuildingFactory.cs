/*
 * Base for production buildings: it gathers the product IDs whose type matches the building data,
 * feeds a production queue kept on BuildingInst, and shows that state with a working effect, an
 * in-work progress UI, product items above the building and an empty-slot button. BuildProduct
 * adds to the queue and starts production when nothing is running. OnUpdateInHome finishes items
 * as their time runs out, and ProduceFinish starts the next item until the queue is empty. State
 * changes go to NetworkDispatcher when networked and are announced through the static
 * OnProduceQueueUpdate event, and a resource shortfall opens a diamond substitute dialog.
 */
using CroodsLibs;
using static CroodsLibs.LocalData;
using System;
using System.Collections.Generic;
using UnityEngine;

public class BuildingFactory : Building
{
	#region Properties
	#endregion

	#region Delegate
	/// <summary>
	/// Signature of listeners that refresh queue displays for the given building.
	/// </summary>
	public delegate void DgtOnProduceQueueUpdate(Building building);
	#endregion

	#region Event
	public static DgtOnProduceQueueUpdate OnProduceQueueUpdate;
	#endregion

	#region Fields
	public AudioClip AudioOnStartProduce;
	public AudioClip AudioOnFinishProduce;
	public GameObject PrefabEmptyItem;
	public GameObject PrefabProductItem;
	public GameObject PrefabUIInWork;
	public bool UseMoneyToProduce;
	#endregion

	#region Fields
	//Production
	[HideInInspector]
	public List<int> ProductList;
	private GameObject m_cur_ui_in_work_obj = null;
	private GameObject m_cur_empty_obj = null;
	/// <summary>
	/// Horizontal spacing and height, in local units, for the product items placed above the
	/// building.
	/// </summary>
	private float width = 110;
	private float height = 250;
	#endregion

	#region Methods
	protected override void Awake()
	{
		base.Awake();
		BuildingInfo.OnBuildingStorageUpdate += OnBuildingStorageUpdate;
		BuildingInst.OnBuldingInstReduceQueueNum += OnBuldingInstReduceQueueNum;
		ProductList = new List<int>();
	}
	protected override void OnDestroy()
	{
		base.OnDestroy();
		BuildingInfo.OnBuildingStorageUpdate -= OnBuildingStorageUpdate;
		BuildingInst.OnBuldingInstReduceQueueNum -= OnBuldingInstReduceQueueNum;
	}
	protected override void OnStartInHome()
	{
		if (MyData != null)
		{
			// Fills ProductList from the whole product table by matching type; entries are
			// appended to the list created in Awake.
			foreach (var pdata_pair in LocalDataManager.Instance.DataBank.ProductDB)
			{
				if (pdata_pair.Value.MyType == MyData.MyProductType)
				{
					ProductList.Add(pdata_pair.Key);
				}
			}
		}
		// Storage items are rebuilt before the base start logic runs.
		OnBuildingStorageUpdate(MyInst);
		base.OnStartInHome();
		if (ProductID > 0)
		{
			ShowUIInWork();
			PlayEffectWorking();
			Common.PlaySound(AudioOnStartProduce);
		}
		else if (MyInst.ProductQueueList.Count > 0)
		{
			// With nothing in production but items waiting in the queue, production resumes.
			GenNewProduction(false);
		}
	}
	protected override void PlayEffectWorking()
	{
		base.PlayEffectWorking();
		PlayAnimation("Work");
	}
	protected override void CloseEffectWorking()
	{
		base.CloseEffectWorking();
		PlayAnimation("Idle");
	}

	public virtual bool FinishProduceImmediately(bool close_ui = false)
	{
		bool diamond_needed = false;
		// Finishes items with diamonds until ProduceFinish fails (no active product, empty queue
		// or no storage room); returns true if at least one item finished.
		while (ProduceFinish(true))
		{
			diamond_needed = true;
		}
		if (diamond_needed && close_ui)
		{
			ShowUI(false);
		}
		return diamond_needed;
	}
	public override void ShowUIOperation()
	{
		base.ShowUIOperation();
		m_cur_ui_obj = UIManager.Instance.ShowFactory(this);
	}
	protected void CloseUIInWork()
	{
		if(m_cur_ui_in_work_obj!=null)
		{
			Destroy(m_cur_ui_in_work_obj);
			m_cur_ui_in_work_obj = null;
		}
	}
	protected override void OnUpdateInHome()
	{
		base.OnUpdateInHome();
		if (MyInst!=null && CurStateMachine.CurState is BuildingIdleState)
		{
			// The loop lets several items finish in one frame; the condition is checked again
			// after each finish, since each ProduceFinish may start the next item.
			while (CurProduceTime >= MyInst.ProduceTime && ProduceFinish(false))
			{
				//check again:ProductQueueList
			}
		}
	}
	public virtual bool BuildProduct(int product_id, bool use_resource)
	{
		bool ok = false;
		// The product must belong to this building and the queue must have room below QueueNum.
		if (ValidProduct(product_id) && MyInst.CurInProducingCount < QueueNum && MyInst != null)
		{
			if (MyInst.InsertProductSlot(product_id, use_resource))
			{
				if (AccountInfo.WorkingOnNetwork)
				{
					NetworkDispatcher.Instance.SubmitBuildingAddProductSlot(MyInst.ID, product_id, use_resource);
				}
				ok = true;
				PlayAnimation("Click");
				// Starts production only when nothing is running; otherwise it just tells
				// listeners that the queue grew.
				if (ProductID == 0)
				{
					GenNewProduction(false);
				}
				else if (OnProduceQueueUpdate != null)
				{
					OnProduceQueueUpdate(this);
				}
			}
		}
		return ok;
	}
	protected bool ProduceFinish(bool use_diamond)
	{
		bool ok = false;
		// Needs an active product, a non-empty queue and room in storage.
		if (ProductID > 0 && MyInst.ProductQueueList.Count > 0 && CanProductInStorage)
		{
			if (MyInst.FinishProduce(use_diamond))
			{
				int pid = ProductID;
				if (AccountInfo.WorkingOnNetwork)
				{
					NetworkDispatcher.Instance.SubmitBuildingFinishWork(MyInst.ID, use_diamond);
				}
				Common.PlaySound(AudioOnFinishProduce);
				if (OnFinishProduct != null)
				{
					// Reports one finished unit of this product to OnFinishProduct listeners.
					OnFinishProduct(this, pid, 1);
				}
				// An empty queue shows a completion warning and notifies listeners; otherwise the
				// next item starts with continous set to true.
				if (MyInst.ProductQueueList.Count == 0)
				{
					if (this is BuildingWarrior)
					{
						CommonNetwork.Instance.BeginWarning(Localization.Get("AllWarriorsFinished"), Color.white);
                    }
					else
					{
						CommonNetwork.Instance.BeginWarning(MyData.Name + Localization.Get(RemindManager.RemindEvent.FinishProdce.ToString()), Color.white);
                    }
					if (OnProduceQueueUpdate != null)
					{
						OnProduceQueueUpdate(this);
					}
				}
				else
				{
					GenNewProduction(true);
				}
				ok = true;
			}
		}
		return ok;
	}
	private void OnBuldingInstReduceQueueNum(BuildingInst building_inst, StorageInst slot, bool return_money)
	{
		// Any queue reduction on this building closes the in-work UI and the effect; production
		// restarts only when return_money is true.
		if (building_inst.ID == MyInst.ID)
		{
			CloseUIInWork();
			CloseEffectWorking();
			if (return_money)
			{
				GenNewProduction(false);
			}
		}
	}
	protected virtual void GenNewProduction(bool continous)
	{
		// Only an idle instance can start, and StartProduce decides whether a queued item begins.
		if (MyInst != null && MyInst.MyState == BuildingInstState.Idle)
		{
			if (MyInst.StartProduce(continous))
			{
				if (AccountInfo.WorkingOnNetwork)
				{
					NetworkDispatcher.Instance.SubmitBuildingStartWorking(MyInst.ID, continous);
				}
				ShowUIInWork();
				PlayEffectWorking();
				Common.PlaySound(AudioOnStartProduce);
				if (OnProduceQueueUpdate != null)
				{
					OnProduceQueueUpdate(this);
				}
				// Rechecks the empty-slot button now that something is in production.
				UpdateEmptyItem();
			}
		}
	}
	void ShowUIInWork()
	{
		if (PrefabUIInWork != null && m_cur_ui_in_work_obj == null)
		{
			string icon = string.Empty;
			// For warrior buildings ProductID is an avatar instance ID, so the icon comes from the
			// avatar's proto; other factories read the product table.
			if (this is BuildingWarrior)
			{
				AvatarInst av_inst = AvatarInfo.Instance.GetAvatarInst(ProductID);
				AvatarData adata = LocalDataManager.Instance.DataBank.AvatarDB[av_inst.ProtoID];
				icon = adata.Icon;
			}
			else
			{
				ProductData pdata = LocalDataManager.Instance.DataBank.ProductDB[ProductID];
				icon = pdata.Icon;
			}
			m_cur_ui_in_work_obj = Common.CreateObject(PrefabUIInWork, this.gameObject);
			UIBuildingInWork ui_bip = m_cur_ui_in_work_obj.GetComponent<UIBuildingInWork>();
			ui_bip.Create(this, ProductID, icon);
			ui_bip.OnFinishImmediately = OnClickFinishImmediately;
		}
	}
	void OnClickFinishImmediately()
	{
		if (ProductID > 0)
		{
			if (!ProduceFinish(true))
			{
				UIManager.Instance.ShowDiamondNotEnoughDialog();
			}
		}
	}
	public void ReduceItemInProduceQueue(StorageInst the_slot, bool return_money)
	{
		// Network submission and listener notification happen only when the instance accepts the
		// removal.
		if (MyInst.ReduceItemInProduceQueue(the_slot.ID, return_money))
		{
			if (AccountInfo.WorkingOnNetwork && !MyInst.IsLocal)
			{
				NetworkDispatcher.Instance.SubmitRemoveProductQueue(MyInst.ID, the_slot.ID, return_money);
			}
			if(OnProduceQueueUpdate!=null)
			{
				OnProduceQueueUpdate(this);
			}
		}
	}
	public virtual void TryProduce(int product_id)
    {
		// When BuildProduct fails to pay with resources, a diamond substitute dialog is built for
		// the missing cost.
		if (ValidProduct(product_id) && MyInst.CurInProducingCount < QueueNum)
		{
			if (!BuildProduct(product_id, true))
			{
				ProductData pdata = LocalDataManager.Instance.DataBank.ProductDB[product_id];
				ProductData input_pdata = new ProductData();
				input_pdata.ProductID = pdata.ProductID;
				if (UseMoneyToProduce)
				{
					// With UseMoneyToProduce, the cost is given as resource ID 4 in the amount of
					// the product's Money; otherwise it copies the product's ProduceResources.
					input_pdata.ResourceID1 = 4;
					input_pdata.ResourceNum1 = pdata.Money;
				}
				else
				{
					input_pdata.ProduceResources = pdata.ProduceResources;
				}
				if (m_cur_ui_obj != null)
				{
					// The factory UI is hidden while the dialog is open and shown again by either
					// confirm or cancel.
					m_cur_ui_obj.SetActive(false);
				}
				UIDiamondInstead diamond_instead = UIManager.Instance.CreateDiamondInstead(this, input_pdata);
				diamond_instead.OnPurchaseConfirm = OnPurchaseConfirm;
				diamond_instead.OnPurchaseCancel = OnPurchaseCancel;
			}
		}
		else
		{
			CommonNetwork.Instance.BeginWarning(Localization.Get("NoMoreQueue"));
		}
    }
	void OnPurchaseConfirm(GameBehaviour owner, ProductData pdata)
	{
		if (m_cur_ui_obj != null)
		{
			m_cur_ui_obj.SetActive(true);
		}
		// After the purchase is confirmed, the product is built without spending resources.
		BuildProduct(pdata.ProductID, false);
	}
	void OnPurchaseCancel(GameBehaviour owner)
	{
		if (m_cur_ui_obj != null)
		{
			m_cur_ui_obj.SetActive(true);
		}
	}
	#endregion

	#region Methods
	public bool ValidProduct(int product_id)
	{
		// A product is valid if it is the building's default product or is in the type-matched
		// list.
		return MyData.ProductID == product_id || ProductList.Contains(product_id);
	}
	void OnBuildingStorageUpdate(BuildingInst inst)
	{
		if (HomeManager.Instance != null && inst.ID == MyInst.ID)
		{
			if (m_cur_product_obj_list!=null)
			{
				// Every storage update destroys and rebuilds all product items.
				for (int k = 0; k < m_cur_product_obj_list.size; k++)
				{
					Destroy(m_cur_product_obj_list[k].gameObject);
				}
				m_cur_product_obj_list.Clear();
			}
			if (PrefabProductItem!=null)
			{
				for (int i=0;i<MyInst.Products.Count;i++)
				{
					StorageInst si = MyInst.Products[i];
					if (si.ProductID > 0 && si.Count>0)
					{
						GameObject go = Common.CreateObject(PrefabProductItem, this.gameObject);
						BuildingProductItem bpi = go.GetComponent<BuildingProductItem>();
						bpi.Create(this, si.ProductID);
						m_cur_product_obj_list.Add(bpi);
					}
				}
				for (int i = 0; i < m_cur_product_obj_list.size; i++)
				{
					// Items are centred on the building's midpoint; for example, with two items
					// and width 110, item 0 sits 55 left of the centre and item 1 sits 55 right.
					m_cur_product_obj_list[i].transform.localPosition = new Vector3(BodyRect.x / 2 + width / 2 + width * (i - m_cur_product_obj_list.size / 2f), height, -50);
				}
			}
			// Invoke calls UpdateEmptyItem by name after 0.5 seconds, so renaming that method
			// would silently stop this call.
			Invoke("UpdateEmptyItem", 0.5f);
		}
	}
	void UpdateEmptyItem()
	{
		if(MyInst.MyState==BuildingInstState.Idle && PrefabEmptyItem!=null)
		{
			// The empty-slot button shows only when there are no stored products and the queue is
			// empty; it is created once and destroyed when that stops being true.
			bool show_flag = (m_cur_product_obj_list.size == 0 && MyInst.ProductQueueList.Count == 0);
			if (show_flag && m_cur_empty_obj==null)
			{
				m_cur_empty_obj = Common.CreateObject(PrefabEmptyItem, this.gameObject);
				m_cur_empty_obj.transform.localPosition = new Vector3(BodyRect.x / 2, height, -50);
				UIButton ubtn = m_cur_empty_obj.GetComponent<UIButton>();
				EventDelegate.Add(ubtn.onClick, OnClickEmptyItem);
			}
			else if(!show_flag && m_cur_empty_obj!=null)
			{
				Destroy(m_cur_empty_obj);
				m_cur_empty_obj = null;
			}
		}
	}
	void OnClickEmptyItem()
	{
		ShowUIOperation();
    }
	protected override void OnBuildingUpgrade(BuildingInst inst)
	{
		base.OnBuildingUpgrade(inst);
		// After an upgrade, production restarts if nothing is running and the building is not
		// display-only.
		if (ProductID == 0 && MyInst != null && !OnlyForDisp)
		{
			GenNewProduction(false);
		}
	}
	#endregion
}
