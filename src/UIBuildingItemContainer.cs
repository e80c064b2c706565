/*
 * Create instantiates the prefab under ItemRoot and keeps its UIBuildingDragItem; SetItemVisible
 * forwards to that item, so Create must run first.
 */
using UnityEngine;

/// <summary>
/// 整个item的容器 
/// </summary>
public class UIBuildingItemContainer : MonoBehaviour
{
    public GameObject ItemRoot; 

    private GameObject m_cur_obj = null;
    private UIBuildingDragItem m_menu_icon = null;

    public GameObject CurItemObj
    { get { return m_cur_obj; } }
    [HideInInspector]
    public int ObjectID = 0;

    public void SetItemVisible(bool visible)
    {
        m_menu_icon.SetVisible(visible);
    }

    public void Create(GameObject prefab, int id)
    {
        ObjectID = id;
        m_cur_obj = Common.CreateObject(prefab, ItemRoot);
        m_menu_icon = m_cur_obj.GetComponent<UIBuildingDragItem>();
    }
}
