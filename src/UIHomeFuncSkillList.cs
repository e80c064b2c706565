/*
 * Runs the skill tab of the home screen for the avatar of the owning UIHome. Create and Refresh
 * read that avatar, and UpdateList builds one block per non-passive skill found in SkillDB.
 * UpdateSkillListStatus badges each block that can be upgraded or evolved and asks the owner to
 * refresh its content list. Events for tribe soul and for skill study, forget and upgrade refresh
 * the soul label and badges. Choosing a block loads it into the detail panel, and reset asks for
 * confirmation before resetting each skill tree.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CroodsLibs;

public class UIHomeFuncSkillList : UITabContentBase
{
	public delegate void DgtOnHomeSkillOpened(UIHomeFuncSkillList uiskill);
	/// <summary>
	/// Raised at the end of every Refresh with this tab as the argument.
	/// </summary>
	public static DgtOnHomeSkillOpened OnHomeSkillOpened;

	public GameObject PrefabSkillItem;
	public GameObject SkillRoot;
	public UILabel LableLeftPoint = null;
	public UIHomeSkillBlock UISkillDetail = null;

	[HideInInspector]
	public UIHome OwnerUIHome;
	List<UIHomeSkillBlock> m_skill_obj_list;

	public AudioClip AudioClipReset = null;

	public List<UIHomeSkillBlock> SkillObjList { get { return m_skill_obj_list; } }

	AvatarInst m_cur_avatar_inst = null;
	/// <summary>
	/// Zero means no skill has been chosen yet; Refresh then clicks the first block.
	/// </summary>
	int m_cur_skill_id = 0;

	protected override void Awake()
	{
		base.Awake();
		
		// These events are reached through type names, so OnDestroy removes the same handlers to
		// stop calls into a destroyed tab.
		TribeInst.OnTribeInstSoulUpdated += OnTribeInstSoulUpdated;
		AvatarInfo.OnAvatarInstStudySkill += OnAvatarInstStudySkill;
		AvatarInfo.OnAvatarInstForgetSkill += OnAvatarInstForgetSkill;
		AvatarInfo.OnAvatarInstUpgradeSkill += OnAvatarInstUpgradeSkill;
		UIHomeSkillBlock.OnHomeSkillBlockSelected += OnOtherHomeSkillBlockSelected;
		
		m_skill_obj_list = new List<UIHomeSkillBlock>();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		
		TribeInst.OnTribeInstSoulUpdated -= OnTribeInstSoulUpdated;
		AvatarInfo.OnAvatarInstStudySkill -= OnAvatarInstStudySkill;
		AvatarInfo.OnAvatarInstForgetSkill -= OnAvatarInstForgetSkill;
		AvatarInfo.OnAvatarInstUpgradeSkill -= OnAvatarInstUpgradeSkill;
		UIHomeSkillBlock.OnHomeSkillBlockSelected -= OnOtherHomeSkillBlockSelected;
	}
	

	public override void Create(Building owner, UITabPanelBase owner_tabs, UITabPanelBase.FuncMenu func)
	{
		base.Create(owner, owner_tabs, func);
		OwnerUIHome = owner_tabs as UIHome;
		MyFuncType = LocalData.UIFuncType.HomeSkillList;
		
		m_cur_avatar_inst = OwnerUIHome.MyAvatarInst;

		UpdateList();
	}

	public override void Refresh()
	{
		base.Refresh();
		
		m_cur_avatar_inst = OwnerUIHome.MyAvatarInst;

		if (m_cur_avatar_inst != null)
		{
			UpdateHomeTips();
			
			if (m_cur_skill_id == 0 
			    && m_skill_obj_list.Count > 0)
			{
				m_skill_obj_list[0].OnClick();
			}
		}

		if(OnHomeSkillOpened!=null)
		{
			OnHomeSkillOpened(this);
		}
	}

	void UpdateHomeTips()
	{
		if (LableLeftPoint != null)
		{
			// Shows the tribe's Soul count, the currency this tab spends.
			LableLeftPoint.text = OwnerUIHome.MyTribeInst.Soul.ToString();
		}
	}

	void OnTribeInstSoulUpdated(TribeInst tribe_inst)
	{
		// Soul changes of other tribes are ignored.
		if(OwnerUIHome.MyTribeInst.ID ==tribe_inst.ID)
		{
			UpdateHomeTips();
			UpdateSkillListStatus();
		}
	}

	void UpdateList()
	{
		if (m_cur_avatar_inst == null)
		{
			return;
		}
		
		foreach (UIHomeSkillBlock item in m_skill_obj_list)
		{
			UnityEngine.Object.Destroy(item.gameObject);
		}
		
		m_skill_obj_list.Clear();

		{
			// Positions use the skill index, not the number of blocks made, so skipped skills
			// leave gaps: i = 0, 1, 2 give y = 190, 2, -186.
			for (int i = 0; i < m_cur_avatar_inst.MyData.SkillIDs.Length; ++i)
			{
				int skill_id = m_cur_avatar_inst.MyData.SkillIDs[i];
				// Skips ids of zero or below and ids missing from SkillDB.
				if (skill_id > 0 && LocalDataManager.Instance.DataBank.SkillDB.ContainsKey(skill_id))
				{
					
					LocalData.SkillData skill_data = LocalDataManager.Instance.DataBank.SkillDB[skill_id];
					if (skill_data.MyType != LocalData.SkillType.Passive)
					{
						GameObject obj = Common.CreateObject(PrefabSkillItem, SkillRoot);
						UIHomeSkillBlock uiitem = obj.GetComponent<UIHomeSkillBlock>();
						uiitem.Create(m_cur_avatar_inst, skill_id);
						
						obj.transform.localPosition = new UnityEngine.Vector3(0f, 190f - 188f * i, 0f);
						
						m_skill_obj_list.Add(uiitem);
					}
				}
			}
		}

		UpdateSkillListStatus();
	}

	void UpdateSkillListStatus()
	{
		m_remain_count = 0;

		for (int i = 0; i < m_skill_obj_list.Count; ++i)
		{
			UIHomeSkillBlock obj = m_skill_obj_list[i];
			
			// A block counts when it can be upgraded or evolved; UpdateNums gets 1 for a badge and
			// 0 for none.
			if (obj.CanUpgrade || obj.CanEvolution)
			{
				m_remain_count++;
				
				obj.UpdateNums(1);
			}
			else
			{
				obj.UpdateNums(0);
			}
		}

		if (OwnerUIHome != null)
		{
			OwnerUIHome.UpdateFuncContentList();
		}
	}

	/// <summary>
	/// Study and forget events refresh the tab for any avatar, while upgrade events are filtered by
	/// avatar id.
	/// </summary>
	void OnAvatarInstStudySkill(int inst_id, int skill_id)
	{
		UpdateHomeTips();
		UpdateSkillListStatus();
	}

	void OnAvatarInstForgetSkill(int inst_id, int skill_id)
	{
		UpdateHomeTips();
		UpdateSkillListStatus();
	}

	void OnAvatarInstUpgradeSkill(AvatarInst avatar_inst, int skill_id)
	{
		if (m_cur_avatar_inst != null && avatar_inst.ID == m_cur_avatar_inst.ID)
        {
			UpdateSkillListStatus();
		}
	}

	public override void CloseUI()
	{		
		SetUIVisible(false);
	}

	void OnClickReset(GameObject obj)
	{
		// Prompts only when the avatar has skill ids; the answer arrives in OnConfirm.
		if (m_cur_avatar_inst.MyData.SkillIDs.Length > 0)
		{
			ConfirmDlg confirmDlg = UIManager.Instance.CreateConfirmDialog(Localization.Get("ResetSkillTree"), string.Empty, Localization.Get("Confirm"), null);
			confirmDlg.OnDlgConfirm = OnConfirm;
		}
	}

	void OnConfirm(bool confirm)
	{
		if (confirm)
		{
			for (int i = 0; i < m_cur_avatar_inst.MyData.SkillIDs.Length; ++i)
			{
				// The reset goes to the network only when the local reset succeeded and the game
				// is online; the sound plays on any confirmation.
				if(m_cur_avatar_inst.ResetSkillTree(m_cur_avatar_inst.MyData.SkillIDs[i]) && AccountInfo.WorkingOnNetwork)
				{ 
					NetworkDispatcher.Instance.SubmitAvatarResetSkillTree(m_cur_avatar_inst.ID, m_cur_avatar_inst.MyData.SkillIDs[i]);
				}
			}

			if (AudioClipReset != null) {
				Common.PlaySound(AudioClipReset);
			}
		}
	}

	void OnOtherHomeSkillBlockSelected(UIHomeSkillBlock skill_block)
	{
		// Choosing the same skill again does nothing, so the detail panel is rebuilt only on a
		// change.
		if (skill_block.SkillID != m_cur_skill_id) 
		{
			m_cur_skill_id = skill_block.SkillID;

			if (UISkillDetail != null)
			{
				UISkillDetail.Create(m_cur_avatar_inst, m_cur_skill_id);
			}
		}
	}
}
