/*
 * Shows one skill of an avatar as a selectable block with study, upgrade and evolution controls
 * and the soul cost of the next step. Create binds the avatar and skill id, then UpdateStatus
 * recomputes the view from the avatar: studied state, grade, damage or attack value, growth per
 * grade, stars and next evolution. Static events link blocks: a click broadcasts
 * OnHomeSkillBlockSelected so every live block updates its highlight, and each UpdateStatus raises
 * OnHomeSkillBlockOpened. Study, upgrade and evolution try the call with true first; on failure a
 * diamond substitute dialog opens, whose confirm retries with false. Avatar events then rerun
 * UpdateStatus.
 */
using UnityEngine;
using System.Collections.Generic;
using CroodsLibs;

public class UIHomeSkillBlock : MonoBehaviour
{
    public delegate void DgtOnHomeSkillBlockOpened(UIHomeSkillBlock uiblock);
    public delegate void DgtOnHomeSkillBlockSelected(UIHomeSkillBlock uiblock);

    /// <summary>
    /// Static, so shared by all blocks; listeners receive the block at the end of each
    /// UpdateStatus.
    /// </summary>
    public static DgtOnHomeSkillBlockOpened OnHomeSkillBlockOpened;
    /// <summary>
    /// Raised by OnClick; every block subscribes in Awake to update its own highlight.
    /// </summary>
    public static DgtOnHomeSkillBlockSelected OnHomeSkillBlockSelected;

    public UIButton UIBtnClick;
    public UISprite UISpriteIcon;
    public UISprite UISpriteIconEvo;

    public UILabel UILabelName;
    public UILabel UILabelGrade;
    public UILabel UILabelInfo;
    public UILabel UILabelInfoEvo;
    public UILabel UILabelBaseValue;
	public UILabel UILabelGrowthValue;
    public UILabel UILabelGrowthTitle;
    public UILabel UILabelMoney;

    public UIButton UIBtnStudy;
    public UIButton UIBtnUpgrade;
    public UIButton UIBtnEvolution;
    public GameObject StarRoot;
    public GameObject StarRootEvo;
    public GameObject PrefabStar;
    public UINums UINumsIcon;

    public GameObject PrefabMoneyBar;
    public GameObject MoneyRoot;

    public GameObject ClassesRoot;

    public EffectBase PrefabEffectStudied;
    public AudioClip AudioClipStudied;

	int m_skill_id;
	CroodsLibs.LocalData.SkillData m_skill_data;
	CroodsLibs.AvatarInst m_avatar_inst;

	CroodsLibs.LocalData.SkillGradeExpData m_exp_data;
    CroodsLibs.LocalData.SkillGradeGrowthData m_growth_data;
	bool m_has_studied = false;

    List<GameObject> m_star_list = new List<GameObject>();
    List<GameObject> m_star_evo_list = new List<GameObject>();

    /// <summary>
    /// Soul shown in UILabelMoney: the study cost before studying, the next grade's cost after it,
    /// or 0 when no next-grade row exists.
    /// </summary>
    int m_need_soul=0;
    /// <summary>
    /// Per-grade growth shown beside the base value and as floating text after an upgrade; set
    /// together with m_up_title in UpdateStatus.
    /// </summary>
    float m_up_value = 0;
    string m_up_title = string.Empty;
    /// <summary>
    /// Price bar for the evolution resource, destroyed and rebuilt by each UpdateStatus on a
    /// studied skill.
    /// </summary>
    GameObject m_moneybar_obj;

    [HideInInspector]
    public bool IsCurrentSelected = false;

    /// <summary>
    /// Next evolution step from the avatar, or null when there is none or the skill is not studied;
    /// OnClickEvolution does nothing while it is null.
    /// </summary>
    CroodsLibs.LocalData.SkillEvolutionData m_cur_evo_data = null;

    public int SkillID
    {
        get { return m_skill_id;}
    }

	public bool HasStudied
	{
		get{return m_has_studied;}
	}

