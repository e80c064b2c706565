/*
 * Builds a vertical tree of skill items for one avatar, starting from a root skill and recursing
 * through its child skills. Create stores the avatar and root id, then UpdateSkillTree destroys
 * the previous items and connector lines and rebuilds them through CreateItem, which places each
 * node one row below its parent and draws a line back to it with DrawLineSkill. Study, forget and
 * reset events cause a rebuild only when they name this avatar and a skill already in the tree.
 * Clicking an item raises the static selection callback, and the reset button asks for
 * confirmation before resetting the tree locally and, when online, on the server.
 */
using System.Collections.Generic;
using UnityEngine;
using DataBank = CroodsLibs.LocalDataManager;
using ProductData = CroodsLibs.LocalData.ProductData;
using AvatarInst = CroodsLibs.AvatarInst;
using SkillData = CroodsLibs.LocalData.SkillData;

public class UIHomeFuncSkillTree : MonoBehaviour
{
	public delegate void DgtOnHomeSkillTreeOpened(UIHomeFuncSkillTree uitree);
	/// <summary>
	/// Raised at the end of every rebuild, after the item list has been refilled.
	/// </summary>
	public static DgtOnHomeSkillTreeOpened OnHomeSkillTreeOpened;
	public delegate void DgtOnFuncSelectSkill(int avatar_id, int skill_id);
	/// <summary>
	/// Raised from OnClickItem with the avatar's ProtoID, not its instance ID, plus the clicked
	/// skill id.
	/// </summary>
	public static DgtOnFuncSelectSkill OnFuncSelectSkill;
	public GameObject PrefabSkillInfo;
	public GameObject ItemRoot;
	public GameObject PrefabSkillItem;
	public UIButton UIBtnReset;
	public EffectBase PrefabEffectStudied;
	public AudioClip AudioClipStudied;
	public AudioClip AudioClipReset;
	[HideInInspector]public AvatarInst CurAvatarInst;
	public GameObject PrefabLine;
	private BetterList<UIHomeFuncSkillItem> m_cur_skill_item_list;
	/// <summary>
	/// Skill ids in the tree as last built; the three avatar event handlers test membership here to
	/// decide whether to rebuild.
	/// </summary>
	private List<int> m_cur_skill_id_list;
	private List<GameObject> m_line_obj_list = new List<GameObject>();
	private int m_root_skill_id;
	private GameObject m_cur_item_obj;
	/// <summary>
	/// Number of nodes that can be studied now and that the tribe's soul can pay for, recomputed
	/// from zero on each rebuild.
	/// </summary>
	protected int m_remain_count;
	public BetterList<UIHomeFuncSkillItem> SkillItemList { get { return m_cur_skill_item_list; } }
	public int RemainCount { get { return m_remain_count; } }
	/// <summary>
	/// Horizontal offset for a branch column; the 134 height below is the vertical step per tree
	/// level.
	/// </summary>
	private float m_width = 110;
	private float m_height = 134;
	private int SkillItemCount;
	/// <summary>
	/// True only for the first CreateItem call of a rebuild, so the root node gets no connector
	/// line.
	/// </summary>
	private bool IsStartPos;
	void Awake()
	{
		// Static events hold a reference to this component, so each subscription is removed again
		// in OnDestroy.
		CroodsLibs.AvatarInfo.OnAvatarInstStudySkill += OnAvatarInstStudySkill;
		CroodsLibs.AvatarInfo.OnAvatarInstForgetSkill += OnAvatarInstForgetSkill;
		CroodsLibs.AvatarInfo.OnAvatarInstResetSkill += OnAvatarInstResetSkill;

		m_cur_skill_item_list = new BetterList<UIHomeFuncSkillItem>();
		m_cur_skill_id_list = new List<int>();
	}

	void OnDestroy()
	{
		CroodsLibs.AvatarInfo.OnAvatarInstStudySkill -= OnAvatarInstStudySkill;
		CroodsLibs.AvatarInfo.OnAvatarInstForgetSkill -= OnAvatarInstForgetSkill;
		CroodsLibs.AvatarInfo.OnAvatarInstResetSkill -= OnAvatarInstResetSkill;
	}

	/// <summary>
	/// Until this runs CurAvatarInst is null and every avatar event is ignored.
	/// </summary>
	public void Create(UIHomeFuncSkillList ownerui, AvatarInst avatar, int skill_id)
	{
		CurAvatarInst = avatar;
		m_root_skill_id = skill_id;
		UpdateSkillTree();
	}

