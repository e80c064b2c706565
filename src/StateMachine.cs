/*
 * Tracks the current and previous state for one avatar. ChangeState runs Exit on the old state,
 * records it as previous and runs Enter on the new one, SMUpdate runs Execute on the current
 * state, and RevertToPrevState changes back. Subclasses adjust what a revert returns to, and the
 * live machine also blocks changes after death and saves each new state on its owner. Exceptions
 * in these paths are logged instead of thrown.
 */
using System;
using UnityEngine;

public class StateMachine {
    public delegate void DgtOnStateChange(Avatar avatar, State state);

    protected Avatar m_owner;
    public static DgtOnStateChange OnStateChange;

    protected State m_cur_state;
    protected State m_prev_state;

    public StateMachine(Avatar owner)
    {
        this.m_owner = owner;
        this.m_cur_state = null;
        this.m_prev_state = null;
    }

    #region properties
    public State CurState {
        get { return this.m_cur_state; }
    }

    public State PrevState {
        get { return this.m_prev_state; }
        set { this.m_prev_state = value; }
    }
    #endregion

    public virtual void SetCurState(State cur_state)
    {
        try
        {
            // The state is stored before Enter runs, so a null argument leaves no current state,
            // and the failing Enter call is only logged.
            this.m_cur_state = cur_state;
            this.m_cur_state.Enter(this.m_owner);
        }
        catch (System.Exception localException)
        {
            Debug.LogException(localException);
        }
    }

    public virtual void ChangeState(State new_state)
    {
        try
        {
            // Changing to the current state does nothing, so Exit and Enter are not rerun.
            if (new_state == this.m_cur_state)
            {
                return;
            }

            // On the first change there is no current state, so the previous state stays as it
            // was.
            if (this.m_cur_state != null)
            {
                this.m_cur_state.Exit(this.m_owner);
                this.m_prev_state = this.m_cur_state;
            }

            this.SetCurState(new_state);
        }
        catch (System.Exception localException)
        {
            Debug.LogException(localException);
        }
    }

    public virtual void RevertToPrevState()
    {
        try
        {
            if (this.m_prev_state != null)
            {
                // Reverting makes the state just left the new previous one, so two reverts toggle:
                // from Walk to Talk, a revert returns to Walk with Talk as previous.
                this.ChangeState(this.m_prev_state);
            }
        }
        catch (System.Exception localException)
        {
            Debug.LogException(localException);
        }
    }

    public virtual void SMUpdate(float deltatime)
    {
        if (this.m_cur_state != null)
        {
            this.m_cur_state.Execute(this.m_owner, deltatime);
        }
    }
}

public class ActionStateMachine : StateMachine {
    public ActionStateMachine(Avatar owner) : base(owner)
    {
        this.m_owner = owner;
        this.m_cur_state = null;
        this.m_prev_state = null;
    }

    public override void RevertToPrevState()
    {
        try
        {
            // Only a walk is resumed; any other previous state, or none, becomes idle.
            if (this.m_prev_state == null
                || this.m_prev_state is WalkState == false)
            {
                this.m_prev_state = IdleState.Instance;
            }
            base.RevertToPrevState();
        }
        catch (System.Exception localException)
        {
            Debug.LogException(localException);
        }
    }
}

public class LiveStateMachine : StateMachine {
    public LiveStateMachine(Avatar owner) : base(owner)
    {
        this.m_owner = owner;
        this.m_cur_state = null;
        this.m_prev_state = null;
    }

    public override void SetCurState(State cur_state)
    {
        base.SetCurState(cur_state);

        // This runs even if Enter threw, since the base call logs the exception instead of passing
        // it on.
        this.m_owner.SaveLiveState(cur_state);
    }

    public override void ChangeState(State new_state)
    {
        try
        {
            // Once dead, every change is ignored, including reverts, because they route through
            // this override.
            if (this.m_cur_state is DeadState)
            {
                return;
            }
            
            base.ChangeState(new_state);

            // An out-of-control state is never kept as the revert target; the normal state takes
            // its place.
            if (this.m_prev_state is OutofControlState)
            {
                this.m_prev_state = NormalState.Instance;
            }
        }
        catch (System.Exception localException)
        {
            Debug.LogException(localException);
        }
    }

    public override void RevertToPrevState()
    {
        try
        {
            if (this.m_prev_state == null || this.m_prev_state == OutofControlState.Instance)
            {
                this.m_prev_state = NormalState.Instance;
            }
            base.RevertToPrevState();
        }
        catch (System.Exception localException)
        {
            Debug.LogException(localException);
        }
    }
}

public class WorkStateMachine : StateMachine {
    public WorkStateMachine(Avatar owner) : base(owner)
    {
        this.m_owner = owner;
        this.m_cur_state = null;
        this.m_prev_state = null;
    }
}
