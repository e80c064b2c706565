/*
 * Pools buff objects by prefab name so that buffs are reused instead of instantiated again. Buffs
 * report removal through the static Buff.OnBuffRemove event; the handler deactivates each one,
 * reparents it under the manager and pushes it into the pool. CreateBuff pops a pooled buff or
 * instantiates the prefab under the target, then calls Create on it. CacheBuff pre-fills one
 * inactive instance for a prefab name that has no pool entry yet.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuffManager : MonoBehaviour
{
	public static BuffManager Instance;

	Dictionary<string, BetterList<Buff>> m_buff_pool;

	private void Awake()
	{
		Buff.OnBuffRemove += OnBuffRemove;

		if (Instance == null)
		{
			Instance = this;

			m_buff_pool = new Dictionary<string, BetterList<Buff>>();
		}
		else
		{
			DestroyImmediate(gameObject);
		}
	}
	private void OnDestroy()
	{
		Buff.OnBuffRemove -= OnBuffRemove;
	}

	void OnBuffRemove(Buff buff)
	{
		buff.gameObject.SetActive(false);
		buff.transform.parent = gameObject.transform;
		buff.transform.localPosition = Vector3.zero;
		AddToPool(buff);
	}
	public void ClearAll()
	{
		foreach (var pair in m_buff_pool)
		{
			for (int i = 0; i < pair.Value.size; i++)
			{
				Destroy(pair.Value[i].gameObject);
			}
			pair.Value.Clear();
		}
		m_buff_pool.Clear();
	}
	#region pool
	void AddToPool(Buff buff)
	{
		if (m_buff_pool.ContainsKey(buff.PrefabName) == false)
		{
			m_buff_pool.Add(buff.PrefabName, new BetterList<Buff>());
		}
		m_buff_pool[buff.PrefabName].Add(buff);
	}
	Buff GetFromPool(string prefabname)
	{
		Buff buff = null;
		if (m_buff_pool.Count > 0)
		{
			if (m_buff_pool.ContainsKey(prefabname))
			{
				if (m_buff_pool[prefabname].size > 0)
				{
					buff = m_buff_pool[prefabname].Pop();
                    buff.gameObject.SetActive(true);
				}
			}
		}
		return buff;
	} 
	#endregion

	public Buff CreateBuff(GameObject prefab, int buff_id, FightSkill owner_skill, 
		CroodsLibs.LocalData.BuffData bdata, GameBehaviour target)
	{
		Buff buff = GetFromPool(prefab.name);
		if (buff == null)
		{
			GameObject buff_obj = Common.CreateObject(prefab, target.gameObject);
			buff = buff_obj.GetComponent<Buff>();
		}
		else
		{
			// A pooled buff sits under the manager at the origin, so it is moved under the target
			// and recentred before Create.
			buff.transform.parent = target.cachedTransform;
			buff.transform.localPosition = Vector3.zero;
		}

		buff.Create(bdata, owner_skill, target);
		return buff;
	}

	public void CacheBuff(GameObject prefab)
	{
		if (prefab != null)
		{
			// An instance is made only when no pool entry exists under prefab.name, so repeated
			// calls for the same prefab add nothing further.
			if (m_buff_pool.ContainsKey(prefab.name) == false)
			{
				GameObject buff_obj = Common.CreateObject(prefab, gameObject);
				Buff buff = buff_obj.GetComponent<Buff>();
				buff.gameObject.SetActive(false);
				AddToPool(buff);
			}
		}
	}
}