	public bool CanUpgrade
	{
		get
		{
            // Without an avatar the lookup falls back to grade 2; otherwise it asks for the row
            // one above the current grade. Upgrading needs the skill studied, a tribe, that row,
            // and tribe Soul at least the row's Soul.
            int grade = 2;
            if (m_avatar_inst != null)
                grade = m_avatar_inst.GetSkillGrade(m_skill_id) + 1;
                
			CroodsLibs.LocalData.SkillGradeExpData top = CroodsLibs.LocalDataManager.Instance.DataBank.GetSkillGradeExpData(m_skill_id,grade);
			return HasStudied && AccountInfo.MyTribe != null && top != null && (AccountInfo.MyTribe.Soul >= top.Soul);
		}
	}

    public bool CanEvolution
    {
        get
        {
            return HasStudied &&  m_avatar_inst != null && m_avatar_inst.CheckSkillEvolutionValidate(SkillID,true);
        }
    }

    void Awake()
    {
        // Evolution events reuse the upgrade handler, so an evolution also plays the effect and
        // floats the growth text. Every subscription is undone in OnDestroy so destroyed blocks
        // leave the static events.
        CroodsLibs.AvatarInfo.OnAvatarInstStudySkill += OnAvatarInstStudySkill;
        CroodsLibs.AvatarInfo.OnAvatarInstUpgradeSkill += OnAvatarInstUpgradeSkill;
        CroodsLibs.AvatarInfo.OnAvatarInstEvolutionSkill += OnAvatarInstUpgradeSkill;
        OnHomeSkillBlockSelected += OnOtherHomeSkillBlockSelected;
    }

    void OnDestroy()
    {
        CroodsLibs.AvatarInfo.OnAvatarInstStudySkill -= OnAvatarInstStudySkill;
        CroodsLibs.AvatarInfo.OnAvatarInstUpgradeSkill -= OnAvatarInstUpgradeSkill;
        CroodsLibs.AvatarInfo.OnAvatarInstEvolutionSkill -= OnAvatarInstUpgradeSkill;
        OnHomeSkillBlockSelected -= OnOtherHomeSkillBlockSelected;
    }

	public void Create(CroodsLibs.AvatarInst avatar_inst,int skill_id)
	{
		m_skill_id = skill_id;
		m_avatar_inst = avatar_inst;
		// Indexes the skill table directly by id; UpdateStatus and the click handlers all read
		// m_skill_data, so Create must run before them.
		m_skill_data = CroodsLibs.LocalDataManager.Instance.DataBank.SkillDB[skill_id];
		
		if (UISpriteIcon != null)
			UISpriteIcon.spriteName = m_skill_data.Icon;
        if (UISpriteIconEvo != null)
            UISpriteIconEvo.spriteName = m_skill_data.Icon;

		if (UILabelName != null)
			UILabelName.text = m_skill_data.Name;
		if (UILabelInfo != null)
			UILabelInfo.text = m_skill_data.Info;

		UpdateStatus();
	}

    public void UpdateNums(int nums)
    {
        if (UINumsIcon != null)
            UINumsIcon.UpdateNums(nums);
    }

    /// <summary>
    /// Only events for this block's avatar count; the effect plays only for this skill, but the
    /// status is refreshed whichever of the avatar's skills was studied.
    /// </summary>
    void OnAvatarInstStudySkill(int avatar_inst_id, int skill_id)
    {
        if (m_avatar_inst != null && m_avatar_inst.ID == avatar_inst_id)
        {
            if (m_skill_id == skill_id)
            {
                PlayEffect();
            }
            UpdateStatus();
        }
    }

    void OnAvatarInstUpgradeSkill(CroodsLibs.AvatarInst avatar_inst,int skill_id)
    {
        if (m_avatar_inst != null && m_avatar_inst.ID == avatar_inst.ID)
        {
            if (m_skill_id == skill_id)
            {
                PlayEffect();
                // m_up_value still holds the growth computed by the previous UpdateStatus, so the
                // floating number is the gain shown before the upgrade, rounded up.
                Common.Instance.CreateFloatUpText(UISpriteIcon.gameObject,Vector3.zero,m_up_title,Mathf.CeilToInt(m_up_value));
            }
            UpdateStatus();
        }
    }

