/*
 * Shows one avatar instance's detail and upgrade panel. Create records the owning building and
 * instance and looks up the prototype data. It then fills the static info (name, icon, stars, 3D
 * model) before the instance-dependent parts (grade, attribute rows, skill, upgrade state). From
 * Awake until OnDestroy the panel listens to static AvatarInfo events and, for its own instance
 * only, rebuilds the affected parts when an upgrade or evolution starts or finishes. Upgrade and
 * evolution clicks claim the building's production slot by writing the instance ID to
 * OwnerBuilding.ProductID, and the finish events release it.
 */
using CroodsLibs;
using static CroodsLibs.LocalData;
using UnityEngine;

public class UIWarriorInfoBase : UIBuilding
{

    public UILabel UILabelName;
    public UILabel UILabelInfo;
    public UISprite UISpriteIcon;
    public UILabel UILabelGrade;
    public UILabel UILabelSkillName;
    public UILabel UILabelSkillInfo;
    public GameObject ModelRoot;
    public Shader ItemShader;
    /// <summary>
    /// AttribRoot is the parent of the generated attribute rows; the bar prefab is used for numeric
    /// rows with a bar and preview, the plain prefab for text-only rows.
    /// </summary>
    public GameObject AttribRoot;
    public GameObject PrefabAttribItemWithBar;
    public GameObject PrefabAttribItem;
    public UILabel UILabelUpgradeTitle;
    public UILabel UILabelUpgradeTips;
    public UILabel UILabelUpgradeTime;
    public GameObject BtnRoot;
    public UISprite UISpriteTime;
    /// <summary>
    /// Instantiated under LockRoot to show the building grade required when upgrading is blocked.
    /// </summary>
    public GameObject PrefabLockItem;
    public GameObject LockRoot;

    /// <summary>
    /// The spawned preview model, its renderers and the MeshColor component added for them;
    /// InitMesh replaces the model on each call.
    /// </summary>
    private GameObject m_cur_mesh_obj;
    private MeshRenderer[] m_cur_mesh_renders;
    private MeshColor m_cur_mesh_color;
    public System.Collections.Generic.List<GameObject> StarList;
    public GameObject PrefabUIBtnB2Money;

    /// <summary>
    /// Vertical spacing in local units: 53 per bar row and 35 per plain row; both CreateAttribItem
    /// overloads position rows from these.
    /// </summary>
    private float m_height_bar = 53;
    private float m_height = 35;
    /// <summary>
    /// Rows created by UpdateInst, kept so they can be destroyed before a rebuild; their sizes also
    /// decide where the next row goes.
    /// </summary>
    private BetterList<GameObject> m_cur_attribbar_obj_list;
    private BetterList<GameObject> m_cur_attrib_obj_list;

    [HideInInspector]
    public AvatarInst MyInst;

    [HideInInspector]
    public AvatarData MyData;
    /// <summary>
    /// Grade-exp data for MyInst.Grade + 1; null when GetRoleGradeExp finds none, which the upgrade
    /// area treats as top grade.
    /// </summary>
    private RoleGradeExpData m_next_upgrade_exp_data;
    /// <summary>
    /// Accumulates frame time so Update refreshes the countdown about once per second.
    /// </summary>
    private float m_cur_tick_time;
    /// <summary>
    /// Set by Create; only when true does Update run the countdown refresh.
    /// </summary>
    private bool m_is_upgrade_panel;
    /// <summary>
    /// Computed in UpdateInst and read by UpdateInstUpgrade to choose which state to show.
    /// </summary>
    private bool m_can_upgrade;
    private ProductData m_product_data;
    private ProductData m_next_product_data;

    /// <summary>
    /// Objects owned by the upgrade area; UpdateInstUpgrade destroys both before building a new
    /// state, so at most one of each exists at a time.
    /// </summary>
    private UIButton m_cur_upgrade_btn;
    private GameObject m_cur_lock_obj;

