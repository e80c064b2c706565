/*
 * Shows one skill as an icon over a background that is opaque white when active and fully
 * transparent when not; Create binds the skill and owner object, and SetBGActive only switches the
 * background.
 */
using UnityEngine;
using CroodsLibs;

public class UIHomeSkillItem : MonoBehaviour
{
	
	public GameObject hisFather;

    public UISprite BG;   //标识Active/Disactive/状态
	public UISprite foreground;   //前景图，技能的IDicon图案是不同的
	public int SkillId;
	
	[HideInInspector]
	public LocalData.SkillData thisItemSkill;
	
	void OnClick()
	{
		if(hisFather != null)
		{
		}
	}
	
	public void Create(GameObject father,LocalData.SkillData thisSkill,bool IfActivte)
	{
		hisFather = father;
		foreground.spriteName = thisSkill.Icon;
		SkillId = thisSkill.ID;
		thisItemSkill = thisSkill;
		
		if(IfActivte == false)
			BG.color = new Color(0f,0f,0f,0f);
		else 
			BG.color = new Color(1f,1f,1f,1f);
	}
	
	public void SetBGActive(bool IfActivte)
	{
		if(IfActivte == false)
			BG.color = new Color(0f,0f,0f,0f);
		else 
			BG.color = new Color(1f,1f,1f,1f);
	}
}
