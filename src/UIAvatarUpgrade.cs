/*
 * Shows an avatar instance already raised to its new grade. Create displays the icon, name,
 * previous grade and new grade, then builds two columns of nine attribute rows. The old column
 * comes from the stats for Grade - 1 and the new one from the instance's current values. Closing
 * destroys the dialog and resumes the battle when a BattleManager exists.
 */
using UnityEngine;
using static CroodsLibs.LocalData;

public class UIAvatarUpgrade : MonoBehaviour 
{
	public UISprite UISpriteIcon;
	public UILabel UILabelName;
	public UILabel UILabelGradeOld;
	public UILabel UILabelGradeNew;
	
	public GameObject PrefabUIAttribItem;
	public GameObject AttribRootOld;
	public GameObject AttribRootNew;
	
	CroodsLibs.AvatarInst m_avatar_inst;
	BetterList<UIAvatarAttribItem> m_cur_attrib_new_list = new BetterList<UIAvatarAttribItem>();
	BetterList<UIAvatarAttribItem> m_cur_attrib_old_list = new BetterList<UIAvatarAttribItem>();
	
	public void Create(CroodsLibs.AvatarInst avatar_inst)
	{
		// The instance is kept for CreateAttribItem, which passes it to each row.
		m_avatar_inst = avatar_inst;
		
		if(UISpriteIcon != null)
		{
			UISpriteIcon.spriteName = m_avatar_inst.MyData.Icon;
			UISpriteIcon.MakePixelPerfect();
		}
		if(UILabelName != null)
		{
			UILabelName.text = m_avatar_inst.Name;
		}
		if(UILabelGradeOld != null)
		{
			// Grade is read as the new grade, so grade 5 shows 4 on the old side and 5 on the new.
			UILabelGradeOld.text = (m_avatar_inst.Grade - 1).ToString();
		}
		if(UILabelGradeNew != null)
		{
			UILabelGradeNew.text = m_avatar_inst.Grade.ToString();
		}
		
		CroodsLibs.LocalData.ObjectDataWith2ndAttribs p_data = m_avatar_inst.GetAttribsDataByGrade(m_avatar_inst.Grade - 1);
		// Both columns add the same nine types in the same order, so rows line up side by side;
		// the new column uses MaxFood where the old one uses Food.
		CreateAttribItem(AttribRootOld, ref m_cur_attrib_old_list, CroodsLibs.LocalData.AttribType.HP, p_data.HP, 0.0f);
		CreateAttribItem(AttribRootOld, ref m_cur_attrib_old_list, CroodsLibs.LocalData.AttribType.HPRecover, p_data.HPRecover, 0.0f);
		CreateAttribItem(AttribRootOld, ref m_cur_attrib_old_list, CroodsLibs.LocalData.AttribType.ATK, p_data.Att, 0.0f);
		CreateAttribItem(AttribRootOld, ref m_cur_attrib_old_list, CroodsLibs.LocalData.AttribType.DEF, p_data.Def1, 0.0f);
		CreateAttribItem(AttribRootOld, ref m_cur_attrib_old_list, CroodsLibs.LocalData.AttribType.MoveSpeed, p_data.MoveSpeed, 0.0f);
		CreateAttribItem(AttribRootOld, ref m_cur_attrib_old_list, CroodsLibs.LocalData.AttribType.MP, p_data.MP, 0.0f);
		CreateAttribItem(AttribRootOld, ref m_cur_attrib_old_list, CroodsLibs.LocalData.AttribType.MPRecover, p_data.MPRecover, 0.0f);
		CreateAttribItem(AttribRootOld, ref m_cur_attrib_old_list, CroodsLibs.LocalData.AttribType.Food, p_data.Food, 0.0f);
		CreateAttribItem(AttribRootOld, ref m_cur_attrib_old_list, CroodsLibs.LocalData.AttribType.FoodRecover, p_data.FoodRecover, 0.0f);
		
		CreateAttribItem(AttribRootNew, ref m_cur_attrib_new_list, CroodsLibs.LocalData.AttribType.HP, m_avatar_inst.CurHP, 0.0f);
		CreateAttribItem(AttribRootNew, ref m_cur_attrib_new_list, CroodsLibs.LocalData.AttribType.HPRecover, m_avatar_inst.CurHPRecover, 0.0f);
		CreateAttribItem(AttribRootNew, ref m_cur_attrib_new_list, CroodsLibs.LocalData.AttribType.ATK, m_avatar_inst.CurAtt, 0.0f);
		CreateAttribItem(AttribRootNew, ref m_cur_attrib_new_list, CroodsLibs.LocalData.AttribType.DEF, m_avatar_inst.CurDef, 0.0f);
		CreateAttribItem(AttribRootNew, ref m_cur_attrib_new_list, CroodsLibs.LocalData.AttribType.MoveSpeed, m_avatar_inst.CurMoveSpeed, 0.0f);
		CreateAttribItem(AttribRootNew, ref m_cur_attrib_new_list, CroodsLibs.LocalData.AttribType.MP, m_avatar_inst.CurMP, 0.0f);
		CreateAttribItem(AttribRootNew, ref m_cur_attrib_new_list, CroodsLibs.LocalData.AttribType.MPRecover, m_avatar_inst.CurMPRecover, 0.0f);
		CreateAttribItem(AttribRootNew, ref m_cur_attrib_new_list, CroodsLibs.LocalData.AttribType.Food, m_avatar_inst.MaxFood, 0.0f);
		CreateAttribItem(AttribRootNew, ref m_cur_attrib_new_list, CroodsLibs.LocalData.AttribType.FoodRecover, m_avatar_inst.CurFoodRecover, 0.0f);
	}
	
	/// <summary>
	/// Spawns one attribute row under root, 30 units below the rows already in alist; nothing is
	/// added when the prefab or root is missing.
	/// </summary>
	void CreateAttribItem(GameObject root, ref BetterList<UIAvatarAttribItem> alist, CroodsLibs.LocalData.AttribType atype, float cur_value, float up_value)
	{
		if(PrefabUIAttribItem != null && root != null)
		{
			GameObject item = Common.CreateObject(PrefabUIAttribItem, root);
			UIAvatarAttribItem att_item = item.GetComponent<UIAvatarAttribItem>();
			// Every call in this class passes 0 as the increase.
			att_item.Create(m_avatar_inst, atype, cur_value, up_value);
			// Nine rows land at y = 0, -30 … -240, and because the position is assigned rather
			// than added, the prefab's own offset is dropped.
			item.transform.localPosition = new Vector3(0.0f, -30 * alist.size, 0.0f);
			alist.Add(att_item);
		}
	}
	
	public void OnClickClose()
	{
		Destroy(this.gameObject);
		
		// When BattleManager.Instance is null, the dialog closes without resuming anything.
		if(BattleManager.Instance != null)
		{
			BattleManager.Instance.DoContinue();
		}
	}
}
