using UnityEngine;
using System.Collections.Generic;
using CroodsLibs;

/// <summary>
/// Base of every world object (avatars, buildings, bullets, farm blocks, pond, fish, butterflies,
/// horses, makeups): identity and team, HP and damage, buffs, the model and its mesh, named attach
/// points, animation, sound, check-in hooks and a repeating update on m_update_inteval.
/// </summary>
public class GameBehaviour : MonoBehaviour
{
    public delegate void DgtOnBehaviourOnClick(GameBehaviour behaviour);
    public DgtOnBehaviourOnClick OnBehaviourOnClick;
    public delegate void DgtOnHPChanged(GameBehaviour behaviour);
    public DgtOnHPChanged OnHPChanged;

    /// <summary>
    /// Avatar type masks for the range searches of BattleManager.
    /// </summary>
    public enum TargetCategory
    {
        All = (int)(LocalData.AvatarType.Hero | LocalData.AvatarType.Warrior | LocalData.AvatarType.Boss | LocalData.AvatarType.Building),
    }

    [HideInInspector] public int InstID;
    [HideInInspector] public int ProtoID;
    [HideInInspector] public int GameBehaviorID;
    [HideInInspector] public int Team;
    [HideInInspector] public float MaxHP;
    [HideInInspector] public float CurAtt;
    [HideInInspector] public float WorkTime;
    [HideInInspector] public float CurDistToTarget;
    [HideInInspector] public int TotalBuffCount;
    [HideInInspector] public Vector2 BodyRect;

    public GameObject PrefabMesh;
    public GameObject ModelRoot;
    public List<GameObject> ModelRootList = new List<GameObject>();
    public int RenderQueue;
    public GameObject PrefabHPBar;
    public EffectBase PrefabEffectIdle;
    public EffectBase PrefabEffectDestroy;
    public EffectBase PrefabEffectPreDestroy;

    public string HitPointName = string.Empty;
    public string ShootPointName = string.Empty;
    public string IdlePointName = string.Empty;
    public string Idle2PointName = string.Empty;
    public string DestroyPointName = string.Empty;
    [HideInInspector] public GameObject HitPoint;
    [HideInInspector] public GameObject ShootPoint;
    [HideInInspector] public GameObject IdlePoint;
    [HideInInspector] public GameObject Idle2Point;
    [HideInInspector] public GameObject DestroyPoint;

    [HideInInspector] public UIHpBar CurHPBar;
    [HideInInspector] public MeshColor CurMeshColor;
    [HideInInspector] public MeshRenderer[] CurMeshRenders = new MeshRenderer[0];
    [HideInInspector] public BetterList<GameObject> CurMeshObjList = new BetterList<GameObject>();
    [HideInInspector] public BetterList<Avatar> AttakerList = new BetterList<Avatar>();
    [HideInInspector] public BetterList<Avatar> TempWorkerList = new BetterList<Avatar>();

    protected Transform mTrans;
    protected BoxCollider m_collider;
    protected GameBehaviour m_cur_target;
    protected GameObject m_cur_ui_obj;
    protected GameObject m_cur_base_mesh_obj;
    protected BetterList<MeshRenderer> m_base_mesh_obj_list = new BetterList<MeshRenderer>();
    protected BetterList<Animation> m_cur_animation_list = new BetterList<Animation>();
    protected Dictionary<string, MeshRenderer> m_mesh_render_db = new Dictionary<string, MeshRenderer>();
    protected float m_cur_hp;
    protected float m_update_inteval = 0.5f;
    protected float m_base_pos_x;
    protected int m_outofcontrol_count;
    protected bool m_only_for_disp;
    protected bool m_is_visible = true;
    protected bool m_mesh_changed;
    protected string m_cur_anim_name = string.Empty;
    protected float m_cur_anim_speed = 1f;

    private GameObject m_created_mesh;
    private float m_body_left;
    private AudioSource m_cur_audio_source;
    private BetterList<EffectBase> m_idle_effect_list = new BetterList<EffectBase>();
    private Dictionary<int, Buff> m_cur_buff_db = new Dictionary<int, Buff>();
    private Dictionary<BuffStateType, int> m_buff_state_db = new Dictionary<BuffStateType, int>();

