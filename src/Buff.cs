/*
 * Applies a timed stat effect described by a BuffData record to a GameBehaviour target. Create
 * binds the data, the owning skill and the target, and works out damage, duration, power and the
 * attach point for effects. Update then advances time while the battle is not paused. It calls
 * DoBuff once every AffectTick until AffectNums applications have run (0 means no limit), and
 * calls ReleaseBuff when a positive duration runs out. DoBuff adds stat gains and shows float
 * text; on release, ReleaseBuffAffects takes the gains off again, once per counted application.
 * Teardown moves to the Destroy step, raises OnBuffDestroy, then raises the static OnBuffRemove,
 * either at once or after the removal effect finishes.
 */
using UnityEngine;
using CroodsLibs;
using static CroodsLibs.LocalData;
using System.Collections.Generic;
using System.Text;

public class Buff : MonoBehaviour
{
    /// <summary>
    /// None until the first DoBuff, Affected after it, Destroy once released. Update, ResetBuff,
    /// ReleaseBuff and OnDestroy all check for Destroy so that released buffs do no further work.
    /// </summary>
    public enum BuffStep
    {
        None,
        Affected,
        Destroy,
    };
       
    public delegate void DgtOnBuffDestroy(Buff buff);
    /// <summary>
    /// Raised by ReleaseBuff, or by OnDestroy if the buff was never released. ReleaseBuff sets the
    /// Destroy step before raising it, so a later OnDestroy does not raise it a second time.
    /// </summary>
    public DgtOnBuffDestroy OnBuffDestroy;
    public delegate void DgtOnBuffRemove(Buff buff);
    /// <summary>
    /// Raised only by DestroyBuff. Because the field is static, one handler list serves every buff.
    /// </summary>
    public static DgtOnBuffRemove OnBuffRemove;

    /// <summary>
    /// Awake uses this in place of PrefabEffectBuff when TargetBuilding is already set.
    /// </summary>
    public EffectBase PrefabEffectOnBuilding;
    public GameObject PrefabEffectBuff;
    public EffectBase PrefabEffectOnRemove;
    /// <summary>
    /// Empty skips the search. "Bip" or "bip" selects the target's model root. Any other value
    /// picks the first mesh renderer whose name contains it.
    /// </summary>
    public string EffectPointName = string.Empty;
    public EffectBase PrefabEffectCountdown;
    public EffectBase PrefabEffectSky;

    [HideInInspector]
    public GameObject EffectPoint;
    protected EffectBase m_cur_effect;
    private EffectBase m_cur_effect_remove;

    /// <summary>
    /// Ids of further buffs whose prefabs Awake loads and caches ahead of time; they are not
    /// applied here.
    /// </summary>
    public List<int> OwnerBuffList;
    public List<int> TargetBuffList;

    [HideInInspector]
    public GameBehaviour TargetBehavior;
    [HideInInspector]
    public Avatar TargetAvatar;    
    [HideInInspector]
    public Building TargetBuilding;
    [HideInInspector]
    public FightSkill OwnerSkill;
    [HideInInspector]
    public BuffData MyData;

    /// <summary>
    /// Snapshot of the target's HP taken at the first application of a MaxHP buff; release restores
    /// max HP from it and caps current HP at it.
    /// </summary>
    private float m_org_maxhp;
    private float m_org_curhp;
    protected float m_cur_time = 0.0f;
    protected float m_last_affect_time = 0.0f;
    /// <summary>
    /// Counts only the applications that passed CanAffectBuff, because ReleaseBuffAffects reverses
    /// exactly this many.
    /// </summary>
    protected int m_total_affect_times = 0;

    /// <summary>
    /// Stays 1 without an owning skill; otherwise Create copies the skill's Power, which scales
    /// every stat gain.
    /// </summary>
    protected float m_power = 1.0f;
    protected float m_damage = 0.0f;
    /// <summary>
    /// A value of zero or less means the buff never expires on its own and must be ended through
    /// DoReleaseBuff.
    /// </summary>
    protected float m_duration = 0.0f;
    protected BuffStep m_cur_buff_step = BuffStep.None;
    [HideInInspector]
    public string PrefabName;

