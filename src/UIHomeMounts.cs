/*
 * Tab page that lists every horse product in a row sorted by grade, shows the selected horse's
 * details, and lets the player buy or equip it. Create links the owning home UI and spawns a hero
 * preview once; Refresh rebuilds the horse row and selects the avatar's current horse. Selecting
 * stores the horse's product data, updates every item's status, then fills name, info, skill,
 * preview mount and the buy/equip controls. Buying pays from stored resources or through a diamond
 * substitute dialog and then equips the horse; local changes are made first and sent to the server
 * only when working online.
 */
using UnityEngine;
using System.Collections.Generic;
using HorseData = CroodsLibs.LocalData.HorseData;
using ProductType = CroodsLibs.LocalData.ProductType;
using ProductData = CroodsLibs.LocalData.ProductData;

public class UIHomeMounts : UITabContentBase
{
	public delegate void DgtOnUIHomeMountsOpened(UIHomeMounts owner_ui);
	public delegate void DgtOnUIHomeMountsSelectHorse(UIHomeMounts owner_ui, int horse_id);
	/// <summary>
	/// Raised after each Refresh and after each selection, once the panel has been updated.
	/// </summary>
	public static DgtOnUIHomeMountsOpened OnUIHomeMountsOpened;
	public static DgtOnUIHomeMountsSelectHorse OnUIHomeMountsSelectHorse;
	public GameObject PrefabHero;
	public GameObject HeroModRoot;
	UIAvatarItem m_cur_hero_item;
	public UIAvatarItem CurAvatarItem{get{return m_cur_hero_item;}}
	public GameObject PrefabHorseItem;
	public GameObject HorseRoot;
	public UILabel LableName;
	public UILabel LableInfo;

	public UILabel UILabelSkillName;
	public UILabel UILabelSkillInfo;
	public UILabel LabelBuyOrSet;
	public UILabel UILabelMoney;
	public UISprite UISpriteMoney;
	public UISprite UISpriteSkillIcon;
	public UIButton ButtonSet;
	public UIButton ButtonBuy;
	[HideInInspector]public UIHome OwnerUIHome;
	private ProductData m_horse_product_data;
	private List<UIHorseItem> m_horse_item_list = new List<UIHorseItem>();
	public List<UIHorseItem> CurHorseItemList{get{return m_horse_item_list;}}
	private int m_cur_sel_horse_id;
	public int CurSelHorseID{get{return m_cur_sel_horse_id;}}

	protected override void Awake()
	{
		base.Awake();
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
	}

	public override void Create (Building owner, UITabPanelBase owner_tabs, UITabPanelBase.FuncMenu func)
	{
		base.Create (owner, owner_tabs, func);
		// owner_tabs must be a UIHome; otherwise the cast yields null and later uses of
		// OwnerUIHome fail.
		OwnerUIHome = owner_tabs as UIHome;
		MyFuncType = CroodsLibs.LocalData.UIFuncType.HomeOverview;

		// The preview is created only while none exists, so repeated Create calls reuse the first
		// one.
		if(PrefabHero != null && HeroModRoot != null && OwnerUIHome.MyAvatarInst != null && m_cur_hero_item == null)
		{
			GameObject hero_item_obj = Common.CreateObject(PrefabHero, HeroModRoot);
			m_cur_hero_item = hero_item_obj.GetComponent<UIAvatarItem>();
			m_cur_hero_item.Create(OwnerBuilding, this, OwnerUIHome.MyAvatarInst, Common.GameState.Battle);
		}
	}

	public override void Refresh ()
	{
		base.Refresh ();
		UpdateItemList();
		// Needs Create to have run first, since it reads the avatar through OwnerUIHome.
		OnSelectHorse(OwnerUIHome.MyAvatarInst.HorseInstID);
		if(OnUIHomeMountsOpened != null) OnUIHomeMountsOpened(this);
	}