	void UpdateStatus()
	{
        if (m_avatar_inst == null)
            return;
        
        // Cleared first so an unstudied skill, or one with no further evolution, leaves evolution
        // clicks inert.
        m_cur_evo_data = null;

		m_has_studied = m_avatar_inst.CheckSkillStudied(m_skill_id);
        if (ClassesRoot != null)
            ClassesRoot.SetActive(m_has_studied);
		if (UIBtnStudy != null)
			UIBtnStudy.gameObject.SetActive(!m_has_studied);
		if (UIBtnUpgrade != null)
            UIBtnUpgrade.gameObject.SetActive(m_has_studied);
        if (UILabelGrade != null)
			UILabelGrade.gameObject.SetActive(m_has_studied);

        // Old stars are destroyed here; the list fields are reassigned only where new stars are
        // created further down.
        for (int i = 0; i < m_star_list.Count; i++ )
        {
            GameObject.Destroy(m_star_list[i]);
        }

        for (int i = 0; i < m_star_evo_list.Count; i++)
        {
            GameObject.Destroy(m_star_evo_list[i]);
        }

		// Unstudied skills get a black-tinted icon, studied ones white.
		Color t_color = Color.black;
		if(m_has_studied){
			t_color = Color.white;
		}
		if(UISpriteIcon != null)
			UISpriteIcon.color = t_color;

        m_need_soul = 0;
        int show_grade = m_avatar_inst.GetSkillGrade(m_skill_id);
        // Counts steps above the first grade: shown grade 1 and 0 both give 0, grade 4 gives 3.
        int grade = show_grade > 0 ? show_grade - 1 : show_grade;

        m_growth_data = CroodsLibs.LocalDataManager.Instance.DataBank.GetSkillGradeGrowthData(m_skill_id);

        // Power compounds per step and damage grows linearly: with Power 1.2, growth Power 0.1 and
        // grade 3, skill_power = 1.2 × 1.1^3 ≈ 1.597; with Damage 50 and growth Damage 10,
        // skill_damage = 80; with attack 100 the base value is about 239.7.
        float skill_power = m_skill_data.Power * Mathf.Pow(1 + m_growth_data.Power,grade);
        float skill_damage = m_skill_data.Damage + m_growth_data.Damage * grade;
        float base_value = m_avatar_inst.CurAtt * skill_power + skill_damage;
        m_up_title = Localization.Get("Damage");
        m_up_value = m_growth_data.Damage;
        float final_value = base_value;

        CroodsLibs.LocalData.BuffData buffData = null;
        // A first buff changes the shown value: an attack buff replaces it with a percentage, e.g.
        // buff Att 0.2 with skill_power 1.597 gives about 31.9, and sets growth to Att × growth
        // Power × 100, e.g. 0.2 × 0.1 × 100 = 2. Buff Power then scales, and buff Damage adds to,
        // whichever value is in final_value.
        if (m_skill_data.Buff1 > 0)
        {
            buffData = CroodsLibs.LocalDataManager.Instance.DataBank.BuffDB[m_skill_data.Buff1];
            if (buffData.Att != 0)
            {
                m_up_value = buffData.Att * m_growth_data.Power * 100;
                m_up_title = Localization.Get("ATK");

                final_value = buffData.Att * skill_power * 100;
            }
            if (buffData.Power != 0)
            {
                final_value *= buffData.Power;
            }
            if (buffData.Damage != 0)
            {
                final_value += buffData.Damage;
            }
        }

        // X position for the growth label: 4 units plus the base-value label's width, so it sits
        // just after the value text.
        float next_title_pos = 4;

        if (UILabelBaseValue != null)
        {
            // Percent form only for no-damage skills whose buff raises attack; that form rounds
            // down, the plain form rounds up.
            if (m_skill_data.NoDamage && buffData != null && buffData.Att != 0) //是技能攻击力
            {
                UILabelBaseValue.text = "+" + Mathf.FloorToInt(final_value).ToString() + "%";
            }
            else
            {
                UILabelBaseValue.text = Mathf.CeilToInt(final_value).ToString();
            }

            next_title_pos += UILabelBaseValue.width;
        }   

        if (m_has_studied)
        {
            // Cost of the next grade; null when no row exists, which leaves m_need_soul at 0 and
            // makes OnClickUpgrade ignore clicks.
            m_exp_data = CroodsLibs.LocalDataManager.Instance.DataBank.GetSkillGradeExpData(m_skill_id, m_avatar_inst.GetSkillGrade(m_skill_id) + 1);

            if (UILabelGrade != null)
                UILabelGrade.text = show_grade.ToString();

            if (m_exp_data != null)
            {
                m_need_soul = m_exp_data.Soul;
            }

            if (UILabelGrowthValue != null)
            {
                if (UILabelGrowthTitle != null)
                    UILabelGrowthTitle.text = m_up_title;

                string up_value_str = Mathf.CeilToInt(m_up_value).ToString();
                if (m_skill_data.NoDamage && buffData != null && buffData.Att != 0)
                {
                    up_value_str += "%";
                }

                if (!string.IsNullOrEmpty(up_value_str))
                {
                    UILabelGrowthValue.gameObject.SetActive(true);
                    UILabelGrowthValue.text = "+" + up_value_str;
                    UILabelGrowthValue.transform.localPosition = new Vector3(next_title_pos, 0, 0);
                }
                else
                {
                    UILabelGrowthValue.gameObject.SetActive(false);
                }
            }

            // A class count above 0 draws that many stars and replaces the info text with the
            // variant looked up by parent id and class.
            int classes = m_avatar_inst.GetSkillClasses(m_skill_data.ID);
            if (classes > 0 && StarRoot != null)
            {
                m_star_list = CreateStars(classes, StarRoot);

                CroodsLibs.LocalData.SkillData ndata = CroodsLibs.LocalDataManager.Instance.DataBank.GetSkillDataByParentAndClasses(m_skill_data.ID, classes);
                if (UILabelInfo != null)
                {
                    UILabelInfo.text = ndata.Info;
                }
            }

            if (m_moneybar_obj != null)
            {
                GameObject.Destroy(m_moneybar_obj);
            }

            // When a next evolution exists, the evolution icon, button, resource bar, next info
            // text and a star row for class + 1 are shown; otherwise the icon, button and info
            // text are hidden.
            m_cur_evo_data = m_avatar_inst.GetNextSkillEvolutionData(m_skill_data.ID);
            if (m_cur_evo_data != null)
            {
                if(UISpriteIconEvo != null)
                    UISpriteIconEvo.gameObject.SetActive(true);

                if (UIBtnEvolution != null)
                    UIBtnEvolution.gameObject.SetActive(true);

                if (PrefabMoneyBar != null && MoneyRoot != null)
                {
                    // The price bar compares the first required resource's amount with the tribe's
                    // remaining storage of that resource.
                    int total_storage = AccountInfo.MyTribe.GetRemainProductStorage(m_cur_evo_data.ResourceID1);
                    m_moneybar_obj = Common.CreateObject(PrefabMoneyBar, MoneyRoot);
                    m_moneybar_obj.GetComponent<UIPriceItem>().Create(CroodsLibs.LocalData.ProductType.Product, m_cur_evo_data.ResourceID1, m_cur_evo_data.ResourceNum1, total_storage, true);
                }

                if (UILabelInfoEvo != null)
                {
                    UILabelInfoEvo.gameObject.SetActive(true);
                    CroodsLibs.LocalData.SkillData ndata = CroodsLibs.LocalDataManager.Instance.DataBank.GetSkillDataByParentAndClasses(m_skill_data.ID, classes + 1);
                    if (ndata != null)
                    {
                        UILabelInfoEvo.text = ndata.Info;
                    }
                }

                if (StarRootEvo != null)
                {
                    m_star_evo_list = CreateStars(classes + 1, StarRootEvo);
                }
            }
            else
            {
                if (UISpriteIconEvo != null)
                    UISpriteIconEvo.gameObject.SetActive(false);

                if (UIBtnEvolution != null)
                    UIBtnEvolution.gameObject.SetActive(false);

                if (UILabelInfoEvo != null)
                {
                    UILabelInfoEvo.gameObject.SetActive(false);
                }
            }
        }
        else
        {
            // Before studying, the cost is the skill's own Soul and no growth value is shown.
            m_need_soul = m_skill_data.Soul;
            if (UILabelGrowthValue != null)
            {
                UILabelGrowthValue.gameObject.SetActive(false);
            }
        }

        if (UILabelMoney != null)
        {
            // Formats the needed soul against the tribe's current soul through the shared helper.
            UILabelMoney.text = Common.GetNeedNumString(m_need_soul, AccountInfo.MyTribe.Soul);
        }

        // Raised last, after all labels, stars and buttons are set.
        if (OnHomeSkillBlockOpened != null)
            OnHomeSkillBlockOpened(this);
	}