    protected GameObject m_prefab_effect;
    private EffectBase m_cur_effect_countdown;

    protected bool m_is_affected;
    private EffectBase m_cur_sky_effect;

    public BuffStep CurBuffStep
    {
        get
        {
            return m_cur_buff_step;
        }
    }

    protected virtual void Awake()
    {
        PrefabName = gameObject.name;

        m_prefab_effect = PrefabEffectBuff;
        // Create assigns TargetBuilding, so the building effect is chosen here only if the field
        // already holds a building when Awake runs.
        if (TargetBuilding != null && PrefabEffectOnBuilding != null)
        {
            m_prefab_effect = PrefabEffectOnBuilding.gameObject;
        }

        if (m_cur_effect == null && m_prefab_effect != null)
        {
            m_cur_effect = EffectManager.Instance.CacheEffect(m_prefab_effect, gameObject, false);
        }

        if (PrefabEffectOnRemove != null && m_cur_effect_remove == null)
        {
            m_cur_effect_remove = EffectManager.Instance.CacheEffect(PrefabEffectOnRemove.gameObject, gameObject, false);
        }

        CacheChildBuffList(OwnerBuffList);
        CacheChildBuffList(TargetBuffList);
    }

    /// <summary>
    /// For each id in the list, only positive ids found in BuffDB are used: their prefab is loaded
    /// and cached in the buff pool. Unknown ids are skipped, and a null or empty list does nothing.
    /// </summary>
    private void CacheChildBuffList(List<int> buff_list)
    {
        if (buff_list != null && buff_list.Count > 0)
        {
            for (int i = 0; i < buff_list.Count; ++i)
            {
                int owner_buff_id = buff_list[i];
                if (owner_buff_id > 0 && LocalDataManager.Instance.DataBank.BuffDB.ContainsKey(owner_buff_id))
                {
                    BuffData bdata = LocalDataManager.Instance.DataBank.BuffDB[owner_buff_id];
                    GameObject buff_prefb = (GameObject)ResourceManager.Instance.CacheResourceObject(ResourceManager.ResourceType.Buff, bdata.PrefabName);
                    BuffManager.Instance.CacheBuff(buff_prefb);
                }
            }
        }
    }

    /// <summary>
    /// Must run before the first Update, because Update reads MyData. The target is dereferenced
    /// right away, so it must not be null. Reusing a pooled buff relies on the counters being reset
    /// here.
    /// </summary>
    public void Create(BuffData bdata, FightSkill owner_skill, GameBehaviour target)
    {
        m_cur_buff_step = BuffStep.None;
        MyData = bdata;
        OwnerSkill = owner_skill;
        TargetBehavior = target;
        TargetBehavior.TotalBuffCount++;
        TargetAvatar = TargetBehavior as Avatar;
        TargetBuilding = TargetBehavior as Building;       
        m_total_affect_times = 0;
        m_last_affect_time = 0;
        m_duration = MyData.Duration;

        if (OwnerSkill != null)
        {                    
            // Damage per tick is the skill's total damage scaled by the buff's Power, plus a flat
            // amount: TotalDamage 100, Power 0.5 and Damage 10 give 60.
            m_damage = OwnerSkill.TotalDamage * MyData.Power + MyData.Damage;

            // Falls back to the skill's duration only when the buff's own is not positive.
            if (MyData.Duration <= 0 && OwnerSkill.MyData.Duration > 0)
            {
                m_duration = OwnerSkill.MyData.Duration;
            }

            m_power = OwnerSkill.Power;
        }

        if (TargetBehavior != null && TargetBehavior.CurMeshRenders != null && EffectPointName != string.Empty)
        {
            if (EffectPointName == "Bip" || EffectPointName == "bip")
            {
                EffectPoint = TargetBehavior.GetModelRoot();
            }
            else
            {
                for (int i = 0; i < TargetBehavior.CurMeshRenders.Length; ++i)
                {
                    MeshRenderer rdr = TargetBehavior.CurMeshRenders[i];
                    // The first renderer whose name contains the text wins, even if later names
                    // match better.
                    if (rdr.name.Contains(EffectPointName))
                    {
                        EffectPoint = rdr.gameObject;
                        break;
                    }
                }
            }
        }
    }