    public Transform cachedTransform
    {
        get
        {
            if (mTrans == null)
            {
                mTrans = transform;
            }
            return mTrans;
        }
    }

    public bool OnlyForDisp
    {
        get { return m_only_for_disp; }
    }

    public BoxCollider CurBoxCollider
    {
        get { return m_collider; }
    }

    public GameBehaviour CurTarget
    {
        get { return m_cur_target; }
        set { m_cur_target = value; }
    }

    public int TargetTeam
    {
        get { return Team == 0 ? 1 : 0; }
    }

    public virtual LocalData.AvatarType MyAvatarType
    {
        get { return LocalData.AvatarType.None; }
    }

    /// <summary>
    /// Local position shifted by the x offset of the root this object lives in, so avatars,
    /// buildings and farm blocks compare in one frame.
    /// </summary>
    public virtual Vector3 CurPos
    {
        get { return cachedTransform.localPosition + new Vector3(m_base_pos_x, 0f, 0f); }
    }

    /// <summary>
    /// World position in UI units, the frame ConvertWorldToScreen works in.
    /// </summary>
    public Vector3 CurWorldPos
    {
        get { return cachedTransform.position * Common.Instance.RootScale; }
    }

    /// <summary>
    /// Where hits land, in the frame of the avatar root: the hit point, or the object itself.
    /// </summary>
    public Vector3 HitPosInWorld
    {
        get
        {
            Transform hit_trans = HitPoint != null ? HitPoint.transform : cachedTransform;
            return hit_trans.position * WorldManager.Instance.RootScale;
        }
    }

    /// <summary>
    /// The body edge facing the enemy: team 1 faces left, everyone else right.
    /// </summary>
    public Vector3 CurEdgeFrontPos
    {
        get
        {
            float half = BodyRect.x / 2f;
            if (Team == 1)
            {
                half = -half;
            }
            return CurPos + new Vector3(BodyCenterX + half, 0f, 0f);
        }
    }

    public float CurHP
    {
        get { return m_cur_hp; }
        set
        {
            m_cur_hp = value > MaxHP ? MaxHP : value;
            UpdateHPBar();
            if (OnHPChanged != null)
            {
                OnHPChanged(this);
            }
        }
    }

    /// <summary>
    /// Setting it also takes the animations and named parts of the new mesh, so a subclass that
    /// builds its own mesh keeps the animation helpers and the part lookup working.
    /// </summary>
    public GameObject CreatedMesh
    {
        get { return m_created_mesh; }
        set
        {
            m_created_mesh = value;
            m_cur_animation_list.Clear();
            m_mesh_render_db.Clear();
            AddMeshParts(value);
        }
    }

    // Buildings centre their collider on the body; avatars stand on their centre.
    private float BodyCenterX
    {
        get { return m_collider != null ? m_collider.center.x : 0f; }
    }

    protected virtual void Awake()
    {
        mTrans = transform;
        if (Common.Instance != null)
        {
            GameBehaviorID = Common.Instance.GetNewGameBehaviourID;
        }

        m_collider = GetComponent<BoxCollider>();
        if (m_collider != null)
        {
            BodyRect = new Vector2(m_collider.size.x, m_collider.size.y);
        }

        CurMeshColor = GetComponent<MeshColor>();
        if (CurMeshColor != null)
        {
            CurMeshColor.Enable = true;
        }

        // A prefab without model roots gets one, so meshes and effects always have a parent.
        if (ModelRoot == null && ModelRootList.Count == 0)
        {
            ModelRoot = new GameObject("ModelRoot");
            ModelRoot.transform.parent = mTrans;
            ModelRoot.transform.localPosition = Vector3.zero;
            ModelRoot.transform.localScale = Vector3.one;
        }
    }

    protected virtual void Start()
    {
        // The object sits in its own root (blocks, farms); CurPos adds that root's x offset from
        // the avatar root.
        if (!m_only_for_disp && WorldManager.Instance != null && WorldManager.Instance.AvatarRoot != null && cachedTransform.parent != null)
        {
            m_base_pos_x = cachedTransform.parent.localPosition.x - WorldManager.Instance.AvatarRoot.transform.localPosition.x;
        }
    }

