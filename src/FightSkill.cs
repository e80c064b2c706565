/*
 * Runs one combat skill through a timed use cycle. Create loads the skill's tuning from the skill
 * database, scales it by the owner's skill grade and Intel, and in battle pre-caches its effect,
 * bullet and buff prefabs. UseSkill, or the chance-gated ActionChangeUseSkill, starts a use once
 * the cooldown has passed, plays the prepare effect and animation, and attaches self buffs. Update
 * then waits ShootDelay, fires BulletCount bullets spaced by BulletDelay and BulletInterval, and
 * ends with FinishUsingSkill. Live bullets are tracked in a list that each bullet's removal
 * callback prunes, and hit, explosion, buff and damage methods are public for other code to call.
 */
using UnityEngine;
using System.Collections.Generic;
using CroodsLibs;
using static CroodsLibs.LocalData;

/// <summary>
/// 战斗技能
/// </summary>
[ExecuteInEditMode]
public class FightSkill : MonoBehaviour
{
    /// <summary>
    /// Static, so it is shared by every skill instance. It is raised by a successful UseSkill, and
    /// listeners get the skill that fired.
    /// </summary>
    public delegate void DgtOnSkillUse(FightSkill skill);
    public static DgtOnSkillUse OnSkillUse;

    /// <summary>
    /// Static and shared like OnSkillUse. It is raised only from FinishUsingSkill when a use cycle
    /// ends.
    /// </summary>
    public delegate void DgtOnSkillFinished(FightSkill skill);
    public static DgtOnSkillFinished OnSkillFinished;

    private float m_cur_use_time;

    /// <summary>
    /// None is idle, Start waits ShootDelay after a use begins, and ShootBullet covers the firing
    /// phase until the cycle finishes.
    /// </summary>
    private enum UseStep
    {
        None, 
        Start, //开始
        ShootBullet, //开枪
        BulletDestroy, //子弹销毁
    }
    private UseStep m_cur_use_step;

    /// <summary>
    /// Sub-phase inside ShootBullet. StartShooting counts down BulletDelay before a bullet leaves,
    /// WaitShooting counts down BulletInterval before the next fire effect, and FinishShooting
    /// holds after a bullet when none remain pending.
    /// </summary>
    private enum ShootingStep
    {
        None, 
        StartShooting, 
        WaitShooting, //等待再次攻击
        FinishShooting, 
    }
    private ShootingStep m_cur_shooting_step;


    [HideInInspector]
    public GameBehaviour Owner; //所有人

    [HideInInspector]
    public Avatar OwnerAvatar; 

    [HideInInspector]
    public Building OwnerBuilding;

    public string FirePointName = string.Empty; //开火点名称

    public string ActionAnimName = string.Empty; //技能施放动画名称

    public GameObject PrefabCameraShake; //摄像机震动

    public AudioClip AudioOnPrepare; //开火前的音效
    public AudioClip AudioOnFire; //开火音效
    public AudioClip AudioOnExplosion;  //爆炸音效
    public AudioClip AudioOnHit; //击中音效

    public GameObject PrefabEffectPrepare; //准备特效
    public GameObject PrefabEffectFire; //施放技能的特效
    public GameObject PrefabEffectBullet; //子弹特效
    public GameObject PrefabEffectExplosion; //爆炸的特效
    public GameObject PrefabEffectHit; //击中的特效
    public GameObject PrefabBullet; //子弹的预设

    /// <summary>
    /// Set by every UseSkill call, even one that fails on cooldown. It is null for
    /// position-targeted uses.
    /// </summary>
    private GameBehaviour m_cur_target; //当前的目标

    /// <summary>
    /// Consecutive auto-use attempts that did not fire. ActionChangeUseSkill forces a use once this
    /// reaches 1 / ActionChance.
    /// </summary>
    private int m_cur_auto_chance_nums; //当前的自动触发概率的次数
    public float BulletSpeed = 200.0f; //子弹飞行速度
    public float FlytDistanceMax = 200.0f; //子弹飞行最大距离
    public float ShootDelay; //施放动画延迟播放
    public float BulletDelay; //子弹延迟发射
    public float CooldownTime; //技能冷却
    public float Power; //威力 百分比
    public float Damage; //伤害 值    

    public float Cost; //消耗值
    public int TargetTypes;  //目标类型
    public int AvatarTypes; //角色类型

