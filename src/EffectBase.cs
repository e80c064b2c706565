using UnityEngine;

/// <summary>
/// A visual effect that removes itself after Duration (never when Duration is 0 or less). A
/// removed effect is only switched off: EffectManager pools it by PrefabName when AddToManager
/// is set, and ResetState plays it again.
/// </summary>
public class EffectBase : MonoBehaviour
{
    public delegate void DgtOnEffectInstDestroy();
    public DgtOnEffectInstDestroy OnEffectInstDestroy;
    public delegate void DgtOnEffectRemoved(EffectBase effect);
    public static DgtOnEffectRemoved OnEffectRemoved;

    public float Duration;
    public UISprite UISpriteIcon;
    public UILabel UILabelNums;

    [HideInInspector]
    public bool AddToManager;
    [HideInInspector]
    public string PrefabName;

    private Transform mTrans;
    private bool m_is_enable = true;
    private float m_cur_time;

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

    public bool IsEnable
    {
        get { return m_is_enable; }
    }

    void Awake()
    {
        // Clones are named "Name(Clone)"; the pool key is the prefab's own name.
        PrefabName = gameObject.name;
        int ch_index = PrefabName.IndexOf("(");
        if (ch_index > -1)
        {
            PrefabName = PrefabName.Substring(0, ch_index);
        }
    }

    protected virtual void Start()
    {
        ResetState();
    }

    void Update()
    {
        if (m_is_enable && Duration > 0f)
        {
            m_cur_time += Time.deltaTime;
            if (m_cur_time >= Duration)
            {
                RemoveEffect();
            }
        }
    }

    /// <summary>
    /// Shows the effect again from its beginning: the timer and the tweens restart.
    /// </summary>
    public void ResetState()
    {
        m_cur_time = 0f;
        m_is_enable = true;
        gameObject.SetActive(true);

        UITweener[] tweens = GetComponentsInChildren<UITweener>();
        for (int i = 0; i < tweens.Length; i++)
        {
            tweens[i].ResetToBeginning();
            tweens[i].PlayForward();
        }
    }

    /// <summary>
    /// Switches the effect off once. The owner's callback is taken off before it runs, so a
    /// pooled effect never calls back into its former owner.
    /// </summary>
    public void RemoveEffect()
    {
        if (m_is_enable)
        {
            m_is_enable = false;
            gameObject.SetActive(false);

            DgtOnEffectInstDestroy on_destroy = OnEffectInstDestroy;
            OnEffectInstDestroy = null;
            if (on_destroy != null)
            {
                on_destroy();
            }

            if (OnEffectRemoved != null)
            {
                OnEffectRemoved(this);
            }
        }
    }

    public void ResetRotation()
    {
        cachedTransform.localRotation = Quaternion.identity;
    }

    public void ResetTransform()
    {
        cachedTransform.localPosition = Vector3.zero;
        cachedTransform.localRotation = Quaternion.identity;
        cachedTransform.localScale = Vector3.one;
    }

    public void Create(string icon)
    {
        if (UISpriteIcon != null)
        {
            UISpriteIcon.spriteName = icon;
        }
    }

    public void UpdateNums(float nums)
    {
        if (UILabelNums != null)
        {
            UILabelNums.text = Mathf.CeilToInt(nums).ToString();
        }
    }

    public void UpdateDamage(float damage)
    {
        if (UILabelNums != null)
        {
            UILabelNums.text = "-" + Mathf.CeilToInt(damage).ToString();
        }
    }
}
