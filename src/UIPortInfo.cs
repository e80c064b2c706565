/*
 * Shows the port panel for one parent task. It builds one selectable icon per child island task.
 * For the selected island it shows the description and reward items, plus one of three things: a
 * go-to-sea button, a diamond reset button with a boat countdown, or a home-grade lock message.
 * Create must run first, since it stores the task board whose tribe every later lookup uses.
 * Island selection, network replies and the once-a-second countdown all end in UpdateTargetStatus,
 * which rebuilds the view from the shared target fields.
 */
using UnityEngine;
using CroodsLibs;
using static CroodsLibs.LocalData;
using System.Collections.Generic;

public class UIPortInfo : UIGameBehavier
{
    public delegate void DgtOnPortInfoOpened(UIPortInfo ownerui);
    /// <summary>
    /// Static hook raised from Refresh with this panel, so listeners outside the panel can react
    /// each time it is refreshed.
    /// </summary>
    public static DgtOnPortInfoOpened OnPortInfoOpened;
    public UILabel UILabelName;
    public UILabel UILabelInfo;
    public UILabel UILabelBoatTips;
    public UILabel UILabelButton;
    public UILabel UILabelDiamonds;
    public GameObject PrefabUIIslandIcon;
    public GameObject IslandRoot;
    public GameObject RewardRoot;
    public GameObject PrefabUIResItem;
    public UIButton UIBtnConfirm;
    public UIButton UIBtnReset;
    private UITaskBoard m_task_board;
    private TaskData m_task_data;
    /// <summary>
    /// Island task currently selected; network callbacks compare incoming task ids against it and
    /// ignore replies for other islands.
    /// </summary>
    private TaskData m_target_data;
    /// <summary>
    /// Live instance of the selected island for the board's tribe; null when the tribe has none,
    /// which hides the reset button and the countdown.
    /// </summary>
    private TaskInst m_target_task_inst;
    private BetterList<GameObject> m_reward_obj_list = new BetterList<GameObject>();
    private BetterList<UIIslandIcon> m_island_icon_list = new BetterList<UIIslandIcon>();
    /// <summary>
    /// Result of the boat-root check for the selected island; it gates both OnClickBoat and
    /// OnClickReset.
    /// </summary>
    private bool m_is_enable;
    /// <summary>
    /// True while the repeating OnRepeatCountdown invoke is scheduled, so the invoke is started
    /// only once and cancelled only while running.
    /// </summary>
    private bool m_is_repeating;
    private ConfirmDlg m_confirm_dialog;
    protected override void Awake()
    {
        base.Awake();
        // These subscriptions are paired with the removals in OnDestroy so the dispatcher does not
        // keep calling a destroyed panel.
        if (NetworkDispatcher.Instance != null)
        {
            NetworkDispatcher.Instance.OnValidBoatRootData += OnValidBoatRootData;
            NetworkDispatcher.Instance.OnGetTaskInstByTribeData += OnGetTaskInstByTribeData;
            NetworkDispatcher.Instance.OnGetTaskInstData += OnGetTaskInstData;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (NetworkDispatcher.Instance != null)
        {
            NetworkDispatcher.Instance.OnValidBoatRootData -= OnValidBoatRootData;
            NetworkDispatcher.Instance.OnGetTaskInstByTribeData -= OnGetTaskInstByTribeData;
            NetworkDispatcher.Instance.OnGetTaskInstData -= OnGetTaskInstData;
        }
    }

    /// <summary>
    /// Stores the board and parent task, then lays the child islands out left to right and selects
    /// one, which fills in the rest of the panel.
    /// </summary>
    public void Create(UITaskBoard task_board, TaskData task_data)
    {
        m_task_board = task_board;
        m_task_data = task_data;
        if (UILabelName != null)
        {
            UILabelName.text = m_task_data.Name;
        }
        if (PrefabUIIslandIcon != null && IslandRoot != null)
        {
            UIIslandIcon first_unempty_icon = null;
            TaskData[] task_island_array = LocalDataManager.Instance.DataBank.GetTasksByParent(m_task_data.ID);
            if (task_island_array != null && task_island_array.Length > 0)
            {
                for (int i = 0; i < task_island_array.Length; i++)
                {
                    TaskData task_island = task_island_array[i];
                    GameObject obj_icon = Common.CreateObject(PrefabUIIslandIcon, IslandRoot);
                    UIIslandIcon uiicon = obj_icon.GetComponent<UIIslandIcon>();
                    uiicon.Create(m_task_board, task_island);
                    // An island counts as unfinished when the tribe has an instance whose
                    // CurRootSpot is still below its RootStep, for example spot 2 of 5; the first
                    // such enabled icon becomes the default selection.
                    TaskInst task_inst = m_task_board.MyTribe.FindTaskInstByProtoID(task_island.ID);
                    if (first_unempty_icon == null && uiicon.IsEnable && task_inst != null && task_inst.CurRootSpot < task_inst.MyData.RootStep)
                    {
                        first_unempty_icon = uiicon;
                    }
                    // Each icon is shifted by 170 units per icon already placed, so the third icon
                    // lands 340 units right of its prefab position.
                    obj_icon.transform.localPosition += new Vector3(170 * m_island_icon_list.size, 0, 0);

                    if (uiicon.UIBtnClick != null)
                    {
                        EventDelegate.Add(uiicon.UIBtnClick.onClick, OnClickIslandIcon);
                    }
                    m_island_icon_list.Add(uiicon);
                }
                // When no enabled icon has an unfinished instance, the first icon is selected
                // instead.
                if (first_unempty_icon == null)
                {
                    first_unempty_icon = m_island_icon_list[0];
                }
                SelectIslandIcon(first_unempty_icon);
            }
        }
    }

    void OnClickIslandIcon()
    {
        // Finds the clicked icon through NGUI's current button, since this one handler serves
        // every icon.
        UIIslandIcon uiicon = UIButton.current.gameObject.GetComponent<UIIslandIcon>();
        SelectIslandIcon(uiicon);
    }

    /// <summary>
    /// Highlights only the icon whose island id matches, then redraws the panel for that island.
    /// </summary>
    void SelectIslandIcon(UIIslandIcon the_icon)
    {
        for (int i = 0; i < m_island_icon_list.size; i++)
        {
            UIIslandIcon island_icon = m_island_icon_list[i];
            if (island_icon.MyData.ID == the_icon.MyData.ID)
            {
                island_icon.OnSelected(true);
            }
            else
            {
                island_icon.OnSelected(false);
            }
        }
        UpdateTargetStatus(the_icon.MyData);
    }

    public override void Refresh()
    {
        base.Refresh();
        if (OnPortInfoOpened != null)
        {
            OnPortInfoOpened(this);
        }
    }

    void OnGetTaskInstData(TaskInst task_inst)
    {
        // Only an update for the selected island triggers a redraw.
        if (m_target_data != null && task_inst.ProtoID == m_target_data.ID)
        {
            UpdateTargetStatus(task_inst.MyData);
        }
    }


    /// <summary>
    /// Rebuilds the panel for one island. Old reward items are destroyed first so repeated calls do
    /// not stack them. With null data nothing else changes, so the buttons and the countdown keep
    /// their previous state.
    /// </summary>
    void UpdateTargetStatus(TaskData island_data)
    {
        for (int i = 0; i < m_reward_obj_list.size; i++)
        {
            GameObject.Destroy(m_reward_obj_list[i].gameObject);
        }
        m_reward_obj_list.Clear();

        m_target_data = island_data;
        if (m_target_data != null)
        {
            m_target_task_inst = m_task_board.MyTribe.FindTaskInstByProtoID(m_target_data.ID);
            m_is_enable = TaskInfo.Instance.ValidBoatRoot(m_task_board.MyTribe.ID, m_target_data.ID);
            bool valid_home_grease = TaskInfo.Instance.ValidTaskByHomeGrade(m_task_board.MyTribe.ID, m_target_data.ID);
            if (valid_home_grease)
            {
                if (UILabelInfo != null)
                {
                    UILabelInfo.text = m_target_data.Info;
                }
                if (PrefabUIResItem != null && RewardRoot != null)
                {
                    // Rewards come from the task definition, but an existing instance's own reward
                    // table replaces them.
                    Dictionary<int, int> reward_dict = m_target_data.ProductResources;
                    if (m_target_task_inst != null)
                    {
                        reward_dict = m_target_task_inst.GetIslandTaskRewards();
                    }
                    foreach (KeyValuePair<int, int> item_pair in reward_dict)
                    {
                        GameObject obj_res_item = Common.CreateObject(PrefabUIResItem, RewardRoot);
                        UIPriceItem price_item = obj_res_item.GetComponent<UIPriceItem>();
                        price_item.Create(ProductType.Product, item_pair.Key, item_pair.Value, -1, false);
                        // Rewards are laid out 120 units apart from the origin, so the third item
                        // sits at x = 240.
                        obj_res_item.transform.localPosition = new Vector3(120 * m_reward_obj_list.size, 0, 0);
                        m_reward_obj_list.Add(obj_res_item);
                    }
                }
                UpdateCountdownTips();
                if (m_is_enable)
                {
                    if (UIBtnReset != null)
                    {
                        UIBtnReset.gameObject.SetActive(false);
                    }
                    if (UIBtnConfirm != null)
                    {
                        UIBtnConfirm.gameObject.SetActive(true);
                        // When the boat can go, the confirm button shows a yellow Continue if the
                        // run is under way (CurRootSpot above 0) and a green GoSea otherwise.
                        if (m_target_task_inst.CurRootSpot > 0)
                        {
                            UIBtnConfirm.normalSprite = "ButtonYellow";
                            if (UILabelButton != null)
                            {
                                UILabelButton.text = Localization.Get("Continue");
                            }
                        }
                        else
                        {
                            UIBtnConfirm.normalSprite = "ButtonGreen";
                            if (UILabelButton != null)
                            {
                                UILabelButton.text = Localization.Get("GoSea");
                            }
                        }
                    }
                }
                else
                {
                    // When the boat cannot go, the reset button appears only for an existing
                    // instance and shows the diamond cost of resetting its boat count.
                    if (UIBtnConfirm != null)
                    {
                        UIBtnConfirm.gameObject.SetActive(false);
                    }
                    if (UIBtnReset != null)
                    {
                        if (m_target_task_inst != null)
                        {
                            UIBtnReset.gameObject.SetActive(true);
                            if (UILabelDiamonds != null)
                            {
                                UILabelDiamonds.text = m_target_task_inst.GetResetBoatDiamonds().ToString();
                            }
                        }
                        else
                        {
                            UIBtnReset.gameObject.SetActive(false);
                        }

                    }
                }

            }
            else
            {
                // Locked by home grade: the message names the player's home and the required
                // grade. All action buttons and the countdown label are hidden, and any running
                // countdown is stopped.
                if (UILabelInfo != null)
                {
                    UILabelInfo.text = string.Format(Localization.Get("TaskLockedByHomeGrade"), WorldManager.Instance.MyHome.MyData.Name, m_target_data.HomeGrade);
                }
                if (UIBtnConfirm != null)
                {
                    UIBtnConfirm.gameObject.SetActive(false);
                }
                if (UIBtnReset != null)
                {
                    UIBtnReset.gameObject.SetActive(false);
                }
                if (UILabelBoatTips != null)
                {
                    UILabelBoatTips.gameObject.SetActive(false);
                }
                if (m_is_repeating)
                {
                    CancelInvoke("OnRepeatCountdown");
                    m_is_repeating = false;
                }
            }
        }
    }

    /// <summary>
    /// Shows the countdown label only when the boat cannot go and an instance exists, and starts or
    /// stops the per-second invoke to match; the first tick runs immediately because the delay is
    /// 0.
    /// </summary>
    void UpdateCountdownTips()
    {
        if (UILabelBoatTips != null)
        {
            UILabelBoatTips.gameObject.SetActive(!m_is_enable && m_target_task_inst != null);
        }
        if (UILabelBoatTips != null)
        {
            if (!m_is_enable && m_target_task_inst != null)
            {
                if (!m_is_repeating)
                {
                    InvokeRepeating("OnRepeatCountdown", 0, 1f);
                    m_is_repeating = true;
                }
            }
            else
            {
                if (m_is_repeating)
                {
                    CancelInvoke("OnRepeatCountdown");
                    m_is_repeating = false;
                }
            }
        }
    }

    /// <summary>
    /// Once the remaining time reaches 0 or below, the whole status is rebuilt, which re-runs the
    /// boat check and cancels this invoke if the boat may now go.
    /// </summary>
    void OnRepeatCountdown()
    {
        if (UILabelBoatTips != null)
        {
            UILabelBoatTips.gameObject.SetActive(!m_is_enable && m_target_task_inst != null);
            int seconds = m_target_task_inst.GetNextBoatToIslandTime();
            if (seconds > 0)
            {
                if (!m_is_enable && m_target_task_inst != null)
                {
                    UILabelBoatTips.text = Common.GetTimeStringBySeconds(seconds, false);
                }
            }
            else
            {
                UpdateTargetStatus(m_target_data);
            }
        }
    }

    /// <summary>
    /// Server reply to the boat-root check: the result is stored and the island instance is
    /// requested again, and that reply in OnGetTaskInstByTribeData triggers the redraw.
    /// </summary>
    void OnValidBoatRootData(int tribe_inst_id, int task_id, bool is_succeed)
    {
        if (m_target_data != null && m_target_data.ID == task_id)
        {
            m_is_enable = is_succeed;
            NetworkDispatcher.Instance.SubmitTaskInstByTribeInstandProto(m_task_board.MyTribe.ID, task_id);
        }
    }

    void OnGetTaskInstByTribeData(int tribe_inst_id, int task_id, TaskInst task_inst)
    {
        if (m_target_data != null && m_target_data.ID == task_id)
        {
            // Stores the fresh instance before redrawing so the buttons and the countdown read it.
            m_target_task_inst = task_inst;
            UpdateTargetStatus(task_inst.MyData);
        }
    }

    /// <summary>
    /// Enters boat mode for the selected island and closes the panel; clicks while the boat cannot
    /// go are ignored.
    /// </summary>
    public void OnClickBoat()
    {
        if (m_is_enable)
        {
            if (m_target_data != null)
            {
                m_task_board.ShowBoatMode(m_target_data.ID);
            }
            CloseUI();
        }
    }

    public void OnClickReset()
    {
        if (!m_is_enable && m_target_task_inst != null)
        {
            // ResetBoatCount(true) is applied locally first; the server is told only when it
            // succeeds and the game is online.
            bool result = m_target_task_inst.ResetBoatCount(true);
            if (result)
            {
                if (AccountInfo.WorkingOnNetwork)
                {
                    NetworkDispatcher.Instance.SubmitResetTaskInstBoatCount(m_target_task_inst.ID, true);
                }
            }
            else
            {
                // On failure the panel is hidden while the not-enough-diamonds dialog is up.
                SetUIVisible(false);
                m_confirm_dialog = UIManager.Instance.ShowDiamondNotEnoughDialog();
                m_confirm_dialog.OnDlgConfirm += OnDiamondDlgConfirm;
            }
        }
    }

    /// <summary>
    /// Unsubscribes so the dialog calls back once, and shows the panel again only when the dialog
    /// is declined.
    /// </summary>
    void OnDiamondDlgConfirm(bool confirm)
    {
        if (m_confirm_dialog != null)
        {
            m_confirm_dialog.OnDlgConfirm -= OnDiamondDlgConfirm;
        }
        if (!confirm)
        {
            SetUIVisible(true);
        }
    }

    public void OnClickClose()
    {
        CloseUI();
    }
}
