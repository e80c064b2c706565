/*
 * Keeps the live set of main-line mission objects for the player's tribe, one instantiated prefab
 * for each unfinished main mission whose prefab loads, and announces changes through static
 * delegates. Awake builds the set from the tribe's cached mission instances. Start hooks the
 * network replies and asks the server for more when fewer than five main missions are held, and
 * each reply is merged by RefreshMissionList. Finished missions arrive through MissionBase events
 * and may pass through a reward window before they are removed, destroyed and recorded. After any
 * window closes, a short coroutine decides whether to point at the mission button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class MissionManager : MonoBehaviour
{
    public delegate void DgtOnMissionListUpdate();
    public static DgtOnMissionListUpdate OnMissionListUpdate;

    public delegate void DgtOnMissionCreate(MissionBase mission);
    public static DgtOnMissionCreate OnMissionCreate;

    public delegate void DgtOnMissionInsert(MissionBase mission);
    public static DgtOnMissionInsert OnMissionInsert;

    /// <summary>
    /// Raised from OnFinishGetRewards once the mission has left CurMissionList and its GameObject
    /// has been passed to Destroy.
    /// </summary>
    public delegate void DgtOnManagerMissionFinished(MissionBase mission);
    public static DgtOnManagerMissionFinished OnManagerMissionFinished;

    public static MissionManager Instance;

    // ------------------------------------
    BetterList<int> m_finished_mission_id_list = new BetterList<int>();

    /// <summary>
    /// Mission objects in list order; only index 0 is ever considered for the forced indicator in
    /// UpdateCurIndicatorMission.
    /// </summary>
    BetterList<MissionBase> m_cur_mission_list;

    public BetterList<MissionBase> CurMissionList
    {
        get { return m_cur_mission_list; }
    }

    BetterList<int> m_init_mission_id_list = new BetterList<int>();
    BetterList<MissionInst> m_wait_to_create_mission_list = new BetterList<MissionInst>();

    /// <summary>
    /// Holds the ProtoIDs of created missions. RefreshMissionList checks it so repeated server
    /// replies do not build the same mission twice.
    /// </summary>
    List<int> m_cur_mission_id_list = new List<int>();

    int m_latest_mission_id;

    // ------------------------------------
    GameObject m_btn_mission_obj;

    MissionBase m_cur_indicate_mission;
    public MissionBase CurIndicateMission
    {
        get
        {
            return m_cur_indicate_mission;
        }
        // Assigning a different mission starts its indicator at once if it is valid. Reassigning
        // the current mission does nothing, so its indicator is not restarted.
        set
        {
            if (m_cur_indicate_mission != value)
            {
                m_cur_indicate_mission = value;
                if (m_cur_indicate_mission.IsValid)
                {
                    m_cur_indicate_mission.StartIndicator();
                }
            }
        }
    }

    /// <summary>
    /// Carries the mission from OnMissionFinished to OnFinishGetRewards, which may run later from
    /// the reward window's callback.
    /// </summary>
    MissionBase m_waito_to_finish_mission;

    /// <summary>
    /// Lets a burst of window closes start only one WaitToRefreshTips coroutine at a time.
    /// </summary>
    bool m_is_refreshing_tips = false;
    UIGameBehavier m_cur_opened_ui = null;
    // ------------------------------------
    //----------------------------
    // Event And Delegates
    //----------------------------
    void Awake()
    {
        Instance = this;

        UIGameBehavier.OnUIBehavierOpened += OnUIBehavierOpened;
        UIGameBehavier.OnUIBehavierClosed += OnUIBehavierClosed;

        MissionBase.OnMissionAchieved += OnMissionAchieved;
        MissionBase.OnMissionFinished += OnMissionFinished;

        // The list exists before InitialMissionBases runs, and on this first call its destroy loop
        // has nothing to visit.
        m_cur_mission_list = new BetterList<MissionBase>();

        m_latest_mission_id = 0;

        InitialMissionBases();
    }

    void OnDestroy()
    {
        UIGameBehavier.OnUIBehavierOpened -= OnUIBehavierOpened;
        UIGameBehavier.OnUIBehavierClosed -= OnUIBehavierClosed;

        MissionBase.OnMissionAchieved -= OnMissionAchieved;
        MissionBase.OnMissionFinished -= OnMissionFinished;

        if (NetworkDispatcher.Instance != null)
        {
            NetworkDispatcher.Instance.OnGetCurMissionInstListData -= OnGetCurMissionInstListData;
            NetworkDispatcher.Instance.OnMissionGetRewardData -= OnMissionGetRewardData;
        }
    }


    // Use this for initialization
    void Start()
    {
        // The handlers are attached before UpdateMissions sends its request, so the reply can
        // reach OnGetCurMissionInstListData.
        if (NetworkDispatcher.Instance != null)
        {
            NetworkDispatcher.Instance.OnGetCurMissionInstListData += OnGetCurMissionInstListData;
            NetworkDispatcher.Instance.OnMissionGetRewardData += OnMissionGetRewardData;
        }


        m_btn_mission_obj = GameObject.Find("BtnMission");

        UpdateMissions();
    }

    void InitialMissionBases()
    {
        for (int i = 0; i < m_cur_mission_list.size; i++)
        {
            if (m_cur_mission_list[i] != null)
            {
                // Each old mission's GameObject is destroyed before the list is cleared, so a
                // rebuild leaves no stray mission objects behind.
                Destroy(m_cur_mission_list[i].gameObject);
            }
        }
        m_cur_mission_list.Clear();

        if (AccountInfo.MyTribe != null && AccountInfo.MyTribe.CurMissionInstList != null)
        {
            // Sorts the tribe's own list in place by ProtoID, so missions are created in ascending
            // order and the lowest one lands at index 0.
            AccountInfo.MyTribe.CurMissionInstList.Sort(CompareMissionByID);
            RefreshMissionList(AccountInfo.MyTribe.CurMissionInstList);
        }
    }

    void RefreshMissionList(List<MissionInst> mission_list)
    {
        for (int i = 0; i < mission_list.Count; i++)
        {
            MissionInst mission_inst = mission_list[i];

            // Only Main missions not yet created pass here. Finished ones are just recorded, and
            // the rest are instantiated at the end of the list. If a prefab fails to load, no
            // ProtoID is recorded, so a later reply tries that mission again.
            if (!m_cur_mission_id_list.Contains(mission_inst.ProtoID) && mission_inst.MyData.MyType == MissionType.Main)
            {
                if (mission_inst.MyStep == MissionStep.Finished)
                {
                    m_finished_mission_id_list.Add(mission_inst.ProtoID);
                }
                else
                {
                    CreateMission(mission_inst, false);
                }
            }
        }

        FinishUpdateMissions();
    }

    void UpdateMissions()
    {
        // A request goes out only when fewer than five main missions are held and the game is
        // online. Otherwise the list stays as built from local data.
        int mission_count = 5;
        if (AccountInfo.MyTribe.CurMainMissionCount < mission_count && AccountInfo.WorkingOnNetwork)
        {
            NetworkDispatcher.Instance.SubmitGetCurrentMissionInstList(AccountInfo.TribeInstID);
        }
    }

    void FinishUpdateMissions()
    {
        // The indicator is chosen only when a HomeManager exists, but listeners are notified in
        // every case.
        if (HomeManager.Instance != null)
        {
            UpdateCurIndicatorMission();
        }

        if (OnMissionListUpdate!=null)
        {
            OnMissionListUpdate();
        }
    }

    // ------------------------------------
    void UpdateCurIndicatorMission()
    {
        // This fills only an empty slot, so an indicated mission keeps its place across refreshes.
        // Only the first mission is checked: if it does not force the indicator, none is chosen,
        // even when later missions would.
        if (CurIndicateMission == null && m_cur_mission_list.size > 0)
        {
            MissionBase mission = m_cur_mission_list[0];
            if (mission.MyData.ForceIndicator && mission.MyInst.MyStep != MissionStep.Achieve && mission.MyInst.MyStep != MissionStep.Finished)
            {
                CurIndicateMission = mission;
            }
        }
    }

    /// <summary>
    /// After a reward claim the mission list is requested again, subject to the same five-mission
    /// and online check.
    /// </summary>
    void OnMissionGetRewardData()
    {
        UpdateMissions();
    }

    void OnGetCurMissionInstListData(int tribe_inst_id, List<MissionInst> mission_list)
    {
        // Replies for other tribes are ignored.
        if (tribe_inst_id == AccountInfo.TribeInstID)
        {
            RefreshMissionList(mission_list);
        }
    }

    // ----------------------------
    int CompareMissionByID(MissionInst inst0, MissionInst inst1)
    {
        return inst0.ProtoID.CompareTo(inst1.ProtoID);
    }

    /// <summary>
    /// Returns null when the mission has no prefab name or its prefab fails to load. When on_top is
    /// true the new mission goes to index 0 and becomes the indicator candidate.
    /// </summary>
    MissionBase CreateMission(MissionInst inst, bool on_top)
    {
        MissionBase ret_val = null;

        if (!string.IsNullOrEmpty(inst.MyData.PrefabName))
        {
            GameObject target_obj = ResourceManager.Instance.Load(ResourceManager.ResourceType.Mission, inst.MyData.PrefabName) as GameObject;
            if (target_obj != null)
            {
                GameObject mission_obj = Common.CreateObject(target_obj, this.gameObject);

                ret_val = mission_obj.GetComponent<MissionBase>() as MissionBase;
                // Create runs before the mission joins the list, so any MissionBase event raised
                // during Create finds it absent from CurMissionList.
                ret_val.Create(inst);
                if (on_top)
                {
                    m_cur_mission_list.Insert(0, ret_val);
                }
                else
                {
                    m_cur_mission_list.Add(ret_val);
                }

                if (inst.MyData.MyType == MissionType.Main && inst.ID > m_latest_mission_id)
                {
                    m_latest_mission_id = inst.ProtoID;
                }

                if (!m_cur_mission_id_list.Contains(inst.ProtoID))
                {
                    m_cur_mission_id_list.Add(inst.ProtoID);
                }

                if (OnMissionCreate!=null)
                {
                    OnMissionCreate(ret_val);
                }
            }
            else
            {
                Common.DebugLog(LogLevel.Error, inst.MyData.PrefabName + " Not Found!!!");
            }
        }

        return ret_val;
    }


    // ------------------------------------
    //----------------------------
    // Achieve and Finish
    //----------------------------
    void OnMissionAchieved(MissionBase mission)
    {
        // Only listed missions that do not force the indicator show the achieved warning; forced
        // ones stay silent.
        if (m_cur_mission_list.Contains(mission))
        {
            if (UIManager.Instance != null && mission.MyData.ForceIndicator == false)
            {
                CommonNetwork.Instance.BeginWarning(Localization.Get("MissionAchieved"));
            }
        }
    }

    void OnMissionFinished(MissionBase mission)
    {
        m_waito_to_finish_mission = mission;

        // A mission that does not force the indicator shows the reward window and finishes when
        // that window calls back. A forcing mission, or one finishing with no UIManager, finishes
        // at once.
        if (!mission.MyData.ForceIndicator && UIManager.Instance != null)
        {
            UIGetReward ui_rewards = UIManager.Instance.ShowUIGetRewardMission(mission.MyInst.MyData.RewardResources);
            ui_rewards.OnGetRewardFinish = OnFinishGetRewards;
        }
        else
        {
            OnFinishGetRewards();
        }
    }

    void OnFinishGetRewards()
    {
        if ( m_waito_to_finish_mission != null )
        {
            if (m_cur_mission_list.Contains(m_waito_to_finish_mission))
            {
                m_cur_mission_list.Remove(m_waito_to_finish_mission);
                Destroy(m_waito_to_finish_mission.gameObject);
            }

            // The duplicate check keeps each finished ID in the list once.
            if (!m_finished_mission_id_list.Contains(m_waito_to_finish_mission.MyData.ID))
            {
                m_finished_mission_id_list.Add(m_waito_to_finish_mission.MyData.ID);
            }

            if (OnManagerMissionFinished!=null)
            {
                OnManagerMissionFinished(m_waito_to_finish_mission);
            }

            // Clearing this makes any further reward callback do nothing.
            m_waito_to_finish_mission = null;
        }
    }

    // ------------------------------------
    public void ShowTipsToBtnMission()
    {
        if (m_btn_mission_obj!=null)
        {
            Common.Instance.ShowUIPointerDelay(m_btn_mission_obj.GetComponent<UIButton>(), false, 0.3f);
        }
    }


    void OnUIBehavierOpened(UIGameBehavier ui_obj)
    {
        m_cur_opened_ui = ui_obj;
    }

    void OnUIBehavierClosed(UIGameBehavier ui_obj)
    {
        if (!m_is_refreshing_tips)
        {
            StartCoroutine(WaitToRefreshTips());
        }
    }

    IEnumerator WaitToRefreshTips()
    {
        m_is_refreshing_tips = true;
        // The 0.3-second wait means a window opened within that delay counts as open when the
        // check runs.
        yield return new WaitForSeconds(0.3f);

        m_cur_opened_ui = null;
        // Scans UIManager's list and stops at the first open window, which becomes
        // m_cur_opened_ui.
        for (int i = 0; i < UIManager.Instance.UIObjList.size; i++)
        {
            if (UIManager.Instance.UIObjList[i].IsOpened)
            {
                m_cur_opened_ui = UIManager.Instance.UIObjList[i];
                break;
            }
        }

        // The mission button is only pointed at when no window is open, the indicated quest forces
        // the indicator and is still at step None, and no other pointer is showing.
        if (m_cur_opened_ui == null && CurIndicateMission != null && CurIndicateMission.MyData.ForceIndicator && CurIndicateMission.CurStep == MissionBase.MStep.None && Common.Instance.CurIndicator == null)
        {
            ShowTipsToBtnMission();
        }
        m_is_refreshing_tips = false;
    }
}