    protected override void Awake()
    {
        base.Awake();
        // These are static events, so every open panel receives every avatar's events; each
        // handler compares IDs and reacts only to MyInst.
        AvatarInfo.OnAvatarInstUpgrade += OnAvatarInstUpgrade;
        AvatarInfo.OnAvatarInstStartUpgrading += OnAvatarInstStartUpgrading;
        AvatarInfo.OnAvatarInstEvolution += OnAvatarInstEvolution;
        AvatarInfo.OnAvatarInstStartEvolution += OnAvatarInstStartEvolution;

        // Created here because UpdateInst iterates both lists and runs on the first Create.
        m_cur_attribbar_obj_list = new BetterList<GameObject>();
        m_cur_attrib_obj_list = new BetterList<GameObject>();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Mirrors Awake; without removal the static events would keep calling handlers on this
        // destroyed panel.
        AvatarInfo.OnAvatarInstUpgrade -= OnAvatarInstUpgrade;
        AvatarInfo.OnAvatarInstStartUpgrading -= OnAvatarInstStartUpgrading;
        AvatarInfo.OnAvatarInstEvolution -= OnAvatarInstEvolution;
        AvatarInfo.OnAvatarInstStartEvolution -= OnAvatarInstStartEvolution;
    }

    public void Create(Building owner, AvatarInst inst, bool is_upgrade)
    {
        OwnerBuilding = owner;
        MyInst = inst;
        m_is_upgrade_panel = is_upgrade;
        // Must be set before UpdateInfo, which reads only MyData.
        MyData = LocalDataManager.Instance.DataBank.AvatarDB[MyInst.ProtoID];
        m_cur_tick_time = 0f;
        // Order matters: UpdateInfo writes the prototype's grade to the grade label and stars,
        // then UpdateInst overwrites both with the instance's grade.
        UpdateInfo();
        UpdateInst();
    }

    private void UpdateInfo()
    {
        if (UILabelName != null)
        {
            UILabelName.text = MyData.Name;
        }
        if (UILabelInfo != null)
        {
            UILabelInfo.text = MyData.Info;
        }
        if (UILabelGrade != null)
        {
            UILabelGrade.text = MyData.Grade.ToString();
        }
        if (UISpriteIcon != null)
        {
            UISpriteIcon.spriteName = MyData.Icon;
        }

        UpdateStarList(MyData.Grade);

        // Rebuilds the preview model, so UpdateInfo is also what swaps the model after an
        // evolution.
        InitMesh();
    }