	/// <summary>
	/// Destroys and rebuilds every horse item; each sits 155 units right of the last, so the third
	/// is at x=310.
	/// </summary>
	private void UpdateItemList()
	{
		for(int i=0; i<m_horse_item_list.Count; ++i)
		{
			Destroy(m_horse_item_list[i].gameObject);
		}
		m_horse_item_list.Clear();
		List<ProductData> pdatalist = CroodsLibs.LocalDataManager.Instance.DataBank.GetProductsByType(ProductType.Horse);
		// Ascending grade, looked up in HorseDB by each product's ProductID.
		pdatalist.Sort(CompareHorseGrade);
		for(int i=0; i<pdatalist.Count; ++i)
		{
			ProductData pdata = pdatalist[i];
			GameObject horse_obj = Common.CreateObject(PrefabHorseItem, HorseRoot);
			UIHorseItem horse_item = horse_obj.GetComponent<UIHorseItem>();
			horse_item.Create(pdata, this);
			m_horse_item_list.Add(horse_item);
			horse_obj.transform.localPosition = new Vector3(155f*i, 0f, 0f);
		}
	}

	private int CompareHorseGrade(ProductData pdata0, ProductData pdata1)
	{
		HorseData hdata0 = CroodsLibs.LocalDataManager.Instance.DataBank.HorseDB[pdata0.ProductID];
		HorseData hdata1 = CroodsLibs.LocalDataManager.Instance.DataBank.HorseDB[pdata1.ProductID];
		return hdata0.Grade.CompareTo(hdata1.Grade);
	}

	private void UpdateItemListStatus()
	{
		for(int i=0; i<m_horse_item_list.Count; ++i)
		{
			m_horse_item_list[i].UpdateStatus();
		}
		UpdateHorseInfo();
	}

	public void OnClickAvatar()
	{
		if(m_cur_hero_item != null) m_cur_hero_item.PlayAction();
	}

	public void OnSelectHorse(int horse_id)
	{
		m_cur_sel_horse_id = horse_id;
		// The horse id is used directly as the ProductDB key; UpdateHorseInfo then reads HorseDB
		// with this product's ID.
		m_horse_product_data = CroodsLibs.LocalDataManager.Instance.DataBank.ProductDB[horse_id];
		UpdateItemListStatus();
		if(OnUIHomeMountsSelectHorse != null)
			OnUIHomeMountsSelectHorse(this, horse_id);
	}

	private void UpdateHorseInfo()
	{
		HorseData hdata = CroodsLibs.LocalDataManager.Instance.DataBank.HorseDB[m_horse_product_data.ID];
		// A SkillID above zero means the horse carries a skill; otherwise the three skill widgets
		// are hidden.
		if(hdata.SkillID > 0)
		{
			if(UILabelSkillName != null) UILabelSkillName.gameObject.SetActive(true);
			if(UILabelSkillInfo != null) UILabelSkillInfo.gameObject.SetActive(true);
			if(UISpriteSkillIcon != null) UISpriteSkillIcon.gameObject.SetActive(true);

			CroodsLibs.LocalData.SkillData sdata = CroodsLibs.LocalDataManager.Instance.DataBank.SkillDB[hdata.SkillID];
			if(UILabelSkillName != null)
				UILabelSkillName.text = sdata.Name;
			if(UILabelSkillInfo != null)
				UILabelSkillInfo.text = sdata.Info;
			if(UISpriteSkillIcon != null)
				UISpriteSkillIcon.spriteName = sdata.Icon;
		}
		else
		{
			if(UILabelSkillName != null) UILabelSkillName.gameObject.SetActive(false);
			if(UILabelSkillInfo != null) UILabelSkillInfo.gameObject.SetActive(false);
			if(UISpriteSkillIcon != null) UISpriteSkillIcon.gameObject.SetActive(false);
		}

		if(m_cur_hero_item != null )
		{
			m_cur_hero_item.MyAvatar.UpdateHorse(hdata.ID);
		}

		if(LableInfo != null)
			LableInfo.text = hdata.Info;
		if(LableName != null)
			LableName.text = hdata.Name;

		// Three cases: the horse already ridden hides both buttons, an owned horse shows Set, and
		// any other shows Buy with its price.
		int curHorseId = OwnerUIHome.MyAvatarInst.HorseInstID;
		if(curHorseId == hdata.ID )
		{
			if(ButtonSet != null)ButtonSet.gameObject.SetActive(false);
			if(ButtonBuy != null)ButtonBuy.gameObject.SetActive(false);
			if(LabelBuyOrSet != null)LabelBuyOrSet.text = Localization.Get("HorseInfo");
		}
		else if(OwnerUIHome.MyTribeInst.ExistsHorse(hdata.ID))
		{
			if(ButtonSet != null) ButtonSet.gameObject.SetActive(true);
			if(ButtonBuy != null)ButtonBuy.gameObject.SetActive(false);
			if(LabelBuyOrSet != null)LabelBuyOrSet.text = Localization.Get("NeedEquipHorse");
		}
		else
		{
			if(ButtonSet != null)ButtonSet.gameObject.SetActive(false);
			if(ButtonBuy != null)ButtonBuy.gameObject.SetActive(true);
			if(LabelBuyOrSet != null)LabelBuyOrSet.text = Localization.Get("NeedBuyHorse");

			if(UISpriteMoney != null)
			{
				ProductData pdata = CroodsLibs.LocalDataManager.Instance.DataBank.ProductDB[m_horse_product_data.ResourceID1];
				UISpriteMoney.spriteName = pdata.Icon;
			}
			if(UILabelMoney != null)
			{
				// The price text is built from the required amount of ResourceID1 and how much of
				// it is in storage.
				int remain = AccountInfo.MyTribe.GetRemainProductStorage(m_horse_product_data.ResourceID1);
				UILabelMoney.text = Common.GetNeedNumString(m_horse_product_data.ResourceNum1, remain);
			}
		}
	}