    protected virtual void Start()
    {
        m_cur_time = 0;
    }

    /// <summary>
    /// Restarts the countdown but keeps the application count and tick timer. If the buff has
    /// already applied, its visual effect is replayed; PlayEffectBuff ignores that while the effect
    /// is still enabled.
    /// </summary>
    public void ResetBuff()
    {
        if(m_cur_buff_step != BuffStep.Destroy)
        {
            m_cur_time = 0;

            if(m_cur_buff_step == BuffStep.Affected && m_is_affected)
            {
                PlayEffectBuff();
            }
        }
    }

    protected virtual void Update()
    {
        if (m_cur_buff_step == BuffStep.Destroy)
        {
            return;
        }

        if (BattleManager.Instance != null && BattleManager.Instance.CurBattleStage == BattleManager.BattleStage.Pause)
        {
            return;
        }

        m_cur_time += Time.deltaTime;

        // With AffectNums 3 and AffectTick 1, ticks land near 1 s, 2 s and 3 s, and the first one
        // waits a full tick. An AffectTick of 0 fires on every frame. A tick refused by
        // CanAffectBuff does not count, so it is tried again.
        if (MyData.AffectNums == 0 || m_total_affect_times < MyData.AffectNums)
        {
            m_last_affect_time += Time.deltaTime;
            if (m_last_affect_time >= MyData.AffectTick)
            {
                DoBuff();
                m_last_affect_time = 0;
            }
        }

        if (m_cur_buff_step == BuffStep.Affected)
        {
            UpdateBuffState();
        }

        // Clamped so the countdown display never shows a negative time.
        float rest_time = m_duration - m_cur_time;
        if (rest_time < 0)
        {
            rest_time = 0;
        }

        UpdateCoundownEffect(rest_time);

        // An expired buff with a positive duration is released once; buffs with no duration stay
        // until released from outside.
        if (m_duration > 0 && rest_time <= 0)
        {            
            if(m_cur_buff_step != BuffStep.Destroy)
            {
                ReleaseBuff();
            }

            return;
        }
            
    }

    /// <summary>
    /// The countdown effect is created on first use and parented to the target. Avatars get it at
    /// (0, body height); other targets get it at (half body width, 400).
    /// </summary>
    private void UpdateCoundownEffect(float time)
    {
        if (PrefabEffectCountdown != null)
        {
            if (m_cur_effect_countdown == null)
            {
                m_cur_effect_countdown = EffectManager.Instance.CreateEffect(true, PrefabEffectCountdown.gameObject, TargetBehavior.gameObject);
                float x = TargetBehavior.BodyRect.x / 2;
                float y = 400;

                if (TargetBehavior is Avatar)
                {
                    x = 0;
                    y = TargetBehavior.BodyRect.y;
                }

                m_cur_effect_countdown.transform.localPosition = new Vector3(x, y, 0);
            }
            if (m_cur_effect_countdown != null)
            {
                m_cur_effect_countdown.UpdateNums(time);
            }
        }
    }

    protected virtual void UpdateBuffState()
    {

    }

