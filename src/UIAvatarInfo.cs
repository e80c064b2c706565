/*
 * Compares an avatar with a given proto. It shows the proto's icon and grade, then lays out four
 * attribute rows: red for current values, or green for projected values when is_next is set.
 */
using UnityEngine;
using static CroodsLibs.LocalData;

public class UIAvatarInfo : MonoBehaviour 
{
	public UISprite UISpriteIcon;
	public UILabel UILabelName;
	
	public GameObject PrefabAttribItem;
	public GameObject AttribRoot;
	
	BetterList<GameObject> m_cur_attrib_obj_list;
	
	void Awake()
	{
		m_cur_attrib_obj_list = new BetterList<GameObject>();
	}
	
	public void Create(Avatar avatar, int proto_id, bool is_next)
	{
		CroodsLibs.LocalData.AvatarData data = CroodsLibs.LocalDataManager.Instance.DataBank.AvatarDB[proto_id];
		if(avatar != null && data != null)
		{
			if(UISpriteIcon != null)
			{
				UISpriteIcon.spriteName = data.Icon;
				UISpriteIcon.MakePixelPerfect();
			}
			if(UILabelName != null)
			{
				UILabelName.text = "[ffff00]" + data.Grade + "[-]" + Localization.Get("Generation");
			}
			
			Color clr = Color.red;
			if(is_next)
				clr = Color.green;
			float space = 80.0f;
			
			if(PrefabAttribItem != null && AttribRoot != null)
			{
				for(int i = 0; i < 4; i++)
				{
					AttribType atype = (AttribType)i;
					float p_value = avatar.GetAttribValueByType(atype);
					if(is_next)
					{
						CroodsLibs.LocalData.AvatarData p_data = CroodsLibs.LocalDataManager.Instance.DataBank.AvatarDB[avatar.ProtoID];
						// Swaps the base stat of the avatar's own proto for the target's and keeps
						// other bonuses: current 120, own base 100 and target base 130 give 150.
						p_value = p_value - p_data.GetAttribValueByType(atype) + data.GetAttribValueByType(atype);
					}
					
					GameObject item = Common.CreateObject(PrefabAttribItem, AttribRoot);
					item.GetComponent<UIAvatarAttribItem>().Create(atype, p_value, clr, false, false);
					// Rows step 80 units down, so the fourth row (i = 3) sits 240 below the
					// prefab's position.
					item.transform.localPosition += new Vector3(0.0f, -space * i, 0.0f);
					m_cur_attrib_obj_list.Add(item);
				}
			}
		}
	}
}
