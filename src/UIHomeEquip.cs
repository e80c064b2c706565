/*
 * Equipment panel with Strengthen and Make tabs for one avatar. The three-argument Create stores
 * the avatar and equip type before calling Create(owner), whose override picks the chosen avatar
 * or falls back to the tribe's master avatar. Start shows the mask and selects that avatar, which
 * re-runs the current tab. CloseUI closes the mask before the base close.
 */
using System;
using UnityEngine;
using CroodsLibs;

public class UIHomeEquip : UITabPanelBase
{
	public GameObject HeroRoot;
	public GameObject PrefabHeroIcon;
	
	[HideInInspector]
	public AvatarInst CurAvatarInst;
	
	private AvatarInst m_selected_avatar;
	
	LocalData.EquipType StrengthenType = LocalData.EquipType.Body;
	
	protected override void Awake()
	{
		base.Awake();
		
		FuncMenu menu;
		menu = new FuncMenu();
		menu.ID = 0;

		menu.Name = Localization.Get("Strengthen");
		menu.OnRight = false;
        // Both tabs default to the equip type stored in StrengthenType when Awake runs.
        menu.DefaultID = (int)StrengthenType;        
		FuncTabList.Add(menu);

		FuncMenu menu2;
		menu2 = new FuncMenu();
		menu2.ID = 1;
		menu2.Name = Localization.Get("Make");
        menu2.DefaultID = (int)StrengthenType;
		menu2.OnRight = false;
		FuncTabList.Add(menu2);
	}
	
	public void Create(Building owner0, LocalData.EquipType type, AvatarInst selected_avatar)
	{
		m_selected_avatar = selected_avatar;
		// Both fields must be set before Create(owner), because the override reads
		// m_selected_avatar.
		StrengthenType = type;
		Create(owner0);
	}
	
	public override void Create(Building owner)
	{
		base.Create(owner);
		
		if (m_selected_avatar == null)
		{
			CurAvatarInst = AccountInfo.MyTribe.MasterAvatarInst;
		}
		else
		{
			CurAvatarInst = m_selected_avatar;
		}
	}

	protected override void Start()
	{
		base.Start ();
		
		Common.Instance.ShowMask(false);

		OnSelectHero(CurAvatarInst);
	}

	void OnClickHeroIcon(GameObject obj)
	{
		UIAvatarSelectorItem item = obj.GetComponent<UIAvatarSelectorItem>();
		OnSelectHero(item.MyInst);
	}

	void OnSelectHero(AvatarInst inst)
	{
		CurAvatarInst = inst;
		OnSelectFunc(CurFunc);
	}

	public override void OnDragControlClick(GameObject obj)
	{
		// Unlike the base rule, clicks on the owner also close this panel; only objects whose name
		// contains "Chest" keep it open.
		if (!(obj.name.Contains("Chest")))
		{
			CloseUI();
		}
	}
	
	public override void CloseUI()
	{
		Common.Instance.CloseMask();
		base.CloseUI();
	}
	
}
