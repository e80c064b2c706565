/*
 * Drives a building's info and upgrade panel. The caller's Create builds the building's model
 * preview once. In upgrade mode it also reads the next grade's upgrade data, decides m_can_upgrade
 * and prices the diamond upgrade. Start then calls UpdateInfos, which reads those fields to fill
 * the labels, the grid of things the next grade unlocks and the stacked property rows. UpdateInfos
 * runs again when this building upgrades, or when its storage changes in info mode. Avatar and
 * building preview instances made for the grids are removed from their registries whenever a grid
 * is cleared, including on destroy.
 */
using UnityEngine;
using System.Collections.Generic;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class UIBuildingInfo : UIBuilding
{
    public delegate void DgtOnBuildingInfoOpened(UIBuildingInfo ownerui);
    /// <summary>
    /// Raised at the end of Start, after the panel content has been built, so listeners see filled
    /// labels and rows.
    /// </summary>
    public static DgtOnBuildingInfoOpened OnBuildingInfoOpened;

    public GameObject PrefabUIProductItem;
    public GameObject PrefabUIAvatarItem;
    public GameObject PrefabBuildingModelItem;
    public GameObject ModelRoot;
    public GameObject ItemRoot;
    public Shader ItemShader;

    public GameObject PropertyRoot;
    public GameObject PrefabUIPropertyItem;
    public GameObject PrefabUIPropertyItemText;
    public GameObject UpgradeRoot;
    public UISprite UISpriteUpgradeBtn;
    public UILabel UILabelUpgradeBtn;
    public UILabel UILableTitle;
    public UILabel UILableInfo;
    public UILabel UILableGrade;
    public UILabel UILableNextGrade;
    public UILabel UILableNextGradeTips;
    public UILabel UILabelItemTitle;
    public UILabel UILabelDiamonds;
    public UILabel UILabelTime;
    public UILabel UILabelBottomTips;

    /// <summary>
    /// Holds every row GameObject that UpdateInfos creates, the exp row included; it is destroyed
    /// and cleared at the start of the next UpdateInfos so rows never pile up.
    /// </summary>
    private BetterList<GameObject> m_cur_property_obj_list;
    protected BetterList<PropertyData> m_property_list;//定义属性条目

    private bool IsShowUpgrade = false;
    private BetterList<UIProductItem> m_product_item_list = new BetterList<UIProductItem>();
    private BetterList<UIAvatarItem> m_avatar_item_list = new BetterList<UIAvatarItem>();
    private BetterList<UIBuildingModelItem> m_model_item_list = new BetterList<UIBuildingModelItem>();

    /// <summary>
    /// Stays false outside upgrade mode or when there is no upgrade data; it hides UpgradeRoot and
    /// gates OnClickDoUpgradeByDiamonds.
    /// </summary>
    private bool m_can_upgrade = false;//判断能否升级 
    //建筑
    private BuildingGradeGrowthData m_building_upgrade_data = null;
    private UIBuildingModelItem m_building_model_item = null;
    /// <summary>
    /// Diamond price shown on the panel: diamonds for the upgrade time plus diamonds for the money
    /// value of the required resource.
    /// </summary>
    private int m_total_diamonds = 0;
    private ConfirmDlg m_confirm_dialog = null;

    protected override void Awake()
    {
        base.Awake();
        // The static event keeps a reference to this panel, so OnDestroy must remove the same
        // handler; otherwise it would still be called after the panel is gone.
        CroodsLibs.BuildingInfo.OnBuildingStorageUpdate += OnBuildingStorageChange;
        m_property_list = new BetterList<PropertyData>();
        m_cur_property_obj_list = new BetterList<GameObject>();
    }
    
    protected override void OnDestroy()
    {
        // Clearing these two grids removes the avatar and building instances they registered; the
        // product grid registers nothing, so it has nothing to remove here.
        ClearHomeGradeUnlockBuildings();
        ClearTechnologyGradeUnlockWarriors();
        base.OnDestroy();
        CroodsLibs.BuildingInfo.OnBuildingStorageUpdate -= OnBuildingStorageChange;
    }

	public void Create(Building owner,bool show_upgrade)
    {
        // Runs the base Create first, because everything below reads OwnerBuilding.
        Create(owner);

        // The null check on m_building_model_item keeps a repeated Create from stacking a second
        // preview.
        if (PrefabBuildingModelItem!=null && m_building_model_item==null)
        {
            GameObject obj = Common.CreateObject(PrefabBuildingModelItem, ModelRoot);
            m_building_model_item = obj.GetComponent<UIBuildingModelItem>(); 
            m_building_model_item.Create(OwnerBuilding.MyInst, show_upgrade); 
            if (m_building_model_item.UILabelName!=null)
                m_building_model_item.UILabelName.gameObject.SetActive(false);

            // Gate models are shifted left by BodyRect.x and up by a third of BodyRect.y; a rect
            // of (120, 90) moves ModelRoot by (-120, 30, 0).
            if (OwnerBuilding is BuildingGate)
            {
                Vector2 tmp_body_rect = m_building_model_item.ClonedBuilding.BodyRect;
                ModelRoot.transform.localPosition += new Vector3(-tmp_body_rect.x, tmp_body_rect.y / 3, 0);
            }
        }
        
        IsShowUpgrade = show_upgrade;
        if (IsShowUpgrade)
        {
            // Null upgrade data leaves m_can_upgrade false, which hides UpgradeRoot and the bottom
            // tip below.
            m_building_upgrade_data = OwnerBuilding.MyInst.GetUpgradeData();
            if (m_building_upgrade_data!=null)
            {
                // The home grade can block the upgrade; then the price is not filled in and the
                // bottom tip states the grade needed instead.
                m_can_upgrade = OwnerBuilding.MyInst.CanUpgradeByHomeGrade();
                if (UILabelUpgradeBtn != null && m_can_upgrade)
                {
                    UILabelUpgradeBtn.text = m_building_upgrade_data.ResourceNum1.ToString();
                    // ResourceID1 picks the button skin and icon. An id other than the three
                    // handled keeps the prefab's sprites, while the label still shows
                    // ResourceNum1.
                    if (m_building_upgrade_data.ResourceID1 == 4)
                    {
                        UIBtnUpgrade.normalSprite = "ButtonYellow";
                        UISpriteUpgradeBtn.spriteName = "Money";
                    }
                    else if (m_building_upgrade_data.ResourceID1 == 5)
                    {
                        UIBtnUpgrade.normalSprite = "ButtonGreen";
                        UISpriteUpgradeBtn.spriteName = "Woods";
                    }
                    else if(m_building_upgrade_data.ResourceID1 == 1)
                    {
                        UIBtnUpgrade.normalSprite = "ButtonRed";
                        UISpriteUpgradeBtn.spriteName = "Woods";
                    }
                    if(UILabelTime!=null)
                        UILabelTime.text = Common.GetTimeStringBySeconds(Mathf.CeilToInt(m_building_upgrade_data.NeedTime));
                    if (UILabelDiamonds != null)
                    {
                        // Time cost plus resource value: with ResourceNum1 = 200 and a product
                        // Money of 3, ConvertMoneyToDiamond gets 600, and its result is added to
                        // ConvertTimeToDiamond(NeedTime). ResourceID1 must be a key of ProductDB.
                        m_total_diamonds = CommonManager.Instance.ConvertTimeToDiamond(m_building_upgrade_data.NeedTime);

                        ProductData tmp_product_data = CroodsLibs.LocalDataManager.Instance.DataBank.ProductDB[m_building_upgrade_data.ResourceID1];
                        m_total_diamonds += CommonManager.Instance.ConvertMoneyToDiamond(tmp_product_data.Money * m_building_upgrade_data.ResourceNum1);
                        UILabelDiamonds.text = m_total_diamonds.ToString();
                    } 
                }
            }
        }
        if (UpgradeRoot != null)
        {//是否显示升级按钮 
            UpgradeRoot.gameObject.SetActive(m_can_upgrade);
        }
        //底部提示
        if (UILabelBottomTips != null)
        {
            // The tip shows only in upgrade mode when upgrade data exists but the home grade
            // blocks the upgrade; it names the HomeGrade that the upgrade data requires.
            if (IsShowUpgrade == false || m_can_upgrade == true || m_building_upgrade_data == null)
            {
                UILabelBottomTips.gameObject.SetActive(false);
            }
            else
            {
                // A home building's tip names the tribe grade; any other building's tip names the
                // player's home building.
                if (OwnerBuilding.MyType == BuildingType.Home) UILabelBottomTips.text = string.Format(Localization.Get("PleaseUpgradeBuildingToGrade"), Localization.Get("TribeGrade"), m_building_upgrade_data.HomeGrade);
                else UILabelBottomTips.text = string.Format(Localization.Get("PleaseUpgradeBuildingToGrade"), WorldManager.Instance.MyHome.MyData.Name, m_building_upgrade_data.HomeGrade);
            }
        }
    }

    protected override void Start()
    {
        base.Start();

        Common.Instance.ShowMask(false); 
        // UpdateInfos depends on IsShowUpgrade and the upgrade data, so Create must have run
        // before Start.
        UpdateInfos();

        if (OnBuildingInfoOpened != null) OnBuildingInfoOpened(this);
	}

    public override void CloseUI()
    {
        base.CloseUI();

        // Pairs with the ShowMask call in Start.
        Common.Instance.CloseMask(); 
    }

    public override void OnClickBtnClose()
    {
        base.OnClickBtnClose();

        if (OwnerBuilding!=null) OwnerBuilding.OnClick();
    }

    /// <summary>
    /// Can be called repeatedly, because the item grids and property rows are destroyed before they
    /// are rebuilt from the building's current state.
    /// </summary>
    private void UpdateInfos()
    {
        if(UILableTitle!=null)
            UILableTitle.text = OwnerBuilding.MyData.Name;

        // Upgrade mode hides the description and shows a grid of what the next grade unlocks. The
        // kind checks run in this order and the first match wins.
        if(IsShowUpgrade)
        {
            if(UILableInfo!=null)
                UILableInfo.gameObject.SetActive(false);

            if (OwnerBuilding.MyInst.MyType == BuildingType.Home)
            {
                ShowNextHomeGradeUnlockBuildings();
            }
            else if (OwnerBuilding is BuildingTechnology)
            {
                ShowNextTechnologyGradeUnlockWarriors(AvatarType.Warrior);
            }
            else if (OwnerBuilding is BuildingBoss)
            {
                ShowNextTechnologyGradeUnlockWarriors(AvatarType.Boss);
            }
            else if (OwnerBuilding is BuildingFactory)
            {
                ShowNextFactoryGradeUnlockProducts();
            }
            else
            {
                if(UILabelItemTitle!=null)
                    UILabelItemTitle.gameObject.SetActive(false);
            }
        }
        else
        {
            if (UILabelItemTitle != null)
                UILabelItemTitle.gameObject.SetActive(false);

            if (UILableInfo != null)
                UILableInfo.text = OwnerBuilding.MyData.Info;
        }

        // Display value only: a building at grade 3 shows 4.
        int next_grade = OwnerBuilding.MyInst.Grade + 1;
        // When the upgrade is blocked, the next-grade number is hidden and the tip states the home
        // grade needed.
        if (UILableNextGrade != null && m_building_upgrade_data!=null)
        {
            if(m_can_upgrade)
            {
                UILableNextGrade.text = next_grade.ToString();
            }
            else
            {
                if (UILableNextGrade != null) UILableNextGrade.gameObject.SetActive(false);
                if (OwnerBuilding.MyType == BuildingType.Home)
                {
                    UILableNextGradeTips.text = string.Format(Localization.Get("UpgradeNeedBuildinGrade"), Localization.Get("TribeGrade"), m_building_upgrade_data.HomeGrade);
                }
                else
                {
                    UILableNextGradeTips.text = string.Format(Localization.Get("UpgradeNeedBuildinGrade"), WorldManager.Instance.MyHome.MyData.Name, m_building_upgrade_data.HomeGrade);
                }
            }
        }
        if (UILableGrade != null)
            UILableGrade.text = OwnerBuilding.MyInst.Grade.ToString();

        // Old rows are removed first, so the size count below restarts at zero and new rows stack
        // from y = 0.
        for (int i = 0; i < m_cur_property_obj_list.size; ++i)
            Destroy(m_cur_property_obj_list[i]);
        m_cur_property_obj_list.Clear();

        m_property_list.Clear();
        if(IsShowUpgrade && PrefabUIPropertyItemText!=null && PropertyRoot!=null)
        {
            // The tribe exp row comes first at y = 0, and each later row sits 50 units lower: exp
            // at 0, HP at -50, and so on.
            int exp_value = CroodsLibs.TribeInfo.Instance.GetTribeExpByEventType(TribeExpEvent.UpgradeBuilding, next_grade);
            GameObject part_item_obj = Common.CreateObject(PrefabUIPropertyItemText, PropertyRoot);
            UICommonAttribItem part_item = part_item_obj.GetComponent<UICommonAttribItem>();
            part_item.Create(Localization.Get("TribeExp"), string.Empty, 0, 0, exp_value);
            part_item_obj.transform.localPosition = new Vector3(0, -50 * m_cur_property_obj_list.size, 0);
            m_cur_property_obj_list.Add(part_item_obj);
        }


        if (PrefabUIPropertyItem != null && PropertyRoot!=null)
        {
            // HP is shown for home, gate and defense types, but not for technology buildings.
            if (OwnerBuilding.MyType == BuildingType.Home || OwnerBuilding.MyType == BuildingType.Gate
                || OwnerBuilding.MyType == BuildingType.Defense)
            {
                if (!(OwnerBuilding is BuildingTechnology))//科技中心的hp值不显示
                {
                    PropertyData item_data = //定义 
                        new PropertyData();
                    item_data.ShowMax = false;
                    item_data.IsTime = false;
                    item_data.Title = Localization.Get("HP");
                    item_data.CurValue = (int)Mathf.Floor(OwnerBuilding.MaxHP);
                    if (IsShowUpgrade && OwnerBuilding.MyNextGrowthData != null)
                    {
                        item_data.CurValue = (int)Mathf.Floor(OwnerBuilding.MaxHP);
                        float diff_value = 0;

                        if (OwnerBuilding.MyCurGrowthData != null)
                            diff_value = OwnerBuilding.MyCurGrowthData.HP;

                        // The current grade's HP bonus is swapped for the next one: MaxHP 1200,
                        // current bonus 200 and next bonus 350 give 1350. Without current growth
                        // data nothing is subtracted.
                        item_data.UpValue = (int)Mathf.Floor(OwnerBuilding.MyNextGrowthData.HP + item_data.CurValue - diff_value);
                        item_data.MaxValue = item_data.UpValue;
                    }
                    else
                    {
                        item_data.UpValue = 0;
                        item_data.MaxValue = 0;
                    }

                    m_property_list.Add(item_data);
                }
            }

            // These chains are else-if, so a production, warehouse or square building never also
            // gets a factory or battle row.
            if (OwnerBuilding is BuildingProduction || OwnerBuilding is BuildingWarehouse || OwnerBuilding is BuildingSquare)
            {
                PropertyData item_data =//定义
                    new PropertyData();
                item_data.ShowMax = true;
                item_data.IsTime = false;
                item_data.Title = Localization.Get("Storage");
                if (OwnerBuilding is BuildingSquare)
                    item_data.Title = Localization.Get("AllowedStorageCost");
                // Info mode shows current fill against MaxStorage. Upgrade mode switches CurValue
                // to capacity, so the row compares capacity now and after the upgrade.
                item_data.CurValue = OwnerBuilding.MyInst.CurStorage;
                if (IsShowUpgrade && OwnerBuilding.MyNextGrowthData != null)
                {
                    item_data.CurValue = OwnerBuilding.MyInst.MaxStorage;

                    int diff_value = 0;
                    if (OwnerBuilding.MyCurGrowthData != null)
                        diff_value = OwnerBuilding.MyCurGrowthData.Storage;

                    // Same swap as HP: MaxStorage 5000, current bonus 1000 and next bonus 1500
                    // give 5500.
                    item_data.UpValue = OwnerBuilding.MyNextGrowthData.Storage + OwnerBuilding.MyInst.MaxStorage - diff_value;
                    item_data.MaxValue = item_data.UpValue;
                }
                else
                {
                    item_data.UpValue = 0;
                    item_data.MaxValue = OwnerBuilding.MyInst.MaxStorage;
                }

                m_property_list.Add(item_data);

                if (OwnerBuilding is BuildingProduction)
                {
                    item_data = new PropertyData();
                    item_data.ShowMax = false;
                    item_data.Title = Localization.Get("ProduceCount");
                    item_data.CurValue = OwnerBuilding.MyInst.CurProduceCount;
                    if (IsShowUpgrade && OwnerBuilding.MyNextGrowthData != null)
                    {
                        // Unlike the other rows, this one does not swap bonuses from the current
                        // value: the next count is the base ProduceCount plus the next growth
                        // bonus.
                        item_data.UpValue = OwnerBuilding.MyData.ProduceCount + OwnerBuilding.MyNextGrowthData.ProduceCount;
                        item_data.MaxValue = item_data.UpValue;
                    }
                    else
                    {
                        item_data.UpValue = 0;
                        item_data.MaxValue = item_data.CurValue;
                    }

                    m_property_list.Add(item_data);
                }
            }
            else if (OwnerBuilding is BuildingFactory)
            {
                PropertyData item_data = new PropertyData();
                item_data.ShowMax = false;
                item_data.IsTime = false;
                item_data.Title = Localization.Get("ProduceQueue");
                item_data.CurValue = OwnerBuilding.QueueNum;
                if(IsShowUpgrade && OwnerBuilding.MyNextGrowthData!=null)
                {
                    int diff_value = 0;
                    if (OwnerBuilding.MyCurGrowthData != null)
                        diff_value = OwnerBuilding.MyCurGrowthData.QueueNum;

                    // Queue slots swap bonuses the same way: 3 slots, current bonus 1 and next
                    // bonus 2 give 4.
                    item_data.UpValue = item_data.CurValue + OwnerBuilding.MyNextGrowthData.QueueNum - diff_value;
                    item_data.MaxValue = item_data.UpValue;
                }
                else
                {
                    item_data.UpValue = 0;
                    item_data.MaxValue = item_data.CurValue;
                }

                m_property_list.Add(item_data);
            }
            else if (OwnerBuilding is BuildingBattle)
            {
                PropertyData item_data =//定义 
                    new PropertyData();
                item_data.ShowMax = false;
                item_data.IsTime = false;
                item_data.Title = Localization.Get("ATK");
                item_data.CurValue = Mathf.FloorToInt(OwnerBuilding.MyInst.CurAtt);
                if (IsShowUpgrade && OwnerBuilding.MyNextGrowthData != null)
                {
                    float diff_value = 0;
                    if (OwnerBuilding.MyCurGrowthData != null)
                        diff_value = OwnerBuilding.MyCurGrowthData.Att;

                    // Attack swaps bonuses the same way and is floored to a whole number.
                    item_data.UpValue = Mathf.FloorToInt(OwnerBuilding.MyNextGrowthData.Att + item_data.CurValue - diff_value);
                    item_data.MaxValue = item_data.UpValue;
                }
                else
                {
                    item_data.UpValue = 0;
                    item_data.MaxValue = item_data.CurValue;
                }

                m_property_list.Add(item_data);
            }

            for (int i = 0; i < m_property_list.size; ++i)
            {
                PropertyData item = m_property_list[i];
                GameObject obj = Common.CreateObject(PrefabUIPropertyItem, PropertyRoot);
                UICommonAttribItem attitem = obj.GetComponent<UICommonAttribItem>();
                // Upgrade mode never draws a max bar, whatever ShowMax holds.
                if (IsShowUpgrade)
                {
                    attitem.Create(item.Title, item.Icon, item.CurValue, item.MaxValue, item.UpValue, false, item.IsTime);
                }
                else
                {
                    attitem.Create(item.Title, item.Icon, item.CurValue, item.MaxValue, item.UpValue, item.ShowMax, item.IsTime);
                }
                // Rows share the 50-unit step with the exp row and count every row placed so far.
                obj.transform.localPosition = new Vector3(0, -50 * m_cur_property_obj_list.size, 0);
                m_cur_property_obj_list.Add(obj);
            }
        }
    }


    private void ClearNextFactoryGradeUnlockProducts()
    {
        for (int i = 0; i < m_product_item_list.size; ++i)
        {
            UIProductItem tmp_item = m_product_item_list[i];
            Destroy(tmp_item.gameObject);
        }
        m_product_item_list.Clear();
    }

    private void ShowNextFactoryGradeUnlockProducts()
    {
        ClearNextFactoryGradeUnlockProducts();
        if(UILabelItemTitle!=null)
            UILabelItemTitle.text = Localization.Get("UpgradeToUnlockProducts");
        if(PrefabUIProductItem!=null && ItemRoot!=null)
        {
            // Lists the products that this factory's product type gains at the next grade.
            List<ProductData> product_list = LocalDataManager.Instance.DataBank.GetProductListByBuildingGrade(OwnerBuilding.MyData.MyProductType, OwnerBuilding.MyInst.Grade+1);
            for (int i = 0; i < product_list.Count; ++i)
            {
                ProductData product_data = product_list[i];
                GameObject obj = Common.CreateObject(PrefabUIProductItem, ItemRoot);
                UIProductItem item = obj.GetComponent<UIProductItem>();
                item.Create(OwnerBuilding, this, product_data.ProductID);
                // Four columns 110 apart and rows 100 down: the sixth item (index 5) lands at
                // (110, -100).
                float dx = m_product_item_list.size % 4 * 110;
                float dy = m_product_item_list.size / 4 * -100;
                obj.transform.localPosition = new Vector3(dx, dy, 0);
                m_product_item_list.Add(item);
            }
        }
    }

    private void ClearTechnologyGradeUnlockWarriors()
    {
        for (int i = 0; i < m_avatar_item_list.size; ++i)
        {
            UIAvatarItem tmp_item = m_avatar_item_list[i];
            // Each preview avatar was registered through GenerateAvatarInst, so its instance is
            // removed by ID before the item is destroyed.
            CroodsLibs.AvatarInfo.Instance.RemoveAvatarInst(tmp_item.MyInst.ID);
            Destroy(tmp_item.gameObject);
        }
        m_avatar_item_list.Clear();
    }

    private void ShowNextTechnologyGradeUnlockWarriors(AvatarType avatar_type)
    { 
        ClearTechnologyGradeUnlockWarriors();
        if(UILabelItemTitle!=null)
            UILabelItemTitle.text = Localization.Get("UpgradeToUnlockWarriors");
        if(PrefabUIAvatarItem!=null && ItemRoot!=null)
        {
            // Maps each avatar ID to the grade it reaches at the next building grade; each entry
            // becomes a fresh preview instance.
            Dictionary<int, int> tmp_dict = LocalDataManager.Instance.DataBank.GetAvatarGradeByBuildingGrade(avatar_type, OwnerBuilding.MyInst.Grade + 1);
            foreach (KeyValuePair<int, int> kvp in tmp_dict)
            {
                int avatar_id = kvp.Key;
                int grade = kvp.Value;
                AvatarInst avatar_inst = CroodsLibs.AvatarInfo.Instance.GenerateAvatarInst(avatar_id, 0, grade, false);
                CreateAvatarItem(avatar_inst);
                //最多8个
                if (m_avatar_item_list.size >= 8)
                    break;
            }
        }
    }

    /// <summary>
    /// Returns null when the prefab or ItemRoot is missing; the caller ignores the result.
    /// </summary>
    private UIAvatarItem CreateAvatarItem(AvatarInst evo_inst)
    {
        UIAvatarItem avatar_item = null;
        if(PrefabUIAvatarItem!=null && ItemRoot!=null)
        {
            GameObject obj = Common.CreateObject(PrefabUIAvatarItem, ItemRoot);
            avatar_item = obj.GetComponent<UIAvatarItem>();
            avatar_item.Create(OwnerBuilding, this, evo_inst, Common.GameState.Home);
            // Four columns 110 apart and rows 105 down: index 4 starts the second row at (0,
            // -105).
            float dx = m_avatar_item_list.size % 4 * (90 + 20); float dy = m_avatar_item_list.size / 4 * -(95 + 10); 
            obj.transform.localPosition = new Vector3(dx, dy, 0);
            m_avatar_item_list.Add(avatar_item);
        }
        return avatar_item;
    }

    private void ClearHomeGradeUnlockBuildings()
    {
        for (int i = 0; i < m_model_item_list.size; ++i)
        {
            UIBuildingModelItem tmp_item = m_model_item_list[i];
            CroodsLibs.BuildingInfo.Instance.RemoveBuilding(tmp_item.MyBuildingInst.ID);
            Destroy(tmp_item.gameObject);
        }
        m_model_item_list.Clear();
    }

    private void ShowNextHomeGradeUnlockBuildings()
    {
        ClearHomeGradeUnlockBuildings();
        if(UILabelItemTitle!=null)
            UILabelItemTitle.text = Localization.Get("UpgradeToUnlockBuildings");
        if (m_building_upgrade_data != null && PrefabBuildingModelItem!=null && ItemRoot!=null)
        {
            // Building counts for the upgrade data's CurGrade are compared with the count allowed
            // at the building's current grade; only buildings whose count rises get a preview.
            List<TribeBuildingCountGrowthData> building_data_list = CroodsLibs.LocalDataManager.Instance.DataBank.GetBuildingByTribeGrade(m_building_upgrade_data.CurGrade);
            for (int i = 0; i < building_data_list.Count; ++i)
            {
                TribeBuildingCountGrowthData item = building_data_list[i];
                int cur_num = CroodsLibs.LocalDataManager.Instance.DataBank.GetMaxBuildingCount(OwnerBuilding.MyInst.Grade, item.BuildingID);

                if (item.BuildingCount > cur_num)
                {
                    // The preview instance is registered in BuildingInfo and removed again by
                    // ClearHomeGradeUnlockBuildings.
                    BuildingInst inst = CroodsLibs.BuildingInfo.Instance.GenerateBuildingInst(0, item.BuildingID, 0, BuildingInstState.Idle);
                    UIBuildingModelItem model_item = Common.Instance.CreateBuildingModelItem(inst, ItemRoot, 0.2f);
                    // Five columns 90 apart and rows 100 down: index 6 lands at (90, -100).
                    float dx = m_model_item_list.size % 5 * 90; float dy = m_model_item_list.size / 5 * -(90 + 10);
                    model_item.transform.localPosition = new Vector3(dx, dy, 0);
                    m_model_item_list.Add(model_item);
                }
            }
        }
    }

    protected override void OnBuildingInstUpgrade(BuildingInst inst)
    {
        base.OnBuildingInstUpgrade(inst);//当据点升级 
        // Base runs first; only an upgrade of this panel's own building triggers a rebuild.
        if(OwnerBuilding.MyInst!=null && inst.ID==OwnerBuilding.MyInst.ID)
        {
            UpdateInfos();
        }
    }

    private void OnBuildingStorageChange(BuildingInst inst)
    {
        // Only info mode shows live storage, so upgrade mode ignores storage changes.
        if(IsShowUpgrade==false && OwnerBuilding.MyInst!=null && OwnerBuilding.MyInst.ID==inst.ID)
        {
            UpdateInfos();
        }
    }

    public void OnClickDoUpgradeByDiamonds()
    {
        // m_can_upgrade is true only if Create found upgrade data and the home grade allowed the
        // upgrade.
        if (OwnerBuilding.MyInst != null && m_can_upgrade==true)
        {
            if(OwnerBuilding.MyInst.DoUpgradeByDiamond())
            {
                // On success the upgrade is sent to the server only when working online, and the
                // panel then closes.
                if (AccountInfo.WorkingOnNetwork)
                {
                    NetworkDispatcher.Instance.SubmitBuildingInstUpgradeByDiamond(OwnerBuilding.MyInst.ID);
                }

                CloseUI();
            }
            else
            {
                // The panel is hidden rather than closed, so cancelling the dialog can bring it
                // back.
                SetUIVisible(false);
                //钻石不足，打开购买界面
                m_confirm_dialog = UIManager.Instance.ShowDiamondNotEnoughDialog(); 
                // OnDlgConfirm unsubscribes itself, so this dialog calls it at most once.
                m_confirm_dialog.OnDlgConfirm += OnDlgConfirm;
            }
        }
    }

    private void OnDlgConfirm(bool confirm)
    {
        if (m_confirm_dialog != null)
            m_confirm_dialog.OnDlgConfirm -= OnDlgConfirm;
        // Confirming closes this panel; cancelling shows it again.
        if (confirm)
        {
            CloseUI(); //关闭界面
        }
        else
        {
            SetUIVisible(true);
        }
    }
}
