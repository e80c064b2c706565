/*
 * Home screen panel. Awake rebuilds its function tab list. Create finds the player's tribe from
 * the account and takes its master avatar. It then either shows the panel with the screen mask or,
 * when built for caching, keeps it inactive with no mask. The mask is closed on CloseUI only for a
 * non-cached panel. Every Refresh raises OnUIHomeOpened after the base refresh.
 */
using UnityEngine;
using CroodsLibs;

public class UIHome : UITabPanelBase
{
	public static DgtOnUIHomeOpened OnUIHomeOpened;
	public delegate void DgtOnUIHomeOpened(UIHome owner_ui);

	bool m_for_cache = false;

	[HideInInspector]
	public AvatarInst MyAvatarInst;
	[HideInInspector]
	public TribeInst MyTribeInst;

	protected override void Awake()
	{
		base.Awake();

		FuncTabList.Clear();
		FuncMenu menu;
		menu = new FuncMenu();
		menu.ID = 0;
		menu.Name = Localization.Get("Property");
		menu.OnRight = false;
		FuncTabList.Add(menu);
		menu = new FuncMenu();
		menu.ID = 1;
		menu.Name = Localization.Get("Skill");
		menu.OnRight = false;
		FuncTabList.Add(menu);
		menu.ID = 2;
		menu.Name = Localization.Get("Equip");
		menu.OnRight = false;
        menu.DefaultID = 1;
		FuncTabList.Add(menu);
		menu = new FuncMenu();
		menu.ID = 3;
		menu.Name = Localization.Get("Horse");
		menu.OnRight = false;
		FuncTabList.Add(menu);
	}

	public bool ForCache
	{
		get
		{
			return m_for_cache;
		}
	}

	public void Create(Building owner, bool for_cache)
	{
		// If the tribe lookup fails, MyAvatarInst keeps its previous value.
		MyTribeInst = TribeInfo.Instance.GetTribeInst(AccountInfo.TribeInstID);
		if (MyTribeInst != null)
		{
			MyAvatarInst = MyTribeInst.MasterAvatarInst;
		}

		Create(owner);
		m_for_cache = for_cache;

		if (!m_for_cache)
		{
			Common.Instance.ShowMask(false);
		}

		// A cached instance is deactivated right away but still runs OnSelectFunc so its current
		// tab content is prepared.
		gameObject.SetActive(!m_for_cache);

		OnSelectFunc(CurFunc);
	}

	public override  void Refresh()
	{
		base.Refresh();

		if (OnUIHomeOpened != null)
		{
			OnUIHomeOpened(this);
		}
	}

	public override void CloseUI()
	{
		if (!m_for_cache)
		{
			Common.Instance.CloseMask();
		}

		base.CloseUI();
	}
}
