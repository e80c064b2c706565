/*
 * Presents a recruit. Create sets the title, spawns a preview of a newly generated avatar of the
 * proto and fills in its first skill. With an intro effect set, the skill info and continue button
 * stay hidden until a coroutine fades them in. Confirming destroys the panel and fires
 * OnAvatarRecruitFinish.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CroodsLibs;

public class UIAvatarRecruit : MonoBehaviour 
{
	public delegate void DgtOnAvatarRecruitFinish();
	
	public DgtOnAvatarRecruitFinish OnAvatarRecruitFinish;
	
	public EffectBase PrefabEffectStart;
	public UILabel UILabelTitle;
	public GameObject ModelRoot;
	public GameObject PrefabAvatar;
	public UISkillInfo UISkillInfoItem;
	public UIButton UIBtnContinue;
	
	void Awake()
	{
		if(PrefabEffectStart != null)
		{
			if(UISkillInfoItem != null)
			{
				UISkillInfoItem.gameObject.SetActive(false);
			}
			if(UIBtnContinue != null)
			{
				UIBtnContinue.gameObject.SetActive(false);
			}
		}
	}
	
	public void Create(int proto_id)
	{
		CroodsLibs.LocalData.AvatarData data = CroodsLibs.LocalDataManager.Instance.DataBank.AvatarDB[proto_id];
		
		if(UILabelTitle != null)
		{
			UILabelTitle.text = string.Format(Localization.Get("RecruitWarrior"), data.Name);
		}
		
		if(PrefabAvatar != null && ModelRoot != null)
		{
			AvatarInst inst = AvatarInfo.Instance.GenerateAvatarInst(proto_id, 0, 1, false);
			GameObject obj = Common.CreateObject(PrefabAvatar, ModelRoot);
			// With UIAvatarItem's own Create, MyAvatar is set only when the prefab has no icon
			// sprite; otherwise it is null here.
			UIAvatarItem item = obj.GetComponent<UIAvatarItem>();
			item.Create(null, null, inst, Common.GameState.Battle);
			
			item.MyAvatar.ChangeMeshRenderQueue(1000);
			
			if(UISkillInfoItem != null)
			{
				int skill_id = 0;
				if(item.MyAvatar.SkillList.size > 0)
				{
					skill_id = item.MyAvatar.SkillList[0].MyData.ID;
				}
				
				// A proto with no skills leaves skill_id at 0, which hides the skill panel.
				if(skill_id > 0)
				{
					UISkillInfoItem.Create(inst, skill_id);
				}
				else
				{
					UISkillInfoItem.gameObject.SetActive(false);
				}
			}
		}
		
		if(PrefabEffectStart != null)
		{
			EffectManager.Instance.CreateEffect(false, PrefabEffectStart.gameObject, this.gameObject);
			
			StartCoroutine(WaitToShowSkillInfo());
		}
	}
	
	IEnumerator WaitToShowSkillInfo()
	{
		// Waits 0.8 s for the intro effect, then fades the skill info from transparent to opaque
		// over 0.75 s.
		yield return new WaitForSeconds(0.8F);
		
		if(UISkillInfoItem != null)
		{
			UISkillInfoItem.gameObject.SetActive(true);
			
			TweenAlpha ta = UISkillInfoItem.gameObject.AddComponent<TweenAlpha>();
			ta.duration = 0.75F;
			ta.from = 0.0f;
			ta.to = 1.0f;
			ta.PlayForward();
		}
		
		if(UIBtnContinue != null)
		{
			UIBtnContinue.gameObject.SetActive(true);
		}
	}
	
	public void OnClickConfirm()
	{
		// Unity defers Destroy to the end of the frame, so the callback still runs while this
		// object exists.
		Destroy(this.gameObject);
		
		if(OnAvatarRecruitFinish != null)
		{
			OnAvatarRecruitFinish();
		}
	}
}
