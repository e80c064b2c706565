/*
 * Runs the home base's warrior spawning during battle and its waiting queue at home. When a battle
 * starts, the tribe's warrior list is cut down to warrior-type avatars, and three arrays of
 * avatars, remaining power and stored food are built so that one index addresses all three. Each
 * battle update adds food to every slot and spawns a warrior whenever that slot can pay its
 * power-adjusted cost. Avatars checking in are queued and lined up left of the building, and
 * checking out releases them.
 */
using UnityEngine;
using CroodsLibs;
using System.Collections.Generic;

public class BuildingHome : Building
{
    private Vector3 m_start_pos;
    private int m_next_spawn_index = 0;
    private AvatarInst[] m_warriors;
    private int[] m_cur_powers;
    private float[] m_cur_foods;
    private float m_foodrecover = 1;

    public BuildingHome()
        : base()
    {

    }

    public override void ShowUIOperation()
    {
        base.ShowUIOperation();

        UIManager.Instance.ShowUIHero(false);
    }

    #region Overrides
    protected override void OnStartInBattle()
    {
        base.OnStartInBattle();

        // The spawn origin sits one body width to the right of the building's position.
        m_start_pos = CurPos + new Vector3(this.BodyRect.x, 0, 0);
        if (MyInst.MyTribeInst.MasterAvatarInst != null)
        {
            // Without a tribe master the food recovery rate stays at its default of 1.
            m_foodrecover = MyInst.MyTribeInst.MasterAvatarInst.CurFoodRecover;
        }
     
        m_next_spawn_index = 0;
        m_warriors = MyInst.MyTribeInst.WarriorInstList.ToArray();

        // Non-warrior entries are dropped, and each kept warrior starts with the tribe's maximum
        // power and zero food. The arrays are swapped in only after the loop, so m_warriors,
        // m_cur_powers and m_cur_foods keep the same length.
        List<AvatarInst> remove_inst = new List<AvatarInst>();
        List<int> list_power = new List<int>();
        List<float> list_food = new List<float>();
        for (int i = 0; i < m_warriors.Length; ++i )
        {
            AvatarInst info = m_warriors[i];
            if (info.MyData.MyType == LocalData.AvatarType.Warrior)
            {
                remove_inst.Add(info);
                list_power.Add(CommonManager.Instance.MaxTribePower);
                list_food.Add(0);

                WorldManager.Instance.CacheAvatars(info.ID, info.MyData.Space, 1, Common.GameState.Battle);

                // Index holds the avatar's position in the unfiltered tribe list, not in the
                // filtered array.
                info.Index = i;
            }
        }

        m_cur_powers = list_power.ToArray();
        m_cur_foods = list_food.ToArray();
        m_warriors = remove_inst.ToArray();
    }

    protected override void OnUpdateInBattle()
    {
        base.OnUpdateInBattle();

        //Spawn warrior
        if (BattleManager.Instance != null 
            && BattleManager.Instance.CurBattleStage == BattleManager.BattleStage.Start
            && m_warriors != null
            && m_warriors.Length > 0)
        {
            for (int i = 0; i < m_warriors.Length; ++i )
            {
                m_next_spawn_index = i;

                AvatarInst info = m_warriors[m_next_spawn_index];

                int actual_cost = info.GetActualCost(m_cur_powers[m_next_spawn_index]);

                // Food grows by interval times rate divided by 100 on each update; for example, an
                // interval of 0.1 and a rate of 50 add 0.05 per call.
                m_cur_foods[m_next_spawn_index] += m_update_inteval * m_foodrecover / 100;
                if (m_cur_foods[m_next_spawn_index] >= actual_cost)
                {
                    m_cur_foods[m_next_spawn_index] -= actual_cost;
                    BattleManager.Instance.TryCreateWarrior(info, 1, info.MyData.Space);

                    // Each spawn lowers this slot's power by PerTribePower, clamped at zero, and
                    // that power is passed to GetActualCost on the next update.
                    if (m_cur_powers[m_next_spawn_index] > 0)
                    {
                        m_cur_powers[m_next_spawn_index] -= CommonManager.Instance.PerTribePower;
                        if (m_cur_powers[m_next_spawn_index] < 0)
                        {
                            m_cur_powers[m_next_spawn_index] = 0;
                        }
                    }
                }
            }
        }
    }

    protected override void OnCheckInHome(Avatar avatar)
    {
        base.OnCheckInHome(avatar);

        if (!WaitingList.Contains(avatar))
        {
            WaitingList.Add(avatar);
            // Each newcomer stands 150 units further left for every queued avatar, at half the
            // maximum avatar height; with two already waiting, the third goes to CurPos.x minus
            // 450.
            avatar.MoveToPos(new Vector3(CurPos.x + WaitingList.size * -150, WorldManager.Instance.MaxAvatarY / 2, 0), this);

            if (avatar.CurAIWorker != null)
            {
                avatar.CurAIWorker.IsWaitingMode = true;
            }
        }
    }

    protected override void OnCheckOutHome(Avatar avatar)
    {
        base.OnCheckOutHome(avatar);

        // Waiting mode is cleared only for avatars that were queued here.
        if (WaitingList.Contains(avatar))
        {
            if (avatar.CurAIWorker != null)
            {
                avatar.CurAIWorker.IsWaitingMode = false;
            }
            WaitingList.Remove(avatar);
        }
    }
    #endregion


}