    public int[] BuffIDs; //Buff ID列表

    public bool Explosion; //是否爆炸
    public float ExploseRange; //爆炸的范围

    public int AffectNums = 1; //目标可影响的数量
    public float BulletHitPauseTime; //子弹碰撞的停顿时间
    public int AttType; //伤害类型
    public bool IsLightening; //是否激光
    public float Gravity; //子弹的重力
    public float ShootAngle; //发射角度
    public float Lifetime; //技能的生命周期

    [HideInInspector]
    public CroodsLibs.LocalData.SkillData MyData;
    public int SkillID;
    public float ActionChance = 1.0f; //触发概率
    /// <summary>
    /// Snapshot of ActionChance after Create applies grade growth and Intel.
    /// </summary>
    public float DefaultChance = 1.0f; //默认是1.0
    private BetterList<Bullet> m_cur_bullet_list = new BetterList<Bullet>();
    public BetterList<Bullet> CurBulletList
    {
        get { return m_cur_bullet_list; }
    }
    /// <summary>
    /// Aim point for SelectTarget bullets. It is set by UseSkill(Vector2) and reset to zero after
    /// the last bullet of a use.
    /// </summary>
    private Vector2 m_cur_target_pos = Vector2.zero;
    private string m_cur_action_anim_name = string.Empty;

    /// <summary>
    /// Owner attack times Power plus flat Damage. An avatar owner wins over a building, and with
    /// neither only Damage counts. Example: CurAtt 100, Power 1.5, Damage 20 gives 170.
    /// </summary>
    public float TotalDamage
    {
        get
        {
            float value = 0f;
            if (null != OwnerAvatar)
            {
                value = OwnerAvatar.CurAtt * this.Power + this.Damage;
            }
            else if (null != OwnerBuilding)
            {
                value = OwnerBuilding.MyInst.CurAtt * this.Power + this.Damage;
            }
            else
            {
                value = this.Damage;
            }
            return value;
        }
    }


    public GameBehaviour CurTarget
    {
        get { return m_cur_target; }
    }

    /// <summary>
    /// Targets hit during the current use, in order. UseSkill clears it, and lightning hits chain
    /// from its last entry.
    /// </summary>
    private BetterList<GameBehaviour> m_cur_hit_target_list;

    void Awake()
    {
        m_cur_hit_target_list = new BetterList<GameBehaviour>();
    }

    /// <summary>
    /// Calls RemoveBullet on every tracked bullet, then empties the list.
    /// </summary>
    public void ClearBullet()
    {
        if (null != m_cur_bullet_list
            && m_cur_bullet_list.size > 0)
        {
            for (int i = 0; i < m_cur_bullet_list.size; ++i)
            {
                m_cur_bullet_list[i].RemoveBullet();
            }
            m_cur_bullet_list.Clear();
        }
    }

    /// <summary>
    /// Removes any bullets still in flight before the component is destroyed.
    /// </summary>
    void OnDestroy()
    {
        ClearBullet();
        if (null != m_cur_bullet_list 
            && m_cur_bullet_list.size > 0)
        {
            for (int i = 0; i < m_cur_bullet_list.size; ++i)
            {
                m_cur_bullet_list[i].RemoveBullet();
            }
            m_cur_bullet_list.Release();
        }
    }

