/*
 * Mission board that lists rows for the manager's current missions and shows one selected mission
 * in a detail panel. Manager and item events keep the rows in sync: created missions add a row,
 * achieved ones refresh theirs, and finished ones lose their row and pull in the next mission that
 * has none. Network list data triggers the same refill. m_cur_mission is the mission in the detail
 * panel. UpdateMissionInfo changes it only when it differs and reports whether it changed, and
 * callers use that result to refresh each row's current-mission state. SortItem stacks the rows
 * downward at a fixed spacing.
 */
using UnityEngine;
using System.Collections.Generic;
using CroodsLibs;

public class UIMissionBoard : UIBuilding {

	public delegate void DgtOnMissionBoardClosed();
	public static DgtOnMissionBoardClosed OnMissionBoardClosed;

	public delegate void DgtOnMissionBoardOpened(UIMissionBoard board);
	public static DgtOnMissionBoardOpened OnMissionBoardOpened;

	/// <summary>
	/// Limits only the rows built by InitialMissinList. Rows added later by OnMissionCreate and
	/// UpdateNextMission are not checked against it.
	/// </summary>
	int MaxCount = 5;

    public GameObject PrefabMissinItem;
    public GameObject ItemRoot;
	public GameObject MisInfoRoot;

	BetterList<UIMissionItem> m_cur_item_list;

	MissionBase m_cur_mission;
	GameObject m_cur_effect_obj;

    protected override void Awake()
    {
        base.Awake();

        MissionBase.OnMissionAchieved += OnMissionAchieved;
		MissionManager.OnManagerMissionFinished += OnMissionFinished;
		MissionManager.OnMissionCreate += OnMissionCreate;
        UIMissionItem.OnClickMission += OnClickMission;

		if (NetworkDispatcher.Instance != null)
		{
			NetworkDispatcher.Instance.OnGetCurMissionInstListData += OnGetCurMissionInstListData;
		}

        m_cur_item_list = new BetterList<UIMissionItem>();
		if (MisInfoRoot != null)
		{
			MisInfoRoot.SetActive(false);
		}
    }

    protected override void OnDestroy()
    {
		base.OnDestroy();

        MissionBase.OnMissionAchieved -= OnMissionAchieved;
		MissionManager.OnManagerMissionFinished -= OnMissionFinished;
		MissionManager.OnMissionCreate -= OnMissionCreate;
		UIMissionItem.OnClickMission -= OnClickMission;

		if (NetworkDispatcher.Instance != null)
		{
			NetworkDispatcher.Instance.OnGetCurMissionInstListData -= OnGetCurMissionInstListData;
		}
    }

    protected override void Start()
    {
		base.Start();
		
		Common.Instance.ShowMask(false);
		InitialMissinList();

		// Prefers the manager's indicated mission, and otherwise the first mission in the list.
		if(MissionManager.Instance.CurIndicateMission != null)
		{
			UpdateMissionInfo(MissionManager.Instance.CurIndicateMission);
		}else if(MissionManager.Instance.CurMissionList.size > 0)
		{
			UpdateMissionInfo(MissionManager.Instance.CurMissionList[0]);
		}

		if(m_cur_mission != null)
		{
			// UpdateMissionInfo returns early for the mission already shown, so this call mainly
			// marks the current row in every item.
			OnClickMission(m_cur_mission);
		}

		if(OnMissionBoardOpened != null)
		{
			OnMissionBoardOpened(this);
		}
    }

    public void Create(MissionBase cur_mission)
    {
        if (cur_mission != null)
        {
            UpdateMissionInfo(cur_mission);
        }
    }

    void InitialMissinList()
    {
		for (int j = 0; j < m_cur_item_list.size; j++)
        {
            // Clears existing rows so a repeat call does not duplicate them.
            Destroy(m_cur_item_list[j].gameObject);
        }
        m_cur_item_list.Clear();

		int mission_count = MissionManager.Instance.CurMissionList.size;
		if(mission_count > MaxCount)
		{
			mission_count = MaxCount;
		}

		for(int i = 0; i < mission_count; i++)
		{
			MissionBase mission = MissionManager.Instance.CurMissionList[i];
			CreateMiisionItem(mission, false);
		}
    }

	UIMissionItem CreateMiisionItem(MissionBase mission, bool is_new)
	{
		GameObject item_obj = Common.CreateObject(PrefabMissinItem, ItemRoot);
		UIMissionItem item = item_obj.GetComponent<UIMissionItem>();
		item.Create(this, mission, is_new);
		
		m_cur_item_list.Add(item);
		// Re-lays out after every add; the newest row goes to the bottom.
		SortItem();

		return item;
	}