	public override void CloseUI()
	{
		this.SetUIVisible(false);
	}

	public void OnClickBuyHorse()
	{
		// Stored resources are tried first; if short, the diamond dialog offers the purchase and
		// calls back on confirm.
		bool enoughRes = OwnerUIHome.MyTribeInst.ValidStorage(m_horse_product_data.ProduceResources);
		if(enoughRes)
		{
			DoBuyHorse(m_horse_product_data.ProductID, true);
		}
		else
		{
			UIDiamondInstead dlg = UIManager.Instance.CreateDiamondInstead(null, m_horse_product_data);
			dlg.OnPurchaseConfirm = OnPurchaseBuildConfirm;
			dlg.OnPurchaseCancel = OnPurchaseBuildCancel;
		}
	}

	/// <summary>
	/// useRes is true when paying from storage and false when the purchase came through the diamond
	/// dialog; a successful purchase is equipped at once.
	/// </summary>
	private void DoBuyHorse(int horse_id, bool useRes)
	{
		if(OwnerUIHome.MyTribeInst.BuyHorse(horse_id, useRes))
		{
			if(AccountInfo.WorkingOnNetwork)
			{
				NetworkDispatcher.Instance.SubmitBuyHorseByTH(OwnerUIHome.MyTribeInst.ID, horse_id, useRes);				
			}
			CommonNetwork.Instance.BeginWarning(Localization.Get("BuyNewHorse"), Color.white);
			OnClickSetHorse();
		}
	}

	public void OnClickSetHorse()
	{
		// The horse is changed locally first; the server hears of it, and statuses refresh, only
		// when that succeeds.
		if(m_horse_product_data.ID > 0 && OwnerUIHome.MyAvatarInst.ChangeHorse(m_horse_product_data.ID))
		{
			if(AccountInfo.WorkingOnNetwork)
			{
				NetworkDispatcher.Instance.SubmitSetCurHorse(OwnerUIHome.MyAvatarInst.ID, m_horse_product_data.ID);
			}
			CommonNetwork.Instance.BeginWarning(Localization.Get("ChangeHorseFinish"), Color.white);
			UpdateItemListStatus();
		}
	}

	void OnPurchaseBuildConfirm(GameBehaviour owner, ProductData pdata)
	{
		// Buys only if the confirmed product is still the selected horse, so a selection changed
		// while the dialog was open buys nothing.
		if(pdata.ProductID == m_horse_product_data.ProductID)
		{
			DoBuyHorse(m_horse_product_data.ProductID, false);
		}
	}
	
	/// <summary>
	/// Cancelling the diamond dialog needs no action here.
	/// </summary>
	void OnPurchaseBuildCancel(GameBehaviour owner)
	{}
}
