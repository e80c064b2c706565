using UnityEngine;

// The avatar states. Act states run in CurActStateMachine, which Avatar.Update executes every
// frame; live states run in CurLiveStateMachine, which is never executed, so they act only on
// Enter and Exit. Each is a shared singleton, so it keeps no per-avatar data.

/// <summary>
/// Stands still; the idle time it counts is what AvatarAIWorker waits on before wandering.
/// </summary>
public class IdleState : State
{
    public static readonly IdleState Instance = new IdleState();

    public override void Enter(Avatar avatar)
    {
        avatar.PlayAnimation("Idle", true);
    }

    public override void Execute(Avatar avatar, float delta_time)
    {
        avatar.CurIdlingTime += delta_time;
    }
}

/// <summary>
/// Walks the queued move points; Avatar.UpdateWalkActionState moves, checks in at the target and
/// goes back to idle when the queue is empty.
/// </summary>
public class WalkState : State
{
    public static readonly WalkState Instance = new WalkState();

    public override void Enter(Avatar avatar)
    {
        avatar.PlayAnimation("Walk", true);
    }

    public override void Execute(Avatar avatar, float delta_time)
    {
        // A dead or out-of-control avatar keeps its queue but does not move.
        if (avatar.CanExcuteActionState())
        {
            avatar.UpdateWalkActionState(delta_time);
        }
    }

    // Leaving the walk ends the segment under way, so the next walk starts from where the avatar stands.
    public override void Exit(Avatar avatar)
    {
        avatar.CurIsWalking = false;
    }
}

/// <summary>
/// Attacks CurTarget, chosen by AvatarAIFighter: an external skill when one triggers, otherwise
/// the normal attack. CurAttSpeed counts attacks per minute.
/// </summary>
public class AutoAttackState : State
{
    public static readonly AutoAttackState Instance = new AutoAttackState();

    public override void Enter(Avatar avatar)
    {
        avatar.PlayAnimation("Idle", true);
    }

    public override void Execute(Avatar avatar, float delta_time)
    {
        if (!avatar.CanExcuteActionState() || avatar.CurTarget == null || avatar.CurUsingSkillList.size > 0)
        {
            return;
        }

        // CurAutoTickTime is advanced by Avatar.Update and starts huge, so the first blow is at once.
        if (avatar.CurAutoTickTime >= 60f / avatar.CurAttSpeed)
        {
            avatar.FaceTo(avatar.CurTarget.CurPos.x < avatar.CurPos.x);
            if (avatar.AutoUseSkill() || avatar.CastNormalSkill())
            {
                avatar.CurAutoTickTime = 0;
            }
        }
    }
}

/// <summary>
/// Holds the hero while a skill cast by the player plays; Avatar reverts when the skill finishes.
/// </summary>
public class ManualAttackState : State
{
    public static readonly ManualAttackState Instance = new ManualAttackState();
}

public class CheerState : State
{
    public static readonly CheerState Instance = new CheerState();

    public override void Enter(Avatar avatar)
    {
        avatar.PlayAnimation("Cheer", true);
    }
}

/// <summary>
/// Stands while the AvatarTalk bubble shows; CloseTalk reverts.
/// </summary>
public class TalkState : State
{
    public static readonly TalkState Instance = new TalkState();

    public override void Enter(Avatar avatar)
    {
        avatar.PlayAnimation("Idle", true);
    }
}

/// <summary>
/// Sleeps at the door of its spawn building until clicked (Avatar.OnClick wakes it).
/// </summary>
public class SleepingState : State
{
    public static readonly SleepingState Instance = new SleepingState();

    public override void Enter(Avatar avatar)
    {
        avatar.PlayAnimation("Sleep", true);
    }
}

/// <summary>
/// Works at CurAIWorker's target; AvatarAIWorker ends the work when its time is up.
/// </summary>
public class WorkProducingState : State
{
    public static readonly WorkProducingState Instance = new WorkProducingState();

    public override void Enter(Avatar avatar)
    {
        avatar.PlayAnimation("Work", true);
    }

    public override void Execute(Avatar avatar, float delta_time)
    {
        if (avatar.CurAIWorker != null)
        {
            avatar.CurAIWorker.CurWorkingTime += delta_time;
        }
    }
}

/// <summary>
/// Freezes a guide avatar during a tutorial step or story dialog; the caller plays the pose.
/// </summary>
public class WaitingState : State
{
    public static readonly WaitingState Instance = new WaitingState();
}

/// <summary>
/// The stunned pose of BuffDizzy.
/// </summary>
public class DieState : State
{
    public static readonly DieState Instance = new DieState();

    public override void Enter(Avatar avatar)
    {
        avatar.PlayAnimation("Dizzy", false);
    }
}

/// <summary>
/// Hit stun of BuffHard, which lasts as long as this animation plays.
/// </summary>
public class HardState : State
{
    public static readonly HardState Instance = new HardState();

    public override void Enter(Avatar avatar)
    {
        avatar.PlayAnimation("Hard", false);
    }
}

/// <summary>
/// The default live state, the only one in which the fighter AI and the player's orders act.
/// </summary>
public class NormalState : State
{
    public static readonly NormalState Instance = new NormalState();
}

/// <summary>
/// Invisible to enemies (BuffGhost fades the mesh); enemy searches skip it.
/// </summary>
public class HiddenState : State
{
    public static readonly HiddenState Instance = new HiddenState();
}

/// <summary>
/// Entered while any out-of-control source is active; act states do not move or attack meanwhile.
/// </summary>
public class OutofControlState : State
{
    public static readonly OutofControlState Instance = new OutofControlState();
}

/// <summary>
/// Death: plays the "Die" clip, after which Avatar.Update fades and removes the avatar.
/// </summary>
public class DeadState : State
{
    public static readonly DeadState Instance = new DeadState();

    public override void Enter(Avatar avatar)
    {
        avatar.CancelWalk(false);
        avatar.PlayAnimation("Die", false);
    }
}

/// <summary>
/// Flees back toward its own side; AvatarAIFighter keeps it walking.
/// </summary>
public class RunAwayState : State
{
    public static readonly RunAwayState Instance = new RunAwayState();

    public override void Enter(Avatar avatar)
    {
        avatar.MoveBackward();
    }
}

/// <summary>
/// Stealth: stops attacking and walks forward past road-blocking buildings.
/// </summary>
public class ThiefState : State
{
    public static readonly ThiefState Instance = new ThiefState();

    public override void Enter(Avatar avatar)
    {
        // The machine saves the live state only after Enter; MoveForward reads it to let the
        // thief pass road-blocking buildings.
        avatar.CurLiveState = Avatar.AvatarLiveState.ThiefState;
        if (avatar.CurActStateMachine.CurState is AutoAttackState)
        {
            avatar.CurActStateMachine.ChangeState(IdleState.Instance);
        }
        avatar.MoveForward();
    }
}
