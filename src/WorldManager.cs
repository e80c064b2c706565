/*
 * Runs the side-scrolling world scene. It sets up scrolling background layers and builds the
 * buildings and farm blocks of the shown tribe. It lays the buildings out left to right by
 * Position and drives a camera that can be dragged with momentum, moved on a timed lerp, or bound
 * to follow a target. Awake must run before anything uses Instance, and InitialWorld must run
 * before the camera or layout members give usable bounds, because InitialScene and
 * UpdateBuildingPos compute StartLine, EndLine and the camera limits. Static events from Avatar,
 * Building, BuildingInfo and Makeup keep the avatar, building and makeup indexes current, and the
 * class raises its own static delegates when buildings are created, moved or laid out again.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class WorldManager : MonoBehaviour 
{
    /// <summary>
    /// Raised from the StaticCamera setter with the new value, and only when the value actually
    /// changes.
    /// </summary>
    public delegate void DgtOnChangeCameraStatus(bool static_camera);
    public static DgtOnChangeCameraStatus OnChangeCameraStatus = null;

    /// <summary>
    /// Invoked at the end of CreateBuilding(int), once the building is listed and indexed; it is
    /// null when nobody listens, so callers check it before invoking.
    /// </summary>
    public delegate void DgtOnCreateBuilding(Building obj);
    public static DgtOnCreateBuilding OnCreateBuilding = null;

    public delegate void DgtOnRemoveBuilding(Building obj);
    public static DgtOnRemoveBuilding OnRemoveBuilding = null;

    /// <summary>
    /// Fired after every UpdateBuildingPos layout pass, before farm blocks are extended.
    /// </summary>
    public delegate void DgtOnUpdateBuildingPostion ();
    public static DgtOnUpdateBuildingPostion OnUpdateBuildingPos = null;

    /// <summary>
    /// Fired by MoveBuilding after a successful swap and re-layout, with the moved building and the
    /// building it swapped with.
    /// </summary>
    public delegate void DgtOnBuildingMove(Building building, Building next_building);
    public static DgtOnBuildingMove OnBuildingMove = null;

    /// <summary>
    /// Set in Awake, so the last WorldManager to wake wins; UpdateBuildingPos and GetTargetPos read
    /// StartLine and the root objects through it.
    /// </summary>
    public static WorldManager Instance;

    /// <summary>
    /// Selects which tribe instance the world shows; MyTribeInst and MyTribeData look it up again
    /// on every access.
    /// </summary>
    [HideInInspector]
    public int MyTribeInstID = 0;

    /// <summary>
    /// Manager prefabs, instantiated under this object in Awake only when the matching singleton
    /// does not exist yet.
    /// </summary>
    public GameObject PrefabAvatarManager;
    public GameObject PrefabEffectManager;
    public GameObject PrefabBulletManager;
    public GameObject PrefabBuffManager;
    public GameObject PrefabFarmBlock;

	/// <summary>
	/// Background layers gathered by InitialWorld in the order found; UpdateSceneBG scrolls entry 0
	/// at m_sceen_rate and later entries by WorldBGMoveSpeed.
	/// </summary>
	public List<UITexture> UITextureWorldLayerList = new List<UITexture>();
    public UIRoot UIRootObj;
	public Camera MainCamera;
    public Transform MainCameraTransform;

    public GameObject WorldBGRoot;
    public GameObject BlockRoot;
    public GameObject AvatarRoot;
    public GameObject FarmRoot;
    public GameObject WorldLayerSky;

    private bool m_static_camera = false;
	/// <summary>
	/// Scroll factor for layers after the first, in uv offset per camera unit, before the 0.95 and
	/// 0.8 multipliers.
	/// </summary>
	public float WorldBGMoveSpeed = 0.0005f;
	/// <summary>
	/// Camera local position at the last background scroll; only a change in x triggers a new
	/// scroll.
	/// </summary>
	Vector3 last_camera_pos = new Vector3();

    [HideInInspector]
    public BetterList<Avatar> FriendList;

    [HideInInspector]
    public BetterList<Avatar> EnemyList;

    [HideInInspector]
    public BetterList<Avatar> TotalAvatarList;

    [HideInInspector]
    public Building MyWoods = null;

    /// <summary>
    /// Live buildings grouped by prototype id; buildings created in Destoy state are left out, and
    /// OnBuidDestroied removes entries but leaves empty lists in place.
    /// </summary>
    public Dictionary<int, BetterList<Building>> BuildListByProtoID;

    [HideInInspector]
    public Building MyGate = null;

    /// <summary>
    /// Farm blocks in creation order; m_farm_by_positions indexes the same blocks by Position, and
    /// InsertFarmToList keeps the two in step by refusing duplicate positions.
    /// </summary>
    private BetterList<FarmBlock> m_cur_farm_list = new BetterList<FarmBlock>();

    /// <summary>
    /// Every created Building. UpdateBuildingPos sorts it by Position, and MoveBuilding then treats
    /// list index and Position as the same number.
    /// </summary>
    private BetterList<Building> m_building_list = new BetterList<Building>();
    private float m_block_width = 200;
    /// <summary>
    /// Defaults until InitialWorld replaces them with the screen size scaled by m_aspect.
    /// </summary>
    private int m_screen_width = 1536;
    private int m_screen_height = 768;

    private Building m_my_home = null;
    private float m_aspect_screen_width = 0;

    BetterList<int> m_pre_building_id_list = new BetterList<int>();
    /// <summary>
    /// StartLine is the left end of the world, set by InitialScene; EndLine is the right end,
    /// rebuilt by UpdateBuildingPos from the furthest building.
    /// </summary>
    public Vector3 StartLine = Vector3.zero;
    public Vector3 EndLine = Vector3.zero;

    /// <summary>
    /// Prefab of the current sky effect, compared by reference so that asking for the same prefab
    /// twice does not rebuild the effect.
    /// </summary>
    private EffectBase m_last_sky_effect_prefab = null;
    private EffectBase m_cur_sky_effect = null;

    /// <summary>
    /// NGUI pixel size adjustment from InitialWorld; it converts screen pixels into UI units for
    /// margins, screen sizes and drag deltas.
    /// </summary>
    private float m_aspect = 1f;
    private Dictionary<int, GameObject> m_building_meshs = new Dictionary<int, GameObject>();

    /// <summary>
    /// Set to 1 / UIRoot localScale.x by InitialWorld; IsInsideScreen multiplies world distances by
    /// it.
    /// </summary>
    private float m_scale = 1;//当前屏幕缩放比例

    /// <summary>
    /// Uv offset per camera unit for the first background layer, set in InitialWorld.
    /// </summary>
    private float m_sceen_rate = 1; 

    private bool m_farm_initialized = false;

    private Vector3 m_myhome_pos = Vector3.zero;
    /// <summary>
    /// Farm blocks keyed by Position; UpdateFarmBlocks uses it to create only the positions that
    /// are still missing.
    /// </summary>
    private Dictionary<int, FarmBlock> m_farm_by_positions = new Dictionary<int, FarmBlock>();

    /// <summary>
    /// Timed camera move state (target, total duration, elapsed time), advanced in Update until the
    /// camera is within 5 units of the target.
    /// </summary>
    private bool m_moving_camera = false;
    private Vector3 m_tar_cam_pos = Vector3.zero;
    private float m_total_move_time = 0;
    private float m_cur_move_time = 0;
    private float m_max_avatar_y = 100;
    private float m_max_avatar_z = 1950;
    private float m_z_to_y = 10;
    /// <summary>
    /// Follow settings for the bound target: horizontal offset and move time, reused by Update
    /// every frame.
    /// </summary>
    private float m_binding_delta_x = 0f;
    private GameBehaviour m_cur_bind_target = null;
    private float m_binding_moving_time = 1f;
    //拖动相机参数
    private bool m_press_camera = false;
    /// <summary>
    /// Scales how much of each drag delta feeds mMomentum; 35 gives 0.35 of the delta before the
    /// 0.67 lerp.
    /// </summary>
    public float momentumAmount = 35f;
    private Vector2 mMomentum = Vector2.zero;
    private bool mDragStarted = false;
    /// <summary>
    /// Inner camera limits. The _magin variants widen them by m_cam_margin and are the hard clamp
    /// in CheckPositionBounds, while ConstrainToBounds springs back to the inner values.
    /// </summary>
    private float m_left_point = 0f;
    private float m_right_point = 0f;
    private float m_cam_margin = 100f;
    private float m_left_point_magin = 0f;
    private float m_right_point_magin = 0f;
    /// <summary>
    /// World-space camera position cached whenever UpdateCameraPos moves the camera; IsInsideScreen
    /// measures against it.
    /// </summary>
    private Vector3 m_cur_cam_world_pos = Vector3.zero;
    SpringPosition m_cur_springposition = null;

    /// <summary>
    /// Largest non-mine building Position. CreateBuilding raises it, UpdateBuildingPos recomputes
    /// it from -1, and InitialScene places the woods mine at the slot after it.
    /// </summary>
    private int m_max_position = 0;
    /// <summary>
    /// X at which the first laid-out building starts; each following building starts where the
    /// previous one's BodyRect width ends.
    /// </summary>
    public float BuildingStartPosX = 0f;
    /// <summary>
    /// Right end of the building row in local x, computed by UpdateBuildingPos; it becomes
    /// EndLine.x.
    /// </summary>
    private float m_max_build_pos = 0f;
    /// <summary>
    /// Local x of the woods mine after layout; UpdateFarmBlocks sizes the farm row from it, or from
    /// m_max_build_pos while it is 0.
    /// </summary>
    private float m_forest_pos = 0;

    private float m_max_farm_pos = 0f;

    /// <summary>
    /// Null when no tribe instance matches MyTribeInstID.
    /// </summary>
    public TribeData MyTribeData
    {
        get
        {
            if (MyTribeInst != null)
            {
                return MyTribeInst.MyData;
            }
            return null;
        }
    }

    /// <summary>
    /// Looked up from TribeInfo on every access, so changing MyTribeInstID takes effect at once.
    /// </summary>
    public TribeInst MyTribeInst
    {
        get
        {
            return TribeInfo.Instance.GetTribeInst(MyTribeInstID);
        }
    }

    private void Awake()
    {
        // Static events hold a reference to this instance, so every subscription here is undone in
        // OnDestroy. The lists and indexes are created here so that the handlers never see null.
        Instance = this;
        Avatar.OnAvatarSpawn += this.OnAvatarSpawn;
        Avatar.OnAvatarDeath += this.OnAvatarDeath;
        Building.OnBuidDestroied += this.OnBuidDestroied;
        BuildingInfo.OnBuildingInstCreated += this.OnBuildingInstCreated;
        Makeup.OnMakeupCreated += this.OnMakeupCreated;
        Makeup.OnMakeupDestroied += this.OnMakeupDestroied;
        TotalAvatarList = new BetterList<Avatar>();
        FriendList = new BetterList<Avatar>();
        EnemyList = new BetterList<Avatar>();
        m_cur_makeups = new Dictionary<int, BetterList<Makeup>>();
        BuildListByProtoID = new Dictionary<int, BetterList<Building>>();
        // Each manager is created once, as a child of this object, and only when a prefab is
        // assigned.
        if (AvatarManager.Instance == null && PrefabAvatarManager != null)
        {
            Common.CreateObject(PrefabAvatarManager, gameObject);
        }
        if (EffectManager.Instance == null && PrefabEffectManager != null)
        {
            Common.CreateObject(PrefabEffectManager, gameObject);
        }
        if (BulletManager.Instance == null && PrefabBulletManager != null)
        {
            Common.CreateObject(PrefabBulletManager, gameObject);
        }
        if (BuffManager.Instance == null && PrefabBuffManager != null)
        {
            Common.CreateObject(PrefabBuffManager, gameObject);
        }
    }

    private void OnDestroy()
    {
        Avatar.OnAvatarSpawn -= this.OnAvatarSpawn;
        Avatar.OnAvatarDeath -= this.OnAvatarDeath;
        Building.OnBuidDestroied -= this.OnBuidDestroied;
        BuildingInfo.OnBuildingInstCreated -= this.OnBuildingInstCreated;
        Makeup.OnMakeupCreated -= this.OnMakeupCreated;
        Makeup.OnMakeupDestroied -= this.OnMakeupDestroied;
    }

    [HideInInspector]
    public bool StaticCamera
    {
        get
        {
            return m_static_camera;
        }
        set
        {
            // Listeners fire only on a real change, so setting the same value again is silent.
            if(m_static_camera != value)
            {
                m_static_camera = value;
                if(OnChangeCameraStatus != null)
                {
                    OnChangeCameraStatus(m_static_camera);
                }
            }
        }
    }

    public float MaxAvatarY
    {
        get
        {
            return m_max_avatar_y;
        }
    }

    public float MaxAvatarZ
    {
        get
        {
            return m_max_avatar_z;
        }
    }

    public float PosZtoY
    {
        get
        {
            return m_z_to_y;
        }
    }

    public BetterList<FarmBlock> FarmList
    {
        get
        {
            return m_cur_farm_list;
        }
    }

    public BetterList<Building> BuildingList
    {
        get
        {
            return m_building_list;
        }
    }

    /// <summary>
    /// Linear scan that returns the first building whose instance sits at the given Position, or
    /// null; buildings without an instance are skipped.
    /// </summary>
    public Building GetBuildingByPosition(int position)
    {
        for(int i =0; i<m_building_list.size; i++)
        {
            Building build = m_building_list[i];
            if(build != null && build.MyInst != null && build.MyInst.Position == position)
            {
                return build;
            }
        }
        return null;
    }

    public float WorldBlockWidth
    {
        get
        {
            return m_block_width;
        }
    }

    public int ScreenWidth
    {
        get
        {
            return m_screen_width;
        }
    }

    public int ScreenHeight
    {
        get
        {
            return m_screen_height;
        }
    }

    public Building MyHome
    {
        get
        {
            return m_my_home;
        }
        set
        {
            m_my_home = value;
        }
    }

    public float MarginLeft
    {
        get
        {
            // Half the screen width in UI units left of StartLine. Screen.width / 2 is integer
            // division, so Screen.width 1025, aspect 1.5 and StartLine.x -500 give -500 - 512 *
            // 1.5 = -1268.
            return StartLine.x - Screen.width / 2 * CurAspect;
        }
    }

    public float MarginRight
    {
        get
        {
            return EndLine.x + Screen.width / 2 * CurAspect;
        }
    }

    public float MovementLength
    {
        get
        {
            // Span the view can cover, equal to EndLine.x - StartLine.x plus twice the half-screen
            // width.
            return MarginRight - MarginLeft;
        }
    }

    void OnLevelWasLoaded( int levelid )
    {
    }

    public float CurAspect
    {
        get{ return m_aspect; }
    }

    public float RootScale
    {
        get{ return m_scale; }
    }

    //初始化世界，BG设置等
    public void InitialWorld(int tribe_inst_id, string scene_name)
    {
        // Order matters here. Scale and aspect come first because the screen sizes and layer
        // widths use them. Then the background layers are set up, and old buildings and farms are
        // destroyed before InitialScene rebuilds them and recomputes the bounds.
        MyTribeInstID = tribe_inst_id;
        m_scale = 1f;
        m_aspect = 1f;
        if(UIRootObj != null) 
        {
            // The UI root's x scale is inverted so that IsInsideScreen can turn world distances
            // back into UI units.
            m_scale = 1f / UIRootObj.transform.localScale.x;
            m_aspect = UIRoot.GetPixelSizeAdjustment(UIRootObj.gameObject);
        }
        // Screen dimensions in UI units; Screen.width 1024 with aspect 1.5 gives 1536.
        m_aspect_screen_width = Screen.width * m_aspect;
        m_screen_width = (int)(Screen.width * m_aspect);
        m_screen_height = (int)(Screen.height * m_aspect);
        if(MainCamera) {
            if(MainCameraTransform == null)
                MainCameraTransform = MainCamera.transform;
        }
        int index = 3;
        // The scene name falls back first to the tribe's Icon and then to Home0, so an empty
        // argument still yields a texture name.
        if(String.IsNullOrEmpty(scene_name) && MyTribeData != null && !String.IsNullOrEmpty(MyTribeData.Icon))
        {
            scene_name = MyTribeData.Icon;
        }
        else if(String.IsNullOrEmpty(scene_name))
        {
            scene_name = "Home0";
        }
        // Each layer shows a screen-wide slice of its texture: the uv width is the UI screen width
        // over 2048, so 1536 gives 0.75.
        float width = m_screen_width / 2048f;
        // Equals 1/2048, the same divisor as the uv width, so layer 1's uv offset per camera unit
        // matches its uv width per displayed UI pixel.
        m_sceen_rate = 0.00048828125f;
        UITextureWorldLayerList.Clear();
        for(int i=0;i<3;i++)
        {
            // Layers are looked up by the names WorldLayer1 to WorldLayer3. Missing or inactive
            // layers are left out, so list indexes shift when a layer is absent.
            GameObject go = GameObject.Find("WorldLayer" + (i+1).ToString());
            if(go != null && go.activeSelf)
            {
                UITexture world_texture = go.GetComponent<UITexture>();
                if(index == 2 && i == 1)//2#关卡第二层不显示
                {
                    world_texture.enabled = false;
                }
                else
                {
                    // The texture is loaded from Resources only when its name differs, so repeated
                    // calls with the same scene keep the loaded texture.
                    if(world_texture.mainTexture.name != scene_name)
                        world_texture.mainTexture = Resources.Load("SceneBG/" + scene_name) as Texture;
					world_texture.width = m_screen_width;
                    if(i==0)//Layer1需要添加碰撞体
                    {
                        BoxCollider col = world_texture.gameObject.GetComponent<BoxCollider>();
                        if(col != null)
                        {
                            // The collider is resized to the new UI screen width with a fixed
                            // height of 768, matching the stretched layer.
                            col.size = new Vector3((float)m_screen_width, 768, 0);
                        }
                    }
                    Rect rect = world_texture.uvRect;
                    world_texture.uvRect = new Rect(rect.x, rect.y, width, rect.height);
                    UITextureWorldLayerList.Add(world_texture);
                }
            }
        }
        // Unity defers Destroy to the end of the frame, so the old objects still exist while
        // InitialScene runs, but they are no longer in any list.
        for(int i =0; i<m_building_list.size; i++)
        {
			if(m_building_list[i] != null)
				Destroy(m_building_list[i].gameObject);
        }
        m_building_list.Clear();
        for(int i=0; i<m_cur_farm_list.size; i++)
        {
            Destroy(m_cur_farm_list[i].gameObject);
        }
        m_cur_farm_list.Clear();
        m_farm_by_positions.Clear();
        InitialScene();
        Common.DebugLog(LogLevel.Log, "Finish InitialWorld.");
    }

    //世界Layer移动
    public void UpdateSceneBG ()
    {
        // Scrolling is relative: each call shifts the uvs by the change in camera x since the last
        // scroll. With the default 0.0005, a 100-unit move shifts layer 2 by 0.0475 and layer 3 by
        // 0.04.
        Vector3 cur_pos = MainCameraTransform.localPosition;
		
		if (!Mathf.Approximately(cur_pos.x, last_camera_pos.x))
        {
            for(int i=0; i<UITextureWorldLayerList.Count; i++)
            {
                UITexture cur_item = UITextureWorldLayerList[i];
                if(cur_item != null)
                {
                    float delta = 0f;
					if (i == 0) {
						delta = (last_camera_pos.x - cur_pos.x) * m_sceen_rate;
					}
					else if (i == 1) {
						delta = (last_camera_pos.x - cur_pos.x) * WorldBGMoveSpeed * 0.95f;
					}
					else {
						delta = (last_camera_pos.x - cur_pos.x) * WorldBGMoveSpeed * 0.8f;
					}
                    Rect uvRect = cur_item.uvRect;
                    // When the camera moves right, delta is negative, so uv x grows and the
                    // texture slides in the same direction as the view.
                    cur_item.uvRect = new Rect(uvRect.x - delta, uvRect.y, uvRect.width, uvRect.height);
                }
            }
			// Stored only after a real change, so movements below the Approximately threshold add
			// up against the old value instead of being lost.
			last_camera_pos = cur_pos;
        }
    }

    //创建或者显示SkyEffect
    public EffectBase CreateSkyEffect(EffectBase prefab_effect)
    {
        // A request for the prefab already shown returns the existing instance. A null prefab or a
        // missing sky layer also returns whatever is current, possibly null.
        if (WorldLayerSky != null && prefab_effect != null && m_last_sky_effect_prefab != prefab_effect)
        {
            // The old effect is removed first, so at most one sky effect lives under
            // WorldLayerSky.
            DestroySkyEffect();
            GameObject go_effect = Common.CreateObject(prefab_effect.gameObject, WorldLayerSky);
            m_cur_sky_effect = go_effect.GetComponent<EffectBase>();
            m_cur_sky_effect.OnEffectInstDestroy = OnSkyEffectInstDestroy;
            m_last_sky_effect_prefab = prefab_effect;
        }
        return m_cur_sky_effect;
    }

    //销毁SkyEffect
    public void DestroySkyEffect()
    {
        // Clearing the remembered prefab lets a later CreateSkyEffect call with the same prefab
        // build it again.
        if(m_cur_sky_effect != null)
        {
			m_cur_sky_effect.RemoveEffect();
            m_cur_sky_effect = null;
            m_last_sky_effect_prefab = null;
        }
    }

    private void OnSkyEffectInstDestroy()
    {

    }

	void InsertFarmToList(FarmBlock farm)
	{
		// A duplicate position is logged and the block is not listed.
		if (!m_farm_by_positions.ContainsKey(farm.Position)) {
			m_farm_by_positions.Add(farm.Position, farm);
			FarmList.Add(farm);
		}
		else {
			Common.DebugLog(LogLevel.Warning, "FarmBlock Position Already Exists!!! pos = " + farm.Position.ToString());
		}
	}

    private void InitialScene()
    {
        // Rebuilds the world content for the current mode. In home mode (HomeManager present) it
        // creates farms, the rocks mine and StartLine from the scene's start point; otherwise
        // StartLine sits StartLineFromHome to the left of zero. Buildings come next, then the
        // woods mine, then one layout pass and a camera clamp.
        BuildListByProtoID.Clear();
        m_farm_initialized = false;

        //创建农场
        if(HomeManager.Instance != null)
        {
            if (MyTribeInst != null)
            {
                if (FarmRoot != null && PrefabFarmBlock != null)
                {
                    float farm_pos = 0f;
                    for (int i = 0; i < MyTribeInst.FarmInstList.Count; i++)
                    {
                        FarmInst farm_inst = MyTribeInst.FarmInstList[i];
                        GameObject go_farm_block = Common.CreateObject(PrefabFarmBlock, FarmRoot);
                        FarmBlock block = go_farm_block.GetComponent<FarmBlock>();
                        block.Create(farm_inst.ID, farm_inst.Position);
                        // Initial farms are placed at BodyRect width times Position, so Position 3
                        // with a width of 140 lands at x 420. m_max_farm_pos receives the summed
                        // widths.
                        block.cachedTransform.localPosition = new Vector3(block.BodyRect.x * farm_inst.Position, 0f, 0f);
                        farm_pos += block.BodyRect.x;
						InsertFarmToList(block);
                    }
                    m_max_farm_pos = farm_pos;
                    m_farm_initialized = true;
                }

                GameObject go_rock_mine = GameObject.Find("PrefabMineRocks");
                if (go_rock_mine != null)
                {
                    // Created with block index -1, so UpdateBuildingPos skips it and it keeps the
                    // scene marker's position set below.
                    Building building = CreateBuilding(CommonManager.Instance.RocksMineProtoID, -1, false, BuildingInstState.Idle);
                    if (building != null)
                    {
                        building.cachedTransform.localPosition = go_rock_mine.transform.localPosition;
                    }
                }
            }

            //设置起点位置
            if(HomeManager.Instance.StartPoint != null)
            {
                StartLine = HomeManager.Instance.StartPoint.transform.localPosition;
            }
        }
        else
        {
            StartLine = new Vector3(- BattleManager.Instance.StartLineFromHome, 0f, 0f);
        }
        // The left camera limit sits half a screen plus 150 right of StartLine, and the margin
        // limit lets a drag overshoot by m_cam_margin. StartLine.x -800, Screen.width 1024 and
        // aspect 1.5 give -800 + 768 + 150 = 118, with a margin limit of 18.
        m_left_point = StartLine.x + Screen.width / 2 * CurAspect + 150f;
        m_left_point_magin = m_left_point - m_cam_margin;
        //创建建筑
        if(MyTribeInst != null)
        {
            CreateBuildingsByTribe(MyTribeInst, 0);
        }
        //创建伐木机
        if(HomeManager.Instance != null && MyTribeInstID == AccountInfo.TribeInstID )
        {
            // Only the player's own home gets a woods mine. It takes the slot after the highest
            // building, so layout puts it at the right end.
            MyWoods = CreateBuilding( CommonManager.Instance.WoodsMineProtoID, 
				++m_max_position, false, BuildingInstState.Idle );
        }
            
        //统一更新建筑位置
        UpdateBuildingPos();

        //效正相机位置
        UpdateCameraPos(Vector3.zero);
    }

    /// <summary>
    /// Creates a Building for every instance that is not packed away and that the current mode
    /// shows. Battles keep only home, gate, defense, boss, spawn and the boss idol prototype, minus
    /// the technology prototype; home mode drops spawn buildings. Positions are offset by
    /// start_pos, and the largest resulting position is returned.
    /// </summary>
    private int CreateBuildingsByTribe(TribeInst tribe_inst, int start_pos)
    {
        int max_build_pos = 0;
        for (int i = 0; i < tribe_inst.BuildingInstList.Count; i++)
        {
            BuildingInst building_inst = tribe_inst.BuildingInstList[i];
            if (building_inst != null)
            {
                if (building_inst.MyState == BuildingInstState.InPackage)
                {
                    continue;
                }
                if(BattleManager.Instance != null)
                {
                    if (building_inst.MyType != BuildingType.Home && building_inst.MyType != BuildingType.Gate && building_inst.MyType != BuildingType.Defense 
                        && building_inst.MyType != BuildingType.Boss && building_inst.MyType != BuildingType.Spawn && building_inst.ProtoID != CommonManager.Instance.BossIdolProtoID)
                    {
                        continue;
                    }
                    if (building_inst.ProtoID == CommonManager.Instance.TechnologyProtoID)
                    {
                        continue;
                    }
                }
                else if(HomeManager.Instance != null)
                {
                    if (building_inst.MyType == BuildingType.Spawn)
                    {
                        continue;
                    }
                }
                if (building_inst.MyState == BuildingInstState.Destoy)
                {
                    // Destroyed buildings are revived to Idle on load, and the server is told
                    // unless the instance exists only locally.
                    building_inst.ChangeState(BuildingInstState.Idle);
                    if(AccountInfo.WorkingOnNetwork) 
                    {
                        if(!building_inst.IsLocal)
                        {
                            NetworkDispatcher.Instance.SubmitBuildingChangeState(building_inst.ID, BuildingInstState.Idle);
                        }
                    }
                }
                building_inst.ChangePosition(building_inst.Position + start_pos);
                CreateBuilding(building_inst.ID);
                if (building_inst.Position > max_build_pos) max_build_pos = building_inst.Position;
            }
        }
        return max_build_pos;
    }

    public void MoveCameraToPos(Vector3 tar_pos, float time)
    {
        // Only x is used, and the target is clamped to the margin limits up front; Update then
        // lerps there over the given time.
        m_moving_camera = true;
        m_total_move_time = time;
        m_cur_move_time = 0;
        m_tar_cam_pos = CheckPositionBounds(new Vector3(tar_pos.x, 0.0f, 0.0f));
    }

    public void MoveCameraToTarget(GameBehaviour target, float delta_x, float time)
    {
        // Moving to a different target cancels following. Update calls this every frame with the
        // bound target itself, which keeps the binding.
        if(m_cur_bind_target != target)
        {
            m_cur_bind_target = null;
        }
        Vector3 pos = new Vector3(target.CurPos.x + delta_x , 0.0f, 0.0f);
        MoveCameraToPos(pos, time);
    }

    public GameBehaviour CurBindTarget
    {
        get
        {
            return m_cur_bind_target;
        }
    }

    //绑定相机
    public void SetBindingCamera(GameBehaviour target, float move_time)
    {
        SetBindingCamera(target, 0f, move_time);
    }

    public void SetBindingCamera(GameBehaviour target, float delta_x, float move_time)
    {
        // Binding the same target again is ignored, so offset and time change only with a new
        // target; the first move starts at once.
        if(m_cur_bind_target != target)
        {
            m_cur_bind_target = target;
            m_binding_delta_x = delta_x;
            m_binding_moving_time = move_time;
            MoveCameraToTarget(m_cur_bind_target, m_binding_delta_x, m_binding_moving_time);
        }
    }

    public void StopBindingCamera()
    {
        // Also cancels any timed move in progress.
        m_cur_bind_target = null;
        m_binding_delta_x = 0f;
        m_moving_camera = false;
    }

    public float RightPointMargin{
        get{
            return m_right_point_magin;
        }
        set{
            m_right_point_magin = value;
        }
    }

    public float CurCamMargin
    {
        get{
            return m_cam_margin;
        }
        set{
            m_cam_margin = value;
        }
    }

    //拖动世界地图
    //press
    public void PressDragCamera(bool press)
    {
        // A press resets the drag handshake and momentum, stops any spring or timed move, and in
        // home mode drops camera binding. A release only clears the flag, which lets Update start
        // momentum decay.
        m_press_camera = press;
        if(m_press_camera)
        {
            mDragStarted = false;
            mMomentum = Vector2.zero;
            if (m_cur_springposition != null && m_cur_springposition.enabled)
            {
                m_cur_springposition.enabled = false;
            }
            m_moving_camera = false;
            if(m_cur_bind_target != null && HomeManager.Instance != null)
            {
                StopBindingCamera();
            }
        }
    }

    public void DragCamera(Vector2 delta)
    {
		// The first call after each press only sets mDragStarted and drops its delta. Later calls
		// close UIs, stop binding, move the camera and feed momentum.
		if (MainCameraTransform == null)
        {
			return;
        }
        //二次确认
        if(!mDragStarted)
        {
            mDragStarted = true;
            return;
        }
        if(UIManager.Instance != null)
        {
            UIManager.Instance.ClearUIs();
        }
        if(m_cur_bind_target != null)
        {
            StopBindingCamera();
        }
        // Negated so a rightward drag moves the camera left, and scaled into UI units. The y part
        // is dropped, so the camera stays on its horizontal track.
        delta *= -m_aspect;
        delta.y = 0;
        Vector3 cur_pos = MainCameraTransform.localPosition + (Vector3)delta;

        UpdateCameraPos(cur_pos);

        // With momentumAmount 35, this adds 0.67 × 0.35 ≈ 0.23 of each delta to the momentum; a
        // delta of -30 adds about -7.0.
        mMomentum = Vector2.Lerp(mMomentum, mMomentum + delta * (0.01f * momentumAmount), 0.67f);
    }

    public void ResetMomentum()
    {
        // Also stops any spring started by ConstrainToBounds.
        mMomentum = Vector2.zero;
        if(m_cur_springposition != null)
        {
            m_cur_springposition.enabled = false;
        }
    }

    public void UpdateCameraPos(Vector3 tar_pos)
    {
        // Does nothing when x and y already match. Otherwise it clamps x to the margin limits,
        // moves the camera and refreshes the cached world position read by IsInsideScreen.
        if(MainCameraTransform == null)
            return;
        Vector3 cur_pos = MainCameraTransform.localPosition;

        if(!Mathf.Approximately(cur_pos.x, tar_pos.x) || !Mathf.Approximately(cur_pos.y, tar_pos.y))
        {
            //检查拖动位置
            tar_pos = CheckPositionBounds(tar_pos);
            MainCameraTransform.localPosition = tar_pos;
            m_cur_cam_world_pos = MainCameraTransform.position;
        }
    }

    private Vector3 CheckPositionBounds(Vector3 tar_pos)
    {
        // Clamps only x into the margin limits, and y and z pass through: with limits 18 and 2000,
        // x 2500 becomes 2000 and x -40 becomes 18.
        if (tar_pos.x > m_right_point_magin)
        {
            tar_pos = new Vector3(m_right_point_magin, tar_pos.y, tar_pos.z);
        } 
        else if (tar_pos.x < m_left_point_magin)
        {
            tar_pos = new Vector3(m_left_point_magin, tar_pos.y, tar_pos.z);
        }
        return tar_pos;
    }

    //限制相机位置
    private void ConstrainToBounds()
    {
        // Unlike CheckPositionBounds, this uses the inner limits and springs the camera back with
        // NGUI SpringPosition (strength 13, independent of time scale) instead of snapping, and it
        // zeroes momentum. Inside the limits it only stops a running spring.
        if (MainCamera == null)
        {
            return;
        }
        Vector3 cur_pos = MainCameraTransform.localPosition;
        bool force_spring = false;
        if (cur_pos.x > m_right_point)
        {
            force_spring = true;
            cur_pos = new Vector3(m_right_point, cur_pos.y, cur_pos.z);
        }
        else if (cur_pos.x < m_left_point)
        {
            force_spring = true;
            cur_pos = new Vector3(m_left_point, cur_pos.y, cur_pos.z);
        }
        if (force_spring)
        {
            mMomentum = Vector2.zero;
            m_cur_springposition = SpringPosition.Begin(MainCamera.gameObject, cur_pos, 13f);
            m_cur_springposition.ignoreTimeScale = true;
            m_cur_springposition.worldSpace = false;
        }
        else
        {
            if (m_cur_springposition != null && m_cur_springposition.enabled)
            {
                m_cur_springposition.enabled = false;
            }
        }
    }

    //停止后拖动缓冲的效果
    void Update()
    {
        // Per-frame order: refresh the follow target, then one of timed move, held drag or
        // momentum decay, and finally background scrolling from the resulting camera position.
        if (MainCamera == null || Common.Instance == null)
        {
            return;
        }
        if(m_cur_bind_target != null)
        {
            // Re-issuing the move every frame resets the elapsed time to 0, so each frame covers
            // deltaTime / move time of the remaining gap; a 1 s move at 60 fps closes about 1/60
            // of the distance per frame.
            MoveCameraToTarget(m_cur_bind_target, m_binding_delta_x, m_binding_moving_time);
        }
        //自动移动相机
        if (m_moving_camera)
        {
            Vector3 cur_ca_pos = MainCameraTransform.localPosition;
            float value = Mathf.Abs(cur_ca_pos.x - m_tar_cam_pos.x);
            // Within 5 units the move counts as done and is switched off without a final snap.
            if(value > 5f)
            {
                m_cur_move_time += Time.deltaTime;
                // Elapsed time is capped at the total, so rate tops out at 1 and the lerp lands on
                // the target.
                if(m_cur_move_time > m_total_move_time) m_cur_move_time = m_total_move_time;
                float rate = 0;
                if(m_total_move_time > 0.0f)
                {
                    rate = m_cur_move_time / m_total_move_time;
                }
                Vector3 new_pos = Vector3.Lerp(cur_ca_pos, m_tar_cam_pos, rate);
                UpdateCameraPos(new_pos);
            }
            else
            {
                m_moving_camera = false;
            }
        }
        //拖动地图情况
        else if(m_press_camera)
        {
            //拖动中 关闭弹簧
            if (m_cur_springposition != null && m_cur_springposition.enabled)
            {
                m_cur_springposition.enabled = false;
            }
        }
        else //停止滑动惯性情况
        {
            //动量阻尼(惯性拖动)
            float delta = RealTime.deltaTime;
            if (mMomentum.magnitude > 0.01f)
            {
                Vector3 new_pos = MainCameraTransform.localPosition + (Vector3)NGUIMath.SpringDampen(ref mMomentum, 9f, delta);
                UpdateCameraPos(new_pos);
            }
        }

        UpdateSceneBG();
    }

    public bool IsInsideScreen(Vector3 obj_pos, GameBehaviour target = null, bool cur_visible = false)
    {
        bool bret = false;
        // Horizontal distance from the cached camera position, in UI units, is compared with half
        // the UI screen width plus 300, or plus 500 for already visible objects, so entering and
        // leaving use different edges. For a 1536-wide screen the limits are 1068 and 1268. A
        // building left of the camera has its width subtracted, since layout puts its x at its
        // left end.
        float dist = Mathf.Abs(m_cur_cam_world_pos.x - obj_pos.x) * m_scale;
        if(!float.IsInfinity(dist) && !float.IsNaN(dist))
        {
            if(target != null && target is Building && m_cur_cam_world_pos.x > obj_pos.x)
            {
                dist -= target.BodyRect.x;
            }

            float dis_limited = 300f;
            if(cur_visible)
            {
                dis_limited = 500f;
            }
            if(dist < m_aspect_screen_width / 2 + dis_limited)
            {
                bret = true;
            }
        }
        return bret;
    }

    public Building FindBuildingsByPosition(int position)
    {
        // Same search as GetBuildingByPosition: the first building at the Position, or null.
        Building building = null;
        for (int i = 0; i < m_building_list.size; i++)
        {
            Building item = m_building_list[i];
            if (item != null && item.MyInst != null)
            {
                if (item.MyInst.Position == position)
                {
                    building = item;
                    break;
                }
            }
        }
        return building;
    }

    public Building[] FindBuildingsByID(int building_id)
    {
        // Matches by prototype id and leaves out buildings whose instance is in Destoy state;
        // buildings with no instance are kept.
        List<Building> list = new List<Building>();
        for(int i = 0; i < m_building_list.size; i++)
        {
            Building item = m_building_list[i];
            if(item != null && item.ProtoID == building_id)
            {
                if(item.MyInst == null || item.MyInst.MyState != BuildingInstState.Destoy)
                    list.Add(item);
            }
        }
        return list.ToArray();
    }

    public Building[] FindBuildingsByType(CroodsLibs.LocalData.BuildingType btype)
    {
        List<Building> list = new List<Building>();
        for(int i = 0; i < m_building_list.size; i++)
        {
            Building item = m_building_list[i];
            if(item != null && item.MyType == btype)
            {
                if(item.MyInst == null || item.MyInst.MyState != BuildingInstState.Destoy)
                    list.Add(m_building_list[i]);
            }
        }
        return list.ToArray();
    }

    public Building GetBuildingByInstID(int inst_id)
    {
        // Scans the whole list and returns the last building with the instance id, or null.
        Building building = null;
        for(int i = 0; i < m_building_list.size; i++)
        {
            if(m_building_list[i] != null && m_building_list[i].InstID == inst_id)
            {
                building = m_building_list[i];
            }
        }
        return building;
    }

    /// <summary>
    /// Creates the building.
    /// </summary>
    /// <returns>创建建筑</returns>
    public Building CreateBuilding(int building_id, int block_index, bool in_tribe, BuildingInstState bstate)
    {
        // With in_tribe false the instance gets tribe id 0 and is never submitted. Only
        // tribe-owned Idle buildings are reported to the server, and an id of 0 or less returns
        // null.
        Building building = null;
        if (building_id > 0)
        {
            int tribe_id = 0;
            if(in_tribe)
            {
                tribe_id = MyTribeInstID;
            }
            BuildingInst binst = BuildingInfo.Instance.GenerateBuildingInst(tribe_id, building_id, block_index, bstate);

            if(binst != null)
            {
                building = CreateBuilding(binst.ID);
                if(AccountInfo.WorkingOnNetwork && tribe_id > 0 && bstate == BuildingInstState.Idle)
                {
                    NetworkDispatcher.Instance.SubmitCreateBuilding(tribe_id, building_id, block_index);
                }
            }
        }
        return building;
    }

    public int MaxBuildingPosition
    {
        get{ return m_max_position; }
    }

    public Building CreateBuilding(int inst_id)
    {
        // Returns null unless the instance exists, its prototype is in BuildingDB with a prefab
        // name, and the prefab loads. No x is set here; UpdateBuildingPos places the building
        // unless its Position is negative or it has StaticPosition.
        Building building = null;
        if (inst_id > 0)
        {
            BuildingInst building_inst = BuildingInfo.Instance.GetBuildingInst(inst_id);

            if(building_inst != null && LocalDataManager.Instance.DataBank.BuildingDB.ContainsKey(building_inst.ProtoID))
            {
                BuildingData building_proto = LocalDataManager.Instance.DataBank.BuildingDB[building_inst.ProtoID];
                if (!String.IsNullOrEmpty(building_proto.PrefabName))
                {
                    GameObject go_prefab = ResourceManager.Instance.Load(ResourceManager.ResourceType.Building, building_proto.PrefabName) as GameObject;
                    if (go_prefab != null)
                    {
                        GameObject go_building = Common.CreateObject(go_prefab, BlockRoot);
                        building = go_building.GetComponent<Building>();
                        building.Create(inst_id, building_proto, false);//InDisplayMode
                        // MyHome and MyGate track only buildings of the shown tribe; a later home
                        // or gate replaces the earlier one.
                        if(building.MyInst.TribeInstID == MyTribeInstID)
                        {
                            if(building_proto.MyType == BuildingType.Home)
                            {
                                MyHome = building;
                            }
                            else if(building_proto.MyType == BuildingType.Gate)
                            {
                                MyGate = building;
                            }
                        }
                        if(building.MyInst != null && building.MyInst.MyState != BuildingInstState.Destoy)
                        {
                            if(!BuildListByProtoID.ContainsKey(building.ProtoID))
                            {
                                BuildListByProtoID.Add(building.ProtoID, new BetterList<Building>());
                            }
                            BuildListByProtoID[building.ProtoID].Add(building);
                        }
                        // Mines never raise m_max_position, so they do not move the next free
                        // slot.
                        if(building.MyInst.Position > m_max_position && building.MyType != BuildingType.Mine)
                        {
                            m_max_position = building.MyInst.Position;
                        }
                        m_building_list.Add(building);

                        if(OnCreateBuilding != null) OnCreateBuilding(building);
                    }
                    else
                    {
                        Debug.LogWarning(building_proto.Name + " Prefab Not Found!");
                    }
                }
            }
        }
        return building;
    }

    private void OnBuidDestroied(Building building)
    {
        // Removes the building from the prototype index in every mode. Only in home mode is it
        // taken out of the list, its instance data removed and its object destroyed, followed by a
        // new layout.
        if(BuildListByProtoID.ContainsKey(building.ProtoID))
        {
            if(BuildListByProtoID[building.ProtoID].Contains(building))
            {
                BuildListByProtoID[building.ProtoID].Remove(building);
            }
        }
		if (HomeManager.Instance != null) {
			//整理建筑的顺序
			BuildingList.Remove(building);
			// Closes the gap left by the removed building, relying on the list still being sorted
			// by Position from the last layout. Positions 0,1,3,4 become 0,1,2,3: each building
			// moves down by one when it lies more than one past the previous slot, and negative
			// positions are skipped.
			int last_pos = -1;
			for(int i=0; i<BuildingList.size; i++)
			{
				Building cur_build = BuildingList[i];
                if(cur_build.MyInst != null && cur_build.MyInst.Position >= 0)
                {
    				if(last_pos > -1 && cur_build.MyInst.Position > last_pos + 1)
    				{
    					cur_build.MyInst.ChangePosition(cur_build.MyInst.Position - 1);
    				}
    				last_pos++;
                }
			}
			//删除虚拟数据
			BuildingInfo.Instance.RemoveBuilding(building.InstID);
			Destroy(building.gameObject);
			UpdateBuildingPos();	
		}
    }

    private int CompareBuildingByPosition(Building building0, Building building1)
    {
        // Buildings without an instance compare as equal to anything.
        int bret = 0;
        if(building0.MyInst != null && building1.MyInst != null)
        {
            bret = building0.MyInst.Position.CompareTo(building1.MyInst.Position);
        }
        return bret;
    }

    public float MaxBuildingPosX{
        get{
            return m_max_build_pos;
        }
    }

    //根据List重新更新位置
    public void UpdateBuildingPos()
    {
        // Lays out buildings in Position order, each starting where the previous one's width
        // ended, and recomputes m_max_position, m_max_build_pos, EndLine and the right camera
        // limits. With BuildingStartPosX 0 and widths 200 and 300, buildings land at x 0 and 200.
        // Buildings with no instance, a negative Position or StaticPosition keep their x.
        float pos = BuildingStartPosX;
        m_max_build_pos = 0;
        m_max_position = -1;
        //设备位置重新排序
        m_building_list.Sort(CompareBuildingByPosition);

        // Holds the x of the last home seen in battle; it starts high so that a gate seen before
        // any home can still set the end.
        float temp_pos = 10000f;//大数字
        for(int i = 0; i < m_building_list.size; i++)
        {
            Building item = m_building_list[i];
            if(item != null && item.MyInst != null && !item.StaticPosition && item.MyInst.Position >= 0)
            {
                Vector3 cur_pos = item.cachedTransform.localPosition;
                item.cachedTransform.localPosition = new Vector3(pos, cur_pos.y, cur_pos.z);
                pos += item.BodyRect.x;

                if(item.ProtoID == CommonManager.Instance.WoodsMineProtoID)
                {
                    m_forest_pos = item.cachedTransform.localPosition.x;
                }

                // Because the list is sorted, this branch runs once for each new higher Position;
                // a building that repeats a Position is only placed.
                if(item.MyInst.Position > m_max_position && item.MyType != BuildingType.Mine)
                {
                    //Battle结束条件取最前方建筑，Home取最后方建筑
                    m_max_position = item.MyInst.Position;
                    if(BattleManager.Instance != null)
                    {
                        // In battle the end lies three quarters into a home, or into a gate that
                        // lies before the last home and beyond the current end; a home at x 1000
                        // with width 400 gives 1300.
                        float cur_build_pos = item.cachedTransform.localPosition.x + item.BodyRect.x * 0.75f;
                        if(item.MyType == BuildingType.Home)
                        {
                            temp_pos = cur_build_pos;
                            if(temp_pos > m_max_build_pos)
                            {
                                m_max_build_pos = temp_pos;
                            }
                        }
                        else if(item.MyType == BuildingType.Gate)
                        {
                            if(cur_build_pos < temp_pos && cur_build_pos > m_max_build_pos)
                            {
                                m_max_build_pos = cur_build_pos;
                            }
                        }
                    }
                    else if(HomeManager.Instance != null)
                    {
                        // In home mode the end is the right edge of the furthest building.
                        m_max_build_pos = item.cachedTransform.localPosition.x + item.BodyRect.x;
                    }
                }
                // Distance along x from StartLine to the building's current position.
                item.CurDistToTarget = Mathf.Abs(Instance.StartLine.x - item.CurPos.x);

            }
        }
        //显示其他人的Home附近的多余树
        if(HomeManager.Instance != null && MyTribeInstID != AccountInfo.TribeInstID)
        {
            m_max_build_pos += 500;
        }
        //更新最终的结束线
        EndLine = new Vector3(m_max_build_pos, 0f, 0f);
        //更新相机右边界
        m_right_point = EndLine.x - Screen.width / 2 * CurAspect;
        if(HomeManager.Instance != null)
        {
            m_right_point += -150f;
        }
        m_right_point_magin = m_right_point + m_cam_margin;
        if(OnUpdateBuildingPos != null) OnUpdateBuildingPos();
        UpdateFarmBlocks();

        UpdateBossBlocks();
    }

    BetterList<Avatar> m_cur_boss_list = new BetterList<Avatar>();
    

    private void UpdateBossBlocks()
    {
        // Pads m_cur_boss_list with nulls until it has one entry fewer than m_building_list, and
        // never shrinks it; with 5 buildings and 2 entries, two nulls are added.
        if(m_cur_boss_list.size < m_building_list.size - 1)
        {
            for(int i=m_cur_boss_list.size; i< m_building_list.size - 1; i++)
            {
                m_cur_boss_list.Add(null);
            }
        }
    }

    //更新农场位置
    private void UpdateFarmBlocks()
    {
        // Farms are added only after the initial farms exist, and only for an AccountID above 0.
        // The row must reach the woods mine, or the building end while the mine x is 0, at one
        // farm per 140 units rounded up. For example, x 1000 needs 8 farms, so positions 0 to 7
        // that are missing get created and registered.
        if(m_farm_initialized && FarmRoot != null && PrefabFarmBlock != null)
        {
            float cur_pos = m_forest_pos;
            if(cur_pos == 0)
            {
                cur_pos = m_max_build_pos;
            }
            int farm_count = Mathf.CeilToInt(cur_pos / 140);
            if(MyTribeInst.AccountID > 0 && FarmList.size < farm_count)
            {

                float max_farm_pos = m_max_farm_pos;
                for(int i=0;i < farm_count ;i++)
                {
                    if(!m_farm_by_positions.ContainsKey(i))
                    {
                        GameObject go_farm_block = Common.CreateObject(PrefabFarmBlock, FarmRoot);
                        FarmBlock block = go_farm_block.GetComponent<FarmBlock>();
                        // The offset is added to the prefab's own local position, whereas the
                        // initial farms set x outright.
                        float move_pos = block.BodyRect.x * i;
                        go_farm_block.transform.localPosition += new Vector3(move_pos, 0f, 0f);
                        if(move_pos > m_max_farm_pos)
                        {
                            m_max_farm_pos = move_pos;
                        }
                        FarmInst farm_inst = FarmInfo.Instance.GenerateFarmInst(MyTribeInstID, 201, i);
                        block.Create(farm_inst.ID, i);
						InsertFarmToList(block);
                    }
                }
            }
        }
    }

    public Vector3 GetTargetPos(GameBehaviour target)
    {
        // Avatars return their local position unchanged. Other targets get x shifted into
        // AvatarRoot's frame and y replaced by their root's offset: farms use FarmRoot raised by
        // 30, and buildings use BlockRoot, lowered by 60 in battle and moved 100 right if
        // IsBlockRoad. Any other type is offset by AvatarRoot's own local position.
        Vector3 ret = target.cachedTransform.localPosition;
        if(!(target is Avatar))
        {
            Vector3 world_pos = Instance.AvatarRoot.transform.localPosition;
            if(target is FarmBlock)
            {
                world_pos = Instance.FarmRoot.transform.localPosition + new Vector3(0, 30, 0) - world_pos;
            }
            else if(target is Building)
            {
                Vector3 temp = Instance.BlockRoot.transform.localPosition - world_pos;
                if(BattleManager.Instance != null)
                {
                    temp += new Vector3(0, -60, 0);
                    if(((Building)target).IsBlockRoad)
                    {
                        temp += new Vector3(100, 0, 0);
                    }
                }
                world_pos = temp;
            }
            float blk_x = world_pos.x + ret.x;
            ret = new Vector3(blk_x, world_pos.y, 0);
        }
        return ret;
    }

    public void MoveBuilding(Building building, bool to_left)
    {
        // Swaps the building with its neighbour one Position to the left or right. A move right is
        // refused at the last list index, and the list swap uses positions as indexes, so the list
        // must be sorted with dense positions from 0. The instance data swap must succeed before
        // the server is told, the list changes and layout runs.
        if(building.MyInst != null)
        {
            int cur_pos = building.MyInst.Position;
            int target_pos = -1;
            if(to_left && cur_pos > 0) {
                target_pos = cur_pos - 1;
            } else if(!to_left && cur_pos > -1 && cur_pos < m_building_list.size - 1) {
                target_pos = cur_pos + 1;
            }
            if(target_pos > -1)
            {
                Building next_building = GetBuildingByPosition(target_pos);
                if(building.MyInst != null && next_building != null && next_building.MyInst != null )
                {
                    bool swap_build = BuildingInfo.Instance.ExchangeBuilingPosition(building.MyInst.ID, next_building.MyInst.ID);
                    if (swap_build)
                    {
                        if (AccountInfo.WorkingOnNetwork)
                        {
                            //不互换本地建筑
                            if (!building.MyInst.IsLocal && !next_building.MyInst.IsLocal)
                            {
                                NetworkDispatcher.Instance.SubmitBuildingSwap(building.MyInst.ID, next_building.MyInst.ID);
                            }
                        }

                        Building temp = m_building_list[target_pos];
                        m_building_list[target_pos] = m_building_list[cur_pos];
                        m_building_list[cur_pos] = temp;
                        UpdateBuildingPos();

                        if (OnBuildingMove != null) OnBuildingMove(building, next_building);
                    }
                }
            }
        }
    }

    private void OnBuildingInstCreated(BuildingInst inst)
    {
        // Removes one occurrence of the prototype id when an instance of it is created.
        if(inst != null && m_pre_building_id_list.Contains(inst.ProtoID))
        {
            m_pre_building_id_list.Remove(inst.ProtoID);
        }
    }
	
    public void CacheAvatars(int avatar_inst_id, int count, int team, Common.GameState game_state)
    {
        // Spawns count avatars of the instance at EndLine for team 1, or at StartLine for any
        // other team, and removes them all at once; nothing is kept or returned.
        Vector3 pos = StartLine;
        if(team == 1)
        {
            pos = EndLine;
        }
        List<Avatar> temp_list = new List<Avatar>();
        AvatarInst avatar_inst = AvatarInfo.Instance.GetAvatarInst(avatar_inst_id);
        if(avatar_inst != null)
        {
            for(int i = 0; i < count; i++)
            {
                Avatar item = AvatarManager.Instance.CreateAvatar(true, avatar_inst.ID, game_state,
                    team, true, pos, false);
                if(item != null)
                {
                    temp_list.Add(item);
                }
            }
            for(int i = 0; i < temp_list.Count; i++)
            {
                if(temp_list[i] != null)
                {
                    temp_list[i].RemoveAvatar();
                }
            }
            temp_list.Clear();
        }
        temp_list = null;
    }

    public GameObject GetBuildingMeshFromCache(int building_id)
    {
        // An id of 0 or less returns null. An id found in m_building_meshs returns the stored
        // mesh; otherwise GetBuildingMesh loads it.
        GameObject go_ret = null;
        if(building_id > 0)
        {
            if(!m_building_meshs.ContainsKey(building_id))
            {
                go_ret = GetBuildingMesh(building_id);
            }
            else
            {
                go_ret = m_building_meshs[building_id];
            }
        }
        return go_ret;
    }

    public GameObject GetBuildingMesh(int building_id)
    {
        // Loads the prototype's prefab through ResourceManager and returns the PrefabMesh on its
        // Building component, or null if the prototype or prefab is missing.
        GameObject go_ret = null;
        if(LocalDataManager.Instance.DataBank.BuildingDB.ContainsKey(building_id))
        {
            BuildingData proto = LocalDataManager.Instance.DataBank.BuildingDB[building_id];
            GameObject go_prefab = ResourceManager.Instance.Load(ResourceManager.ResourceType.Building, proto.PrefabName) as GameObject;
            if(go_prefab != null)
            {
                Building temp_build = go_prefab.GetComponent<Building>();
                go_ret = temp_build.PrefabMesh;
            }
        }
        return go_ret;
    }

    public GameObject GetMakeupMesh(int makeup_id)
    {
        // Same lookup as GetBuildingMesh, using MakeupDB and the Makeup component.
        GameObject go_ret = null;
        if(LocalDataManager.Instance.DataBank.MakeupDB.ContainsKey(makeup_id))
        {
            MakeupData proto = LocalDataManager.Instance.DataBank.MakeupDB[makeup_id];
            GameObject go_prefab = ResourceManager.Instance.Load(ResourceManager.ResourceType.Makeup, proto.PrefabName) as GameObject;
            if(go_prefab != null)
            {
                Makeup temp_build = go_prefab.GetComponent<Makeup>();
                go_ret = temp_build.PrefabMesh;
            }
        }
        return go_ret;
    }

    public GameObject GetAvatarMesh(int avatar_id)
    {
        // Same lookup as GetBuildingMesh, using AvatarDB and the Avatar component.
        GameObject go_ret = null;
        if(LocalDataManager.Instance.DataBank.AvatarDB.ContainsKey(avatar_id))
        {
            AvatarData proto = LocalDataManager.Instance.DataBank.AvatarDB[avatar_id];
            GameObject go_prefab = ResourceManager.Instance.Load(ResourceManager.ResourceType.Avatar, proto.PrefabName) as GameObject;
            if(go_prefab != null)
            {
                Avatar prefab_avatar = go_prefab.GetComponent<Avatar>();
                go_ret = prefab_avatar.PrefabMesh;
            }
        }
        return go_ret;
    }

    public void ClearCurAvatars()
    {
        // Destroys every tracked avatar object and empties all three lists; the lists are empty
        // before Unity's deferred destruction completes.
        Common.DebugLog(LogLevel.Log, "Start ClearAvatars.");
        for(int i=0;i<TotalAvatarList.size; i++)
        {
            if(TotalAvatarList[i] != null)
            {
                Destroy(TotalAvatarList[i].gameObject);
            }
        }
        TotalAvatarList.Clear();
        FriendList.Clear();
        EnemyList.Clear();
        Common.DebugLog(LogLevel.Log, "Finish ClearAvatars.");
    }

    private void OnAvatarSpawn(Avatar avatar)
    {
        // Display-only avatars are never tracked. Team 0 goes to friends and any other team to
        // enemies, and both go to the total list.
        if(!avatar.OnlyForDisp)
        {
            if(avatar.Team == 0)
            {
                FriendList.Add(avatar);
            }
            else
            {
                EnemyList.Add(avatar);
            }
            TotalAvatarList.Add(avatar);
        }
    }

    private void OnAvatarDeath(Avatar avatar)
    {
        // Team 0 is removed from friends and team 1 from enemies; every tracked avatar is removed
        // from the total list.
        if(!avatar.OnlyForDisp)
        {
            if(avatar.Team == 0)
            {
                if(FriendList.Contains(avatar))
                {
                    FriendList.Remove(avatar);
                }
            }
            else if(avatar.Team == 1)
            {
                if(EnemyList.Contains(avatar))
                {
                    EnemyList.Remove(avatar);
                }
            }
            if(TotalAvatarList.Contains(avatar))
            {
                TotalAvatarList.Remove(avatar);
            }
        }
    }

    public Avatar FindAvatarByProtoID(int proto_id)
    {
        // Returns the first avatar with the prototype in spawn order, or null.
        Avatar avatar = null;
        for(int i = 0; i < TotalAvatarList.size; i++)
        {
            if(TotalAvatarList[i].ProtoID == proto_id)
            {
                avatar = TotalAvatarList[i];
                break;
            }
        }
        return avatar;
    }

    public Avatar FindAvatarByProtoAndSequenceID(int proto_id, int sid)
    {
        Avatar avatar = null;
        for(int i = 0; i < TotalAvatarList.size; i++)
        {
            Avatar item_avatar = TotalAvatarList[i];
            if(item_avatar.ProtoID == proto_id && item_avatar.SequenceID == sid)
            {
                avatar = item_avatar;
                break;
            }
        }
        return avatar;
    }

    public Avatar FindAvatarBySequenceID(int sid)
    {
        Avatar avatar = null;
        for(int i = 0; i < TotalAvatarList.size; i++)
        {
            Avatar item_avatar = TotalAvatarList[i];
            //find so soon return 
            if(item_avatar.SequenceID == sid)
            {
                avatar = item_avatar;
                break;
            }
        }
        return avatar;
    }

    public Avatar FindAvatarByInstAndSequenceID(int inst_id, int gid)
    {
        // Non-warrior avatars match on instance id alone; warriors must also match the sequence
        // id.
        Avatar avatar = null;
        for(int i = 0; i < TotalAvatarList.size; i++)
        {
            Avatar item_avatar = TotalAvatarList[i];
            if(item_avatar.MyInst.ID == inst_id)
            {
                if(item_avatar.MyAvatarType != AvatarType.Warrior || item_avatar.SequenceID == gid)
                {
                    avatar = item_avatar;
                    break;
                }
            }
        }
        return avatar;
    }

    public Avatar FindAvatarByGameBehaviorID(int gid)
    {
        Avatar avatar = null;
        for(int i=0; i<TotalAvatarList.size;i++)
        {
            Avatar item_avatar = TotalAvatarList[i];
            if (item_avatar.GameBehaviorID == gid)
            {
                avatar = item_avatar;
                break;
            }
        }
        return avatar;
    }

    public Avatar FindAvatarByInstID(int inst_id)
    {
        Avatar avatar = null;
        for (int i = 0; i < TotalAvatarList.size; i++)
        {
            if (TotalAvatarList[i].InstID == inst_id)
            {
                avatar = TotalAvatarList[i];
                break;
            }
        }
        return avatar;
    }

    /// <summary>
    /// Live makeups grouped by prototype id, created in Awake and kept current by the Makeup
    /// events; emptied lists stay in the dictionary.
    /// </summary>
    private Dictionary<int, BetterList<Makeup>> m_cur_makeups = null;

    private void OnMakeupCreated(Makeup makeup)
    {
        if(!m_cur_makeups.ContainsKey(makeup.ProtoID))
        {
            m_cur_makeups.Add(makeup.ProtoID, new BetterList<Makeup>());
        }
        m_cur_makeups[makeup.ProtoID].Add(makeup);
    }

    private void OnMakeupDestroied(Makeup makeup)
    {
        if(m_cur_makeups.ContainsKey(makeup.ProtoID) && m_cur_makeups[makeup.ProtoID].Contains(makeup))
        {
            m_cur_makeups[makeup.ProtoID].Remove(makeup);
        }
    }

    public Makeup FindMakeup(int makeup_id)
    {
        // Returns the earliest registered makeup of the prototype that is still alive, or null.
        if(m_cur_makeups.ContainsKey(makeup_id) && m_cur_makeups[makeup_id].size > 0)
        {
            return m_cur_makeups[makeup_id][0];
        }
        return null;
    }

    /// <summary>
    /// 按照农场状态查找农场
    /// </summary>
    /// <param name="state"></param>
    /// <returns></returns>
    public FarmBlock[] FingFarmsByState(FarmBlockState state)
    {
        // Collects farm blocks whose instance state equals the argument, in FarmList order;
        // returns an empty array when none match.
        BetterList<FarmBlock> temp_list = new BetterList<FarmBlock>();
        for(int i=0; i< FarmList.size; i++)
        {
            FarmBlock item = FarmList[i];
            if(item.MyInst.MyState == state)
            {
                temp_list.Add(item);
            }
        }
        return temp_list.ToArray();
    }
}
