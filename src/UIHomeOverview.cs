/*
 * Fills a home-tab panel with one avatar's name, info, grade, experience bar and model, and on
 * each refresh rebuilds a column of attribute rows. Create takes the avatar from the owning
 * UIHome, so that owner must already hold MyAvatarInst. Labels and the model are set once in
 * Create, while Refresh rebuilds only the battle point and the attribute rows. Both paths read the
 * shared m_avatar_inst and skip all avatar work when it is null. Clicks on the avatar are passed
 * on to the spawned model item.
 */
using UnityEngine;
using static CroodsLibs.LocalData;

public class UIHomeOverview : UITabContentBase
{
    public GameObject PrefabHero;
    public GameObject HeroModRoot;

    public UILabel UILabelName;  
    public UILabel UILabelInfo;
    public UILabel UILabelGrade;
	public UILabel UILabelGrade2;
    public UILabel UILabelWords;
    /// <summary>
    /// Model item spawned by UpdateHeroMesh; kept so the previous one can be destroyed before a new
    /// one is made, and so avatar clicks have a target.
    /// </summary>
    UIAvatarItem m_cur_hero_item;

    public UILabel LableExp;
    public UISlider ProgressExp;

    public UILabel LableBattlePoint;
    public GameObject PrefabUIAttribItem;
    public GameObject AttribRoot;

    [HideInInspector]
    public UIHome OwnerUIHome; //Set by UIHome while creating

    CroodsLibs.AvatarInst m_avatar_inst;

    /// <summary>
    /// Rows built by UpdateAttribList; the list's size also sets the next row's vertical offset in
    /// CreateAttribItem.
    /// </summary>
    BetterList<UIAvatarAttribItem> m_cur_attrib_list = new BetterList<UIAvatarAttribItem>();

    public override void Create(Building owner,UITabPanelBase owner_tabs, UITabPanelBase.FuncMenu func)
    {
        base.Create(owner, owner_tabs, func);
		// The tab panel is expected to be a UIHome; its MyAvatarInst supplies the avatar for the
		// whole panel.
		OwnerUIHome = owner_tabs as UIHome;
        MyFuncType = CroodsLibs.LocalData.UIFuncType.HomeOverview;
        m_avatar_inst = OwnerUIHome.MyAvatarInst;
        if (m_avatar_inst != null)
        {
            if (UILabelName != null)
                UILabelName.text = m_avatar_inst.MyData.Name;
            if (UILabelInfo != null)
                UILabelInfo.text = m_avatar_inst.MyData.Info;
            if (UILabelGrade != null)
                UILabelGrade.text = m_avatar_inst.Grade.ToString();
            if (UILabelGrade2  != null)
                UILabelGrade2.text = m_avatar_inst.Grade.ToString();
					
			int need_exp = 0;
			// Looks up the experience needed for the next grade (current Grade + 1) in the
			// avatar's grade-experience table; if no row is found, need_exp stays 0.
			CroodsLibs.LocalData.RoleGradeExpData exp_data = CroodsLibs.LocalDataManager.Instance.DataBank.GetRoleGradeExp(m_avatar_inst.MyData.GradeExpID, m_avatar_inst.Grade+1);
			if(exp_data != null)
				need_exp = exp_data.NeedExp;

            if (LableExp != null)
                LableExp.text = m_avatar_inst.Exp.ToString() + "/" + need_exp.ToString();
            if(ProgressExp != null)
                ProgressExp.value = m_avatar_inst.Exp/(float)need_exp;
           
            UpdateHeroMesh();
        }
    }

    /// <summary>
    /// Only the battle point and attribute rows are rebuilt here; name, grade and experience keep
    /// the values set in Create.
    /// </summary>
    public override void Refresh()
    {
        base.Refresh();
        UpdateAttribList();
    }

