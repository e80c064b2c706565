/*
 * Renders one order row in an order board: a name, an icon sprite shown only when storage covers
 * the summed product needs, and a vertical list of required products with the player's remaining
 * storage. The row keeps itself current by listening to the tribe's product add and use events,
 * rebuilding the list when a tracked product changes for the player's tribe. Clicking opens the
 * order in the owning board, or in a popup when there is no board. A grouped scale tween plays on
 * request and, when it finishes, hands over to ItemTween.
 */
using UnityEngine;
using System.Collections.Generic;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class UIOrderItem : MonoBehaviour
{
	public UIButton UIBtnIcon;
	public UILabel UILabelName;
	public UISprite UISpriteIcon;
	public GameObject PrefabPriceItem;
	public GameObject PriceRoot;
	public OrderItemTween ItemTween = null;
	
	[HideInInspector]
	public OrderInst MyInst = null;
	[HideInInspector]
	public UIOrderBoard OwnerUIOrderBoard = null;
	
	BetterList<GameObject> m_price_item_list = null;

	TweenScale m_tween_scale = null;
	
	int m_cur_index = 0;

	List<int> m_product_id_list = new List<int>();
	
	public int CurIndex
	{
		get{ return m_cur_index; }	
	}
	
	protected virtual void Awake() 
	{	
		OrderManager.OnOrderReject += OnOrderReject;
		OrderManager.OnOrderFinish += OnOrderFinish;

		TribeInfo.OnTribeProductsAdd += OnTribeProductsAdd;
		TribeInfo.OnTribeProductsUse += OnTribeProductsUse;

		TweenScale[] scales = GetComponents<TweenScale>();

		if(scales != null && scales.Length > 0)
		{
			for(int i = 0;i< scales.Length ;i++)
			{
				TweenScale ts = scales[i];

				// Only the first TweenScale in group 1 is used; it is disabled here so it waits
				// for PlayStartTween, and its finish chains to ItemTween.
				if(ts.tweenGroup == 1)
				{
					m_tween_scale = ts;
					m_tween_scale.enabled = false;
					EventDelegate.Add(m_tween_scale.onFinished, OnStartTweenFinish);
					break;
				}
			}
		}

		m_price_item_list = new BetterList<GameObject>();
	}

	protected virtual void OnDestroy() 
	{
		OrderManager.OnOrderReject -= OnOrderReject;
		OrderManager.OnOrderFinish -= OnOrderFinish;

		TribeInfo.OnTribeProductsAdd -= OnTribeProductsAdd;
		TribeInfo.OnTribeProductsUse -= OnTribeProductsUse;
	}

	public virtual void Create(UIOrderBoard ownerui, OrderInst inst, int idx)
	{
		m_cur_index = idx;
		MyInst = inst;
		OwnerUIOrderBoard = ownerui;
		
		// Rows are only filled for orders in the None state; for any other state the labels and
		// product list are left untouched.
		if(MyInst.MyStatus == OrderState.None)
		{
			int pid = 0;
			if(UISpriteIcon != null)
			{
				Dictionary<int, int> dict = new Dictionary<int, int>();

				for(int i=0;i<MyInst.Products.Count ;i++)
				{
					StorageInst sinst = MyInst.Products[i];

					if(!dict.ContainsKey(sinst.ProductID))
					{
						dict.Add(sinst.ProductID, sinst.Count);
					}
					else
					{
						dict[sinst.ProductID] += sinst.Count;
					}

					// pid keeps the first product's ID, which names the row; with no products it
					// stays 0 and the order's Info text is used instead.
					if(pid == 0)
					{
						pid = sinst.ProductID;
					}
				}

				UISpriteIcon.gameObject.SetActive(AccountInfo.MyTribe.ValidStorage(dict));
			}

			if(UILabelName != null)
			{
				if(pid > 0)
				{
					ProductData pdata = LocalDataManager.Instance.DataBank.ProductDB[pid];

					UILabelName.text = pdata.Name;
				}
				else
				{
					UILabelName.text = MyInst.Info;
				}
			}

			UpdatePriceList();
		}
	}
	
	public void OnClickItem()
	{
		if(OwnerUIOrderBoard != null)
		{
			OwnerUIOrderBoard.UpdateOrderInfo(MyInst);
		}
		else
		{
			UIManager.Instance.ShowPopupOrderInfo(MyInst.ID, null);
		}
	}
	
	void OnTribeProductsAdd(int tribe_inst_id, int product_id, int final_nums)
	{
		// m_product_id_list limits refreshes to changes, for the player's tribe, in products this
		// order needs.
		if(tribe_inst_id == AccountInfo.TribeInstID && m_product_id_list.Contains(product_id))
		{
			UpdatePriceList();
		}
	}

	void OnTribeProductsUse(int tribe_inst_id, int product_id, int final_nums)
	{
		if(tribe_inst_id == AccountInfo.TribeInstID && m_product_id_list.Contains(product_id))
		{
			UpdatePriceList();
		}
	}

	void UpdatePriceList()
	{
		for(int i=0;i<m_price_item_list.size ;i++)
		{
			Destroy(m_price_item_list[i]);
		}
		
		m_price_item_list.Clear();
		
		// The tracked IDs are rebuilt alongside the entries so the event filter matches the shown
		// list.
		m_product_id_list.Clear();

		float width = 50f;
		
		for(int i=0;i<MyInst.Products.Count ;i++)
		{
			StorageInst sinst = MyInst.Products[i];

			m_product_id_list.Add(sinst.ProductID);
			
			GameObject ins_obj = CreateProdItem(PrefabPriceItem, PriceRoot, ProductType.Product, sinst.ProductID, sinst.Count);
			// Entries stack downward 50 apart: the third product sits at y = -100.
			ins_obj.transform.localPosition = new Vector3(0f, -width * m_price_item_list.size, 0f);
			m_price_item_list.Add(ins_obj);
		}
	}
	
	GameObject CreateProdItem(GameObject prefab, GameObject root, ProductType ptype, int pid, int nums)
	{
		GameObject obj = Common.CreateObject(prefab, root);
		
		UIPriceItem pitem = obj.GetComponent<UIPriceItem>();

		int cur_storage = AccountInfo.MyTribe.GetRemainProductStorage(pid);

		pitem.Create(ptype, pid, nums, cur_storage, false);
		// The entry's own click handler is disabled and its collider removed, so the entry itself
		// takes no clicks.
		pitem.UIBtnClick.enabled = false;

		BoxCollider bc = pitem.GetComponentInChildren<BoxCollider>();

		if(bc != null)
		{
			Destroy(bc);
		}
		
		return obj;
	}
	
	void OnOrderFinish(OrderInst inst)
	{
	}

	void OnOrderReject(OrderInst inst)
	{
	}
	
	void DestroyItem()
	{
		Destroy(gameObject);	
	}

	public void PlayStartTween()
	{
		if(m_tween_scale != null)
		{
			m_tween_scale.ResetToBeginning();
			m_tween_scale.PlayForward();
		}
	}

	void OnStartTweenFinish()
	{
		if(ItemTween != null)
		{
			ItemTween.PlayTween();
		}
	}
}
