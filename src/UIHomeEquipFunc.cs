/*
 * Tab content that lists one equip type for the current avatar. Create reads the avatar from the
 * owning UIHomeEquip and takes the equip type from the tab's ID. UpdateEquipList then rebuilds one
 * item per equip of that type available to the avatar's proto. The selected entry is kept in one
 * of two fields. m_cur_equipInst holds an owned instance and shows the Upgrade button.
 * m_cur_equipID holds a not-yet-owned equip ID and shows the Build button. Selecting one clears
 * the other. OnChangeEquips sets an ID selection and rebuilds the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CroodsLibs;

public class UIHomeEquipFunc : UITabContentBase
{
	public GameObject ObjRoot;
	public GameObject PrefabUIItem;
	
	public GameObject EquipRoot;
	public GameObject PrefabEquipItem;
	public GameObject PrefabEquipType;

    public GameObject NextEquipRoot;

	public UILabel UILableAtt;
	public GameObject BtnEquipUpgrade;
	public GameObject BtnEquipBuild;

	AvatarInst m_cur_avatar;
	LocalData.EquipType m_equip_type;
	UIHomeEquip m_ownerui_homeequip;
	EquipInst m_cur_equipInst;
	int m_cur_equipID;
	
	public override void Create(Building owner, UITabPanelBase owner_tabs, UITabPanelBase.FuncMenu func)
	{
		base.Create(owner, owner_tabs, func);
		
		m_ownerui_homeequip = owner_tabs as UIHomeEquip;
		m_cur_avatar = m_ownerui_homeequip.CurAvatarInst;
		// The tab's ID doubles as the equip type, so tab IDs must match EquipType values.
		m_equip_type = (LocalData.EquipType)func.ID;
		
		UpdateEquipList();
	}

	/// <summary>
	/// Items built by the last UpdateEquipList; they are destroyed at the start of the next
	/// rebuild.
	/// </summary>
	List<GameObject> localSubEquips = new List<GameObject>();

	void UpdateEquipList()
	{
		foreach (GameObject item in localSubEquips)
		{
			// Immediate destruction takes the old items out of the grid before the new ones are
			// added and repositioned.
			GameObject.DestroyImmediate(item);
		}
		
		localSubEquips.Clear();

		// Stays 0 when the avatar has no item of this type equipped; if several match, the last
		// one in the list wins.
		int cur_equipid = 0;
		for (int i = 0; i < m_cur_avatar.EquipInstList.Count; i++)
		{
			EquipInst inst = m_cur_avatar.EquipInstList[i];
			
			if (inst != null)
			{
				LocalData.EquipData data = LocalDataManager.Instance.DataBank.EquipDB[inst.ProtoID];
				LocalData.EquipType _type = data.MyType;
				
				if (_type == m_equip_type)
				{
					cur_equipid = inst.ProtoID;
				}
			}
		}
		List<LocalData.EquipData> list = LocalDataManager.Instance.DataBank.GetEquipListByAvatar(m_cur_avatar.ProtoID);
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i].MyType == m_equip_type)
			{
				EquipInst[] equipinsts = EquipInfo.Instance.GetEquipInstsByEquipID(m_cur_avatar.ID, list[i].ID);
				// When the avatar owns copies of an equip, only the first instance is listed.
				if (equipinsts.Length > 0)
				{
					// An owned item is selected only when no not-yet-owned ID is pending and it is
					// the equipped one.
					if (m_cur_equipID == 0)
					{
						bool selected = (cur_equipid == equipinsts[0].ProtoID) ? true : false;
						InsertInst(equipinsts[0], selected);
					}
					else
					{
						InsertInst(equipinsts[0], false);
					}
					
				}
				else
				{
                    // An unowned entry is selected only while no instance is selected and its ID
                    // equals the pending m_cur_equipID.
                    if (m_cur_equipInst == null && m_cur_equipID != 0)
					{
						bool selected = (m_cur_equipID == list[i].ID) ? true : false;
						InsertByEquipID(list[i].ID, selected);  
					}
					else
					{
						InsertByEquipID(list[i].ID, false);  
                    }
				}
			}
		}
        // Marks the grid to reposition its children after the rebuild.
        NextEquipRoot.GetComponent<UIGrid>().repositionNow = true;
	}
	


	void InsertByEquipID(int EquipID, bool selected)
	{
		GameObject v = Common.CreateObject(PrefabEquipItem, NextEquipRoot);
		v.GetComponent<UIEquipItem>().Create(EquipID, this.gameObject, selected);
        v.GetComponent<UIEquipItem>().IsChild = true;

		if (selected)
		{
			// Selecting an unowned entry clears the instance and shows Build, the counterpart of
			// InsertInst's Upgrade.
			LocalData.EquipData edata = LocalDataManager.Instance.DataBank.EquipDB[EquipID];
			SetLableText(edata);	
			m_cur_equipInst = null;			
			m_cur_equipID = EquipID;
			ChangeUpgradeOrBuild(false);
		}
		localSubEquips.Add(v);
	}
	
	void InsertInst(EquipInst inst, bool selected)
	{
		GameObject v = Common.CreateObject(PrefabEquipItem, NextEquipRoot);
		v.GetComponent<UIEquipItem>().Create(inst, this.gameObject, selected);
        v.GetComponent<UIEquipItem>().IsChild = true;

		if (selected)
		{
			LocalData.EquipData edata = LocalDataManager.Instance.DataBank.EquipDB[inst.ProtoID];
			SetLableText(edata);
			m_cur_equipInst = inst;
			m_cur_equipID = 0;
			ChangeUpgradeOrBuild(true);
		}
		localSubEquips.Add(v);
	}
	void SetLableText(LocalData.EquipData edata)
	{
		if (UILableAtt != null)
		{
			int Grade = edata.Grade;
			// Grade 0 is treated as grade 1, so base stats still count once.
			if (Grade == 0)
			{
				Grade = 1;
			}
			// Each bonus is the equip stat times grade, rounded up. For example, Att 7 at grade 3
			// gives 21, shown as a green "(+21)" after the avatar's current value.
			String HP1 = SetAddAtrib(Mathf.CeilToInt(edata.HP * Grade));
			String MP1 = SetAddAtrib(Mathf.CeilToInt(edata.MP * Grade));
			String HPRecover1 = SetAddAtrib(Mathf.CeilToInt(edata.HPRecover * Grade));
			String MPRecover1 = SetAddAtrib(Mathf.CeilToInt(edata.MPRecover * Grade));
			// Both defence lines show the avatar's single CurDef value, each with its own equip
			// bonus from Defs[0] and Defs[1].
			String Def1 = SetAddAtrib(Mathf.CeilToInt(edata.Defs[0] * Grade));
			String Def2 = SetAddAtrib(Mathf.CeilToInt(edata.Defs[1] * Grade));
			String Att1 = SetAddAtrib(Mathf.CeilToInt(edata.Att * Grade));
			String AttSpeed1 = SetAddAtrib(Mathf.CeilToInt(edata.AttSpeed * Grade));
			String MoveSpeed1 = SetAddAtrib(Mathf.CeilToInt(edata.MoveSpeed * Grade));
			String AttTypeS;
			// Only AttType 1 uses the AtkType1 caption; any other value uses AtkType2.
			if (m_cur_avatar.AttType == 1)
			{
				AttTypeS = Localization.Get("AtkType1");
			}
			else
			{
				AttTypeS = Localization.Get("AtkType2");
			}

			UILableAtt.text = 	  Localization.Get("HP") + " : " + Mathf.CeilToInt(m_cur_avatar.CurHP).ToString() + HP1
					+ "\n" + Localization.Get("MP") + " : " + Mathf.CeilToInt(m_cur_avatar.CurMP).ToString() + MP1
					+ "\n" + Localization.Get("HPRecover") + " : " + Mathf.CeilToInt(m_cur_avatar.CurHPRecover).ToString() + HPRecover1
					+ "\n" + Localization.Get("MPRecover") + " : " + Mathf.CeilToInt(m_cur_avatar.CurMPRecover).ToString() + MPRecover1
					+ "\n" + AttTypeS + " : " + Mathf.CeilToInt(m_cur_avatar.CurAtt).ToString() + Att1
					+ "\n" + Localization.Get("DefType0") + " : " + Mathf.CeilToInt(m_cur_avatar.CurDef).ToString() + Def1
			        + "\n" + Localization.Get("DefType1") + " : " + Mathf.CeilToInt(m_cur_avatar.CurDef).ToString() + Def2
					+ "\n" + Localization.Get("AtkSpeed") + " : " + Mathf.CeilToInt(m_cur_avatar.CurAttSpeed).ToString() + AttSpeed1
					+ "\n" + Localization.Get("MoveSpeed") + " : " + Mathf.CeilToInt(m_cur_avatar.CurMoveSpeed).ToString() + MoveSpeed1;
		}
	}

	String SetAddAtrib(int i)
	{
		// Uses NGUI colour markup with [-] closing the colour. For example, -5 becomes red "(-5)"
		// and 8 becomes green "(+8)". Zero returns an empty string so no bonus is shown.
		if (i < 0)
		{
			return "[ff0000](" + i.ToString() + ")[-]";
		}
		else if (i > 0)
		{
			return "[00ff00](+" + i.ToString() + ")[-]";
		}
		else
		{
			return String.Empty;
		}
	}

	public void ChangeUpgradeOrBuild(bool IsChangeUpgrade)
	{
		// Nothing changes unless both buttons are assigned.
		if (BtnEquipBuild != null && BtnEquipUpgrade != null)
		{
			if (IsChangeUpgrade)
			{
				BtnEquipBuild.SetActive(false);
				BtnEquipUpgrade.SetActive(true);
			}
			else
			{
				BtnEquipBuild.SetActive(true);
				BtnEquipUpgrade.SetActive(false);
			}
		}
	}

	public void OnChangeEquips(int equip_id, bool IsUpgrade)
	{
		ChangeUpgradeOrBuild(IsUpgrade);
		// An ID of 0 only switches the buttons and rebuilds; the current selection is kept.
		if (equip_id != 0)
		{
			LocalData.EquipData edata = LocalDataManager.Instance.DataBank.EquipDB[equip_id];
			m_cur_equipID = equip_id;
			m_cur_equipInst = null;

			SetLableText(edata);
		}

		UpdateEquipList();
	}

	public void OnChangeEquipsByEquipInstID(int equip_id, bool IsUpgrade)
	{
	}
}