    /// <summary>
    /// Sets the Affected step even when the target refuses the buff. Most gains are the target's
    /// base stat times the data factor times power; Defs[0] is a flat amount times power. Each
    /// positive gain adds a tip line, and GetPopupText is the fallback when there are none.
    /// </summary>
    protected virtual void DoBuff()
    {
        m_cur_buff_step = BuffStep.Affected;

        if (TargetBehavior.CanAffectBuff())
        {
            List<string> show_texts = null;
            if (MyData.ShowTips)
            {
                show_texts = new List<string>();
            }

            if (m_damage > 0 && OwnerSkill != null)
            {
                TargetBehavior.TakeDamage(m_damage, OwnerSkill.AttType, OwnerSkill.Owner);
            }

            if (MyData.HPS > 0)
            {
                // HPS is treated as a per-second rate: HPS 10, power 1 and AffectTick 0.5 heal 5
                // per tick, which is 10 per second.
                float value = MyData.HPS * m_power;
                if (MyData.AffectTick > 0)
                {
                    value = value * MyData.AffectTick;
                }
                TargetBehavior.Heal(value);

                if (MyData.ShowTips)
                {
                    StringBuilder sb = new StringBuilder(Localization.Get("HP"));
                    sb.Append("+");
                    sb.Append(Mathf.CeilToInt(value));
                    show_texts.Add(sb.ToString());
                }
            }

            if (MyData.MaxHP > 0)
            {
                // The snapshot is taken only on the first application, so every later gain is also
                // based on the original max HP and not on the raised one.
                if (m_total_affect_times == 0)
                {
                    m_org_maxhp = TargetBehavior.MaxHP;
                    m_org_curhp = TargetBehavior.CurHP;
                }
                // The gain is the saved max HP times MaxHP times power, so a MaxHP of 0.2 at
                // power 1 on 100 max HP adds 20. CurHP rises by the same amount.
                float value = m_org_maxhp * MyData.MaxHP * m_power;
                TargetBehavior.MaxHP += value;
                TargetBehavior.CurHP += value;
                if (MyData.ShowTips)
                {
                    StringBuilder sb = new StringBuilder(Localization.Get("MaxHp"));
                    sb.Append("+");
                    sb.Append(Mathf.CeilToInt(value));
                    show_texts.Add(sb.ToString());
                }
            }

            if (TargetAvatar != null)
            {
                if (MyData.HPRecover > 0)
                {
                    float value = TargetAvatar.HPRecover * MyData.HPRecover * m_power;
                    TargetAvatar.CurHPRecover += value;
                    if (MyData.ShowTips)
                    {
                        StringBuilder sb = new StringBuilder(Localization.Get("HPRecover"));
                        sb.Append("+");
                        sb.Append(Mathf.CeilToInt(value));
                        show_texts.Add(sb.ToString());
                    }
                }
                if (MyData.MP > 0)
                {
                    float value = TargetAvatar.MP * MyData.MP * m_power;
                    TargetAvatar.MaxMP += value;
                    TargetAvatar.CurMP += value;
                    if (MyData.ShowTips)
                    {
                        StringBuilder sb = new StringBuilder(Localization.Get("MP"));
                        sb.Append("+");
                        sb.Append(Mathf.CeilToInt(value));
                        show_texts.Add(sb.ToString());
                    }
                }
                if (MyData.MPRecover > 0)
                {
                    float value = TargetAvatar.MPRecover * MyData.MPRecover * m_power;
                    TargetAvatar.CurMPRecover += value;
                    if (MyData.ShowTips)
                    {
                        StringBuilder sb = new StringBuilder(Localization.Get("MPRecover"));
                        sb.Append("+");
                        sb.Append(Mathf.CeilToInt(value));
                        show_texts.Add(sb.ToString());
                    }
                }

                if (MyData.Att != 0)
                {
                    float value = TargetAvatar.Att * MyData.Att * m_power;
                    TargetAvatar.CurAtt += value;
                    if (MyData.ShowTips)
                    {
                        StringBuilder sb = new StringBuilder(Localization.Get("ATK"));
                        sb.Append("+");
                        sb.Append(Mathf.CeilToInt(value));
                        show_texts.Add(sb.ToString());
                    }
                }

                if (MyData.Defs[0] != 0)
                {
                    float value = MyData.Defs[0] * m_power;
                    TargetAvatar.CurDefs[0] += value;
                    if (MyData.ShowTips)
                    {
                        StringBuilder sb = new StringBuilder(Localization.Get("DEF"));
                        sb.Append("+");
                        sb.Append(Mathf.CeilToInt(value));
                        show_texts.Add(sb.ToString());
                    }
                }

                if (MyData.MoveSpeed != 0)
                {
                    float value = TargetAvatar.MoveSpeed * MyData.MoveSpeed * m_power;
                    TargetAvatar.CurMoveSpeed += value;
                    if (MyData.ShowTips)
                    {
                        StringBuilder sb = new StringBuilder(Localization.Get("MoveSpeed"));
                        sb.Append("+");
                        sb.Append(Mathf.CeilToInt(value));
                        show_texts.Add(sb.ToString());
                    }
                }
                if (MyData.AttSpeed != 0)
                {
                    float value = TargetAvatar.AttSpeed * MyData.AttSpeed * m_power;
                    TargetAvatar.CurAttSpeed += value;
                    if (MyData.ShowTips)
                    {
                        StringBuilder sb = new StringBuilder(Localization.Get("AttSpeed"));
                        sb.Append("+");
                        sb.Append(Mathf.CeilToInt(value));
                        show_texts.Add(sb.ToString());
                    }
                }
            }

            // show_texts is non-null here because it was created under this same ShowTips check.
            if (MyData.ShowTips)
            {
                if (show_texts.Count == 0)
                {
                    show_texts.Add(GetPopupText());
                }
                CreateFloatText(show_texts);
            }

            // The visual effect plays and the counter rises only after every stat change has been
            // applied.
            AffectBuff();
            m_total_affect_times++;
        }
    }