    /// <summary>
    /// Must run before the skill is used, because MyData, which Update and the firing code read, is
    /// only assigned here. If the ID is not in SkillDB, only owner, ID and use step are set and the
    /// inspector values stay.
    /// </summary>
    public void Create(GameBehaviour owner, int skill_id)
    {
        Owner = owner;
        SkillID = skill_id;
        // Each cast yields null when the owner is not that type, so both can be null for other
        // owners.
        OwnerAvatar = owner as Avatar;
        OwnerBuilding = owner as Building;
        m_cur_use_step = UseStep.None;
        if (LocalDataManager.Instance.DataBank.SkillDB.ContainsKey(SkillID))
        {
            MyData = LocalDataManager.Instance.DataBank.SkillDB[SkillID];
            this.FlytDistanceMax = MyData.FlytDistanceMax;
            this.AffectNums = MyData.AffectNums;
            this.BulletSpeed = MyData.BulletSpeed;
            this.CooldownTime = MyData.CooldownTime;
            this.Cost = MyData.Cost;
            this.Power = MyData.Power;
            this.Damage = MyData.Damage;
            this.Explosion = MyData.Explosion;
            this.ExploseRange = MyData.ExploseRange;
            this.ShootDelay = MyData.ShootDelay;
            this.BulletDelay = MyData.BulletDelay;
            this.AttType = MyData.AttType;
            this.BulletHitPauseTime = MyData.BulletHitPauseTime;
            this.IsLightening = MyData.IsLightening;
            this.Gravity = MyData.Gravity;
            this.ShootAngle = MyData.ShootAngle;
            this.Lifetime = MyData.Lifetime;
            this.ActionChance = MyData.ActionChance;
            this.TargetTypes = MyData.TargetType;
            this.AvatarTypes = MyData.AvatarType;
            this.BuffIDs = MyData.BuffIDs;

            if (null != OwnerAvatar)
            {
                // Grades above 1 grow the base values. Example: grade 3 with Power 1.0 and growth
                // Power 0.1 gives 1.0 * 1.1^2 = 1.21. Damage 20 with growth 5 gives 20 + 5 * 2 =
                // 30.
                int skill_grade = OwnerAvatar.MyInst.GetSkillGrade(SkillID);
                if (skill_grade > 1)
                {
                    SkillGradeGrowthData growth_data = LocalDataManager.Instance.DataBank.GetSkillGradeGrowthData(SkillID);
                    if (null != growth_data)
                    {
                        int grade = (skill_grade - 1);
                        Power = Power * Mathf.Pow((1.0f + growth_data.Power), grade);
                        Damage = Damage + growth_data.Damage * grade;
                        ActionChance = ActionChance + growth_data.ActionChance * grade;
                    }
                }

                // Intel adds linearly to the trigger chance on top of grade growth.
                float intel_att = OwnerAvatar.MyInst.GetAttribValueByType(AttribType.Intel);
                ActionChance = ActionChance + intel_att * CommonManager.Instance.IntelToSkillChance;
            }

            DefaultChance = ActionChance;

            // Caching runs only when a BattleManager exists. Outside battle m_buff_data_list also
            // stays null, so AttatchBuffs then attaches nothing.
            if (null != BattleManager.Instance)
            {
                if (null != PrefabEffectFire)
                {
                    EffectManager.Instance.CacheEffect(PrefabEffectFire, true);
                }
                if (null != PrefabEffectExplosion)
                {
                    EffectManager.Instance.CacheEffect(PrefabEffectExplosion, true);
                }
                if (null != PrefabEffectBullet)
                {
                    EffectManager.Instance.CacheEffect(PrefabEffectBullet, true);
                }
                if (null != PrefabEffectHit)
                {
                    EffectManager.Instance.CacheEffect(PrefabEffectHit, true);
                }
                BulletManager.Instance.CacheBullet(PrefabBullet, WorldManager.Instance.AvatarRoot, true);
                if (null != BuffIDs
                    && BuffIDs.Length > 0)
                {
                    m_buff_data_list = new List<BuffData>();
                    for (int i = 0; i < BuffIDs.Length; ++i)
                    {
                        int cur_buff_id = BuffIDs[i];
                        // IDs of zero or below, and IDs missing from BuffDB, are skipped without
                        // error.
                        if (cur_buff_id > 0
                            && LocalDataManager.Instance.DataBank.BuffDB.ContainsKey(cur_buff_id))
                        {
                            BuffData cur_buff_data = LocalDataManager.Instance.DataBank.BuffDB[cur_buff_id];
                            m_buff_data_list.Add(cur_buff_data);
                            GameObject cur_prefab = (GameObject)ResourceManager.Instance.CacheResourceObject(ResourceManager.ResourceType.Buff, cur_buff_data.PrefabName);
                            BuffManager.Instance.CacheBuff(cur_prefab);
                        }
                    }
                }
            }
        }        
    }

    /// <summary>
    /// Runs only from the Start step and moves straight to ShootBullet, so Update's repeated calls
    /// after ShootDelay start firing once. It drops bullets left from an earlier use and resets the
    /// fired count.
    /// </summary>
    public void CreateBullet()
    {
        if (m_cur_use_step == UseStep.Start)
        {
            m_cur_use_step = UseStep.ShootBullet;
            ClearBullet();
            m_total_fired_bullect_count = 0;
            DoCreateBullet();
        }
    }

