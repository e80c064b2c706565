/*
 * Shows one makeup entry of a building as a clickable icon with a lock mark, a normal or gray
 * background, a 3D thumbnail and a buy button. Create stores the building and makeup record, fills
 * the name, icon and info, then calls UpdateStatus. UpdateStatus only acts for Boss and Warrior
 * makeups: it looks up whether the tribe already owns an avatar of the makeup's WarriorID, and
 * that one result (m_avatar_inst, null meaning not owned) drives the button, background, icon
 * tint, lock and thumbnail. The buy button runs OnClickBossRecruit, which either spends stored
 * resources or opens a diamond purchase window, and both paths end in RecruitNewAvatar.
 * UIBuildingMakeups calls UpdateStatus, UpdateSelectOnStatus and SetHighlight on every icon
 * whenever its selection changes.
 */
using UnityEngine;
using System.Collections.Generic;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class UIBuildingMakeupIcon : MonoBehaviour
{
    public GameObject SelectRoot;       // 选中标记
    public GameObject ModelRoot;        // 缩略图挂点
    public UISprite UISpriteIcon;       // 物品Icon
    public UISprite UISpriteLock;       // 加锁标记
    public UILabel UILabelName;         // 物品名称
    public UILabel UILabelInfo;         // 属性说明
    public UIButton UIBtnClick;         // 图标点击
    public UIButton UIBtnBuy;           // 购买按钮
    public UILabel UILabelBtnBuy;       // 购买按钮文本
    public List<UISprite> ListIconPrice0;   // 价格Icon列表
    public List<UILabel> ListLablePrice0;       // 价格列表
    
    [HideInInspector]
    public MakeupData MyData;
    [HideInInspector]
    public Building OwnerBuilding;

    private AvatarInst m_avatar_inst;
    /// <summary>
    /// Background sprite names are captured in Awake and later swapped into UIBtnClick.normalSprite
    /// to show the owned, locked or highlighted state.
    /// </summary>
    private string m_org_spritebg_name;
    private string m_highlight_spritebg_name;
    private string m_gray_spritebg_name;
    private UIAtlas m_org_atlas;              //原图id
    private UIAtlas m_gray_atlas;             //灰图id
    private bool m_last_enable_state = true; //记录上次状态
    private GameObject m_cur_mesh_obj;
    private MeshRenderer[] m_cur_mesh_renders;
    /// <summary>
    /// Id of the makeup whose thumbnail is currently built. InitialMesh rebuilds only when
    /// MyData.ID differs from it, and 0 means nothing has been built yet.
    /// </summary>
    private int m_last_makeup_id = 0;
    private bool Enable = true;

    public AvatarInst MyAvatarInst
    {
        get { return m_avatar_inst; }
    }

    /// <summary>
    /// Runs before Create, so the button's original normal sprite is read before UpdateStatus can
    /// overwrite it with the gray one. The highlight name is that sprite name with "On" appended.
    /// If UIBtnClick is missing, the names stay null, but every later use checks UIBtnClick first.
    /// </summary>
    void Awake()
    {
        if (UIBtnClick != null) 
        {
            m_org_spritebg_name = UIBtnClick.normalSprite;
            m_highlight_spritebg_name = m_org_spritebg_name + "On";
            m_gray_spritebg_name = "BgBlock4disable";
        }
        SetSelectOn(false);
    }

    public void Create(Building owner, MakeupData mdata)
    {
        MyData = mdata;
        OwnerBuilding = owner;
        if (UISpriteIcon != null) UISpriteIcon.spriteName = mdata.Icon;
        if (UILabelName != null) UILabelName.text = mdata.Name;
        if (UILabelInfo != null) UILabelInfo.text = mdata.Info;
        UpdateStatus();
    }
    public void UpdateStatus()
    {
        if (OwnerBuilding != null)
        {
            if (MyData.MyType == MakeupType.Boss || MyData.MyType == MakeupType.Warrior)
            {
                // A null result here means the warrior is not owned yet, and the rest of the class
                // treats that null as the locked state.
                m_avatar_inst = AccountInfo.MyTribe.FindAvatarInstByProtoID(MyData.WarriorID);
                // The warrior's product record holds its recruit cost in ProduceResources, keyed
                // by resource product id with the amount as the value.
                ProductData pdata = LocalDataManager.Instance.DataBank.ProductDB[MyData.WarriorID];
                if (UIBtnBuy != null)
                {
                    // The handlers are cleared first so that repeated UpdateStatus calls do not
                    // stack them, leaving exactly one handler attached.
                    UIBtnBuy.onClick.Clear();
                    if (m_avatar_inst == null)
                    {
                        UILabelBtnBuy.text = Localization.Get("UnLockBoss");
                        EventDelegate.Add(UIBtnBuy.onClick, OnClickBossRecruit);
                        Dictionary<int, int> d_res = new Dictionary<int, int>();
                        d_res = pdata.ProduceResources;
                        // Prices are filled only when the cost has exactly as many entries as
                        // there are icon slots. For example, two costs and two slots fill both,
                        // while three costs and two slots fill none and leave the slots as they
                        // were. ListLablePrice0 must have at least as many entries as
                        // ListIconPrice0.
                        if (d_res.Count == ListIconPrice0.Count)
                        {
                            BetterList<string> price_icon_list = new BetterList<string>();     //记录createbutton上的Icon名
                            BetterList<int> price_value_list = new BetterList<int>();          //记录createbutton上的价钱
                            foreach (KeyValuePair<int, int> kp in d_res)
                            {
                                price_value_list.Add(kp.Value);
                                // Each cost key is itself a product id, and its Icon gives the
                                // resource sprite. Slot i shows the i-th entry in the dictionary's
                                // enumeration order.
                                ProductData p_data = LocalDataManager.Instance.DataBank.ProductDB[kp.Key];
                                price_icon_list.Add(p_data.Icon);
                            }
                            for (int i = 0; i < ListIconPrice0.Count; i++)
                            {
                                if (ListIconPrice0[i] != null) ListIconPrice0[i].spriteName = price_icon_list[i];
                                if (ListLablePrice0[i] != null) ListLablePrice0[i].text = price_value_list[i].ToString();
                            }

                        }
                    }
                    else
                    {
                        UILabelBtnBuy.text = Localization.Get("SelectOn");
                        EventDelegate.Add(UIBtnBuy.onClick, OnClickSelectOn);
                    }
                    // The buy button is visible only while the warrior is not owned.
                    UIBtnBuy.gameObject.SetActive(m_avatar_inst == null);
                }
                if (UIBtnClick != null)
                {
                    if (m_avatar_inst != null)
                        UIBtnClick.normalSprite = m_org_spritebg_name;
                    else
                        UIBtnClick.normalSprite = m_gray_spritebg_name;
                } 
                if (UISpriteIcon != null)
                {
                    // Tinting black leaves a dark silhouette for a locked makeup.
                    Color ccolor = m_avatar_inst != null ? Color.white : Color.black;
                    UISpriteIcon.color = ccolor;
                }
                if (UISpriteLock != null) UISpriteLock.gameObject.SetActive(m_avatar_inst == null);
                InitialMesh();
            }              
        }
    }

    /// <summary>
    /// Equips this makeup on the building, but only once its warrior is owned.
    /// </summary>
    public void OnClickSelectOn()
    {
        if (OwnerBuilding != null && m_avatar_inst != null)
        {
            OwnerBuilding.ChangeMakeup(MyData.ID);
        }
    }

    /// <summary>
    /// The highlight takes priority over ownership. Turning it off restores the same background
    /// that UpdateStatus would choose.
    /// </summary>
    public void SetHighlight(bool highlight)
    {
        if (UIBtnClick != null)
        {
            if (highlight)
                UIBtnClick.normalSprite = m_highlight_spritebg_name;
            else if (m_avatar_inst != null)
                UIBtnClick.normalSprite = m_org_spritebg_name;
            else
                UIBtnClick.normalSprite = m_gray_spritebg_name;
        }
    }

	public void SetSelectOn(bool selected)
    {
        if (SelectRoot != null) SelectRoot.SetActive(selected);
    }

    /// <summary>
    /// The icon is marked selected when the warrior is owned and the building's makeup list already
    /// contains this makeup id. OwnerBuilding must be set by Create first.
    /// </summary>
    public void UpdateSelectOnStatus()
    {
        SetSelectOn(MyAvatarInst != null && OwnerBuilding.MyInst.GetMakupIndex(MyData.ID) >= 0);
    }

	private void OnClickBossRecruit()
	{
		// The guard stops a second purchase once the warrior is owned, and skips makeups without a
		// warrior (WarriorID not positive).
		if (OwnerBuilding != null && m_avatar_inst == null && MyData.WarriorID > 0)
        {
            ProductData pdata = LocalDataManager.Instance.DataBank.ProductDB[MyData.WarriorID];
            bool bnormal_buy = true;
            // Checks every cost with a positive key and amount, and stops at the first one the
            // tribe cannot cover.
            foreach (KeyValuePair<int, int> kp in pdata.ProduceResources)
            {
                if (kp.Key > 0 && kp.Value > 0)
                {
                    if (!AccountInfo.MyTribe.ValidProduct(kp.Key, kp.Value))		//不满足 原价购买的条件 isEnough<true>
                    {
                        bnormal_buy = false;
                        break;
                    }
                }
            }

            if (bnormal_buy)																//满足原价购买的条件 isEnough<true>
            {
                // Resources are deducted only after every check has passed, so a shortage in any
                // one resource spends nothing.
                foreach (KeyValuePair<int, int> kp in pdata.ProduceResources)
                {
                    if (kp.Key > 0 && kp.Value > 0) AccountInfo.MyTribe.UseStorage(kp.Key, kp.Value);
                }
            }        

            if (bnormal_buy)																//满足原价购买的条件 isEnough<true>
            {
                RecruitNewAvatar(MyData.WarriorID);
            }
			else
			{
                pdata = LocalDataManager.Instance.DataBank.ProductDB[MyData.WarriorID];
                // On a shortage, nothing is deducted. The diamond window receives the warrior's
                // product, and confirming it leads to OnPurchaseBuildConfirm.
                UIDiamondInstead ui_inst_diamond = UIManager.Instance.CreateDiamondInstead(null, pdata);				//钻石购买界面弹出 (金条, 木头, 土豆)不足时 弹出购买
                ui_inst_diamond.OnPurchaseConfirm = OnPurchaseBuildConfirm;
                ui_inst_diamond.OnPurchaseCancel = OnPurchaseBuildCancel;
            }
        }
    }
	
    private void OnPurchaseBuildConfirm(GameBehaviour owner, ProductData pdata)
    {
        // Recruits only if the confirmed product is still this icon's warrior and it is still
        // unowned, so a late confirmation cannot recruit twice.
        if (MyData.WarriorID == pdata.ProductID && m_avatar_inst == null)
        {
            RecruitNewAvatar(MyData.WarriorID);
        }
    }


    /// <summary>
    /// When online and the building is not local, the server is asked to create the role, and
    /// m_avatar_inst stays null until a later UpdateStatus finds the new avatar. Otherwise the
    /// avatar is generated locally and bound to the building as its fighter. Both callers pass
    /// MyData.WarriorID, so proto_id and MyData.WarriorID agree.
    /// </summary>
    private void RecruitNewAvatar(int proto_id)
    {
        if (AccountInfo.WorkingOnNetwork && !OwnerBuilding.MyInst.IsLocal)
        {
            NetworkDispatcher.Instance.SubmitCreateRole(proto_id, OwnerBuilding.MyInst.TribeInstID, 1);
        }
        else
        {
            m_avatar_inst = AvatarInfo.Instance.GenerateAvatarInst(MyData.WarriorID, AccountInfo.MyTribe.ID, 1, true);
            OwnerBuilding.MyInst.ChangeBindFighterID(m_avatar_inst.ID);
        }
    }


    /// <summary>
    /// Nothing needs undoing on cancel, because the diamond path spends no stored resources.
    /// </summary>
    private void OnPurchaseBuildCancel(GameBehaviour owner)
    {
    }

    // 初始化mesh Icon
    private void InitialMesh()
    {
        // Rebuilding only on a changed id means repeated UpdateStatus calls reuse the existing
        // thumbnail.
        if (MyData.ID != m_last_makeup_id)
        {
            if (m_cur_mesh_obj != null)
            {
                Destroy(m_cur_mesh_obj);
                m_cur_mesh_obj = null;
            }
            if (ModelRoot != null && m_cur_mesh_obj == null)
            {
                // The thumbnail is skipped when the world manager has no mesh for this makeup id.
                GameObject p = WorldManager.Instance.GetMakeupMesh(MyData.ID);
                if (p)
                {

                    m_cur_mesh_obj = Common.CreateMeshObject(p, ModelRoot);
                    m_cur_mesh_obj.transform.localPosition = Vector3.zero;
                    m_cur_mesh_obj.transform.localRotation = Quaternion.identity;
                    m_cur_mesh_renders = m_cur_mesh_obj.GetComponentsInChildren<MeshRenderer>();

                    // 据点表拿出来的没有Unlit/MultiColor了，只能加载后再设置
                    int grayval = Enable ? 0 : 1;
                    for (int i = 0; i < m_cur_mesh_renders.Length; i++)
                    {
                        MeshRenderer mr = m_cur_mesh_renders[i];
                        // Raises each thumbnail material's render queue by 30 over its loaded
                        // value.
                        Common.GetMaterial(mr.renderer).renderQueue += 30;
                        if (m_last_enable_state)
                        {
                            Common.GetMaterial(mr.renderer).shader = Common.Instance.MultiColorShader;
                        }
                        Common.GetMaterial(mr.renderer).SetInt("_IsGray", grayval);		// 置灰模式
                    }
                }                
            }

            m_last_makeup_id = MyData.ID;
        }
    }

}
