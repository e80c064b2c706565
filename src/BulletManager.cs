/*
 * Keeps disabled bullets in lists keyed by PrefabName and reuses them. CreateBullet pops a pooled
 * bullet or instantiates the prefab, resets its transform, then calls Bullet.Create. When a bullet
 * raises the class-wide OnBulletRemoved, the instance is reparented under the manager and pushed
 * back into its list.
 */
using System.Collections.Generic;
using UnityEngine;
using CroodsLibs;

public class BulletManager : UnityEngine.MonoBehaviour
{
	// 子弹对象池
	public static BulletManager Instance = null;
	
	private Dictionary<string,BetterList<Bullet>> m_bullet_pool = null;

	private void Awake()
	{
		// Subscribes before the singleton check; a duplicate destroyed here still unsubscribes in
		// OnDestroy.
		Bullet.OnBulletRemoved += OnBulletRemoved;
		if( Instance == null )
		{
			Instance = this;
			m_bullet_pool = new Dictionary<string, BetterList<Bullet>>();
		}
		else
		{
			DestroyImmediate( gameObject );
		}
	}

	private void OnDestroy()
	{
		Bullet.OnBulletRemoved -= OnBulletRemoved;
	}
	
	private void OnBulletRemoved( FightSkill skill, Bullet bullet )
	{
		// 重置父节点
		bullet.cachedTransform.parent = gameObject.transform;
		bullet.cachedTransform.localPosition = Vector3.zero;
		AddToPool( bullet );
	}
	
	private void AddToPool( Bullet bullet )
	{
		if( !m_bullet_pool.ContainsKey( bullet.PrefabName ) )
		{
			m_bullet_pool.Add( bullet.PrefabName, new BetterList<Bullet>() );
		}
		m_bullet_pool[bullet.PrefabName].Add( bullet );
	}
	
	private Bullet GetFromPool( string prefabname )
	{
		Bullet ret_tag = null;
		// Pop takes the most recently pooled bullet; a null result tells CreateBullet to
		// instantiate.
		if( m_bullet_pool.Count > 0 && m_bullet_pool.ContainsKey( prefabname ) &&
			m_bullet_pool[prefabname].size > 0 )
		{
			ret_tag = m_bullet_pool[prefabname].Pop();
		}
		
		return ret_tag;
	}
	
	public void ClearAll()
	{
		// Only pooled bullets are destroyed; active bullets are not in the pool.
		foreach( KeyValuePair<string,BetterList<Bullet>> one in m_bullet_pool )
		{
			for( int i = 0; i < one.Value.size; i++ )
			{
				GameObject.Destroy( one.Value[i].gameObject );
			}
			one.Value.Clear();
		}
		
		m_bullet_pool.Clear();
	}
	
	// 创建一个子弹
	public Bullet CreateBullet( GameObject prefab, bool in_root, GameObject parent, Vector3 pos, 
		bool is_loc, FightSkill owner_skill, GameObject prefab_effect, GameBehaviour target )
	{
		// Looked up by prefab name, which must equal the PrefabName an instance derives in Awake
		// for reuse to occur.
		Bullet bullet = GetFromPool( prefab.name );
		if( bullet == null )
		{
			GameObject instance = Common.CreateObject( prefab, parent );
			bullet = instance.GetComponent<Bullet>();
		}
		bullet.cachedTransform.parent = parent.transform;
		bullet.cachedTransform.localScale = Vector3.one;
		bullet.cachedTransform.localRotation = new Quaternion(0f,0f,0f,0f);
		if( is_loc )
			bullet.cachedTransform.localPosition = pos;
		else
			bullet.cachedTransform.position = pos;
		bullet.Create( owner_skill, in_root, target, prefab_effect );
		return bullet;
	}
	
	/// <summary>
	/// Pre-creates an instance, disables it through SetEnable, and stores it so the next
	/// CreateBullet for that prefab skips instantiation.
	/// </summary>
	public Bullet CacheBullet( GameObject prefab, GameObject parent, bool manager ) // 预先缓存子弹
	{
		Bullet ret = null;
		GameObject instance = Common.CreateObject( prefab, parent );
		ret = instance.GetComponent<Bullet>();
		ret.SetEnable( false );
		
		AddToPool( ret );
		
		return ret;
	}
 
}
