/*
 * Hero AI that replaces the fighter tick with positioning: every 0.5s during battle it keeps the
 * hero 400 units behind the nearest warriors while more than one friend exists. A move is made
 * only past the left margin and the recorded start x, and only when it differs enough from the
 * last commanded x. Otherwise the hero returns once to where it started, and each move fires
 * OnAvatarStartMove.
 */
using UnityEngine;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class AvatarAIHero : AvatarAIFighter
{
    private float m_last_pos_x;
    /// <summary>
    /// Any value below -10000 counts as unset, so the first battle tick records the owner's x;
    /// ResetState does not touch it.
    /// </summary>
    private float m_start_pos_x = -1000000;

    public override void ResetState()
    {
        base.ResetState();

        m_last_pos_x = 0;
    }

    protected override void Update()
    {
        if (Owner == null || Owner.CurLiveStateMachine == null || BattleManager.Instance == null 
            || BattleManager.Instance.CurBattleStage != BattleManager.BattleStage.Start)
        {
            return;
        }

        if (m_start_pos_x < -10000)
        {
            m_start_pos_x = Owner.CurPos.x;
        }

        m_cur_tick_time += Time.deltaTime;

        if (m_cur_tick_time > 0.5f)
        {
            int member_count = WorldManager.Instance.FriendList.size;
            if (member_count > 1 && BattleManager.Instance.NearestWarriorsDist < 10000)
            {
                // E.g. MarginRight 5000 and NearestWarriorsDist 1200 give a target x of 3400.
                float pos_x = WorldManager.Instance.MarginRight - BattleManager.Instance.NearestWarriorsDist - 400;

                if (pos_x > WorldManager.Instance.MarginLeft && pos_x > m_start_pos_x)
                {
                    float space = pos_x - m_last_pos_x;
                    // With a last x of 3000, a target of 3400 (+400) or 2940 (-60) moves the hero,
                    // while 3200 (+200) is ignored, which avoids constant small moves.
                    if (space > 300 || space < -50)
                    {
                        Owner.MoveToPos(new Vector3(pos_x, Owner.DefaultY, 0), null);
                        if (Owner.OnAvatarStartMove != null)
                        {
                            Owner.OnAvatarStartMove(Owner);
                        }
                        m_last_pos_x = pos_x;
                    }
                }
            }
            else if(m_last_pos_x > m_start_pos_x)
            {
                Owner.MoveToPos(new Vector3(m_start_pos_x, Owner.DefaultY, 0), null);
                if (Owner.OnAvatarStartMove != null)
                {
                    Owner.OnAvatarStartMove(Owner);
                }
                m_last_pos_x = m_start_pos_x;
            }
            m_cur_tick_time = 0;
        }
    }
}
