/*
 * Shows one skill icon in an avatar's skill tree. Create looks up the skill data and sets the
 * icon, then UpdateStatus chooses a look. A studied skill shows in full colour and is enlarged
 * with a highlight when in use. An unstudied skill shows black, and its background switches to a
 * rotating next-skill style when its parent skill is in use and enough skill points are available.
 */
using UnityEngine;
using CroodsLibs;

public class UIHomeFuncSkillItem : MonoBehaviour
{
	public UIButton UIBtnClick;
	public UISprite UISpriteIcon;
	public UISprite UISpriteHighlight;
	public UISprite UISpriteBg;
	[HideInInspector]
	public AvatarInst CurAvatarInst;
	[HideInInspector]
	public int SkillID;
	private LocalData.SkillData m_skill_data;
	bool IsSecond;
	bool IsPlay;
	bool NeedPlay;
	bool IsSkillPointEnough = true;
	TweenRotation m_tw_rotaion_bg = null;

	/// <summary>
	/// Caches the background tween that SetRotationFin and Update drive.
	/// </summary>
	void Awake()
	{
		if (UISpriteBg != null && m_tw_rotaion_bg == null) {
			m_tw_rotaion_bg = UISpriteBg.gameObject.GetComponent<TweenRotation>();
		}
	}

	public void Create(AvatarInst avatar, int skill_id, bool enoughSkillPoint)
	{
		CurAvatarInst = avatar;
		SkillID = skill_id;
		IsSkillPointEnough = enoughSkillPoint;
		
		// Indexes SkillDB directly, so skill_id must be present in it.
		m_skill_data = LocalDataManager.Instance.DataBank.SkillDB[skill_id];
		
		if (UISpriteIcon != null)
		{
			UISpriteIcon.spriteName = m_skill_data.Icon;
		}

		UpdateStatus();
		
	}

	public void UpdateStatus()
	{		
		if (CurAvatarInst.CheckSkillStudied(SkillID))
		{
			SetEnable(true);

			if (CurAvatarInst.CheckSkillInUse(SkillID))
			{
				SetHighlight(true);
			}
			else
			{
				SetHighlight(false);
			}
		}
		else
		{
			SetEnable(false);
			SetHighlight(false);

			// Both conditions are needed; the parent being in use is not enough without enough
			// skill points.
			if(CurAvatarInst.CheckSkillInUse(m_skill_data.ParentID) && IsSkillPointEnough)
			{
				SetNextItem(true);
			}
		}
	}

	public void SetEnable(bool enable)
	{
		if (enable)
		{
			UISpriteBg.height = 1;
			UISpriteBg.width = 1;
			UISpriteIcon.color = UnityEngine.Color.white;
		}
		else
		{
			UISpriteIcon.color = UnityEngine.Color.black;
		}
	}

	public void SetHighlight(bool highlight)
	{
		if (highlight)
		{
			UISpriteHighlight.gameObject.SetActive(true);
			// An in-use skill is scaled to 1.1 times its size; the else branch restores normal
			// scale.
			transform.localScale = UnityEngine.Vector3.one * 1.1f;
		}
		else
		{
			UISpriteHighlight.gameObject.SetActive(false);
			transform.localScale = UnityEngine.Vector3.one;
		}
	}

	public void SetNextItem(bool IsNextitem)
	{
		if(IsNextitem)
		{
			UISpriteBg.spriteName = "SkillBg3";
			UISpriteBg.gameObject.GetComponent<TweenRotation>().PlayForward();			
		}
		else
		{
			UISpriteBg.spriteName = "SkillBg";
		}
	}
	
	/// <summary>
	/// Each call flips between two half turns, first 180 to 0 and then 360 to 180, and sets
	/// NeedPlay so that Update restarts the tween on the next frame.
	/// </summary>
	public void SetRotationFin()
	{
		if(null != m_tw_rotaion_bg)
		{
			IsPlay = false;
			
			if(!IsSecond)
			{
				m_tw_rotaion_bg.from = new UnityEngine.Vector3(0f,0f,180f);
				m_tw_rotaion_bg.to = new UnityEngine.Vector3(0f,0f,0f);
			}
			else
			{
				m_tw_rotaion_bg.from = new UnityEngine.Vector3(0f,0f,360f);
				m_tw_rotaion_bg.to = new UnityEngine.Vector3(0f,0f,180f);
			}
			
			NeedPlay = true;
			IsSecond=!IsSecond;
		}
	}
	
	void Update()
	{
		// Starts at most one replay per request; IsPlay stays set until SetRotationFin clears it.
		if(NeedPlay && !IsPlay && null != m_tw_rotaion_bg )
		{
			m_tw_rotaion_bg.ResetToBeginning();
			m_tw_rotaion_bg.PlayForward();
			IsPlay = true;
			NeedPlay = false;
		}
	}
}
