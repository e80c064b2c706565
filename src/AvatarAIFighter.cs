/*
 * Battle AI for fighting avatars, run by Update during the battle Start stage. Roughly every 0.1
 * seconds it counts down the waiting time or removes off-map avatars, keeps runaways walking, and
 * otherwise runs UpdateBattleStatus. That method first guards within SearchRange until something
 * blocks it, then advances, picking a block target within ShootDistance. It either walks to a
 * building until ArrivedTarget is called, or sets an attack target and switches between
 * AutoAttack, Idle and walking forward. Death and building-destroyed events clear the stale
 * targets.
 */
using UnityEngine;
using System.Collections.Generic;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class AvatarAIFighter : AvatarAI
{
    /// <summary>
    /// While positive, each tick subtracts the elapsed tick time instead of running the off-map
    /// removal check; the battle logic still runs.
    /// </summary>
    private float m_cur_waiting_time;
    /// <summary>
    /// Accumulates deltaTime and is zeroed after each tick body, so the body runs about once per
    /// 0.1s; protected so AvatarAIHero reuses it with its own 0.5s period.
    /// </summary>
    protected float m_cur_tick_time;
    /// <summary>
    /// False means guard mode, which only scans SearchRange and never walks forward; true means
    /// advancing, which scans ShootDistance and calls MoveForward when nothing blocks.
    /// </summary>
    private bool m_always_go;
    /// <summary>
    /// Cleared by ResetState, so Initialize reads the Owner's ranges again on the next
    /// UpdateBattleStatus after a reset.
    /// </summary>
    private bool m_initialized;

    private float m_attack_distance;
    /// <summary>
    /// Shoot distance plus 30, e.g. ShootDistance 200 gives 230.
    /// </summary>
    private float m_extend_distance;

    /// <summary>
    /// Buildings that FindBuildingTargetToAttack skips; ResetState replaces it with an empty list,
    /// so ignores last only until the next enable.
    /// </summary>
    private BetterList<GameBehaviour> m_cur_ignore_list;
    
    /// <summary>
    /// Target that the owner was last put into AutoAttack against; when the attack target changes,
    /// the owner is removed from this target's AttakerList.
    /// </summary>
    private GameBehaviour m_last_attack_target;
    private GameBehaviour m_cur_block_target;
    private GameBehaviour m_cur_attack_target;

    /// <summary>
    /// Non-null while walking toward a building; UpdateBattleStatus does nothing until
    /// ArrivedTarget or OnBuidDestroied clears it.
    /// </summary>
    private GameBehaviour m_moving_to_building;
    

    public float CurWaitingTime
    {
        get { return m_cur_waiting_time; }
        set { m_cur_waiting_time = value; }
    }

    protected override void Awake()
    {
        base.Awake();

        // Static events fire for every avatar and building, so each handler filters for its own
        // targets; the matching unsubscribe in OnDestroy stops callbacks to a destroyed component.
        Avatar.OnAvatarDeath += OnAvatarDeath;
        Building.OnBuidDestroied += OnBuidDestroied;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        Avatar.OnAvatarDeath -= OnAvatarDeath;
        Building.OnBuidDestroied -= OnBuidDestroied;
    }

    /// <summary>
    /// Targets are not cleared here; that happens lazily in Initialize, because m_initialized is
    /// set back to false.
    /// </summary>
    public override void ResetState()
    {
        base.ResetState();

        m_initialized = false;
        m_always_go = false;

        m_cur_tick_time = 0;
        m_cur_waiting_time = 0;

        m_cur_ignore_list = new BetterList<GameBehaviour>();
    }

    private void Initialize()
    {
        if (!m_initialized)
        {
            m_initialized = true;

            // A SearchRange of zero or less skips the guard phase, so the avatar advances at once.
            m_always_go = Owner.SearchRange <= 0;

            m_attack_distance = Owner.ShootDistance;
            m_extend_distance = Owner.ShootDistance + 30;

            m_moving_to_building = null;
            m_cur_block_target = null;
            m_cur_attack_target = null;
        }
    }

    protected virtual void Update()
    {
        if (Owner == null || Owner.CurLiveStateMachine == null || BattleManager.Instance == null 
            || BattleManager.Instance.CurBattleStage != BattleManager.BattleStage.Start)
        {
            return;
        }

        m_cur_tick_time += Time.deltaTime;

        // At 60 fps (deltaTime about 0.0167) the body runs on the 7th frame, at about 0.117s, and
        // the whole accumulated time is taken off the waiting time.
        if (m_cur_tick_time > 0.1f)
        {
            if (CurWaitingTime > 0)
            {
                CurWaitingTime -= m_cur_tick_time;
            }
            else if (BattleManager.Instance != null && Owner != BattleManager.Instance.MyHero)
            {
                if ((Owner.Team == 1 && Owner.CurPos.x < (WorldManager.Instance.MarginLeft - 1500)) 
                    || (Owner.Team == 0 && Owner.CurPos.x > (WorldManager.Instance.MarginRight + 1500)))
                {
                    Owner.RemoveAvatar();
                }
            }
            
            // A running-away avatar skips the battle logic and is only kept in WalkState.
            if (Owner.CurLiveStateMachine.CurState is RunAwayState)
            {
                if (!(Owner.CurActStateMachine.CurState is WalkState))
                {
                    Owner.CurActStateMachine.ChangeState(WalkState.Instance);
                }
            }
            else if (Owner.CurLiveStateMachine.CurState is NormalState)
            {
                UpdateBattleStatus();
            }

            m_cur_tick_time = 0;
        }
    }

    /// <summary>
    /// Nearest blocked avatar of the owner's target team within rang_max; only team 0 falls back to
    /// a building, which is the first match in list order rather than the nearest.
    /// </summary>
    protected GameBehaviour FindBlockedTarget(Vector3 my_pos, float rang_max, bool include_ghost)
    {
        GameBehaviour target = BattleManager.Instance.FindNearestBlockedAvatar(my_pos, Owner.TargetTeam, rang_max);
        if (target == null && Owner.Team == 0)
        {
            //Find Nearest Building to attach
            target = FindBuildingTargetToAttack(rang_max);
        }
        return target;
    }

    protected virtual void UpdateBattleStatus()
    {
        Initialize();

        // Targets are left alone while a skill is being used or while walking to a building.
        if (Owner.CurUsingSkillList.size == 0 && m_moving_to_building == null)
        {
            bool changed = false;
            Vector3 my_pos = Owner.CurEdgeFrontPos;

            if (!m_always_go)
            {
                // The first blocker found within SearchRange switches to advancing mode for good
                // until the next reset. No attack target is chosen on this tick.
                GameBehaviour guard_target = FindBlockedTarget(my_pos, Owner.SearchRange, true);
                if (guard_target != null)
                {
                    m_always_go = true;
                    m_cur_block_target = guard_target;
                }
            }
            else
            {
                GameBehaviour block_target = FindBlockedTarget(my_pos, Owner.ShootDistance, true);
                // changed is true only when the block target switches to a different non-null
                // object, so the same target seen again does not trigger the building walk again.
                if (block_target != m_cur_block_target)
                {
                    m_cur_block_target = block_target;
                    changed = (m_cur_block_target != null);
                }

                // Only a newly seen building that does not block the road makes a short-range
                // avatar walk up to it. AutoAttack is reverted first so the walk is not overlaid
                // by attacking, and setting m_moving_to_building makes the state block below skip
                // this tick.
                if (m_cur_block_target != null && changed && !Owner.MyData.LongShot && m_cur_block_target is Building && !(m_cur_block_target as Building).IsBlockRoad)
                {
                    if (Owner.CurActStateMachine.CurState is AutoAttackState)
                    {
                        Owner.CurActStateMachine.RevertToPrevState();
                    }
                    Owner.MoveToTarget(m_cur_block_target, Vector3.zero, false, true, true);
                    m_cur_attack_target = null;
                    m_moving_to_building = m_cur_block_target;
                }
                else   //建筑不阻挡的时候，进行远程射击
                {
                    //Find AttackTarget.
                    float rang_min = Owner.MyData.RangeMin;
                    // When the blocker is farther than RangeMin, the first avatar returned between
                    // RangeMin and ShootDistance becomes the target, and an empty result keeps the
                    // previous attack target. E.g. with RangeMin 100, a blocker at 250 triggers
                    // the search, while one at 80 is attacked directly.
                    if (m_cur_block_target != null && rang_min > 0 && m_cur_block_target.FarFromHere(my_pos) > rang_min)
                    {
                        Avatar[] attackList = BattleManager.Instance.FindAvatarListByRange(my_pos, Owner.TargetTeam, 7, Owner.ShootDistance, rang_min, 1, true, false);
                        if (attackList != null && attackList.Length > 0)
                        {
                            m_cur_attack_target = attackList[0];
                        }
                    }
                    else
                    {
                        m_cur_attack_target = m_cur_block_target;
                    }
                }
            }

            // The owner is dropped from the old target's attacker list before switching. CurTarget
            // is written on every pass, even when it is null.
            if (m_cur_attack_target != m_last_attack_target && m_last_attack_target != null)
            {
                RemoveAttackList(m_last_attack_target);
            }
            Owner.CurTarget = m_cur_attack_target;

            if (m_moving_to_building == null)
            {
                // While blocked, walking stops and the avatar idles without a target or
                // auto-attacks its target, which is remembered for the next change check.
                if (m_cur_block_target != null)
                {
                    Owner.CancelWalk(true);

                    if (m_cur_attack_target == null)
                    {
                        m_last_attack_target = null;
                        Owner.CurActStateMachine.ChangeState(IdleState.Instance);
                    }
                    else
                    {
                        m_last_attack_target = m_cur_attack_target;
                        Owner.CurActStateMachine.ChangeState(AutoAttackState.Instance);
                    }
                }
                else
                {
                    m_last_attack_target = null;

                    // With nothing blocking, the avatar leaves AutoAttack, or, if it is advancing,
                    // not walking and has no queued move positions, moves forward. Guard-mode
                    // avatars stand still.
                    if (Owner.CurActStateMachine.CurState is AutoAttackState)
                    {
                        Owner.CurActStateMachine.RevertToPrevState();
                    }
                    else if (!(Owner.CurActStateMachine.CurState is WalkState) 
                        && Owner.MoveTarPosQueue.size == 0 && m_always_go)
                    {
                        Owner.MoveForward();
                    }
                }
            }
        }
    }

    private void AddToAttackList(GameBehaviour target)
    {
        if (!target.AttakerList.Contains(Owner))
        {
            target.AttakerList.Add(Owner);
        }
    }

    private void RemoveAttackList(GameBehaviour target)
    {
        if (target.AttakerList.Contains(Owner))
        {
            target.AttakerList.Remove(Owner);
        }
    }

    /// <summary>
    /// Acts only for the building being walked to: it registers the owner as an attacker and makes
    /// the building both block and attack target. Clearing the walk lets UpdateBattleStatus resume
    /// next tick.
    /// </summary>
    public void ArrivedTarget(GameBehaviour target)
    {
        if (m_moving_to_building == target)
        {
            AddToAttackList(target);

            m_cur_block_target = target;
            m_cur_attack_target = target;
            m_moving_to_building = null;
        }
    }
    public void AddToIgnoreList(GameBehaviour target)
    {
        if (!m_cur_ignore_list.Contains(target))
        {
            m_cur_ignore_list.Add(target);
        }
    }

    /// <summary>
    /// Reacts only when the dead avatar is the owner's current target, dropping it and leaving
    /// AutoAttack.
    /// </summary>
    protected void OnAvatarDeath(Avatar avatar)
    {
        if (avatar == Owner.CurTarget)
        {
            Owner.CurTarget = null;
            if (Owner.CurActStateMachine.CurState is AutoAttackState)
            {
                Owner.CurActStateMachine.RevertToPrevState();
            }
        }
    }

    /// <summary>
    /// Only the current block target matters; clearing it and the pending walk lets the next tick
    /// pick a new blocker.
    /// </summary>
    protected void OnBuidDestroied(Building building)
    {
        if (building == m_cur_block_target)
        {
            m_cur_block_target = null;
            m_moving_to_building = null;

            if (Owner.CurActStateMachine.CurState is AutoAttackState)
            {
                Owner.CurActStateMachine.RevertToPrevState();
            }
        }
    }

    /// <summary>
    /// Returns the first building in BuildingList order within distance that is not destroyed or
    /// ignored, and is either road-blocking (unless the owner is in ThiefState), a Home, or a
    /// non-None target whose BuildingTarget flags are all in the owner's mask. E.g. building flags
    /// 0b0100 with owner mask 0b0110 match, but with owner mask 0b0010 they don't. Returns null if
    /// none matches.
    /// </summary>
    protected GameBehaviour FindBuildingTargetToAttack(float distance)
    {
        GameBehaviour building = null;

        if (Owner.Team == 0 && building == null)
        {
            for (int i = 0; i < WorldManager.Instance.BuildingList.size; i++)
            {
                Building target = WorldManager.Instance.BuildingList[i];

                if (target != null && target.FarFromHere(Owner.CurPos) <= distance)
                {
                    if (target == null || target.CurStateMachine.CurState is BuildingDestroyState || m_cur_ignore_list.Contains(target))
                    {
                        continue;
                    }

                    if ((target.IsBlockRoad && Owner.CurLiveState != Avatar.AvatarLiveState.ThiefState)
                        || (target.MyData.MyBuildingTarget == BuildingTargetType.Home
                        || (target.MyData.MyBuildingTarget != BuildingTargetType.None
                        && (Owner.MyData.BuildingTarget & target.MyData.BuildingTarget) == target.MyData.BuildingTarget)))
                    {
                        building = target;
                        break;
                    }
                }
            }
        }

        return building;
    }
}
