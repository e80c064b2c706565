/*
 * Shows one product in the factory list: its name, description, icon and production time from the
 * product table. It locks the product when the building's grade is below the product's
 * requirement. A click on produce asks the BuildingFactory to queue the product and returns the
 * UIFactory panel to its produce view.
 */
using UnityEngine;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class UIFactoryIcon : UIBuildingItem
{
	public UILabel UILabelInfo;

	public UISprite UISpriteBG;

	public UIButton UIBtnInfo;

	public UILabel UILabelCount;

	public UILabel UILabelTime;

	public GameObject PriceRoot;

	public UIFactory OwnerUIFactory;

	public GameObject PrefabPriceItem;

	public GameObject PrefabLockItem;

	[HideInInspector]
	public int ProductID = 0;

	private ProductData m_product_data;
	
	private BuildingFactory m_building_factory;

	private BetterList<GameObject> m_price_obj_list;

	protected override void Awake()
	{
		base.Awake();

		m_price_obj_list = new BetterList<GameObject>();
	}

	public override void Create(GameBehaviour owner, UIGameBehavier owner_ui, int id)//owner = FactoryBuilding
	{
		base.Create(owner, owner_ui, id);

		ProductID = id;

		OwnerUIFactory = owner_ui as UIFactory;

		m_building_factory = owner as BuildingFactory;

		m_product_data = LocalDataManager.Instance.DataBank.ProductDB[ProductID];

		// A locked product gets Enable false, a lock badge under PriceRoot naming the building and
		// the required grade, a black icon, and a hidden click button.
		if(this.OwnerBuilding.MyInst.Grade < m_product_data.BuildingGrade)
		{
			this.Enable = false;

			if(this.PrefabLockItem != null)
			{
				GameObject lock_item = Common.CreateObject(PrefabLockItem, PriceRoot);
				UILockItem uilock = lock_item.GetComponent<UILockItem>();
				uilock.Create(OwnerBuilding.MyData.Name, m_product_data.BuildingGrade, true);

				m_price_obj_list.Add(lock_item);
			}
		}

		if(this.UILabelName != null)
		{
			this.UILabelName.text = m_product_data.Name;
		}

		if(this.UILabelInfo != null)
		{
			this.UILabelInfo.text = m_product_data.Info;
		}

		if(this.UISpriteIcon != null)
		{
			this.UISpriteIcon.spriteName = m_product_data.Icon;
			this.UISpriteIcon.MakePixelPerfect();
			
			if(!Enable)
			{
				this.UISpriteIcon.color = Color.black;
			}
			else
			{
				this.UISpriteIcon.color = Color.white;
			}
		}

		if(this.UIBtnMsgClick != null)
		{
			this.UIBtnMsgClick.gameObject.SetActive(this.Enable);
		}

		if(this.UILabelCount != null)
		{
			this.UILabelCount.text = string.Empty;
		}

		if(this.UILabelTime != null)
		{
			// Rounds down, e.g. 90.5 seconds shows as 90.
			UILabelTime.text = Common.GetTimeStringBySeconds(Mathf.FloorToInt(m_product_data.ProduceTime));
		}
	}

	/// <summary>
	/// Both owner references are set in Create through as-casts, so either is null if its owner is
	/// of another type.
	/// </summary>
	public void OnClickFactoryProduce()
	{
		if(m_building_factory != null)
		{
			m_building_factory.TryProduce(ProductID);
		}
		
		if(OwnerUIFactory != null)
		{
			OwnerUIFactory.ShowProduceRoot(true);
		}
	}
}
