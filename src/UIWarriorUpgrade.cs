/*
 * Shows one avatar's stats and next-grade requirements and lets the player upgrade it, recruit,
 * swap or recycle a building's boss, or add tribe power. Either Create overload stores the avatar,
 * fills the header, skill and product data, then calls UpdateStatus. UpdateStatus decides whether
 * upgrading is allowed, fills the cost and time labels, rebuilds every attribute row and ends with
 * UpdatePowerStatus, which has the last word on the upgrade button. The AvatarData overload
 * generates a temporary instance that OnDestroy removes again. Static upgrade and tribe-power
 * events re-run these status methods while the panel lives, and button handlers apply actions
 * locally or submit them through NetworkDispatcher when working online.
 */
using UnityEngine;
using CroodsLibs;
using static CroodsLibs.LocalData;

/// <summary>
/// 士兵升级UI，显示头部信息，加速等等
/// </summary>
public class UIWarriorUpgrade : UIBuilding
{
    public UISkillInfo SkillInfoRoot;//技能信息

    public UIAvatarItem AvatarInfoRoot;
    public UILabel UILabelTips;
    public UILabel UILabelNextGrade;
    public UILabel UILabelCantUpTips;
    public UILabel UILabelMoney;
    public UILabel UILabelTime;
    public UISprite UISpriteMoney;
    public UIButton UIBtnReturn;
    public UIButton UIBtnAvatarUpgrade;//士兵升级
    public UIButton UIBtnChange;//boss替换
    public UIButton UIBtnAddPower;//为部落添加能量

    public GameObject PrefabMoneyBar;
    public GameObject MoneyRoot;

    public GameObject NeedRoot;

    public GameObject AttribRoot;
    public GameObject PrefabAttribItemWithBar;
    public GameObject PrefabAttribItem;
    public GameObject PrefabUIAttribItem;
    public GameObject AttribTextRoot;

    public GameObject PrefabProductItem;
    public GameObject ProductRootOld;
    public GameObject ProductRootNew;

    public EffectBase PrefabEffectUpgrade;

    public UITribePowerInfo TribePowerInfoRoot;

    /// <summary>
    /// Refresh raises this static hook with the panel itself, so outside listeners can react each
    /// time any upgrade panel refreshes.
    /// </summary>
    public delegate void DgtOnUIWarriorUpgradeOpened(UIWarriorUpgrade owner_ui);
    public static DgtOnUIWarriorUpgradeOpened OnUIWarriorUpgradeOpened;

    private UIBuilding m_owner_ui;
    private AvatarInst m_avatar_inst;
    private ProductData m_product_data;
    /// <summary>
    /// Starts false on every UpdateStatus call and only the non-temporary branch can set it true;
    /// it also gates the time label.
    /// </summary>
    private bool m_can_upgrade;
    /// <summary>
    /// Grade-exp row for Grade + 1, or for grade 1 on a temporary instance; it can be null, and
    /// every cost display checks for that.
    /// </summary>
    private RoleGradeExpData m_next_upgrade_exp_data;
    /// <summary>
    /// Set by the AvatarData overload before it delegates. It switches UpdateStatus to the recruit
    /// or preview path and makes OnDestroy delete the generated instance.
    /// </summary>
    private bool m_is_temp_inst;
    /// <summary>
    /// Set by UpdatePowerStatus when the add-power button should show; while true it hides the
    /// upgrade button and the can't-upgrade tip.
    /// </summary>
    private bool m_show_power_btn;
    private bool m_show_btn_upgrade;
    /// <summary>
    /// Boss recruit price bar; the previous one is destroyed before a new one is made, so repeated
    /// refreshes don't stack bars.
    /// </summary>
    private GameObject m_moneybar_obj;
    private Vector3 m_left_btn_pos = Vector3.zero;

    /// <summary>
    /// These three lists hold the spawned attribute rows, so UpdateStatus can destroy them before
    /// rebuilding. Their sizes also drive each new row's position.
    /// </summary>
    private BetterList<UIAvatarAttribItem> m_cur_attrib_list = new BetterList<UIAvatarAttribItem>();
    //目前生命和攻击
    private BetterList<GameObject> m_cur_attribbar_obj_list = new BetterList<GameObject>();
    //移动速度，攻速等
    private BetterList<GameObject> m_cur_attrib_obj_list = new BetterList<GameObject>();
    /// <summary>
    /// Vertical spacing per bar row (48) and per text row (44) in the attribute list layout.
    /// </summary>
    private float m_height_bar = 48f;
    private float m_height = 44f;

