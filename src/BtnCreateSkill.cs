/*
 * Drives a hero skill button whose cost is checked against the hero's MP. Create loads the skill's
 * name, icon, cooldown and cost. When the hero holds an evolved level of the skill, Create adds
 * one star per level and, if evolved skill data exists, starts filling a nu gauge from damage
 * events. Update enables the button only when the hero has enough MP, the cooldown is over and no
 * skill of this hero is running; the FightSkill use and finish events track that last condition.
 * DoAction casts the evolved skill when the gauge is full, otherwise the base skill, or hands the
 * skill to the battle manager when it needs a target. Using the evolved skill is broadcast through
 * a static delegate, and every subscribed button resets its gauge in response.
 */
using UnityEngine;
using CroodsLibs;
using LocalData = CroodsLibs.LocalData;

public class BtnCreateSkill : BtnCreateIcon
{
    public delegate void DgtOnBtnSkillUseNu(int skill_id, float nu);
    /// <summary>
    /// Static, so all skill buttons share one delegate; each adds itself in Awake and removes
    /// itself in OnDestroy.
    /// </summary>
    public static DgtOnBtnSkillUseNu OnBtnSkillUseNu;

    public UISprite UISpriteNu;
    public EffectBase PrefabEffectNu;
    public GameObject StarRoot;
    public GameObject PrefabStar;
    private LocalData.SkillData skill_data;
    public LocalData.SkillData MyData
    {
        get
        {
            return skill_data;
        }
    }


    private Avatar m_cur_avatar;
    public Avatar MyAvatar
    {
        get
        {
            // Lazily caches the battle's hero. It stays null until the battle manager has one, and
            // every caller checks for null.
            if (m_cur_avatar == null && BattleManager.Instance != null)
            {
                m_cur_avatar = BattleManager.Instance.MyHero;
            }
            return m_cur_avatar;
        }
    }

    private float m_cur_nu;
    private LocalData.SkillData m_evo_skill_data;

    protected override void Awake()
    {
        base.Awake();

        /* 技能开始释放和结束，用于控制技能冷却 */
        FightSkill.OnSkillUse += OnSkillUsed;
        FightSkill.OnSkillFinished += OnSkillFinished;

        /* 技能释放后NU重置，同时重置另一个技能 */
        OnBtnSkillUseNu += OnOtherBtnSkillUseNu;
    }

    public override void Create(int skill_id)
    {
        base.Create(skill_id);

        skill_data = LocalDataManager.Instance.DataBank.SkillDB[ID];

        Initial(skill_data.Name, skill_data.Icon);
        CooldownTime = skill_data.CooldownTime;
        // The cost appears on the base numbers label cut to an int, while Update compares MP with
        // the uncut cost.
        SetNums((int)skill_data.Cost);
        /* 现在主角技能有进化之分, 为了显示星星如果进化技能星星代表级别
         * 因为进化技能是直接顶替的，所以图标也不需要改变*/
        if (MyAvatar != null)
        {
            // An evo_level of 0 means no stars, no nu effect and no damage subscription.
            int evo_level = MyAvatar.MyInst.GetSkillClasses(skill_id);
            if (evo_level > 0)
            {
                if (PrefabEffectNu != null && m_effect_nu == null)
                {
                    m_effect_nu = EffectManager.Instance.CacheEffect(PrefabEffectNu.gameObject, gameObject, false);
                }
                m_evo_skill_data = LocalDataManager.Instance.DataBank.GetSkillDataByParentAndClasses(skill_id, evo_level);
                if (m_evo_skill_data != null)
                {
                    // Subscribes only when evolved data was found; OnDestroy unsubscribes under
                    // the same condition, so the two calls stay paired.
                    Avatar.OnAvatarTakeDamage += OnAvatarTakeDamage;
                }
                if(StarRoot != null && PrefabStar != null)
                {
                    // For example, evo_level 2 creates two stars placed at x -15 and 15, y -5.
                    // With three stars, the first and last are set to x -25 and 25 at y -10.
                    for(int idx=0; idx<evo_level; idx++)
                    {
                        GameObject obj = Common.CreateObject(PrefabStar, StarRoot);
                        m_star_list.Add(obj);
                    }
                    if (m_star_list.size == 2)
                    {
                        m_star_list[0].transform.localPosition = new Vector3(-15, -5, 0);
                        m_star_list[1].transform.localPosition = new Vector3(15, -5, 0);
                    }
                    else if (m_star_list.size == 3)
                    {
                        m_star_list[0].transform.localPosition = new Vector3(-25, -10, 0);
                        m_star_list[2].transform.localPosition = new Vector3(25, -10, 0);
                    }
                }
            }
        }
    }