    void UpdateAttribList()
    {
        if (m_avatar_inst != null)
        {
            if (LableBattlePoint != null)
                LableBattlePoint.text = m_avatar_inst.TotalBattlePoint.ToString();

            // Old rows are destroyed and the list cleared before rebuilding, so offsets restart at
            // zero and rows do not pile up across refreshes.
            for (int i = 0; i < m_cur_attrib_list.size; i++)
            {
                Destroy(m_cur_attrib_list[i].gameObject);
            }
            m_cur_attrib_list.Clear();

            // Each row pairs one of the avatar's stats with the matching summed equipment value;
            // DEF reads Def1, and Food uses MaxFood where the other rows use a Cur value.
            CroodsLibs.LocalData.EquipData tdata = m_avatar_inst.TotalEquipValues;
            CreateAttribItem(CroodsLibs.LocalData.AttribType.HP,m_avatar_inst.CurHP,tdata.HP);
            CreateAttribItem(CroodsLibs.LocalData.AttribType.HPRecover,m_avatar_inst.CurHPRecover,tdata.HPRecover);
            CreateAttribItem(CroodsLibs.LocalData.AttribType.ATK,m_avatar_inst.CurAtt,tdata.Att);
            CreateAttribItem(CroodsLibs.LocalData.AttribType.DEF,m_avatar_inst.CurDef,tdata.Def1);
            CreateAttribItem(CroodsLibs.LocalData.AttribType.MoveSpeed,m_avatar_inst.CurMoveSpeed,tdata.MoveSpeed);
            CreateAttribItem(CroodsLibs.LocalData.AttribType.MP,m_avatar_inst.CurMP,tdata.MP);
            CreateAttribItem(CroodsLibs.LocalData.AttribType.MPRecover,m_avatar_inst.CurMPRecover,tdata.MPRecover);
            CreateAttribItem(CroodsLibs.LocalData.AttribType.Food, m_avatar_inst.MaxFood,tdata.Food);
            CreateAttribItem(CroodsLibs.LocalData.AttribType.FoodRecover, m_avatar_inst.CurFoodRecover,tdata.FoodRecover);
        }
    }

    /// <summary>
    /// Spawns one attribute row under AttribRoot and places it below the earlier ones; nothing is
    /// made if either the prefab or the root is unset.
    /// </summary>
    void CreateAttribItem(CroodsLibs.LocalData.AttribType atype,float cur_value,float up_value)
    {
        if (PrefabUIAttribItem != null && AttribRoot != null)
        {
            GameObject tgo = Common.CreateObject(PrefabUIAttribItem,AttribRoot);
            UIAvatarAttribItem titem = tgo.GetComponent<UIAvatarAttribItem>();
            titem.Create(m_avatar_inst,atype,cur_value,up_value);
            // Uses the count before this row is added, so the first row sits at y=0, the second at
            // -35 and the ninth at -280.
            tgo.transform.localPosition = new Vector3(0,-35*m_cur_attrib_list.size,0);
            m_cur_attrib_list.Add(titem);
        }
    }

    /// <summary>
    /// Replaces the displayed model: destroys any earlier one, spawns PrefabHero under HeroModRoot
    /// and binds it to the avatar in the battle game state.
    /// </summary>
    void UpdateHeroMesh()
    {
        if (PrefabHero != null && HeroModRoot != null && m_avatar_inst != null)
        {
            if (m_cur_hero_item != null)
                Destroy(m_cur_hero_item.gameObject);

            GameObject hero = Common.CreateObject(PrefabHero, HeroModRoot);
            m_cur_hero_item = hero.GetComponent<UIAvatarItem>();
            m_cur_hero_item.Create(OwnerBuilding, this, m_avatar_inst, Common.GameState.Battle);
        }
    }

    /// <summary>
    /// Only hides the panel; the model and attribute rows stay in place.
    /// </summary>
    public override void CloseUI()
    {
        SetUIVisible(false);
    }

    /// <summary>
    /// Does nothing until UpdateHeroMesh has made a model.
    /// </summary>
    public void OnClickAvatar()
    {
        if (m_cur_hero_item != null)
        {
            m_cur_hero_item.OnClickAvatar();
        }
    }
}
