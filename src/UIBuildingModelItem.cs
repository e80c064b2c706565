/*
 * Displays a building model as an item. Create can first build a separate idle instance of the
 * same building, upgraded and given the original's makeups, then loads the prefab named in the
 * building data and prepares the clone for the UI. It resets positions, removes the box collider
 * and moves every renderer to one higher render queue, and if a mesh named with "DiMian" exists,
 * leaves only that mesh and its children visible. OnUpdateMakeups keeps makeup meshes on the same
 * queue, and OnDestroy removes the generated instance.
 */
using UnityEngine;

public class UIBuildingModelItem:MonoBehaviour
{
    public UILabel UILabelName;

    private Building m_cloned_building;
    public Building ClonedBuilding
    {
        get { return m_cloned_building; }
    }

    private CroodsLibs.BuildingInst m_building_inst;
    public CroodsLibs.BuildingInst MyBuildingInst
    {
        get { return m_building_inst; }
    }

    private MeshRenderer[] m_cur_mesh_renders;
    private bool m_show_upgrade;
    /// <summary>
    /// -1 means not chosen yet. Create sets it once from the first renderer, and OnUpdateMakeups
    /// reuses it.
    /// </summary>
    private int m_tar_queue = -1;
    

	void OnDestroy ()
    {
        // Only the instance generated in Create is removed. An instance passed in without the
        // upgrade view is not removed here.
        if (m_show_upgrade)
        {
            CroodsLibs.BuildingInfo.Instance.RemoveBuilding(m_building_inst.ID);
        }
	}
	
    // Create模型等数据
    public void Create(CroodsLibs.BuildingInst building_inst, bool show_upgrade)
    {
        m_building_inst = building_inst;
        m_show_upgrade = show_upgrade;
        // The name is read from the passed instance before it may be replaced below.
        if (UILabelName != null) UILabelName.text = m_building_inst.MyData.Name;
        if (show_upgrade)
        {                        
            CroodsLibs.BuildingInst org_inst = m_building_inst;
            m_building_inst = CroodsLibs.BuildingInfo.Instance.GenerateBuildingInst(0, building_inst.ProtoID, 0, 
                                                        CroodsLibs.BuildingInstState.Idle);
            // Calls Upgrade once for each step from the new instance's grade up to and including
            // the original's grade; for example, a starting grade of 1 and an original grade of 3
            // give three calls.
            for (int i = m_building_inst.Grade; i < org_inst.Grade + 1; i++)
            {
                m_building_inst.Upgrade(true);
            }
            for (int i = 0; i < org_inst.Makeups.Length; i++)
            {
                int makeup_id = org_inst.Makeups[i];
                // Makeup slots holding an id of 0 or less are skipped.
                if (makeup_id > 0)
                {
                    m_building_inst.AddMakeup(makeup_id);
                }
            }
        }
        CroodsLibs.LocalData.BuildingData data = 
            CroodsLibs.LocalDataManager.Instance.DataBank.BuildingDB[m_building_inst.ProtoID];

        
        if (!string.IsNullOrEmpty(data.PrefabName))
        {

            GameObject building_obj = (GameObject)ResourceManager.Instance.Load(ResourceManager.ResourceType.Building, data.PrefabName);
            if (building_obj != null)
            {
                GameObject clone_obj = Common.CreateObject(building_obj, gameObject);
                m_cloned_building = clone_obj.GetComponent<Building>();
                m_cloned_building.Create(m_building_inst.ID, data, true);
                if (m_cloned_building.ModelRoot != null)
                    m_cloned_building.ModelRoot.transform.localPosition = Vector3.zero;
                else if (m_cloned_building.ModelRootList != null)
                {
                    // This offset is added on every Create call. Flattening z then places each
                    // model root at depth 0.
                    gameObject.transform.localPosition += new Vector3(150f, 0, 140f);
                    for (int i = 0; i < m_cloned_building.ModelRootList.Count; i++)
                    {
                        GameObject root = m_cloned_building.ModelRootList[i];
                        root.transform.localPosition = new Vector3(root.transform.localPosition.x, root.transform.localPosition.y, 0);
                    }
                }
            }
        }
        if (m_cloned_building != null)
        {
            m_cloned_building.cachedTransform.localPosition = Vector3.zero;
            // Buildings with ProtoID 91 are shown at three quarters scale.
            if (m_cloned_building.ProtoID == 91)
            {
                m_cloned_building.cachedTransform.localScale = Vector3.one * 0.75f;
            }

            // Removing the collider means the displayed copy has no box collider of its own.
            if (m_cloned_building.CurBoxCollider != null) Destroy(m_cloned_building.CurBoxCollider);

            m_cloned_building.OnUpdateMakeups = OnUpdateMakeups;
            m_cur_mesh_renders = m_cloned_building.CurMeshRenders;
            if (m_cur_mesh_renders != null)
            {
                for (int i = 0; i < m_cur_mesh_renders.Length; i++)
                {
                    MeshRenderer mr = m_cur_mesh_renders[i];
                    if (m_tar_queue == -1)
                    {
                        // The target is the first renderer's queue plus 200, for example 2000
                        // becomes 2200, and every renderer then gets that same value. Reading
                        // mr.material makes Unity create a per-renderer material copy.
                        m_tar_queue = mr.material.renderQueue + 200;
                    }
                    mr.material.renderQueue = m_tar_queue;
                }
                GameObject DiMiao=null;
                for (int i = 0; i < m_cur_mesh_renders.Length; i++)
                {
                    MeshRenderer mr = m_cur_mesh_renders[i];
                    // If several renderers match "DiMian", the last one found wins.
                    if (mr.name.Contains("DiMian"))
                    {
                        DiMiao = mr.gameObject;
                    }
                }
                // Every renderer is hidden first, then only the ground mesh and its descendants
                // are enabled again.
                if (DiMiao != null)
                {
                    for (int i = 0; i < m_cur_mesh_renders.Length; i++)
                    {
                        MeshRenderer mr = m_cur_mesh_renders[i];
                        mr.enabled = false;
                    }
                    DiMiao.GetComponent<MeshRenderer>().enabled = true;
                    SetChildTrue(DiMiao);
                }
            }
        }
    }
    /// <summary>
    /// Registered as the clone's OnUpdateMakeups callback, so newly added makeups receive the same
    /// render queue as the building.
    /// </summary>
    private void OnUpdateMakeups(Building building)
    {
        for (int i = 0; i < m_cloned_building.CurMakeUpList.size; i++)
        {
            m_cloned_building.CurMakeUpList[i].ChangeRenderQueue(m_tar_queue);
        }
    }

    /// <summary>
    /// The walk is recursive and depth first, enabling the renderer of every descendant at any
    /// depth.
    /// </summary>
    private void SetChildTrue(GameObject obj)
    {
        // Children without a renderer are skipped, but their descendants are still visited.
        foreach (Transform tran in obj.transform)
        {
            if (tran.renderer != null)
                tran.renderer.enabled = true;
            SetChildTrue(tran.gameObject);
        }
    }
}