    private float m_shoot_bullect_time = 0f;
    private int m_total_fired_bullect_count = 0;
    /// <summary>
    /// Starts one bullet's cycle. It rearms the BulletDelay countdown and plays the fire effect and
    /// sound. The prepare effect is removed only the first time, because the field is nulled after
    /// removal.
    /// </summary>
    private void DoCreateBullet()
    {
        m_cur_shooting_step = ShootingStep.StartShooting;
        m_shoot_bullect_time = this.BulletDelay;
        if (null != m_effect_prepare)
        {
            m_effect_prepare.RemoveEffect();
            m_effect_prepare = null;
        }
        PlayEffectFire(PrefabEffectFire, AudioOnFire);
    }

    /// <summary>
    /// Marks FinishShooting first, and the code below switches to WaitShooting only while more
    /// bullets remain.
    /// </summary>
    private void ShootBulletAfterFire()
    {
        m_cur_shooting_step = ShootingStep.FinishShooting;
        if (null != PrefabBullet
            && null != BattleManager.Instance)
        {
            bool isTarget = true;
            Vector3 targetPos = (Vector3)m_cur_target_pos;
            GameObject effectRoot = null;

            // Non-targeting bullets aim at the owner's position. When the bullet can fly and a
            // ShootPoint exists, they aim at the ShootPoint instead, and isTarget is false.
            if (!MyData.SelectTarget)
            {
                isTarget = false;
                targetPos = Owner.cachedTransform.position;
                if (FlytDistanceMax > 0 && null != Owner.ShootPoint)
                {
                    targetPos = Owner.ShootPoint.transform.position;
                }
                if (MyData.RandomPos)
                {
                    // The seed adds the fired count to the current millisecond, so bullets fired
                    // within the same millisecond still get different offsets. Next(-80, 80)
                    // returns -80 to 79 before dividing by RootScale.
                    System.Random rd = new System.Random(CroodsLibs.CommonManager.Instance.CurDateTime.Millisecond + m_total_fired_bullect_count);
                    float randomValue = rd.Next(-80, 80) / WorldManager.Instance.RootScale;
                    targetPos.y = targetPos.y + randomValue;
                }
            }

            bool isChild = false;
            // Bullets that fly or select a target are parented under the world avatar root.
            // Otherwise they are parented under the owner's own object.
            if (this.FlytDistanceMax > 0
                || MyData.SelectTarget)
            {
                effectRoot = WorldManager.Instance.AvatarRoot;
                isChild = true;
            }
            else
            {
                effectRoot = Owner.gameObject;
            }
            Bullet bullet = BulletManager.Instance.CreateBullet(PrefabBullet, isChild, effectRoot, targetPos, isTarget, this, PrefabEffectBullet, m_cur_target);
            // Lets the bullet drop itself from m_cur_bullet_list when its instance is removed.
            bullet.OnBulletInstRemoved = OnBulletInstRemoved;
            m_cur_bullet_list.Add(bullet);

            m_total_fired_bullect_count++;
            if (null != PrefabCameraShake)
            {
                Common.CreateObject(PrefabCameraShake, gameObject); //创建自己震动
            }

            // The position target is consumed once the last bullet of the same use has been fired.
            if (m_total_fired_bullect_count >= MyData.BulletCount)
            {
                m_cur_target_pos = Vector2.zero;
            }

            // Example with BulletCount 3: fire, wait BulletInterval, DoCreateBullet with
            // BulletDelay, fire, and so on. After the third bullet the step stays FinishShooting.
            if (MyData.BulletCount > 1
                && m_total_fired_bullect_count < MyData.BulletCount)
            {
                m_cur_shooting_step = ShootingStep.WaitShooting;
                m_shoot_bullect_time = MyData.BulletInterval;
            }
        }
    }

    /// <summary>
    /// 子弹实体销毁
    /// </summary>
    private void OnBulletInstRemoved(Bullet bullet)
    {
        if (m_cur_bullet_list.Contains(bullet))
        {
            m_cur_bullet_list.Remove(bullet);
        }
    }

