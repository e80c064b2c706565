/*
 * Builds the makeup tab. Start spawns one button for each of four makeup types, and Refresh
 * selects the first one, which highlights it and shows a content panel for that type. Only one
 * content panel is kept at a time. Switching to another type destroys it and creates a new one,
 * while selecting the same type again reuses and refreshes it.
 */
using UnityEngine;
using System.Collections.Generic;
using static CroodsLibs.LocalData;

public class UIHouseFuncMakeup : UITabContentBase
{
	public DgtOnMakeupSelected OnMakeupSelected;
    public GameObject TypeRoot;
    public GameObject ContentRoot;
    public GameObject PrefabMakerTypeButton;
    public GameObject PrefabMakerTypeContent;
	
	private List<GameObject> m_cur_Obj_list;
	private MakeupType m_makeup_type;
	
    private UIHouseFuncMakeupContent m_cur_makeup_content;
    private GameObject m_cur_type_obj;

    protected override void Awake()
    {
        base.Awake();
        m_cur_Obj_list = new List<GameObject>(); 
    }

    protected override void Start()
    {
        base.Start();
        foreach (MakeupType mtype in System.Enum.GetValues(typeof(MakeupType)))
        {
            // Only these four enum values get buttons, created in the enum's declaration order,
            // which also decides which one Refresh selects first.
            if (mtype == MakeupType.Fire || mtype == MakeupType.Idol || mtype == MakeupType.Flag || mtype == MakeupType.Bell)
            {
                GameObject obj = Common.CreateObject(PrefabMakerTypeButton, TypeRoot) as GameObject;
				UIButtonBase uiItem = obj.GetComponent<UIButtonBase>();
				// The type is stored as its int value so the click handler can cast it back to
				// MakeupType.
				uiItem.ObjectID = (int)mtype;
				uiItem.UILabelName.text = Localization.Get(mtype.ToString());
				uiItem.UIBtnMsgClick.target = gameObject;
				uiItem.UIBtnMsgClick.functionName = "OnClickTypeButton";
				
				m_cur_Obj_list.Add(obj);
            }
        }

        TypeRoot.GetComponent<UIGrid>().Reposition();
	}

    public override void Refresh()
    {
        base.Refresh();

        // Clearing the current button first gets past the same-button check in OnClickTypeButton,
        // so every refresh re-highlights and redraws the content even if the first type was
        // already shown.
        m_cur_type_obj = null;
		// If Refresh runs before Start has created the buttons, the list is empty and nothing is
		// selected.
		if (m_cur_Obj_list.Count > 0)
		{
			OnClickTypeButton(m_cur_Obj_list[0]);
		}
    }

    void OnClickTypeButton(GameObject obj)
    {
        if (m_cur_type_obj != obj)
        {
            m_cur_type_obj = obj;
			for (int i = 0; i < m_cur_Obj_list.Count;i++)
			{
				GameObject iobj = m_cur_Obj_list[i] as GameObject;
				UIButtonBase uiItem = iobj.GetComponent<UIButtonBase>();
				if (uiItem != null)
				{
					if (iobj == m_cur_type_obj)
					{
						uiItem.SetHighlight(true);
						MakeupType mtype = (MakeupType)uiItem.ObjectID;
						ShowContentByType(mtype);
					}
					else
					{
						uiItem.SetHighlight(false);
					}
				}
			}
        }      
    }

    void ShowContentByType(MakeupType mtype)
    {
        // The existing panel is kept only when it already shows this type; otherwise it is
        // replaced by a new one from the prefab.
        if (m_cur_makeup_content != null && m_cur_makeup_content.MyMakeupType == mtype)
        {
            m_cur_makeup_content.gameObject.SetActive(true);
            m_cur_makeup_content.Create(OwnerBuilding,mtype);
            m_cur_makeup_content.Refresh();
        }
        else
        {  
            if (m_cur_makeup_content != null)
            {
                GameObject.Destroy(m_cur_makeup_content.gameObject);
            }

            GameObject obj = Common.CreateObject(PrefabMakerTypeContent, ContentRoot) as GameObject;
            m_cur_makeup_content = obj.GetComponent<UIHouseFuncMakeupContent>();

            m_cur_makeup_content.Create(OwnerBuilding,mtype);
        }        
    }
	
	public delegate void DgtOnMakeupSelected(int id);
};