    /// <summary>
    /// Spawns one star per class under root and returns them; the list is empty if the prefab or
    /// root is unset. Two stars get fixed positions at x = -15 and 15; with three, only the outer
    /// two are moved to x = -25 and 25; other counts keep their spawned positions.
    /// </summary>
    List<GameObject> CreateStars(int classes,GameObject root)
    {
        List<GameObject> star_list = new List<GameObject>();

        if (PrefabStar != null && root != null)
        {
            for (int i = 0; i < classes; i++ )
            {
                GameObject star = Common.CreateObject(PrefabStar,root);
                star_list.Add(star);
            }

            if (star_list.Count == 2)
            {
                star_list[0].transform.localPosition = new Vector3(-15, -5, 0);
                star_list[1].transform.localPosition = new Vector3(15, -5, 0);
            }
            else if (star_list.Count == 3)
            {
                star_list[0].transform.localPosition = new Vector3(-25, -10, 0);
                star_list[2].transform.localPosition = new Vector3(25, -10, 0);
            }
        }

        return star_list;
    }

    /// <summary>
    /// On success shows a localized notice and, when online, submits the same evolution with true.
    /// On failure opens the diamond substitute dialog listing the evolution's needed resources.
    /// </summary>
    public void OnClickEvolution()
    {
        if (m_cur_evo_data != null)
        {
            if (m_avatar_inst.EvolutionSkill(m_skill_data.ID, true))
            {
                CommonNetwork.Instance.BeginWarning(string.Format(Localization.Get("SkillEvoluted"), m_skill_data.Name));
                if (AccountInfo.WorkingOnNetwork)
                {
                    NetworkDispatcher.Instance.SubmitAvatarInstEvolutionSkill(m_avatar_inst.ID, m_skill_data.ID, true);
                }
            }
            else
            {
                LocalData.ProductData pdata = new LocalData.ProductData();
                pdata.ProductID = m_skill_data.ID;
                pdata.ProduceResources = m_cur_evo_data.NeedResources;
                                                                                                                                                                                                            
                UIDiamondInstead iChoice = UIManager.Instance.CreateDiamondInstead(null, pdata);
                iChoice.OnPurchaseConfirm = this.OnPurchaseConfirmEvolution;
            }
        }
    }