    /// <summary>
    /// Used for both the prepare and the fire effects. The position comes from the named fire
    /// point, else the ShootPoint, else the owner position. Display-only avatars instantiate the
    /// effect directly under the fire point or model root instead of using EffectManager. The clip
    /// plays even when prefab is null.
    /// </summary>
    private EffectBase PlayEffectFire(GameObject prefab, AudioClip audioclip)
    {
        EffectBase creat_obj = null;
        if (null != prefab)
        {
            bool is_only_disp = false;
            if (null != OwnerAvatar
                && OwnerAvatar.OnlyForDisp)
            {
                is_only_disp = true;
            }
            GameObject effect_root = WorldManager.Instance.AvatarRoot;
            Vector3 pos = Owner.cachedTransform.position;
            bool find = false;
            if (FirePointName != string.Empty)
            {
                GameObject fire_point = Owner.FindPointByName(FirePointName);
                if (null != fire_point)
                {
                    pos = fire_point.transform.position;
                    if (is_only_disp)
                    {
                        effect_root = fire_point;
                    }
                    find = true;
                }
            }
            else
            {
                if (null != Owner.ShootPoint)
                {
                    // Outside battle the effect is parented to the ShootPoint, and its position is
                    // never overridden below.
                    if (null != BattleManager.Instance)
                    {
                        pos = Owner.ShootPoint.transform.position;
                    }
                    else
                    {
                        effect_root = Owner.ShootPoint;
                    }
                    find = true;
                }
            }
            if (is_only_disp)
            {
                if (!find)
                {
                    effect_root = OwnerAvatar.ModelRoot;
                }
                GameObject inst = Common.CreateObject(prefab, effect_root);
                creat_obj = inst.GetComponent<EffectBase>();
            }
            else
            {
                creat_obj = EffectManager.Instance.CreateEffect(true, prefab, effect_root);
            }
            
            if (null != BattleManager.Instance)
            {
                creat_obj.cachedTransform.position = pos;
            }
            // The effect is mirrored for team 0 bosses, team 1 heroes, and team 1 warriors whose
            // data ID is strictly between 10000 and 20000. Other avatars get unit scale, and
            // non-avatar owners keep the prefab scale.
            if (null != OwnerAvatar)
            {
                if ((OwnerAvatar.Team == 0 && OwnerAvatar.MyAvatarType == AvatarType.Boss)
                    || (OwnerAvatar.Team == 1 && OwnerAvatar.MyAvatarType == AvatarType.Hero)
                    || (OwnerAvatar.Team == 1 && OwnerAvatar.MyAvatarType == AvatarType.Warrior && OwnerAvatar.MyData.ID > 10000 && OwnerAvatar.MyData.ID < 20000))  //水平翻转
                {
                    creat_obj.transform.localScale = new Vector3(-1f, 1f, 1f);
                }
                else
                {
                    creat_obj.transform.localScale = new Vector3(1f, 1f, 1f);
                }
            }
        }
        Common.PlaySound(audioclip);
        
        return creat_obj;
    }

    /// <summary>
    /// loc_pos is local to the world avatar root. The explosion sound plays only when the prefab
    /// exists.
    /// </summary>
    public void PlayEffectExplosion(Vector3 loc_pos)
    {
        if (null != PrefabEffectExplosion)
        {
            EffectBase creat_obj = EffectManager.Instance.CreateEffect(true, PrefabEffectExplosion, WorldManager.Instance.AvatarRoot);
            creat_obj.cachedTransform.localPosition = loc_pos;
            Common.PlaySound(AudioOnExplosion);
        }
    }

    /// <summary>
    /// For lightning, the bolt starts at the owner's body center (CurPos plus half the BodyRect
    /// height) for the first hit. Later hits start at the previous target's center. Adding the
    /// target after drawing makes the next hit chain from this one.
    /// </summary>
    public void PlayEffectHit(GameBehaviour target)
    {
        if (null != PrefabEffectHit
            && null != target)
        {
            EffectBase creat_obj = EffectManager.Instance.CreateEffect(true, PrefabEffectHit, WorldManager.Instance.AvatarRoot, target.HitPosInWorld, true);
            creat_obj.OnEffectInstDestroy = OnEffectHitRemoved;
            if (IsLightening)
            {
                Vector3 source_loc_pos = Owner.CurPos + new Vector3(0, Owner.BodyRect.y / 2f, 0);
                if (m_cur_hit_target_list.size > 0)
                {
                    GameBehaviour last_target = m_cur_hit_target_list[m_cur_hit_target_list.size - 1];
                    source_loc_pos = last_target.CurPos + new Vector3(0, last_target.BodyRect.y / 2f, 0);
                }
                if (creat_obj is EffectLightening)
                {
                    ((EffectLightening)creat_obj).Create(target.HitPosInWorld, source_loc_pos);
                }
            }
            else
            {
                creat_obj.cachedTransform.localPosition = target.HitPosInWorld;
            }
            m_cur_hit_target_list.Add(target);
            Common.PlaySound(AudioOnHit);
        }
    }

