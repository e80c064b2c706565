/*
 * Shows an avatar list entry as an icon or, when no icon sprite is set, as a live battle avatar
 * spawned for preview. Each click moves the preview on through its skills, a normal attack and a
 * walk, and Update returns it to Idle once the action's animation has ended. MyAvatar is set only
 * by the preview path.
 */
using UnityEngine;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class UIAvatarItem : UIBuildingItem 
{
	public UILabel UILabelGrade;
	public UILabel UILabelPoint;
	
	public bool OnlyHead = false;
	
	[HideInInspector]
	public AvatarInst MyInst;
	
	Avatar m_cloned_avatar;
	int m_cur_played_skill_index = -1;
	bool m_is_play_idle = true;
	
	public Avatar MyAvatar
	{
		get
		{
			return m_cloned_avatar;
		}
	}
	
    public virtual void Create(GameBehaviour owner, UIGameBehavier owner_ui, CroodsLibs.AvatarInst inst, Common.GameState gstate)
    {
		MyInst = inst;
		
		if(MyInst != null)
		{
			if(UISpriteIcon == null)
			{
				InitMesh();
			}
			else
			{
				UISpriteIcon.spriteName = MyInst.MyData.Icon;
			}
			if(UILabelName != null)
			{
				UILabelName.text = MyInst.Name;
			}
			
			UpdateStatus();
		}
    }
	
	public void UpdateStatus()
	{
		if(MyInst != null)
		{
			if(UILabelGrade != null)
			{
				UILabelGrade.text = MyInst.Grade.ToString();
			}
			if(UILabelPoint != null)
			{
				UILabelPoint.text = MyInst.TotalBattlePoint.ToString();
			}
		}
	}

	void InitMesh()
	{
		m_cloned_avatar = AvatarManager.Instance.CreateAvatar(false, MyInst.ID, Common.GameState.Battle, 0, false, Vector3.zero, true);
		if(m_cloned_avatar != null)
		{
			m_cloned_avatar.cachedTransform.parent = this.gameObject.transform;
			m_cloned_avatar.cachedTransform.localPosition = Vector3.zero;
			// Warriors are drawn one and a half times larger, except the listed proto IDs, which
			// keep scale one like other avatar types.
			if(m_cloned_avatar.MyAvatarType == AvatarType.Warrior &&
				m_cloned_avatar.ProtoID != 10301 &&
				m_cloned_avatar.ProtoID != 10501 &&
				m_cloned_avatar.ProtoID != 10801)
			{
				m_cloned_avatar.cachedTransform.localScale = Vector3.one * 1.5F;
			}
			else
			{
				m_cloned_avatar.cachedTransform.localScale = Vector3.one;
			}
			
			if(m_cloned_avatar.CurBoxCollider != null)
			{
				GameObject.Destroy(m_cloned_avatar.CurBoxCollider);
			}
			
			m_cur_mesh_renders = m_cloned_avatar.CurMeshRenders;
			if(m_cur_mesh_renders != null)
			{
				for(int i = 0; i < m_cur_mesh_renders.Length; i++)
				{
					MeshRenderer mr = m_cur_mesh_renders[i];
					// Raising each renderer's queue by 100 makes the preview draw after materials
					// still at their original queue.
					mr.material.renderQueue += 100;
				}
			}
			
			m_is_play_idle = true;
			m_cloned_avatar.PlayAnimation("Idle", false);
		}
	}

	public void OnClickAvatar()
	{
		PlayAction();
	}
	public void PlayAction()
	{
		if(m_cloned_avatar != null)
		{
			if(m_cur_played_skill_index == -1)
			{
				m_cloned_avatar.PlayAnimation("Idle", false);
			}
			// Cycle with two skills: at -1, Idle plays and the index advances to 0 (skill 0), then
			// 1 (skill 1), then 2, which equals size (normal attack). Next comes 3, which exceeds
			// size and wraps to -1 (walk), and the click after that starts over.
			m_cur_played_skill_index++;
			if(m_cur_played_skill_index > m_cloned_avatar.SkillList.size)
			{
				m_cur_played_skill_index = -1;
			}
			
			if(m_cur_played_skill_index == -1)
			{
				m_cloned_avatar.PlayAnimation("Walk", false);
			}
			else
			if(m_cur_played_skill_index == m_cloned_avatar.SkillList.size)//Normal attack
			{
				m_cloned_avatar.CastNormalSkill();
			}
			else
			{
				m_cloned_avatar.CastSkill(m_cloned_avatar.SkillList[m_cur_played_skill_index].SkillID, 0.0f);
			}
			
			m_is_play_idle = false;
		}
	}
	
	protected override void Update()
	{
		base.Update();
		
		if(m_cloned_avatar != null)
		{
			// Once the cloned avatar reports no animation playing for an empty name, Idle is
			// played, and the flag stops it from being replayed every frame.
			if(m_is_play_idle == false &&
				m_cloned_avatar.IsAnimationPlaying(string.Empty) == false)
			{
				m_cloned_avatar.PlayAnimation("Idle");
				
				m_is_play_idle = true;
			}
		}
	}
}
