/*
 * Shows an order mission offer. Create writes the name and info, shows either a 3D model of the
 * tribe master or a default avatar icon, and rebuilds the reward and needed-product items. The
 * accept button is routed to the owner object passed to Create. InitMesh builds the avatar model
 * once per proto id and gives its renderers an optional shader, a raised render queue and a
 * MeshColor component fed with them.
 */
using UnityEngine;
using System.Collections.Generic;

using CroodsLibs;
using static CroodsLibs.LocalData;
public class UIMissionRewardFromO : MonoBehaviour {


    public UIButtonBase UIBtnAccept;
    public UIButtonBase UIBtnReject;
    BetterList<GameObject> m_price_item_list;
    BetterList<GameObject> m_product_item_list;
    MissionBase myCurMission;
    GameObject myOwner;
    public GameObject PrefabRewardItem;
    public GameObject RewardRoot;
    BetterList<GameObject> m_reward_list = new BetterList<GameObject>();
    public GameObject NeedRoot;
    public GameObject PrefabNeedItem;
    BetterList<GameObject> m_need_list = new BetterList<GameObject>();
    public UILabel UILabelInfo;
    public UILabel UILabelName;
    public GameObject ModelRoot;

    public Shader ItemShader;
    public UISprite UISpriteIcon;
    protected MeshColor m_cur_mesh_color;
    protected GameObject m_cur_mesh_obj;
    protected MeshRenderer[] m_cur_mesh_renders;

    void Start()
    {

    }
    public void Create(MissionBase CurMission, GameObject Owner)
    {
        myCurMission = CurMission;
        myOwner = Owner;
        List<StorageInst> productStatus = myCurMission.OrderProductList;
        if (UIBtnAccept != null)
        {
            // The accept click goes to the owner object under the method name OnClickGetReward,
            // not to this component.
            UIBtnAccept.UIBtnMsgClick.target = myOwner;
            UIBtnAccept.UIBtnMsgClick.functionName = "OnClickGetReward";
        }


        if (UILabelName != null)
        {
            UILabelName.text = myCurMission.MyInst.MyData.Name;
        }

        if (UILabelInfo != null)
        {
            UILabelInfo.text = myCurMission.MyInst.MyData.Info;
        }

        // Default avatar id. The icon uses it when the mission has no tribe, and the model uses it
        // when the tribe master has no positive proto id.
        int resource_id = 909;

        // A positive tribe instance id selects the 3D model and hides the icon. Otherwise the
        // default avatar's icon is shown at its sprite's native size.
        if (myCurMission.MyInst.TribeInstID > 0)
        {
            TribeInst tribeInst = TribeInfo.Instance.GetTribeInst(myCurMission.MyInst.TribeInstID);
            int protoid = AvatarInfo.Instance.GetProtoIDByInstID(tribeInst.MasterInstID);
            if (protoid > 0) { resource_id = protoid; }

            InitMesh(resource_id);
            if (UISpriteIcon != null)
            {
                UISpriteIcon.gameObject.SetActive(false);
            }

        }
        else
        {
            AvatarData avatar = LocalDataManager.Instance.DataBank.AvatarDB[resource_id];
            if (UISpriteIcon != null)
            {
                UISpriteIcon.gameObject.SetActive(true);
                UISpriteIcon.spriteName = avatar.Icon;
                UISpriteIcon.MakePixelPerfect();
            }
        }

        if (RewardRoot != null)
        {
            for (int i = 0; i < m_reward_list.size; i++)
            {
                DestroyImmediate(m_reward_list[i]);
            }
            m_reward_list.Clear();
            foreach (KeyValuePair<int, int> kv in myCurMission.MyInst.MyData.RewardResources)
            {
                int resource_id1 = kv.Key;
                int count = kv.Value;
                // Skips non-positive ids or counts. Offsets use the list size, so valid rewards
                // stack downward at y 0, -30 and -60 without gaps.
                if (resource_id1 > 0 && count > 0)
                {


                    ProductData product = LocalDataManager.Instance.DataBank.ProductDB[resource_id1];

                    GameObject instance = Common.CreateObject(PrefabRewardItem, RewardRoot);
                    instance.GetComponent<UIPriceItem>().Create(ProductType.Product, resource_id1, (int)count, -1, false);
                    instance.transform.localPosition = new Vector3(0, -30 * m_reward_list.size, 0);
                    m_reward_list.Add(instance);
                }
            }
        }

        if (NeedRoot != null)
        {
            for (int i = 0; i < m_need_list.size; i++)
            {
                DestroyImmediate(m_need_list[i]);
            }
            m_need_list.Clear();

            // Every order entry gets an item, laid out left to right at x 0, 120 and 240 by loop
            // index.
            for (int i = 0; i < myCurMission.OrderProductList.Count; i++)
            {
                int product_id = myCurMission.OrderProductList[i].ProductID;
                int count = myCurMission.OrderProductList[i].Count;
                ProductData product = LocalDataManager.Instance.DataBank.ProductDB[product_id];
                GameObject instance = Common.CreateObject(PrefabNeedItem, NeedRoot);
                instance.GetComponent<UIPriceItem>().Create(ProductType.Product, product_id, (int)count, -1, false);
                instance.transform.localPosition = new Vector3(120 * i, 0f, 0);
                m_need_list.Add(instance);
            }
        }

    }
  

    int m_last_avatar_id = 0;
    void InitMesh(int proto_id)
    {
        // Rebuilding is skipped when the proto id matches the last one built. Since the field
        // starts at 0, an id of 0 never builds a model.
        if (ModelRoot == null || m_last_avatar_id == proto_id)
        { return; }

        if (m_cur_mesh_obj  != null)
        {
            // Destroy is deferred to the end of the frame, so the old model briefly coexists with
            // the new one under ModelRoot.
            Destroy(m_cur_mesh_obj);
        }

        m_last_avatar_id = proto_id;

        GameObject prefab = WorldManager.Instance.GetAvatarMesh(proto_id);
        m_cur_mesh_obj = Common.CreateMeshObject(prefab, ModelRoot);
        m_cur_mesh_obj.transform.localRotation = Quaternion.identity;

        m_cur_mesh_renders = m_cur_mesh_obj.GetComponentsInChildren<MeshRenderer>();
        for (int j = 0; j < m_cur_mesh_renders.Length; j++)
        {
            var render = m_cur_mesh_renders[j];
            if (ItemShader != null)
            {
                // Reading material gives each renderer its own material instance, so the shader
                // swap and the render queue raise of 50 leave the shared prefab material
                // untouched.
                render.material.shader = ItemShader;
            }
            render.material.renderQueue += 50;
        }


        // Adds a MeshColor component the first time a model with renderers is built and hands it
        // that model's renderers.
        if (m_cur_mesh_color == null && m_cur_mesh_renders.Length > 0)
        {
            if (m_cur_mesh_color == null)
            {
                m_cur_mesh_color = gameObject.AddComponent<MeshColor>();
            }

            m_cur_mesh_color.UpdateMeshes(m_cur_mesh_renders);
        }

    }
}
