/*
 * Drives one fishing float through a fixed series of steps, and each change of CurStep plays the
 * matching animation, effect and sound. Create must run after Awake so that the owning pond, the
 * fish anchor point and the Animation are known. Update then moves Angling to Idle and ends Bite,
 * PullUp and PackUp once their clip stops playing. Fish call DoProbe and DoBite, the pull-up
 * control calls DoPullUp, and FinishPullUp hands any hooked fish to the owner and raises
 * OnPullUpFinish with the timeout flag that CancelBite sets.
 */
using UnityEngine;

public class Floats : MonoBehaviour 
{
    public enum FloatStep
    {
        None = 0,
        Angling,
        Idle,
        Probe,
        Bite,
        PullUp,
        PackUp,
        PullUpIdle,
    }


    public delegate void DgtOnFloatDestroy();
    public DgtOnFloatDestroy OnFloatDestroy;

    public delegate void DgtOnPullUpFinish(PoolFish fish, bool time_out);
    public DgtOnPullUpFinish OnPullUpFinish;

    public delegate void DgtOnBiteCancel();
    public DgtOnBiteCancel OnBiteCancel;

	public AudioClip AudioOnAngling;
	public AudioClip AudioOnIdle;
	public AudioClip AudioOnProbe;
	public AudioClip AudioOnBite;
	public AudioClip AudioOnPullUp;
	public AudioClip AudioOnPackUp;
	public AudioClip AudioOnPullUpIdle;

	private FloatStep m_cur_step = FloatStep.None;
	public FloatStep CurStep
	{
		get
		{
			return m_cur_step;
		}
		// The setter reacts only to a real change, so assigning the current step again replays
		// nothing, and a change to None plays nothing.
		set
		{
			if (m_cur_step != value)
			{
				m_cur_step = value;
				if (m_cur_step != FloatStep.None)
				{
					PlayAnimAndEffect(m_cur_step);
				}
			}
		}
	}

    public GameObject ModelRoot;
    public GameObject PrefabMesh;
    
    public EffectBase PrefabEffectAngling;
    public EffectBase PrefabEffectIdle;
    public EffectBase PrefabEffectProbe;
    public EffectBase PrefabEffectBite;
    public EffectBase PrefabEffectPullUp;
    
    [HideInInspector]
    public PoolBlock Owner;
    
    private GameObject m_cur_mesh_obj;
    private Animation m_float_animation;

    private PoolFish m_cur_fish;
    private EffectBase m_cur_effect_obj;
    private GameObject m_bip_point;
    private bool m_cur_probe_timeout = false;

	void Awake()
	{
        CurStep = FloatStep.None;
		if (PrefabMesh != null && ModelRoot != null)
		{
            m_cur_mesh_obj = Common.CreateObject(PrefabMesh, ModelRoot);
			m_cur_mesh_obj.transform.localRotation = Quaternion.identity;
		}
	}

    void OnDestroy()
    {
		if (OnFloatDestroy != null)
		{
            OnFloatDestroy();
		}
    }

	public void Create(PoolBlock owner)
    {
        Owner = owner;
        m_cur_fish = null;
        
		if (m_cur_mesh_obj != null)
		{
            // The first renderer whose name contains "Bip" becomes the point that a held fish is
            // pinned to in Update; without one the fish is not moved.
            MeshRenderer[] render_list = m_cur_mesh_obj.GetComponentsInChildren<MeshRenderer>();
            for (int i = 0; i < render_list.Length; ++i)
            {
                if (render_list[i].name.Contains("Bip"))
                {
                    m_bip_point = render_list[i].gameObject;
                    break;
                }
            }
            m_float_animation = m_cur_mesh_obj.GetComponentInChildren<Animation>();
		}

        CurStep = FloatStep.Angling;
    }

	void PlayAnimAndEffect(FloatStep step)
	{
        // The step's enum name is the clip name, so FloatStep.PullUpIdle plays a clip called
        // "PullUpIdle" if the Animation has one.
        PlayAnimationFloat(step.ToString());
        PlayEffect(step);
		PlaySound(step);
	}
    
	void PlaySound(FloatStep step)
	{
		AudioClip clip = null;
		switch(step)
		{
		case FloatStep.Angling:
			clip = AudioOnAngling;
			break;
		case FloatStep.Idle:
			clip = AudioOnIdle;
			break;
		case FloatStep.Probe:
			clip = AudioOnProbe;
			break;
		case FloatStep.Bite:
			clip = AudioOnBite;
			break;
		case FloatStep.PullUp:
			clip = AudioOnPullUp;
			break;
		case FloatStep.PackUp:
			clip = AudioOnPackUp;
			break;
		// None and PullUpIdle reach the default case, so no sound plays for them.
		default: break;
		}
        
		if (clip != null)
		{
			Common.PlaySound(clip);
		}
	}