    /// <summary>
    /// Texts appear only while the battle stage is Start and both skill and target exist. They are
    /// green when the skill's owner shares the target's team and red otherwise, and all of them
    /// spawn at 80% of body height.
    /// </summary>
    private void CreateFloatText(List<string> txt_list)
    {
        if (BattleManager.Instance != null && BattleManager.Instance.CurBattleStage == BattleManager.BattleStage.Start
                && OwnerSkill != null && TargetBehavior != null)
        {
            for (int i = 0; i < txt_list.Count; ++i)
            {
                Color txt_color = OwnerSkill.Owner.Team == TargetBehavior.Team ? Color.green : new Color(1, 0.2f, 0.2f, 1f);
                Vector3 txt_pos = new Vector3(0, TargetBehavior.BodyRect.y * 0.8f, 0);
                Common.Instance.CreateFloatUpTextBig(TargetBehavior, txt_pos, txt_color, txt_list[i], 0);
            }
        }
    }

    protected virtual string GetPopupText()
    {       
        return MyData.Name;
    }

    /// <summary>
    /// The effect plays only on a living target. A sky effect is created on every application, and
    /// only the latest one is kept in m_cur_sky_effect.
    /// </summary>
    protected virtual void AffectBuff()
    {
        m_is_affected = true;
        
        if(TargetBehavior.CurHP > 0)
        {
            PlayEffectBuff();
        }

        if (PrefabEffectSky != null)
        {
            m_cur_sky_effect = WorldManager.Instance.CreateSkyEffect(PrefabEffectSky);
        }
    }

    /// <summary>
    /// The Destroy step is set first so that a second call does nothing. Then effects are cleared,
    /// stats reversed and OnBuffDestroy raised. The final removal waits for the removal effect's
    /// OnEffectInstDestroy if there is one; otherwise DestroyBuff runs at once.
    /// </summary>
    protected virtual void ReleaseBuff()
    {
        m_is_affected = false;

        if (m_cur_buff_step != BuffStep.Destroy)
        {
            m_cur_buff_step = BuffStep.Destroy;            

            if (m_cur_sky_effect != null)
            {
                WorldManager.Instance.DestroySkyEffect();
            }

            ClearAllEffects();

            ReleaseBuffAffects();

            if (OnBuffDestroy != null)
            {
                OnBuffDestroy(this);
            }

            if (m_cur_effect_remove != null)
            {
                m_cur_effect_remove.ResetState();
                m_cur_effect_remove.OnEffectInstDestroy = OnEffectOnRemoveDestroied;
            }
            else
            {
                DestroyBuff();
            }
        }
    }

    /// <summary>
    /// Priority is the named EffectPoint, then the target's model root, then the buff's own object
    /// when there is no target.
    /// </summary>
    protected GameObject GetEffectRoot()
    {
        GameObject ret = gameObject;
        if (TargetBehavior != null)
        {
            ret = TargetBehavior.GetModelRoot();
            if (EffectPoint != null)
            {
                ret = EffectPoint;
            }
        }

        return ret;
    }

