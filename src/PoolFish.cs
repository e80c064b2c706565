/*
 * A fish in a fishing pool that wanders, is drawn to a float, probes it and bites. Create loads
 * FishData, places the fish at random inside the pool's BodyRect and starts it Idle. UpdateRepeat
 * runs the state machine by adding m_update_inteval to its timers: Idle waits 1 s and then walks
 * toward the float or a random point. Walk ends within 2 units by probing the float or idling
 * again, and Probe bites once BitingTime has passed. Floats drives the fish through
 * TastyBaitArrive, FishingFail, FoodDisappear and OnFishPullUp.
 */
using UnityEngine;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class PoolFish : GameBehaviour
{
    /// <summary>
    /// Step names double as animation clip names in PlayAnimAndEffect.
    /// </summary>
    public enum FishStep
    {
        None,
        Walk,
        Idle,
        Probe,
        Bite,
        PullUp,
    }

    private FishStep m_cur_step = FishStep.None;
    /// <summary>
    /// Create copies these from the fish data's PlayingTime and BitingTime.
    /// </summary>
    public float EatingTime;
    public float DieTime;
    private FishData m_fish_data = null;
    public float m_cur_speed = 20.0f;
    public float foodIncomingSpeed = 1.5f;
    private Floats m_cur_float = null;
    [HideInInspector]
    public bool CurFaceToLeft = true;
    [HideInInspector]
    private PoolBlock OwnerPool = null;
    public delegate void DgtOnFishDestroy(PoolFish fish);
    public static DgtOnFishDestroy OnFishDestroy;
    float max_x;
    float max_y;
    Animation m_fish_animation;

    private Vector2 m_start_pos;
    private Vector3 m_target_pos;
    private Vector3 m_cur_dir;
    private float m_cur_dist;
    private float m_total_dist;
    private float m_cur_idle_time;
    private float m_cur_probe_time;

    /// <summary>
    /// The animation plays only when the step actually changes and is not None, so staying in the
    /// same step replays nothing.
    /// </summary>
    public FishStep CurStep
    {
        get
        {
            return m_cur_step;
        }
        set
        {
            if (m_cur_step != value)
            {
                m_cur_step = value;
                if (m_cur_step != FishStep.None)
                {
                    PlayAnimAndEffect(m_cur_step);
                }
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();
        CurStep = FishStep.None;

        if (ModelRoot != null && PrefabMesh != null)
        {
            UpdateMesh(PrefabMesh, false);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (OnFishDestroy != null)
        {
            OnFishDestroy(this);
        }
    }

    public void Create(PoolBlock owner, int proto_id)
    {
        OwnerPool = owner;     

        m_fish_data = LocalDataManager.Instance.DataBank.FishDB[proto_id];
        m_cur_speed = m_fish_data.MoveSpeed;
        EatingTime = m_fish_data.PlayingTime;
        DieTime = m_fish_data.BitingTime;
        ProtoID = m_fish_data.ID;
        // The pool's body size bounds every random position the fish picks.
        max_x = OwnerPool.BodyRect.x;
        max_y = OwnerPool.BodyRect.y;
        mTrans.localPosition = GenRandomPos();
        CurFaceToLeft = true;
        CurStep = FishStep.Idle;
        m_cur_idle_time = 0.0f;       

        m_fish_animation = gameObject.GetComponentInChildren<Animation>();

    }

    /// <summary>
    /// x falls in [0, max_x] and y in [-max_y, 0], and z is kept. A 200 by 100 pool gives x from 0
    /// to 200 and y from -100 to 0.
    /// </summary>
    private Vector3 GenRandomPos()
    {                
        float x = Random.value * max_x;
        float y = Random.value * -max_y;
        return new Vector3(x, y, mTrans.localPosition.z);        
    }

    protected override void UpdateRepeat()    
    {
        base.UpdateRepeat();

        if (CurStep == FishStep.Probe)
        {            
            m_cur_probe_time += m_update_inteval;
            if (m_cur_probe_time >= m_fish_data.BitingTime)
            {
               FishBite();
            }
            //恢复漂浮动画
            else
            {
                // Once the probe clip has finished, it is replayed and the float is told about the
                // probe again.
                if (!m_fish_animation.isPlaying)
                {
                    TryProbeFloat(true);
                }
            }
        }
        else if (CurStep == FishStep.Idle)
        {
            m_cur_idle_time += m_update_inteval;
            if (m_cur_idle_time >= 1.0f)
            {
                if (m_cur_float != null)
                {
                    m_target_pos = m_cur_float.transform.localPosition;
                }
                else
                {
                    m_target_pos = GenRandomPos();
                }
                // The facing flips only when the horizontal direction disagrees with the current
                // facing; a purely vertical move keeps it.
                m_cur_dir = (m_target_pos - mTrans.localPosition).normalized;
                if (m_cur_dir.x > 0 && CurFaceToLeft)
                {
                    FaceTo(false);
                }
                else if (m_cur_dir.x < 0 && !CurFaceToLeft)
                {
                    FaceTo(true);
                }

                StartWalk();
            }
        }
        else if (CurStep == FishStep.Walk)
        {
            // Hidden fish move here at the coarse interval and visible fish move in Update every
            // frame, so each walk advances in exactly one place.
            if (!m_is_visible)
            {
                m_cur_dist += m_cur_speed * m_update_inteval; ;
                // Progress is distance walked over total distance: speed 20, interval 0.5 and a
                // 100-unit path give rate 0.1 per step, capped at 1.
                float rate = m_cur_dist / m_total_dist;
                if (rate > 1.0f)
                {
                    rate = 1.0f;
                }
                mTrans.localPosition = Vector2.Lerp(m_start_pos, m_target_pos, rate);
            }

            Vector2 cur_pos = mTrans.localPosition;
            float dist = Vector2.Distance(m_target_pos, cur_pos);
            // The 2-unit arrival check runs here for visible fish as well.
            if (dist < 2.0f)
            {
                if (m_cur_float != null)
                {
                    TryProbeFloat(false);
                }
                else
                {
                    CurStep = FishStep.Idle;
                    m_cur_idle_time = 0.0f;
                }  
            }
        }
    }

    void Update()
    {
        //没在帧循环里，对可见的物品进行移动更新
        if(CurStep == FishStep.Walk && m_is_visible)
        {
            m_cur_dist += m_cur_speed * Time.deltaTime;
            float rate = m_cur_dist / m_total_dist;
            if (rate > 1.0f)
            {
                rate = 1.0f;
            }
            mTrans.localPosition = Vector2.Lerp(m_start_pos, m_target_pos, rate);           
        }
    }

    /// <summary>
    /// A scale x of 1 means facing left and -1 mirrors the fish to face right.
    /// </summary>
    public void FaceTo(bool face_left)
    {
        CurFaceToLeft = face_left;
        if (face_left)
        {
            transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        }
        else
        {
            transform.localScale = new Vector3(-1.0f, 1.0f, 1.0f);
        }
    }

    private void PlayAnimAndEffect(FishStep step)
    {
        PlayAnimationFish(step.ToString());
    }
            
    private void TryProbeFloat(bool probe_again)
    {          
        //发现食物，可以探钓
        if (probe_again)
        {
            PlayAnimAndEffect(CurStep);
            m_cur_float.DoProbe(this);
        }
        else
        {
            // A probe starts only if the float is Idle and the fish is idling or walking; the
            // probe timer is reset at that point.
            if (m_cur_float.CurStep == Floats.FloatStep.Idle)
            {
                if (CurStep == FishStep.Idle || CurStep == FishStep.Walk)
                {
                    CurStep = FishStep.Probe;
                    m_cur_probe_time = 0;
                    m_cur_float.DoProbe(this);
                }
            }
        }
    }

    /// <summary>
    /// True when y lies outside the range -max_y to max_y.
    /// </summary>
    private bool ValueYIsTooBig(float y)
    {
        bool ret = false;
        if (y > max_y || y < -max_y)
        {
            ret = true;
        }

        return ret;
    }

    /// <summary>
    /// Drops the float and walks toward the existing m_target_pos; the doubled speed is kept.
    /// </summary>
    public void FishingFail()
    {
        m_cur_float = null;
        StartWalk();
    }

    public void OnFishPullUp()
    {
        CurStep = FishStep.PullUp;
    }

    public void FishBite()
    {
        if(m_cur_float != null && CurStep == FishStep.Probe)
        {
            CurStep = FishStep.Bite;
            m_cur_float.DoBite();
        }        
    }

    /// <summary>
    /// Restores the base speed that TastyBaitArrive doubled, then walks to the existing target.
    /// </summary>
    public void FoodDisappear()
    {
        m_cur_float = null;
        m_cur_speed = m_fish_data.MoveSpeed;
        StartWalk();
    }

    private void StartWalk()
    {
        m_start_pos = mTrans.localPosition;
        m_total_dist = Vector2.Distance(m_target_pos, m_start_pos);
        m_cur_dist = 0.0f;
        CurStep = FishStep.Walk;
    }

    public void DeleteSelf()
    {
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Each call doubles the current speed, so repeated baits compound until FoodDisappear resets
    /// it.
    /// </summary>
    public void TastyBaitArrive(Floats the_float)
    {
        //被香喷喷鱼饵吸引
        m_cur_float = the_float;
        CurStep = FishStep.Idle;
        m_cur_idle_time = 0f;
        m_cur_speed *= 2;
    }

    private void PlayAnimationFish(string anim_name)
    {
        if (m_fish_animation != null && m_fish_animation.GetClip(anim_name) != null)
        {
            m_fish_animation.Play(anim_name);
        }
    }

}