	void OnAvatarInstStudySkill(int inst_id, int skill_id)
	{
		if(CurAvatarInst != null && CurAvatarInst.ID == inst_id && m_cur_skill_id_list.Contains(skill_id))
		{
			// The rebuild runs first so the study effect is attached to the new item objects
			// rather than to ones just destroyed.
			UpdateSkillTree();
			if(PrefabEffectStudied != null)
			{
				for(int i=0; i<m_cur_skill_item_list.size; ++i)
				{
					if(m_cur_skill_item_list[i].SkillID == skill_id)
					{
						GameObject effect_obj = Common.CreateObject(PrefabEffectStudied.gameObject, m_cur_skill_item_list[i].gameObject);
						effect_obj.GetComponent<EffectBase>().Create(m_cur_skill_item_list[i].UISpriteIcon.spriteName);
					}
				}
			}
			if(AudioClipStudied != null)
				Common.PlaySound(AudioClipStudied);
		}
	}

	void OnAvatarInstForgetSkill(int inst_id, int skill_id)
	{
		if(CurAvatarInst != null && CurAvatarInst.ID == inst_id && m_cur_skill_id_list.Contains(skill_id))
		{
			UpdateSkillTree();
		}
	}

	void OnAvatarInstResetSkill(int inst_id, int skill_id)
	{
		if(CurAvatarInst != null && CurAvatarInst.ID == inst_id && m_cur_skill_id_list.Contains(skill_id))
		{
			UpdateSkillTree();
		}
	}

	private void UpdateSkillTree()
	{
		m_remain_count = 0;
		for(int i=0; i<m_cur_skill_item_list.size; ++i)
		{
			Destroy(m_cur_skill_item_list[i].gameObject);
		}
		m_cur_skill_item_list.Clear();
		for(int i=0; i<m_line_obj_list.Count; ++i)
		{
			if(m_line_obj_list[i] != null) Destroy(m_line_obj_list[i]);
		}
		m_line_obj_list.Clear();
		m_cur_skill_id_list = new List<int>();
		m_cur_item_obj = null;

		// The root item itself lands one step lower: y = 185 - 134 = 51, its children at 51 - 134
		// = -83.
		Vector3 tree_root_pos = new Vector3(0f, 185f, 0f);
		IsStartPos = true;
		CreateItem(m_root_skill_id, tree_root_pos, 0);
		if(OnHomeSkillTreeOpened != null) OnHomeSkillTreeOpened(this);
	}

	/// <summary>
	/// Scratch endpoints shared with DrawLineSkill, written just before each call to it.
	/// </summary>
	Vector3 lastSkillMapPos = Vector3.zero;
	Vector3 targetSkillMapPos = Vector3.zero;
	/// <summary>
	/// Recursive depth-first placement; line picks the column: 0 centre (x=0), 1 left (x=-55), 2
	/// right (x=+55), and any other value falls back to x=0.
	/// </summary>
	private void CreateItem(int skill_id, Vector3 par_pos, int line)
	{
		m_cur_skill_id_list.Add(skill_id);

		SkillData skill_data = DataBank.Instance.DataBank.SkillDB[skill_id];
		GameObject item_obj = Common.CreateObject(PrefabSkillItem, ItemRoot);
		UIHomeFuncSkillItem uiitem = item_obj.GetComponent<UIHomeFuncSkillItem>();
		// The last argument tells the item whether the tribe's current soul covers this skill's
		// cost.
		uiitem.Create(CurAvatarInst, skill_id, AccountInfo.MyTribe.Soul >= skill_data.Soul ? true : false);
		m_cur_skill_item_list.Add(uiitem);
		EventDelegate.Add(uiitem.UIBtnClick.onClick, OnClickItem);
		item_obj.name = "SkillItem_" + skill_id.ToString();
		// A node counts as studyable when it is not studied yet and its parent skill is in use;
		// only affordable ones add to RemainCount.
		if(!CurAvatarInst.CheckSkillStudied(skill_id) && CurAvatarInst.CheckSkillInUse(skill_data.ParentID))
		{
			item_obj.name = "SkillCanStudy_" + skill_id.ToString();
			if(AccountInfo.MyTribe.Soul >= skill_data.Soul)
				m_remain_count++;
		}
		else if(CurAvatarInst.CheckSkillInUse(skill_id) && m_cur_item_obj == null)
		{
			// Only the first in-use skill met in depth-first order is kept.
			m_cur_item_obj = item_obj;
		}

		float item_x = 0f;
		float item_y = par_pos.y - m_height;
		if(line == 1)
		{
			item_x = -m_width/2;
			
		}
		else if(line == 2)
		{
			item_x = m_width/2;
		}
		Vector3 item_pos = new Vector3(item_x, item_y, 0f);

		item_obj.transform.localPosition = item_pos;

		lastSkillMapPos = par_pos;
		targetSkillMapPos = item_pos;


		// The line runs from the parent's position to this item; it is skipped for the root and
		// whenever the parent sits exactly at the origin.
		if(lastSkillMapPos != Vector3.zero && PrefabLine != null && !IsStartPos)
		{
			DrawLineSkill();
		}
		IsStartPos = false;

		// Children are listed under this string key in SkillParentByAvatar.
		string avatar_skill_key = "0_" + skill_id.ToString();
		if(DataBank.Instance.DataBank.SkillParentByAvatar.ContainsKey(avatar_skill_key))
		{
			List<SkillData> sondatalist = DataBank.Instance.DataBank.SkillParentByAvatar[avatar_skill_key];
			for(int i=0; i<sondatalist.Count; ++i)
			{
				SkillData sondata = sondatalist[i];
				int addSum = 0;
				// A single child inherits the parent's column; with two, the first gets line+1 and
				// the second line+2. Parent on 0 gives 1 (left) and 2 (right); parent on 1 gives 2
				// and 3, and 3 maps to x=0.
				if(sondatalist.Count>1)
				{
					addSum = (i+1);
				}
				CreateItem(sondata.ID, item_pos, addSum + line);
			}
		}
	}