    public AvatarInst MyAvatarInst
    {
        get
        {
            return m_avatar_inst;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        // Static events keep their handlers, so OnDestroy must remove these same two or the events
        // would call into a destroyed panel.
        AvatarInfo.OnAvatarInstUpgrade += OnAvatarInstUpgrade;
        TribeInst.OnTribeInstPowerUpdated += OnTribeInstPowerUpdated;

        if (UIBtnChange != null)
        {
            m_left_btn_pos = UIBtnChange.transform.localPosition;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        AvatarInfo.OnAvatarInstUpgrade -= OnAvatarInstUpgrade;
        TribeInst.OnTribeInstPowerUpdated -= OnTribeInstPowerUpdated;
        //删除临时生成的士兵信息
        if (m_is_temp_inst)
        {
            // Deletes the preview instance generated by the AvatarData overload, looked up by its
            // ID.
            AvatarInfo.Instance.RemoveAvatarInst(m_avatar_inst.ID);
        }
    }

    public override void Refresh()
    {
        base.Refresh();
        // Calls ShowMask(false) for a panel opened without an owner UI; CloseUI pairs that same
        // case with CloseMask.
        if (m_owner_ui == null)
        {
            Common.Instance.ShowMask(false);
        }
        if (OnUIWarriorUpgradeOpened != null)
        {
            OnUIWarriorUpgradeOpened(this);
        }
    }

    //创建临时实例出来
    public void Create(Building owner, UIBuilding owner_ui, AvatarData avatar_data)
    {
        // The flag must be set before delegating, because the other overload ends in UpdateStatus,
        // which branches on it.
        m_is_temp_inst = true;
        AvatarInst avatar_inst = AvatarInfo.Instance.GenerateAvatarInst(avatar_data.ID, 0, 1, false);
        Create(owner, owner_ui, avatar_inst);
    }


    public void Create(Building owner, UIBuilding owner_ui, AvatarInst avatar_inst)
    {
        // Runs the base Create first; the steps below read OwnerBuilding.
        Create(owner);
        m_owner_ui = owner_ui;
        m_avatar_inst = avatar_inst;

        if (UIBtnReturn != null)
        {
            // The return button appears only when there is an owner UI to go back to, which
            // OnClickReturn shows again.
            UIBtnReturn.gameObject.SetActive(m_owner_ui != null);
        }

        if (AvatarInfoRoot != null)
        {
            AvatarInfoRoot.Create(OwnerBuilding, m_owner_ui, m_avatar_inst, Common.GameState.Battle);

            if (m_avatar_inst.MyData.MyType == AvatarType.Boss)
            {
                // Boss models are shown at 65% scale in the avatar header.
                AvatarInfoRoot.transform.localScale = Vector3.one * 0.65f;
            }
        }

        int skill_vid = m_avatar_inst.MyData.SkillID2;
        if (SkillInfoRoot != null)
        {
            // A SkillID2 of zero or less hides the skill panel instead of filling it.
            if (skill_vid > 0)
            {
                SkillInfoRoot.Create(m_avatar_inst, skill_vid);
            }
            else
            {
                SkillInfoRoot.gameObject.SetActive(false);
            }
        }

        // m_product_data is checked again only in OnClickRecruitBoss, where it allows the purchase
        // fallback.
        m_product_data = LocalDataManager.Instance.DataBank.ProductDB[m_avatar_inst.MyData.ID];
        if (UIBtnChange != null)
        {
            // Hidden by default; UpdateStatus shows it again only for a non-temporary boss that is
            // not yet the building's bound fighter.
            UIBtnChange.gameObject.SetActive(false);
        }
        UpdateStatus();
    }

    void OnTribeInstPowerUpdated(TribeInst tribe_inst, int nums)
    {
        // Only power changes of the player's own tribe affect this panel.
        if (tribe_inst.ID == AccountInfo.TribeInstID)
        {
            UpdatePowerStatus();
        }
    }

    private void UpdateStatus()
    {
        //升级信息
        int next_grade = this.m_avatar_inst.Grade + 1;
        m_can_upgrade = false;
        if (AvatarInfoRoot != null)
        {
            AvatarInfoRoot.UpdateStatus();
        }

        if (UIBtnAvatarUpgrade != null)
        {
            // Cleared before a handler is added below, so repeated refreshes leave at most one
            // click handler.
            UIBtnAvatarUpgrade.onClick.Clear();
        }

        if (m_is_temp_inst)
        {
            // A temporary instance has no current grade, so the grade-1 row gives the recruit
            // cost.
            m_next_upgrade_exp_data = LocalDataManager.Instance.DataBank.GetRoleGradeExp(m_avatar_inst.MyData.GradeExpID, 1);

            if (UILabelNextGrade != null)
            {
                UILabelNextGrade.gameObject.SetActive(false);
            }

            // A temporary boss gets the recruit flow and price bar; any other temporary avatar
            // shows stats only, with no action button.
            if (m_avatar_inst.MyData.MyType == AvatarType.Boss)
            {
                if (UILabelTips != null)
                {
                    UILabelTips.text = Localization.Get("RecruitBoss");
                }
                if (UILabelCantUpTips != null)
                {
                    UILabelCantUpTips.gameObject.SetActive(false);
                }

                m_show_btn_upgrade = true;
                if (UIBtnAvatarUpgrade != null)
                {
                    EventDelegate.Add(UIBtnAvatarUpgrade.onClick, this.OnClickRecruitBoss);
                }

                if (PrefabMoneyBar != null && MoneyRoot != null)
                {
                    if (m_moneybar_obj != null)
                    {
                        GameObject.Destroy(m_moneybar_obj);
                    }
                    if (m_next_upgrade_exp_data != null)
                    {
                        // The remaining storage is passed so the price item can compare the cost
                        // against what the tribe can pay.
                        int remain_storage = AccountInfo.MyTribe.GetRemainProductStorage(m_next_upgrade_exp_data.ResourceID1);

                        m_moneybar_obj = Common.CreateObject(PrefabMoneyBar, MoneyRoot);
                        UIPriceItem u_pick = m_moneybar_obj.GetComponent<UIPriceItem>();
                        u_pick.Create(ProductType.Product, m_next_upgrade_exp_data.ResourceID1, m_next_upgrade_exp_data.ResourceNum1, remain_storage, true);
                    }
                }

            }
            else
            {
                if (UILabelCantUpTips != null)
                {
                    UILabelCantUpTips.gameObject.SetActive(true);
                }
                if (UILabelTips != null)
                {
                    UILabelTips.text = Localization.Get("Attribs");
                }
                m_show_btn_upgrade = false;
            }
        }
        else
        {
            // If no row exists for Grade + 1, m_can_upgrade stays false and the generic
            // CantUpgrade text shows.
            m_next_upgrade_exp_data = LocalDataManager.Instance.DataBank.GetRoleGradeExp(m_avatar_inst.MyData.GradeExpID, m_avatar_inst.Grade + 1);
            //可以改变的情况
            if (m_avatar_inst.MyType == AvatarType.Boss)
            {
                if (OwnerBuilding.MyInst.BindFighterInstID != m_avatar_inst.ID && UIBtnChange != null)
                {
                    UIBtnChange.gameObject.SetActive(true);
                }
            }


            if (UILabelNextGrade != null)
            {
                UILabelNextGrade.text = next_grade.ToString();
            }
            // Default reason, wrapped in NGUI colour tags; the two checks below can replace it
            // with a more specific message.
            string cant_up_reason = "[900000]" + Localization.Get("CantUpgrade") + "[-]";
            // A building already busy with another upgrade wins over the grade check. Example:
            // ProductID 12 gives the IsInUpgrading text with that avatar's name, or the Warrior
            // label if instance 12 is not found.
            if (OwnerBuilding.ProductID > 0)
            {
                string avatar_name = Localization.Get("Warrior");
                AvatarInst upgrade_avatar = AvatarInfo.Instance.GetAvatarInst(OwnerBuilding.ProductID);
                if (upgrade_avatar != null)
                {
                    avatar_name = upgrade_avatar.MyData.Name;
                }
                cant_up_reason = string.Format(Localization.Get("IsInUpgrading"), OwnerBuilding.MyData.Name, avatar_name);
            }
            else if (m_next_upgrade_exp_data != null)
            {
                // Example: building grade 3 with BuildingGrade 4 keeps upgrading locked and shows
                // NeedBuildinGrade with the building name and 4.
                if (OwnerBuilding.MyInst.Grade >= m_next_upgrade_exp_data.BuildingGrade)
                {
                    m_can_upgrade = true;
                }
                else
                {
                    cant_up_reason = string.Format(Localization.Get("NeedBuildinGrade"), OwnerBuilding.MyData.Name, m_next_upgrade_exp_data.BuildingGrade);
                }
            }

            if (!m_can_upgrade)
            {
                m_show_btn_upgrade = false;

                if (UILabelCantUpTips != null)
                {
                    UILabelCantUpTips.text = cant_up_reason;
                    UILabelCantUpTips.gameObject.SetActive(true);
                }
            }
            else
            {
                m_show_btn_upgrade = true;

                if (UIBtnAvatarUpgrade != null)
                {
                    EventDelegate.Add(UIBtnAvatarUpgrade.onClick, this.OnClickAvatarUpgrade);
                }

                if (UILabelCantUpTips != null)
                {
                    UILabelCantUpTips.gameObject.SetActive(false);
                }

                if (m_next_upgrade_exp_data != null)
                {
                    if (UISpriteMoney != null)
                    {
                        if (m_avatar_inst.MyData.MyType == AvatarType.Boss)
                        {
                            // Boss upgrade resource icons come from the hero atlas, not the
                            // sprite's default one.
                            UISpriteMoney.atlas = Common.Instance.UIAtlasHero;
                        }
                        ProductData product_data = LocalDataManager.Instance.DataBank.ProductDB[m_next_upgrade_exp_data.ResourceID1];
                        UISpriteMoney.spriteName = product_data.Icon;
                    }
                    if (UILabelMoney != null)
                    {
                        string text_to_display = m_next_upgrade_exp_data.ResourceNum1.ToString();
                        int remain_storage = AccountInfo.MyTribe.GetRemainProductStorage(m_next_upgrade_exp_data.ResourceID1);
                        // Example: cost 500 with 300 storage left gives the text 500 in red, and
                        // for a boss it becomes that red 500 followed by /300.
                        if (m_next_upgrade_exp_data.ResourceNum1 > remain_storage)
                        {
                            text_to_display = "[f00000]" + text_to_display + "[-]";
                        }
                        if (m_avatar_inst.MyData.MyType == AvatarType.Boss)
                        {
                            text_to_display = text_to_display + "/" + remain_storage.ToString();
                        }

                        UILabelMoney.text = text_to_display;
                    }
                }
            }

        }


        if (UILabelTime != null)
        {
            // The time shows only when an upgrade is possible and takes time; seconds are rounded
            // up, so 12.3 shows as 13.
            if (m_can_upgrade && m_next_upgrade_exp_data != null && m_next_upgrade_exp_data.NeedTime > 0)
            {
                UILabelTime.gameObject.SetActive(true);
                UILabelTime.text = Common.GetTimeStringBySeconds(Mathf.CeilToInt(m_next_upgrade_exp_data.NeedTime));
            }
            else
            {
                UILabelTime.gameObject.SetActive(false);
            }
        }


        // DPS = attack × attack speed / 60; Att 30 and AttSpeed 120 give 60.
        float normal_dps = m_avatar_inst.CurAtt * m_avatar_inst.CurAttSpeed / 60.0f;
        float upgraded_dps = 0f;
        float upgraded_hp = 0f;
        int upgraded_food = 0;
        int cur_food = 0;
        int upgraded_food_recover = 0;
        // A temporary instance keeps all upgraded values at 0. Otherwise each grade's attribute
        // difference is added to the current value, so grade Att 20→25 with CurAtt 22 gives
        // upgraded attack 27.
        if (!m_is_temp_inst)
        {
            ObjectDataWith2ndAttribs cur_grade_data = m_avatar_inst.CurGradeAttribsData;
            ObjectDataWith2ndAttribs upgraded_grade_data = m_avatar_inst.GetAttribsDataByGrade(m_avatar_inst.Grade + 1);

            float hp_add = upgraded_grade_data.HP - cur_grade_data.HP;
            float att_add = upgraded_grade_data.Att - cur_grade_data.Att;
            float att_speed_add = upgraded_grade_data.AttSpeed - cur_grade_data.AttSpeed;
            upgraded_dps = (m_avatar_inst.CurAtt + att_add) * (m_avatar_inst.CurAttSpeed + att_speed_add) / 60.0f;
            upgraded_hp = m_avatar_inst.CurHP + hp_add;
            upgraded_food = Mathf.FloorToInt(upgraded_grade_data.Food);
            cur_food = 0;
            upgraded_food_recover = Mathf.CeilToInt(upgraded_grade_data.FoodRecover);
        }
        //清楚属性
        for (int i = 0; i < m_cur_attrib_obj_list.size; ++i)
        {
            GameObject.Destroy(m_cur_attrib_obj_list[i]);
        }
        m_cur_attrib_obj_list.Clear();

        for (int i = 0; i < m_cur_attribbar_obj_list.size; ++i)
        {
            GameObject.Destroy(m_cur_attribbar_obj_list[i]);
        }
        m_cur_attribbar_obj_list.Clear();

        for (int i = 0; i < m_cur_attrib_list.size; ++i)
        {
            GameObject.Destroy(m_cur_attrib_list[i].gameObject);
        }
        m_cur_attrib_list.Clear();

        //BaseAtts
        CreateAttribItem(Localization.Get("MoveSpeed"), Mathf.FloorToInt(m_avatar_inst.CurMoveSpeed).ToString());
        CreateAttribItem(Localization.Get("AttSpeed"), Mathf.FloorToInt(m_avatar_inst.CurAttSpeed).ToString());
        CreateAttribItem(Localization.Get("FoodCost"), m_avatar_inst.CurCost.ToString());
        CreateAttribItem(Localization.Get("SpawnCount"), Mathf.FloorToInt((float)m_avatar_inst.MyData.Space).ToString());

        //动态属性
        CreateAttribItem(Localization.Get("HP"), "HP", m_avatar_inst.CurHP, 1000f, upgraded_hp);
        CreateAttribItem(Localization.Get("DPS"), "Attack", normal_dps, 100f, upgraded_dps);
        if (m_avatar_inst.MyData.MyType == AvatarType.Warrior)
        {
            CreateAttribItem(Localization.Get("PowerRecover"), "Food", m_avatar_inst.CurFoodRecover, 10000f, upgraded_food_recover, false, true);

            // Shows the first four AttribType values (casts 0 to 3) as text items, with an upgrade
            // value of 0.
            for (int i = 0; i < 4; ++i)
            {
                float cur_value = m_avatar_inst.GetAttribValueByType((AttribType)i);
                float up_value = 0;
                CreateAttribTextItem((AttribType)i, cur_value, up_value);
            }
        }

        if (NeedRoot != null)
        {
            NeedRoot.SetActive(false);
        }

        // Runs last because it overrides the upgrade button's visibility set above.
        UpdatePowerStatus();
    }

    private void UpdatePowerStatus()
    {
        m_show_power_btn = false;

        if (TribePowerInfoRoot != null)
        {
            AvatarInst powered_boss_inst = AccountInfo.MyTribe.GetPoweredAvatarInst();
            // The power panel shows only when this avatar is the tribe's powered avatar.
            if (powered_boss_inst != null && powered_boss_inst.ID == m_avatar_inst.ID)
            {
                TribePowerInfoRoot.gameObject.SetActive(true);
                TribePowerInfoRoot.Create(this, AccountInfo.MyTribe);

                // The add-power option is offered only while the tribe is below CommonManager's
                // maximum power.
                if (AccountInfo.MyTribe.Power < CommonManager.Instance.MaxTribePower) //添加按钮才需要显示
                {
                    m_show_power_btn = true;
                }
            }
            else
            {
                TribePowerInfoRoot.gameObject.SetActive(false);
            }
        }


        if (UIBtnAvatarUpgrade != null)
        {
            // Example: a boss that can upgrade but is the powered avatar below max power shows no
            // upgrade button.
            UIBtnAvatarUpgrade.gameObject.SetActive(m_show_btn_upgrade && !m_show_power_btn);
        }

        if (UILabelCantUpTips != null && m_show_power_btn)
        {
            UILabelCantUpTips.gameObject.SetActive(false);
        }
    }

    //多阵营的文字显示
    private void CreateAttribTextItem(AttribType atype, float cur_value, float up_value)
    {
        if (PrefabUIAttribItem != null && AttribTextRoot != null)
        {
            GameObject obj = Common.CreateObject(PrefabUIAttribItem, AttribTextRoot);

            UIAvatarAttribItem item = obj.GetComponent<UIAvatarAttribItem>();
            item.Create(m_avatar_inst, atype, cur_value, up_value);
            // Text items run horizontally 100 units apart, so the third one sits at x = 200.
            float near_dis = 100;
            float x_pos = near_dis * m_cur_attrib_list.size;
            float y_pos = 0;
            obj.transform.localPosition = new Vector3(x_pos, y_pos, 0);
            m_cur_attrib_list.Add(item);
        }
    }

    //属性显示，带进度条
    private void CreateAttribItem(string name, string icon, float cur, float max, float up, bool showmax = false, bool is_time = false)
    {
        float top_y_pos = 0;
        if (m_cur_attrib_obj_list.size > 0)
        {
            // Bar rows sit below all text rows plus a 10-unit gap: with 4 text rows the first bar
            // is at y = -186, then -234 and -282.
            top_y_pos = -(m_cur_attrib_obj_list.size * m_height + 10);
        }
        if (PrefabAttribItemWithBar != null && AttribRoot != null)
        {
            GameObject obj = Common.CreateObject(PrefabAttribItemWithBar, AttribRoot);
            if (obj != null)
            {
                UICommonAttribItem item = obj.GetComponent<UICommonAttribItem>();
                item.Create(name, icon, cur, max, up, showmax, is_time);
                obj.transform.localPosition = new Vector3(0, top_y_pos - m_height_bar * m_cur_attribbar_obj_list.size);
                m_cur_attribbar_obj_list.Add(obj);
            }
        }
    }

    //属性显示，文字
    private void CreateAttribItem(string name, string cur_st)
    {
        float top_y_pos = 0;
        if (m_cur_attribbar_obj_list.size > 0)
        {
            // Offsets text rows below any existing bars plus a 20-unit gap; UpdateStatus creates
            // text rows first, so this count is zero there and the rows land at 0, -44, -88 and
            // -132.
            top_y_pos = -(m_cur_attribbar_obj_list.size * m_height + 20);
        }
        if (PrefabAttribItem != null && AttribRoot != null)
        {
            GameObject obj = Common.CreateObject(PrefabAttribItem, AttribRoot);
            if (obj != null)
            {
                UICommonAttribItem item = obj.GetComponent<UICommonAttribItem>();
                item.Create(name, cur_st);
                obj.transform.localPosition = new Vector3(0, top_y_pos - m_height * m_cur_attrib_obj_list.size);
                m_cur_attrib_obj_list.Add(obj);
            }
        }
    }

    public void OnClickReturn()
    {
        if (m_owner_ui != null)
        {
            // Shows the owner again and calls base.CloseUI directly, skipping this class's
            // override that would also close the owner.
            m_owner_ui.SetUIVisible(true);
        }
        base.CloseUI();
    }

    public override void CloseUI()
    {
        // Closing from here also closes the owner UI; a panel opened on its own closes the mask
        // instead.
        if (m_owner_ui != null)
        {
            m_owner_ui.CloseUI();
        }
        else
        {
            Common.Instance.CloseMask();
        }

        base.CloseUI();
    }

    public void OnClickAvatarUpgrade()
    {
        // If the upgrade can't start with the argument true, the diamond purchase dialog offers
        // the NeedResources instead, and its confirm retries with false in OnPurchaseConfirm.
        if (m_avatar_inst.StartUpgradingByTime(true))
        {
            if (AccountInfo.WorkingOnNetwork)
            {
                NetworkDispatcher.Instance.SubmitAvatarStartUp(m_avatar_inst.ID, true);
            }

            // For a BuildingTechnology owner, ProductID is set to this avatar, so later status
            // checks show the avatar as upgrading, and then the panel closes.
            if (OwnerBuilding is BuildingTechnology)
            {
                OwnerBuilding.ProductID = m_avatar_inst.ID;
                this.CloseUI();
            }
        }
        else if (m_next_upgrade_exp_data != null)
        {
            ProductData produce_resource_data = new ProductData();
            produce_resource_data.ProduceResources = m_next_upgrade_exp_data.NeedResources;
            UIDiamondInstead purchase_ui = UIManager.Instance.CreateDiamondInstead(OwnerBuilding, produce_resource_data);
            purchase_ui.OnPurchaseConfirm = this.OnPurchaseConfirm;
        }
    }

    public void OnClickChangeBoss()
    {
        // With no bound fighter the swap happens at once; otherwise the player must first confirm
        // replacing the current boss.
        if (OwnerBuilding.MyInst.BindFighterInstID == 0)
        {
            DoChangeBoss();
        }
        else
        {
            ConfirmDlg confirm_ui = UIManager.Instance.CreateConfirmDialog(Localization.Get("ChangeBossConfirm"), Localization.Get("ChangeBossTips"), string.Empty, Localization.Get("Confirm"), Localization.Get("Cancel"));
            confirm_ui.OnDlgConfirm = this.OnChangeBossConfirm;
        }
    }

    private void OnChangeBossConfirm(bool confirm)
    {
        if (confirm)
        {
            DoChangeBoss();
        }
    }

    private void DoChangeBoss()
    {
        // The network submit and close happen only when the building accepts the new bound
        // fighter.
        if (OwnerBuilding.MyInst.ChangeBindFighterID(m_avatar_inst.ID))
        {
            if (AccountInfo.WorkingOnNetwork)
            {
                NetworkDispatcher.Instance.SubmitBuildingChangeFrighter(OwnerBuilding.MyInst.ID, m_avatar_inst.ID);
            }

            this.CloseUI();
        }
    }

    public void OnClickRecruitBoss()
    {
        // When the recruit is possible, online play only submits it while offline play applies it
        // locally. Otherwise the purchase dialog offers the grade-1 resource cost.
        if (OwnerBuilding.MyInst.CanRecruitBoss(m_avatar_inst.ProtoID, true))
        {
            if (AccountInfo.WorkingOnNetwork)
            {
                NetworkDispatcher.Instance.SubmitRecruitBuingdingBossToBind(OwnerBuilding.MyInst.ID, m_avatar_inst.ProtoID, true);
            }
            else
            {
                OwnerBuilding.MyInst.RecruitBossToBind(m_avatar_inst.ProtoID, true);
            }
            this.CloseUI();
        }
        else if (m_product_data != null)
        {
            ProductData purchase_data = new ProductData();
            purchase_data.ResourceID1 = m_next_upgrade_exp_data.ResourceID1;
            purchase_data.ResourceNum1 = m_next_upgrade_exp_data.ResourceNum1;
            UIDiamondInstead purchase_ui = UIManager.Instance.CreateDiamondInstead(OwnerBuilding, purchase_data);
            purchase_ui.OnPurchaseConfirm = this.OnPurchaseBossConfirm;
        }
    }

    private void OnPurchaseBossConfirm(GameBehaviour owner, ProductData pdata)
    {
        if (AccountInfo.WorkingOnNetwork)
        {
            // Same split as the recruit, passing false after a confirmed purchase.
            NetworkDispatcher.Instance.SubmitRecruitBuingdingBossToBind(OwnerBuilding.MyInst.ID, m_avatar_inst.ProtoID, false);
        }
        else
        {
            OwnerBuilding.MyInst.RecruitBossToBind(m_avatar_inst.ProtoID, false);
        }
        this.CloseUI();
    }

    public void OnClickRecycleBoss()
    {
        // The && short-circuits, so RecycleBindBoss is called only when a fighter is bound.
        if (OwnerBuilding.MyInst.BindFighterInstID > 0 && OwnerBuilding.MyInst.RecycleBindBoss())
        {
            if (AccountInfo.WorkingOnNetwork)
            {
                NetworkDispatcher.Instance.SubmitRecyleBuldingBindBoss(OwnerBuilding.MyInst.ID);
            }

            this.CloseUI();
        }
    }

    private void OnPurchaseConfirm(GameBehaviour owner, ProductData pdata)
    {
        if (m_avatar_inst.StartUpgradingByTime(false))
        {
            if (AccountInfo.WorkingOnNetwork)
            {
                NetworkDispatcher.Instance.SubmitAvatarStartUp(m_avatar_inst.ID, false);
            }

            if (OwnerBuilding is BuildingTechnology)
            {
                OwnerBuilding.ProductID = m_avatar_inst.ID;
                this.CloseUI();
            }
        }
    }

    private void OnAvatarInstUpgrade(AvatarInst avatar_inst)
    {
        // Only events for this panel's avatar refresh it; the upgrade effect then plays on the
        // header model.
        if (avatar_inst.ID == MyAvatarInst.ID)
        {
            UpdateStatus();

            if (PrefabEffectUpgrade != null && AvatarInfoRoot != null)
            {
                EffectBase effect = EffectManager.Instance.CreateEffect(true, PrefabEffectUpgrade.gameObject, AvatarInfoRoot.ModelRoot);
            }
        }
    }
}