    void OnEnable()
    {
        InvokeRepeating("UpdateRepeat", m_update_inteval, m_update_inteval);
    }

    void OnDisable()
    {
        CancelInvoke("UpdateRepeat");
    }

    protected virtual void OnDestroy()
    {
        if (m_cur_ui_obj != null)
        {
            Destroy(m_cur_ui_obj);
        }
    }

    /// <summary>
    /// Runs every m_update_inteval seconds and decides whether the object is on screen; off screen
    /// the subclasses move in these coarse steps instead of every frame.
    /// </summary>
    protected virtual void UpdateRepeat()
    {
        if (!m_only_for_disp && WorldManager.Instance != null && Common.Instance != null)
        {
            float scr_x = Common.Instance.ConvertWorldToScreen(CurWorldPos).x;
            float half_screen = WorldManager.Instance.ScreenWidth / 2f;
            SetVisible(scr_x + BodyRect.x >= -half_screen && scr_x - BodyRect.x <= half_screen);
        }
    }

    protected virtual void SetVisible(bool visible)
    {
        m_is_visible = visible;
    }

    public virtual void OnClick()
    {
        if (OnBehaviourOnClick != null)
        {
            OnBehaviourOnClick(this);
        }
    }

    #region HP
    public void InitialHPBar()
    {
        if (CurHPBar == null && PrefabHPBar != null)
        {
            GameObject bar_obj = Common.CreateObject(PrefabHPBar, gameObject);
            CurHPBar = bar_obj.GetComponent<UIHpBar>();
        }
    }

    private void UpdateHPBar()
    {
        if (CurHPBar != null)
        {
            // The bar sits on top of the body, which is only known once the mesh is in place.
            CurHPBar.transform.localPosition = new Vector3(BodyCenterX, BodyRect.y, 0f);
            CurHPBar.SetLabelNums(Mathf.CeilToInt(m_cur_hp), Mathf.CeilToInt(MaxHP));
            CurHPBar.SetFillAmount(m_cur_hp / MaxHP);
        }
    }

    public void Heal(float hp)
    {
        CurHP += hp;
    }

    public virtual void TakeDamage(float damage, int att_type, GameBehaviour attacker)
    {
        CurHP -= damage;
        if (CurHP <= 0f)
        {
            ToDie();
        }
    }

    public virtual void ToDie()
    {
        if (m_cur_hp > 0f)
        {
            CurHP = 0f;
        }
        if (CurHPBar != null)
        {
            CurHPBar.SetVisible(false);
        }
    }
    #endregion

    #region Buff
    public void AddBuff(int buff_id, FightSkill owner_skill, TargetType target_type)
    {
        if (LocalDataManager.Instance.DataBank.BuffDB.ContainsKey(buff_id))
        {
            AddBuff(LocalDataManager.Instance.DataBank.BuffDB[buff_id], owner_skill, target_type);
        }
    }

    /// <summary>
    /// The buff's TargetType mask must contain the given relation. A buff already running here is
    /// restarted instead of stacked.
    /// </summary>
    public void AddBuff(LocalData.BuffData bdata, FightSkill owner_skill, TargetType target_type)
    {
        if (((int)target_type & bdata.TargetType) != (int)target_type)
        {
            return;
        }

        if (m_cur_buff_db.ContainsKey(bdata.ID))
        {
            m_cur_buff_db[bdata.ID].ResetBuff();
        }
        else
        {
            GameObject prefab = (GameObject)ResourceManager.Instance.Load(ResourceManager.ResourceType.Buff, bdata.PrefabName);
            if (prefab != null)
            {
                Buff buff = BuffManager.Instance.CreateBuff(prefab, bdata.ID, owner_skill, bdata, this);
                buff.OnBuffDestroy = OnBuffDestroy;
                m_cur_buff_db.Add(bdata.ID, buff);
            }
        }
    }

