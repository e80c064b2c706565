/*
 * Shows the building's avatar instances as a grid of icons, plus a detail panel for one selected
 * instance. Create stores the owner as a BuildingTechnology, and Refresh needs that. Refresh then
 * rebuilds the icons from MyAvatarInstList and selects the instance whose ID matches the
 * building's ProductID. Clicking an icon goes through OnClickFactoryInfo to ShowFactoryInfo, which
 * fills WarriorInfoRoot and raises OnSelectAvatar. A static avatar-update subscription lives from
 * Awake to OnDestroy. It closes the UI when the shown instance changes.
 */
using CroodsLibs;
using static CroodsLibs.LocalData;
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

[AddComponentMenu("NGUI/UI/UITechnology")]
public class UITechnology : UIBuilding
{
	public delegate void DgtOnSelectAvatar(UITechnology owner_uid, AvatarInst inst);

	public delegate void DgtOnUITechnologyOpened(UITechnology owner_ui);

	public static UITechnology.DgtOnUITechnologyOpened OnUITechnologyOpened;

	public static UITechnology.DgtOnSelectAvatar OnSelectAvatar;

	public GameObject WarriorListRoot;

	public GameObject PrefabWarriorItem;

	public UIWarriorInfoBase WarriorInfoRoot;

	[HideInInspector]
	public BuildingTechnology OwnerBuildingTechnology;

	private AvatarInst m_cur_avatar_inst;

	private BetterList<UIWarriorIcon> m_cur_icon_list = new BetterList<UIWarriorIcon>();

	public BetterList<UIWarriorIcon> WarriorIconList
	{
		get
		{
			return m_cur_icon_list;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		CroodsLibs.AvatarInst.OnAvatarInstUpdate += new CroodsLibs.AvatarInst.DgtOnAvatarInstUpdate(OnAvatarInstUpdate);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// Removing a freshly built delegate works because delegates compare equal by target and
		// method.
		CroodsLibs.AvatarInst.OnAvatarInstUpdate -= new CroodsLibs.AvatarInst.DgtOnAvatarInstUpdate(OnAvatarInstUpdate);
	}

	public override void Create(Building owner)
	{
		base.Create(owner);
		// This explicit cast throws if the owner building is not a BuildingTechnology.
		OwnerBuildingTechnology = (BuildingTechnology)OwnerBuilding;
	}

	public override void Refresh()
	{
		base.Refresh();
		Common.Instance.ShowMask(false);
		UpdateProductList();
		// A ProductID of zero or less skips the lookup, so no instance is preselected from it.
		if (this.OwnerBuilding.ProductID > 0)
		{
			for (int i = 0; i < this.OwnerBuildingTechnology.MyAvatarInstList.size; i++)
			{
				AvatarInst avatarInst = this.OwnerBuildingTechnology.MyAvatarInstList[i];
				if (avatarInst.ID == this.OwnerBuilding.ProductID)
				{
					m_cur_avatar_inst = avatarInst;
					ShowFactoryInfo(avatarInst);
					break;
				}
			}
		}
		// Refresh never clears m_cur_avatar_inst, so the panel is hidden only if no instance has
		// been selected on any refresh.
		if (m_cur_avatar_inst == null)
		{
			HideWarriorInfo();
		}
		if (OnUITechnologyOpened != null)
		{
			OnUITechnologyOpened(this);
		}
	}

	public override void CloseUI()
	{
		base.CloseUI();
		Common.Instance.CloseMask();
	}

	protected virtual void UpdateProductList()
	{
		// Old icons are destroyed before rebuilding so repeated refreshes do not stack duplicates.
		for (int i = 0; i < m_cur_icon_list.size; i++)
		{
			UnityEngine.Object.Destroy(m_cur_icon_list[i].gameObject);
		}
		m_cur_icon_list.Clear();
		if (PrefabWarriorItem != null && WarriorListRoot != null)
		{
			for (int j = 0; j < OwnerBuildingTechnology.MyAvatarInstList.size; j++)
			{
				AvatarInst avatarInst = OwnerBuildingTechnology.MyAvatarInstList[j];
				GameObject gameObject = Common.CreateObject(PrefabWarriorItem, WarriorListRoot);
				UIWarriorIcon component = gameObject.GetComponent<UIWarriorIcon>();
				component.Create(OwnerBuilding, this, avatarInst);
				if (component.UIBtnMsgClick != null)
				{
					// NGUI binds this handler by method name, so renaming OnClickFactoryInfo
					// silently breaks icon clicks.
					EventDelegate value = new EventDelegate(this, "OnClickFactoryInfo");
					component.UIBtnMsgClick.onClick.Add(value);
				}
				// An instance with ID 7 yields "WarriorItem_7".
				gameObject.name = "WarriorItem_" + avatarInst.ID.ToString();
				m_cur_icon_list.Add(component);
			}
			WarriorListRoot.GetComponent<UIGrid>().Reposition();
		}
	}

	public void OnClickFactoryInfo()
	{
		GameObject gameObject = UIButton.current.gameObject;
		// The clicked button may be a child of the icon or the icon itself, so the parent is
		// checked first and then the button.
		UIWarriorIcon uIWarriorIcon = gameObject.transform.parent.gameObject.GetComponent<UIWarriorIcon>();
		if (uIWarriorIcon == null)
		{
			uIWarriorIcon = gameObject.GetComponent<UIWarriorIcon>();
		}
		if (uIWarriorIcon != null)
		{
			ShowFactoryInfo(uIWarriorIcon.MyAvatarInst);
		}
	}

	private void ShowFactoryInfo(AvatarInst curAvaInst)
	{
		// Instances not in this building's list are ignored.
		if (WarriorInfoRoot != null && OwnerBuildingTechnology.MyAvatarInstList.Contains(curAvaInst))
		{
			WarriorInfoRoot.gameObject.SetActive(true);
			WarriorInfoRoot.Create(OwnerBuilding, curAvaInst, true);
			if (OnSelectAvatar != null)
			{
				OnSelectAvatar(this, curAvaInst);
			}
		}
	}

	private void HideWarriorInfo()
	{
		if (WarriorInfoRoot != null)
		{
			WarriorInfoRoot.gameObject.SetActive(false);
		}
	}

	private void OnAvatarInstUpdate(AvatarInst avatar_inst)
	{
		// Compared by ID, not by reference, since the update may deliver a different object for
		// the same instance.
		if (WarriorInfoRoot != null && WarriorInfoRoot.MyInst.ID == avatar_inst.ID)
		{
			CloseUI();
		}
	}
}
