/*
 * Moves a pooled projectile fired by a FightSkill, detects what it hits, and runs its explosion
 * phase. Create resets per-shot state and picks a straight, curved or gravity flight from the
 * skill's ShootAngle and Gravity, fixing speed, direction and floor height. Update then drives the
 * step machine each frame: Fly, optionally WaitExplode, then Explode, then Destroy. While flying,
 * candidates near the current position are filtered by IsValidTarget against m_hit_list and passed
 * to HitTarget, which may call ExplodeBullet. In Explode, UpdateBulletExplosive re-collects
 * targets every 0.5 s until RemoveBullet hides the object and raises the callbacks that return it
 * to the pool.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CroodsLibs;
 
// 武器、炸弹的子弹
public class Bullet : GameBehaviour
{
	// 子弹状态定义
	public enum BulletStep
	{
		/// <summary>
		/// Within one shot the step only moves forward: Create sets Fly, ExplodeBullet accepts only
		/// Fly or WaitExplode, and RemoveBullet turns Explode into Destroy.
		/// </summary>
		None,
		Fly, // 飞行 
		Explode, // 爆炸
		WaitExplode, // 等待爆炸
		Destroy, // 销毁
	}
	
	public delegate void DgtOnBulletCreated( FightSkill owner_skill, Bullet bullet );
	public delegate void DgtOnBulletRemove( FightSkill owner_skill, Bullet bullet );
	public delegate void DgtOnBulletInstRemoved( Bullet bullet );
	
	/// <summary>
	/// Class-wide hooks shared by every bullet. OnBulletCreated fires at the end of Create when an
	/// owner skill exists. OnBulletRemoved fires from RemoveBullet, and BulletManager subscribes to
	/// it to pool the bullet.
	/// </summary>
	public static DgtOnBulletCreated OnBulletCreated = null;
	public static DgtOnBulletRemove OnBulletRemoved = null;
	/// <summary>
	/// Per-instance hook, raised in RemoveBullet just before the class-wide OnBulletRemoved.
	/// </summary>
	public DgtOnBulletInstRemoved OnBulletInstRemoved = null;
	
	/// <summary>
	/// Looped sound started in Create and stopped when the bullet explodes or when its owner is
	/// gone.
	/// </summary>
	public AudioClip AudioOnBullet = null;
	
	private BulletStep m_cur_step = BulletStep.None;
	
	[HideInInspector]
	public FightSkill OwnerSkill;
	
	/// <summary>
	/// Hit radius while flying, in the same space as GetLocalPosition; it is compared with
	/// FarFromHere results and passed to the range searches.
	/// </summary>
	public float CollideDistance = 50f;
	
	/// <summary>
	/// Absolute x speed. Update advances m_cur_fly_dist by it each frame, so range is measured
	/// along x for every flight style.
	/// </summary>
	private float m_cur_speed_x = 0f;
	/// <summary>
	/// Captured in Create from GetLocalPosition; m_target_pos lies FlytDistanceMax ahead along the
	/// team facing and is the Lerp end point for non-curve flight.
	/// </summary>
	private Vector2 m_start_pos; // 飞行/碰撞的区间
	private Vector2 m_target_pos;
	private float m_cur_fly_dist = 0f; // 当前飞行距离
	/// <summary>
	/// Equals FlytDistanceMax; when it is zero, a non-timer bullet explodes on its first flying
	/// frame.
	/// </summary>
	private float m_total_dist = 0f; // 总飞行距离
	/// <summary>
	/// m_cur_explode_time is measured against Lifetime while in Explode; m_cur_tick_time spaces the
	/// repeated explosion passes 0.5 s apart.
	/// </summary>
	private float m_cur_explode_time = 0f;
	private float m_cur_tick_time = 0f;
	
	/// <summary>
	/// During non-curve flight only y is read back, and gravity changes it; x only feeds
	/// m_cur_speed_x as an absolute value.
	/// </summary>
	private Vector2 m_speed = Vector2.zero; // 初速度
	private Vector3 m_cur_dir = Vector3.zero; // 初始方向
	
	/// <summary>
	/// Set for BulletHitPauseTime after a hit; while set, Update skips both movement and hit
	/// checks.
	/// </summary>
	private bool m_pause = false;
	
	private bool m_is_enable = true;
	
	/// <summary>
	/// IDs of targets already hit. RemainCount is AffectNums minus its size, so each added ID uses
	/// up one hit. It is cleared in Create and at each explosion pass.
	/// </summary>
	private BetterList<int> m_hit_list = null;
	
	/// <summary>
	/// Cleared by the first avatar hit unless the owner is a hero; after that, IsValidTarget
	/// rejects buildings that do not block the road.
	/// </summary>
	private bool m_can_hit_building = true; // 命中了英雄，不能再命中防守建筑了
	
	private EffectBase m_cur_effect_obj = null;
	
	private AudioSource m_cur_audio_source = null;
	
	public FlyingStyle MyFlyingStyle = FlyingStyle.Direct;
	
	// 曲线运动参数 y = ax^2 + bx + c
	private float m_curve_a = 0f;
	private float m_curve_b = 0f;
	private float m_curve_c = 0f;
	/// <summary>
	/// Offset along the curve from m_start_pos, in curve coordinates: x grows by the flown distance
	/// and y is evaluated from the parabola.
	/// </summary>
	private Vector2 m_curve_pos = Vector2.zero;
	
	// 重力 地板高度
	private float m_floor_y = 0f;
	
	private bool m_in_root = false; // 本子弹创建在根节点
	
	[HideInInspector]
	public string PrefabName; // 预制体名，用于对象池
	
	/// <summary>
	/// Base facing of the owner's team, used only to build the initial rotation toward m_cur_dir.
	/// </summary>
	private Vector3 m_org_dir = Vector3.zero; // 初始朝向
	
	/// <summary>
	/// Remaining fuse time in WaitExplode, set from MyData.Lifetime on landing.
	/// </summary>
	private float m_explose_time = 0f;
	
	public int RemainCount
	{
		// Example: with AffectNums 3 and two recorded IDs, this is 1. With AffectNums 0 it is at
		// most 0, so IsValidTarget passes no target.
		get{return OwnerSkill.AffectNums - m_hit_list.size;}
	}
	
	public Vector3 CurDirection
	{
		get{return m_cur_dir;}
	}
	
	public Vector3 GetLocalPosition
	{
		// A bullet created at the root reports its localPosition; otherwise its world position is
		// scaled by RootScale into the same space. Every range check and explosion position goes
		// through this.
		get{ return m_in_root ? mTrans.localPosition : mTrans.position * WorldManager.Instance.RootScale; }
	}
	
	protected override void Awake ()
	{
		// Runs once per instance, not per reuse. PrefabName is cut at the first "(" so that
		// instances such as "Arrow(Clone)" share the key "Arrow" with their prefab.
		base.Awake();
		m_hit_list = new BetterList<int>();
		m_cur_step = BulletStep.None;
		m_is_enable = true;
		PrefabName = name;
		int end_len = PrefabName.IndexOf("(");
		if( end_len > -1 )
		{
			PrefabName = PrefabName.Substring( 0,end_len );
		}
	}
		
	/// <summary>
	/// Resets one shot on a new or pooled bullet. BulletManager sets the parent, scale and position
	/// first, so m_start_pos reflects the spawn point. With a null owner skill, only the reset,
	/// effect and sound happen before the step becomes Fly.
	/// </summary>
	public void Create( FightSkill owner, bool in_root, GameBehaviour tar, GameObject prefab_effect )
	{
		OwnerSkill = owner;
		m_cur_target = tar;
		m_in_root = in_root;
		
		m_curve_pos = Vector2.zero;
		m_curve_a = 0f;
		m_curve_b = 0f;
		m_curve_c = 0f;
		// Clearing the list restores the full AffectNums budget for a reused bullet.
		m_hit_list.Clear();
		m_pause = false;
		m_cur_explode_time = 0f;
		m_cur_tick_time = 0f;
		m_can_hit_building = true;
		m_start_pos = GetLocalPosition; // 效果子弹从源自出发，实体子弹从父节点的子节点出发
		// SetEnable only toggles the GameObject when the state changes, so a pooled, disabled
		// bullet is reactivated here.
		SetEnable( true );
		
		if( prefab_effect != null )
		{
			m_cur_effect_obj = EffectManager.Instance.CreateEffect( true, prefab_effect, gameObject );
			if( m_cur_effect_obj != null )
			{
				m_cur_effect_obj.ResetRotation();
			}
		}
		if( AudioOnBullet != null )
		{
			m_cur_audio_source = NGUITools.PlaySound( AudioOnBullet, 
				AccountInfo.Option.AudioVolume, AccountInfo.Option.AudioPitch );
			// The clip keeps looping until ExplodeBullet or the owner-gone path in Update stops
			// it.
			m_cur_audio_source.loop = true;
		}
		
		m_cur_step = BulletStep.Fly;
		if( OwnerSkill != null )
		{
			// Gravity with no positive angle gives a falling shot, any positive angle gives a
			// curve, and everything else flies straight. A negative angle with Gravity above zero
			// therefore also selects Gravity.
			if( OwnerSkill.Gravity > 0f && OwnerSkill.ShootAngle <= 0f )
			{
				MyFlyingStyle = FlyingStyle.Gravity;
			}
			else if( OwnerSkill.ShootAngle > 0f )
			{
				MyFlyingStyle = FlyingStyle.Curve;
			}
			else
			{
				MyFlyingStyle = FlyingStyle.Direct;
			}
			
			// Team 1 fires leftward: the sprite is mirrored on x and the base direction flips.
			if( OwnerSkill.Owner.Team == 1 )
			{
				mTrans.localScale = new Vector3(-1f,1f,1f);
				m_cur_dir = Vector3.left;
			}
			else
			{
				m_cur_dir = Vector3.right;
			}
			
			// Example: start (100, 50), team 0 and FlytDistanceMax 400 give a target of (500, 50).
			m_target_pos = m_start_pos + (Vector2)m_cur_dir * OwnerSkill.FlytDistanceMax;
			m_cur_fly_dist = 0f;
			m_total_dist = OwnerSkill.FlytDistanceMax;
			
			// 设定飞行速度
			if( m_cur_target == null || ( MyFlyingStyle == FlyingStyle.Direct && OwnerSkill.Owner is Avatar && m_cur_target is Avatar ) )
			{
				m_speed = (Vector2)(m_cur_dir * OwnerSkill.BulletSpeed);
			}
			else
			{
				// 飞行距离计算
				float target_x = m_cur_target.cachedTransform.localPosition.x;
				// Horizontal gap to the target. A Curve shot with a gap of 100 or less falls
				// through to the final branch and becomes Direct.
				float dis_x = Mathf.Abs( target_x - m_start_pos.x );
				if( MyFlyingStyle == FlyingStyle.Curve &&  dis_x > 100f )
				{
					dis_x += m_cur_target.BodyRect.x;
					// 计算曲线的 发射速度x = 飞行距离x/飞行时间
					m_curve_pos = Vector2.zero;
					float up_height = 150f;
					if( OwnerSkill.ShootAngle < 0f )
					{
						up_height = 20f;
					}
					// Subtracting up_height × fly_time always halves dis_x. Example: dis_x 300
					// gives fly_time 300/2/150 = 1, dis_x becomes 150 and the x speed is
					// BulletSpeed. The parabola then passes through (0,0), (75,-150) and (150,0).
					float fly_time = dis_x / 2f / up_height;
					dis_x -= up_height * fly_time;
					m_speed.x = OwnerSkill.BulletSpeed * fly_time; 
					float x0 = m_curve_pos.x, y0 = m_curve_pos.y;
					float x1 = m_curve_pos.x + dis_x / 2f, y1 = m_curve_pos.y - up_height;
					float x2 = m_curve_pos.x + dis_x, y2 = m_curve_pos.y;
					
					// Solves the three-point system for y = ax²+bx+c: b by eliminating a between
					// the point pairs, then a, then c. With x0 = 0, c comes out as 0.
					m_curve_b = ( ( y0-y2 )*( x0*x0 - x1*x1 ) - ( y0-y1 )*( x0*x0 - x2*x2 ) ) / 
						( ( x0 - x2 )*( x0*x0 - x1*x1 ) - ( x0 - x1 ) * ( x0*x0 - x2*x2 ) );
					m_curve_a = ( y0 - y1 - m_curve_b * ( x0 - x1 ) ) / ( x0*x0 - x1*x1 );
					m_curve_c = y0 - m_curve_a * x0*x0 - m_curve_b * x0;
				}
				else if( MyFlyingStyle == FlyingStyle.Gravity ) // 抛物线的切线
				{
					// 求出目标夹角
					float rote = -OwnerSkill.ShootAngle * Mathf.Deg2Rad;
					m_cur_dir.x = m_cur_dir.x * Mathf.Cos( rote );
					m_cur_dir.y = m_cur_dir.x * Mathf.Sin( rote );
					m_cur_dir.z = 0f;
					m_cur_dir = m_cur_dir.normalized;
					float high = m_start_pos.y;
					float fly_time = Mathf.Sqrt( 2f*high/OwnerSkill.Gravity );
					
					if( m_cur_target is Avatar )
					{
						Avatar target = m_cur_target as Avatar;
						if( target.CurActStateMachine.CurState is WalkState )
						{
							// 目标正在走动 计算出目标移动距离
							float flag = -1f;
							// A walking target that faces the same way the shot travels is moving
							// away, so its travel over fly_time is added; otherwise it is
							// subtracted. Example: speed 50 and fly_time 1 give ±50.
							if( ( target.CurFaceToLeft && OwnerSkill.Owner.Team == 1 ) || 
								( !target.CurFaceToLeft && OwnerSkill.Owner.Team == 0 ) )
							{
								flag = 1f;
							}
							float xx = flag*target.CurMoveSpeed*fly_time;
							dis_x += xx;
						}
					}
					// 已知飞行时间 高度  计算出 速度
					float spd_flag = OwnerSkill.Owner.Team == 0?1f:-1f;
					// Only the absolute value is used later, in m_cur_speed_x; the direction comes
					// from m_target_pos.
					m_speed.x = spd_flag*dis_x/fly_time; 
					m_speed.y = 0f;
				}
				else
				{
					// 到明确的终点,要求命中必到终点
					MyFlyingStyle = FlyingStyle.Direct;
					// 需要过滤通往地堡的近距离子弹
					bool need_check_fd = false;
					// Road-blocking buildings keep the horizontal direction. Other targets farther
					// than 1 unit are aimed at their body centre, the position plus half of
					// BodyRect. In Update, x then advances by Lerp at |m_speed.x| and y by
					// m_speed.y.
					if( m_cur_target is Building && ((Building)m_cur_target).IsBlockRoad == true )
					{
						need_check_fd = true;
					}

					if( need_check_fd == false && m_cur_target.FarFromHere( m_start_pos ) > 1f )
					{
						Vector2 target_pos = (Vector2)m_cur_target.cachedTransform.localPosition + m_cur_target.BodyRect / 2f;
						m_cur_dir = (target_pos - m_start_pos).normalized;
					}
						m_speed = (Vector2)(m_cur_dir * OwnerSkill.BulletSpeed);
				}
				
			}

			
			// dir
			m_org_dir = Vector3.right;
			if( OwnerSkill.Owner.Team == 1 )
			{
				m_org_dir = Vector3.left;
			}
			// Rotation is relative to the team's base facing because the mirrored scale already
			// covers left versus right; a straight horizontal shot gets no tilt.
			mTrans.localRotation = Quaternion.FromToRotation( m_org_dir, m_cur_dir );
			m_cur_speed_x = Mathf.Abs( m_speed.x );


			// 地板高度
			m_floor_y = WorldManager.Instance.MaxAvatarY/2f;
			if( OwnerSkill.MyData.IsTimer && m_cur_target is Building && ((Building)m_cur_target).IsBlockRoad == false )
			{
				// 在地上挖个坑
				m_floor_y = WorldManager.Instance.BlockRoot.transform.localPosition.y - WorldManager.Instance.AvatarRoot.transform.localPosition.y;
			}
			else if( OwnerSkill.Owner is Avatar )
			{
				// 可能是抛射物、投掷物 根据自己脚下水平面计算可能更准确
				m_floor_y = OwnerSkill.Owner.cachedTransform.localPosition.y;
			}
			
			if( OnBulletCreated != null )
			{
				OnBulletCreated( OwnerSkill, this );
			}
		}
		
	}

	private void Update()
	{
		// Nothing advances while the battle is paused, including timers and fuses.
		if( BattleManager.Instance != null && BattleManager.Instance.CurBattleStage == BattleManager.BattleStage.Pause )
		{
			return;
		}
		if( m_cur_step == BulletStep.Explode )
		{
			m_cur_explode_time += Time.deltaTime;
			// Timer skills leave on the frame after exploding, so they apply only the pass run by
			// ExplodeBullet. Others stay for Lifetime; for example, Lifetime 2 gives roughly three
			// more passes, at about 0.5, 1.0 and 1.5 s.
			if( OwnerSkill.MyData.IsTimer || m_cur_explode_time >= OwnerSkill.Lifetime )
			{
				RemoveBullet(); // 清理子弹循环池
			}
			else
			{
				m_cur_tick_time += Time.deltaTime;
				if( m_cur_tick_time >= 0.5f )
				{
					UpdateBulletExplosive();
					m_cur_tick_time = 0f;
				}
			}
		}
		else if( m_cur_step == BulletStep.WaitExplode )// 地雷炸弹倒计时阶段
		{
			m_explose_time -= Time.deltaTime;
			if( m_explose_time <= 0f )
			{
				ExplodeBullet( GetLocalPosition, null );
			}
		}
		else if( m_cur_step == BulletStep.Fly ) // 飞行中检测碰撞，碰撞后爆炸
		{
			if( OwnerSkill.Owner == null ) // 施放者不在场 子弹停止
			{
				if( m_cur_audio_source != null )
				{
					m_cur_audio_source.Stop();
				}
				// Setting Explode first makes RemoveBullet take its Destroy path, so the effect is
				// removed and the pool callbacks fire.
				m_cur_step = BulletStep.Explode;
				RemoveBullet();
				return;
			}
			if( m_pause ) return; // 命中后暂停中
			//gravity
			bool landed = false;
			if( OwnerSkill.MyData.Gravity > 0f )
			{
				if( GetLocalPosition.y <= m_floor_y )
				{
					// A landed bullet either starts its fuse (a timer skill with positive
					// Lifetime) or explodes in place; either way it does not move this frame.
					landed = true;
					if( OwnerSkill.MyData.IsTimer && OwnerSkill.MyData.Lifetime > 0f ) // 引信炸弹
					{
						// 落地后开始爆炸倒计时
						m_cur_step = BulletStep.WaitExplode;
						m_explose_time = OwnerSkill.MyData.Lifetime;
					}
					else
					{
						ExplodeBullet( GetLocalPosition, null );
					}
				}
			}
			
			// bullet move
			if( !landed && OwnerSkill.BulletSpeed > 0f )
			{
				float dt = Time.deltaTime;
				// calc flytdist
				float dis_delta = m_cur_speed_x * dt; // 计算飞行距离
				m_cur_fly_dist +=  dis_delta; // 当前总共飞行距离
				if( MyFlyingStyle == FlyingStyle.Curve )
				{
					m_curve_pos.x += dis_delta; // 计算 飞行中的子弹在曲线上的结果
					m_curve_pos.y = m_curve_pos.x*m_curve_pos.x*m_curve_a + m_curve_b*m_curve_pos.x + m_curve_c;
					// The curve's y is negated when applied, so its negative apex rises on screen;
					// team 1 also mirrors x. A NaN y leaves the bullet where it is for the frame.
					if( float.IsNaN( m_curve_pos.y ) == false )
					{
						if( OwnerSkill != null && OwnerSkill.Owner.Team == 0 )
						{
							mTrans.localPosition = (Vector3)m_start_pos + new Vector3( m_curve_pos.x, -m_curve_pos.y, 0f );
						}
						else
						{
							mTrans.localPosition = (Vector3)m_start_pos + new Vector3( -m_curve_pos.x, -m_curve_pos.y, 0f );
						}
					}
				}
				else if( m_total_dist > 0f )
				{
					// The rate clamps at 1, so x stops at m_target_pos. y is integrated from the
					// current y and m_speed.y, which overwrites the Lerp's y.
					float rate = (float)m_cur_fly_dist / (float)m_total_dist;
					if( rate > 1f )
						rate = 1f;
					Vector2 new_pos = Vector2.Lerp( m_start_pos, m_target_pos, rate );
					// 计算重力
					if( OwnerSkill.Gravity > 0f )
					{
						m_speed.y -= OwnerSkill.Gravity*dt;
					}
					new_pos.y = GetLocalPosition.y + m_speed.y*dt;
					mTrans.localPosition = new_pos;
				}
			}
			
			// 非定时炸弹 检测命中
			if( !OwnerSkill.MyData.IsTimer )
			{
				bool watch_build = m_cur_target != null && m_cur_target is Building;
				// The range ends at zero total distance, at FlytDistanceMax, or at the world's
				// MovementLength, whichever comes first.
				if( m_total_dist == 0f || m_cur_fly_dist >= m_total_dist || m_cur_fly_dist >= WorldManager.Instance.MovementLength )
				{
					// 子弹飞出去了，爆炸，射程达到边界
					ExplodeBullet( GetLocalPosition, null );
				}
				else
				{
					
					List<GameBehaviour> hit = new List<GameBehaviour>();
					
					bool can_hit_enemy = false;
					// 可命中敌方
					if( OwnerSkill.Owner.Team == 0 && OwnerSkill.OwnerAvatar != null && (OwnerSkill.TargetTypes&2) == 2 )
					{
						can_hit_enemy = true;
					}
					
					bool can_hit_building = (OwnerSkill.AvatarTypes&8) == 8;
					
					if( RemainCount > 0 && can_hit_enemy && can_hit_building && watch_build ) // 近距离目标命中
					{
						if ( m_cur_target.CurHP > 0f && m_cur_target.FarFromHere( GetLocalPosition ) <= CollideDistance )
						{
							if( IsValidTarget( m_cur_target ) )
								hit.Add( m_cur_target );
						}
					}
					
					if( RemainCount > 0 )
					{
						// 抛投物且会爆炸时 不在飞行中命中
						if( OwnerSkill.Gravity <= 0f  || !OwnerSkill.Explosion ) // 非抛投物 || 不爆炸的
						{
							// 只剩一次命中 且目标是角色
							if( RemainCount == 1 && m_cur_target != null && m_cur_target is Avatar )
							{
								if( BattleManager.Instance.CheckTargetAvalible( (Avatar)m_cur_target, 
									GetLocalPosition, OwnerSkill.Owner.TargetTeam, 
									OwnerSkill.AvatarTypes, CollideDistance, 0f, false, false ) 
									&& IsValidTarget( m_cur_target ) )
								{
									hit.Add( m_cur_target );
								}
							}
							else
							{
								// 范围内查找目标
								Avatar[] target_list = BattleManager.Instance.FindAvatarListByRange( GetLocalPosition, 
								OwnerSkill.Owner.TargetTeam, OwnerSkill.AvatarTypes, CollideDistance, 0f, RemainCount, false, true );
								if( target_list != null && target_list.Length > 0 )
								{
									// Several remaining hits take every valid avatar in range. A
									// single remaining hit, with a target that is not an avatar,
									// takes the avatar closest in z.
									if( RemainCount > 1 )
									{
										for( int i = 0; i < target_list.Length; i++ )
										{
											if( IsValidTarget( target_list[i] ) )
												hit.Add( target_list[i] );
										}
									}
									else
									{
										// 最小z坐标
										Avatar best_target = FindNearestAvatarZ( target_list ); 
										if( best_target != null )
										{
											hit.Add( best_target );
										}
									}
								}
							}
						}
					}
					
					bool owner_is_hero = OwnerSkill.OwnerAvatar != null && OwnerSkill.OwnerAvatar.MyAvatarType == LocalData.AvatarType.Hero;
					// 防守建筑计算检测
					if( RemainCount > 0 && can_hit_enemy )
					{
						// A road-blocking building is a candidate for any owner; others need a
						// hero owner and bit 8. IsValidTarget records each ID as it approves it,
						// so a building already added by the target check is not added twice.
						Building building = BattleManager.Instance.FindNearestBuilding( GetLocalPosition, false );
						if( building != null )
						{
							if( building.IsBlockRoad || 
								( can_hit_building && owner_is_hero ) ) // 阻路建筑 或 英雄可命中的建筑
							{
								if( building.FarFromHere( GetLocalPosition ) <= CollideDistance )
								{
									if( IsValidTarget( building ) )
										hit.Add( building );
								}
							}
						}
					}
					// HitTarget runs in the order collected. An explosion triggered by one entry
					// does not stop later entries from being hit.
					if( hit.Count > 0 )
					{
						for( int i = 0; i < hit.Count; i++ )
						{
							HitTarget( hit[i] );
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Both tests and records: a passing target's ID joins m_hit_list and uses up one of
	/// RemainCount, so callers call it only for targets they will hit. A first avatar hit by a
	/// non-hero owner rules out later non-blocking buildings.
	/// </summary>
	protected virtual bool IsValidTarget( GameBehaviour game_beh )
	{
		bool ret = RemainCount > 0;
		if( ret )
		{
			if( m_hit_list.Contains( game_beh.GameBehaviorID ) )
			{
				ret = false;
			}
			else if( m_can_hit_building == false && game_beh is Building && ((Building)game_beh).IsBlockRoad == false )
			{
				ret = false;
			}
			if( ret )
			{
				m_hit_list.Add( game_beh.GameBehaviorID );
				if( m_can_hit_building == true && game_beh is Avatar )
				{
					if( OwnerSkill.OwnerAvatar == null || OwnerSkill.OwnerAvatar.MyAvatarType != LocalData.AvatarType.Hero )
					{
						m_can_hit_building = false; // 之后不再命中防守建筑
					}
				}
			}
		}
		return ret;
	}
	
	/// <summary>
	/// Keeps targets in list order, skipping recorded IDs and stopping when RemainCount reaches 0.
	/// For example, AffectNums 2 with three fresh targets returns the first two. The building rule
	/// of IsValidTarget is not applied here.
	/// </summary>
	protected virtual List<GameBehaviour> TryCanHitTargets( List<GameBehaviour> target_list )
	{
		List<GameBehaviour> ret_tag = new List<GameBehaviour>();
		if( RemainCount > 0 )
		{
			for( int i = 0; i < target_list.Count; i++ )
			{
				GameBehaviour one = target_list[i];
				if( !m_hit_list.Contains( one.GameBehaviorID ) ) // m_hit_list 命中过的目标
				{
					m_hit_list.Add( one.GameBehaviorID );
					ret_tag.Add( one );
					if( RemainCount <= 0 )
						break;
				}
			}
		}
		return ret_tag;
	}
	
	private Avatar FindNearestAvatarZ( Avatar[] target_list )
	{
		// Starting bound: candidates more than 100000 apart in z are never chosen.
		float err_dis = 100000f;
		Avatar ret_avatar = null;
		for( int i = 0; i < target_list.Length; i++ )
		{
			if( m_hit_list.Contains( target_list[i].GameBehaviorID ) )
			{
				continue;
			}
			// Only the nearest candidate goes through IsValidTarget below, so only it is recorded
			// as hit.
			float dis = Mathf.Abs(target_list[i].cachedTransform.localPosition.z - GetLocalPosition.z );
			if( dis < err_dis )
			{
				err_dis = dis;
				ret_avatar = target_list[i];
			}
		}
		if( ret_avatar != null && !IsValidTarget( ret_avatar ) )
		{
			ret_avatar = null;
		}
		return ret_avatar;
	}

	/// <summary>
	/// Non-exploding skills apply damage, the hit effect and buffs here; exploding skills leave
	/// targets to UpdateBulletExplosive. A non-hero owner hitting a building, or using up a
	/// positive AffectNums, explodes the bullet; otherwise a positive BulletHitPauseTime freezes
	/// it.
	/// </summary>
	protected void HitTarget( GameBehaviour game_beh )
	{
		GameObject target = game_beh.gameObject;
		if( OwnerSkill.MyData.Explosion == false ) // 不爆炸则是击中时才造成伤害
		{
			OwnerSkill.DamageTarget( game_beh );
			// 命中特效
			OwnerSkill.PlayEffectHit( game_beh );
			// 附加buff
			if( OwnerSkill.BuffIDs.Length > 0 )
			{
				OwnerSkill.AttatchBuffs( game_beh, false );
			}
		}
		if( game_beh is Avatar )
		{
			// 非英雄命中角色后不能再命中防守建筑物
			if( OwnerSkill.OwnerAvatar == null || OwnerSkill.OwnerAvatar.MyAvatarType != LocalData.AvatarType.Hero )
			{
				m_can_hit_building = false;
			}
		}
		if( ( OwnerSkill != null && game_beh is Building && OwnerSkill.Owner.MyAvatarType != LocalData.AvatarType.Hero ) ||
			( OwnerSkill.AffectNums > 0 && RemainCount <= 0 ) )
		{
			ExplodeBullet( GetLocalPosition, target );
		}
		else
			if( OwnerSkill.BulletHitPauseTime > 0f ) // 命中后立马停滞
			{
				StartCoroutine(StartBulletPause());
			}
	}

	/// <summary>
	/// Deactivating the object in RemoveBullet stops this coroutine before it clears the flag,
	/// which is why Create resets m_pause.
	/// </summary>
	private IEnumerator StartBulletPause()
	{
		m_pause = true;
		yield return new WaitForSeconds(OwnerSkill.BulletHitPauseTime);
		m_pause = false;
	}
	private void ExplodeBullet( Vector3 loc_pos, GameObject target )
	{
		// The step guard makes repeated calls act once. The first explosion pass runs immediately,
		// so Update's 0.5 s ticks are additional passes.
		if( m_cur_step == BulletStep.Fly || m_cur_step == BulletStep.WaitExplode )
		{
			m_cur_step = BulletStep.Explode;
			if( m_cur_audio_source != null )
			{
				m_cur_audio_source.Stop();
			}
			if( OwnerSkill.Explosion )
			{
				OwnerSkill.PlayEffectExplosion( loc_pos );
			}
			UpdateBulletExplosive();
		}
	}
	
	public void SetEnable( bool is_enable )
	{
		if( m_is_enable != is_enable )
		{
			m_is_enable = is_enable;
			gameObject.SetActive( m_is_enable );
		}
	}
	// 移除子弹
	public void RemoveBullet()
	{
		// Hides the bullet and moves it to x = -90000. Cleanup and both callbacks run only from
		// Explode; switching to Destroy makes a second call just hide it again.
		SetEnable( false );
		cachedTransform.localPosition = new Vector3( -90000f, 0f ,0f );
		if( m_cur_step == BulletStep.Explode )
		{
			m_cur_step = BulletStep.Destroy;
			if( m_cur_effect_obj != null )
			{
				m_cur_effect_obj.RemoveEffect();
				m_cur_effect_obj = null;
			}
			// 子弹实体已被移除
			if( OnBulletInstRemoved != null )
			{
				OnBulletInstRemoved( this );
			}
			// 触发事件
			if( OnBulletRemoved != null )
			{
				OnBulletRemoved( OwnerSkill, this );
			}
		}
	}
	
	// 进入爆炸阶段后不断寻求目标进行爆炸
	private void UpdateBulletExplosive()
	{
		// Each pass clears m_hit_list, so the same targets can be affected every tick, up to
		// AffectNums per pass, because each search is capped at RemainCount. Friendly candidates
		// (bit 1) come first, then enemies (bit 2, which needs a positive ExploseRange).
		// TryCanHitTargets caps the combined list in that order, and this pass only calls
		// AttatchBuffs on the result.
		if( m_cur_step == BulletStep.Explode )
		{
			// 每次爆炸重新计算命中
			m_hit_list.Clear();
			
			int target_team = OwnerSkill.Owner.TargetTeam;
			Vector3 explose_pos = GetLocalPosition;
			// With no flight distance, the explosion is centred on the caster rather than on the
			// bullet.
			if( OwnerSkill.FlytDistanceMax <= 0f )
			{
				explose_pos = OwnerSkill.Owner.cachedTransform.localPosition; // 爆炸中心点为施放者
			}
			
			List<GameBehaviour> list_targets = new List<GameBehaviour>();
			// 友方目标
			if( (OwnerSkill.TargetTypes&1) == 1 )
			{
				if( OwnerSkill.ExploseRange == 0f )
				{
					list_targets.Add( OwnerSkill.Owner ); // 爆炸范围为0表示作用于施放者
				}
				else
				{
					Avatar[] one_target_list = BattleManager.Instance.FindAvatarListByRange( explose_pos, 
						OwnerSkill.Owner.Team, OwnerSkill.AvatarTypes, OwnerSkill.ExploseRange, 
						0f, RemainCount, false, true );
					if( one_target_list != null )
					{
						for( int i = 0; i < one_target_list.Length; i++ )
						{
							list_targets.Add( one_target_list[i] );
						}
					}
					if( OwnerSkill.Owner is Avatar && OwnerSkill.Owner.Team == 0 && ( OwnerSkill.AvatarTypes&8 ) == 8 )
					{
						// Building checks measure from CurPos rather than from explose_pos.
						Building building = BattleManager.Instance.FindNearestBuilding( CurPos, false );
						if( building != null )
						{
							if( building.Team == target_team && building.FarFromHere( CurPos ) <= OwnerSkill.ExploseRange )
							{
								list_targets.Add( building );
							}
						}
					}
				}
			}
			
			if( OwnerSkill.ExploseRange > 0f && (OwnerSkill.TargetTypes&2) == 2 )
			{
				Avatar[] target_list = BattleManager.Instance.FindAvatarListByRange( explose_pos, target_team, 
					OwnerSkill.AvatarTypes, OwnerSkill.ExploseRange, 0f, RemainCount, 
					false, true );
				if( target_list != null )
				{
					for( int i = 0; i < target_list.Length; i++ )
					{
						list_targets.Add( target_list[i] );
					}
				}
				
				if( OwnerSkill.Owner is Avatar && OwnerSkill.Owner.Team == 0 && ( OwnerSkill.AvatarTypes&8 ) == 8 )
				{
					Building building = BattleManager.Instance.FindNearestBuilding( CurPos, false );
					if( building != null )
					{
						if(  building.FarFromHere( CurPos ) <= OwnerSkill.ExploseRange )
						{
							list_targets.Add( building );
						}
					}
				}
			}
			
			// 完成试图命中的队列
			list_targets = TryCanHitTargets( list_targets );
			
			for( int i = 0; i < list_targets.Count; i++ )
			{
				OwnerSkill.AttatchBuffs( list_targets[i], false );
			}

			list_targets.Clear();
			list_targets = null;
		}
	}
}
