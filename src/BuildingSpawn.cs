/*
 * Keeps a pool of worker avatars tied to one building and brings dead ones back one at a time
 * during a battle. Create reads queue size and timer values from the building data and instance.
 * Start or FinishBuild then spawns the first avatars once the building is idle, filing each in
 * m_avatar_db by GameBehaviorID. OnAvatarDeath moves a dead avatar from m_avatar_db into
 * m_death_avatar_list, and OnUpdateInBattle counts down the respawn timer and revives one of them,
 * moving it back. Events for moved or created buildings and for upgrades make the living avatars
 * walk home or match the building's grade.
 */
using UnityEngine;
using System.Collections.Generic;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class BuildingSpawn : Building
{
	/// <summary>
	/// Living avatars owned by this building, keyed by GameBehaviorID; dead ones move from here to
	/// m_death_avatar_list and come back here on respawn.
	/// </summary>
	private Dictionary<int, Avatar> m_avatar_db = null;
	private BetterList<Avatar> m_death_avatar_list = null;
	protected float m_cur_tick_time = 0f;
	private int m_max_spawn_count = 0;
	private float m_cur_spawn_inteval = 0f;		//当前复活制作按钮的时间
	private bool m_initialized = false;
	/// <summary>
	/// Respawns still allowed; each revive takes one off and respawning stops at zero. Create fills
	/// it from CurProduceCount, where 0 becomes 1000.
	/// </summary>
	private int m_total_respwan_count = 0;
	private double m_spawn_inteval_oa = 1;		//时间计时器用的，现在没用到

	protected override void Awake()
	{
		base.Awake();
		// Both subscriptions are removed again in OnDestroy.
		WorldManager.OnBuildingMove += OnBuildingMove;
		WorldManager.OnCreateBuilding += OnCreateBuilding;
		m_avatar_db = new Dictionary<int, Avatar>();
		m_death_avatar_list = new BetterList<Avatar>();
		m_initialized = false;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		WorldManager.OnBuildingMove -= OnBuildingMove;
		WorldManager.OnCreateBuilding -= OnCreateBuilding;
		// Only avatars still in m_avatar_db have their objects destroyed here; dead ones waiting
		// in m_death_avatar_list are not touched.
		foreach ( KeyValuePair<int, Avatar> kvp in m_avatar_db )
		{
			if ( kvp.Value != null )
			{
				Destroy( kvp.Value.gameObject );
			}
		}
	}

	public override void Create( int inst_id, BuildingData bdata, bool for_disp )
	{
		base.Create( inst_id, bdata, for_disp );
		m_cur_tick_time = 0f;
		// Defaults to 1 and takes the table's QueueNum only inside a battle (BattleManager
		// present) and only when that value is positive.
		m_max_spawn_count = 1;
		if ( MyData.QueueNum > 0 && BattleManager.Instance != null ) {
			m_max_spawn_count = MyData.QueueNum;
		}
		// WorkTime seconds turned into days, e.g. 3600 / 24 / 60 / 60 ≈ 0.0417.
		m_spawn_inteval_oa = MyData.WorkTime / 24d / 60d / 60d;
		// The first respawn waits for the instance's bind delay; later ones reset the timer to
		// WorkTime in OnUpdateInBattle.
		m_cur_spawn_inteval = MyInst.BindFighterDelayTime;
		m_total_respwan_count = MyInst.CurProduceCount;
		if ( m_total_respwan_count == 0 )
		{
			m_total_respwan_count = 1000;
		}
	}

	protected override void Start()
	{
		base.Start();
		// Start and FinishBuild both try this, and only when idle; the m_initialized guard makes a
		// second call do nothing.
		if ( CurStateMachine.CurState is BuildingIdleState )
		{
			InitialAvatars();
		}
	}

	public override void FinishBuild()
	{
		base.FinishBuild();
		if ( CurStateMachine.CurState is BuildingIdleState )
		{
			InitialAvatars();
		}
	}

	protected virtual void InitialAvatars()		//推出自己人，初始化时候执行
	{
		if(!m_initialized)		//还没初始化时
		{
			// One avatar per worker type at home, QueueNum of each in battle; WorkerID and
			// WorkerID2 are each spawned when positive.
			int nums = 1;
			if ( BattleManager.Instance != null )
			{
				nums = QueueNum;
			}
			if ( MyData.WorkerID > 0 )
			{
				InitAvatarsByID( MyData.WorkerID, nums );
			}
			if ( MyData.WorkerID2 > 0 )
			{
				InitAvatarsByID( MyData.WorkerID2, nums );
			}
			m_initialized = true;
		}
	}

	private void InitAvatarsByID( int proto_id, int nums )
	{
		if ( MyTribe == null )
		{
			return;
		}
		// Reuses the tribe's instance for this prototype; otherwise creates one at grade 1 and
		// upgrades it once per missing grade, e.g. building grade 3 gives two Upgrade calls.
		AvatarInst avatar_inst = MyTribe.FindAvatarInstByProtoID( proto_id );
		if ( avatar_inst == null )
		{
			avatar_inst = CroodsLibs.AvatarInfo.Instance.GenerateAvatarInst( proto_id, MyTribe.ID , 1, false);
			for ( int i = avatar_inst.Grade; i < MyInst.Grade; i++ )
			{
				avatar_inst.Upgrade();
			}
		}
		// Avatars appear at the building's right edge, half the body width from CurPos.
		Vector3 init_avatar_pos = CurPos + new Vector3( BodyRect.x / 2f, 0f, 0f );
		for ( int i = 0; i < nums; i++ )
		{
			Avatar avatar = AvatarManager.Instance.CreateAvatar( false,avatar_inst.ID, Common.Instance.CurGameState, Team, true, init_avatar_pos, false );
			// A GameBehaviorID already present is skipped, so Dictionary.Add never sees a
			// duplicate key here.
			if ( !m_avatar_db.ContainsKey( avatar.GameBehaviorID ) )
			{
				m_avatar_db.Add( avatar.GameBehaviorID, avatar );
				avatar.SearchRange = MyData.RangeMax;
				// At home the avatar is bound to this building, raised to its grade, placed at the
				// left edge and put to sleep; in battle it is removed at once with LastDeathTimeOA
				// set to 0.
				if ( HomeManager.Instance != null )
				{
					avatar.MyBuilding = this;
					UpdateAvatarGradeStatus( avatar );
					avatar.MoveToTargetImmediatly( this, new Vector3( -BodyRect.x / 2f, 0f,0f ), true, true );		//自动回家
					avatar.CurActStateMachine.ChangeState( SleepingState.Instance );
				}
				else
				{
					avatar.RemoveAvatar();
					avatar.LastDeathTimeOA = 0;
				}
			}
		}
	}

	//每帧更新，实现复活条
	protected override void OnUpdateInBattle()
	{
		base.OnUpdateInBattle();
		// Respawn runs only after initialization, with respawns left, in the Start battle stage,
		// while the building is idle and at least one avatar is dead.
		if ( m_initialized && m_total_respwan_count > 0 && BattleManager.Instance.CurBattleStage == BattleManager.BattleStage.Start && CurStateMachine.CurState is BuildingIdleState && m_death_avatar_list.size > 0 )
		{
			// The base class's m_update_inteval is subtracted on each call, so the timer counts
			// down in those units.
			m_cur_spawn_inteval -= m_update_inteval;
			if ( m_cur_spawn_inteval <= 0f )  //自带的复活计时器，1.制造兵结束后进入该逻辑
			{
				// The seed comes from instance ID and remaining count, e.g. instance 7 with 1000
				// left seeds 701000, so the same building state always gives the same pick.
				UnityEngine.Random.seed = MyInst.ID * 100000 + m_total_respwan_count;	//制造编号
				// Random.value lies in [0,1], so the index is 0..size; a value of exactly 1 gives
				// size, which the next check rejects.
				int r_ind = Mathf.FloorToInt(UnityEngine.Random.value * m_death_avatar_list.size);	//死亡兵编号
				if(r_ind > -1 && m_death_avatar_list.size > r_ind)
				{
					Avatar avatar = m_death_avatar_list[r_ind];
					avatar.SetStartPosition( GetStartPos( avatar ) );
					avatar.ResetState(Team,true);
					m_cur_spawn_inteval = MyData.WorkTime;		//计时器复位 = 表格里的制造时间
					m_death_avatar_list.RemoveAt( r_ind );
					// Back in m_avatar_db so OnAvatarDeath can catch its next death.
					m_avatar_db.Add( avatar.GameBehaviorID, avatar );
					m_total_respwan_count--;
				}
			}
			m_cur_tick_time = 0f;
		}
	}

	protected virtual Vector3 GetStartPos( Avatar avatar )
	{
		float offset = 0;
		// Bosses revive beside the player's home building when one exists; every other avatar at
		// this building's position.
		if ( avatar.MyAvatarType == AvatarType.Boss && WorldManager.Instance.MyHome != null ) {
			return WorldManager.Instance.MyHome.CurPos + new Vector3( BodyRect.x / 2f + offset, 0f, 0f );
		}
		return CurPos + new Vector3( offset , 0f, 0f );
	}

	protected override void OnCheckInHome( Avatar avatar )	//当自己的某个兵进入家先睡眠
	{
		base.OnCheckInHome( avatar );
		// Only avatars this building owns and still counts as alive are put to sleep.
		if ( m_avatar_db.ContainsKey( avatar.GameBehaviorID ) )
		{
			avatar.CurActStateMachine.ChangeState( SleepingState.Instance );
		}
	}

	protected override void OnAvatarDeath( Avatar avatar )		//死亡时将该兵删除，加入到死亡兵数组里
	{
		base.OnAvatarDeath( avatar );
		// The dead avatar object is kept in the list so OnUpdateInBattle can reset and reuse it.
		if ( m_avatar_db.ContainsKey( avatar.GameBehaviorID ) )
		{
			m_death_avatar_list.Add( avatar );
			m_avatar_db.Remove( avatar.GameBehaviorID );
		}
	}

	private void UpdateAvatarGradeStatus( Avatar avatar )
	{
		// One Upgrade per step until the avatar reaches the building's grade; an avatar at or
		// above it is left as is.
		for ( int i = avatar.MyInst.Grade; i < MyInst.Grade; i++ )
		{
			avatar.MyInst.Upgrade();
		}
	}

	private void OnBuildingMove( Building building, Building next_building ) //召回兵种的逻辑
	{
		// Recalls when this building is either the one moved or the next building.
		if ( building == this || next_building == this )
		{
			RecallAvatars();
		}
	}

	private void OnCreateBuilding( Building building )
	{
		// Any new building at or before this one's Position triggers a recall.
		if ( building.MyInst.Position <= MyInst.Position )
		{
			RecallAvatars();
		}
	}

	private void RecallAvatars()		//召回逻辑，走向自己家
	{
		foreach ( KeyValuePair<int, Avatar> kvp in m_avatar_db )
		{
			// Only living avatars walk home; those in m_death_avatar_list stay where they are.
			kvp.Value.MoveToTarget( this, Vector3.zero, false, true, false );
		}
	}

	protected override void OnBuildingUpgrade( BuildingInst inst )
	{
		base.OnBuildingUpgrade( inst );
		// The ID check keeps other buildings' upgrades from changing these avatars.
		if ( InstID == inst.ID ) {
			foreach ( KeyValuePair<int, Avatar> kvp in m_avatar_db ) {
				UpdateAvatarGradeStatus( kvp.Value );
			}
		}
	}

	public override void ShowUIOperation()		//这个兵营打开说明和操作界面UI
	{
		WorldManager.Instance.StopBindingCamera();
		WorldManager.Instance.MoveCameraToPos( CurPos, 1f );
		m_cur_ui_obj = UIManager.Instance.ShowUIMakeups( this, MakeupType.Warrior ).gameObject;
	}
}