    /// <summary>
    /// Retries the evolution with false after the player confirms; the network submission passes
    /// the same flag.
    /// </summary>
    void OnPurchaseConfirmEvolution(GameBehaviour owner, CroodsLibs.LocalData.ProductData pdata)
    {
        if (m_avatar_inst.EvolutionSkill(m_skill_data.ID, false))
        {
            if (AccountInfo.WorkingOnNetwork)
            {
                NetworkDispatcher.Instance.SubmitAvatarInstEvolutionSkill(m_avatar_inst.ID, m_skill_data.ID, false);
            }
        }
    }

	/// <summary>
	/// Same pattern as evolution, except no notice is shown; the dialog's product carries the
	/// skill's Soul as the first resource amount.
	/// </summary>
	public void OnClickStudy()
	{
        if (m_avatar_inst.StudySkill(m_skill_data.ID, true))
        {
            if (AccountInfo.WorkingOnNetwork)
            {
                NetworkDispatcher.Instance.SubmitAvatarStudySkill(m_avatar_inst.ID, m_skill_id, true);
            }
        }
        else
        {
            LocalData.ProductData pdata = new LocalData.ProductData();
            pdata.ProductID = m_skill_data.ID;
			pdata.ResourceID1 = 6;
			pdata.ResourceNum1 = m_skill_data.Soul;
                                                                                                                                                                                                        
            UIDiamondInstead iChoice = UIManager.Instance.CreateDiamondInstead(null, pdata);
            iChoice.OnPurchaseConfirm = this.OnPurchaseConfirmStudy;
        }
	}