    /// <summary>
    /// Skipped while the effect is enabled, so repeated ticks do not restart it. It is re-parented
    /// to the root and given the prefab's local offset.
    /// </summary>
    protected virtual void PlayEffectBuff()
    {
        if (m_cur_effect != null && !m_cur_effect.IsEnable)
        {
            GameObject root = GetEffectRoot();            
            m_cur_effect.ResetState();
            m_cur_effect.cachedTransform.parent = root.transform;
            m_cur_effect.cachedTransform.localScale = Vector3.one;
            m_cur_effect.cachedTransform.localPosition = m_prefab_effect.transform.localPosition;
        }
    }

    private void ClearAllEffects()
    {
        // Effects with a positive Duration are left to end by themselves.
        if (m_cur_effect != null && m_cur_effect.Duration <= 0)
        {
            m_cur_effect.RemoveEffect();
        }

        if (m_cur_effect_countdown != null)
        {
            m_cur_effect_countdown.RemoveEffect();
        }
    }

    /// <summary>
    /// Each pass takes off one application's gain, computed from the target's current base stats.
    /// Example: Att 0.1, power 1, base Att 50 and three applications add 15 to CurAtt and remove 15
    /// here. MaxHP is reset to the snapshot instead of subtracted.
    /// </summary>
    private void ReleaseBuffAffects()
    {
        //Reverse Buffs
        for (int i = 0; i < m_total_affect_times; ++i)
        {
            if (MyData.MaxHP > 0)
            {
                TargetBehavior.MaxHP = m_org_maxhp;
                if (TargetBehavior.CurHP > m_org_curhp)
                {
                    TargetBehavior.CurHP = m_org_curhp;
                }
            }

            if (TargetAvatar != null)
            {
                if (MyData.HPRecover > 0)
                {
                    TargetAvatar.CurHPRecover -= TargetAvatar.HPRecover * MyData.HPRecover * m_power;
                }
                if (MyData.MP > 0)
                {
                    TargetAvatar.MaxMP -= TargetAvatar.MP * MyData.MP * m_power;
                    if (TargetAvatar.CurMP > TargetAvatar.MaxMP)
                    {
                        TargetAvatar.CurMP = TargetAvatar.MaxMP;
                    }
                }   
                if (MyData.MPRecover > 0)
                {
                    TargetAvatar.CurMPRecover -= TargetAvatar.MPRecover * MyData.MPRecover * m_power;
                }
                if (MyData.Att != 0)
                {
                    TargetAvatar.CurAtt -= TargetAvatar.Att * MyData.Att * m_power;
                }
                // Only Defs[0] is reversed here, matching DoBuff, which only adds Defs[0].
                if (MyData.Defs[0] != 0)
                {
                    TargetAvatar.CurDefs[0] -= MyData.Defs[0] * m_power;
                }
                if (MyData.MoveSpeed != 0)
                {
                    TargetAvatar.CurMoveSpeed -= TargetAvatar.MoveSpeed * MyData.MoveSpeed * m_power;
                }
                if (MyData.AttSpeed != 0)
                {
                    TargetAvatar.CurAttSpeed -= TargetAvatar.AttSpeed * MyData.AttSpeed * m_power;
                }
            }
        }
    }

    private void OnEffectOnRemoveDestroied()
    {
        DestroyBuff();
    }

    /// <summary>
    /// Ends the buff from outside. It removes the main effect whatever its Duration, whereas
    /// ClearAllEffects only removes effects with no duration.
    /// </summary>
    public void DoReleaseBuff()
    {
        if(m_cur_effect != null)
        {
            m_cur_effect.RemoveEffect();            
        }

        ReleaseBuff();
    }

    /// <summary>
    /// Only raises the static OnBuffRemove; the GameObject is not destroyed here.
    /// </summary>
    public void DestroyBuff()
    {
        if (OnBuffRemove != null)
        {
            OnBuffRemove(this);
        }
    }

    /// <summary>
    /// Runs when the object is destroyed without a release. Effects are cleared and OnBuffDestroy
    /// is raised, but stat gains are not reversed on this path.
    /// </summary>
    protected virtual void OnDestroy()
    {
        if(m_cur_buff_step != BuffStep.Destroy)
        {
            ClearAllEffects();

            if (OnBuffDestroy != null)
            {
                OnBuffDestroy(this);
            }
        }
    }
    
}