	void SortItem()
	{
		float item_height = 132;

		for (int j = 0; j < m_cur_item_list.size; j++)
        {
            float x = 0;
            // Rows step down 132 units each; for example, the third row (j = 2) sits at y = -264.
            float y = -j * item_height;
            m_cur_item_list[j].transform.localPosition = new Vector3(x, y, 0);
        }
	}

    public override void CloseUI()
    {
        Common.Instance.CloseMask();
		// Closing the board also closes any open reward popup.
		UIManager.Instance.CloseUIGetReward();

        base.CloseUI();

		if(OnMissionBoardClosed != null)
		{
			OnMissionBoardClosed();
		}
    }

    void OnMissionCreate(MissionBase mission)
    {
        CreateMiisionItem(mission, true);
        UpdateCurrentMission();
    }

    void OnMissionAchieved(MissionBase mission)
    {
        int m_index = GetIndexByMission(mission);
        if (m_index > -1)
        {
            m_cur_item_list[m_index].UpdateMissionStatus();
        }
    }

    void OnMissionFinished(MissionBase mission)
    {
        int m_index = GetIndexByMission(mission);
		
        if (m_index > -1)
        {
            UIMissionItem item = m_cur_item_list[m_index];
			Destroy(item.gameObject);
			
            m_cur_item_list.RemoveAt(m_index);
			SortItem();

			// If the removed row was the one in the detail panel, the panel is cleared (null hides
			// MisInfoRoot). This lets UpdateNextMission select the first row.
			if(item.MyMission == m_cur_mission)
			{
				UpdateMissionInfo(null);
			}

			UpdateNextMission();
        }
    }
	
	void UpdateNextMission()
	{
		int cur_count = m_cur_item_list.size;
		// The next mission to show is the first one in the manager's list that has no row yet.
		if(cur_count < MissionManager.Instance.CurMissionList.size)
		{
			for(int i = 0; i < MissionManager.Instance.CurMissionList.size; i++)
			{
				MissionBase next_mission = MissionManager.Instance.CurMissionList[i];
				if(GetIndexByMission(next_mission) < 0)
				{
					CreateMiisionItem(next_mission, true);
					// Adds at most one row per call.
					break;
				}
			}
		}

		// Auto-selects only when nothing is selected.
		if(m_cur_mission == null)
		{
			UpdateCurrentMission();
		}
	}
	
	void UpdateCurrentMission()
	{
		if(m_cur_item_list.size > 0)
		{
			// The first row becomes current, and the rows are updated only if the selection
			// actually changed.
			MissionBase mission = m_cur_item_list[0].MyMission;
			if(UpdateMissionInfo(mission))
			{
				for(int i = 0; i < m_cur_item_list.size; i++)
				{
					m_cur_item_list[i].UpdateCurrent(mission);
				}
			}
		}
	}

    int GetIndexByMission(MissionBase mission)
    {
        for (int i = 0; i < m_cur_item_list.size; i++)
        {
            if (m_cur_item_list[i].MyMission == mission)
            {
                return i;
            }
        }

        // Returns -1 when no row holds the mission; callers treat any negative value as "not
        // listed".
        return -1;
    }

    void OnClickMission(MissionBase mission)
    {  
        if (m_cur_effect_obj != null)
        {
            Destroy(m_cur_effect_obj);
        }

        UpdateMissionInfo(mission);
		for(int i = 0; i < m_cur_item_list.size; i++)
		{
			m_cur_item_list[i].UpdateCurrent(mission);
		}
    }

	UIMissionItem m_cur_mission_info;
	public UIMissionItem CurMissionInfo
	{
		get
		{
			if(m_cur_mission_info == null)
			{
				// Looks up the component on first use and caches it once found.
				m_cur_mission_info = MisInfoRoot.GetComponent<UIMissionItem>();
			}
			return m_cur_mission_info;
		}
	}

	public bool UpdateMissionInfo(MissionBase mission)
	{
		bool need_update = false;
		// Selecting the mission already shown is a no-op that returns false, for example when the
		// selected row is clicked again.
		if(m_cur_mission != mission)
		{
			m_cur_mission = mission;

			if(MisInfoRoot != null)
			{
				MisInfoRoot.SetActive(mission != null);

				if(CurMissionInfo != null && mission != null)
				{
					CurMissionInfo.Create(this, mission, false);
				}
			}

			// Shows the confirm tips when the newly selected mission is the one the manager is
			// indicating.
			if(CurMissionInfo != null && MissionManager.Instance.CurIndicateMission == mission)
			{
				CurMissionInfo.ShowTipsToConfirm();
			}

			need_update = true;
		}

		return need_update;
	}
	
	void OnGetCurMissionInstListData(int tribe_inst_id, List<MissionInst> mission_list)
	{
		// Ignores both arguments and refills from the manager's own list.
		UpdateNextMission();
	}
}
