/*
 * Keeps a small set of random visitor avatars at the home start point. Start subscribes to
 * building, avatar and membership events, and OnDestroy unsubscribes them. Update works on a
 * roughly one-second tick. On each tick it may send away one visitor that has waited longer than
 * MaxWaitingSeconds. It then spawns one avatar from a random valid role id if fewer than
 * MaxWaitingCount remain. Visitors that become members are dropped from the list without walking
 * away.
 */
using System;
using System.Collections.Generic;
using CroodsLibs;
using UnityEngine;

public class VisiterSpawn : MonoBehaviour
{
	public int MaxWaitingCount = 3;
	public int MaxWaitingSeconds = 30;

	private List<int> m_valid_role_id_list;
	private List<Avatar> m_cur_role_list;
	/// <summary>
	/// Seconds gathered since the last tick; it is reset to zero rather than reduced, so any time
	/// past one second is dropped.
	/// </summary>
	private float m_last_tick_time;

	// Use this for initialization
	void Start()
	{
		// Listen Events.
		BuildingInfo.OnBuildingInstCreated += OnBuildingInstCreated;
		AvatarInst.OnAvatarInstUpdate += OnAvatarInstUpdate;
		HomeManager.OnAvatarBecomeMember += OnAvatarBecomeMember;

		// Init.
		m_valid_role_id_list = new List<int>();
		m_cur_role_list = new List<Avatar>();
		m_last_tick_time = 0f;

		UpdateRoleList();
	}

	void OnDestroy()
	{
		// Stop Listening Events.
		BuildingInfo.OnBuildingInstCreated -= OnBuildingInstCreated;
		AvatarInst.OnAvatarInstUpdate -= OnAvatarInstUpdate;
		HomeManager.OnAvatarBecomeMember -= OnAvatarBecomeMember;
	}

	private void OnBuildingInstCreated(BuildingInst inst)
	{
		if (HomeManager.Instance != null && inst.TribeInstID == AccountInfo.MyTribe.ID)
		{
			UpdateRoleList();
		}
	}

	private void OnAvatarInstUpdate(AvatarInst inst)
	{
		if (HomeManager.Instance != null && inst.TribeInstID == AccountInfo.MyTribe.ID)
		{
			UpdateRoleList();
		}
	}

	private void UpdateRoleList()
	{
	}

	// Update is called once per frame
	void Update()
	{
		try
		{
			// With no valid role ids, nothing is spawned or removed and the timer does not
			// advance.
			if (m_valid_role_id_list.Count == 0) return;

			m_last_tick_time += Time.deltaTime;

			if (m_last_tick_time > 1f)
			{
				m_last_tick_time = 0f;

				// Remove 1 role, Make his life end.
				for (var i = 0; i < m_cur_role_list.Count; i++)
				{
					var avatar = m_cur_role_list[i];
					// Each expired visitor gets a random roll. The break stops after the first
					// removal, so at most one leaves per tick, and the loop never continues over
					// the list it just changed.
					if ((CommonManager.Instance.CurDateTime - avatar.CreateTime).TotalSeconds > MaxWaitingSeconds
					    && NGUITools.RandomRange(0, 5) == 0)
					{
						avatar.WalkAway();
						m_cur_role_list.Remove(avatar);
						break;
					}
				}

				// Regenerate avatars.
				if (m_cur_role_list.Count < MaxWaitingCount)
				{
					Common.DebugLog(LogLevel.Log, "Start Generate Random Avatar.");

					var randomIndex = NGUITools.RandomRange(0, m_valid_role_id_list.Count - 1);
					var avatarInst = AvatarInfo.Instance.GenerateAvatarInst(m_valid_role_id_list[randomIndex], 0, 0, false);
					var avatar = AvatarManager.Instance.CreateAvatar(
						true,
					    avatarInst.ID,
				        Common.GameState.Home, 
				        0, 
				        true,
					    HomeManager.Instance.StartPoint.transform.localPosition, 
				        false);
					
					avatar.SetPosition(HomeManager.Instance.StartPoint.transform.localPosition);
					m_cur_role_list.Add(avatar);

					Common.DebugLog(LogLevel.Log, "Finish Generate Random Avatar. " + avatar.MyData.Name);
				}
			}
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
		}
	}

	private void OnAvatarBecomeMember(Avatar avatar)
	{
		// Avatars not spawned here are ignored.
		if (m_cur_role_list.Contains(avatar))
		{
			m_cur_role_list.Remove(avatar);
		}
	}
}
