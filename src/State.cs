/*
 * Base for avatar states, with empty Enter, Execute and Exit hooks to override.
 */
using UnityEngine;
public class State
{
    public State()
    {
    }

    public virtual void Enter(Avatar avatar)
    {
    }

    public virtual void Execute(Avatar avatar, float delta_time)
    {
    }

    public virtual void Exit(Avatar avatar)
    {
    }
}