    private void OnEffectHitRemoved()
    {
        
    }

    /// <summary>
    /// Returns early while the battle is paused, so no countdown advances.
    /// </summary>
    void Update()
    {
        if (null != BattleManager.Instance
            && BattleManager.Instance.CurBattleStage == BattleManager.BattleStage.Pause)
        {
            return;
        }
        // Seconds since the last successful UseSkill, which sets m_last_use_time.
        float d_time = Time.time - m_last_use_time;
        if (m_cur_use_step == UseStep.Start)
        {
            if (d_time >= ShootDelay)
            {
                CreateBullet();
            }
        }
        else if (m_cur_use_step == UseStep.ShootBullet)
        {
            if (m_cur_shooting_step == ShootingStep.StartShooting)
            {
                m_shoot_bullect_time -= Time.deltaTime;
                if (m_shoot_bullect_time <= 0)
                {
                    ShootBulletAfterFire();
                }
            }
            else if (m_cur_shooting_step == ShootingStep.WaitShooting)
            {
                m_shoot_bullect_time -= Time.deltaTime;
                if (m_shoot_bullect_time <= 0)
                {
                    DoCreateBullet();
                }
            }

            // Multi-bullet uses end on a fixed total time. Example: ShootDelay 0.5, BulletDelay
            // 0.1, interval 0.2, count 3 gives 0.5 + 0.3 * 3 + 0.05 = 1.45 s after the use.
            if (MyData.BulletCount > 1)
            {
                float total_delay = ShootDelay + (BulletDelay + MyData.BulletInterval) * MyData.BulletCount + 0.05f;
                if (d_time >= total_delay)
                {
                    FinishUsingSkill();
                }
            }
            else
            {
                // A single bullet skill ends once its bullet is fired and its action animation
                // stops. With no animation name it ends as soon as the bullet is fired.
                if (m_cur_shooting_step == ShootingStep.FinishShooting
                    && (string.IsNullOrEmpty(ActionAnimName)
                    || !Owner.IsAnimationPlaying(ActionAnimName)))
                {
                    FinishUsingSkill();
                }
            }
        }
    }

    /// <summary>
    /// Cooldown runs from the start of the last use. Because m_last_use_time starts at 0, the first
    /// use opens once Time.time reaches CooldownTime.
    /// </summary>
    public bool CanUse
    {
        get
        {
            bool res = false;
            if (Time.time - m_last_use_time >= CooldownTime)
            {
                res = true;
            }

            return res;
        }
    }

    /// <summary>
    /// 结束技能释放
    /// </summary>
    private void FinishUsingSkill()
    {
        m_cur_use_step = UseStep.None;
        StopFireAnimation();
        if (null != OnSkillFinished)
        {
            OnSkillFinished(this);
        }
    }

    /// <summary>
    /// 自动技能概率
    /// </summary>
    public bool ActionChangeUseSkill()
    {
        bool res = false;
        if (null != OwnerAvatar
            && OwnerAvatar.MyAvatarType == AvatarType.Warrior
            && MyData.MyType == SkillType.External
            && MyData.TargetType == 2
            && OwnerAvatar.CurTarget is Building)
        {
            return res;
        }

        if (m_cur_auto_chance_nums >= 1.0f / ActionChance)
        {
            res = UseSkill(Owner.CurTarget);
        }
        else
        {
            float random_value = 1.0f;
            if (null != BattleManager.Instance)
            {
                // Seeding from SkillUsedCount makes the roll the same for a given count. Outside
                // battle random_value stays 1.0, so only a chance of at least 1 succeeds.
                UnityEngine.Random.seed = BattleManager.Instance.SkillUsedCount;
                random_value = UnityEngine.Random.value;
            }
            if (ActionChance >= random_value)
            {
                res = UseSkill(Owner.CurTarget);
            }
        }
        if (res)
        {
            m_cur_auto_chance_nums = 0;
        }
        else
        {
            m_cur_auto_chance_nums = m_cur_auto_chance_nums + 1;
        }

        return res;
    }