	/// <summary>
	/// Atan only returns -90..90 degrees, so the sign of Asin(y/l) flips the result by 180 when the
	/// two disagree. Child at (-55,-134) from its parent: Atan(134/55) is 67.7 degrees, z is
	/// negative, so the angle becomes 247.7, pointing down-left. Straight down, y/x is -Infinity,
	/// giving -90 with no flip.
	/// </summary>
	private void DrawLineSkill()
	{
		//drawing line
		
		Vector3 EndPos = lastSkillMapPos - targetSkillMapPos;
		float x = -EndPos.x;
		float y = -EndPos.y;
		float l = EndPos.magnitude;
		
		float radian = Mathf.Atan(y/x);
		float z = Mathf.Asin(y/l);
		
		
		// 0.017453292 is pi/180, turning radians into degrees.
		float angle = radian / 0.017453292f;
		if((z>0f && radian<0f) || (z<0f && radian>0f))
			angle += 180;
		
		GameObject sprite_finish = Common.CreateObject(PrefabLine, ItemRoot);
		m_line_obj_list.Add(sprite_finish);
		sprite_finish.transform.localPosition = lastSkillMapPos;
		Quaternion q = Quaternion.AngleAxis(angle, new Vector3(0, 0, 1));
		sprite_finish.transform.localRotation = q;
		// The sprite is anchored at the parent and stretched to the distance, e.g.
		// sqrt(55^2+134^2) = 144.85, rounded up to 145.
		sprite_finish.GetComponent<UISprite>().width = Mathf.CeilToInt(EndPos.magnitude);
		SkillItemCount++;
	}

	/// <summary>
	/// Reads UIButton.current, so it only works while NGUI is dispatching a click to this handler.
	/// </summary>
	public void OnClickItem()
	{
		GameObject item_obj = UIButton.current.gameObject;
		UIHomeFuncSkillItem uiitem = item_obj.GetComponent<UIHomeFuncSkillItem>();

		if(uiitem!=null)
		{
			int skill_id = uiitem.SkillID;
			if(OnFuncSelectSkill != null)
				OnFuncSelectSkill(CurAvatarInst.ProtoID, skill_id);
		}
	}

	private GameObject m_cur_info_obj;
	public void ShowSkillInfo(int skill_id)
	{
		if(PrefabSkillInfo != null)
		{
			// Only one info panel exists at a time; the previous one is destroyed first.
			if(m_cur_info_obj != null) Destroy(m_cur_info_obj);
			
			m_cur_info_obj = Common.CreateObject(PrefabSkillInfo, Common.Instance.UILayer);
			m_cur_info_obj.GetComponent<UISkillInfo>().Create(CurAvatarInst, skill_id);
		}
	}
	
	public void OnClickReset()
	{
		// Without a root skill id above zero there is nothing to reset, so no dialog is shown.
		if(m_root_skill_id > 0)
		{
			ConfirmDlg cdlg = UIManager.Instance.CreateConfirmDialog(Localization.Get("ResetSkillTree"), Localization.Get("ResetSkillWillReturnSoul"), string.Empty, Localization.Get("Confirm"), Localization.Get("Cancel"), null);
			cdlg.OnDlgConfirm = OnConfirm;
		}
	}
	
	void OnConfirm(bool confirm)
	{
		if(confirm)
		{
			// The server is told only after the local reset succeeds; the sound below plays on
			// every confirmation, whether or not the reset succeeded.
			if(CurAvatarInst.ResetSkillTree(m_root_skill_id))
			{
				if(AccountInfo.WorkingOnNetwork)
				{
					NetworkDispatcher.Instance.SubmitAvatarResetSkillTree(CurAvatarInst.ID, m_root_skill_id);
				}
				UpdateSkillTree();
			}
			if(AudioClipReset != null)
				Common.PlaySound(AudioClipReset);
		}
	}
}