    private void OnBuffDestroy(Buff buff)
    {
        if (m_cur_buff_db.ContainsKey(buff.MyData.ID) && m_cur_buff_db[buff.MyData.ID] == buff)
        {
            m_cur_buff_db.Remove(buff.MyData.ID);
        }
    }

    public void ClearBuffs()
    {
        // Copied first: each release removes its buff from the table.
        Buff[] buffs = new Buff[m_cur_buff_db.Count];
        m_cur_buff_db.Values.CopyTo(buffs, 0);
        for (int i = 0; i < buffs.Length; i++)
        {
            buffs[i].DoReleaseBuff();
        }
        m_cur_buff_db.Clear();
        m_buff_state_db.Clear();
    }

    public bool CanAffectBuff()
    {
        return m_cur_hp > 0f;
    }

    /// <summary>
    /// Counts the buffs of one kind at work here; returns the new count.
    /// </summary>
    public int AppendBuffStateType(BuffStateType btype)
    {
        int count = 1;
        if (m_buff_state_db.ContainsKey(btype))
        {
            count += m_buff_state_db[btype];
        }
        m_buff_state_db[btype] = count;
        return count;
    }

    /// <summary>
    /// Returns the count left, 0 once the last buff of the kind is gone.
    /// </summary>
    public int ReleaseBuffStateType(BuffStateType btype)
    {
        int count = 0;
        if (m_buff_state_db.ContainsKey(btype) && m_buff_state_db[btype] > 0)
        {
            count = m_buff_state_db[btype] - 1;
        }
        m_buff_state_db[btype] = count;
        return count;
    }

    public virtual void AppendOutOfControl()
    {
        m_outofcontrol_count++;
    }

    public virtual void ReleaseOutOfControl()
    {
        if (m_outofcontrol_count > 0)
        {
            m_outofcontrol_count--;
        }
    }
    #endregion

    #region Mesh
    public GameObject GetModelRoot()
    {
        if (ModelRoot != null)
        {
            return ModelRoot;
        }
        return ModelRootList.Count > 0 ? ModelRootList[0] : gameObject;
    }

    /// <summary>
    /// Builds the mesh under every model root; nothing happens when the prefab is already shown.
    /// With calc_bounds the body rect is measured from the renderers.
    /// </summary>
    protected virtual void UpdateMesh(GameObject prefab, bool calc_bounds)
    {
        m_mesh_changed = prefab != null && (prefab != PrefabMesh || CreatedMesh == null);
        if (!m_mesh_changed)
        {
            return;
        }

        PrefabMesh = prefab;
        ClearMesh();

        int root_count = ModelRoot != null ? 1 : ModelRootList.Count;
        for (int i = 0; i < root_count; i++)
        {
            GameObject mesh_obj = Common.CreateMeshObject(prefab, ModelRoot != null ? ModelRoot : ModelRootList[i]);
            mesh_obj.transform.localRotation = Quaternion.identity;
            CurMeshObjList.Add(mesh_obj);
            if (i == 0)
            {
                CreatedMesh = mesh_obj;
            }
            else
            {
                AddMeshParts(mesh_obj);
            }
        }
        HitPoint = FindPointByName(HitPointName);
        ShootPoint = FindPointByName(ShootPointName);
        IdlePoint = FindPointByName(IdlePointName);
        Idle2Point = FindPointByName(Idle2PointName);
        DestroyPoint = FindPointByName(DestroyPointName);

        UpdateMeshColor(m_base_mesh_obj_list.ToArray());

        if (calc_bounds && m_base_mesh_obj_list.size > 0)
        {
            Bounds bounds = m_base_mesh_obj_list[0].bounds;
            for (int i = 1; i < m_base_mesh_obj_list.size; i++)
            {
                bounds.Encapsulate(m_base_mesh_obj_list[i].bounds);
            }
            float scale = Common.Instance.RootScale;
            BodyRect = new Vector2(bounds.size.x * scale, bounds.size.y * scale);
            m_body_left = (bounds.min.x - cachedTransform.position.x) * scale;
        }
    }

