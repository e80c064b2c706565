/*
 * Keeps one FarmState at a time for its FarmBlock. ChangeState runs Exit on the old state, stores
 * it as the previous one, then runs Enter on the new state; SMUpdate forwards each tick to
 * Execute. The first state must come from SetCurState, since ChangeState calls Exit on the current
 * state.
 */
using UnityEngine;
using CroodsLibs;

public class FarmStateMachine
{
	protected FarmBlock m_owner;
	protected FarmState m_cur_state;
	protected FarmState m_prev_state;

	public FarmStateMachine(FarmBlock owner)
	{
		m_owner = owner;
		m_cur_state = null;
		m_prev_state = null;
	}
	
	public FarmState CurState
	{
		get { return m_cur_state; }
	}
	
	public FarmState PrevState
	{
		get { return m_prev_state; }
		set { m_prev_state = value; }
	}
	
	public virtual void SetCurState(FarmState cur_state)
	{
		m_cur_state = cur_state;
		m_cur_state.Enter(m_owner);
	}
	
	public virtual void ChangeState(FarmState new_state)
	{
		if (new_state == m_cur_state)
			return;
		
		m_cur_state.Exit(m_owner);
		m_prev_state = m_cur_state;
		SetCurState(new_state);
	}
	
	public virtual void RevertToPrevState()
	{
		if (m_prev_state != null)
		{
			ChangeState(m_prev_state);
		}
	}
	
	public virtual void SMUpdate(float deltatime)
	{
		if (m_cur_state != null)
		{
			m_cur_state.Execute(m_owner, deltatime);
		}
	}
}
