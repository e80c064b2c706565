/*
 * Popup showing an order's details: the tribe's name and title, a seeded random description,
 * required products with remaining storage, attribute items summarizing those products, and the
 * tribe master's 3D model. Create loads the order through the base class and then builds these
 * parts; the owner and board overloads record where the popup came from. Confirming finishes the
 * order from storage or through a diamond-substitution dialog. Finishing and cancelling clear the
 * owning avatar's current order. When hosted in an order board, its CloseUI does nothing.
 */
using UnityEngine;
using System.Collections.Generic;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class UIPopOrderInfo : UIBaseOrderInfo
{
	public UISprite UISpriteMark;
	public GameObject PrefabProductItem;
	public GameObject ProductRoot;
	public GameObject PrefabUIAttribItem;
	public GameObject AttribRoot;
	public UILabel UILabelTitle;
	public GameObject ModelRoot;

	GameObject m_cur_mesh_obj = null;
	Animation m_cur_animation = null;
	MeshRenderer[] m_cur_mesh_renders = null;

	BetterList<UIAvatarAttribItem> m_cur_attrib_list = new BetterList<UIAvatarAttribItem>();
	Avatar m_cur_owner = null;
	BetterList<GameObject> m_cur_product_list;

	int m_cur_avatar_proto_id = 0;
	UIOrderBoard m_order_board = null;

	protected override void Awake ()
	{
		base.Awake ();

		m_cur_product_list = new BetterList<GameObject>();

		if(UIBtnConfirm != null)
		{
			EventDelegate.Add(UIBtnConfirm.onClick, OnClickConfirmOrder);
		}

		if(UIBtnCancel != null)
		{
			EventDelegate.Add(UIBtnCancel.onClick, OnClickCancelOrder);
		}
	}

	public void OnDragControlClick(GameObject obj)
	{
		if(gameObject != null && gameObject.activeSelf)
		{
			// A click on anything other than the avatar that opened the popup closes it; with no
			// owning avatar, any click closes it.
			if(m_cur_owner == null || obj != m_cur_owner.gameObject)
			{
				CloseUI(); 
			}
		}
	}

	public override void Create (int order_inst_id)
	{
		base.Create (order_inst_id);

		if(m_cur_order_inst != null)
		{
			if(UILabelName != null && m_cur_order_inst.OrderTribeInst != null)
			{
				UILabelName.text = m_cur_order_inst.OrderTribeInst.Name;
			}

			if(UISpriteMark != null)
			{
				UISpriteMark.gameObject.SetActive(m_cur_order_inst.Achieved);
			}

			UpdateProductList();

			if(UISpriteMark != null)
			{
				UISpriteMark.gameObject.SetActive(MyInst.Achieved);
			}

			if(m_cur_order_inst.OrderTribeInst != null && m_cur_order_inst.OrderTribeInst.MasterAvatarInst != null)
			{
				UpdateMesh(m_cur_order_inst.OrderTribeInst.MasterAvatarInst.ProtoID);
			}
		}
	}

	public void Create(Avatar owner, int order_id)
	{
		Create(order_id);
		m_cur_owner = owner;
	}

	public void Create(UIOrderBoard owner_ui, int order_id)
	{
		m_order_board = owner_ui;
		Create(order_id);
	}

	void UpdateProductList()
	{
		if(m_cur_order_inst != null)
		{
			for(int i=0;i<m_cur_product_list.size ;i++)
			{
				Destroy(m_cur_product_list[i]);
			}
			
			m_cur_product_list.Clear();
			for(int i=0;i<m_cur_attrib_list.size ;i++)
			{
				Destroy(m_cur_attrib_list[i].gameObject);
			}
			m_cur_attrib_list.Clear();

			Dictionary<AttribType, int> attrib_dict = new Dictionary<AttribType, int>();
		
			// Products are walked in reverse and stacked 60 apart upward, so with three products
			// the first lands at y = 120 and the last at y = 0.
			for(int i=m_cur_order_inst.Products.Count - 1; i>=0; i--)
			{			
				StorageInst sinst = m_cur_order_inst.Products[i];
					
				ProductData pindata = LocalDataManager.Instance.DataBank.ProductDB[sinst.ProductID];

				// Each product with a growth attribute adds one to its attribute type's count; two
				// products of the same type give an up value of 2.
				if(pindata.GrowthAttribType > -1)
				{
					if(!attrib_dict.ContainsKey(pindata.MyAttribType))
					{
						attrib_dict.Add(pindata.MyAttribType, 1);
					}
					else
					{
						attrib_dict[pindata.MyAttribType]++;
					}
				}

				int cur_storage = AccountInfo.MyTribe.GetRemainProductStorage(sinst.ProductID);

				GameObject ins_obj = Common.CreateObject(PrefabProductItem, ProductRoot);
				
				ins_obj.GetComponent<UIPriceItem>().Create(sinst, cur_storage, false, false);
				ins_obj.transform.localPosition = new Vector3(0f, 60f * (m_cur_product_list.size), 0f);
				
				m_cur_product_list.Add(ins_obj);	
			}

			foreach(KeyValuePair<AttribType, int> kv in attrib_dict)
			{
				// Attribute items get -1 as the current value and the product count as the up
				// value.
				CreateAttribItem(kv.Key, -1f, (float)kv.Value, m_cur_order_inst.OrderTribeInst.MasterAvatarInst);
			}

			if(UILabelInfo != null && m_cur_order_inst.OrderTribeInst != null)
			{
				// Seeding with the order ID makes the same order always pick the same of the five
				// text variants, indices 0 to 4.
				Random.seed = m_cur_order_inst.ID;

				int rd_idx = Random.Range(0, 5);
				
				string info = string.Format(Localization.Get("OrderAttribs" + rd_idx), m_cur_order_inst.OrderTribeInst.Name);
				UILabelInfo.text = info;
			}
			
			if(UILabelTitle != null)
			{
				string title = string.Format(Localization.Get("OrderTitle"), m_cur_order_inst.OrderTribeInst.Name); 
				UILabelTitle.text = title;
			}
		}
	}

	void CreateAttribItem(AttribType atype, float cur_value, float up_value, AvatarInst avatar_inst)
	{
		if(PrefabUIAttribItem != null && AttribRoot != null)
		{
			GameObject obj = Common.CreateObject(PrefabUIAttribItem, AttribRoot);

			UIAvatarAttribItem item = obj.GetComponent<UIAvatarAttribItem>();

			item.Create(avatar_inst, atype, cur_value, up_value);

			// Attribute items are laid out 100 apart along x in creation order.
			obj.transform.localPosition = new Vector3(100.0f * m_cur_attrib_list.size, 0, 0);

			m_cur_attrib_list.Add(item);
		}
	}

	public override void OnClickConfirmOrder ()
	{
		// ValidStorage is given the product list directly here; the dialog path converts it to an
		// ID-to-count dictionary.
		if(AccountInfo.MyTribe.ValidStorage(m_cur_order_inst.Products))
		{
			DoOrderResult(true);

			return;
		}

		ProductData pdata = new ProductData();

		pdata.ID = m_cur_order_inst.ID;
		pdata.ProduceResources = CommonManager.Instance.ConvertStorageListToDict(m_cur_order_inst.Products);
		
		// No owner building is passed, so OnPurchaseConfirm matches the purchase by order ID
		// alone.
		UIDiamondInstead ui = UIManager.Instance.CreateDiamondInstead(null, pdata);
		
		ui.OnPurchaseConfirm = OnPurchaseConfirm;
		ui.OnPurchaseCancel = OnPurchaseCancel;

		return;
	}

	public void OnPurchaseConfirm(GameBehaviour owner, ProductData pdata)
	{
		if(pdata.ID == m_cur_order_inst.ID)
		{
			DoOrderResult(false);
		}
	}

	void DoOrderResult(bool use_res)
	{
		OrderManager.Instance.FinishOrder(m_cur_order_inst, use_res);
		
		if(m_cur_owner != null)
		{
			// Clearing CurOrderID detaches the finished order from the avatar that offered it.
			m_cur_owner.CurOrderID = 0;
		}
		
		CloseUI();
	}

	public void OnPurchaseCancel(GameBehaviour owner)
	{
		
	}

	public override void OnClickCancelOrder()
	{
		base.OnClickCancelOrder ();

		if(m_cur_owner != null)
		{
			m_cur_owner.CurOrderID = 0;
		}
	}

	void UpdateMesh(int proto_id)
	{
		if(ModelRoot == null)
		{
			return;
		}
		
		// The mesh is only rebuilt when the prototype changes; a prototype ID of 0 or less just
		// removes the old mesh.
		if(m_cur_avatar_proto_id != proto_id)
		{
			if(m_cur_mesh_obj != null)
			{
				GameObject.Destroy(m_cur_mesh_obj);
			}
			
			m_cur_avatar_proto_id = proto_id;

			if(m_cur_avatar_proto_id > 0)
			{
				GameObject obj = WorldManager.Instance.GetAvatarMesh(m_cur_avatar_proto_id);

				if(obj != null)
				{
					m_cur_mesh_obj = Common.CreateMeshObject(obj, ModelRoot);
					m_cur_mesh_obj.transform.localRotation = Quaternion.identity;
					
					m_cur_animation = m_cur_mesh_obj.GetComponent<Animation>();
					
					m_cur_mesh_renders = m_cur_mesh_obj.GetComponentsInChildren<MeshRenderer>();
					for(int i=0;i<m_cur_mesh_renders.Length ;i++)
					{
						MeshRenderer v = m_cur_mesh_renders[i];
						
						// Each material's render queue is raised by 35, for example from 2000 to
						// 2035.
						v.material.renderQueue += 35;
					}
				}
			}
		}
	}

	protected override void CloseUI()
	{
		// Inside an order board the popup stays open after confirm or cancel.
		if(m_order_board == null)
		{
			base.CloseUI ();
		}
	}
}
