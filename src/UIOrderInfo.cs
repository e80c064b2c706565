/*
 * Shows one order inside a building panel: the ordering tribe's name and info text, either a 3D
 * avatar mesh or an icon sprite, a row of reward items and a row of required products. Create
 * fills these from an OrderInst and must run after Awake, because Awake allocates the item lists
 * and wires the buttons. Accepting finishes the order from storage or opens a diamond-substitution
 * dialog whose confirm callback finishes it, and rejecting goes to OrderManager. The view destroys
 * itself when OrderManager raises a finish or reject event for its own order.
 */
using UnityEngine;
using System.Collections.Generic;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class UIOrderInfo : UIBuildingItem
{
	public UIButtonBase UIBtnAccept;
	public UIButtonBase UIBtnReject;
	public GameObject PrefabPriceItem;
	public GameObject PriceRoot;
	public GameObject ProductsRoot;
	public GameObject PrefabProductItem;
	public UILabel UILabelInfo;
	
	[HideInInspector]
	public OrderInst MyInst = null;
	
	BetterList<GameObject> m_price_item_list = null;
	BetterList<GameObject> m_product_item_list = null;

	int m_last_avatar_id = 0;

	float m_width = 120f;
	float m_pro_item_offset = -86.0f;

	protected override void Awake()
	{
		base.Awake();

		// These are static events, so OnDestroy must remove the same handlers or destroyed
		// instances would still be invoked.
		OrderManager.OnOrderReject += OnOrderReject;
		OrderManager.OnOrderFinish += OnOrderFinish;

		m_price_item_list = new BetterList<GameObject>();
		m_product_item_list = new BetterList<GameObject>();

		if(UIBtnAccept != null)
		{
			// The click message is delivered by method name to this GameObject, so renaming
			// OnClickAccept or OnClickReject breaks the buttons.
			UIBtnAccept.UIBtnMsgClick.target = gameObject;
			UIBtnAccept.UIBtnMsgClick.functionName = "OnClickAccept";
		}

		if(UIBtnReject != null)
		{
			UIBtnReject.UIBtnMsgClick.target = gameObject;
			UIBtnReject.UIBtnMsgClick.functionName = "OnClickReject";
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		OrderManager.OnOrderReject -= OnOrderReject;
		OrderManager.OnOrderFinish -= OnOrderFinish;
	}

	public void Create(Building owner, UIBuilding owner_ui, OrderInst inst)
	{
		Create(owner, owner_ui, inst.ID);

		MyInst = inst;
		
		if(UILabelName != null)
		{
			UILabelName.text = MyInst.MyTribeInst.Name;
		}
		
		if(UILabelInfo != null)
		{
			UILabelInfo.text = MyInst.Info;
		}
		
		// Fallback avatar prototype, used when the tribe's master avatar has no prototype and for
		// the icon of orders without a tribe.
		int avatar_proto_id = 909;
		
		// Orders with a tribe show the master avatar's mesh and hide the icon sprite; other orders
		// show the fallback avatar's icon instead.
		if(MyInst.TribeInstID > 0)
		{
			TribeInst tyinst = TribeInfo.Instance.GetTribeInst(MyInst.TribeInstID);
			int avst_inst_id = tyinst.MasterInstID;
			
			int proto_id = AvatarInfo.Instance.GetProtoIDByInstID(avst_inst_id);
			
			if(proto_id > 0)
			{
				avatar_proto_id = proto_id;
			}
			
			InitMesh(avatar_proto_id);
			
			if(UISpriteIcon != null)
			{
				UISpriteIcon.gameObject.SetActive(false);
			}	
		}
		else
		{
			AvatarData ad = LocalDataManager.Instance.DataBank.AvatarDB[avatar_proto_id];
			
			if(UISpriteIcon != null)
			{
				UISpriteIcon.gameObject.SetActive(true);
				UISpriteIcon.spriteName = ad.Icon;
				UISpriteIcon.MakePixelPerfect();
			}
		}
		
		UpdatePriceList();
		UpdateProductList();
	}
	
	void InitMesh(int proto_id)
	{
		// Skips rebuilding when the same prototype is already shown, so repeated Create calls for
		// the same avatar keep the existing mesh.
		if(ModelRoot == null || m_last_avatar_id == proto_id)
		{
			return;	
		}
		
		if(m_cur_mesh_obj != null)
		{
			GameObject.Destroy(m_cur_mesh_obj);
		}
		
		m_last_avatar_id = proto_id;
		
		GameObject obj = WorldManager.Instance.GetAvatarMesh(proto_id);
		
		m_cur_mesh_obj = Common.CreateMeshObject(obj, ModelRoot);
		m_cur_mesh_obj.transform.localRotation = Quaternion.identity;
		
		m_cur_mesh_renders = m_cur_mesh_obj.GetComponentsInChildren<MeshRenderer>();
		
		for(int i=0;i<m_cur_mesh_renders.Length ;i++)
		{
			MeshRenderer v = m_cur_mesh_renders[i];

			if(ItemShader != null)
			{
				v.material.shader = ItemShader;
			}

			// Each renderer's material queue is raised by 50, for example from 2000 to 2050, so
			// the model draws after geometry in the lower queue.
			v.material.renderQueue += 50;
		}

		if(m_cur_mesh_color == null && m_cur_mesh_renders.Length > 0)
		{
			if(m_cur_mesh_color == null)
			{
				m_cur_mesh_color = gameObject.AddComponent<MeshColor>();
			}

			m_cur_mesh_color.UpdateMeshes(m_cur_mesh_renders);
		}
	}

	void UpdatePriceList()
	{
		// Old entries are destroyed before rebuilding so repeated calls do not stack duplicates.
		for(int i=0;i<m_price_item_list.size ;i++)
		{
			Destroy(m_price_item_list[i]);
		}

		m_price_item_list.Clear();

		for(int i=0;i<MyInst.Rewards.Count ;i++)
		{
			StorageInst sinst = MyInst.Rewards[i];

			GameObject ins_obj = CreateProdItem(PrefabPriceItem, PriceRoot, ProductType.Product, sinst.ProductID, sinst.Count);

			// The position comes from the count already added, so entries sit m_width apart: the
			// third reward lands at x = 240.
			ins_obj.transform.localPosition = new Vector3(m_width * m_price_item_list.size, 0f, 0f);
			m_price_item_list.Add(ins_obj);
		}
	}

	void UpdateProductList()
	{
		for(int i=0;i<m_product_item_list.size ;i++)
		{
			Destroy(m_product_item_list[i]);
		}

		m_product_item_list.Clear();

		for(int i=0;i<MyInst.Products.Count ;i++)
		{
			StorageInst sinst = MyInst.Products[i];
			
			GameObject ins_obj = CreateProdItem(PrefabProductItem, ProductsRoot, ProductType.Product, sinst.ProductID, sinst.Count);
			// Uses the same spacing shifted by m_pro_item_offset: the first product sits at x =
			// -86 and the second at 34.
			ins_obj.transform.localPosition = new Vector3(m_width * m_product_item_list.size + m_pro_item_offset, 0f, 0f);
			m_product_item_list.Add(ins_obj);
		}
	}

	GameObject CreateProdItem(GameObject prefab, GameObject root, ProductType ptype, int pid, int nums)
	{
		GameObject obj = Common.CreateObject(prefab, root);

		UIPriceItem pitem = obj.GetComponent<UIPriceItem>();

		pitem.Create(ptype, pid, nums, -1, false);

		return obj;
	}

	public void OnClickReject()
	{
		OrderManager.Instance.RejectOrder(MyInst);
	}

	public void OnClickAccept()
	{
		// Counts for a ProductID that appears more than once in Products are summed.
		Dictionary<int, int> dict = new Dictionary<int, int>();
		
		for(int i=0;i<MyInst.Products.Count ;i++)
		{
			StorageInst sinst = MyInst.Products[i];
			
			int prev_count;
			dict.TryGetValue(sinst.ProductID, out prev_count);
			dict[sinst.ProductID] = prev_count + sinst.Count;
		}

		// When storage covers every summed count, the order is finished using resources; otherwise
		// the shortfall goes to a diamond dialog.
		if( AccountInfo.MyTribe.ValidStorage(dict) )
		{
			DoOrderResult(true);
			
			return;
		}

		ProductData pdata = new ProductData();
		// The order ID is stored in the ProductData so OnPurchaseConfirm can tell this order's
		// purchase apart from others.
		pdata.ID = MyInst.ID;
		pdata.ProduceResources = dict;
		
		UIDiamondInstead ui = UIManager.Instance.CreateDiamondInstead(OwnerBuilding, pdata);
		
		ui.OnPurchaseConfirm = OnPurchaseConfirm;
		ui.OnPurchaseCancel = OnPurchaseCancel;

		return;
	}

	void DoOrderResult(bool use_res)
	{
		OrderManager.Instance.FinishOrder(MyInst, use_res);
	}


	public void OnPurchaseConfirm(GameBehaviour owner, ProductData pdata)
	{
		// Both the owning building and the order ID must match, since the callback arrives through
		// the shared dialog.
		if(owner == OwnerBuilding && pdata.ID == MyInst.ID)
		{
			
			// false marks the diamond path, as opposed to the true passed when storage sufficed.
			DoOrderResult(false);
		}
	}

	public void OnPurchaseCancel(GameBehaviour owner)
	{
		
	}

	void OnOrderFinish(OrderInst inst)
	{
		// Only the panel bound to the finished order removes itself; other order panels ignore the
		// event.
		if(MyInst == inst)
		{
			Destroy(gameObject);
		}
	}

	void OnOrderReject(OrderInst inst)
	{
		if(MyInst == inst)
		{
			Destroy(gameObject);
		}
	}
}