	void PlayEffect(FloatStep step)
    {
		// Only one effect exists at a time because the previous one is removed first, so PackUp
		// and PullUpIdle, which have no prefab case, just clear it.
		if (m_cur_effect_obj != null)
		{
            m_cur_effect_obj.RemoveEffect();
            m_cur_effect_obj = null;
		}

        EffectBase temp_obj = null;
		switch(step)
		{
		case FloatStep.Angling:
            temp_obj = PrefabEffectAngling;
			break;
		case FloatStep.Idle:
            temp_obj = PrefabEffectIdle;
			break;
		case FloatStep.Probe:
            temp_obj = PrefabEffectProbe;
			break;
		case FloatStep.Bite:
            temp_obj = PrefabEffectBite;
			break;
		case FloatStep.PullUp:
            temp_obj = PrefabEffectPullUp;
			break;
		default:break;
		}
        
		if (temp_obj != null)
		{
            m_cur_effect_obj = EffectManager.Instance.CreateEffect(true, temp_obj.gameObject, gameObject);
        }
    }
    
   	void PlayAnimationFloat(string anim_name)
	{
		// A step with no clip of the same name leaves the current animation running untouched.
		if (m_float_animation != null && m_float_animation.GetClip(anim_name) != null)
		{
			m_float_animation.Stop();
			m_float_animation.Play(anim_name, PlayMode.StopAll);
		}
    }
    
	public void DoProbe(PoolFish fish)
	{
		// Only an idle float accepts a new fish, and the owner then withdraws the bait from every
		// other fish.
		if (CurStep == FloatStep.Idle)
		{
            CurStep = FloatStep.Probe;
            m_cur_probe_timeout = false;
            m_cur_fish = fish;
            Owner.CancelFloatByFish(m_cur_fish);
		}
        else if (m_cur_fish == fish)
        {
			PlayAnimAndEffect(CurStep);
        }
	}
    
	public void DoBite()
	{
		if (CurStep == FloatStep.Probe)
		{
            CurStep = FloatStep.Bite;
        }
    }

    public void DoPullUp()
    {
        // Pull-up is refused during Angling and once it has started; the pond's collider stays off
        // until FinishPullUp or CancelBite turns it back on.
        if (CurStep == FloatStep.Idle || CurStep == FloatStep.Probe || CurStep == FloatStep.Bite)
        {
	        if (Owner.CurBoxCollider != null)
	        {
	            Owner.CurBoxCollider.enabled = false;
	        }

            // Only a fish that reached Bite is landed; any other case drops the current fish, if
            // any, takes the bait from every fish and packs up empty.
            if (CurStep == FloatStep.Bite && m_cur_fish != null)
            {
                m_cur_fish.OnFishPullUp();
                CurStep = FloatStep.PullUp;
            }
            else
            {
                if (m_cur_fish != null)
                {
                    m_cur_fish = null;
                }

                Owner.CancelFloatByFish(null);
                CurStep = FloatStep.PackUp;
            }
        }
    }

    public void FinishPullUp()
    {
        if (CurStep == FloatStep.PullUp || CurStep == FloatStep.PackUp)
        {
            // Changing the step first stops Update from calling this again, since PullUpIdle
            // matches none of its cases.
            CurStep = FloatStep.PullUpIdle;

            if (m_cur_fish != null)
            {
                Owner.FinishPullUpFish(m_cur_fish);
            }

			Owner.CurBoxCollider.enabled = true;

			if (OnPullUpFinish != null)
			{
                // The fish is null after an empty pack-up, and the flag is true only after
                // CancelBite, so a Bite clip ending without a pull gives (null, true).
                OnPullUpFinish(m_cur_fish, m_cur_probe_timeout);
			}
        }
    }

    public void DestroyFloat()
    {
		Destroy(gameObject);
	}

	void CancelBite()
	{
        // Runs when the Bite clip ends before DoPullUp: the fish fails and the step ends in
        // PackUp, so the next finished clip calls FinishPullUp with no fish and the timeout flag
        // set.
        if (m_cur_fish != null)
        {
            m_cur_fish.FishingFail();
            m_cur_fish = null;
            CurStep = FloatStep.PullUpIdle;
        }

		Owner.CurBoxCollider.enabled = true;
        CurStep = FloatStep.PackUp;
        m_cur_probe_timeout = true;

        if (OnBiteCancel != null)
        {
            OnBiteCancel();
        }
	}

	void Update()
    {
		// Without an Animation none of these transitions fire, and the float waits for DoPullUp or
		// other outside calls.
		if (m_float_animation != null)
        {
            if (CurStep == FloatStep.Angling && !m_float_animation.isPlaying)
            {
                CurStep = FloatStep.Idle;
            }
            else if (CurStep == FloatStep.Bite && !m_float_animation.isPlaying)
            {
                CancelBite();
            }
            else if (CurStep == FloatStep.PullUp && !m_float_animation.isPlaying)
            {
                FinishPullUp();
            }
            else if (CurStep == FloatStep.PackUp && !m_float_animation.isPlaying)
            {
                FinishPullUp();
            }
        }

        // A probing or hooked fish follows the anchor point every frame.
        if (m_cur_fish != null && m_bip_point != null)
        {
            m_cur_fish.gameObject.transform.position = m_bip_point.transform.position;
        }
    }
}