    private void UpdateInst()
    {
        if (UILabelGrade != null)
        {
            UILabelGrade.text = MyInst.Grade.ToString();
        }
        UpdateStarList(MyInst.Grade);
        // 创建属性条列表
        for (int i = 0; i < m_cur_attribbar_obj_list.size; i++)
        {
            // Old rows are destroyed and the lists cleared first because each new row's position
            // comes from the current list sizes; without this, new rows would stack below the old
            // ones.
            GameObject.Destroy(m_cur_attribbar_obj_list[i]);
        }
        m_cur_attribbar_obj_list.Clear();
        // 创建属性列表
        for (int i = 0; i < m_cur_attrib_obj_list.size; i++)
        {
            GameObject.Destroy(m_cur_attrib_obj_list[i]);
        }
        m_cur_attrib_obj_list.Clear();

        // 数据状态
        m_product_data = LocalDataManager.Instance.DataBank.ProductDB[MyData.ID];
        m_next_upgrade_exp_data = LocalDataManager.Instance.DataBank.GetRoleGradeExp(MyData.GradeExpID, MyInst.Grade + 1);
        // Parsed as (next data exists && building grade below required) ? false : true. Upgrading
        // is blocked only when a next grade exists and the owning building is under its
        // BuildingGrade. Example: required 5 and building 4 gives false, building 5 gives true.
        // With no next data (top grade) the result is true.
        m_can_upgrade = m_next_upgrade_exp_data != null && OwnerBuilding.MyInst.Grade < m_next_upgrade_exp_data.BuildingGrade ? false : true;
        RoleEvolutionData evo_data = null;
        if (LocalDataManager.Instance.DataBank.RoleEvolutionDB.ContainsKey(MyInst.ProtoID))
        {
            evo_data = LocalDataManager.Instance.DataBank.RoleEvolutionDB[MyInst.ProtoID];
            m_next_product_data = LocalDataManager.Instance.DataBank.ProductDB[evo_data.NextRoleID];
        }

        // Example: Att 20 and AttSpeed 90 give 20 * 90 / 60 = 30.
        float cur_dps = MyInst.CurAtt * MyInst.CurAttSpeed / 60f;

        ObjectDataWith2ndAttribs cur_attr = MyInst.CurGradeAttribsData;
        ObjectDataWith2ndAttribs next_attr = MyInst.GetAttribsDataByGrade(MyInst.Grade + 1);
        // Previews add the grade-to-grade difference to the current values. Example: CurHP 500
        // with grade HP 400 rising to 450 gives up_hp 500 + 50 = 550.
        float del_hp = next_attr.HP - cur_attr.HP;
        float del_att = next_attr.Att - cur_attr.Att;
        float del_att_speed = next_attr.AttSpeed - cur_attr.AttSpeed;
        float up_dps = (MyInst.CurAtt + del_att) * (MyInst.CurAttSpeed + del_att_speed) / 60f;
        float up_hp = MyInst.CurHP + del_hp;
        // The three bar rows must be created before the three plain rows, because plain rows place
        // themselves below the bar rows counted so far. 1000 and 100 are the bar maxima passed in;
        // the training-money row passes 0 as its preview.
        CreateAttribItem(Localization.Get("HP"), "HP", MyInst.CurHP, 1000f, up_hp, false);
        CreateAttribItem(Localization.Get("DPS"), "Attack", cur_dps, 100f, up_dps, false);
        CreateAttribItem(Localization.Get("TrainingMoney"), "MoneyS", m_product_data.ResourceNum1, 1000f, 0f, false);
        CreateAttribItem(Localization.Get("TrainTime"), m_product_data.ProduceTime + "s");
        CreateAttribItem(Localization.Get("StorageCost"), MyData.Cost.ToString());
        CreateAttribItem(Localization.Get("MoveSpeed"), Mathf.FloorToInt(MyInst.CurMoveSpeed).ToString());

        // skill
        if (MyData.SkillID2 > 0)
        {
            // Only reached for a positive SkillID2; otherwise the skill labels are left unchanged.
            SkillData skill = LocalDataManager.Instance.DataBank.SkillDB[MyData.SkillID2];
            if (UILabelSkillName != null)
            {
                UILabelSkillName.text = skill.Name;
            }
            if (UILabelSkillInfo != null)
            {
                UILabelSkillInfo.text = skill.Info;
            }
        }

        // 升级按钮
        UpdateInstUpgrade();
    }

    /// <summary>
    /// Exposes the button field; it is null after UpdateInstUpgrade clears it.
    /// </summary>
    public UIButton CurUpgradeButton
    {
        get
        {
            return m_cur_upgrade_btn;
        }
    }

