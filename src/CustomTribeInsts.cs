/*
 * Exposes the most recently awakened instance through a static field and keeps editable lists of
 * buildings, ints and floats. In the editor as well as at runtime, it immediately destroys every
 * tracked GameObject when cleared or destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class CustomTribeInsts : MonoBehaviour
{
    public static CustomTribeInsts Instance;

    public List<Building> CustomBuildingList = new List<Building>();
    public List<int> CustomWarriorList = new List<int>();
    public List<float> CustomDelayList = new List<float>();

    private BetterList<GameObject> m_cur_obj_list = new BetterList<GameObject>();

    void Awake()
    {
        Instance = this;
    }

    public void UpdateBuildings()
    {
    }

    void OnDestroy()
    {
        ClearBuildings();
    }

    public void ClearBuildings()
    {
        for (int i = 0; i < m_cur_obj_list.size; i++)
        {
            // DestroyImmediate is used because the component also runs in edit mode, where
            // deferred Destroy is not allowed.
            DestroyImmediate(m_cur_obj_list[i]);
        }
        m_cur_obj_list.Clear();
    }
}
