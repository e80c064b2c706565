/*
 * Equip icon that shows an equip's icon, name, info and grade. On each static
 * UIHomeEquipList.OnSelectEquip event it shows its select sprite when its equip type matches. It
 * subscribes in Awake and unsubscribes in OnDestroy, so destroyed icons receive no further events.
 */
using UnityEngine;
using CroodsLibs;

public class UIHomeEquipIcon : MonoBehaviour
{
	public UIButton UIBtnIcon;
	public UINums UINumsIcon;
	public UILabel UILabelName;
	public UILabel UILabelInfo;
	public UILabel UILabelGrade;

	public UISprite UISpriteIcon;
	public UISprite UISpriteSelect;
	
	[HideInInspector]
	public EquipInst MyInst;

	[HideInInspector]
	public LocalData.EquipData MyData;

	void Awake()
	{
		UIHomeEquipList.OnSelectEquip += OnSelectEquip;
	}
	
	void OnDestroy()
	{
		UIHomeEquipList.OnSelectEquip -= OnSelectEquip;
	}

	public void Create(Building owner, UIBuilding owner_ui, EquipInst equip_inst, LocalData.EquipData equip_data)
	{
		MyInst = equip_inst;
		MyData = equip_data;

		// With a button assigned, the icon goes on the button's normal sprite and UISpriteIcon is
		// not touched.
		if (UIBtnIcon != null)
		{
			UIBtnIcon.normalSprite = MyData.Icon;
		}
		else if (UISpriteIcon != null)
		{
			UISpriteIcon.spriteName = MyData.Icon;
		}

		if (UILabelGrade != null)
		{
			// An owned instance's grade overrides the data grade; a null instance shows the base
			// grade.
			int v = MyData.Grade;
			if (MyInst != null)
			{
				v = MyInst.Grade;
			}
            UILabelGrade.text = v.ToString();
		}

		if (UILabelName != null)
		{
			UILabelName.text = MyData.Name;
		}
		
		if (UILabelInfo != null)
		{
			UILabelInfo.text = MyData.Info;
		}
	}

	void OnClickSelect(bool selected)
	{
		if (UISpriteSelect != null)
		{
			UISpriteSelect.gameObject.SetActive(selected);
		}
	}


	void OnSelectEquip(Building owner, UIHomeEquipList owner_ui, LocalData.EquipType etype)
	{
		// The highlight is on when the selected type matches this icon's type and hidden
		// otherwise.
		OnClickSelect((MyData.MyType == etype));
	}
}
