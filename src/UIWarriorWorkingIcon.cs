/*
 * Shows one slot of a warrior building's task list as an avatar icon. Create stores the owner cast
 * to BuildingWarrior before the base Create, so the overridden GetProductDataByID can use it. That
 * lookup treats the slot's ProductID as an avatar instance ID: it finds the instance in the
 * building, then reads ProductDB by its ProtoID, and returns null if either step fails. InitMesh
 * builds the avatar's 3D mesh under ModelRoot once and recolours its renderers through one
 * MeshColor component.
 */
using UnityEngine;
using CroodsLibs;
using static CroodsLibs.LocalData;


/// <summary>
/// 单个任务
/// </summary>
public class UIWarriorWorkingIcon : UIFactoryWorkItem
{
    [HideInInspector]
    public BuildingWarrior OwnerBuildingWarrior;


    public override void Create(Building owner, UIBuilding owner_ui, StorageInst slot)
    {
        OwnerBuildingWarrior = owner as BuildingWarrior;
        base.Create(owner, owner_ui, slot);
        ShowIcon(slot.ProductID);
    }

    protected override ProductData GetProductDataByID(int prod_id)
    {
        ProductData ret = null;
        AvatarInst avatar_inst = OwnerBuildingWarrior.GetAvatarInstByID(prod_id);
        if (avatar_inst != null)
        {
            if (LocalDataManager.Instance.DataBank.ProductDB.ContainsKey(avatar_inst.ProtoID))
            {
                ret = LocalDataManager.Instance.DataBank.ProductDB[avatar_inst.ProtoID];
            }
        }
        return ret;
    }

    private void ShowIcon(int pid)
    {
        ProductData curRecipe = GetProductDataByID(pid);

        // A null result leaves the sprite unchanged.
        if (curRecipe != null)
        {
            UISprite model_icon = ModelRoot.GetComponent<UISprite>();
            model_icon.spriteName = curRecipe.Icon;
        }
    }

    private void InitMesh()
    {
        // Returns early without ModelRoot or when a mesh already exists, so repeated calls build
        // it at most once.
        if (ModelRoot == null || m_cur_mesh_obj != null)
        {
            return;
        }
        AvatarInst avatar_inst = OwnerBuildingWarrior.GetAvatarInstByID(this.MyProduceSlot.ProductID);
        GameObject avatar_mesh = WorldManager.Instance.GetAvatarMesh(avatar_inst.ProtoID);
        m_cur_mesh_obj = Common.CreateMeshObject(avatar_mesh, ModelRoot);
        m_cur_mesh_obj.transform.localRotation = Quaternion.identity;

        m_cur_mesh_renders = m_cur_mesh_obj.GetComponentsInChildren<MeshRenderer>();
        for (int i = 0; i < m_cur_mesh_renders.Length; ++i)
        {
            MeshRenderer child_mr = m_cur_mesh_renders[i];
            if (ItemShader != null)
            {
                child_mr.material.shader = ItemShader;
            }

            // Raises each material's render queue by 35 over its current value.
            child_mr.material.renderQueue += 35;
        }

        // The MeshColor component is added only once and then given the new renderers.
        if (m_cur_mesh_color == null && m_cur_mesh_renders.Length > 0)
        {

            if (m_cur_mesh_color == null)
            {
                m_cur_mesh_color = this.gameObject.AddComponent<MeshColor>();
            }
            m_cur_mesh_color.UpdateMeshes(m_cur_mesh_renders);
        }
    }
}