    /// <summary>
    /// The GameBehaviour overload zeroes m_cur_target_pos, so the position must be stored after it
    /// succeeds.
    /// </summary>
    public bool UseSkill(Vector2 pos)
    {
        bool res = UseSkill((GameBehaviour)null);
        if (res)
        {
            m_cur_target_pos = pos;
        }
        return res;
    }

    /// <summary>
    /// 使用技能
    /// </summary>
    public bool UseSkill(GameBehaviour target)
    {
        bool res = false;
        m_cur_target = target;
        if (CanUse)
        {
            m_cur_use_step = UseStep.Start;
            m_effect_prepare = PlayEffectFire(PrefabEffectPrepare, AudioOnPrepare);
            m_cur_target_pos = Vector2.zero;
            m_cur_hit_target_list.Clear();
            if (null != BattleManager.Instance)
            {
                BattleManager.Instance.SkillUsedCount++;
            }
            m_last_use_time = Time.time;
            PlayFireAnimation();
            if (null != BattleManager.Instance)
            {
                AttatchBuffs(Owner, true);
            }

            if (null != OnSkillUse)
            {
                OnSkillUse(this);
            }
            res = true;
        }

        return res;
    }

    private EffectBase m_effect_prepare;

    /// <summary>
    /// Prefers an "&lt;anim&gt;Building" clip when the target is a Building and the owner has it.
    /// The chosen name is remembered so StopFireAnimation checks the clip that actually played.
    /// </summary>
    private void PlayFireAnimation()
    {
        if (!string.IsNullOrEmpty(ActionAnimName))
        {
            m_cur_action_anim_name = ActionAnimName;
            if (m_cur_target is Building
                && Owner.HasAnimationClip(m_cur_action_anim_name + "Building"))
            {
                m_cur_action_anim_name = m_cur_action_anim_name + "Building";
            }
            Owner.PlayAnimation(m_cur_action_anim_name);
        }
    }

    private void StopFireAnimation()
    {
        if (!string.IsNullOrEmpty(m_cur_action_anim_name)
            && Owner.IsAnimClipLooping(m_cur_action_anim_name)
            && Owner.IsAnimationPlaying(m_cur_action_anim_name))
        {
            Owner.PlayAnimation("Idle");
        }
    }

    private float m_last_use_time;
    private List<BuffData> m_buff_data_list;
    /// <summary>
    /// Skips null or dead targets. The target counts as MySelf when self is set, otherwise as
    /// Friend or Enemy by team. A buff attaches only when both the target-type bit and the
    /// avatar-type bit are contained in its masks: a value of 2 matches a mask of 3 (2 &amp; 3 = 2)
    /// but not 1. The buff sound plays once if any buff attached.
    /// </summary>
    public void AttatchBuffs(GameBehaviour target, bool self)
    {
        if (null == target || target.CurHP <= 0f)
        {
            return;
        }
        TargetType cur_target_type = target.Team == Owner.Team ? TargetType.Friend : TargetType.Enemy;
        if (self)
        {
            cur_target_type = TargetType.MySelf;
        }
        int target_value = (int)cur_target_type;
        int avatar_type = (int)target.MyAvatarType;
        bool is_attach = false;

        if (null != m_buff_data_list)
        {
            for (int i = 0; i < m_buff_data_list.Count; ++i)
            {
                BuffData cur_buff_data = m_buff_data_list[i];
                if ((target_value & cur_buff_data.TargetType) == target_value
                    && (avatar_type & cur_buff_data.AvatarType) == avatar_type)
                {
                    target.AddBuff(cur_buff_data, this, cur_target_type);
                    is_attach = true;
                }
            }
        }
        if (is_attach && null != AudioClipOnBuff)
        {
            Common.PlaySound(AudioClipOnBuff);
        }
    }

    public AudioClip AudioClipOnBuff; //buff音效

    /// <summary>
    /// TotalDamage is computed at call time, so it uses the owner's attack as it is when the hit
    /// lands. NoDamage skills deal nothing here.
    /// </summary>
    public void DamageTarget(GameBehaviour target)
    {
        if (!MyData.NoDamage)
        {
            target.TakeDamage(TotalDamage, this.AttType, Owner);
        }
    }
}