    private void UpdateInstUpgrade()
    {
        // 清理
        if (m_cur_upgrade_btn != null)
        {
            GameObject.Destroy(m_cur_upgrade_btn.gameObject);
            m_cur_upgrade_btn = null;
        }
        if (m_cur_lock_obj != null)
        {
            GameObject.Destroy(m_cur_lock_obj);
            m_cur_lock_obj = null;
        }

        // Three exclusive states: an upgrade in progress (countdown), upgradable or top grade, and
        // blocked by the building's grade.
        if (MyInst.IsUpgrading)
        {
            if (UILabelUpgradeTitle != null)
            {
                UILabelUpgradeTitle.text = Localization.Get("IsUpgrading");
            }
            if (UILabelUpgradeTips != null)
            {
                UILabelUpgradeTips.text = Localization.Get("RemainTimeTips");
            }
            if (UILabelUpgradeTime != null)
            {
                // Remaining seconds are rounded up, so 0.2 s left shows as 1 s; Update keeps this
                // label current while the panel is open.
                UILabelUpgradeTime.text = Common.GetTimeStringBySeconds(Mathf.CeilToInt(MyInst.RemainUpgradeTime));
            }

            if (BtnRoot != null)
            {
                int cost_diamond = CommonManager.Instance.ConvertTimeToDiamond(MyInst.RemainUpgradeTime);
            }
        }
        else if (m_can_upgrade)
        {
            // Inside the upgradable branch, null next data means top grade; otherwise the target
            // grade and the time it needs are shown.
            if (m_next_upgrade_exp_data != null)
            {
                if (UILabelUpgradeTitle != null)
                {
                    // EvolutionTo is used as a format string with the next grade as its argument.
                    UILabelUpgradeTitle.text = string.Format(Localization.Get("EvolutionTo"), MyInst.Grade + 1);
                }
                if (UILabelUpgradeTips != null)
                {
                    UILabelUpgradeTips.text = Localization.Get("UpgradeTips");
                }
                if (UILabelUpgradeTime != null)
                {
                    UILabelUpgradeTime.text = Common.GetTimeStringBySeconds(Mathf.CeilToInt(m_next_upgrade_exp_data.NeedTime));
                }
            }
            else
            {
                // 满级
                if (UILabelUpgradeTitle != null)
                {
                    UILabelUpgradeTitle.text = Localization.Get("TopGrade");
                }
                if (UILabelUpgradeTips != null)
                {
                    // Top grade hides the tips, the time label and the clock sprite instead of
                    // writing to them.
                    UILabelUpgradeTips.gameObject.SetActive(false);
                }
                if (UILabelUpgradeTime != null)
                {
                    UILabelUpgradeTime.gameObject.SetActive(false);
                }
                if (UISpriteTime != null)
                {
                    UISpriteTime.gameObject.SetActive(false);
                }
            }
        }
        else // !m_can_upgrade
        {
            // 创建升级条件

            if (PrefabLockItem != null && LockRoot != null && OwnerBuilding != null)
            {
                // 10 is the fallback shown when no next-grade data is present.
                int need_grade = 10;
                // This branch needs m_can_upgrade false, which the rule in UpdateInst only gives
                // when next data is present, so need_grade normally comes from its BuildingGrade.
                if (m_next_upgrade_exp_data != null)
                {
                    need_grade = m_next_upgrade_exp_data.BuildingGrade;
                }
                GameObject obj = Common.CreateObject(PrefabLockItem, LockRoot);
                UILockItem lock_item = obj.GetComponent<UILockItem>();
                // The lock item gets the owning building's name and the grade that building must
                // reach.
                lock_item.Create(OwnerBuilding.MyData.Name, need_grade, true);
                m_cur_lock_obj = obj;
            }
        }
    }

    protected override void Update()
    {
        base.Update();
        if (!m_is_upgrade_panel)
        {
            return;
        }

        // Once at least a second has accumulated, the label is refreshed and the accumulator
        // restarts from zero.
        m_cur_tick_time = m_cur_tick_time + Time.deltaTime;
        if (m_cur_tick_time >= 1f)
        {
            if (MyInst != null && MyInst.IsUpgrading)
            {
                if (UILabelUpgradeTime != null && UILabelUpgradeTime != null)
                {
                    UILabelUpgradeTime.text = Common.GetTimeStringBySeconds(Mathf.CeilToInt(MyInst.RemainUpgradeTime));
                }
            }

            m_cur_tick_time = 0f;
        }
    }

    private void OnAvatarInstStartUpgrading(AvatarInst inst)
    {
        // Starting an upgrade only changes the upgrade area, so only that part is rebuilt.
        if (MyInst != null && MyInst.ID == inst.ID)
        {
            UpdateInstUpgrade();
        }
    }

    private void OnAvatarInstUpgrade(AvatarInst inst)
    {
        if (MyInst != null && MyInst.ID == inst.ID)
        {
            // A finished upgrade changes grade and attributes, so every instance row is rebuilt.
            UpdateInst();
            UpdateInstUpgrade();

            // unlock building
            if (OwnerBuilding != null && OwnerBuilding.ProductID == inst.ID)
            {
                // Frees the building's slot, which OnClickUpgradeAvatar and OnClickEvoluteAvatar
                // require to be 0.
                OwnerBuilding.ProductID = 0;
            }
        }
    }

