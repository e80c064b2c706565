/*
 * Shows a column of nine stat rows for one avatar and keeps them current. Create and OnChangeHero
 * set the avatar and call UpdateUI, which is also subscribed to the global avatar update event and
 * ignores updates for any other avatar. The first refresh creates one row per stat, each 50 units
 * lower; later refreshes pass the new values to the existing rows, which animate the change.
 */
using UnityEngine;  
using System.Collections.Generic;
using AvatarInst = CroodsLibs.AvatarInst;

public class UIHomeHeroInfo  : MonoBehaviour{

	public  GameObject PrefabInfoItem;
	public  GameObject Root;
	private float gap = 50;
	private AvatarInst m_cur_avatar_inst;

	private List<GameObject> m_cur_InfoItem = new List<GameObject>();
	void Awake()
	{
		AvatarInst.OnAvatarInstUpdate += UpdateUI;
	}
	
	public void Create(UIBuilding owner, AvatarInst thisAvatar)
	{
		m_cur_avatar_inst = thisAvatar;
		UpdateUI(m_cur_avatar_inst);
	}
	void OnChangeHero(AvatarInst thisAvatar)
	{
		m_cur_avatar_inst = thisAvatar;
		UpdateUI(m_cur_avatar_inst);
	}
	void OnDestroy()
	{
		AvatarInst.OnAvatarInstUpdate -= UpdateUI;
	}
	/// <summary>
	/// Updates the UI.
	/// </summary>
	/// <param name="inst">The updated avatar.</param>
	void UpdateUI(AvatarInst inst)
	{
		// Label and value lists are filled in the same order, so index i pairs a caption with its
		// number.
		if(m_cur_avatar_inst != null && m_cur_avatar_inst.ID == inst.ID)
		{
			List<string> qpBG = new List<string>();
			qpBG.Add(Localization.Get("HPInfoItem"));
			qpBG.Add(Localization.Get("HPRInfoItem"));
			qpBG.Add(Localization.Get("MPInfoItem"));
			qpBG.Add(Localization.Get("MPRInfoItem"));
			qpBG.Add(Localization.Get("AtkType1"));
			qpBG.Add(Localization.Get("AtkType2"));
			qpBG.Add(Localization.Get("DefType0"));
			qpBG.Add(Localization.Get("DefType1"));
			qpBG.Add(Localization.Get("MoveSpeed"));
			
			List<int> qpValue = new List<int>();
			qpValue.Add(Mathf.CeilToInt(m_cur_avatar_inst.CurHP));
			qpValue.Add(Mathf.CeilToInt(m_cur_avatar_inst.CurHPRecover));
			qpValue.Add(Mathf.CeilToInt(m_cur_avatar_inst.CurMP));
			qpValue.Add(Mathf.CeilToInt(m_cur_avatar_inst.CurMPRecover));
			// Only one attack row gets the attack value: type 1 fills the first, any other type
			// the second, and the other row shows 0.
			if(m_cur_avatar_inst.AttType == 1)
			{
				qpValue.Add(Mathf.CeilToInt(m_cur_avatar_inst.CurAtt));
				qpValue.Add(0);
			}
			else
			{
				qpValue.Add(0);
				qpValue.Add(Mathf.CeilToInt(m_cur_avatar_inst.CurAtt));
			}
			// Both defence rows show the same CurDef value.
			qpValue.Add(Mathf.CeilToInt(m_cur_avatar_inst.CurDef));
			qpValue.Add(Mathf.CeilToInt(m_cur_avatar_inst.CurDef));
			qpValue.Add(Mathf.CeilToInt(m_cur_avatar_inst.CurMoveSpeed));
			// Rows are created once; later updates index them by position and assume the same nine
			// entries.
			if(m_cur_InfoItem.Count == 0)
			{
				for(int i=0; i<qpValue.Count; ++i)
				{
					GameObject InfoItemObj = Common.CreateObject(PrefabInfoItem, Root);
					InfoItemObj.GetComponent<UIHomeInfoItem>().Create(qpBG[i], qpValue[i]);
					InfoItemObj.transform.localPosition = new Vector3(0, -i * gap, 0);
					m_cur_InfoItem.Add(InfoItemObj);
				}
			}
			else
			{
				for(int i=0; i<qpValue.Count; ++i)
				{
					m_cur_InfoItem[i].GetComponent<UIHomeInfoItem>().Updata(qpValue[i]);
				}
			}
		}
	}
}
