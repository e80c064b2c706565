/*
 * Shows up to five avatars per stored product at a storage building in the home scene and toggles
 * a full effect from the remaining storage. Storage updates for this instance, home start and
 * upgrades each start the UpdateAvatars coroutine, and m_is_waiting_to_update keeps a second one
 * from starting until the first one's wait ends. The coroutine compares each product's count,
 * capped at 5, with m_cur_avatar_counts and raises or lowers the tally, removing avatars from the
 * front of m_cur_avatars when it shrinks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class BuildingSquare : Building
{
	/// <summary>
	/// Per-product tally of avatars shown, keyed by ProductID.
	/// </summary>
	private Dictionary<int, int> m_cur_avatar_counts = null;
	private Dictionary<int, BetterList<Avatar>> m_cur_avatars = null;
	private bool m_is_waiting_to_update = false;

	protected override void Awake()
	{
		base.Awake();
		BuildingInfo.OnBuildingStorageUpdate += OnBuildingStorageUpdate;
		m_cur_avatar_counts = new Dictionary<int, int>();
		m_cur_avatars = new Dictionary<int, BetterList<Avatar>>();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		BuildingInfo.OnBuildingStorageUpdate -= OnBuildingStorageUpdate;
	}

	protected override void OnStartInHome()
	{
		base.OnStartInHome();
		OnBuildingStorageUpdate( MyInst );
	}

	private void OnBuildingStorageUpdate( BuildingInst inst )
	{
		if ( inst.ID == MyInst.ID )
		{
			// Zero or negative remaining storage counts as full.
			if ( MyInst.RemainStorage <= 0 ) {
				PlayEffectFull();
			} else {
				CloseEffectFull();
			}
			if ( HomeManager.Instance != null && !m_is_waiting_to_update )
			{
				m_is_waiting_to_update = true;
				StartCoroutine( UpdateAvatars() );
			}
		}
	}

	protected override void OnBuildingUpgrade( BuildingInst inst )
	{
		base.OnBuildingUpgrade( inst );
		if ( HomeManager.Instance != null && !m_is_waiting_to_update )
		{
			m_is_waiting_to_update = true;
			StartCoroutine( UpdateAvatars() );
		}
	}

	private IEnumerator UpdateAvatars()
	{
		yield return new WaitForSeconds( 1f );
		// Cleared after the delay, so updates arriving during the wait are covered by this run.
		m_is_waiting_to_update = false;
		for ( int i = 0; i < MyInst.Products.Count; i++ )
		{
			StorageInst prod = MyInst.Products[i];
			int inst_id = prod.ProductID;
			int count = prod.Count;
			// Display cap: a product with 12 stored shows 5.
			if ( count > 5 )
			{
				count = 5;
			}
			if ( !m_cur_avatar_counts.ContainsKey( inst_id ) ) {
				m_cur_avatar_counts.Add( inst_id, 0 );
			}
			if ( !m_cur_avatars.ContainsKey( inst_id ) ) {
				m_cur_avatars.Add( inst_id, new BetterList<Avatar>() );
			}
			int cur_nums = m_cur_avatar_counts[inst_id];
			if ( cur_nums < count )
			{
				int create_count = 0;
				// Raises the tally one step at a time with half a second between steps, e.g. from
				// 2 to 5 takes three steps and 1.5 s.
				for ( int j = cur_nums; j < count && m_cur_avatar_counts[inst_id] < count; j++ ) {
					m_cur_avatar_counts[inst_id]++;
					yield return new WaitForSeconds( 0.5f );
					create_count++;
				}
			}
			else if ( cur_nums > count )
			{
				// Removes the oldest shown avatars first, e.g. 5 shown and count 3 removes two;
				// when the list is empty the tally stays as it is.
				for ( int j = 0; j < cur_nums - count; j++ ) {
					if ( m_cur_avatars[inst_id].size > 0 ) {
						Avatar avatar = m_cur_avatars[inst_id][0];
						m_cur_avatars[inst_id].RemoveAt( 0 );
						m_cur_avatar_counts[inst_id]--;
						avatar.RemoveAvatar();
					}
				}
			}
		}
	}
}