    private void OnClickUpgradeAvatar()
    {
        // A nonzero ProductID means the building slot is taken, so a warning is shown instead of
        // starting.
        if (OwnerBuilding.ProductID == 0)
        {
            if (m_next_upgrade_exp_data != null)
            {
                // If StartUpgradingByTime(true) returns false, a diamond substitute dialog opens,
                // priced on the next grade's NeedResources; confirming retries through
                // OnPurchaseConfirm.
                if (MyInst.StartUpgradingByTime(true))
                {
                    // The server is told only when online and the instance is not local; the slot
                    // is claimed in either case.
                    if (AccountInfo.WorkingOnNetwork && !MyInst.IsLocal)
                    {
                        NetworkDispatcher.Instance.SubmitAvatarStartUp(MyInst.ID, true);
                    }
                    OwnerBuilding.ProductID = MyInst.ID;
                }
                else
                {
                    // A fresh ProductData carries only the needed resources into the dialog.
                    ProductData pdata = new ProductData();
                    pdata.ProduceResources = m_next_upgrade_exp_data.NeedResources;

                    UIDiamondInstead diamond = UIManager.Instance.CreateDiamondInstead(null, pdata);
                    diamond.OnPurchaseConfirm = OnPurchaseConfirm;
                    diamond.OnPurchaseCancel = OnPurchaseCancel;
                }
            }
        }
        else
        {
            CommonNetwork.Instance.BeginWarning(Localization.Get("NoFreeQueue"));
        }
    }

    public void OnClickUpgradeSkip()
    {
        // On success the server is notified under the same online and non-local rule; on failure
        // the not-enough-diamonds dialog opens.
        if (MyInst.FinishUpgradingImmediately())
        {
            if (AccountInfo.WorkingOnNetwork && !MyInst.IsLocal)
            {
                NetworkDispatcher.Instance.SubmitAvatarUpFinNow(MyInst.ID);
            }
        }
        else
        {
            UIManager.Instance.ShowDiamondNotEnoughDialog();
        }
    }

    protected void OnPurchaseConfirm(GameBehaviour owner, ProductData pdata)
    {
        // Retries the start with false after the player confirms; the slot is claimed only if it
        // succeeds.
        if (MyInst.StartUpgradingByTime(false))
        {
            if (AccountInfo.WorkingOnNetwork && !MyInst.IsLocal)
            {
                NetworkDispatcher.Instance.SubmitAvatarStartUp(MyInst.ID, false);
            }
            OwnerBuilding.ProductID = MyInst.ID;
        }
    }

    void OnPurchaseCancel(GameBehaviour owner)
    {

    }

    private void OnClickEvoluteAvatar()
    {

        if (OwnerBuilding.ProductID == 0)
        {
            // Same slot rule as upgrading; on failure the substitute dialog opens only when
            // next-grade data exists and uses its NeedResources.
            if (MyInst.StartEvolution(true))
            {
                OwnerBuilding.ProductID = MyInst.ID;
            }
            else
            {
                if (m_next_upgrade_exp_data != null)
                {
                    ProductData pdata = new ProductData();
                    pdata.ProduceResources = m_next_upgrade_exp_data.NeedResources;
                    UIDiamondInstead diamond = UIManager.Instance.CreateDiamondInstead(null, pdata);
                    diamond.OnPurchaseConfirm = OnPurchaseEvoConfirm;
                    diamond.OnPurchaseCancel = OnPurchaseEvoCancel;
                }
            }
        }
        else
        {
            CommonNetwork.Instance.BeginWarning(Localization.Get("NoFreeQueue"));
        }
    }

    protected void OnPurchaseEvoConfirm(GameBehaviour owner, ProductData pdata)
    {
        if (MyInst.StartEvolution(false))
        {
            OwnerBuilding.ProductID = MyInst.ID;
        }
    }

    void OnPurchaseEvoCancel(GameBehaviour owner)
    {

    }

    private void OnClickEvolutionSkip()
    {
        MyInst.FinishEvolutionImmediately();
    }

    private void OnAvatarInstEvolution(AvatarInst inst, int cur_proto_id, int next_proto_id)
    {
        if (MyInst != null && MyInst.ID == inst.ID)
        {
            // MyData switches to the evolved prototype before the rebuild, so UpdateInfo shows the
            // new name, icon and model and UpdateInst reads the new product data.
            MyData = LocalDataManager.Instance.DataBank.AvatarDB[next_proto_id];
            UpdateInfo();
            UpdateInst();
            UpdateInstUpgrade();

            // unlock building
            if (OwnerBuilding != null && OwnerBuilding.ProductID == inst.ID)
            {
                // Frees the building slot claimed when the evolution started.
                OwnerBuilding.ProductID = 0;
            }
        }
    }

