//伪装
using UnityEngine;
using System.Collections.Generic;
using CroodsLibs;
using static CroodsLibs.LocalData;
using System.IO;

/// <summary>
/// A part attached to a Building. Create places it, loads its mesh and raises a static event;
/// clicks are passed on to the owning building.
/// </summary>
public class Makeup : GameBehaviour {

    //创建时的委托
    public delegate void DgtOnMakeupCreated(Makeup makeup);
    public static DgtOnMakeupCreated OnMakeupCreated = null;
    //移除时的委托
    public delegate void DgtOnMakeupDestroied(Makeup makeup);
    public static DgtOnMakeupDestroied OnMakeupDestroied = null;

    public AudioClip AudioOnClick;

    //部件UI
    public GameObject PrefabUIOperation;

    //提供升级动画的mipmapping纹理列表
    public List<Texture> UpgradeTextureList;

    //主人是谁
    [HideInInspector]
    public Building Owner;
    //父节点
    [HideInInspector]
    public GameObject ObjRoot;

    //UI
    GameObject m_ui_obj;
    //位置
    Vector3 m_cur_pos;
    /*
     * 得到当前部件数据
     */
    public MakeupData MyData
    {
        get
        {
            // ProtoID must already be set by Create and present in MakeupDB, or this lookup fails.
            return LocalDataManager.Instance.DataBank.MakeupDB[ProtoID];
        }
    }

    /// <summary>
    /// 部件本身的坐标  考虑父建筑的坐标
    /// </summary>
    public override Vector3 CurPos
    {
        // Fixed when Create runs, so later moves of the owner are not reflected.
        get { return m_cur_pos; }
    }

    /// <summary>
    /// 创建
    /// </summary>
    /// <param name="owner"></param>
    /// <param name="id"></param>
    public void Create(Building owner, int id)
    {            
        ProtoID = id;
        Owner = owner;

        if (Owner != null)
        {
            // Adds up the owner's position, this part's parent position and the owner's model root
            // offset, giving the part's place in the owner's space.
            m_cur_pos = Owner.cachedTransform.localPosition +
                cachedTransform.parent.localPosition;

            m_cur_pos += Owner.GetModelRoot().transform.localPosition;
        }
            
        // The mesh is built after ProtoID and Owner are set, so overrides used during loading can
        // rely on them.
        UpdateMesh(PrefabMesh, true);
        PlayAnimation("Idle");
        PlayEffectIdle();

        //触发
        if (OnMakeupCreated != null)
        {
            OnMakeupCreated(this);
        }        
    }
        
    protected override void OnDestroy()
    {
        base.OnDestroy();

        //触发
        if (OnMakeupDestroied != null)
        {
            OnMakeupDestroied(this);
        }
    }

    protected override void UpdateMesh(GameObject prefab, bool calc_bounds)
    {
        base.UpdateMesh(prefab, calc_bounds);
        if(ModelRoot != null)
        {
            // Resets the model root to the origin, so the part's offset comes only from its own
            // transform.
            ModelRoot.transform.localPosition = Vector3.zero;
        }
    }

    /// <summary>
    /// 选中
    /// </summary>
    public override void OnClick()
    {
        base.OnClick();
        Common.PlaySound(AudioOnClick);
        PlayAnimation("Click");
        // The click is passed to the building after the part plays its own sound and Click
        // animation, so the building's handling runs too.
        Owner.OnClick();
    }

    /// <summary>
    /// 显示/隐藏UI
    /// </summary>
    /// <param name="show"></param>
    void ShowUI(bool show)
    {
        if (Owner == null)
            return;

        if (show)
        {
            // The m_ui_obj check prevents a second panel while one is open.
            if (PrefabUIOperation != null && m_ui_obj == null)
            {
                m_ui_obj = Common.CreateObject(PrefabUIOperation, Common.Instance.UILayer);
                // ProtoID picks the panel: 12 opens UITotemInfo for this part, while 5 opens the
                // building panel and moves the camera to this part over 0.5 seconds.
                if (ProtoID > 10)
                {
                    m_ui_obj.GetComponent<UITotemInfo>().Create(this, ProtoID);
                }
                else
                {
                    m_ui_obj.GetComponent<UIBuilding>().Create(Owner);
                    WorldManager.Instance.StopBindingCamera();
                    WorldManager.Instance.MoveCameraToPos(transform.localPosition, 0.5f);
                }
            }
        }
        else
        {
            if (m_ui_obj != null)
            {
                Destroy(m_ui_obj);
                m_ui_obj = null;
            }
        }
    }

    protected override void UpdateRepeat()
    {
        base.UpdateRepeat();

        // Returns to Idle whenever a one-off animation such as Click has ended.
        if (!IsAnimationPlaying(string.Empty))
        {
            PlayAnimation("Idle");
        }
    }

    public void ChangeRenderQueue(int queue)
    {
        for (int i = 0; i < CurMeshRenders.Length; i++)
        {
            // Renderer.material gives each renderer its own material instance, so other objects
            // sharing the material keep their render queue.
            CurMeshRenders[i].material.renderQueue = queue;
        }
    }
}
