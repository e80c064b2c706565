/*
 * Defines a state with Enter, Execute and Exit hooks and a per-building machine that runs one
 * state at a time.
 */
using UnityEngine;
using CroodsLibs;

public class BuildingState
{
	public virtual void Enter( Building item ) {
	}
	public virtual void Execute( Building item, float deltatime ) {
	}
	public virtual void Exit( Building item ) {
	}
}

public class BuildingStateMachine
{
	protected Building m_owner;
	protected BuildingState m_cur_state;
	protected BuildingState m_prev_state;

	public BuildingStateMachine( Building owner  )
	{
		m_owner = owner;
		m_cur_state = null;
		m_prev_state = null;
	}

	public BuildingState CurState {
		get {
			return m_cur_state;
		}
	}

	public BuildingState PrevState {
		get {
			return m_prev_state;
		}
		set {
			m_prev_state = value;
		}
	}

	/// <summary>
	/// Does not call Exit on the old state; enters the new one and saves it via SaveBuildingState,
	/// and setting the current state again does nothing.
	/// </summary>
	public virtual void SetCurState( BuildingState cur_state )
	{
		if ( m_cur_state != cur_state )
		{
			m_cur_state = cur_state;
			m_cur_state.Enter( m_owner );
			m_owner.SaveBuildingState( cur_state );
		}
	}

	/// <summary>
	/// The old state exits and becomes PrevState before the new one is entered.
	/// </summary>
	public virtual void ChangeState( BuildingState new_state )
	{
		if ( new_state == m_cur_state )
		{
			return;
		}
		m_cur_state.Exit( m_owner );
		m_prev_state = m_cur_state;
		SetCurState( new_state );
	}

	public virtual void RevertToPrevState()
	{
		if ( m_prev_state != null )
		{
			ChangeState( m_prev_state );
		}
	}

	public virtual void SMUpdate( float deltatime )
	{
		// With no state set, an update does nothing.
		if ( m_cur_state != null )
		{
			m_cur_state.Execute( m_owner, deltatime );
		}
	}
}