    private void AddMeshParts(GameObject mesh_obj)
    {
        if (mesh_obj != null)
        {
            Animation[] anims = mesh_obj.GetComponentsInChildren<Animation>();
            for (int i = 0; i < anims.Length; i++)
            {
                m_cur_animation_list.Add(anims[i]);
            }

            MeshRenderer[] meshs = mesh_obj.GetComponentsInChildren<MeshRenderer>();
            for (int i = 0; i < meshs.Length; i++)
            {
                MeshRenderer mesh = meshs[i];
                if (RenderQueue > 0)
                {
                    mesh.material.renderQueue = RenderQueue;
                }
                m_base_mesh_obj_list.Add(mesh);
                // The first part of a name wins; equips parented onto it later keep the original.
                if (!m_mesh_render_db.ContainsKey(mesh.name))
                {
                    m_mesh_render_db.Add(mesh.name, mesh);
                }
            }
        }
    }

    protected virtual void ClearMesh()
    {
        for (int i = 0; i < CurMeshObjList.size; i++)
        {
            Destroy(CurMeshObjList[i]);
        }
        if (CurMeshObjList.size == 0 && CreatedMesh != null)
        {
            Destroy(CreatedMesh);
        }
        CurMeshObjList.Clear();
        m_base_mesh_obj_list.Clear();
        CreatedMesh = null;

        // Idle effects belong to the mesh they were shown on.
        for (int i = 0; i < m_idle_effect_list.size; i++)
        {
            if (m_idle_effect_list[i] != null)
            {
                Destroy(m_idle_effect_list[i].gameObject);
            }
        }
        m_idle_effect_list.Clear();
    }

    protected virtual void UpdateMeshColor(MeshRenderer[] meshs)
    {
        CurMeshRenders = meshs;
        if (CurMeshColor != null)
        {
            CurMeshColor.UpdateMeshes(meshs);
        }
    }

    /// <summary>
    /// Moves the model so the body starts at the object's origin, and fits the collider to it.
    /// </summary>
    public void InitialModelPositionAndCollision()
    {
        int root_count = ModelRoot != null ? 1 : ModelRootList.Count;
        for (int i = 0; i < root_count; i++)
        {
            Transform root = ModelRoot != null ? ModelRoot.transform : ModelRootList[i].transform;
            root.localPosition -= new Vector3(m_body_left, 0f, 0f);
        }
        m_body_left = 0f;

        if (m_collider == null)
        {
            m_collider = gameObject.AddComponent<BoxCollider>();
        }
        m_collider.center = new Vector3(BodyRect.x / 2f, BodyRect.y / 2f, 0f);
        m_collider.size = new Vector3(BodyRect.x, BodyRect.y, 0f);
    }