    void OnDestroy()
    {
        FightSkill.OnSkillUse -= OnSkillUsed;
        FightSkill.OnSkillFinished -= OnSkillFinished;
        OnBtnSkillUseNu -= OnOtherBtnSkillUseNu;
        if (m_evo_skill_data != null)
        {
            Avatar.OnAvatarTakeDamage -= OnAvatarTakeDamage;
        }
    }

    void OnAvatarTakeDamage(Avatar avatar, float damage)
    {
        // The gauge gains 2 for each hit with positive damage, whether the hero takes it or an
        // avatar of another team does. Fifty such hits take it from 0 to the cap of 100. At the
        // cap it is marked full, the effect plays, and nothing more is added until a reset.
        if(MyAvatar != null && damage > 0)
        {
            if(avatar.InstID == MyAvatar.InstID || avatar.Team != MyAvatar.Team)
            {
                if(!m_is_nu)
                {
                    m_cur_nu += 2;
                    if(m_cur_nu >= m_max_nu)
                    {
                        m_cur_nu = m_max_nu;
                        m_is_nu = true;
                        PlayEffectNu();
                    }
                }
                // The fill is refreshed even when full, so it shows 1 while the gauge waits to be
                // used.
                if (UISpriteNu != null)
                {
                    UISpriteNu.fillAmount = m_cur_nu / m_max_nu;
                }
            }
        }
    }

    private float m_max_nu = 100;
    protected override void Update()
    {
        base.Update();

        // A missing hero keeps the button disabled. The busy flag locks the button while any skill
        // owned by this hero runs.
        bool cur_enable = MyAvatar != null && MyAvatar.CurMP >= skill_data.Cost && m_cur_cooldown_time <= 0 && !m_is_hero_using_skill;
        if(Enable != cur_enable)
        {
            Enable = cur_enable;
            if(UILabelNums != null)
            {
                UILabelNums.color = Enable ? Color.white : Color.red;
            }

            if (OnBtnEnabled != null)
            {
                OnBtnEnabled(this, Enable);
            }
        }
    }

    private BetterList<GameObject> m_star_list = new BetterList<GameObject>();
    private bool m_is_nu;
    private EffectBase m_effect_nu;

    private void PlayEffectNu()
    {
        if(m_effect_nu != null)
        {
            m_effect_nu.ResetState();
        }
    }

    private void RemoveEffectNu()
    {
        if(m_effect_nu != null)
        {
            m_effect_nu.RemoveEffect();
        }
    }

    public override void DoAction()
    {
        if(BattleManager.Instance.MyPlayMode == BattlePlayMode.Normal)
        {
            base.DoAction();

            // Skills that need a target are not cast here. The battle manager keeps the ID, and
            // TouchScreen later sends the pressed position.
            if (!skill_data.SelectTarget)
            {
                // The evolved skill replaces the base one only with a full gauge and evolved data
                // present. The broadcast then resets every subscribed gauge, this one included.
                if (m_cur_nu >= m_max_nu && m_evo_skill_data != null)
                {
                    DoUseSkill(m_evo_skill_data.ID);
                    if (OnBtnSkillUseNu != null)
                    {
                        OnBtnSkillUseNu(m_evo_skill_data.ID, m_cur_nu);
                    }
                    m_is_nu = false;
                    RemoveEffectNu();
                }
                else
                {
                    DoUseSkill(ID);
                }
            }
            else
            {
                BattleManager.Instance.OnHeroSelectSkill(skill_data.ID);
            }
        }
    }

    void OnOtherBtnSkillUseNu(int skill_id, float nu)
    {
        m_is_nu = false;
        m_cur_nu = 0;
        RemoveEffectNu();
    }

    void DoUseSkill(int skill_id)
    {
        // Cooldown and the click callback follow only a cast the hero accepted.
        if(MyAvatar != null && MyAvatar.CastSkill(skill_id))
        {
            StartCooldown();
            if (OnBtnClicked != null)
            {
                OnBtnClicked(this);
            }
        }
    }

    private bool m_is_hero_using_skill = false;
    public void OnSkillUsed(FightSkill skill)
    {
        // Only skills owned by this button's hero set or clear the busy flag.
        if (skill.Owner == MyAvatar)
        {
            m_is_hero_using_skill = true;
        }
    }

    public void OnSkillFinished(FightSkill skill)
    {
        if (skill.Owner == MyAvatar)
        {
            m_is_hero_using_skill = false;
        }
    }

    protected override void OnHoldPressButton()
    {
        // The skill tip sits 100 units above the button, 20 higher than the fighter card's tip.
        CommonNetwork.Instance.ShowPopTips(skill_data.Info, gameObject, new Vector3(0, 100, 0));
    }

    protected override void OnReleasePressButton()
    {
        CommonNetwork.Instance.ClosePopTips();
    }
}
