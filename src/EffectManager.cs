/*
 * Pools effect objects by prefab name so they can be reused instead of instantiated again. Each
 * instance's Awake subscribes to EffectBase.OnEffectRemoved, and a removed effect with
 * AddToManager set is pushed onto the list for its PrefabName. The CreateEffect overloads pop from
 * that list and reset the reused object, or instantiate the prefab when the list is empty.
 * CacheEffect preloads by creating an effect and removing it at once. The first instance is kept
 * in Instance and later copies destroy their own GameObject.
 */
using System.Collections.Generic;
using UnityEngine;

public class EffectManager : MonoBehaviour
{
    public static EffectManager Instance;

    public int MaxEffectCount = 10;

    /// <summary>
    /// Each list works as a stack, so the most recently removed effect of a prefab is handed out
    /// first.
    /// </summary>
    private Dictionary<string, BetterList<EffectBase>> m_effect_pool;

    void Awake()
    {
        EffectBase.OnEffectRemoved += OnEffectRemoved;

        if (Instance == null)
        {
            Instance = this;

            m_effect_pool = new Dictionary<string, BetterList<EffectBase>>();
        }
        else
        {
            DestroyImmediate(gameObject);
        }
    }

    void OnDestroy()
    {
        EffectBase.OnEffectRemoved -= OnEffectRemoved;
    }

    // Use this for initialization
    void Start()
    {
    }

    public EffectBase CreateEffect(bool manager, GameObject prefab, GameObject parent)
    {
        EffectBase beffect = null;

        // The pool is only consulted when manager is true; otherwise a new object is always
        // created.
        if (manager)
        {
            beffect = GetFromEffectPool(prefab.name);
        }

        if (beffect == null)
        {
            GameObject tempobj = Common.CreateObject(prefab, parent);
            beffect = tempobj.GetComponent<EffectBase>();
            beffect.AddToManager = manager;
        }
        else
        {
            // A reused object is reparented, reset, given unit scale and the prefab's local
            // position.
            beffect.cachedTransform.parent = parent.transform;
            beffect.ResetState();
            beffect.cachedTransform.localScale = Vector3.one;
            beffect.cachedTransform.localPosition = prefab.transform.localPosition;
        }

        return beffect;
    }

    public EffectBase CreateEffect(bool manager, GameObject prefab, GameObject parent, Vector3 pos, bool is_loc)
    {
        EffectBase beffect = null;

        // Unlike the overload above, this reads the pool whatever manager is, and a reused effect
        // keeps the AddToManager value it already had.
        beffect = GetFromEffectPool(prefab.name);

        if (beffect == null)
        {
            GameObject tempobj = Common.CreateObjectAtPos(prefab, parent, pos, is_loc);
            beffect = tempobj.GetComponent<EffectBase>();
            beffect.AddToManager = manager;
        }
        else
        {
            beffect.cachedTransform.parent = parent.transform;
            beffect.ResetState();
            beffect.cachedTransform.localScale = Vector3.one;
            // is_loc chooses whether pos is applied relative to the new parent or in world space.
            if (is_loc)
            {
                beffect.cachedTransform.localPosition = pos;
            }
            else
            {
                beffect.cachedTransform.position = pos;
            }
        }

        return beffect;
    }

    public EffectBase CacheEffect(GameObject prefab, bool manager)
    {
        return CacheEffect(prefab, WorldManager.Instance.AvatarRoot, manager);
    }

    public EffectBase CacheEffect(GameObject prefab, GameObject parent, bool manager)
    {
        EffectBase effect = null;

        if (prefab != null)
        {
            effect = CreateEffect(manager, prefab, parent);
            // If RemoveEffect raises OnEffectRemoved, a manager effect goes straight into the
            // pool, ready for reuse.
            effect.RemoveEffect();
        }

        return effect;
    }

    private void OnEffectRemoved(EffectBase effect)
    {
        if (effect.AddToManager)
        {
            AddToEffectPool(effect);
        }
    }

    private void AddToEffectPool(EffectBase effect)
    {
        // The list for a prefab name is created on that prefab's first removal.
        if (!m_effect_pool.ContainsKey(effect.PrefabName))
        {
            m_effect_pool.Add(effect.PrefabName, new BetterList<EffectBase>());
        }

        m_effect_pool[effect.PrefabName].Add(effect);
    }

    private EffectBase GetFromEffectPool(string prefabname)
    {
        EffectBase effect = null;

        if (m_effect_pool.ContainsKey(prefabname) && m_effect_pool[prefabname].size > 0)
        {
            effect = m_effect_pool[prefabname].Pop();
        }

        return effect;
    }

    public void ClearAll()
    {
        foreach (var pair in m_effect_pool)
        {
            for (int i = 0; i < pair.Value.size; ++i)
            {
                if (pair.Value[i] != null)
                {
                    // Pooled objects are destroyed rather than just dropped, then every list and
                    // key is cleared.
                    Destroy(pair.Value[i].gameObject);
                }
            }

            pair.Value.Clear();
        }

        m_effect_pool.Clear();
    }
}