    public GameObject FindPointByName(string point_name)
    {
        if (!string.IsNullOrEmpty(point_name))
        {
            for (int i = 0; i < m_base_mesh_obj_list.size; i++)
            {
                if (m_base_mesh_obj_list[i].gameObject.name == point_name)
                {
                    return m_base_mesh_obj_list[i].gameObject;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Distance along x from pos to the body; 0 when pos is inside it.
    /// </summary>
    public float FarFromHere(Vector3 pos)
    {
        float dist = Mathf.Abs(pos.x - (CurPos.x + BodyCenterX)) - BodyRect.x / 2f;
        return dist > 0f ? dist : 0f;
    }
    #endregion

    #region Effect
    public void PlayEffectIdle()
    {
        if (PrefabEffectIdle != null && m_idle_effect_list.size == 0)
        {
            m_idle_effect_list.Add(EffectManager.Instance.CreateEffect(false, PrefabEffectIdle.gameObject, IdlePoint != null ? IdlePoint : gameObject));
            if (Idle2Point != null)
            {
                m_idle_effect_list.Add(EffectManager.Instance.CreateEffect(false, PrefabEffectIdle.gameObject, Idle2Point));
            }
        }
    }

    public void PlayEffectDestroy()
    {
        if (PrefabEffectDestroy != null)
        {
            if (DestroyPoint != null)
            {
                EffectManager.Instance.CreateEffect(true, PrefabEffectDestroy.gameObject, DestroyPoint);
            }
            else
            {
                EffectBase eff = EffectManager.Instance.CreateEffect(true, PrefabEffectDestroy.gameObject, gameObject);
                eff.cachedTransform.localPosition += new Vector3(BodyRect.x / 2f, 0f, 0f);
            }
        }
    }
    #endregion

    #region Animation
    /// <summary>
    /// Plays the clip on every animation of the model that has it, at the current speed, and
    /// returns the longest clip length; 0 when no animation has it.
    /// </summary>
    public float PlayAnimation(string anim_name)
    {
        float anim_length = 0f;
        for (int i = 0; i < m_cur_animation_list.size; i++)
        {
            Animation anim = m_cur_animation_list[i];
            AnimationClip clip = anim.GetClip(anim_name);
            if (clip != null)
            {
                m_cur_anim_name = anim_name;
                anim[anim_name].speed = m_cur_anim_speed;
                anim.Play(anim_name);
                if (clip.length > anim_length)
                {
                    anim_length = clip.length;
                }
            }
        }
        return anim_length;
    }

    public bool HasAnimationClip(string anim_name)
    {
        for (int i = 0; i < m_cur_animation_list.size; i++)
        {
            if (m_cur_animation_list[i].GetClip(anim_name) != null)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// An empty name asks whether any clip plays.
    /// </summary>
    public bool IsAnimationPlaying(string anim_name)
    {
        if (!string.IsNullOrEmpty(anim_name) && anim_name != m_cur_anim_name)
        {
            return false;
        }
        return IsAnimationPlaying();
    }

    public bool IsAnimationPlaying()
    {
        for (int i = 0; i < m_cur_animation_list.size; i++)
        {
            if (m_cur_animation_list[i].isPlaying)
            {
                return true;
            }
        }
        return false;
    }

    public bool IsAnimClipLooping(string anim_name)
    {
        for (int i = 0; i < m_cur_animation_list.size; i++)
        {
            AnimationClip clip = m_cur_animation_list[i].GetClip(anim_name);
            if (clip != null)
            {
                return clip.wrapMode == WrapMode.Loop;
            }
        }
        return false;
    }

    /// <summary>
    /// The speed also holds for clips played later, so a paused model stays paused.
    /// </summary>
    public virtual void ChangeAnimSpeed(float speed)
    {
        m_cur_anim_speed = speed;
        for (int i = 0; i < m_cur_animation_list.size; i++)
        {
            Animation anim = m_cur_animation_list[i];
            if (anim.GetClip(m_cur_anim_name) != null)
            {
                anim[m_cur_anim_name].speed = speed;
            }
        }
    }
    #endregion

    #region Sound
    public void PlaySound(AudioClip clip, bool loop)
    {
        if (clip != null)
        {
            m_cur_audio_source = NGUITools.PlaySound(clip, AccountInfo.Option.AudioVolume, AccountInfo.Option.AudioPitch);
            if (m_cur_audio_source != null)
            {
                m_cur_audio_source.loop = loop;
            }
        }
    }

    public void StopSound()
    {
        if (m_cur_audio_source != null)
        {
            m_cur_audio_source.Stop();
            m_cur_audio_source = null;
        }
    }
    #endregion

    #region CheckIn
    /// <summary>
    /// An avatar arriving here; the battle hooks run while a battle is on, the home hooks otherwise.
    /// </summary>
    public void CheckIn(Avatar avatar)
    {
        if (BattleManager.Instance != null)
        {
            OnCheckInBattle(avatar);
        }
        else
        {
            OnCheckInHome(avatar);
        }
    }

    public void CheckOut(Avatar avatar)
    {
        if (BattleManager.Instance != null)
        {
            OnCheckOutBattle(avatar);
        }
        else
        {
            OnCheckOutHome(avatar);
        }
    }

    protected virtual void OnCheckInHome(Avatar avatar)
    {
    }

    protected virtual void OnCheckOutHome(Avatar avatar)
    {
    }

    protected virtual void OnCheckInBattle(Avatar avatar)
    {
    }

    protected virtual void OnCheckOutBattle(Avatar avatar)
    {
    }
    #endregion
}
