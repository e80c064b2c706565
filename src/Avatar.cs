/*
 * Drives one in-game character on the home or battle map: it loads the character's stored instance
 * and table data, builds its body, horse, equipment and skill objects, totals its stats, and each
 * frame recovers HP and MP, walks it along queued waypoints and advances its death sequence.
 * Create must run first; it sets InstID, attaches the horse before the body mesh, and ResetState
 * then reaches UpdateSkills, UpdateEquips, UpdateModelsByGrowth and UpdateAtribValues through
 * UpdateProtoDatas. Static events from skills, avatar instances and equipment instances are
 * subscribed in Awake and removed in OnDestroy, and each handler ignores other characters by
 * checking an ID, the owner or list membership. Movement is a list of MovePosition entries that
 * UpdateWalkActionState and UpdateMovement consume, with arrival and check-in handled by StopWalk.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class Avatar : GameBehaviour
{
	/// <summary>
	/// The four static events are shared by every Avatar, so listeners get the avatar as an
	/// argument; the three events below them belong to one avatar.
	/// </summary>
	public static DgtOnAvatarSpawn OnAvatarSpawn;
	public static DgtOnAvatarDeath OnAvatarDeath;
	public static DgtOnAvatarAttribChange OnAvatarAttribChange;
	public static DgtOnAvatarTakeDamage OnAvatarTakeDamage;
	public DgtOnAvatarToDie OnAvatarToDie;
	public DgtOnAvatarStartMove OnAvatarStartMove;
	public DgtOnAvatarStopMove OnAvatarStopMove;

	/// <summary>
	/// Names of mesh child objects that UpdateMehsObjPoints binds to the matching point fields; an
	/// empty name means that point is never found by name.
	/// </summary>
	public string NeckPointName = string.Empty;
	public string HeadPointName = string.Empty;
	public string WeaponPointName = string.Empty;
	public string ToolPointName = string.Empty;
	public string EyePointName = string.Empty;
	public string CarryPointName = string.Empty;

	/// <summary>
	/// AI prefabs instantiated on demand as children; Awake and ResetState use the worker when a
	/// HomeManager exists and the fighter when only a BattleManager exists.
	/// </summary>
	public AvatarAIWorker PrefabAIWorker;
	public AvatarAIFighter PrefabAIFighter;

	private AvatarAIFighter m_cur_ai_fighter;
	/// <summary>
	/// Creates the fighter AI child on first read and caches it; it stays null without a prefab, so
	/// callers check for null.
	/// </summary>
	public AvatarAIFighter CurAIFighter
	{
		get
		{
			if ( m_cur_ai_fighter == null && PrefabAIFighter!=null && gameObject != null )
			{
				GameObject ai_obj = Common.CreateObject( PrefabAIFighter.gameObject , gameObject);
				m_cur_ai_fighter = ai_obj.GetComponent<AvatarAIFighter>();
				m_cur_ai_fighter.Create( this );
			}
			return m_cur_ai_fighter;
		}
	}

	private AvatarAIWorker m_cur_ai_worker;
	/// <summary>
	/// Same on-demand creation as CurAIFighter, for the worker AI.
	/// </summary>
	public AvatarAIWorker CurAIWorker
	{
		get
		{
			if ( m_cur_ai_worker == null && PrefabAIWorker != null && gameObject != null )
			{
				GameObject ai_obj = Common.CreateObject( PrefabAIWorker.gameObject , gameObject);
				m_cur_ai_worker = ai_obj.GetComponent<AvatarAIWorker>();
				m_cur_ai_worker.Create( this );
			}
			return m_cur_ai_worker;
		}
	}

	[HideInInspector]
	public int Sex = 1;

	/// <summary>
	/// Defaults only; UpdateAtribValues overwrites these from the instance, horse, equipment and
	/// attribute exchange tables.
	/// </summary>
	[HideInInspector]
	public float MoveSpeed = 150f;
	[HideInInspector]
	public float AttSpeed = 150f;
	[HideInInspector]
	public float HP = 150f;
	[HideInInspector]
	public float Att = 150f;
	[HideInInspector]
	public float ShootDistance = 100f;

	public AudioClip AudioOnClick;
	public AudioClip AudioOnDeath;
	public AudioClip AudioOnInvite;

	public GameObject PrefabTalk;
	public EffectBase PrefabEffectFloatUpHP;
	public EffectBase PrefabEffectUpgrade;
	private EffectBase m_cur_death_effect;
	private EffectBase m_cur_soul_effect;

	public AnimationClip AnimWalk;
	public AnimationClip AnimAtt;
	public AnimationClip AnimDie;
	public AnimationClip AnimIdle;
	public AnimationClip AnimHardAttack;

	[HideInInspector]
	public GameObject NeckPoint;
	[HideInInspector]
	public GameObject HeadPoint;
	[HideInInspector]
	public GameObject WeaponPoint;
	[HideInInspector]
	public GameObject ToolPoint;
	[HideInInspector]
	public GameObject EyePoint;
	[HideInInspector]
	public GameObject CarryPoint;

	[HideInInspector]
	public Building MyBuilding;

	/// <summary>
	/// Seconds added in batches of just over 0.1 s by Update; it starts high and ResetState sets it
	/// back to the same value.
	/// </summary>
	[HideInInspector]
	public float CurAutoTickTime = 100000f;

	private bool m_is_enable = true;

	private CroodsLibs.LocalData.AvatarData m_local_data;
	public CroodsLibs.LocalData.AvatarData MyData
	{
		get{
			return m_local_data;
		}
	}

	/// <summary>
	/// Looked up by InstID on every read, so it is null until Create sets InstID and whenever no
	/// instance has that ID.
	/// </summary>
	public CroodsLibs.AvatarInst MyInst
	{
		get{
			return CroodsLibs.AvatarInfo.Instance.GetAvatarInst( InstID );
		}
	}

	private Vector3 m_start_pos=Vector3.zero;
	[HideInInspector]
	public float DefaultY;

	[HideInInspector]
	public bool CurFaceToLeft;

	public List<Texture> UpgradeTextureList;

	private float m_cur_mp;
	/// <summary>
	/// Clamped to 0..MaxMP: with MaxMP 100, assigning 130 stores 100 and assigning -5 stores 0.
	/// Only the team 0 hero refreshes the battle MP bar.
	/// </summary>
	public float CurMP{
		get{ 
			return m_cur_mp;
		}
		set{ 
			float new_mp = value;
			if( new_mp > MaxMP )
			{
				new_mp = MaxMP;
			}else
			if( new_mp < 0 )
			{
				new_mp = 0;
			}
			m_cur_mp = new_mp;

			if( BattleManager.Instance!=null && Team == 0 && MyAvatarType == CroodsLibs.LocalData.AvatarType.Hero )
			{
				BattleManager.Instance.UpdateMPBar();
			}
		}
	}

	[HideInInspector]
	public float Physx;
	[HideInInspector]
	public float Strength;
	[HideInInspector]
	public float Intel;
	[HideInInspector]
	public float Agile;
	[HideInInspector]
	public float MaxFood;
	[HideInInspector]
	public float FoodRecover;
	[HideInInspector]
	public float MP;
	[HideInInspector]
	public float MPRecover;
	[HideInInspector]
	public float MaxMP;

	[HideInInspector]
	public float HPRecover;
	[HideInInspector]
	public int AttType;
	[HideInInspector]
	public float[] Defs;
	[HideInInspector]
	public float ShootDelay;
	[HideInInspector]
	public float SearchRange;

	[HideInInspector]
	public float CurHPRecover;
	[HideInInspector]
	public float CurMPRecover;
	[HideInInspector]
	public float[] CurDefs;
	[HideInInspector]
	public float CurMoveSpeed;
	[HideInInspector]
	public float CurAttSpeed;

	public float MakeupPhysx;
	public float MakeupStrength;
	public float MakeupIntel;
	public float MakeupAgile;

	[HideInInspector]
	public float WaitingToGoTime;

	private UIButton m_cur_pop_icon_btn;
	public UIButton CurPopIconButton{
		get{ 
			return m_cur_pop_icon_btn;
		}
	}

	private int m_order_id;
	[HideInInspector]
	public int CurOrderID
	{
		get{
			return m_order_id;
		}
		set{
			if( m_order_id != value )
			{
				m_order_id = value;

				if( m_order_id > 0 )
				{
					if( m_cur_pop_icon_btn==null && UIManager.Instance!=null )
					{
						GameObject icon_obj = UIManager.Instance.ShowAvatarIcon( gameObject , new Vector3(0,BodyRect.y+50,0) );
						m_cur_pop_icon_btn = icon_obj.GetComponent<UIButton>();
						EventDelegate.Add( m_cur_pop_icon_btn.onClick , OnClick );
					}
				}else
				if( m_order_id == 0 )
				{
					if( m_cur_pop_icon_btn!=null )
					{
						Destroy( m_cur_pop_icon_btn.gameObject );
						m_cur_pop_icon_btn = null;
					}
				}
			}
		}
	}

	private int m_total_battle_point;
	/// <summary>
	/// Recomputed on each read; only warriors get the range and attack speed factors. A warrior
	/// with ShootDistance 300 (factor 1.5), CurAttSpeed 120 (factor 2), MaxHP 1000, CurAtt 50 and
	/// CurDefs[0] 20 scores ceil(1000 × 50 × 2 × (1 + 2) × 1.5 / 10) = 45000. It reads CurDefs,
	/// which UpdateAtribValues fills.
	/// </summary>
	public int TotalBattlePoint
	{
		get{
			float attspeed_rate = 1f;
			float range_rate = 1f;
			if( MyAvatarType == CroodsLibs.LocalData.AvatarType.Warrior )
			{
				if( ShootDistance > 400f )
				{
					range_rate = 2f;
				}else
				if( ShootDistance > 200f )
				{
					range_rate = 1.5f;
				}
				attspeed_rate = CurAttSpeed / 60f;
			}
			m_total_battle_point = Mathf.CeilToInt( MaxHP * CurAtt * attspeed_rate * ( 1 + CurDefs[0]/10 ) * range_rate / 10f );

			return m_total_battle_point;
		}
	}

	/// <summary>
	/// Suffix appended to animation names by PlayAnimation; Carry turns Walk into LiveWalk_Carry.
	/// </summary>
	public enum AnimState
	{
		None=0,
		Carry=1,
	}

	private AnimState m_cur_anim_state = AnimState.None;
	public AnimState CurAnimState
	{
		get{
			return m_cur_anim_state;
		}
		set{
			m_cur_anim_state = value;
		}
	}

	[HideInInspector]
	public bool IsWalkAway;

	public bool AddToManager;

	/// <summary>
	/// Consumed front first: the head is the leg being walked, and the Target of the last entry is
	/// checked in on arrival.
	/// </summary>
	[HideInInspector]
	public BetterList<MovePosition> MoveTarPosQueue;
    [HideInInspector]
	public GameBehaviour CurMoveToTarget;
    [HideInInspector]
	public float CurIdlingTime;
	[HideInInspector]
	public System.DateTime CreateTime;

	private FightSkill m_normal_skill;
	/// <summary>
	/// Skills of this avatar in use right now, filled by OnSkillUse and emptied by
	/// OnSkillUseFinished.
	/// </summary>
	[HideInInspector]
	public BetterList<FightSkill> CurUsingSkillList;

	public FightSkill CurNormalSkill {
		get{
			return m_normal_skill;
		}
	}

	/// <summary>
	/// InitialSkillObject sorts skills by type: External ones go to m_skill_list, kept in ascending
	/// MP cost, Evolution ones here, and Internal ones to m_internal_skill_list, which
	/// UseInternalSkills fires when a battle starts.
	/// </summary>
	private BetterList<FightSkill> m_evo_skill_list;

	private BetterList<FightSkill> m_skill_list;
	public BetterList<FightSkill> SkillList
	{
		get{
			return m_skill_list;
		}
	}

	private BetterList<FightSkill> m_internal_skill_list;

	private BetterList<Equip> m_cur_equip_list;
	public BetterList<Equip> CurEquipList
	{
		get{
			return m_cur_equip_list;
		}
	}

	/// <summary>
	/// IDs of the equipment instances attached now; the equipment events use it to tell whether a
	/// change concerns this avatar.
	/// </summary>
	private BetterList<int> m_equip_inst_id_list;
	public BetterList<int> EquipInstIDList
	{
		get{
			return m_equip_inst_id_list;
		}
	}
	[HideInInspector]
	public Horse CurHorse;

	public override CroodsLibs.LocalData.AvatarType MyAvatarType
	{
		get{
			return MyData.MyType;
		}
	}

	public CroodsLibs.LocalData.HeroType MyHeroType
	{
		get{
			return MyData.MyHeroType;
		}
	}

	/// <summary>
	/// ToDie sets PlayAnim, Update moves to FadeOut once the Die animation has stopped, and
	/// RemoveAvatar sets Destroy.
	/// </summary>
	public enum DeathStep
	{
		None=0,
		PlayAnim=1,
		FadeOut=2,
		Destroy=3,
	}

	private DeathStep m_cur_death_step = DeathStep.None;
	private ActionStateMachine m_act_statemachine;
	/// <summary>
	/// Created on first read and bound to this avatar; ResetState puts it in IdleState.
	/// </summary>
	public ActionStateMachine CurActStateMachine
	{
		get
		{
			if( m_act_statemachine == null )
			{
				m_act_statemachine = new ActionStateMachine( this );
			}
			
			return m_act_statemachine;
		}
	}

	/// <summary>
	/// Same on-demand creation; ResetState puts it in NormalState, and CanExcuteActionState blocks
	/// actions while it is dead or out of control.
	/// </summary>
	private LiveStateMachine m_live_statemachine;
	public LiveStateMachine CurLiveStateMachine
	{
		get
		{
			if( m_live_statemachine == null )
			{
				m_live_statemachine = new LiveStateMachine( this );
			}
			
			return m_live_statemachine;
		}
	}
	
	/// <summary>
	/// Enum copy of the live state machine's current state, written by SaveLiveState and read by
	/// MoveForward, MoveBackward and ToDie.
	/// </summary>
	public enum AvatarLiveState
	{
		None=0,
		NormalState=1,
		HiddenState=2,
		OutofControlState=3,
		ThiefState=4,
		RunAway=5,
		DeadState=9,
	}

	[HideInInspector]
	public AvatarLiveState CurLiveState;

	private DragController m_drag_controller;

	private AvatarTalk m_cur_talk;
	/// <summary>
	/// Creates the speech bubble child on first read and leaves it inactive until it talks; the
	/// setter only replaces the cached reference.
	/// </summary>
	public AvatarTalk CurAvatarTalk
	{
		get
		{
			if( m_cur_talk == null && PrefabTalk != null )
			{
				GameObject talk_obj = Common.CreateObject( PrefabTalk , gameObject );
				m_cur_talk = talk_obj.GetComponent<AvatarTalk>();
				m_cur_talk.Create( this );
				m_cur_talk.gameObject.SetActive(false);
			}

			return m_cur_talk;
		}
		set
		{
			m_cur_talk = value;
		}
	}
	[HideInInspector]
	public BuildingProductItem MyProductItem;

	private GameBehaviour m_cur_checkin_target;

	[HideInInspector]
	public string PrefabName;

	private float m_cur_tick_time;

	/// <summary>
	/// Sign FaceTo applies to the x scale when facing right; facing left always uses -1.
	/// </summary>
	public float OrgDirX
	{
		get{
			return m_org_dir;
		}
		set{
			m_org_dir = value;
		}
	}

	private Common.GameState m_disp_mode;

	[HideInInspector]
	public GameObject HorseModelRoot;

	private EffectBase m_cur_floatup_effect;

	private GameObject m_cur_orderinfo_obj;
	private bool m_has_low_hp_dizzied;

	protected override void Awake ()
	{
		base.Awake ();

		// These static events keep a reference to this instance until OnDestroy removes the same
		// handlers, so both lists must stay in step.
		FightSkill.OnSkillUse += OnSkillUse;
		FightSkill.OnSkillFinished += OnSkillUseFinished;
		CroodsLibs.AvatarInfo.OnAvatarInstUpgrade += OnAvatarInstUpgrade;
		AvatarInst.OnAvatarInstUpdate += OnAvatarInstUpdate;
		AvatarInfo.OnAvatarInstEvolution += OnAvatarInstEvolution;
		AvatarInfo.OnAvatarInstChangeHorse += OnAvatarInstChangeHorse;
		AvatarInfo.OnAvatarInstStudySkill += OnAvatarInstStudySkill;
		CroodsLibs.EquipInfo.OnEquipInstUpgrade += OnEquipInstUpgrade;
		CroodsLibs.EquipInfo.OnEquipInstEvolution += OnEquipInstEvolution;

		// The lists are created here, before Create and Start run, because the event handlers and
		// UpdateEquips read them.
		m_internal_skill_list = new BetterList<FightSkill>();
		m_skill_list = new BetterList<FightSkill>();
		m_evo_skill_list = new BetterList<FightSkill>();
		CurUsingSkillList = new BetterList<FightSkill>();

		m_cur_equip_list = new BetterList<Equip>();

		m_equip_inst_id_list = new BetterList<int>();

		MoveTarPosQueue = new BetterList<MovePosition>();

		// Position tweens on the model root start disabled.
		TweenPosition[] tweens = ModelRoot.GetComponents<TweenPosition>();
		if( tweens != null )
		{
			for( int i=0;i<tweens.Length;i++ )
			{
				tweens[i].enabled = false;
			}
		}

		// The AI child is built now but kept disabled until ResetState enables it for avatars
		// created with AI; a home scene is checked before a battle scene.
		if( HomeManager.Instance != null )
		{
			if( CurAIWorker != null )
			{
				CurAIWorker.SetEnable(false);
			}
		}else
		if( BattleManager.Instance != null )
		{
			if( CurAIFighter != null )
			{
				CurAIFighter.SetEnable( false );
			}
		}

		// In battle one float-up damage effect is cached per avatar and reused by FloatUpHurt for
		// every hit.
		if( BattleManager.Instance != null )
		{
			if( PrefabEffectFloatUpHP != null )
			{
				m_cur_floatup_effect = EffectManager.Instance.CacheEffect( PrefabEffectFloatUpHP.gameObject , gameObject , false );
			}
		}

		m_is_enable = true;

		CurIdlingTime = 0f;

		// Cuts the name at the first parenthesis, so Warrior(Clone) becomes Warrior; a name
		// without one is kept whole.
		PrefabName = gameObject.name;
		int ch_index = PrefabName.IndexOf( "(" );
		if( ch_index > -1 )
		{
			PrefabName = PrefabName.Substring( 0 , ch_index );
		}

		// Starts as the model root; UpdateHorse places the horse under it and FaceTo flips it.
		HorseModelRoot = ModelRoot;
	}

	public void Create( int inst_id , Common.GameState mode , int team ,  bool has_ai ,bool for_disp )
	{
		// InstID must be set first because MyInst resolves through it; if no instance is found the
		// avatar keeps no data and ResetState never runs.
		InstID = inst_id;
		m_only_for_disp = for_disp;

		SetDispMode( mode );
	
		if( MyInst == null )
		{
			Debug.LogError( "AvatarInst = " + inst_id + " Not Found!" );
			return;
		}

		ProtoID = MyInst.ProtoID;

		m_local_data = LocalDataManager.Instance.DataBank.AvatarDB[ MyInst.ProtoID ];

		// The horse comes before the body mesh because UpdateHorse switches ModelRoot to the
		// horse's ride point, so UpdateMesh builds the body on the horse; points are bound once
		// the mesh exists.
		UpdateHorse( MyInst.HorseInstID );
		UpdateMesh( PrefabMesh , true );
		UpdateMehsObjPoints();

		ResetState( team , has_ai );
	}

	public void SetDispMode( Common.GameState mode )
	{
		m_disp_mode = mode;
	}

	/// <summary>
	/// Restarts the cached effect 50 units above the body height, capped at 450: with BodyRect.y
	/// 420 the label sits at 450, not 470.
	/// </summary>
	private void FloatUpHurt( float HurtHp )
	{
		if( m_cur_floatup_effect != null )
		{
			m_cur_floatup_effect.ResetState();

			Vector3 pos = new Vector3(0,BodyRect.y+50,0);
			if( pos.y > 450f )
			{
				pos.y = 450f;
			}
			m_cur_floatup_effect.cachedTransform.localPosition = pos;

			m_cur_floatup_effect.UpdateDamage( HurtHp );
		}
	}

	/// <summary>
	/// While a horse is attached the base clear is skipped and the current body mesh stays in
	/// place.
	/// </summary>
	protected override void ClearMesh()
	{
		if( CurHorse == null )
		{
			base.ClearMesh();
		}
	}

	protected override void OnDestroy ()
	{
		base.OnDestroy ();

		FightSkill.OnSkillUse -= OnSkillUse;
		FightSkill.OnSkillFinished -= OnSkillUseFinished;

		CroodsLibs.AvatarInfo.OnAvatarInstUpgrade -= OnAvatarInstUpgrade;
		AvatarInst.OnAvatarInstUpdate -= OnAvatarInstUpdate;
		AvatarInfo.OnAvatarInstEvolution -= OnAvatarInstEvolution;
		AvatarInfo.OnAvatarInstChangeHorse -= OnAvatarInstChangeHorse;
		AvatarInfo.OnAvatarInstStudySkill -= OnAvatarInstStudySkill;
		CroodsLibs.EquipInfo.OnEquipInstUpgrade -= OnEquipInstUpgrade;
		CroodsLibs.EquipInfo.OnEquipInstEvolution -= OnEquipInstEvolution;

		// Equipment, horse, death and soul effects, and every skill object created by
		// InitialSkillObject are destroyed here.
		ClearEquips();
		ClearHorse( CurHorse );

		if( m_cur_death_effect != null )
		{
			m_cur_death_effect.RemoveEffect();
		}

		if( m_cur_soul_effect != null )
		{
			m_cur_soul_effect.RemoveEffect();
		}

		if( m_normal_skill!=null )
		{
			Destroy( m_normal_skill.gameObject );
		}

		for( int i=0;i<m_skill_list.size;i++ )
		{
			if( m_skill_list[i] != null )
			{
				Destroy( m_skill_list[i].gameObject );
			}
		}
		m_skill_list.Clear();

		for( int i=0;i<m_evo_skill_list.size;i++ )
		{
			if( m_evo_skill_list[i] != null )
			{
				Destroy( m_evo_skill_list[i].gameObject );
			}
		}
		m_evo_skill_list.Clear();

		for( int i=0;i<m_internal_skill_list.size;i++ )
		{
			if( m_internal_skill_list[i] != null )
			{
				Destroy( m_internal_skill_list[i].gameObject );
			}
		}
		m_internal_skill_list.Clear();
	}

	private float m_total_dist;
	private float m_cur_dist;
	private float m_cur_move_tick_time;
	/// <summary>
	/// Display-only avatars skip the battle setup; in battle, Internal skills fire once here, after
	/// Awake and Create have filled the skill lists.
	/// </summary>
	protected override void Start ()
	{
		base.Start ();

		if ( m_only_for_disp ) 
		{
			return;
		}

		m_cur_tick_time = 0;

		if( BattleManager.Instance!=null )
		{
			UseInternalSkills();
		}
	}

	private bool m_model_visible=true;
	private BetterList<MeshRenderer> m_meshrender_list = new BetterList<MeshRenderer>();
	/// <summary>
	/// Hiding remembers exactly which renderers it switched off, so showing again re-enables only
	/// those, and renderers already off, such as point markers, stay off. A call with the current
	/// visibility does nothing.
	/// </summary>
	public void SetModelVisible( bool visible )
	{
		if( m_model_visible != visible )
		{
			m_model_visible = visible;
			if( m_model_visible )
			{
				for( int i=0;i<m_meshrender_list.size;i++ )
				{
					m_meshrender_list[i].enabled = true;
				}
				m_meshrender_list.Clear();
			}else
			{
				m_meshrender_list.Clear();
				for( int i=0;i<m_base_mesh_obj_list.size;i++ )
				{
					if( m_base_mesh_obj_list[i].enabled )
					{
						m_base_mesh_obj_list[i].enabled = false;
						m_meshrender_list.Add( m_base_mesh_obj_list[i] );
					}
				}
			}
		}
	}

	/// <summary>
	/// Scans the base renderers once; the else-if chain gives each renderer to the first unfilled
	/// point whose configured name it equals, and a point already set is never replaced. Shoot,
	/// weapon, hit, carry and tool points have their renderers hidden; neck and head points stay
	/// visible.
	/// </summary>
	private void UpdateMehsObjPoints()
	{
		for( int i=0;i<m_base_mesh_obj_list.size;i++ )
		{
			MeshRenderer mesh = m_base_mesh_obj_list[i];
			string mesh_obj_name = mesh.gameObject.name;
			if( ShootPoint==null && !string.IsNullOrEmpty( ShootPointName ) && mesh_obj_name.CompareTo( ShootPointName )==0 )
			{
				ShootPoint = mesh.gameObject;
                mesh.enabled = false;
			}else
			if( NeckPoint==null && !string.IsNullOrEmpty( NeckPointName ) && mesh_obj_name.CompareTo( NeckPointName )==0 )
			{
				NeckPoint = mesh.gameObject;
			}else
			if( HeadPoint==null && !string.IsNullOrEmpty( HeadPointName ) && mesh_obj_name.CompareTo( HeadPointName )==0 )
			{
				HeadPoint = mesh.gameObject;
			}else
			if( WeaponPoint==null && !string.IsNullOrEmpty( WeaponPointName ) && mesh_obj_name.CompareTo( WeaponPointName )==0 )
			{
				WeaponPoint = mesh.gameObject;
                mesh.enabled = false;
			}else
			if( HitPoint==null && !string.IsNullOrEmpty( HitPointName ) && mesh_obj_name.CompareTo( HitPointName )==0 )
			{
				HitPoint = mesh.gameObject;
                mesh.enabled = false;
			}else
			if( CarryPoint==null && !string.IsNullOrEmpty( CarryPointName ) && mesh_obj_name.CompareTo( CarryPointName )==0 )
			{
				CarryPoint = mesh.gameObject;
                mesh.enabled = false;
			}else
			if( ToolPoint==null && !string.IsNullOrEmpty( ToolPointName ) && mesh_obj_name.CompareTo( ToolPointName )==0 )
			{
				ToolPoint = mesh.gameObject;
                mesh.enabled = false;
			}else
			{
				// Unmatched objects whose name contains Point are hidden markers; EyePoint takes
				// the configured name if one is set, otherwise the first object whose name
				// contains Eye.
				if( mesh_obj_name.Contains("Point") )
				{
					mesh.enabled = false;
				}

				if( EyePoint==null )
				{
					if( !string.IsNullOrEmpty( EyePointName ) && mesh_obj_name.CompareTo( EyePointName )==0 )
					{
						EyePoint = mesh.gameObject;
					}else
					if( mesh_obj_name.Contains("Eye") )
					{
						EyePoint = mesh.gameObject;
					}
				}
			}
		}

		// Without a named hit point, hits aim at the model root.
		if( HitPoint==null )
		{
			HitPoint = GetModelRoot();
		}
	}

	/// <summary>
	/// Once the base has applied the color, the eye point is excluded from it.
	/// </summary>
	protected override void UpdateMeshColor(MeshRenderer[] meshs)
	{
		base.UpdateMeshColor (meshs);

		if( CurMeshColor != null )
		{
			CurMeshColor.SetExcludePoints( new string[]{EyePointName} );
		}
	}

	/// <summary>
	/// A newly learned skill is created at once and routed into its list like the initial skills;
	/// the External list is not re-sorted here.
	/// </summary>
	private void OnAvatarInstStudySkill(int inst_id , int skill_id)
	{
		if( inst_id == MyInst.ID )
		{
			InitialSkillObject( skill_id );
		}
	}

	/// <summary>
	/// UpdateSkills builds the skill lists only while this is false.
	/// </summary>
	private bool m_skill_initialied;
	/// <summary>
	/// Later calls only clear the in-use list. Sorting by ascending MP cost lets AutoUseSkill try
	/// the cheapest skill first. Team 1 warriors whose tribe has a positive account ID get +0.3 on
	/// their External skill chances.
	/// </summary>
	public void UpdateSkills()
	{
		CurUsingSkillList.Clear();

		if( !m_skill_initialied )
		{
			m_skill_initialied = true;
			
			for( int i=0;i<MyInst.SkillIDs.Length;i++ )
			{
				int skill_id = MyInst.SkillIDs[i];
				InitialSkillObject( skill_id );
			}

			m_skill_list.Sort( CompareSkillByMP );

			if( Team == 1&&MyInst.MyTribeInst!=null && MyInst.MyTribeInst.AccountID > 0 && MyAvatarType == CroodsLibs.LocalData.AvatarType.Warrior )
			{
				BoostSkillChance( true , 0.3f );
			}
		}		
	}

	/// <summary>
	/// Returns null for IDs at or below zero, IDs missing from the skill table or missing prefabs;
	/// the prefab path is the avatar type name, a slash and the skill's prefab name.
	/// </summary>
	private FightSkill InitialSkillObject( int skill_id )
	{
		FightSkill fight_skill = null;

		if( skill_id > 0 && CroodsLibs.LocalDataManager.Instance.DataBank.SkillDB.ContainsKey(skill_id) )
		{
			CroodsLibs.LocalData.SkillData skill_data = CroodsLibs.LocalDataManager.Instance.DataBank.SkillDB[ skill_id ];
			string prefab_name = MyAvatarType.ToString() + "/" + skill_data.PrefabName;
			GameObject prefab = (GameObject)ResourceManager.Instance.Load( ResourceManager.ResourceType.Skill , prefab_name );
			if( prefab != null )
			{
				GameObject prefab_obj = Common.CreateObject( prefab , gameObject );
				fight_skill = prefab_obj.GetComponent<FightSkill>();
				if( fight_skill != null )
				{
					fight_skill.Create( this , skill_id );

					// A later NormalAttack skill replaces the stored one and resets ShootDelay;
					// bosses also take its fire sound as their click sound.
					if( fight_skill.MyData.MyType == CroodsLibs.LocalData.SkillType.NormalAttack )
					{
						m_normal_skill = fight_skill;
						ShootDelay = m_normal_skill.ShootDelay;

						if( MyAvatarType == CroodsLibs.LocalData.AvatarType.Boss )
						{
							AudioOnClick = m_normal_skill.AudioOnFire;
						}
					}else
						if( fight_skill.MyData.MyType == CroodsLibs.LocalData.SkillType.External )
					{
						m_skill_list.Add( fight_skill );

						// An External skill with a class above zero also creates the sub-skill for
						// that class by a recursive call, which files it by the sub-skill's own
						// type.
						int sk_class = MyInst.GetSkillClasses( skill_id );
						if( sk_class > 0 )
						{
							CroodsLibs.LocalData.SkillData sub_skill_data = CroodsLibs.LocalDataManager.Instance.DataBank.GetSkillDataByParentAndClasses( skill_id , sk_class ) ;
							if( sub_skill_data!=null )
							{
								InitialSkillObject( sub_skill_data.ID );
							}
						}
					}else
						if( fight_skill.MyData.MyType == CroodsLibs.LocalData.SkillType.Internal )
					{
						// Heroes keep Internal skills only on team 0; every other avatar type
						// keeps them on any team.
						if( MyAvatarType != CroodsLibs.LocalData.AvatarType.Hero || Team== 0)
						{
							m_internal_skill_list.Add( fight_skill );
						}
					}else
						if( fight_skill.MyData.MyType == CroodsLibs.LocalData.SkillType.Evolution )
					{
						m_evo_skill_list.Add( fight_skill );
					}
				}
			}
		}

		return fight_skill;
	}

	public void ClearAllBullets()
	{
		for( int i=0;i<m_internal_skill_list.size;i++ )
		{
			m_internal_skill_list[i].ClearBullet();
		}

		for( int i=0;i<m_skill_list.size;i++ )
		{
			m_skill_list[i].ClearBullet();
		}

		if( m_normal_skill != null )
		{
			m_normal_skill.ClearBullet();
		}
	}

	/// <summary>
	/// Drops only the first matching entry from the list for the skill's table type; the skill
	/// object is not destroyed here, and an Internal skill clears its bullets first.
	/// </summary>
	private void RemoveSkillByID( int skill_id )
	{
		CroodsLibs.LocalData.SkillData sk_data = CroodsLibs.LocalDataManager.Instance.DataBank.SkillDB[ skill_id ];
		if( sk_data.MyType == CroodsLibs.LocalData.SkillType.NormalAttack )
		{
			if( m_normal_skill != null && m_normal_skill.MyData.ID == skill_id )
			{
				m_normal_skill = null;
			}
		}else
		if( sk_data.MyType == CroodsLibs.LocalData.SkillType.External )
		{
			for( int i=0;i<m_skill_list.size;i++ )
			{
				FightSkill f_skill = m_skill_list[i];
				if( f_skill.MyData.ID == skill_id )
				{
					m_skill_list.RemoveAt( i );
					break;
				}
			}
		}else
		if( sk_data.MyType == CroodsLibs.LocalData.SkillType.Internal )
		{
			for( int i=0;i<m_internal_skill_list.size;i++ )
			{
				FightSkill f_skill = m_internal_skill_list[i];
				if( f_skill.MyData.ID == skill_id )
				{
					f_skill.ClearBullet();
					m_internal_skill_list.RemoveAt( i );
					break;
				}
			}
		}else
		if( sk_data.MyType == CroodsLibs.LocalData.SkillType.Evolution )
		{
			for( int i=0;i<m_evo_skill_list.size;i++ )
			{
				FightSkill f_skill = m_evo_skill_list[i];
				if( f_skill.MyData.ID == skill_id )
				{
					m_evo_skill_list.RemoveAt( i );
					break;
				}
			}
		}
	}

	/// <summary>
	/// Ascending Cost order for sorting the External list.
	/// </summary>
	private int CompareSkillByMP( FightSkill skill0 , FightSkill skill1 )
	{
		return skill0.Cost.CompareTo( skill1.Cost );
	}

	/// <summary>
	/// Fires each Internal skill at the current target, which may still be null when the battle
	/// starts.
	/// </summary>
	public void UseInternalSkills()
	{
		for( int i=0;i<m_internal_skill_list.size;i++ )
		{
			m_internal_skill_list[i].UseSkill( CurTarget );
		}
	}

	/// <summary>
	/// Only equipment attached to this avatar triggers a recalculation; evolution also reloads the
	/// equipment's prefab first.
	/// </summary>
	private void OnEquipInstUpgrade( CroodsLibs.EquipInst inst )
	{
		if( m_equip_inst_id_list.Contains( inst.ID ) )
		{
			UpdateAtribValues();
		}
	}

	private void OnEquipInstEvolution( CroodsLibs.EquipInst inst )
	{
		if( m_equip_inst_id_list.Contains( inst.ID ) )
		{
			ChangeEquip( inst );
			UpdateAtribValues();
		}
	}

	/// <summary>
	/// Replaces the mesh under ModelRoot, turns on every renderer in it and rebuilds the base
	/// renderer list from scratch; UpdateEquips(true) then re-attaches equipment into the new list.
	/// Only a base mesh is stored as the body object that UpdateHorse reparents.
	/// </summary>
	public void UpdateMesh( GameObject prefab_mesh, bool base_mesh )
	{
		PrefabMesh = prefab_mesh;

		ClearMesh();

		CreatedMesh = Common.CreateMeshObject( PrefabMesh , ModelRoot );

		MeshRenderer[] meshs = CreatedMesh.GetComponentsInChildren< MeshRenderer >();

        m_base_mesh_obj_list.Clear();
        for ( int i = 0; i < meshs.Length; i++)
        {
        	MeshRenderer mesh = meshs[i];
            mesh.enabled = true;
            m_base_mesh_obj_list.Add(mesh);
        }
		
		if( base_mesh )
		{
			m_cur_base_mesh_obj = CreatedMesh;
		}

		UpdateEquips( true );
		
	}

	private bool m_has_ai;
	/// <summary>
	/// Puts the avatar back to its starting condition: reactivates it, sets team and, in battle, a
	/// new warrior ID and HP bar, moves it to the start position, clears movement, buffs, color and
	/// death progress, and resets both state machines before enabling AI.
	/// </summary>
	public void ResetState( int team , bool has_ai )
	{
		Common.DebugLog( LogLevel.Test , "Start ResetState" );
		SetEnable( true );

		Team = team;
		m_has_ai = has_ai;
		if( BattleManager.Instance != null )
		{
			GameBehaviorID = BattleManager.Instance.GetNewWarriorID();

			InitialHPBar();
		}

		SetPosition( m_start_pos );

		CurAutoTickTime = 100000f;
		m_outofcontrol_count = 0;
		m_cur_death_step = DeathStep.None;
		IsWalkAway = false;

		MyBuilding = null;

		CreateTime = MyInst.CreateTime;

		WaitingToGoTime = 0;

		CurTarget = null;

		CancelWalk(true);
		ClearBuffs();
		if( CurMeshColor != null )
		{
			CurMeshColor.ResetColor();
		}

		CurAnimState = AnimState.None;
		m_cur_anim_speed = 1f;

		m_has_low_hp_dizzied = false;

		CurLiveStateMachine.SetCurState( NormalState.Instance );
		CurActStateMachine.SetCurState( IdleState.Instance );

		if( m_has_ai )
		{
			if( HomeManager.Instance != null )
			{
				if( CurAIWorker != null )
				{
					CurAIWorker.SetEnable(true);
				}
			}else
			if( BattleManager.Instance != null )
			{
				if( CurAIFighter != null )
				{
					CurAIFighter.SetEnable( true );
				}
			}
		}

		// Stats reload only when prototype or grade differ from the last load; the remembered
		// values start at zero, so the first call normally loads. HP is refilled afterwards in
		// either case.
		UpdateProtoDatas();

		m_cur_hp = HP;

		// Spawn is announced last, once stats and HP are set.
		if( OnAvatarSpawn != null )
		{
			OnAvatarSpawn( this );
		}

		Common.DebugLog( LogLevel.Test , "Finish ResetState" );
	}

	/// <summary>
	/// Prototype and grade last loaded by UpdateProtoDatas.
	/// </summary>
	private int m_last_grade;
	private int m_last_proto_id;
	/// <summary>
	/// Attributes are computed last because they add bonuses from the equipment instances and the
	/// horse.
	/// </summary>
	private void UpdateProtoDatas()
	{
		if( m_last_proto_id != MyInst.ProtoID || m_last_grade != MyInst.Grade )
		{
			m_last_proto_id = MyInst.ProtoID;
			m_last_grade = MyInst.Grade;

			m_local_data = LocalDataManager.Instance.DataBank.AvatarDB[ MyInst.ProtoID ];
			UpdateSkills();
			UpdateEquips( false );
			UpdateModelsByGrowth();
			UpdateAtribValues();
		}
	}

	/// <summary>
	/// States not listed leave CurLiveState unchanged.
	/// </summary>
	public void SaveLiveState( State bstate )
	{
		if( bstate is HiddenState )
		{
			CurLiveState = AvatarLiveState.HiddenState;
		}else
		if( bstate is ThiefState )
		{
			CurLiveState = AvatarLiveState.ThiefState;
		}else
			if( bstate is NormalState )
		{
			CurLiveState = AvatarLiveState.NormalState;
		}else
			if( bstate is RunAwayState )
		{
			CurLiveState = AvatarLiveState.RunAway;
		}else
			if( bstate is DeadState )
		{
			CurLiveState = AvatarLiveState.DeadState;
		}else
			if( bstate is OutofControlState )
		{
			CurLiveState = AvatarLiveState.OutofControlState;
		}
	}

	/// <summary>
	/// The base class counts out-of-control effects; the state changes only on first entry, and
	/// ReleaseOutOfControl reverts to the previous live state only once the count is back at zero.
	/// </summary>
	public override void AppendOutOfControl ()
	{
		base.AppendOutOfControl ();

		if( !( CurLiveStateMachine.CurState is OutofControlState ) )
		{
			CurLiveStateMachine.ChangeState( OutofControlState.Instance );
		}
	}

	public override void ReleaseOutOfControl ()
	{
		base.ReleaseOutOfControl ();

		if( m_outofcontrol_count == 0 && CurLiveStateMachine.CurState is OutofControlState )
		{
			CurLiveStateMachine.RevertToPrevState();
		}
	}

	/// <summary>
	/// Attribute types other than the four listed return 0.
	/// </summary>
	public float GetAttribValueByType( CroodsLibs.LocalData.AttribType atype )
	{
		float attrib_value = 0;
		switch( atype )
		{
		case CroodsLibs.LocalData.AttribType.Physx:
			attrib_value = Physx;
			break;
		case CroodsLibs.LocalData.AttribType.Agile:
			attrib_value = Agile;
			break;
		case CroodsLibs.LocalData.AttribType.Intel:
			attrib_value = Intel;
			break;
		case CroodsLibs.LocalData.AttribType.Stength:
			attrib_value = Strength;
			break;
		}

		return attrib_value;
	}

	/// <summary>
	/// Applies the look for the current grade: the grade table's equipment either swaps the whole
	/// body mesh (ExchangeBody) or is attached once as upgrade equipment with instance ID 0, and
	/// its texture index swaps matching material textures.
	/// </summary>
	private void UpdateModelsByGrowth()
	{
		CroodsLibs.LocalData.RoleGradeExpData grade_data = LocalDataManager.Instance.DataBank.GetRoleGradeExp( MyData.GradeExpID , MyInst.Grade );

		if( grade_data != null )
		{
			if( grade_data.EquipID > 0 && LocalDataManager.Instance.DataBank.EquipDB.ContainsKey( grade_data.EquipID ) )
			{
				EquipData equip_data = LocalDataManager.Instance.DataBank.EquipDB[ grade_data.EquipID ];
				if( !string.IsNullOrEmpty( equip_data.PrefabName ) )
				{
					GameObject prefab_obj = (GameObject)ResourceManager.Instance.Load( ResourceManager.ResourceType.Equip, equip_data.PrefabName );
					Equip upgrade_equip = prefab_obj.GetComponent<Equip>();
					if( upgrade_equip.ExchangeBody )
					{
						UpdateMesh( upgrade_equip.PrefabMesh , false );
						UpdateMehsObjPoints();
					}else
					{
						// The upgrade equipment is re-attached only when none exists or it has
						// left the equipment list, such as after ClearEquips.
						if( m_cur_upgrade_equip==null || !CurEquipList.Contains( m_cur_upgrade_equip ) )
						{
							if( m_cur_upgrade_equip!= null )
							{
								Destroy( m_cur_upgrade_equip.gameObject );
							}

							m_cur_upgrade_equip = AttachEquipByPrefab( prefab_obj , 0 , equip_data.MyType );
						}
					}
				}
			}

			if ( UpgradeTextureList != null )
			{
				// TextureIndex counts from 1: index 2 selects UpgradeTextureList[1], and 0 means
				// no swap. A material takes the texture only when the first four characters of
				// both texture names match.
				if( grade_data.TextureIndex > 0 && UpgradeTextureList.Count >= grade_data.TextureIndex  )
				{
					Texture upgrade_texture = UpgradeTextureList[grade_data.TextureIndex-1];
					
					for ( int i = 0; i < CurMeshRenders.Length; i++ )
					{
						MeshRenderer mesh = CurMeshRenders[i];
						Material mat = Common.GetMaterial(mesh);
						if ( mat!=null && mat.mainTexture!=null &&  upgrade_texture.name.Substring(0,4) == mat.mainTexture.name.Substring(0,4) )
						{
							mat.mainTexture = upgrade_texture;
						}
					}
				}
			}
		}

	}

	/// <summary>
	/// Time of the last removal in CommonManager's CurDateTimeOA units, set by RemoveAvatar.
	/// </summary>
	private double m_last_death_time_oa;

	/// <summary>
	/// Totals stats in a fixed order: instance values, horse bonuses, each equipment instance, then
	/// the attribute exchange table, which converts the four attributes into other stats and so
	/// already includes the horse and equipment additions.
	/// </summary>
	public void UpdateAtribValues()
	{
		Common.DebugLog( LogLevel.Test , "Start ResetAtribValues" );
		AttType = MyInst.AttType;
		ShootDistance = MyData.ShootDistance;

		HP = MyInst.CurHP;
		HPRecover = MyInst.CurHPRecover;
		
		MaxFood = MyInst.MaxFood;
		FoodRecover = MyInst.CurFoodRecover;
		
		MP = MyInst.CurMP;
		MPRecover = MyInst.CurMPRecover;
		
		MoveSpeed = MyInst.CurMoveSpeed;
		AttSpeed = MyInst.CurAttSpeed;
		Att = MyInst.CurAtt;
		Defs = new float[]{ MyInst.CurDef , 0,0,0,0 };
		
		
		Physx = MyInst.GetAttribValueByType( CroodsLibs.LocalData.AttribType.Physx ) ;
		Strength = MyInst.GetAttribValueByType( CroodsLibs.LocalData.AttribType.Stength ) ;
		Intel = MyInst.GetAttribValueByType( CroodsLibs.LocalData.AttribType.Intel ) ;
		Agile = MyInst.GetAttribValueByType( CroodsLibs.LocalData.AttribType.Agile ) ;
		

		// Bonuses grow with grade as value + growth × (grade - 1): a horse Physx of 5 with growth
		// 2 at grade 3 adds 5 + 2 × 2 = 9. Stats other than the four attributes are added only
		// when the horse's base value is positive.
		if( MyInst.HorseInstID > 0 && LocalDataManager.Instance.DataBank.HorseDB.ContainsKey( MyInst.HorseInstID ) )
		{
			HorseData horse_data = LocalDataManager.Instance.DataBank.HorseDB[ MyInst.HorseInstID ];
			if( LocalDataManager.Instance.DataBank.HorseGradeGrowthDB.ContainsKey( horse_data.GradeGrowthID ) )
			{
				HorseGradeGrowthData grow_data = LocalDataManager.Instance.DataBank.HorseGradeGrowthDB[ horse_data.GradeGrowthID ];
				int g_index = CurHorse.MyData.Grade-1;
				
				Physx += horse_data.Physx + grow_data.Physx * g_index;
				Strength += horse_data.Stength + grow_data.Stength * g_index;
				Intel += horse_data.Intel + grow_data.Intel * g_index;
				Agile += horse_data.Agile + grow_data.Agile * g_index;
				
				if( horse_data.HP > 0 )
				{
					HP += horse_data.HP + grow_data.HP * g_index;
				}
				if( horse_data.HPRecover > 0 )
				{
					HPRecover += horse_data.HPRecover + grow_data.HPRecover * g_index;
				}
				
				if( horse_data.MP > 0 )
				{
					MP += horse_data.MP + grow_data.MP * g_index;
				}
				if( horse_data.MPRecover > 0 )
				{
					MPRecover += horse_data.MPRecover + grow_data.MPRecover * g_index;
				}
				
				if( horse_data.Food > 0 )
				{
					MaxFood += horse_data.Food + grow_data.Food * g_index;
				}
				if( horse_data.FoodRecover > 0 )
				{
					FoodRecover += horse_data.FoodRecover + grow_data.FoodRecover * g_index;
				}
				
				if( horse_data.MoveSpeed > 0 )
				{
					MoveSpeed += horse_data.MoveSpeed + grow_data.MoveSpeed * g_index;
				}
				if( horse_data.AttSpeed > 0 )
				{
					// Attack speed bonuses multiply: 100 with a bonus of 0.1 becomes 110, and a
					// second 0.1 bonus gives 121.
					AttSpeed *= 1 + ( horse_data.AttSpeed + grow_data.AttSpeed * g_index );
				}
				// Attack bonuses count only when their attack type matches this avatar's.
				if( horse_data.Att > 0 && horse_data.AttType == AttType )
				{
					Att += horse_data.Att + grow_data.Att * g_index;
				}
				
				for( int i=0;i<horse_data.Defs.Length;i++ )
				{
					if( horse_data.Defs[i] > 0  )
					{
						Defs[i] += horse_data.Defs[i] + grow_data.Defs[i] * g_index;
					}
				}
			}
		}
		

		// Each equipment instance follows the same value + growth × (grade - 1) rule with its own
		// grade.
		for( int i=0;i<MyInst.EquipInstList.Count;i++ )
		{
			EquipInst e_inst = MyInst.EquipInstList[i];
			if( e_inst != null && LocalDataManager.Instance.DataBank.EquipDB.ContainsKey( e_inst.ProtoID ) )
			{
				EquipData equip_data = LocalDataManager.Instance.DataBank.EquipDB[ e_inst.ProtoID ];
				
				if( LocalDataManager.Instance.DataBank.EquipGradeGrowthDB.ContainsKey( equip_data.GradeGrowthID ) )
				{
					CroodsLibs.LocalData.EquipGradeGrowthData grow_data = LocalDataManager.Instance.DataBank.EquipGradeGrowthDB[ equip_data.GradeGrowthID ];
					int g_index = e_inst.Grade-1;
					
					Physx += equip_data.Physx + grow_data.Physx * g_index;
					Strength += equip_data.Stength + grow_data.Stength * g_index;
					Intel += equip_data.Intel + grow_data.Intel * g_index;
					Agile += equip_data.Agile + grow_data.Agile * g_index;
					
					if( equip_data.HP > 0 )
					{
						HP += equip_data.HP + grow_data.HP * g_index;
					}
					if( equip_data.HPRecover > 0 )
					{
						HPRecover += equip_data.HPRecover + grow_data.HPRecover * g_index;
					}
					
					if( equip_data.MP > 0 )
					{
						MP += equip_data.MP + grow_data.MP * g_index;
					}
					if( equip_data.MPRecover > 0 )
					{
						MPRecover += equip_data.MPRecover + grow_data.MPRecover * g_index;
					}
					
					if( equip_data.Food > 0 )
					{
						MaxFood += equip_data.Food + grow_data.Food * g_index;
					}
					if( equip_data.FoodRecover > 0 )
					{
						FoodRecover += equip_data.FoodRecover + grow_data.FoodRecover * g_index;
					}
					
					if( equip_data.MoveSpeed > 0 )
					{
						MoveSpeed += equip_data.MoveSpeed + grow_data.MoveSpeed * g_index;
					}
					if( equip_data.AttSpeed > 0 )
					{
						AttSpeed *= 1 + ( equip_data.AttSpeed + grow_data.AttSpeed * g_index );
					}
					if( equip_data.Att > 0 && equip_data.AttType == AttType )
					{
						Att += equip_data.Att + grow_data.Att * g_index;
					}
					
					for( int j=0;j<equip_data.Defs.Length;j++ )
					{
						if( equip_data.Defs[j] > 0  )
						{
							Defs[j] += equip_data.Defs[j] + grow_data.Defs[j] * g_index;
						}
					}
				}
			}
		}

		// Keys 1 to 4 are looked up for this avatar type; the row's AttribType selects Physx,
		// Strength, Intel or Agile, and any other value gives 0, so the row adds nothing.
		for( int i=0;i<4;i++ )
		{
			int role_type = (int)( MyAvatarType );
			int atrib_type = ( i + 1 );
			if( LocalDataManager.Instance.DataBank.RoleAttribExchangeDB.ContainsKey( role_type ) && LocalDataManager.Instance.DataBank.RoleAttribExchangeDB[ role_type ].ContainsKey( atrib_type ) )
			{
				CroodsLibs.LocalData.RoleAttribExchangeData ch_data = LocalDataManager.Instance.DataBank.RoleAttribExchangeDB[ role_type ][ atrib_type ];

				float atrib_value = 0;
				switch( ch_data.AttribType )
				{
				case 1:
					atrib_value = Physx;
					break;
				case 2:
					atrib_value = Strength;
					break;
				case 3:
					atrib_value = Intel;
					break;
				case 4:
					atrib_value = Agile;
					break;
				}
				
				// Each bonus scales with the chosen attribute: HP 10 per point with Physx 20 adds
				// 200 HP.
				if( ch_data.HP > 0 )
				{
					HP += ch_data.HP * atrib_value;
				}
				if( ch_data.HPRecover > 0 )
				{
					HPRecover += ch_data.HPRecover * atrib_value;
				}
				
				if( ch_data.MP > 0 )
				{
					MP += ch_data.MP * atrib_value;
				}
				if( ch_data.MPRecover > 0 )
				{
					MPRecover += ch_data.MPRecover * atrib_value;
				}
				
				if( ch_data.MoveSpeed > 0 )
				{
					MoveSpeed += ch_data.MoveSpeed * atrib_value;
				}
				if( ch_data.AttSpeed > 0 )
				{
					AttSpeed *= 1 + ( ch_data.AttSpeed * atrib_value );
				}
				if( ch_data.Att > 0 && ch_data.AttType == AttType )
				{
					Att += ch_data.Att * atrib_value;
				}
				
				for( int j=0;j<ch_data.Defs.Length;j++ )
				{
					if( ch_data.Defs[j] > 0  )
					{
						Defs[j] += ch_data.Defs[j] * atrib_value;
					}
				}
			}
		}

		// After every recalculation MP starts empty and HP full; CurDefs shares the Defs array, so
		// writing either changes both.
		MaxMP = MP;
		CurMP = 0;
		CurMPRecover = MPRecover;
		
		MaxHP = HP;
		m_cur_hp = HP;
		CurHPRecover = HPRecover;
		
		CurMoveSpeed = MoveSpeed;
		CurAttSpeed = AttSpeed;
		CurAtt = Att;
		CurDefs = Defs;

		if( OnAvatarAttribChange != null )
		{
			OnAvatarAttribChange( this );
		}

		Common.DebugLog( LogLevel.Test , "Finish ResetAtribValues" );
	}

	/// <summary>
	/// Deleted instances are ignored.
	/// </summary>
	private void OnAvatarInstUpdate( AvatarInst inst )
	{
		if( !inst.IsDelete && InstID == inst.ID )
		{
			UpdateAtribValues();
		}
	}

	/// <summary>
	/// Reloads table data for the possibly changed prototype, plays the upgrade effect,
	/// recalculates stats, then applies the grade look; skills are not rebuilt here.
	/// </summary>
	private void OnAvatarInstUpgrade( AvatarInst inst )
	{
		if( InstID == inst.ID )
		{		
			ProtoID = MyInst.ProtoID;
			m_local_data = LocalDataManager.Instance.DataBank.AvatarDB[ MyInst.ProtoID ];

			if( PrefabEffectUpgrade!=null )
			{
				EffectManager.Instance.CreateEffect( true, PrefabEffectUpgrade.gameObject , this.gameObject );
			}

			UpdateAtribValues();
			UpdateModelsByGrowth();
		}
	}

	/// <summary>
	/// Goes through UpdateProtoDatas, which rebuilds only when prototype or grade differ from the
	/// last load.
	/// </summary>
	private void OnAvatarInstEvolution( AvatarInst inst , int old_proto_id , int new_proto_id )
	{
		if( inst.ID == MyInst.ID )
		{
			UpdateProtoDatas();
		}
	}

	/// <summary>
	/// Shows a three-second speech bubble and moves the camera to this avatar; after 3 s the
	/// coroutine ends the cheer and, when given, moves the camera back to last_place.
	/// </summary>
	public void PlayAndTalk( bool cheer , string words , GameBehaviour last_place )
	{
		if( cheer )
		{
			Common.PlaySound( AudioOnInvite );
			CurActStateMachine.ChangeState( CheerState.Instance );
		}else
		{
			Common.PlaySound( AudioOnClick );
		}


		CurAvatarTalk.Talk(false, words , 200 , 3 );

		WorldManager.Instance.MoveCameraToTarget( this , 0 , 1f );

		StartCoroutine( WaitToContinue( cheer , 3f , last_place ) );
	}

	/// <summary>
	/// Cheers for one second, then returns to the previous action state.
	/// </summary>
	public void StartCheering( float delay )
	{
		Common.PlaySound( AudioOnInvite );
		CurActStateMachine.ChangeState( CheerState.Instance );

		StartCoroutine( WaitToContinue( true , 1f , null ) );
	}

	/// <summary>
	/// Runs on this object, so deactivating it through SetEnable(false) stops the wait.
	/// </summary>
	private IEnumerator WaitToContinue( bool cheer , float delay , GameBehaviour last_place )
	{
		yield return new WaitForSeconds( delay );

		if( cheer )
		{
			CurActStateMachine.RevertToPrevState();
		}
		if( last_place != null )
		{
			WorldManager.Instance.MoveCameraToTarget( last_place , 0 , 1f );
		}
	}

	public double LastDeathTimeOA{
		get{ 
			return m_last_death_time_oa;
		}
		set{ 
			m_last_death_time_oa = value;
		}
	}

	/// <summary>
	/// Marks the Destroy step, stores the current time, deactivates the object and raises the
	/// static death event; the object is deactivated, not destroyed.
	/// </summary>
	public void RemoveAvatar()
	{
		m_cur_death_step = DeathStep.Destroy;
		m_last_death_time_oa = CommonManager.Instance.CurDateTimeOA;

		SetEnable( false );

		if( OnAvatarDeath != null )
		{
			OnAvatarDeath( this );
		}
	}

	/// <summary>
	/// Acts only on a change; deactivation also stops Update and coroutines on this object.
	/// </summary>
	public void SetEnable( bool is_enable )
	{
		if( m_is_enable != is_enable )
		{
			m_is_enable = is_enable;

			gameObject.SetActive( m_is_enable );
		}
	}

	/// <summary>
	/// Adds the offset to each base renderer's material render queue; it accumulates, so +10 twice
	/// gives +20.
	/// </summary>
	public void ChangeMeshRenderQueue( int plus_queue )
	{
		for( int i=0;i<m_base_mesh_obj_list.size;i++ )
		{
			MeshRenderer mesh =  m_base_mesh_obj_list [ i ];

			Common.GetMaterial( mesh.renderer ).renderQueue += plus_queue;
        }
	}

	/// <summary>
	/// Needs a WorldManager; nothing plays when the named point is not found.
	/// </summary>
	public void PlayEffect( GameObject prefab , string point_name )
	{
		if( prefab != null && !string.IsNullOrEmpty( point_name ) && WorldManager.Instance != null )
		{
			GameObject point_obj = FindPointByName( point_name );

			if( point_obj != null )
			{
				EffectManager.Instance.CreateEffect( true, prefab , point_obj );
			}
		}
	}

	/// <summary>
	/// Local position with m_base_pos_x added to x, kept by SetPosition and SetPositionNoZ.
	/// </summary>
	public override Vector3 CurPos
	{
		get
		{
			return m_cur_pos;
		}
	}

	private Vector3 m_cur_pos = Vector3.zero;

	private Vector2 m_target_walk_pos = Vector2.zero;
	private Vector2 m_start_walk_pos = Vector2.zero;
	private float m_org_dir = 1f;

	private Vector3 m_last_death_wpos = Vector3.zero;

	/// <summary>
	/// Display-only avatars and negative teams do nothing, and in battle everything pauses outside
	/// the Start stage. Recovery, walk start and death progress run in batches of just over 0.1 s,
	/// while the action state machine gets each frame's delta.
	/// </summary>
	private void Update()
	{
		if( m_only_for_disp || Team < 0 )
		{
			return;
		}

		if( BattleManager.Instance != null && BattleManager.Instance.CurBattleStage != BattleManager.BattleStage.Start )
		{
			return;
		}

		float deltatime = Time.deltaTime;
		m_cur_tick_time += deltatime;

		if( m_cur_tick_time > 0.1f )
		{
			CurAutoTickTime += m_cur_tick_time;
			
			if( BattleManager.Instance != null )
			{
				// Recovery rates are per 100 per second: CurHPRecover 200 over a 0.12 s batch adds
				// 200 / 100 × 0.12 = 0.24 HP.
				if( CurHP < MaxHP && CurHPRecover > 0 )
				{
					CurHP += CurHPRecover / 100f * m_cur_tick_time ;
				}

				if( CurMP < MaxMP )
				{
					CurMP += CurMPRecover / 100f * m_cur_tick_time ;
				}
			}

			// A queued waypoint turns an idle avatar into a walking one; dead or out-of-control
			// avatars wait.
			if( CanExcuteActionState() && MoveTarPosQueue.size > 0 )
			{
				if( CurActStateMachine.CurState is IdleState )
				{
					CurActStateMachine.ChangeState( WalkState.Instance );
				}
			}
			// Once the Die animation has stopped the death effect plays, and warriors, team 0
			// bosses and bosses with a home present are removed right away.
			if( CurLiveStateMachine!=null && CurLiveStateMachine.CurState is DeadState )
			{
				if( m_cur_death_step == DeathStep.PlayAnim )
				{
					if( !IsAnimationPlaying( "Die" ) ) 
					{
						m_cur_death_step = DeathStep.FadeOut;
						PlayDeathEffect();

						if( MyAvatarType == CroodsLibs.LocalData.AvatarType.Warrior || 
						   ( MyAvatarType == CroodsLibs.LocalData.AvatarType.Boss && Team == 0 ) ||
						   ( MyAvatarType == CroodsLibs.LocalData.AvatarType.Boss && WorldManager.Instance.MyHome != null ) )
						{
							RemoveAvatar();
						}
					}
				}
			}
			m_cur_tick_time = 0;
		}

		if( CurActStateMachine != null )
		{
			CurActStateMachine.SMUpdate ( deltatime );
		}
	}

	private bool m_cur_is_walking;

	private Vector2 m_cur_dir;
	public bool CurIsWalking
	{
		get{
			return m_cur_is_walking;
		}
		set{
			m_cur_is_walking = value;
		}
	}

	/// <summary>
	/// When not walking it starts a leg from the current local position to the queue head, turning
	/// to face it, or goes idle on an empty queue; when walking it advances the leg. Warriors in a
	/// home scene walk at a fixed 150 units per second.
	/// </summary>
	public void UpdateWalkActionState( float deltatime )
	{
		if( !m_cur_is_walking )
		{
			if( MoveTarPosQueue.size > 0 )
			{
				MovePosition wpos = MoveTarPosQueue[0];
				m_target_walk_pos = wpos.Pos;
				
				m_start_walk_pos = mTrans.localPosition;
				
				m_cur_dist = 0;
				m_total_dist = Vector2.Distance( m_target_walk_pos , m_start_walk_pos );
				
				m_cur_dir = ( m_target_walk_pos - m_start_walk_pos ).normalized;
				
				if( m_cur_dir.x > 0 && CurFaceToLeft )
				{
					FaceTo( false );
				}else
				if( m_cur_dir.x < 0 && !CurFaceToLeft )
				{
					FaceTo( true );
				}
				
				m_cur_is_walking = true;
			}else
			{
				CurActStateMachine.ChangeState( IdleState.Instance );
			}
		}else
		{
			float move_dist = CurMoveSpeed;
			
			if( HomeManager.Instance != null && MyAvatarType == CroodsLibs.LocalData.AvatarType.Warrior )
			{
				move_dist = 150f;
			}
			
			// Off-screen avatars move in steps of at least 0.3 s of gathered time; UpdateMovement
			// resets the gathered time.
			if( m_is_visible )
			{
				UpdateMovement(move_dist*deltatime);
			}else
			{
				m_cur_move_tick_time += deltatime;
				if( m_cur_move_tick_time >= 0.3f )
				{
					UpdateMovement(move_dist*m_cur_move_tick_time);
				}
			}
		}
	}
	
	/// <summary>
	/// Position is the fraction travelled of the leg: with a 300-unit leg and 75 units travelled
	/// the avatar is 25% along. Going more than 5000 past the right margin or 1000 past the left
	/// margin removes the avatar.
	/// </summary>
	public void UpdateMovement( float delta_dist )
	{
		if( !CheckCanMove( m_target_walk_pos ) )
		{
			StopWalk(false);
		}else
		{
			m_cur_dist += delta_dist;
			
			float pro = m_cur_dist / m_total_dist;
			if( pro > 1 )
			{
				pro = 1f;
			}
			
			Vector2 pos =  Vector2.Lerp( m_start_walk_pos , m_target_walk_pos , pro );
			if( pos.x > WorldManager.Instance.MarginRight + 5000 || pos.x < WorldManager.Instance.MarginLeft - 1000 )
			{
				RemoveAvatar();
			}else
			{
				SetPosition(Vector2.Lerp( m_start_walk_pos , m_target_walk_pos , pro ));

				// Reaching the last waypoint stops and checks in; an intermediate waypoint is
				// dropped without check-in and the next Update starts the next leg.
				if( pro >= 1f )
				{
					if( MoveTarPosQueue.size == 1 )
					{
						StopWalk(true);
					}else
						if( MoveTarPosQueue.size > 0 )
					{
						MoveTarPosQueue.RemoveAt(0);
						
						m_cur_is_walking = false;
					}
				}
			}
		}

		m_cur_move_tick_time = 0;		
	}

	/// <summary>
	/// Restricts only the battle's own hero, judged from its front edge and facing: facing right it
	/// stops when the range query returns any avatar of the target team or within 100 units of the
	/// end line; facing left it stops within 100 units of the start line.
	/// </summary>
	private bool CheckCanMove( Vector3 tar_pos )
	{
		bool can_walk = true;
		if( BattleManager.Instance != null && BattleManager.Instance.MyHero == this )
		{
			Vector3 edge_pos = CurEdgeFrontPos;
			if( !CurFaceToLeft )
			{
				Avatar[] avas = BattleManager.Instance.FindAvatarListByRange( edge_pos , TargetTeam , 6 , 100 , 0 , 1 , true , false );
				if( avas!=null && avas.Length >0  )
				{
					can_walk = false;
				}
				
				if( Mathf.Abs( edge_pos.x -  WorldManager.Instance.EndLine.x ) <= 100 )
				{
					can_walk = false;
				}
			}else
			{			
				if( Mathf.Abs( edge_pos.x - WorldManager.Instance.StartLine.x ) <= 100 )
				{
					can_walk = false;
				}
			}
		}

		return can_walk;
	}

	/// <summary>
	/// Arrival pops the head waypoint, checks in to its target if any, raises the stop event once
	/// the queue is empty and removes an avatar that is walking away.
	/// </summary>
	public void StopWalk( bool arrive_target )
	{
		if( CurActStateMachine != null && ( CurActStateMachine.CurState is WalkState ) )
		{
			CurActStateMachine.ChangeState( IdleState.Instance );
		}

		if( arrive_target )
		{
			MovePosition mpos = PopCurMovePoition();

			if( mpos.Target != null )
			{
				DoCheckIn( mpos.Target );
			}

			if( MoveTarPosQueue.size == 0 )
			{
				if( OnAvatarStopMove != null )
				{
					OnAvatarStopMove( this );
				}
			}

			if( IsWalkAway )
			{
 				RemoveAvatar();
			}
		}
	}

	/// <summary>
	/// Clears the move target and every waypoint; the stop event fires on each call, even with
	/// nothing queued.
	/// </summary>
	public void CancelWalk( bool to_idle )
	{
		CurMoveToTarget = null;
		m_cur_is_walking = false;
		MoveTarPosQueue.Clear();

		if( to_idle && CurActStateMachine != null && ( CurActStateMachine.CurState is WalkState ) )
		{
			CurActStateMachine.ChangeState( IdleState.Instance );
		}

		if( OnAvatarStopMove != null )
		{
			OnAvatarStopMove( this );
		}
	}

	/// <summary>
	/// Target is the object to check in to on arrival, or null.
	/// </summary>
	public struct MovePosition
	{
		public Vector3 Pos;
		public GameBehaviour Target;
	}

	/// <summary>
	/// An empty queue yields an empty MovePosition: zero position, null target.
	/// </summary>
	private MovePosition PopCurMovePoition()
	{
		MovePosition re;
		re = new MovePosition();
		
		if( MoveTarPosQueue.size > 0 )
		{
			re = MoveTarPosQueue[0];
			MoveTarPosQueue.RemoveAt(0);
		}
		
		return re;
	}

	public bool CanExcuteActionState()
	{
		bool a_can = true;
		if( CurLiveStateMachine.CurState is DeadState || CurLiveStateMachine.CurState is OutofControlState )
		{
			a_can = false;
		}
		return a_can;
	}

	/// <summary>
	/// Sets External skill chances to default plus bonus, capped at 1, or back to the default: a
	/// default of 0.8 boosted by 0.3 becomes 1.
	/// </summary>
	public void BoostSkillChance( bool boost, float plus_rate )
	{
		for( int i=0;i<SkillList.size;i++ )
		{
			if( SkillList[i].MyData.MyType == CroodsLibs.LocalData.SkillType.External )
			{
				if( boost )
				{
					float new_chance = SkillList[i].DefaultChance + plus_rate;
					if( new_chance > 1 )
					{
						new_chance = 1;
					}
					SkillList[i].ActionChance = new_chance;
				}else
				{
					SkillList[i].ActionChance = SkillList[i].DefaultChance;
				}
			}
		}
	}

	/// <summary>
	/// Walks External skills in cost order and stops at the first affordable, usable skill with a
	/// positive chance whose ActionChangeUseSkill returns true.
	/// </summary>
	public bool AutoUseSkill()
	{
		bool used = false;
		for( int i=0;i<SkillList.size;i++ )
		{
			FightSkill sk = SkillList[i];
			if( CurMP >= sk.Cost && sk.CanUse )
			{
				if( sk.ActionChance > 0 )
				{
					used = sk.ActionChangeUseSkill();
					if( used )
					{
						break;
					}
				}
			}
		}

		return used;
	}

	/// <summary>
	/// Every skill's use reaches every avatar, but only the owner reacts; MP is paid only in
	/// battle, and a skill is listed once however often it fires.
	/// </summary>
	private void OnSkillUse( FightSkill skill )
	{
		if( skill.Owner == this )
		{
			if( BattleManager.Instance != null )
			{
				UseMP( skill.Cost );
			}

			if( !CurUsingSkillList.Contains( skill ) )
			{
				CurUsingSkillList.Add( skill );
			}
		}
	}

	/// <summary>
	/// Finishing a skill in the in-use list removes it; a hero in manual attack then returns to its
	/// previous action state.
	/// </summary>
	private void OnSkillUseFinished( FightSkill skill )
	{
		if( CurUsingSkillList.Contains( skill ) )
		{
			CurUsingSkillList.Remove( skill );

			if( MyAvatarType == CroodsLibs.LocalData.AvatarType.Hero && CurActStateMachine.CurState is ManualAttackState )
			{
				CurActStateMachine.RevertToPrevState();
			}
		}
	}

	/// <summary>
	/// Only in the normal live state; Evolution skills are searched in their own list, all others
	/// in the External list. The MP check is skipped outside battle and in replays;
	/// target-selecting skills aim at x = tar_posx, others at CurTarget. The loop ends at the first
	/// matching skill that passes the MP check, fired or not.
	/// </summary>
	public bool CastSkill( int skill_id , float tar_posx = 0f )
	{
		bool used = false;

		if( CurLiveStateMachine.CurState is NormalState )
		{
			FightSkill[] skills ;
			CroodsLibs.LocalData.SkillData skill_data = CroodsLibs.LocalDataManager.Instance.DataBank.SkillDB[ skill_id ];
			if( skill_data.MyType == CroodsLibs.LocalData.SkillType.Evolution )
			{
				skills = m_evo_skill_list.ToArray();
			}else
			{
				skills = m_skill_list.ToArray();
			}

			if( skills != null )
			{
				for( int i=0;i<skills.Length;i++ )
				{
					FightSkill sk = skills[i];
					if( sk.SkillID == skill_id )
					{
						if( BattleManager.Instance == null || BattleManager.Instance.MyPlayMode == BattlePlayMode.Replay || CurMP >= sk.Cost )
						{
							if( sk.MyData.SelectTarget )
							{
								used = sk.UseSkill( new Vector2( tar_posx , 0 ) );
							}else
							{
								used = sk.UseSkill( CurTarget );
							}
							
							// A successful cast in battle enters manual attack and is recorded as
							// a player action except in replays.
							if( used )
							{
								if( BattleManager.Instance != null )
								{
									CurActStateMachine.ChangeState( ManualAttackState.Instance );
									
									if( BattleManager.Instance.MyPlayMode != BattlePlayMode.Replay )
									{
										BattleInfo.Instance.AddPlayerAction( ActionType.UseSkill , sk.SkillID  , 0 , 0 );
									}
								}
							}
							
							break;
						}
					}
				}
			}
		}

		return used;
	}

	/// <summary>
	/// The MP check applies only in battle.
	/// </summary>
	public bool CastNormalSkill()
	{
		bool used = false;

		if( m_normal_skill != null )
		{
			if( BattleManager.Instance == null || CurMP >= m_normal_skill.Cost )
			{
				used = m_normal_skill.UseSkill( CurTarget );
			}
		}

		return used;
	}

	private string m_euip_anim_name;
	/// <summary>
	/// Once Die is playing only Idle or Walk may replace it; other requests return 0. In a home
	/// scene auto_switch prefers a Live clip when one exists, and in Carry state the name always
	/// becomes Live + name + _Carry, so Walk becomes LiveWalk_Carry. The final name also drives the
	/// horse and every equipment piece and is kept for ChangeAnimSpeed.
	/// </summary>
	public float PlayAnimation( string anim_name , bool auto_switch )
	{
		float anim_length = 0;

		if( m_cur_anim_name == "Die" )
		{
			if( anim_name != "Idle" && anim_name != "Walk" )
			{
				return anim_length;
			}
		}

		string live_anim_name = "Live" + anim_name;
		bool auto_live = false;

		if( auto_switch && m_disp_mode == Common.GameState.Home && HasAnimationClip( live_anim_name ) )
		{
			auto_live = true;
			anim_name = live_anim_name;
		}

		if( CurAnimState != AnimState.None )
		{
			if( !auto_live && CurAnimState == AnimState.Carry )
			{
				anim_name = live_anim_name + "_" + CurAnimState.ToString();
			}else
			{
				anim_name = anim_name + "_" + CurAnimState.ToString();
			}
		}

		anim_length = PlayAnimation( anim_name );

		if( CurHorse != null )
		{
			CurHorse.PlayAnimation( anim_name );
		}
		
		for( int i=0;i<m_cur_equip_list.size;i++ )
		{
			m_cur_equip_list[i].PlayAnimation( anim_name );
		}

		m_euip_anim_name = anim_name;
		
		return anim_length;
	}

	/// <summary>
	/// Equipment speeds change only where the equipment has a clip with the last name played
	/// through PlayAnimation.
	/// </summary>
	public override void ChangeAnimSpeed (float speed)
	{
		base.ChangeAnimSpeed (speed);

		if( CurHorse != null )
		{
			CurHorse.ChangeAnimSpeed( speed );
		}

		for( int i=0;i<m_cur_equip_list.size;i++ )
		{
			Animation anim = m_cur_equip_list[i].MyAnimation;
			if( anim != null && anim.GetClip( m_euip_anim_name ) != null )
			{
				anim[ m_euip_anim_name ].speed = speed;
			}
		}
	}

	public void CloseUI()
	{
		if( m_cur_ui_obj != null )
		{
			Destroy( m_cur_ui_obj );
		}

	}

	/// <summary>
	/// A click wakes a sleeping avatar and sets CurIdlingTime to 1000; an active order opens its
	/// info popup once, otherwise the avatar says a random line. In a home scene the camera binds
	/// to it.
	/// </summary>
	public override void OnClick ()
	{
		base.OnClick ();

		if( CurActStateMachine.CurState is SleepingState )
		{
			CurActStateMachine.ChangeState(IdleState.Instance);
            CurIdlingTime = 1000;
		}

		if( CurOrderID > 0 )
		{
			if( m_cur_orderinfo_obj==null )
			{
				m_cur_orderinfo_obj = UIManager.Instance.ShowPopupOrderInfo( CurOrderID , this );
			}
		}else
		if( CurAvatarTalk != null )
		{
			CurAvatarTalk.RandomTalk( false );
		}

		Common.PlaySound( AudioOnClick );

		if( HomeManager.Instance != null )
		{
			WorldManager.Instance.SetBindingCamera( this, 1f );
		}
	}

	/// <summary>
	/// Destroys any previous UI first, then creates the new one on the shared UI layer bound to
	/// this avatar.
	/// </summary>
	private void ShowUI( GameObject prefab )
	{
		CloseUI();

		if( prefab!=null && Common.Instance!=null )
		{
			m_cur_ui_obj = Common.CreateObject( prefab , Common.Instance.UILayer );
			m_cur_ui_obj.GetComponent<UIAvatar>().Create( this );
		}
	}

	/// <summary>
	/// Flips by the sign of the x scale and keeps its size: scale x 2 becomes -2 facing left and 2
	/// × OrgDirX facing right. HorseModelRoot is flipped, so horse and rider turn together; the
	/// first ModelRootList entry is used only when both roots are null. An active speech bubble
	/// flips too.
	/// </summary>
	public void FaceTo( bool face_left )
	{
		CurFaceToLeft = face_left;

		float sca_x = m_org_dir;
		if( face_left )
		{
			sca_x = -1;
		}

		GameObject flip_root = HorseModelRoot;
		if( flip_root == null && ModelRoot == null )
		{
			if( ModelRootList.Count > 0 )
			{
				flip_root =  ModelRootList[0];
			}
		}

		if( flip_root!=null )
		{
			Vector3 ori_sca = flip_root.transform.localScale;
			flip_root.transform.localScale = new Vector3( Mathf.Abs( ori_sca.x )*sca_x , ori_sca.y , ori_sca.z );
		}

		if( CurAvatarTalk != null && CurAvatarTalk.gameObject.activeSelf )
		{
			CurAvatarTalk.FlipTalk();
		}
	}

	/// <summary>
	/// Registers with the target and remembers it, so moving to another target later checks out; in
	/// a home scene the worker AI is told as well.
	/// </summary>
	public void DoCheckIn( GameBehaviour target )
	{
		target.CheckIn( this );
		m_cur_checkin_target = target;

		if( HomeManager.Instance != null )
		{
			if( CurAIWorker != null )
			{
				CurAIWorker.DoCheckIn( target );
			}
		}
	}

	/// <summary>
	/// Only the remembered target can be checked out.
	/// </summary>
	public void DoCheckOut( GameBehaviour target )
	{
		if( target == m_cur_checkin_target )
		{
			m_cur_checkin_target = null;
			target.CheckOut( this );
		}
	}

	/// <summary>
	/// Replaces the route with one waypoint at the target's x on the walking line; with checkin
	/// false nothing is checked in on arrival.
	/// </summary>
	public void MoveToTargetPos( GameBehaviour target , bool checkin = true )
	{
		CancelWalk(true);
		
		if( target != null )
		{
			Vector3 tar_vec = WorldManager.Instance.GetTargetPos( target );
			if( !checkin )
			{
				target = null;
			}
			MoveToPos( new Vector3(  tar_vec.x , DefaultY , 0 ) , target );
		}
	}

	/// <summary>
	/// Dead avatars ignore new waypoints; heading for a different target than the checked-in one
	/// checks out first.
	/// </summary>
	public void MoveToPos( Vector3 pos , GameBehaviour target)
	{
		if( CurLiveStateMachine.CurState is DeadState )
		{
			return;
		}

		if( m_cur_checkin_target!=null && target!=m_cur_checkin_target )
		{
			DoCheckOut( m_cur_checkin_target );
		}

		MovePosition mpos = new MovePosition();
		mpos.Pos = pos;
		mpos.Target = target;

		MoveTarPosQueue.Add( mpos );
	}

	/// <summary>
	/// Builds up to three waypoints: back onto the walking line when more than 5 units off (skipped
	/// when directly or for farm blocks), along the line under a building that does not block the
	/// road, then the target position. center adds half the target's width, and a checked-in spawn
	/// building moves the last point 30 units down.
	/// </summary>
	public void MoveToTarget( GameBehaviour target, Vector3 delta_pos, bool center , bool checkin , bool directly = false )
	{
		CancelWalk(true);
		
		if( target != null )
		{
			CurMoveToTarget = target;

			Vector3 tar_vec = WorldManager.Instance.GetTargetPos( target ) + delta_pos;
			if( center )
			{
				tar_vec += new Vector3( target.BodyRect.x / 2f , 0 , 0 );
			}
			if( !directly && !(target is FarmBlock ) )
			{
				if( Mathf.Abs( mTrans.localPosition.y - DefaultY ) > 5 )
				{
					MoveToPos( new Vector3( mTrans.localPosition.x , DefaultY , 0 ), null );
				}
			}
			if( target is Building && !( ( Building )target ).IsBlockRoad  ) 
			{
				MoveToPos( new Vector3( tar_vec.x , DefaultY , 0 ), null );
			}

			if( !checkin )
			{
				target = null;
			}
			if( target is BuildingSpawn )
			{
				tar_vec += new Vector3( 0 , -30 , 0 );
			}
			MoveToPos( tar_vec , target );
		}
	}

	/// <summary>
	/// Moves without walking to the target position plus half its width and delta_pos, dropped to
	/// the walking line unless in_door, where spawn buildings also get the 30-unit downward offset;
	/// the action state is left as is.
	/// </summary>
	public void MoveToTargetImmediatly( GameBehaviour target, Vector3 delta_pos , bool in_door = false , bool checkin = true )
	{
		CancelWalk(false);

		if( m_cur_checkin_target!=null && target!=m_cur_checkin_target )
		{
			DoCheckOut( m_cur_checkin_target );
		}
		
		if( target != null )
		{
			Vector3 tar_vec = WorldManager.Instance.GetTargetPos( target ) + new Vector3( target.BodyRect.x / 2f , 0 , 0 ) + delta_pos;

			if( in_door )
			{
				if( target is BuildingSpawn )
				{
					tar_vec += new Vector3( 0 , -30 , 0 );
				}
				SetPosition( tar_vec );
			}else
			{
				SetPosition( new Vector3( tar_vec.x , DefaultY , 0 ) );
			}

			if( checkin )
			{
				DoCheckIn( target );
			}
		}
	}

	/// <summary>
	/// Team 1 heads 2000 past the left margin and other teams 2000 past the right margin, stopping
	/// at the nearest road-blocking building unless in thief state; off-line avatars first return
	/// to the walking line. The start event fires even when CheckCanMove refuses.
	/// </summary>
	public void MoveForward()
	{
		if( CurLiveState == AvatarLiveState.DeadState )
		{
			return;
		}

		m_cur_is_walking = false;

		MoveTarPosQueue.Clear();



		if ( Mathf.Abs ( mTrans.localPosition.y - DefaultY ) > 5 ) 
		{
			MoveToPos( new Vector3 ( mTrans.localPosition.x, DefaultY, 0 ), null );
		}

		Vector3 pos = new Vector3( 0 , DefaultY, 0 );
		if( Team == 1 )
		{
			pos += new Vector3( WorldManager.Instance.MarginLeft - 2000 , 0 , 0 );
		}else
		{
			pos += new Vector3( WorldManager.Instance.MarginRight + 2000 , 0 , 0 );

			if( CurLiveState != AvatarLiveState.ThiefState )
			{
				Building near_b = BattleManager.Instance.FindNearestBuilding( mTrans.localPosition , true );
				if( near_b != null && near_b.IsBlockRoad )
				{
					pos.x = near_b.cachedTransform.localPosition.x;
				}
			}
		}

		if( CheckCanMove( pos ) )
		{
			MoveToPos( pos , null );
		}

		if( OnAvatarStartMove != null )
		{
			OnAvatarStartMove( this );
		}
	}

	/// <summary>
	/// Mirror of MoveForward without building or CheckCanMove checks: team 0 retreats left, others
	/// right.
	/// </summary>
	public void MoveBackward()
	{
		if( CurLiveState == AvatarLiveState.DeadState )
		{
			return;
		}

		m_cur_is_walking = false;

		MoveTarPosQueue.Clear();

		if ( Mathf.Abs ( mTrans.localPosition.y - DefaultY ) > 5 ) 
		{
			MoveToPos( new Vector3 ( mTrans.localPosition.x, DefaultY, 0 ), null );
		}

		Vector3 pos = new Vector3( 0 , DefaultY, 0 );
		if( Team == 0 )
		{
			pos += new Vector3( WorldManager.Instance.MarginLeft + -2000 , 0 , 0 );
		}else
		{
			pos += new Vector3( WorldManager.Instance.MarginRight + 2000 , 0 , 0 );
		}

		MoveToPos( pos , null );
		if( OnAvatarStartMove != null )
		{
			OnAvatarStartMove( this );
		}

	}

	/// <summary>
	/// Pressing moves only in the normal live state. Releasing ends a walk by reverting and
	/// rewrites a stored WalkState as IdleState, so a later revert does not resume walking.
	/// </summary>
	public void PressMove( bool isPressed , MoveDirection dir )
	{
		if( isPressed )
		{
			if( CurLiveStateMachine.CurState is NormalState )
			{
				if( dir == MoveDirection.Right )
				{
					MoveForward();
				}else if( dir == MoveDirection.Left )
				{
					MoveBackward();
				}
			}
		}else
		{
			if( CurActStateMachine.CurState is WalkState )
			{
				CurActStateMachine.RevertToPrevState();
			}else
			if( CurActStateMachine.PrevState is WalkState )
			{
				CurActStateMachine.PrevState = IdleState.Instance;
			}

			if( CurActStateMachine.CurState is WalkState )
			{
				CurActStateMachine.PrevState = IdleState.Instance;
			}
		}
	}

	/// <summary>
	/// Keeps the given z, unlike SetPosition.
	/// </summary>
	public void SetPositionNoZ( float pos_x , float pos_y , float pos_z )
	{
		mTrans.localPosition = new Vector3( pos_x , pos_y , pos_z );

		m_cur_pos = new Vector3( mTrans.localPosition.x + m_base_pos_x , mTrans.localPosition.y , mTrans.localPosition.z );
	}

	/// <summary>
	/// Derives z from y: with PosZtoY 0.1, y 110 gives z (110 - 10) × 0.1 = 10, capped at
	/// MaxAvatarZ. Avatars inside a BuildingAnimation keep the given z.
	/// </summary>
	public void SetPosition( Vector3 pos )
	{
		if( WorldManager.Instance != null  )
		{
			if( MyBuilding == null || !( MyBuilding is BuildingAnimation ) )
			{
				pos.z = ( pos.y - 10 ) * WorldManager.Instance.PosZtoY;
				if( pos.z > WorldManager.Instance.MaxAvatarZ )
				{
					pos.z = WorldManager.Instance.MaxAvatarZ;
				}
			}
		}

		mTrans.localPosition = pos;

		m_cur_pos = new Vector3( mTrans.localPosition.x + m_base_pos_x , mTrans.localPosition.y , mTrans.localPosition.z );
	}

	public void SetStartPosition( Vector3 pos )
	{
		m_start_pos = pos;
	}

	/// <summary>
	/// Pays only with enough MP: with 30 MP a cost of 20 leaves 10 and returns true, while a cost
	/// of 40 changes nothing and returns false.
	/// </summary>
	public bool UseMP( float mp )
	{
		bool enough = false;
		if( mp <= CurMP )
		{
			CurMP -= mp;

			enough = true;
		}

		return enough;
	}

	/// <summary>
	/// Type 0 counts as type 1, and types index CurDefs from 1. Damage is scaled by 1 / (1 + def /
	/// DeffenseRate): def 50 with a rate of 100 keeps two thirds, so 90 becomes 60. Damage at or
	/// below zero is ignored, and death is triggered only outside replays.
	/// </summary>
	public override void TakeDamage (float damage, int att_type , GameBehaviour attacker )
	{
		if( att_type == 0 )
		{
			att_type = 1;
		}
		float def = CurDefs[att_type-1];
		float def_rate = 1f / ( 1f + def / CommonManager.Instance.DeffenseRate );
		
		damage *= def_rate;

		if ( damage > 0 ) 
		{
			CurHP -= damage;
			
			if( OnAvatarTakeDamage != null )
			{
				OnAvatarTakeDamage( this , damage );
			}

			FloatUpHurt( damage );

			if ( CurHP <= 0 ) 
			{
				if( BattleManager.Instance == null || BattleManager.Instance.MyPlayMode != BattlePlayMode.Replay )
				{
					ToDie();
				}
			}
		}
	}

	/// <summary>
	/// Result of GenerateSoul for this death; a positive value leads to the flying soul effect.
	/// </summary>
	private int m_has_soul;

	[HideInInspector]
	public int SequenceID;
	public void SetSequenceID( int id )
	{
		SequenceID = id;
	}

	/// <summary>
	/// The first death plays the sound, starts PlayAnim, stores the world position for the soul
	/// effect and enters DeadState. Battle deaths outside replay are recorded with the instance ID
	/// for permanent members, otherwise the prototype ID. Warriors get two fixed buffs and raise
	/// the death event later through RemoveAvatar; other types raise it here.
	/// </summary>
	public override void ToDie()
	{
		base.ToDie ();

		if( CurLiveState != AvatarLiveState.DeadState )
		{
			Common.PlaySound( AudioOnDeath );
			m_cur_death_step = DeathStep.PlayAnim;
			m_last_death_wpos = cachedTransform.position;
			
			CurLiveStateMachine.ChangeState( DeadState.Instance );

			if( BattleManager.Instance != null && BattleManager.Instance.MyPlayMode != BattlePlayMode.Replay )
			{
				int set_proto_id = MyInst.ID;
				if( !MyInst.PermenantMember )
				{
					set_proto_id = MyInst.ProtoID;
				}
				BattleInfo.Instance.AddPlayerAction( ActionType.AvatarDeath , set_proto_id ,SequenceID , Team );
			}

			if( MyAvatarType == CroodsLibs.LocalData.AvatarType.Warrior )
			{
				if( !( CurActStateMachine.CurState is DeadState ) )
				{
					AddBuff( 902 , null , TargetType.Enemy );
					AddBuff( 903 , null , TargetType.Enemy );
				}
			}else
			{
				if( OnAvatarDeath != null )
				{
					OnAvatarDeath( this );
				}
			}
		}
	}

	/// <summary>
	/// Creates the death effect once, under the avatar root at this avatar's position; team 1
	/// avatars ask the battle for a soul, and a positive result selects the soul variant. Returns
	/// the effect's duration, or 1 without an effect.
	/// </summary>
	private float PlayDeathEffect()
	{
		float wait_delay = 1;
		if( m_cur_death_effect == null )
		{
			GameObject effect = Common.Instance.PrefabEffectDeathOnly;
			if( Team == 1 )
			{
				m_has_soul = BattleManager.Instance.GenerateSoul( this );
				if( m_has_soul > 0 )
				{
					effect = Common.Instance.PrefabEffectDeathWithSoul;
				}
			}
			if( effect != null )	
			{
				m_cur_death_effect = EffectManager.Instance.CreateEffect( true, effect , WorldManager.Instance.AvatarRoot , cachedTransform.localPosition , true );
				if( m_cur_death_effect != null )
				{
					m_cur_death_effect.OnEffectInstDestroy = OnEffectDeathDestroy;
					wait_delay = m_cur_death_effect.Duration;
				}
			}
		}

		return wait_delay;
	}

	/// <summary>
	/// When the death effect ends, a team 1 avatar that produced a soul gets a flying soul effect
	/// tweened over its whole duration from the death position to the collection sprite, or to (0,
	/// 1000, 0) without one; both points are scaled by RootScale and converted to screen space.
	/// </summary>
	private void OnEffectDeathDestroy()
	{
		m_cur_death_effect = null;
		if( Common.Instance.PrefabEffectFlyingSoul != null )
		{
            if (BattleManager.Instance!=null && m_cur_soul_effect == null && Team == 1 && m_has_soul>0 )
			{
				m_cur_soul_effect = EffectManager.Instance.CreateEffect( true, Common.Instance.PrefabEffectFlyingSoul , BattleManager.Instance.DynamicRoot );
				if( m_cur_soul_effect != null )
				{
					float wait = 0;
					m_cur_soul_effect.OnEffectInstDestroy = OnEffectSoulDestroy;
					TweenPosition to_area = m_cur_soul_effect.GetComponent<TweenPosition>();

					if( to_area == null )
					{
						to_area = m_cur_soul_effect.gameObject.AddComponent<TweenPosition>();
					}

					to_area.ResetToBeginning();
					to_area.duration = m_cur_soul_effect.Duration - wait;

					Vector3 to_pos;
					if( BattleManager.Instance.UISpriteCollection != null )
					{
						to_pos = BattleManager.Instance.UISpriteCollection.transform.position *Common.Instance.RootScale;
					}else
					{
						to_pos = new Vector3( 0 , 1000 , 0 );
					}
					to_pos = Common.Instance.ConvertWorldToScreen( to_pos );

					Vector3 death_pos = m_last_death_wpos *Common.Instance.RootScale;

					death_pos = Common.Instance.ConvertWorldToScreen( death_pos );

					to_area.transform.localPosition = death_pos;
					to_area.delay = wait;
					to_area.from = death_pos;
					to_area.to = to_pos;
					to_area.PlayForward();
				}
			}
		}
	}

	/// <summary>
	/// When the soul effect ends the battle is credited through AddCollect.
	/// </summary>
	private void OnEffectSoulDestroy()
	{
		m_cur_soul_effect = null;
		if( BattleManager.Instance != null )
		{
			BattleManager.Instance.AddCollect( 6 , 1 );
		}
	}

	/// <summary>
	/// Releases the camera and UI, then walks to 1000 left of the home start point, or x -10000
	/// without one; IsWalkAway makes arrival remove the avatar.
	/// </summary>
	public void WalkAway()
	{
		IsWalkAway = true;

		if( WorldManager.Instance.CurBindTarget == this )
		{
			WorldManager.Instance.StopBindingCamera();
		}

		CloseUI();

		Vector3 leave_area = new Vector3(-10000,0,0);
		if( HomeManager.Instance != null && HomeManager.Instance.StartPoint != null )
		{
			leave_area = HomeManager.Instance.StartPoint.transform.localPosition + new Vector3(-1000,0,0);
		}

		CancelWalk( false );

		MoveToPos( leave_area , null );
	}
	
	private void OnAvatarInstChangeHorse( AvatarInst inst )
	{
		if( inst.ID == MyInst.ID )
		{
			UpdateHorse( inst.HorseInstID );
		}
	}

	private Equip m_cur_upgrade_equip;
	/// <summary>
	/// Rebuilds all equipment only when forced or when none is recorded, so the unforced call from
	/// UpdateProtoDatas keeps existing equipment; mesh colors are reapplied to the rebuilt renderer
	/// list.
	/// </summary>
	public void UpdateEquips( bool force_update )
	{
		Common.DebugLog( LogLevel.Test , "Start UpdateEquips" );

		if( force_update || m_equip_inst_id_list==null || m_equip_inst_id_list.size == 0 )
		{
			ClearEquips();

			m_equip_inst_id_list.Clear();

			for( int i=0;i<MyInst.EquipInstList.Count;i++ )
			{
				EquipInst e_inst = MyInst.EquipInstList[ i ];

				if( e_inst != null )
				{
					int equip_id = e_inst.ProtoID;

					if( equip_id > 0 && CroodsLibs.LocalDataManager.Instance.DataBank.EquipDB.ContainsKey( equip_id ) )
					{
						ChangeEquip( e_inst );
					}
				}
			}

			UpdateMeshColor( m_base_mesh_obj_list.ToArray() );
		}

		Common.DebugLog( LogLevel.Test , "Finish UpdateEquips" );
	}

	/// <summary>
	/// For anything but work tools, the first stored equipment of the same type is marked for
	/// removal from the ID list and the instance is told of the change; the new ID is then recorded
	/// and its prefab attached, which replaces the attached piece of that type.
	/// </summary>
	public void ChangeEquip( CroodsLibs.EquipInst equip_inst )
	{
		if( equip_inst.ProtoID > 0 && CroodsLibs.LocalDataManager.Instance.DataBank.EquipDB.ContainsKey( equip_inst.ProtoID ) )
		{
			int to_remove_id = -1;
			CroodsLibs.LocalData.EquipData e_data = CroodsLibs.LocalDataManager.Instance.DataBank.EquipDB[ equip_inst.ProtoID ];
			if( e_data.MyType != CroodsLibs.LocalData.EquipType.WorkTool )
			{
				bool can_del = false;
				for( int i=0;i<MyInst.EquipInstList.Count;i++ )
				{
					CroodsLibs.EquipInst ei_inst = MyInst.EquipInstList[ i ];
					
					if( ei_inst != null && CroodsLibs.LocalDataManager.Instance.DataBank.EquipDB.ContainsKey( ei_inst.ProtoID ) )
					{
						CroodsLibs.LocalData.EquipData ed = CroodsLibs.LocalDataManager.Instance.DataBank.EquipDB[ ei_inst.ProtoID ];
						if( ed.MyType == e_data.MyType )
						{
							to_remove_id = ei_inst.ID;
							can_del = true;
							break;
						}
					}
				}

				if( can_del && MyInst != null )
				{
					MyInst.UpdateAvatarEquip( equip_inst );
				}
			}

			if( to_remove_id > 0 && m_equip_inst_id_list.Contains( to_remove_id ) )
			{
				m_equip_inst_id_list.Remove( to_remove_id );
			}

			m_equip_inst_id_list.Add( equip_inst.ID );

			GameObject prefab = (GameObject)ResourceManager.Instance.Load( ResourceManager.ResourceType.Equip, e_data.PrefabName );
			if( prefab != null )
			{
				AttachEquipByPrefab( prefab , equip_inst.ID , e_data.MyType ); 
			}
		}
	}

	/// <summary>
	/// Removing the current piece of this type first keeps at most one attached piece per type.
	/// </summary>
	public Equip AttachEquipByPrefab( GameObject prefab , int inst_id  , CroodsLibs.LocalData.EquipType etype )
	{
		RemoveEquip( etype , false );

		GameObject prefab_obj = Common.CreateMeshObject( prefab , gameObject );
		Equip e_obj = prefab_obj.GetComponent<Equip>();

		e_obj.Create( this , inst_id ,etype  );

		if( e_obj.CurMeshObj != null )
		{
			// Body equipment replaces same-named body renderers: each matching piece moves under
			// the original renderer, which is hidden, with an identity transform; unmatched pieces
			// are hidden, and the equipment's mesh object is deactivated and its animation
			// removed.
			if( etype == CroodsLibs.LocalData.EquipType.Body )
			{
				for( int i=0;i<e_obj.CurMeshRenders.Length;i++ )
				{
					MeshRenderer r_mesh = e_obj.CurMeshRenders[i];
					string r_mesh_name = r_mesh.gameObject.name;
					if( m_mesh_render_db.ContainsKey( r_mesh_name ) )
					{
						MeshRenderer org_rend = m_mesh_render_db[ r_mesh_name ];
						org_rend.enabled = false;

						Transform r_mesh_trans = r_mesh.transform;
						r_mesh_trans.parent = org_rend.transform;
						r_mesh_trans.localPosition = Vector3.zero;
						r_mesh_trans.localScale = Vector3.one;
						r_mesh_trans.localRotation = Quaternion.identity;

						m_base_mesh_obj_list.Add( r_mesh );
					}else
					{
						r_mesh.enabled = false;
					}
				}
				e_obj.CurMeshObj.SetActive(false);

				Animation eanim = e_obj.CurMeshObj.GetComponentInChildren<Animation>();
				if( eanim != null )
				{
					Destroy( eanim );
				}
			}else
			{
				// Hair goes on the head, carried goods on the carry point, work tools on the tool
				// point, anything else on the weapon point; a missing specific point falls through
				// to the weapon point, and without any point the mesh is hidden.
				Transform attach_point = null;
				if( etype == CroodsLibs.LocalData.EquipType.Hair && HeadPoint != null )
				{
					attach_point = HeadPoint.transform;
				}else 
				if( etype == CroodsLibs.LocalData.EquipType.CarryGoods && CarryPoint != null )
				{
					attach_point = CarryPoint.transform;
				}else
				if( etype == CroodsLibs.LocalData.EquipType.WorkTool && ToolPoint != null )
				{
					attach_point = ToolPoint.transform;
				}else
				if( WeaponPoint!=null )
				{
					attach_point = WeaponPoint.transform;
				}
				
				if( attach_point != null )
				{
					e_obj.CurMeshObj.transform.parent = attach_point;
					e_obj.CurMeshObj.transform.localPosition = Vector3.zero;
					e_obj.CurMeshObj.transform.localScale = Vector3.one;
					e_obj.CurMeshObj.transform.localRotation = Quaternion.identity;
				
					for( int i=0;i<e_obj.CurMeshRenders.Length;i++ )
					{
						MeshRenderer r_mesh = e_obj.CurMeshRenders[i];
						m_base_mesh_obj_list.Add( r_mesh );
					}
				}else
				{
					e_obj.CurMeshObj.SetActive(false);
				}
			}
		}

		m_cur_equip_list.Add( e_obj );

		return e_obj;
	}

	/// <summary>
	/// Destroys the piece's renderers, including body pieces moved under the body, and removes them
	/// from the base list before destroying the equipment objects.
	/// </summary>
	public void RemoveEquip( CroodsLibs.LocalData.EquipType etype , bool boardcast )
	{
		Equip e_obj = GetEquipByType( etype );
		if( e_obj != null )
		{
			for( int i=0;i<e_obj.CurMeshRenders.Length;i++ )
			{
				MeshRenderer r_mesh = e_obj.CurMeshRenders[i];
				if( m_base_mesh_obj_list.Contains( r_mesh ) )
				{
					m_base_mesh_obj_list.Remove( r_mesh );
				}

				if( r_mesh != null )
				{
					Destroy( r_mesh.gameObject );
				}
			}

			m_cur_equip_list.Remove( e_obj );
			Destroy( e_obj.CurMeshObj );
			Destroy( e_obj.gameObject );
		}
	}

	public void UpdateProductTool( int product_id )
	{
		if( CroodsLibs.LocalDataManager.Instance.DataBank.ProductDB.ContainsKey( product_id ) )
		{
			CroodsLibs.LocalData.ProductData pd = CroodsLibs.LocalDataManager.Instance.DataBank.ProductDB[ product_id ];
			GameObject prefab = (GameObject)ResourceManager.Instance.Load( ResourceManager.ResourceType.Product, pd.PrefabName );
			if( prefab != null )
			{
				Product p_obj = prefab.GetComponent<Product>();
				GameObject tool_prefab = p_obj.PrefabWorkTool;
				if( tool_prefab != null )
				{
					AttachEquipByPrefab( tool_prefab , 0  , CroodsLibs.LocalData.EquipType.WorkTool ); 
				}
			}
		}
	}

	public Equip GetEquipByType( CroodsLibs.LocalData.EquipType etype )
	{
		for( int i=0;i<m_cur_equip_list.size;i++ )
		{
			if( m_cur_equip_list[i].MyType == etype )
			{
				return m_cur_equip_list[i];
			}
		}

		return null;
	}

	/// <summary>
	/// Iterates over a copy because RemoveEquip removes entries from the live list.
	/// </summary>
	public void ClearEquips()
	{
		if( m_cur_equip_list!= null )
		{
			if( m_cur_equip_list.size>0 )
			{
				BetterList<Equip> clear_eq = new BetterList<Equip>();
				for( int i=0;i<m_cur_equip_list.size;i++ )
				{
					clear_eq.Add( m_cur_equip_list[i] );
				}

				for( int i=0;i<clear_eq.size;i++ )
				{
					Equip e_obj = clear_eq[i];
					if( e_obj != null )
					{
						RemoveEquip( e_obj.MyType , false );
					}
				}

				m_cur_equip_list.Clear();

				clear_eq.Clear();
				clear_eq = null;
			}
		}
	}

	/// <summary>
	/// Removes the horse's skill from the skill lists before destroying the horse.
	/// </summary>
	public void ClearHorse( Horse horse )
	{
		if( horse != null )
		{
			if( horse.MyData.SkillID > 0 )
			{
				RemoveSkillByID( horse.MyData.SkillID );
			}

			Destroy( horse.gameObject );
		}
	}

	private BetterList<MeshRenderer> m_cur_horse_mesh_list = new BetterList<MeshRenderer>();
	/// <summary>
	/// Creates the horse's skill and object, puts the horse's first mesh under HorseModelRoot at z
	/// -10 with the model root's scale, and makes the ride point the new ModelRoot so the body sits
	/// on it. Old horse renderers are destroyed and the new ones take the last old renderer's
	/// render queue; the old horse is cleared and the new one plays the current animation. A horse
	/// without meshes or ride point is destroyed at once.
	/// </summary>
	public void UpdateHorse( int horse_id )
	{
		if( horse_id > 0 && LocalDataManager.Instance.DataBank.HorseDB.ContainsKey( horse_id ) )
		{
			HorseData hdata = LocalDataManager.Instance.DataBank.HorseDB[ horse_id ];
			if( hdata.SkillID > 0 )
			{
				InitialSkillObject( hdata.SkillID );
			}
			GameObject prefab = (GameObject)ResourceManager.Instance.Load( ResourceManager.ResourceType.Horse, hdata.PrefabName );

			if( prefab != null )
			{
				GameObject hobj = Common.CreateObject( prefab , gameObject );
				Horse h_com = hobj.GetComponent<Horse>();
				h_com.Create( this , hdata.ID );

				if( h_com.CurMeshObjList.size > 0 && h_com.RidePoint != null )
				{
					GameObject horse_obj = h_com.CurMeshObjList[0];
					horse_obj.transform.parent = HorseModelRoot.transform;
					horse_obj.transform.localRotation = Quaternion.identity;
					horse_obj.transform.localPosition = new Vector3( 0,0,-10);
					horse_obj.transform.localScale = ModelRoot.transform.localScale;
					
					ModelRoot = h_com.RidePoint;

					if( m_cur_base_mesh_obj != null )
					{
						m_cur_base_mesh_obj.transform.parent = ModelRoot.transform;
						m_cur_base_mesh_obj.transform.localPosition = Vector3.zero;
						m_cur_base_mesh_obj.transform.localRotation = Quaternion.identity;
						m_cur_base_mesh_obj.transform.localScale = Vector3.one;
					}

					int mat_render_queue = -1;
					for( int i=0;i<m_cur_horse_mesh_list.size;i++ )
					{
						MeshRenderer mesh = m_cur_horse_mesh_list[i];
						mat_render_queue = mesh.material.renderQueue;
						if( m_base_mesh_obj_list.Contains( mesh ) )
						{
							m_base_mesh_obj_list.Remove( mesh );
						}
						Destroy( mesh.gameObject );
					}
					m_cur_horse_mesh_list.Clear();

					for( int j=0;j<h_com.CurMeshRenders.Length;j++ )
					{
						MeshRenderer mesh = h_com.CurMeshRenders[j];
						if( mat_render_queue > 0 )
						{
							mesh.material.renderQueue = mat_render_queue;
						}
						m_base_mesh_obj_list.Add( mesh );
						m_cur_horse_mesh_list.Add( mesh );
					}

					ClearHorse( CurHorse );
					CurHorse = h_com;
					CurHorse.PlayAnimation( m_cur_anim_name );
				}else
				{
					Destroy( hobj );
				}
			}else
			{
				Common.DebugLog( LogLevel.Test , hdata.PrefabName + " NOT FOUND!");
			}
		}
	}

	/// <summary>
	/// Handler signatures for the avatar events declared at the top of the class.
	/// </summary>
	public delegate void DgtOnAvatarAttribChange( Avatar avatar );
	public delegate void DgtOnAvatarDeath( Avatar avatar );
	public delegate void DgtOnAvatarSpawn( Avatar avatar );
	public delegate void DgtOnAvatarStartMove( Avatar avatar );
	public delegate void DgtOnAvatarStopMove( Avatar avatar );
	public delegate void DgtOnAvatarTakeDamage( Avatar avatar , float damage );
	public delegate void DgtOnAvatarToDie( Avatar avatar );
}
