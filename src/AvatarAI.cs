/*
 * Base AI component bound to an owning Avatar. Create stores the owner, SetEnable shows or hides
 * the GameObject only when the flag actually changes, and every enable request calls ResetState so
 * subclasses can clear their state.
 */
using UnityEngine;
using CroodsLibs;
using static CroodsLibs.LocalData;

public abstract class AvatarAI : MonoBehaviour 
{
    [HideInInspector]
    public Avatar Owner;

    protected bool m_is_enable;

    protected virtual void Awake()
    {
        m_is_enable = true;
    }

    protected virtual void OnDestroy()
    {

    }

    public virtual void Create(Avatar owner)
    {
        Owner = owner;
    }

    public virtual void SetEnable(bool enable)
    {
        if (m_is_enable != enable)
        {
            m_is_enable = enable;
            gameObject.SetActive(m_is_enable);
        }

        if (m_is_enable)
        {
            ResetState();
        }
    }

    public virtual void ResetState()
    {
       
    }
}