    private void OnAvatarInstStartEvolution(AvatarInst inst)
    {
        // Starting an evolution only changes the upgrade area, so only that is rebuilt.
        if (MyInst != null && MyInst.ID == inst.ID)
        {
            UpdateInstUpgrade();
        }
    }

    private void CreateAttribItem(string name, string icon, float cur, float max, float up, bool showmax)
    {
        if (PrefabAttribItemWithBar != null && AttribRoot != null)
        {
            GameObject obj = Common.CreateObject(PrefabAttribItemWithBar, AttribRoot);
            if (obj != null)
            {
                UICommonAttribItem item = obj.GetComponent<UICommonAttribItem>();
                item.Create(name, icon, cur, max, up, showmax, false);
                // Each bar row sits 53 units below the previous one: index 0 at 0, index 2 at
                // -106.
                obj.transform.localPosition = new Vector3(0, -m_height_bar * m_cur_attribbar_obj_list.size);
                m_cur_attribbar_obj_list.Add(obj);
            }
        }
    }

    private void CreateAttribItem(string name, string cur_st)
    {
        // Plain rows start 10 units below the bar rows. With 3 bars this is -3 * 53 - 10 = -169,
        // and the second plain row then sits at -169 - 35 = -204.
        float add_height = -m_cur_attribbar_obj_list.size * m_height_bar - 10;
        if (PrefabAttribItem != null && AttribRoot != null)
        {
            GameObject obj = Common.CreateObject(PrefabAttribItem, AttribRoot);
            if (obj != null)
            {
                UICommonAttribItem item = obj.GetComponent<UICommonAttribItem>();
                item.Create(name, cur_st);

                obj.transform.localPosition = new Vector3(0, add_height - m_height * m_cur_attrib_obj_list.size);
                m_cur_attrib_obj_list.Add(obj);
            }
        }
    }

    private void UpdateStarList(int grade)
    {
        if (StarList != null)
        {
            for (int i = 0; i < StarList.Count; i++)
            {
                if (StarList[i] != null)
                {
                    // Star i is shown when i < grade: grade 3 with five stars lights indices 0 to
                    // 2, and grade 0 hides them all.
                    StarList[i].SetActive(i < grade);
                }
            }
        }
    }

    /// <summary>
    /// 读取模型
    /// </summary>
    private void InitMesh()
    {
        if (ModelRoot == null)
            return;

        // The previous model is destroyed first so only one preview exists under ModelRoot.
        if (m_cur_mesh_obj != null)
        {
            GameObject.Destroy(m_cur_mesh_obj);
        }

        GameObject prefab = WorldManager.Instance.GetAvatarMesh(MyData.ID);
        m_cur_mesh_obj = Common.CreateMeshObject(prefab, ModelRoot);
        m_cur_mesh_obj.transform.localRotation = Quaternion.identity;
        m_cur_mesh_renders = m_cur_mesh_obj.GetComponentsInChildren<MeshRenderer>();
        // 降低渲染顺序
        for (int i = 0; i < m_cur_mesh_renders.Length; i++)
        {
            MeshRenderer mr = m_cur_mesh_renders[i];
            if (ItemShader != null)
            {
                // Reading MeshRenderer.material gives each renderer its own material instance, so
                // the shader swap and the +30 queue change stay off the shared asset.
                mr.material.shader = ItemShader;
            }
            mr.material.renderQueue += 30;
        }
        // The MeshColor component is added once and is given renderers on the call that adds it.
        if (m_cur_mesh_color == null && m_cur_mesh_renders.Length > 0)
        {
            if (m_cur_mesh_color == null)
            {
                m_cur_mesh_color = gameObject.AddComponent<MeshColor>();
            }
            m_cur_mesh_color.UpdateMeshes(m_cur_mesh_renders);
        }
    }

    public override void CloseUI()
    {
        // Hides the panel rather than destroying it, and does not call base.CloseUI.
        SetUIVisible(false);
    }

}
