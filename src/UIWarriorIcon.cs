/*
 * One warrior card shared by several screens. Create with an AvatarData sets only the ID, icon and
 * name. Create with an AvatarInst also chooses a grade-specific icon and then configures itself by
 * owner UI type: the factory panel gets a price item and an owned/queued count, and the upgrade
 * page gets a lock check against the owner building's grade. Create with an AvatarInst also adds
 * grade stars and builds the 3D model once. Awake subscribes to static events for avatar
 * selection, storage changes, production queue changes and instance upgrades, and OnDestroy
 * unsubscribes all of them. Each handler acts only when the event concerns its own owner UI,
 * building or instance.
 */
using UnityEngine;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class UIWarriorIcon : UIBuildingItem
{
    public UINums UINumsIcon;

    public UIButton UIBtnIcon;

	public UISprite UISpriteBG;

	public GameObject	PrefabUIStar;
	public GameObject	StarRoot;

	public UIButton UIBtnInfo;

    // 下面两个暂时只有UIWarrior页面才有
    public UILabel UILabelCount;
    public UILabel UILabelGrade;

    // 解锁界面
    public UILabel UILabelLockTitle;

    public GameObject PriceRoot;
    public GameObject PrefabPriceItem;

    [HideInInspector]
    public AvatarInst MyAvatarInst;
    // 跟MyAvatarInst 会不一样在升级界面
    [HideInInspector]
    public AvatarData MyData;

	/// <summary>
	/// Background sprite name captured in Awake; the selection highlight appends "On" to it and
	/// restores it on deselection.
	/// </summary>
	string	m_org_bg_name;

	Animation m_cur_animation;

    /// <summary>
    /// Only recalculated on the upgrade page; on every other screen it keeps its initial true.
    /// </summary>
    bool m_can_upgrade = true;

    float wight_PriceItem = 70f;
	
	protected override void Awake()
	{
		base.Awake();

        UIBuildingBoss.OnSelectAvatar += OnUISelectAvatar;
        UITechnology.OnSelectAvatar += OnUISelectAvatar;

        BuildingInfo.OnBuildingStorageUpdate += OnBuildingStorageChange;
        BuildingFactory.OnProduceQueueUpdate += OnProduceQueueUpdate;

        AvatarInfo.OnAvatarInstUpgrade += OnAvatarInstUpgrade;

		if ( UISpriteBG != null )
		{
			m_org_bg_name = UISpriteBG.spriteName;
		}
	}
	
	protected override void OnDestroy()
	{
        base.OnDestroy();

        UIBuildingBoss.OnSelectAvatar -= OnUISelectAvatar;
        UITechnology.OnSelectAvatar -= OnUISelectAvatar;

        BuildingInfo.OnBuildingStorageUpdate -= OnBuildingStorageChange;
        BuildingFactory.OnProduceQueueUpdate -= OnProduceQueueUpdate;

        AvatarInfo.OnAvatarInstUpgrade -= OnAvatarInstUpgrade;
    }
	
	public void Create(GameBehaviour owner, UIGameBehavier owner_ui, AvatarData avatar_data)
	{
        this.Create(owner, owner_ui, avatar_data.ID);

        MyData = avatar_data;

        if ( UISpriteIcon != null )
        {
            UISpriteIcon.spriteName = MyData.Icon;
        }

        if (UILabelName != null)
        {
            UILabelName.text = MyData.Name;
        }
	}

    public void Create(GameBehaviour owner, UIGameBehavier owner_ui, AvatarInst inst)
    {
        // The base Create runs first with the proto ID; the instance fields are filled in
        // afterwards.
        this.Create(owner, owner_ui, inst.ProtoID);

        MyAvatarInst = inst;
        MyData = MyAvatarInst.MyData;

        string icon_name = MyData.Icon;
        // When the grade-experience row for this grade has a non-empty icon, that icon replaces
        // the avatar's default one.
        RoleGradeExpData exp_data = LocalDataManager.Instance.DataBank.GetRoleGradeExp(MyData.GradeExpID, MyAvatarInst.Grade);
        if (exp_data != null && !string.IsNullOrEmpty(exp_data.Icon))
        {
            icon_name = exp_data.Icon;
        }

        if ( UISpriteIcon != null )
		{
            UISpriteIcon.spriteName = icon_name;
		}

		if ( UILabelName != null )
		{
            UILabelName.text = MyData.Name;
		}

        // 工厂生产界面
        if (owner_ui is UIWarrior)
        {
            if (UILabelLockTitle != null)
            {
                UILabelLockTitle.gameObject.SetActive(false);
            }

            // Factory mode shows the product's money cost and the owned/queued count.
            ProductData product_data = LocalDataManager.Instance.DataBank.ProductDB[MyAvatarInst.ProtoID];
            ShowNeedItems(product_data.Money);

            UpdateCount();
        }
        // 勇士界面升级页面
        else if (owner_ui is UIWarriorUpMain)
        {
            if (UILabelCount != null)
            {
                UILabelCount.gameObject.SetActive(false);
            }
            if (UIBtnInfo != null)
            {
                UIBtnInfo.gameObject.SetActive(false);
            }

            // Grade 0 is treated as grade 1, so the next-grade row looked up is grade 2 for both 0
            // and 1. For grade 3 it is grade 4.
            int inst_grade = MyAvatarInst.Grade;
            if (inst_grade == 0)
            {
                inst_grade = 1;
            }

            RoleGradeExpData grade_exp_data = LocalDataManager.Instance.DataBank.GetRoleGradeExp(MyData.GradeExpID, inst_grade + 1);
            m_can_upgrade = true;

            // The card is locked when there is no next-grade row or the owner building is below
            // that row's required building grade. The button turns grey, and the lock title names
            // the required grade only when the row exists.
            if (grade_exp_data == null || OwnerBuilding.MyInst.Grade < grade_exp_data.BuildingGrade)
            {
                if (UIBtnMsgClick != null)
                {
                    UIBtnMsgClick.normalSprite = "BGBlockGrey";
                }
                if (UILabelLockTitle != null && grade_exp_data != null)
                {
                    UILabelLockTitle.text = string.Format(Localization.Get("NeedBuildinGrade"), OwnerBuilding.MyData.Name, grade_exp_data.BuildingGrade);
                }

                m_can_upgrade = false;
            }
            else
            {
                if (UILabelLockTitle != null)
                {
                    UILabelLockTitle.text = string.Format(Localization.Get("CanUpgradeTo"), (MyAvatarInst.Grade + 1));
                }
            }
        }

		if ( PrefabUIStar != null && StarRoot != null )
		{
			// One star per grade, 22 units apart: grade 3 puts stars at x = 0, 22 and 44.
			for (int i = 0; i < MyAvatarInst.Grade; ++i )
			{
				GameObject star = Common.CreateObject(PrefabUIStar, StarRoot);
				star.transform.localPosition = new Vector3(22*i, 0, 0);
			}
		}

        UpdateStatus();
	}
	
	void UpdateStatus()
	{
		if ( UILabelGrade != null )
		{
			UILabelGrade.text = "[ffeb3f]" + MyAvatarInst.Grade.ToString() + "[-]";
		}

		InitMesh();
	}
	
	void InitMesh()
	{
        // The model is built at most once, so later UpdateStatus calls (for example after an
        // upgrade) only refresh the grade label.
        if ( ModelRoot == null || m_cur_mesh_obj != null)
		{
			return;
		}

		GameObject mesh = WorldManager.Instance.GetAvatarMesh(MyAvatarInst.ProtoID);
		if ( mesh != null )
		{
			m_cur_mesh_obj = Common.CreateMeshObject(mesh, ModelRoot);

            m_cur_mesh_obj.transform.localRotation = Quaternion.identity;
			m_cur_animation = m_cur_mesh_obj.GetComponent<Animation>();

			m_cur_mesh_renders = m_cur_mesh_obj.GetComponentsInChildren<MeshRenderer>();
			for (int i = 0; i < m_cur_mesh_renders.Length; ++i )
			{
				MeshRenderer renderer = m_cur_mesh_renders[i];
				if ( ItemShader != null )
				{
					renderer.material.shader = ItemShader;
				}
				// Raises each material's render queue by 35, so the model draws later than
				// materials left at the original queue.
				renderer.material.renderQueue += 35;
			}
			
			// MeshColor is added to this card only once, then given the model's renderers.
			if ( m_cur_mesh_color == null && m_cur_mesh_renders.Length > 0 )
			{
				if ( m_cur_mesh_color == null )
				{
					m_cur_mesh_color = this.gameObject.AddComponent<MeshColor>();
				}
				m_cur_mesh_color.UpdateMeshes(m_cur_mesh_renders);
			}
		}
	}

	/// <summary>
	/// The model's animation runs only while this card is enabled.
	/// </summary>
	void OnEnable()
	{
		if ( m_cur_animation != null )
		{
			m_cur_animation.enabled = true;
		}
	}
	
	void OnDisable()
	{
		if ( m_cur_animation != null )
		{
			m_cur_animation.enabled = false;
		}
	}

    void OnBuildingStorageChange(BuildingInst inst)
    {
        // Storage events from other buildings are ignored; only the owner building's instance ID
        // triggers a recount.
        if (OwnerBuilding != null && OwnerBuilding.MyInst != null && OwnerBuilding.MyInst.ID == inst.ID)
        {
            UpdateCount();
        }
    }

    void UpdateCount()
    {
        if (MyAvatarInst == null)
        {
            return;
        }
        // Owned count plus the first queue entry for this instance. For example, 4 owned and a
        // queue entry of 2 shows "4[00ff00]+2[-]"; with no queue entry it shows "4".
        int nums = AccountInfo.MyTribe.GetWarriorCountByInst(MyAvatarInst.ID);
        int production = 0;
        for (int i = 0; i < OwnerBuilding.MyInst.ProductQueueList.Count; ++i)
        {
            StorageInst storage = OwnerBuilding.MyInst.ProductQueueList[i];
            if (storage.ProductID == MyAvatarInst.ID)
            {
                production = storage.Count;
                break;
            }
        }

        string text = nums.ToString();
        if (production > 0)
        {
            text = text + "[00ff00]+" + production.ToString() + "[-]";
        }
        if ( UILabelCount != null )
        {
            UILabelCount.text = text;
        }

        if (UINumsIcon != null && OwnerUI is UIWarrior)
        {
            // On the factory panel the badge shows 1 while this instance has never been produced,
            // and 0 afterwards.
            int num_nums = MyAvatarInst.ProducedCount==0?1:0;
            UINumsIcon.UpdateNums(num_nums);
        }
	}
    
    void OnProduceQueueUpdate(Building building)
    {
        if (building == OwnerBuilding)
        {
            UpdateCount();
        }
    }

    void ShowNeedItems(int nums)
    {
        if (PrefabPriceItem != null)
        {
            BetterList<GameObject> price_list = new BetterList<GameObject>();

            int i = 0;
            {
                // Creates a single money price item with cost nums, checked against the tribe's
                // current money.
                GameObject o = Common.CreateObject(PrefabPriceItem, PriceRoot);
                o.transform.localPosition = new Vector3(i * wight_PriceItem, 0, 0);
                UIPriceItem uipriceitem = o.GetComponent<UIPriceItem>();
                uipriceitem.Create(ProductType.Money, 0, nums, AccountInfo.MyTribe.Money, false);

                price_list.Add(o);
            }
            Vector3 offset = new Vector3(wight_PriceItem * (i - 1) / 2, 0, 0);
            for (int c = 0; c < i; ++c)
            {
                price_list[c].transform.localPosition -= offset;
            }
        }
    }
    
    /// <summary>
    /// Reacts only to selections from its own owner UI; this card is highlighted when the selected
    /// instance is its own, and every other card restores its original background.
    /// </summary>
    void OnUISelectAvatar(UIBuilding owner_ui, AvatarInst inst)
    {
        if (owner_ui == OwnerUI)
        {
            bool is_on = (inst == MyAvatarInst);

            if (UISpriteBG != null)
            {
                if (is_on)
                {
                    UISpriteBG.spriteName = m_org_bg_name + "On";
                }
                else
                {
                    UISpriteBG.spriteName = m_org_bg_name;
                }
            }
        }
    }

    /// <summary>
    /// After its own instance is upgraded the grade label is rewritten; the icon, stars and model
    /// are not rebuilt here.
    /// </summary>
    void OnAvatarInstUpgrade(AvatarInst avatar_inst)
    {
        if (MyAvatarInst == avatar_inst)
        {
            UpdateStatus();
        }
    }
}
