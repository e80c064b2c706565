/*
 * Fills the product info view from the product table: icon, name, description, production time,
 * and the input resources with the player's remaining stock. It adds a lock badge when the owner
 * building's grade is too low, and IsEnable reports that grade check to UIFactory, which shows or
 * hides its produce button. Create also picks a go-to target by product type: the home pool, the
 * first farm, or a matching building. OnClickGo closes all UIs and moves the camera to that
 * target.
 */
using UnityEngine;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class UIFactoryInfoBase : MonoBehaviour
{
	public UIButton UIBtnGo;

	public UILabel UILabelName;
	
	public UILabel UILabelInfo;
	
	public UISprite UISpriteIcon;
	
	public UILabel UILabelTime;
	
	public GameObject PrefabProductItem;
	
	public GameObject ResourceRoot;
	
	public GameObject BuildingRoot;
	
	public GameObject LockRoot;
	
	public GameObject PrefabLockItem;

	public UISprite UISpriteGoIcon;
	
	public UILabel UILabelGoName;
	
	public GameObject GoRoot;

	private ProductData m_product_data;
	
	private GameBehaviour m_target_behaviour;

	private GameObject m_cur_lock_obj = null;

	private bool m_is_enable = true;

	private BetterList<GameObject> m_cur_item_obj_list = new BetterList<GameObject>();

	public bool IsEnable
	{
		get
		{
			return m_is_enable;
		}
	}

	private void Awake()
	{
	}

	public void Create(Building owner, int pid)
	{
		m_product_data = LocalDataManager.Instance.DataBank.ProductDB[pid];

		m_target_behaviour = null;

		m_is_enable = true;
		// Products with grade 0, or with no owner, are always enabled. Otherwise the owner's grade
		// must reach the requirement, e.g. grade 2 against a requirement of 3 is locked.
		if(m_product_data.BuildingGrade > 0 && owner != null)
		{
			m_is_enable = owner.MyInst.Grade >= m_product_data.BuildingGrade;
		}

		// The previous lock badge is removed on each call, so repeated Create calls do not stack
		// badges.
		if(m_cur_lock_obj != null)
		{
			Object.Destroy(m_cur_lock_obj);
		}

		if(!m_is_enable && this.PrefabLockItem != null && this.LockRoot != null)
		{
			m_cur_lock_obj = Common.CreateObject(PrefabLockItem, LockRoot);
			m_cur_lock_obj.GetComponent<UILockItem>().Create(owner.MyData.Name, m_product_data.BuildingGrade, true);
		}

		if(UISpriteIcon != null)
		{
			UISpriteIcon.spriteName = m_product_data.Icon;
			UISpriteIcon.MakePixelPerfect();
		}
		
		if(this.UILabelName != null)
		{
			this.UILabelName.text = m_product_data.Name;
		}
		
		if(this.UILabelInfo != null)
		{
			this.UILabelInfo.text = m_product_data.Info;
		}
		
		if(this.UILabelTime != null)
		{
			if(m_product_data.ProduceTime > 0)
			{
				UILabelTime.text = Common.GetTimeStringBySeconds(Mathf.CeilToInt(m_product_data.ProduceTime));
			}
			else
			{
				UILabelTime.gameObject.SetActive(false);
			}
		}

		if(this.PrefabProductItem != null && this.ResourceRoot != null)
		{
			// Input rows are rebuilt on each call. Only resources with a positive cost get a row,
			// stacked 90 px apart, so the third row shown sits at y = -180.
			for(int i = 0; i < m_cur_item_obj_list.size; ++i)
			{
				UnityEngine.Object.Destroy(m_cur_item_obj_list[i]);
			}

			m_cur_item_obj_list.Clear();

			int item_index = 0;

			foreach(var kv in m_product_data.ProduceResources)
			{
				int prod_id = kv.Key;
				int cost_num = kv.Value;

				if(cost_num > 0)
				{
					int remain_product = AccountInfo.MyTribe.GetRemainProductStorage(prod_id);

					GameObject obj = Common.CreateObject(this.PrefabProductItem, this.ResourceRoot);
					obj.GetComponent<UIPriceItem>().Create(ProductType.Product, prod_id, cost_num, remain_product, true);
					obj.transform.localPosition = new Vector3(0, -90f * item_index, 0);

					m_cur_item_obj_list.Add(obj);

					++item_index;
				}
			}
		}

		bool show_goto = false;

		if(BuildingRoot != null && m_product_data != null)
		{
			// Fish targets the home pool; crops target the first farm, if any exists.
			if(m_product_data.MyType == CroodsLibs.LocalData.ProductType.Fish)
			{
				m_target_behaviour = HomeManager.Instance.MyPool;

				if(this.UISpriteGoIcon != null)
				{
					this.UISpriteGoIcon.spriteName = "YuPiaoTuBiao01";
					this.UISpriteGoIcon.MakePixelPerfect();
				}
				
				if(this.UILabelGoName != null)
				{
					this.UILabelGoName.text = Localization.Get("Pool");
				}
				
				show_goto = true;
			}
			else if(m_product_data.MyType == CroodsLibs.LocalData.ProductType.Crops)
			{
				if(WorldManager.Instance.FarmList != null && WorldManager.Instance.FarmList.size > 0)
				{
					m_target_behaviour = WorldManager.Instance.FarmList[0];
				}

				if(this.UISpriteGoIcon != null)
				{
					this.UISpriteGoIcon.spriteName = "Sickle";
					this.UISpriteGoIcon.MakePixelPerfect();
				}
				
				if(this.UILabelGoName != null)
				{
					this.UILabelGoName.text = Localization.Get("Farm");
				}
				
				show_goto = true;
			}
			else if(m_product_data.MyType == CroodsLibs.LocalData.ProductType.Animal
			        || m_product_data.MyType == CroodsLibs.LocalData.ProductType.BBQ
			        || m_product_data.MyType == CroodsLibs.LocalData.ProductType.Bread
			        || m_product_data.MyType == CroodsLibs.LocalData.ProductType.Soup
			        || m_product_data.MyType == CroodsLibs.LocalData.ProductType.Tool
			        || m_product_data.MyType == CroodsLibs.LocalData.ProductType.Money
			        || m_product_data.MyType == CroodsLibs.LocalData.ProductType.Woods)
			{
				if(this.UISpriteGoIcon != null)
				{
					this.UISpriteGoIcon.gameObject.SetActive(false);
				}

				// The first building that is not a mine and makes either this exact product or
				// this product type becomes the target, and a model of its instance is built under
				// BuildingRoot.
				for(int i = 0; i < WorldManager.Instance.BuildingList.size; ++i)
				{
					Building building = WorldManager.Instance.BuildingList[i];

					if(building.MyData.MyType != CroodsLibs.LocalData.BuildingType.Mine)
					{
						if(building.MyData.ProductID == m_product_data.ProductID
						   || building.MyData.MyProductType == m_product_data.MyType)
						{
							m_target_behaviour = building;
							break;
						}
					}
				}

				if(m_target_behaviour != null && BuildingRoot != null)
				{
					Common.Instance.CreateBuildingModelItem(((Building)m_target_behaviour).MyInst, BuildingRoot, 0.3f);
				}

				show_goto = true;
			}
		}

		// GoRoot shows whenever the type has a go-to rule, but the go button also needs a target
		// to have been found.
		if(UIBtnGo != null)
		{
			UIBtnGo.gameObject.SetActive(show_goto && m_target_behaviour != null);
		}

		if(GoRoot != null)
		{
			GoRoot.SetActive(show_goto);
		}
	}
	
	public void OnClickGo()
	{
		if(m_target_behaviour != null)
		{
			// The panel destroys itself before clearing UIs and moving the camera; Destroy takes
			// effect at the end of the frame, so the rest of this method still runs.
			Destroy(this.gameObject);
			
			UIManager.Instance.ClearUIs();

			WorldManager.Instance.MoveCameraToTarget(m_target_behaviour, 0f, 0.5f);
			Common.Instance.ShowIndicator(m_target_behaviour);
		}
	}

	public void OnClickCloseButton()
	{
		Destroy(this.gameObject);
	}
}