    void OnPurchaseConfirmStudy(GameBehaviour owner, CroodsLibs.LocalData.ProductData pdata)
    {
        if (m_avatar_inst.StudySkill(m_skill_data.ID, false))
        {
            if (AccountInfo.WorkingOnNetwork)
            {
                NetworkDispatcher.Instance.SubmitAvatarStudySkill(m_avatar_inst.ID, m_skill_id, false);
            }
        }
    }

	/// <summary>
	/// Relies on m_exp_data from the last UpdateStatus; with no next-grade row the click is
	/// ignored. The dialog asks for that grade's Soul.
	/// </summary>
	public void OnClickUpgrade()
	{
		if(m_exp_data != null)
		{
            if (m_avatar_inst.UpgradeSkill(m_skill_data.ID,true))
            {
                if (AccountInfo.WorkingOnNetwork)
                {
                    NetworkDispatcher.Instance.SubmitUpAvatarInstUpgradeSkill(m_avatar_inst.ID, m_skill_id, true);
                }
            }
            else
            {
				LocalData.ProductData pdata = new LocalData.ProductData();
                pdata.ProductID = m_skill_data.ID;
				pdata.ResourceID1 = 6;
				pdata.ResourceNum1 = m_exp_data.Soul;
                
				UIDiamondInstead iChoice = UIManager.Instance.CreateDiamondInstead(null, pdata);
                iChoice.OnPurchaseConfirm = this.OnPurchaseConfirm;
            }
		}
	}

    void OnPurchaseConfirm(GameBehaviour owner, CroodsLibs.LocalData.ProductData pdata)
    {
        // Acts only when the confirmed product is this block's skill.
        if (pdata.ProductID == m_skill_data.ID)
        {
            if (m_avatar_inst.UpgradeSkill(m_skill_data.ID, false))
            {
                if (AccountInfo.WorkingOnNetwork)
                {
                    NetworkDispatcher.Instance.SubmitUpAvatarInstUpgradeSkill(m_avatar_inst.ID, m_skill_id, false);
                }
            }
        }
    }

    /// <summary>
    /// Spawns the effect on the icon with the skill's icon name and plays the sound; each part is
    /// skipped if its asset is unset.
    /// </summary>
    void PlayEffect()
    {
        if (PrefabEffectStudied != null && UISpriteIcon != null)
        {
            GameObject teffect_obj = Common.CreateObject(PrefabEffectStudied.gameObject,UISpriteIcon.gameObject);
            teffect_obj.GetComponent<EffectBase>().Create(m_skill_data.Icon);
        }
        if (AudioClipStudied != null)
        {
            Common.PlaySound(AudioClipStudied);
        }
    }

    /// <summary>
    /// Broadcasts to every block, this one included, so this block lights up and the others clear.
    /// </summary>
    public void OnClick()
    {
        if (OnHomeSkillBlockSelected != null)
            OnHomeSkillBlockSelected(this);
    }

    void OnOtherHomeSkillBlockSelected(UIHomeSkillBlock skill_block)
    {
        if (UIBtnClick != null)
        {
            // Compares with m_skill_data.ID, so a block must have run Create before any selection;
            // the matching block gets the lit background sprite.
            IsCurrentSelected = skill_block.SkillID == m_skill_data.ID;
            string back_sprite = IsCurrentSelected ? "BGBlockOn" : "BGBlock";
            UIBtnClick.normalSprite = back_sprite;
        }
    }
}
