/*
 * Runs the world-map screen. It builds markers under TaskRoot for tasks, the home tribe, islands,
 * boat route roots and reward boxes, keeps a grid of revealed fog blocks, and switches between a
 * task view and a boat view. Awake hooks fog, task, tribe and network events that rebuild parts of
 * the map, and OnDestroy unhooks the same handlers. Create measures the map and then calls
 * RefreshMap, which picks the mode and builds the lists. Battle and visit actions store their
 * target, pan the camera, animate the fog closing, and act in the fog board's OnBGFinished
 * callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CroodsLibs;
using static CroodsLibs.LocalData;


public class UITaskBoard : UIGameBehavier
{
    public delegate void DgtOnTaskBoardOpened(UITaskBoard board);
    /// <summary>
    /// Static, so it is shared by every board. RefreshMap raises it as its last step, once the
    /// mode, task items and warrior icons are all built.
    /// </summary>
    public static DgtOnTaskBoardOpened OnTaskBoardOpened = null;

    public delegate void DgtOnTaskBoardClosed(UITaskBoard board);
    /// <summary>
    /// Raised by CloseUI only when the board was open, after the world background has been restored
    /// and before the game state is set back to Home.
    /// </summary>
    public static DgtOnTaskBoardClosed OnTaskBoardClosed = null;

    public delegate void DgtOnTaskBoardChangeMode(UITaskBoard board, bool boat_mode);
    /// <summary>
    /// The flag is true when ShowBoatMode raises it and false when ShowTaskList raises it, so
    /// listeners can follow every mode switch.
    /// </summary>
    public static DgtOnTaskBoardChangeMode OnTaskBoardChangeMode = null;

    public int Chapter = 1;

    public EffectBase PrefabEffectPointTask;
    public UIButton UIBtnBack;
    public UIButton UIBtnBoat;
    public UIButton UIBtnReturnTaskMode;

    public UINums UINumsBack;
    public UINums UINumsMessage;

    public GameObject BoatButtonRoot;

    public GameObject PrefabTaskInfo;
    public GameObject PrefabTribeBossIdolInfo;
    public GameObject PrefabTribeFriendlyInfo;
    public GameObject PrefabTribeBattleInfo;
    public GameObject PrefabTribeHomeInfo;
    public GameObject PrefabNoPowerConfirmDlg;

    public GameObject PrefabWarriorIcon;
    public GameObject PrefabWarriorIconEmpty;
    public GameObject WarriorRoot;

    public GameObject PrefabChildTribeIcon;
    public GameObject PrefabEnermyTribeIcon;
    public GameObject PrefabPortIcon;

    public GameObject PrefabUIPortInfo;

    public GameObject TaskRoot;
    public GameObject FogRoot;

    public GameObject PrefabPopCombatTips;
    public GameObject PrefabPopCombatFull;
    public GameObject PrefabLine;

    public GameObject PrefabRewardBox;
    public GameObject PrefabUISeaStuff;
    public GameObject PrefabBoat;

    public GameObject PrefabUIBoxTitle;
    public GameObject PrefabUIBoxTitleBig;
    public GameObject PrefabUIBoxTitleElite;
    public GameObject PrefabUIEnermyTitle;
    public GameObject PrefabBoxItem;

    /// <summary>
    /// The map's drag and zoom controller. It supplies the map size at Create, the screen half-size
    /// and zoom scales for fog bounds, and Switch2Pos for every camera pan on the board.
    /// </summary>
    public UITaskDrag DragMapControler;

    public TweenAlpha TweenAlphaBoatBG;

    public EffectBase PrefabEffectWaiting;

    private UITaskInfo m_cur_task_info = null;

    private BetterList<GameObject> m_tribe_obj_list;

    /// <summary>
    /// This list and m_task_items hold the same UITaskItem objects. The list keeps creation order
    /// for loops and the dictionary is keyed by TaskData.ID. CreateTaskItem adds to both and
    /// ClearTaskItems empties both, so they must always change together.
    /// </summary>
    private BetterList<UITaskItem> m_task_item_list = new BetterList<UITaskItem>();
    private Dictionary<int, UITaskItem> m_task_items = new Dictionary<int, UITaskItem>();

    private BetterList<GameObject> m_cur_rootbox_obj_list = new BetterList<GameObject>();

    /// <summary>
    /// Boat route root items, keyed by the island task's proto ID. UpdateRootsByTask fills an entry
    /// once and later reuses it.
    /// </summary>
    private Dictionary<int, List<UIBoatRootItem>> m_boatroot_item_db = new Dictionary<int, List<UIBoatRootItem>>();
    /// <summary>
    /// Reward box items, keyed by the task instance ID rather than the proto ID. Each call to
    /// UpdateBoxInstsByTask clears and rebuilds the entry.
    /// </summary>
    private Dictionary<int, List<UIRootBoxItem>> m_box_item_db = new Dictionary<int, List<UIRootBoxItem>>();
    /// <summary>
    /// Island items, keyed by IslandInst.ProtoID. Callers pass the island task's ID as that key, as
    /// GetIslandItemByPosition and UpdateIslandsByTask do.
    /// </summary>
    private Dictionary<int, List<UIIslandItem>> m_island_item_db = new Dictionary<int, List<UIIslandItem>>();

    private TribeInst m_my_tribe_inst = null;
    /// <summary>
    /// Looked up lazily on first read and then cached for the life of the board, so a later change
    /// to AccountInfo.TribeInstID is not seen here.
    /// </summary>
    public TribeInst MyTribe
    {
        get
        {
            if (m_my_tribe_inst == null)
            {
                m_my_tribe_inst = TribeInfo.Instance.GetTribeInst(AccountInfo.TribeInstID);
            }
            return m_my_tribe_inst;
        }
    }

    private UIBoat m_cur_boat = null;
    /// <summary>
    /// Null until ShowBoat first creates the boat from PrefabBoat. The same boat object is then
    /// reused for each task instance shown in boat mode.
    /// </summary>
    public UIBoat CurBoat
    {
        get
        {
            return m_cur_boat;
        }
    }

    /// <summary>
    /// The task the pointer effect marks, and the default camera target of ShowTaskList.
    /// InitialTaskList sets it only while it is still 0, to the first unfinished chapter 1
    /// ChildTribe or Battle task whose parent allows it.
    /// </summary>
    private int m_cur_task_id = 0;
    private GameObject m_home_tribe_obj = null;

    /// <summary>
    /// The spin tween on the boat button. It also acts as the lock against repeated forward clicks:
    /// OnClickBoatForward sets m_is_boat_forwarding only when this tween exists, and the tween's
    /// finish clears it.
    /// </summary>
    private TweenRotation m_btn_boat_rotation = null;

    /// <summary>
    /// Map-space size of the screen at the smallest zoom. UpdateMapBoard fills it and uses it so
    /// the revealed region is never smaller than the screen can show.
    /// </summary>
    private int m_min_window_width = 0;
    private int m_min_window_height = 0;

    /// <summary>
    /// Full map size in pixels, rounded up from the controller's half size. For example, a half
    /// size of 1023.5 gives 2047. InitialFog passes these to the fog board's block layout.
    /// </summary>
    private int m_map_width;
    private int m_map_height;
    
    private UIFogBoard m_fog_board = null;

    /// <summary>
    /// Bounding box, in fog block indices, of every block marked cleared. Top is the largest y and
    /// bottom the smallest. InitialFog starts the box inverted, so the first cleared block sets all
    /// four edges.
    /// </summary>
    private int m_index_top;
    private int m_index_bottom;
    private int m_index_left;
    private int m_index_right;
    /// <summary>
    /// One entry per fog block: 1 means revealed and 0 means covered. It is sized one larger than
    /// the block counts on each axis. UpdateMapFogs draws from it, and CanNotPKTribe replays it to
    /// reveal the map again.
    /// </summary>
    private int[, ] m_fog_clear_list;

    /// <summary>
    /// Proto ID of the island task shown in boat mode. ShowBoatMode keeps the previous value when
    /// it is given 0, so returning to boat mode resumes the last island.
    /// </summary>
    private int m_cur_island_task_id;

    /// <summary>
    /// One pointer effect for the whole board. ShowTaskList creates it under the current task item,
    /// or moves the existing one to that item.
    /// </summary>
    private EffectBase m_point_task_effect = null;

    private BetterList<UITaskWarriorIcon> m_warrior_icon_list = new BetterList<UITaskWarriorIcon>();
    public BetterList<UITaskWarriorIcon> WarriorIconList
    {
        get
        {
            return m_warrior_icon_list;
        }
    }

    /// <summary>
    /// Number of child tribes whose Power is below CommonManager's NoTribePower.
    /// UpdateWarriorPowerStatus recounts it from scratch.
    /// </summary>
    private int m_nopower_count = 0;
    public int NoPowerCount
    {
        get
        {
            return m_nopower_count;
        }
    }

    /// <summary>
    /// False means the next InitialFog must rebuild the fog blocks and the cleared-block grid.
    /// Create and OnFogChanged clear it.
    /// </summary>
    private bool m_fog_initialized = false;
    /// <summary>
    /// Makes InitialTaskList push the cleared-block bounds to the fog board only once after each
    /// fog rebuild, instead of on every task list refresh.
    /// </summary>
    private bool m_fog_updated = false;

    /// <summary>
    /// The fog, task and tribe events are static, so every handler added here must be removed in
    /// OnDestroy. Otherwise a destroyed board would still receive them.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        m_tribe_obj_list = new BetterList<GameObject>();

        UIFogBoard.OnFogFilled += OnFogChanged;
        UIFogBoard.OnFogCleared += OnFogChanged;

        TaskInst.OnTaskInstRootGenerated += OnTaskInstRootGenerated;
        TribeInst.OnTribeInstPowerUpdated += OnTribeInstPowerUpdated;

        // Network replies are wired only when a dispatcher exists. The offline paths in this class
        // call TaskInfo or TaskInst directly, so they do not depend on these handlers.
        if (NetworkDispatcher.Instance != null)
        {
            NetworkDispatcher.Instance.OnStartBoatModeData += OnStartBoatModeData;
            NetworkDispatcher.Instance.OnGetIslandsByTribeData += OnGetIslandsByTribeData;
            NetworkDispatcher.Instance.OnAddNewTribeData += OnAddNewTribeData;
            NetworkDispatcher.Instance.OnGetTaskInstData += OnGetTaskInstData;
            NetworkDispatcher.Instance.OnFinshTaskInstData += OnFinshTaskInstData;
            NetworkDispatcher.Instance.OnCheckTribePKValiabelData += OnCheckTribePKValiabelData;
            NetworkDispatcher.Instance.OnResetTaskInstBoatCountData += OnResetTaskInstBoatCountData;
        }

        if (UIBtnBoat != null)
        {
            // The boat button is expected to carry a TweenRotation. It is disabled here so it
            // stays still until OnClickBoatForward resets and plays it.
            m_btn_boat_rotation = UIBtnBoat.gameObject.GetComponent<TweenRotation>();
            m_btn_boat_rotation.enabled = false;
        }
    }

    /// <summary>
    /// Mirrors Awake handler for handler. Keep the two in step whenever a subscription is added.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        UIFogBoard.OnFogFilled -= OnFogChanged;
        UIFogBoard.OnFogCleared -= OnFogChanged;

        TaskInst.OnTaskInstRootGenerated -= OnTaskInstRootGenerated;
        TribeInst.OnTribeInstPowerUpdated -= OnTribeInstPowerUpdated;

        if (NetworkDispatcher.Instance != null)
        {
            NetworkDispatcher.Instance.OnStartBoatModeData -= OnStartBoatModeData;
            NetworkDispatcher.Instance.OnGetIslandsByTribeData -= OnGetIslandsByTribeData;
            NetworkDispatcher.Instance.OnAddNewTribeData -= OnAddNewTribeData;
            NetworkDispatcher.Instance.OnGetTaskInstData -= OnGetTaskInstData;
            NetworkDispatcher.Instance.OnFinshTaskInstData -= OnFinshTaskInstData;
            NetworkDispatcher.Instance.OnCheckTribePKValiabelData -= OnCheckTribePKValiabelData;
            NetworkDispatcher.Instance.OnResetTaskInstBoatCountData -= OnResetTaskInstBoatCountData;
        }
    }
    
    /// <summary>
    /// Hides the board but destroys none of its items. Showing the world background again here
    /// undoes the SetBackgroundActive(false) call in RefreshMap.
    /// </summary>
    public override void CloseUI()
    {
        if (m_is_opened)
        {
            Common.Instance.CloseUIPointer();
            
            SetBackgroundActive(true);
            SetUIVisible(false);
            
            if (OnTaskBoardClosed != null)
            {
                OnTaskBoardClosed(this);
            }

            Common.Instance.CurGameState = Common.GameState.Home;
        }
    }

    /// <summary>
    /// Starts true, matching the world's visible state, so the first SetBackgroundActive(false)
    /// really hides the world roots and is not skipped as unchanged.
    /// </summary>
    private bool m_background_active = true;
    /// <summary>
    /// The map size must be computed before RefreshMap, because InitialFog lays out its blocks from
    /// it. Resetting m_fog_initialized forces a full fog rebuild whenever cover_fog is true.
    /// </summary>
    public void Create(MapType map_type, int task_id, bool cover_fog)
    {
        this.Create(null);

        m_map_width = Mathf.CeilToInt(DragMapControler.PicSizeHalf.x * 2);
        m_map_height = Mathf.CeilToInt(DragMapControler.PicSizeHalf.y * 2);

        m_fog_initialized = false;

        RefreshMap(map_type, task_id, cover_fog);
    }

    /// <summary>
    /// Only raises OnUIBehavierOpened with this board. All real setup happens in Create and
    /// RefreshMap.
    /// </summary>
    protected override void Start()
    {
        if (OnUIBehavierOpened != null)
        {
            OnUIBehavierOpened(this);
        }
    }

    /// <summary>
    /// Order matters here. The state is set to Map, the fog is optionally rebuilt, the world
    /// background is hidden, and the existing task items are refreshed before the mode is chosen.
    /// The chosen mode then decides between boat view and task view, followed by warrior icons,
    /// highlight dialogs, message count and the opened event.
    /// </summary>
    public void RefreshMap(MapType map_type, int task_id, bool cover_fog)
    {
        Common.DebugLog(LogLevel.Log, "Start RefreshMap");

        this.Refresh();

        Common.Instance.CurGameState = Common.GameState.Map;

        // Without cover_fog the previous fog board and cleared-block grid are kept, so fog already
        // revealed in this session stays revealed.
        if (cover_fog)
        {
            InitialFog();
        }

        SetBackgroundActive(false);

        // False keeps existing task items and only adds missing ones or refreshes their status.
        // OnAddNewTribeData is the path that forces a full rebuild.
        InitialTaskList(false);
        bool is_target_island_task = false;
        // A pending island instance outside boat mode overrides task_id with that island instance
        // ID, and the camera is later moved to its island item. The argument map_type is used only
        // when no mode has been chosen yet.
        if (Common.Instance.CurIslandInstID > 0 && Common.Instance.CurMapType != MapType.Boat)
        {
            task_id = Common.Instance.CurIslandInstID;
            is_target_island_task = true;
        }
        else if (Common.Instance.CurMapType == MapType.None)
        {
            Common.Instance.CurMapType = map_type;
        }
        
        if (Common.Instance.CurMapType == MapType.Boat)
        {
            // In boat mode a pending island instance is turned into its ProtoID, which is the
            // island task's ID, and then cleared so the next refresh does not jump to it again.
            if (Common.Instance.CurIslandInstID > 0)
            {
                // For right behaved, task_id means island inst's ProtoID
                IslandInst island_inst = IslandInfo.Instance.GetIslandInst(Common.Instance.CurIslandInstID);
                task_id = island_inst.ProtoID;
                Common.Instance.CurIslandInstID = 0;
            }
            ShowBoatMode(task_id);
        }
        else
        {
            ShowTaskList(task_id);
        }

        // In this branch task_id holds an island instance ID, so it is looked up in IslandInfo
        // rather than treated as a task.
        if (is_target_island_task)
        {
            IslandInst island_inst = IslandInfo.Instance.GetIslandInst(task_id);
            if(island_inst != null)
            {
                UIIslandItem item = GetIslandItemByPosition(island_inst.ProtoID, island_inst.Position);
                if (item != null)
                {
                    // The 0.1 s delay lets the newly built items settle before the camera pans.
                    StartCoroutine(WaitToMoveCameraTo(0.1f, item.transform.localPosition));
                }
            }
        }

        UpdateWarriorList();

        // Waits one second before the first queued highlight dialog. Later dialogs in the chain
        // use a 0.5 s delay from OnHighlightDialogFinish.
        UpdateHighlightTaskDialogs(1);
        UpdateMessageNums();

        if (OnTaskBoardOpened != null)
        {
            OnTaskBoardOpened(this);
        }

        Common.DebugLog(LogLevel.Log, "Fin RefreshMap");
    }

    /// <summary>
    /// Shows on the message badge the count MyTribe reports for GetNewCombatCount(true).
    /// </summary>
    public void UpdateMessageNums()
    {
        if (UINumsMessage != null)
        {
            int new_combats = MyTribe.GetNewCombatCount(true);
            UINumsMessage.UpdateNums(new_combats);
        }
    }

    /// <summary>
    /// Rebuilds only when there is no fog board yet or the cache was invalidated. Otherwise the
    /// current board and its cleared-block grid are reused.
    /// </summary>
    private void InitialFog()
    {
        if (m_fog_board == null || !m_fog_initialized)
        {
            if (FogRoot != null)
            {
                m_fog_board = Common.Instance.ShowFogBoard(FogRoot, false);

                Common.DebugLog(LogLevel.Log, "Start InitialFog");
                
                m_fog_board.InitialBlocks(m_map_width, m_map_height);
                m_fog_board.ShowTips(false);
                
                m_fog_clear_list = new int[m_fog_board.BlockCountX + 1, m_fog_board.BlockCountY + 1];
                for (int x = 0; x < m_fog_board.BlockCountX + 1; x++)
                {
                    for (int y = 0; y < m_fog_board.BlockCountY + 1; y++)
                    {
                        m_fog_clear_list[x, y] = 0;
                    }
                }

                // The bounds start inverted: top at 0, bottom at the highest y, left at the
                // highest x and right at 0. Any cleared block then tightens them onto itself.
                m_index_top = 0;
                m_index_bottom = m_fog_board.BlockCountY;
                m_index_left = m_fog_board.BlockCountX;
                m_index_right = 0;
                
                m_fog_initialized = true;
                // The grid is fresh, so the next InitialTaskList must push its bounds to the fog
                // board once more.
                m_fog_updated = false;

                Common.DebugLog(LogLevel.Log, "Finish InitialFog");
            }
        }
    }

    /// <summary>
    /// Any fill or clear by the fog board makes the cached grid stale. Only a later InitialFog,
    /// which runs when RefreshMap is given cover_fog, rebuilds it.
    /// </summary>
    private void OnFogChanged()
    {
        if (m_fog_initialized && m_fog_board != null)
        {
            m_fog_initialized = false;
        }
    }

    /// <summary>
    /// Records the block under pos and its four neighbours as cleared, but only in the local grid.
    /// The fog visuals change only when UpdateMapBoard or the fog board's own clear runs. For
    /// example, block (5,3) also marks (4,3), (5,2), (6,3) and (5,4).
    /// </summary>
    private void ClearFogByPosition(Vector2 pos)
    {
        if (m_fog_board != null)
        {
            BlockPos fog_index = m_fog_board.GetBlockPosByPosition(pos);
            ClearFogIndex(fog_index.x, fog_index.y);
            // Clear other four fogs in order to clear the ones which are near the boarder
            if (fog_index.x - 1 >= 0)
                ClearFogIndex(fog_index.x - 1, fog_index.y);
            // Neighbours are added only when they fall inside the board. ClearFogIndex checks the
            // upper limits again on its own.
            if (fog_index.y - 1 >= 0)
                ClearFogIndex(fog_index.x, fog_index.y - 1);
            if (fog_index.x + 1 < m_fog_board.BlockCountX)
                ClearFogIndex(fog_index.x + 1, fog_index.y);
            if (fog_index.y + 1 < m_fog_board.BlockCountY)
                ClearFogIndex(fog_index.x , fog_index.y + 1);
        }
    }
    
    /// <summary>
    /// Records the cleared blocks and removes the fog at once on the board. ShowIslandItem uses it
    /// so each island appears immediately.
    /// </summary>
    public void ImmediatelyClearFog(Vector2 pos)
    {
        this.ClearFogByPosition(pos);
        if (m_fog_board != null)
            m_fog_board.ClearFogByPosition(pos);
    }

    /// <summary>
    /// Indices at or past the block counts are ignored. Only the first clearing of a block grows
    /// the bounds, so clearing the same block twice changes nothing.
    /// </summary>
    private void ClearFogIndex(int idx_x, int idx_y)
    {
        if (idx_x < m_fog_board.BlockCountX && idx_y < m_fog_board.BlockCountY)
        {
            if (m_fog_clear_list[idx_x, idx_y] == 0)
            {
                m_fog_clear_list[idx_x, idx_y] = 1;

                if (idx_x > m_index_right)
                    m_index_right = idx_x;
                if (idx_x < m_index_left)
                    m_index_left = idx_x;
                if (idx_y > m_index_top)
                    m_index_top = idx_y;
                if (idx_y < m_index_bottom)
                    m_index_bottom = idx_y;
            }
        }
    }

    /// <summary>
    /// Turns the cleared bounds into the revealed window and the drag limits. The bounds get a
    /// margin of 2 blocks on the left, 4 on the right and 2 above and below. The window is then
    /// widened evenly to at least the screen size at the smallest zoom.
    /// </summary>
    private void UpdateMapBoard()
    {
        if (m_fog_board != null)
        {
            m_min_window_width = Mathf.CeilToInt(DragMapControler.halfScreenSize.x * 2 / DragMapControler.MinScale);
            m_min_window_height = Mathf.CeilToInt(DragMapControler.halfScreenSize.y * 2 / DragMapControler.MinScale);
            int left = m_index_left - 2;
            int right = m_index_right + 4;
            int top = m_index_top + 2;
            int bottom = m_index_bottom - 2;
            
            // Example: FogSize 100, cleared x from 10 to 12, minimum width 1200. The margins give
            // left 8 and right 16, or 800 wide. The shortfall of 400 gives ceil(400/100/2) = 2
            // blocks on each side, so left is 6 and right is 18, exactly 1200.
            int left_exceed = m_min_window_width - (right - left) * m_fog_board.FogSize;
            if (left_exceed > 0)
            {
                int dense = Mathf.CeilToInt((float)left_exceed / m_fog_board.FogSize / 2);
                left = left - dense;
                right = right + dense;
                left_exceed = 0;
            }
            else
            {
                left_exceed = -left_exceed;
            }
            
            // The same widening as above applied to the vertical axis. Top grows upward and bottom
            // downward by the same number of blocks.
            int top_exceed = m_min_window_height - (top - bottom) * m_fog_board.FogSize;
            if (top_exceed > 0)
            {
                int dense = Mathf.CeilToInt((float)top_exceed / m_fog_board.FogSize / 2);
                bottom = bottom - dense;
                top = top + dense;
                top_exceed = 0;
            }
            else
            {
                top_exceed = -top_exceed;
            }
            
            m_fog_board.UpdateMapFogs(m_fog_clear_list, left, right, top, bottom);
            
            // Converts block indices to map coordinates centred on the middle of the map, using
            // integer division of the block count. For example, with 40 blocks across and FogSize
            // 100, left index 6 gives (6 - 20) * 100 = -1400.
            int list_pos_left = (left - m_fog_board.BlockCountX / 2) * m_fog_board.FogSize;
            int list_pos_right = (right - m_fog_board.BlockCountX / 2) * m_fog_board.FogSize;
            int list_pos_top = (top - m_fog_board.BlockCountY / 2) * m_fog_board.FogSize;
            int list_pos_bottom = (bottom - m_fog_board.BlockCountY / 2) * m_fog_board.FogSize;
            
            if (DragMapControler != null)
            {
                DragMapControler.UpdateRectBorders(list_pos_left, list_pos_right, list_pos_top , list_pos_bottom);
            }
        }
    }
    
    /// <summary>
    /// Finds the block at the camera centre; the map transform moves opposite to the camera, hence
    /// the negation. It then spans half the screen on each side at the current zoom, rounded up to
    /// whole blocks. For example, half width 640 at scale 0.8 with FogSize 100 gives ceil(8.0) = 8
    /// blocks each side. Callers run it just before AnimatedFillWindow.
    /// </summary>
    private void UpdateCurrentBorderIndex()
    {
        if (m_fog_board != null)
        {
            BlockPos index = m_fog_board.GetBlockPosByPosition(-this.DragMapControler.cachedTransform.localPosition);
            
            int posx_CurScreenSize = Mathf.CeilToInt(DragMapControler.halfScreenSize.x / DragMapControler.CurScale / m_fog_board.FogSize);
            int posy_CurScreenSize = Mathf.CeilToInt(DragMapControler.halfScreenSize.y / DragMapControler.CurScale / m_fog_board.FogSize);
            m_fog_board.SetBorderIndex(index.x - posx_CurScreenSize, index.x + posx_CurScreenSize, 
                index.y + posy_CurScreenSize, index.y - posy_CurScreenSize);
        }
    }

    /// <summary>
    /// Pops one ID from the shared NewEliteTaskIDList each call and does nothing while a god dialog
    /// is open. IDs with no auto dialog are skipped by recursing straight to the next one. An ID
    /// missing from TaskDB is dropped and the chain stops until the next call.
    /// </summary>
    private void UpdateHighlightTaskDialogs(float delay)
    {
        if (Common.Instance.CurGodDialog != null)
        {
            return;
        }

        if (Common.Instance.NewEliteTaskIDList != null && Common.Instance.NewEliteTaskIDList.size > 0)
        {
            int task_id = Common.Instance.NewEliteTaskIDList[0];
            Common.Instance.NewEliteTaskIDList.RemoveAt(0);
            if (LocalDataManager.Instance.DataBank.TaskDB.ContainsKey(task_id))
            {
                TaskData task_data = LocalDataManager.Instance.DataBank.TaskDB[task_id];
                if (task_data.AutoDialogID > 0)
                {
                    // The chain goes on from the dialog's finish callback,
                    // OnHighlightDialogFinish, so dialogs play one after another and never
                    // overlap.
                    StartCoroutine(WaitToShowHighlightDialog(task_data, delay));
                }
                else
                {
                    UpdateHighlightTaskDialogs(delay);
                }
            }
        }
    }

    /// <summary>
    /// An elite task has no marker of its own. The camera instead goes to the Empty-type task item
    /// whose instance names this elite task as its CurEnermyTribeID.
    /// </summary>
    private IEnumerator WaitToShowHighlightDialog(TaskData task_data, float delay)
    {
        yield return new WaitForSeconds(delay);

        if (task_data.AutoDialogID > 0)
        {
            UIGodDialog dlg = Common.Instance.ShowGodDialog(task_data.AutoDialogID);
            dlg.OnDialogFinish = OnHighlightDialogFinish;

            UITaskItem item = null;
            if (task_data.MyTaskType == TaskType.Elite)
            {
                item = FindTaskItemByEnermyID(TaskType.Empty, task_data.ID);
            }
            else
            {
                item = FindTaskItem(task_data.ID);
            }
            if (item != null)
            {
                MoveCameraTo(item.transform.localPosition);
            }
        }
    }

    private void OnHighlightDialogFinish()
    {
        UpdateHighlightTaskDialogs(0.5f);
    }

    /// <summary>
    /// Returns a copy of the box items for a task instance ID, or null when that instance has none.
    /// </summary>
    public UIRootBoxItem[] GetBoxItems(int task_inst_id)
    {
        if (m_box_item_db.ContainsKey(task_inst_id))
        {
            return m_box_item_db[task_inst_id].ToArray();
        }
        return null;
    }

    private void AddBoxItem(int task_inst_id, UIRootBoxItem item)
    {
        if (!m_box_item_db.ContainsKey(task_inst_id))
        {
            m_box_item_db.Add(task_inst_id, new List<UIRootBoxItem>());
        }
        m_box_item_db[task_inst_id].Add(item);
    }

    /// <summary>
    /// Each box is torn down through its own DestroyUI, and the key is removed, so GetBoxItems then
    /// returns null.
    /// </summary>
    private void ClearBoxItems(int task_inst_id)
    {
        if (m_box_item_db.ContainsKey(task_inst_id))
        {
            List<UIRootBoxItem> item_list = m_box_item_db[task_inst_id];
            for (int i = 0; i < item_list.Count; i++)
            {
                if (item_list[i] != null)
                {
                    item_list[i].DestroyUI();
                }
            }

            item_list.Clear();
            m_box_item_db.Remove(task_inst_id);
        }
    }

    private void CleatRootItems(int task_id)
    {
        if (m_boatroot_item_db.ContainsKey(task_id))
        {
            List<UIBoatRootItem> item_list = m_boatroot_item_db[task_id];
            for (int i = 0; i < item_list.Count; i++)
            {
                if (item_list[i] != null)
                {
                    GameObject.Destroy(item_list[i].gameObject);
                }
            }

            item_list.Clear();
            m_boatroot_item_db.Remove(task_id);
        }
    }

    /// <summary>
    /// Returns a copy of the island items under that key, or null when none have been built.
    /// </summary>
    public UIIslandItem[] GetIslandItems(int task_id)
    {
        if (m_island_item_db.ContainsKey(task_id))
        {
            return m_island_item_db[task_id].ToArray();
        }
        return null;
    }

    /// <summary>
    /// A linear search that returns the first island item whose instance Position matches, or null.
    /// </summary>
    public UIIslandItem GetIslandItemByPosition(int task_id, int position)
    {
        if (m_island_item_db.ContainsKey(task_id))
        {
            List<UIIslandItem> item_list = m_island_item_db[task_id];
            for (int i = 0; i < item_list.Count; i++)
            {
                if (item_list[i].MyInst.Position == position)
                {
                    return item_list[i];
                }
            }
        }
        return null;
    }
    
    private void AddIslandItem(int task_id, UIIslandItem item)
    {
        if (!m_island_item_db.ContainsKey(task_id))
        {
            m_island_item_db.Add(task_id, new List<UIIslandItem>());
        }
        m_island_item_db[task_id].Add(item);
    }

    /// <summary>
    /// Destroys every island GameObject under the key and removes the key. UpdateIslandsByTask
    /// calls it before every rebuild.
    /// </summary>
    private void ClearIslandItems(int task_id )
    {
        if (m_island_item_db.ContainsKey(task_id))
        {
            List<UIIslandItem> item_list = m_island_item_db[task_id];
            if (item_list.Count > 0)
            {
                for (int i = 0; i < item_list.Count; i++)
                {
                    if (item_list[i] != null)
                    {
                        GameObject.Destroy(item_list[i].gameObject);
                    }
                }
            }

            m_island_item_db[task_id].Clear();
            m_island_item_db.Remove(task_id);
        }
    }

    /// <summary>
    /// Switches the controls to boat mode and hides the task items without destroying them. It then
    /// builds the route roots for the island task and starts boat mode on the server, or locally
    /// when offline.
    /// </summary>
    public void ShowBoatMode(int target_task_id)
    {
        if (UIBtnBack != null)
        {
            UIBtnBack.gameObject.SetActive(false);
        }

        if (BoatButtonRoot != null)
        {
            BoatButtonRoot.SetActive(true);
        }

        if (UIBtnReturnTaskMode != null)
        {
            UIBtnReturnTaskMode.gameObject.SetActive(true);
        }

        if (TweenAlphaBoatBG != null)
        {
            TweenAlphaBoatBG.ResetToBeginning();
            TweenAlphaBoatBG.PlayForward();
        }

        HideTaskList();
        Common.Instance.CurMapType = MapType.Boat;
        
        // Releases the forward-click lock in case a previous spin was cut short by a mode change.
        m_is_boat_forwarding = false;

        if (target_task_id > 0)
        {
            m_cur_island_task_id = target_task_id; 
        }

        // With no instance for the island task, only the UI switch and zoom happen and no boat or
        // boxes are shown.
        TaskInst task_inst = this.MyTribe.FindTaskInstByProtoID(m_cur_island_task_id);

        if (task_inst != null)
        {
            UpdateRootsByTask(task_inst);

            // Online, the boxes and boat appear later. The server reply reaches
            // OnStartBoatModeData, which requests the task instance, and OnGetTaskInstData then
            // builds them.
            if (AccountInfo.WorkingOnNetwork)
            {
                NetworkDispatcher.Instance.SubmitStartTaskInstBoatMode(task_inst.ID);
            }
            else
            {
                if (task_inst.StartBoatMode())
                {
                    UpdateBoxInstsByTask(task_inst, task_inst.BoxInstList.ToArray());
                    ShowBoat(task_inst);
                }
            }
        }

        // Change scale
        if (DragMapControler != null)
        {
            DragMapControler.ScaleMap(1, 1);
        }

        if (OnTaskBoardChangeMode != null)
        {
            OnTaskBoardChangeMode(this, true);
        }
    }

    /// <summary>
    /// Re-applies the cleared-block bounds to the fog board and the drag limits, for example after
    /// the boat has revealed more of the route.
    /// </summary>
    public void DoBoatGoForward()
    {
        this.UpdateMapBoard();
    }

    /// <summary>
    /// A fetched instance for the island task shown in boat mode rebuilds its boxes, requests its
    /// child tasks and updates the boat. Any other instance creates or refreshes its task marker,
    /// and for an island task its parent's marker first.
    /// </summary>
    private void OnGetTaskInstData(TaskInst task_inst )
    {
        if (Common.Instance.CurMapType == MapType.Boat && task_inst.ProtoID == m_cur_island_task_id)
        {
            UpdateBoxInstsByTask(task_inst, task_inst.BoxInstList.ToArray());
            RefreshInstDataByParent(task_inst.ProtoID);

            ShowBoat(task_inst);
        }
        else
        {
            if (task_inst.MyData.MyTaskType == TaskType.Island)
            {
                CreateTaskItem(LocalDataManager.Instance.DataBank.TaskDB[task_inst.MyData.ParentID]);
            }
            CreateTaskItem(task_inst.MyData);
        }
    }

    /// <summary>
    /// Ignored in boat mode. Otherwise it requests fresh copies of every child task of that
    /// instance's task.
    /// </summary>
    private void OnResetTaskInstBoatCountData(int task_inst_id)
    {
        if (Common.Instance.CurMapType != MapType.Boat)
        {
            TaskInst task_inst = TaskInfo.Instance.GetTaskInst(task_inst_id);
            if (task_inst != null)
            {
                RefreshInstDataByParent(task_inst.ProtoID);
            }
        }
    }

    /// <summary>
    /// Walks the task tree depth first from parentid. It sends one network fetch for each
    /// descendant task the tribe already has an instance of, and descends only through those tasks.
    /// It ends because each level follows GetTasksByParent links downward, so the task data must
    /// not link a task back to an ancestor.
    /// </summary>
    private void RefreshInstDataByParent(int parentid)
    {
        TaskData[] task_array = LocalDataManager.Instance.DataBank.GetTasksByParent(parentid);
        if (task_array != null && task_array.Length > 0)
        {
            for (int i = 0; i < task_array.Length; i++)
            {
                TaskInst task_inst = MyTribe.FindTaskInstByProtoID(task_array[i].ID);
                if (task_inst != null)
                {
                    NetworkDispatcher.Instance.SubmitGetTaskInstByID(task_inst.ID);
                    RefreshInstDataByParent(task_inst.ProtoID);
                }
            }
        }
    }

    /// <summary>
    /// Root prefabs are named by task ID and route position. For example, task 12 at position 3
    /// loads "PrefabUIBoat12_3". The result is null when no such resource exists.
    /// </summary>
    public GameObject GetPrefabRootItem(int task_id, int pos)
    {
        string prefab_name = "PrefabUIBoat" + task_id.ToString() + "_" + pos.ToString();
        GameObject prefab_obj = (GameObject)ResourceManager.Instance.Load(ResourceManager.ResourceType.Root, prefab_name);
        return prefab_obj;
    }
    
    /// <summary>
    /// Same naming for islands: task 12 at position 3 loads "PrefabUIIsland12_3".
    /// </summary>
    public GameObject GetPrefabIslandItem(int task_id, int pos)
    {
        string prefab_name = "PrefabUIIsland" + task_id.ToString() + "_" + pos.ToString();
        GameObject prefab_obj = (GameObject)ResourceManager.Instance.Load(ResourceManager.ResourceType.Root, prefab_name);
        return prefab_obj;
    }

    /// <summary>
    /// On success online, it fetches the started instance and every instance
    /// CheckIslandBossFinished collects for that task. On failure it falls back to the task view.
    /// </summary>
    private void OnStartBoatModeData(int task_inst_id, bool is_succeed)
    {
        if (is_succeed)
        {
            if (AccountInfo.WorkingOnNetwork)
            {
                NetworkDispatcher.Instance.SubmitGetTaskInstByID(task_inst_id);
                TaskInst task_inst = TaskInfo.Instance.GetTaskInst(task_inst_id);
                if (task_inst != null)
                {
                    List<TaskInst> task_inst_list = new List<TaskInst>();
                    task_inst.CheckIslandBossFinished(task_inst.ProtoID, ref task_inst_list);
                    for (int i = 0; i < task_inst_list.Count; i++)
                    {
                        NetworkDispatcher.Instance.SubmitGetTaskInstByID(task_inst_list[i].ID);
                    }
                }
            }
        }
        else
        {
            ShowTaskList(0);
        }
    }

    /// <summary>
    /// Rebuilds from scratch: old boxes for this instance are destroyed, then one UIRootBoxItem is
    /// made per BoxInst in array order.
    /// </summary>
    private void UpdateBoxInstsByTask(TaskInst task_inst, BoxInst[] boxinsts)
    {
        ClearBoxItems(task_inst.ID);

        for (int i = 0; i < boxinsts.Length; i++)
        {
            BoxInst box_inst = boxinsts[i];
            GameObject prefab_obj = PrefabBoxItem;
            if (prefab_obj != null)
            {
                GameObject item_obj = Common.CreateObject(prefab_obj, this.TaskRoot);
                UIRootBoxItem item = item_obj.GetComponent<UIRootBoxItem>();
                
                item.Create(this, task_inst, box_inst);
                
                AddBoxItem(task_inst.ID, item);
            }
        }
    }

    /// <summary>
    /// Creates the boat once and rebinds it to each new task instance. The camera pan is skipped
    /// while the board's GameObject is inactive, because a coroutine cannot be started on an
    /// inactive object.
    /// </summary>
    private void ShowBoat(TaskInst task_inst)
    {
        if (PrefabBoat != null && m_cur_boat == null)
        {
            GameObject obj = Common.CreateObject(PrefabBoat, this.TaskRoot);
            m_cur_boat = obj.GetComponent<UIBoat>();
        }
        
        m_cur_boat.Create(this, task_inst);

        if (CurBoat != null && this.gameObject.activeSelf)
        {
            StartCoroutine(WaitToMoveCameraTo(0.1f, CurBoat.transform.localPosition ));
        }
    }

    /// <summary>
    /// Route roots are created only the first time for a task, at positions 0 to RootStep;
    /// positions without a prefab are skipped. The ProtoID must exist in TaskDB, or the dictionary
    /// lookup throws.
    /// </summary>
    private void UpdateRootsByTask(TaskInst task_inst)
    {
        if (task_inst == null)
            return;

        TaskData taskdata = LocalDataManager.Instance.DataBank.TaskDB[task_inst.ProtoID];
        if (!m_boatroot_item_db.ContainsKey(taskdata.ID))
        {
            m_boatroot_item_db.Add(taskdata.ID, new List<UIBoatRootItem>());
            for (int i = 0; i < taskdata.RootStep + 1; i++)
            {
                GameObject prefab_obj = GetPrefabRootItem(taskdata.ID, i);
                if (prefab_obj != null)
                {
                    GameObject item_obj = Common.CreateObject(prefab_obj, this.TaskRoot);
                    UIBoatRootItem roots_item = item_obj.GetComponent<UIBoatRootItem>();
                    roots_item.Create(this, task_inst, i);

                    m_boatroot_item_db[taskdata.ID].Add(roots_item);
                }
            }
        }
        
        List<UIBoatRootItem> item_list = m_boatroot_item_db[taskdata.ID];
        for (int i = 0; i < item_list.Count; i++)
        {
            UIBoatRootItem item = item_list[i];
            // A finished task (FinishStars above 0) reveals fog at every root. Otherwise only
            // roots up to CurRootSpot are revealed; for example, CurRootSpot 2 reveals the first
            // three roots in the list.
            if (task_inst.FinishStars > 0 || task_inst.CurRootSpot >= i)
                ClearFogByPosition(item.transform.localPosition);
        }
    }

    /// <summary>
    /// Island lists for tasks the tribe has no instance of are ignored.
    /// </summary>
    private void OnGetIslandsByTribeData(int tribe_inst_id, int task_id, IslandInst[] islands)
    {
        TaskInst task_inst = MyTribe.FindTaskInstByProtoID(task_id);
        if (task_inst != null)
        {
            UpdateIslandsByTask(task_id, islands);
        }
    }
    
    private void UpdateIslandsByTask(int task_id, IslandInst[] islands)
    {
        ClearIslandItems(task_id);

        for (int i = 0; i < islands.Length; i++)
        {
            IslandInst island = islands[i];
            ShowIslandItem(island, false);
        }
    }

    /// <summary>
    /// With check_old, the island item already shown at the same position is destroyed before the
    /// replacement is built.
    /// </summary>
    public void ShowIslandItem(IslandInst island, bool check_old)
    {
        if (check_old)
        {
            UIIslandItem old_item = GetIslandItemByPosition(island.ProtoID, island.Position);
            if (old_item != null)
            {
                GameObject.Destroy(old_item.gameObject);
            }
        }
        
        GameObject prefab_obj = GetPrefabIslandItem(island.ProtoID, island.Position);
        if (prefab_obj != null)
        {
            GameObject item_obj = Common.CreateObject(prefab_obj, this.TaskRoot);
            UIIslandItem item = item_obj.GetComponent<UIIslandItem>();
            item.Create(this, island);
            ImmediatelyClearFog(item.transform.localPosition);
            AddIslandItem(island.ProtoID, item);
        }
    }

    /// <summary>
    /// Called with the task instance, whose instance ID keys the box items.
    /// </summary>
    private void OnTaskInstRootGenerated(TaskInst task_inst)
    {
        ClearBoxItems(task_inst.ID);
    }

    private int CompareIslandByPosition(IslandInst inst0, IslandInst inst1)
    {
        return inst0.Position.CompareTo(inst1.Position);
    }
    
    public UIBoatRootItem FindBoatRootByPosition(int task_id, int position)
    {
        UIBoatRootItem root_item = null;
        if (m_boatroot_item_db.ContainsKey(task_id))
        {
            List<UIBoatRootItem> item_list = m_boatroot_item_db[task_id];
            for (int i = 0; i < item_list.Count; i++)
            {
                if (item_list[i].Position == position)
                {
                    root_item = item_list[i];
                    break;
                }
            }
        }
        return root_item;
    }

    public void OnClickMessage()
    {
        if (HomeManager.Instance != null)
        {
            UIManager.Instance.ShowMessageList();
        }
    }

    public void OnClickReturnTaskMode()
    {
        ShowTaskList(0);
    }
    
    /// <summary>
    /// Rebuilds the warrior strip. There is one icon per ChildTribe task, in data order, bound to
    /// the tribe instance when the player has one and otherwise to the tribe's data. Icons are
    /// placed 105 units apart: for example, three tribes sit at x 0, 105 and 210, and the hero slot
    /// at 315.
    /// </summary>
    private void UpdateWarriorList()
    {
        for (int i = 0; i < m_warrior_icon_list.size; i++)
        {
            GameObject.Destroy(m_warrior_icon_list[i].gameObject);
        }
        
        m_warrior_icon_list.Clear();
        
        List<TaskData> data_list = LocalDataManager.Instance.DataBank.GetTasksByType(TaskType.ChildTribe, false);
        for (int i = 0; i < data_list.Count; i++)
        {
            TaskData task_data = data_list[i];
            GameObject icon_obj = Common.CreateObject(PrefabWarriorIcon, WarriorRoot );
            UITaskWarriorIcon icon = icon_obj.GetComponent<UITaskWarriorIcon>();
            TribeData tribe_data = LocalDataManager.Instance.DataBank.TribeDB[task_data.BindTribeID];
            TribeInst tribe_inst = MyTribe.FindChildTribeInstByProtoID(tribe_data.ID);
            if (tribe_inst != null)
                icon.Create(this, tribe_inst);
            else
                icon.Create(this, tribe_data, task_data);

            icon_obj.transform.localPosition = new Vector3(m_warrior_icon_list.size * 105.0f, 0, 0);
            m_warrior_icon_list.Add(icon);
        }

        AvatarInst my_hero = MyTribe.GetPoweredAvatarInst();
        if (my_hero != null)
        {
            GameObject icon_obj = Common.CreateObject(PrefabWarriorIcon, WarriorRoot);
            UITaskWarriorIcon icon = icon_obj.GetComponent<UITaskWarriorIcon>();
            icon.Create(this, my_hero);
            icon_obj.transform.localPosition = new Vector3(m_warrior_icon_list.size * 105.0f, 0.0f, 0.0f);
            m_warrior_icon_list.Add(icon);
        }
        else if (PrefabWarriorIconEmpty != null)
        {
            GameObject icon_obj = Common.CreateObject(PrefabWarriorIconEmpty, WarriorRoot);
            UITaskWarriorIcon icon = icon_obj.GetComponent<UITaskWarriorIcon>();
            icon_obj.transform.localPosition = new Vector3(m_warrior_icon_list.size * 105.0f, 0.0f, 0.0f);
            m_warrior_icon_list.Add(icon);

            BuildingInst[] inst_array = this.MyTribe.FindBuildingInstsByProtoID(CommonManager.Instance.BossIdolProtoID);
            if (inst_array == null || inst_array.Length == 0)
            {
                if (icon.UISpriteIcon != null)
                    icon.UISpriteIcon.spriteName = "Lock";
            }
        }

        UpdateWarriorPowerStatus();
    }

    /// <summary>
    /// Counts only child tribe instances, not the hero, so NoPowerCount can differ from the number
    /// of icons drawn.
    /// </summary>
    private void UpdateWarriorPowerStatus()
    {
        m_nopower_count = 0;
        for (int i = 0; i < MyTribe.ChildTribeInstList.Count; i++)
        {
            TribeInst tribe_inst = MyTribe.ChildTribeInstList[i];
            if (tribe_inst.Power < CommonManager.Instance.NoTribePower)
            {
                m_nopower_count++;
            }
        }
    }

    /// <summary>
    /// Opens the info panel of the first child tribe icon below the power threshold. The loop stops
    /// at that icon even when it has no click button.
    /// </summary>
    public void PointNoPowerWarriorIcon()
    {
        for (int i = 0; i < m_warrior_icon_list.size; i++)
        {
            UITaskWarriorIcon icon = m_warrior_icon_list[i];
            if (icon != null && icon.MyTribeInst != null)
            {
                if (icon.MyTribeInst.Power < CommonManager.Instance.NoTribePower)
                {
                    if(icon.UIBtnClick != null)
                        icon.OnClickShowInfo();
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Only power changes of the player's own child tribes trigger a recount.
    /// </summary>
    private void OnTribeInstPowerUpdated(TribeInst inst, int nums)
    {
        if (inst.ParentID == MyTribe.ID)
        {
            UpdateWarriorPowerStatus();
        }
    }
    
    /// <summary>
    /// Returns the matching task item even when no camera controller exists to pan to it, or null
    /// when no item has that ID.
    /// </summary>
    public UITaskItem MoveCameraToTask(int task_id)
    {
        UITaskItem fit_item = FindTaskItem(task_id);
        if (DragMapControler != null && fit_item != null)
        {
            StartCoroutine(WaitToMoveCameraTo(0.1f, fit_item.transform.localPosition));
        }
        return fit_item;
    }

    public void MoveCameraTo(Vector2 pos)
    {
        if (DragMapControler != null)
        {
            DragMapControler.Switch2Pos(pos, 3.0f);
        }
    }

    public void MoveCameraTo(float delay, Vector2 pos)
    {
        StartCoroutine(WaitToMoveCameraTo(delay, pos));
    }

    public void StopMoveCameraTo()
    {
        StopCoroutine("WaitToMoveCameraTo");
    }
    
    private IEnumerator WaitToMoveCameraTo(float delay, Vector3 pos)
    {
        yield return new WaitForSeconds(delay);
        MoveCameraTo(pos);
    }

    /// <summary>
    /// The elite prefab takes priority over the big prefab, which takes priority over the plain
    /// one.
    /// </summary>
    public UIRootBoxTitle CreateBoxTitle(GameObject parent, string title, string sprite_name, int grade, 
        bool is_big, bool is_enermy, bool is_elite)
    {
        GameObject prefab_obj = PrefabUIBoxTitle;
        if (is_elite)
        {
            prefab_obj = PrefabUIBoxTitleElite;
        }
        else if (is_big)
        {
            prefab_obj = PrefabUIBoxTitleBig;    
        }

        GameObject title_obj = Common.CreateObject(prefab_obj, parent);
        UIRootBoxTitle title_ui = title_obj.GetComponent<UIRootBoxTitle>();

        title_ui.Create(title, sprite_name, grade, is_big, is_enermy, is_elite);
        return title_ui;
    }

    public UIRootBoxTitle CreateEnermyTitle(GameObject parent, string title, string sprite_name, int grade, bool is_big, bool is_enermy)
    {
        GameObject prefab_obj = PrefabUIEnermyTitle;
        GameObject title_obj = Common.CreateObject(prefab_obj, parent);
        UIRootBoxTitle title_ui = title_obj.GetComponent<UIRootBoxTitle>();
        
        title_ui.Create(title, sprite_name, grade, is_big, is_enermy);
        return title_ui;
    }

    /// <summary>
    /// Sets the button's normal sprite, resizes the icon to its sprite's native size and adds
    /// onclickevt to the button's click list.
    /// </summary>
    public UISeaStuff CreateSeaStuff(GameObject parent, string sprite_name, EventDelegate.Callback onclickevt)
    {
        UISeaStuff result = null;

        GameObject item_obj = Common.CreateObject(PrefabUISeaStuff, parent);
        result = item_obj.GetComponent<UISeaStuff>();
        result.UIBtnClick.normalSprite = sprite_name;
        result.UISpriteIcon.MakePixelPerfect();
        EventDelegate.Add(result.UIBtnClick.onClick, onclickevt);

        return result;
    }

    public UIRewardBox CreateTreasureBox(GameObject parent, IslandInst island_inst)
    {
        UIRewardBox result = null;
        if (PrefabRewardBox != null)
        {
            GameObject item_obj = Common.CreateObject(PrefabRewardBox, parent);
            result = item_obj.GetComponent<UIRewardBox>();
            result.Create(parent, island_inst);
        }
        return result;
    }

    public UIRewardBox CreateTreasureBox(GameObject parent, int box_inst_id)
    {
        UIRewardBox result = null;
        if (PrefabRewardBox != null)
        {
            GameObject item_obj = Common.CreateObject(PrefabRewardBox, parent);
            result = item_obj.GetComponent<UIRewardBox>();
            result.Create(parent, box_inst_id);
        }
        return result;
    }
    
    /// <summary>
    /// Deactivates task items and the home icon without destroying them, so ShowTaskList can turn
    /// the same objects back on.
    /// </summary>
    private void HideTaskList()
    {
        if (m_task_item_list != null)
        {
            for (int i = 0; i < m_task_item_list.size; ++i)
            {
                m_task_item_list[i].SetItemActive(false);
            }
        }

        if (m_home_tribe_obj != null)
        {
            m_home_tribe_obj.SetActive(false);
        }
    }
    
    /// <summary>
    /// The back button's badge shows the sum of the hero and store badge counts taken from the home
    /// tribe info panel.
    /// </summary>
    private void UpdateBtnBackNums()
    {
        if (UINumsBack != null && HomeManager.Instance.UITribeInfoRoot != null)
        {
            int num = 0;
            UITribeInfo tribe_info = HomeManager.Instance.UITribeInfoRoot;
            if (tribe_info.UINumsHero != null)
            {
                num += tribe_info.UINumsHero.CurNums;
            }
            if (tribe_info.UINumsStore != null)
            {
                num += tribe_info.UINumsStore.CurNums;
            }
            UINumsBack.UpdateNums(num);
        }
    }

    /// <summary>
    /// Clears the pending island target, sets the mode to Task, destroys the boat and shows the
    /// task view controls again. Every task item is reactivated, and the pointer effect is attached
    /// to the item for m_cur_task_id.
    /// </summary>
    public void ShowTaskList(int task_id)
    {
        Common.Instance.CurIslandInstID = 0;
        Common.Instance.CurMapType = MapType.Task;

        if (m_cur_boat != null)
        {
            GameObject.Destroy(m_cur_boat.gameObject);
        }

        if (UIBtnBack != null)
        {
            UIBtnBack.gameObject.SetActive(true);
        }

        this.UpdateBtnBackNums();

        if (BoatButtonRoot != null)
        {
            BoatButtonRoot.SetActive(false);
        }
        
        if (UIBtnReturnTaskMode != null)
        {
            UIBtnReturnTaskMode.gameObject.SetActive(false);
        }

        if (m_home_tribe_obj != null)
        {
            m_home_tribe_obj.SetActive(true);
        }

        for (int i = 0; i < m_task_item_list.size; ++i)
        {
            UITaskItem item = m_task_item_list[i];
            item.SetItemActive(true);

            if (m_cur_task_id > 0 && m_cur_task_id == item.MyData.ID && PrefabEffectPointTask != null)
            {
                // Destroying task items in ClearTaskItems also destroys this child effect. The
                // engine's overloaded null check then reports it as null, so a new effect is
                // created here.
                if (m_point_task_effect == null)
                {
                    GameObject obj = Common.CreateObject(PrefabEffectPointTask.gameObject, item.gameObject);
                    m_point_task_effect = obj.GetComponent<EffectBase>();
                }
                else
                {
                    m_point_task_effect.transform.parent = item.gameObject.transform;
                    m_point_task_effect.transform.localPosition = Vector3.zero;
                }
            }
        }

        // A task_id of 0 or below falls back to the current task, so returning from boat mode
        // centres on it.
        if(task_id <= 0)
        {
            task_id = m_cur_task_id;
        }
        MoveCameraToTask(task_id);

        if (DragMapControler != null)
        {
            DragMapControler.ScaleMap(DragMapControler.StartZoom, 1);
        }

        if (OnTaskBoardChangeMode != null)
        {
            OnTaskBoardChangeMode(this, false);
        }
    }

    /// <summary>
    /// A new child tribe for the player rebuilds every task marker, because tribe-bound task
    /// markers depend on it.
    /// </summary>
    private void OnAddNewTribeData(int tribe_inst_id, TribeInst child_inst)
    {
        if (MyTribe.ID == tribe_inst_id)
        {
            InitialTaskList(true);
        }
    }

    /// <summary>
    /// Destroys the home icon and every task item and empties both task collections. It leaves the
    /// island, root and box dictionaries as they are.
    /// </summary>
    private void ClearTaskItems()
    {
        if (m_home_tribe_obj != null)
        {
            GameObject.Destroy(m_home_tribe_obj);
        }
        m_home_tribe_obj = null;

        if (m_task_item_list != null)
        {
            for (int i = 0; i < m_task_item_list.size; ++i)
            {
                GameObject.Destroy(m_task_item_list[i].gameObject);
            }
            m_task_item_list.Clear();
            m_task_items.Clear();
        }
    }

    /// <summary>
    /// For each main task, unlocked tasks that have not started are queued for highlight or
    /// finished or validated at once. Existing instances get their islands, roots and boxes built,
    /// and each task gets a marker and, where allowed, revealed fog. The fog bounds are pushed once
    /// at the end.
    /// </summary>
    private void InitialTaskList(bool force_refresh)
    {
        Common.DebugLog(LogLevel.Log, "Start InitialTaskList, force_refresh = " + force_refresh.ToString());

        // Clear all old items
        if (force_refresh)
        {
            ClearTaskItems();
        }

        if (m_home_tribe_obj == null)
        {
            // The home icon is built once. Its position is read from the PrefabTaskHome resource's
            // transform, not from any task data.
            m_home_tribe_obj = CreateTribeIcon(null, MyTribe, TaskRoot, true, -1).gameObject;
            
            GameObject task_transform = (GameObject)ResourceManager.Instance.Load(ResourceManager.ResourceType.Task, "PrefabTaskHome");
            if (task_transform != null)
            {
                // Set Home's position
                m_home_tribe_obj.transform.localPosition = task_transform.transform.localPosition;
            }
        }
        if (m_home_tribe_obj != null)
        {
            ClearFogByPosition(m_home_tribe_obj.transform.localPosition);
        }

        if (LocalDataManager.Instance.DataBank.MainTaskList != null)
        {
            List<TaskData> task_list = LocalDataManager.Instance.DataBank.MainTaskList;
            for (int i = 0; i < task_list.Count; i++)
            {
                TaskData task_data = task_list[i];
                TaskInst task_inst = MyTribe.FindTaskInstByProtoID(task_data.ID);

                bool active_by_parent = TaskInfo.Instance.ValidTaskByParent(MyTribe.ID, task_data.ID);
                bool active_by_home_grade = TaskInfo.Instance.ValidTaskByHomeGrade(MyTribe.ID, task_data.ID);
                // Only tasks that are unlocked by both parent and home grade but have no instance
                // yet enter this block.
                if (task_inst == null && active_by_home_grade && active_by_parent)
                {
                    // Tasks with an auto dialog, and Empty tasks, are queued once for the
                    // highlight chain. Empty tasks are also finished straight away with zero
                    // values, since they have nothing to play.
                    if (task_data.AutoDialogID > 0 || task_data.MyTaskType == TaskType.Empty)
                    {
                        if (!Common.Instance.NewEliteTaskIDList.Contains(task_data.ID))
                        {
                            Common.Instance.NewEliteTaskIDList.Add(task_data.ID);
                        }

                        if (task_data.MyTaskType == TaskType.Empty)
                        {
                            if (AccountInfo.WorkingOnNetwork)
                            {
                                NetworkDispatcher.Instance.SubmitTaskInstFin(MyTribe.ID, task_data.ID, 0, 0);
                            }
                            else
                            {
                                TaskInfo.Instance.FinishTask(MyTribe.ID, task_data.ID, 0, 0);
                            }
                        }
                    }

                    if (AccountInfo.WorkingOnNetwork)
                    {
                        if (task_data.MyTaskType == TaskType.Port)
                        {
                            NetworkDispatcher.Instance.SubmitTaskInstValidBoatPort(MyTribe.ID, task_data.ID);
                        }
                        else if (task_data.MyTaskType == TaskType.Island)
                        {
                            NetworkDispatcher.Instance.SubmitTaskInstValidBoatRoot(MyTribe.ID, task_data.ID);
                        }
                    }
                    else if (task_data.MyTaskType == TaskType.Port || task_data.MyTaskType == TaskType.Island)
                    {
                        // Offline the port or sea route gets here the instance the server gives it on validation.
                        TaskInfo.Instance.FinishTask(MyTribe.ID, task_data.ID, 0, 0);
                    }
                }

                if (task_inst != null)
                {
                    if (task_data.MyTaskType == TaskType.Island)
                    {
                        UpdateRootsByTask(task_inst);

                        IslandInst[] islands = IslandInfo.Instance.GetIslandsByTribe(MyTribe.ID, task_data.ID);
                        UpdateIslandsByTask(task_data.ID, islands);

                        UpdateBoxInstsByTask(task_inst, task_inst.BoxInstList.ToArray());
                    }
                    else if (task_data.MyTaskType == TaskType.Boss && task_inst.CurEnermyTribeID > 0)
                    {
                        // A Boss task whose enemy changed less than 30 seconds ago queues that
                        // enemy's task ID, so its highlight dialog plays.
                        if (CommonManager.Instance.CompareDateTime(task_inst.LastUpdateEnermyTime).TotalSeconds < 30)
                        {
                            if (!Common.Instance.NewEliteTaskIDList.Contains(task_inst.CurEnermyTribeID))
                            {
                                Common.Instance.NewEliteTaskIDList.Add(task_inst.CurEnermyTribeID);
                            }
                        }
                    }
                }

                UITaskItem item = CreateTaskItem(task_data);
                if (item != null)
                {
                    // Because m_cur_task_id is checked for 0, the first qualifying task in
                    // MainTaskList order wins and keeps the pointer for the life of the board.
                    if (item.MyData.Chapter == 1 && m_cur_task_id == 0)
                    {
                        if (item.MyData.MyTaskType == TaskType.ChildTribe || item.MyData.MyTaskType == TaskType.Battle)
                        {
                            if (TaskInfo.Instance.ValidTaskByParent(MyTribe.ID, item.MyData.ID))
                            {
                                // Not finished task
                                if (task_inst == null || task_inst.FinishStars == 0)
                                {
                                    m_cur_task_id = item.MyData.ID;
                                }
                            }
                        }
                    }

                    // Island markers reveal fog only once their task is finished. Every other
                    // marker reveals fog as soon as its parent task allows it.
                    if (item.MyData.MyTaskType == TaskType.Island)
                    {
                        if (task_inst != null && task_inst.FinishStars > 0)
                        {
                            ClearFogByPosition(item.transform.localPosition);
                        }
                    }
                    else if (active_by_parent)
                    {
                        ClearFogByPosition(item.transform.localPosition);
                    }
                }
            }
        }

        if (!m_fog_updated)
        {
            m_fog_updated = true;
            UpdateMapBoard();
        }

        Common.DebugLog(LogLevel.Log, "Finish InitialTaskList");
    }

    private void OnFinshTaskInstData(TaskInst inst)
    {
        if (inst.MyData.MyTaskType == TaskType.Empty)
        {
        }
    }

    /// <summary>
    /// A task already on the map only gets UpdateStatus. Otherwise its prefab is loaded by
    /// PrefabName and the new item is registered in both task collections. A missing name or prefab
    /// logs a warning and returns null.
    /// </summary>
    private UITaskItem CreateTaskItem(TaskData task_data)
    {
        UITaskItem task_item = null;
        if (!string.IsNullOrEmpty(task_data.PrefabName))
        {
            if (m_task_items.ContainsKey(task_data.ID))
            {
                task_item = m_task_items[task_data.ID];
                task_item.UpdateStatus();
            }
            else
            {
                GameObject prefab_obj = (GameObject)ResourceManager.Instance.Load(ResourceManager.ResourceType.Task, task_data.PrefabName);
                if (prefab_obj != null)
                {
                    GameObject item_obj = Common.CreateObject(prefab_obj, this.TaskRoot);
                    task_item = item_obj.GetComponent<UITaskItem>();
                    task_item.Create(this, task_data);
                    task_item.UpdateStatus();

                    m_task_item_list.Add(task_item);
                    m_task_items.Add(task_data.ID, task_item);
                }
                else
                {
                    Common.DebugLog(LogLevel.Warning, task_data.PrefabName + " NOT Found!!!");
                }
            }
        }
        else
        {
            Common.DebugLog(LogLevel.Warning, task_data.Name + " 's PrefabName is NULL!!!");
        }
        return task_item;
    }

    /// <summary>
    /// With no task item, as for the home icon, the icon is created with null task data.
    /// </summary>
    public UIChildTribeIcon CreateTribeIcon(
        UITaskItem item,
        TribeInst tribe_inst,
        GameObject root, bool is_enable, int stars)
    {
        UIChildTribeIcon result = null;
        GameObject prefab_obj = PrefabChildTribeIcon;

        if (prefab_obj != null)
        {
            TaskData task_data = null;
            if (item != null)
            {
                task_data = item.MyData;
            }
            GameObject item_obj = Common.CreateObject(prefab_obj, root);
            result = item_obj.GetComponent<UIChildTribeIcon>();
            result.Create(this, item, task_data, tribe_inst, is_enable, stars);
        }
        return result;
    }

    public UIPortIcon CreatePortIcon(UITaskItem item, GameObject root, bool is_enable)
    {
        UIPortIcon result = null;
        if (PrefabPortIcon != null)
        {
            GameObject item_obj = Common.CreateObject(PrefabPortIcon, root);
            result = item_obj.GetComponent<UIPortIcon>();
            result.Create(this, item, is_enable);
        }
        return result;
    }

    private void CloseTaskInfo()
    {
        if (m_cur_task_info != null)
        {
            GameObject.Destroy(m_cur_task_info.gameObject);
            m_cur_task_info = null;
        }
    }

    private GameObject m_cur_click_item_obj;
    private TaskData m_dialog_task_data = null;
    /// <summary>
    /// The clicked button is either the icon itself or a grandchild of it, hence the climb of two
    /// parents. A locked icon explains why: home grade (with a go-home confirm), an island's name,
    /// or the parent task.
    /// </summary>
    public void OnClickTask()
    {
        CloseTaskInfo();
        GameObject parent = UIButton.current.gameObject;

        TaskData task_data = null;

        UIChildTribeIcon tribe_icon = parent.GetComponent<UIChildTribeIcon>();
        if (tribe_icon == null)
        {
            tribe_icon = parent.transform.parent.transform.parent.GetComponent<UIChildTribeIcon>();
        }

        if (!tribe_icon.IsEnable)
        {
            if (tribe_icon.MyTaskData.HomeGrade > MyTribe.GetHomeGrade())
            {
                string confirm_title = string.Format(Localization.Get("TaskLockedByHomeGrade"),
                     MyTribe.GetHomeInst().MyData.Name, tribe_icon.MyTaskData.HomeGrade);

                string confirm_message = string.Format(Localization.Get("TaskLockedByHomeGradeTips"),
                     MyTribe.GetHomeInst().MyData.Name, tribe_icon.MyTaskData.HomeGrade);

                ConfirmDlg dlg = UIManager.Instance.CreateConfirmDialog(confirm_title,
                    confirm_message,
                    string.Empty, Localization.Get("GoHome"), Localization.Get("Cancel"), null);

                dlg.OnDlgConfirm = OnConfirmGoHome;
            }
            else if (tribe_icon.MyTaskData.MyTaskType == TaskType.Island )
            {
                CommonNetwork.Instance.BeginWarning(tribe_icon.MyTaskData.Name);
            }
            else
            {
                CommonNetwork.Instance.BeginWarning(Localization.Get("TaskLockedByParent"));
            }
        }
        else
        {
            if (tribe_icon != null)
            {
                task_data = tribe_icon.MyTaskData;
            }

            if (task_data != null)
            {
                // An Empty task stands in for its current enemy, so the panel shows the enemy's
                // task data instead.
                if (task_data.MyTaskType == TaskType.Empty)
                {
                    TaskInst t_inst = MyTribe.FindTaskInstByProtoID(task_data.ID);
                    if (t_inst != null)
                    {
                        task_data = LocalDataManager.Instance.DataBank.TaskDB[t_inst.CurEnermyTribeID];
                    }
                }

                m_dialog_task_data = task_data;
                m_cur_click_item_obj = parent;

                if (tribe_icon.MyTaskItem != null)
                {
                    m_cur_click_item_obj = tribe_icon.MyTaskItem.gameObject;
                }

                // The open dialog plays only while the task has no instance. Setting OpenDialogID
                // to 0 on the shared TaskData stops it from playing again on later clicks. The
                // info panel opens from the dialog's finish callback, through m_dialog_task_data.
                if (task_data.OpenDialogID > 0)
                {
                    TaskInst task_inst = MyTribe.FindTaskInstByProtoID(task_data.ID);
                    if (task_inst == null)
                    {
                        UIGodDialog dlg = Common.Instance.ShowGodDialog(task_data.OpenDialogID);
                        dlg.OnDialogFinish = OnTaskDialogFinished;
                        task_data.OpenDialogID = 0;
                    }
                    else
                    {
                        this.OnTaskDialogFinished();
                    }
                }
                else
                {
                    this.OnTaskDialogFinished();
                }
                MoveCameraTo(tribe_icon.MyTaskItem.transform.localPosition);
            }
        }
    }

    void OnConfirmGoHome(bool confirm )
    {
        if (confirm)
        {
            this.OnClickBackToHome();
        }
    }

    /// <summary>
    /// Shows the panel for the stored task once, then forgets the task so a stray second callback
    /// opens nothing.
    /// </summary>
    void OnTaskDialogFinished()
    {
        if (m_dialog_task_data != null)
        {
            ShowTaskInfo(m_dialog_task_data, m_cur_click_item_obj);

            m_dialog_task_data = null;
        }

    }

    /// <summary>
    /// The player's own tribe opens the home panel, a tribe not ruled by the player opens the
    /// battle panel, and a vassal opens the friendly panel. Without a tribe instance, Boss and
    /// Battle markers open the panel of their current enemy's task.
    /// </summary>
    public void OnClickTribe()
    {
        CloseTaskInfo();
        GameObject parent = UIButton.current.gameObject;
        
        UIChildTribeIcon tribe_icon = parent.GetComponent<UIChildTribeIcon>();
        if (tribe_icon == null)
        {
            tribe_icon = parent.transform.parent.transform.parent.GetComponent<UIChildTribeIcon>();
        }
        
        GameObject target_obj = parent;
        if (tribe_icon.MyTaskItem != null)
        {
            target_obj = tribe_icon.MyTaskItem.gameObject;
        }

        if (tribe_icon.MyTribeInst != null)
        {
            if (tribe_icon.MyTribeInst.ID == AccountInfo.TribeInstID)
            {
                this.ShowTribeHomeInfo(tribe_icon.MyTribeInst, target_obj);
            }
            else
            {
                if (tribe_icon.MyTribeInst.LordTribeInstID != AccountInfo.TribeInstID)
                {
                    ShowTribeBattleInfo(tribe_icon.MyTribeInst, tribe_icon.MyTaskInst, target_obj);
                }
                else
                {
                    ShowTribeFriendlyInfo(tribe_icon.MyTribeInst, target_obj, false, true);
                }
            }
        }
        else if (tribe_icon.MyTaskInst != null && tribe_icon.MyTaskInst.CurEnermyTribeID > 0)
        {
            if (tribe_icon.MyTaskInst.MyData.MyTaskType == TaskType.Boss)
            {
                TaskData task_data = LocalDataManager.Instance.DataBank.TaskDB[tribe_icon.MyTaskInst.CurEnermyTribeID];
                this.ShowTaskInfo(task_data, target_obj);
            }
            else if (tribe_icon.MyTaskInst.MyData.MyTaskType == TaskType.Battle)
            {
                TaskData task_data = LocalDataManager.Instance.DataBank.TaskDB[tribe_icon.MyTaskInst.CurEnermyTribeID];
                this.ShowTaskInfo(task_data, target_obj);
            }
        }
    }

    private UIPortInfo m_cur_port_info = null;
    /// <summary>
    /// Holds whichever of the task, home or battle panels is open. ClearAllInfo closes it together
    /// with the friendly and port panels.
    /// </summary>
    private UITaskTribeInfo m_tribe_battle_info = null;
    private UITaskTribeInfo m_tribe_friend_info = null;

    private void ClearPortInfo()
    {
        if (m_cur_port_info != null)
        {
            m_cur_port_info.CloseUI();
        }
        m_cur_port_info = null;
    }

    /// <summary>
    /// The port panel is created under the clicked object. The other panels are created on the
    /// shared UI layer.
    /// </summary>
    public void ShowPortInfo(TaskData task_data, GameObject parent)
    {
        ClearAllInfo();
        if (PrefabUIPortInfo != null)
        {
            GameObject obj = Common.CreateObject(PrefabUIPortInfo, parent);
            m_cur_port_info = obj.GetComponent<UIPortInfo>();
            m_cur_port_info.Create(this, task_data);
        }
    }

    public void ClearAllInfo()
    {
        ClearTribeFriendInfo();
        ClearTribeBattleInfo();
        ClearPortInfo();
    }

    private void ClearTribeBattleInfo()
    {
        if (m_tribe_battle_info != null)
        {
            m_tribe_battle_info.CloseUI();
        }
        m_tribe_battle_info = null;
    }

    private void ClearTribeFriendInfo()
    {
        if (m_tribe_friend_info != null)
        {
            m_tribe_friend_info.CloseUI();
        }
        m_tribe_friend_info = null;
    }
    
    /// <summary>
    /// Returns null when PrefabTaskInfo is missing, because ClearAllInfo has just reset the field.
    /// </summary>
    public UITaskTribeInfo ShowTaskInfo(TaskData task_data, GameObject parent)
    {
        ClearAllInfo();
        if (PrefabTaskInfo != null)
        {
            GameObject obj = Common.CreateObject(PrefabTaskInfo, Common.Instance.UILayer);
            m_tribe_battle_info = obj.GetComponent<UITaskTribeInfo>();
            m_tribe_battle_info.Create(this, parent, task_data);
        }
        return m_tribe_battle_info;
    }
    
    public UITaskTribeInfo ShowTribeHomeInfo(TribeInst tribe_inst, GameObject parent)
    {
        ClearAllInfo();

        this.MoveCameraTo(parent.transform.localPosition);

        if (PrefabTribeHomeInfo != null)
        {
            GameObject obj = Common.CreateObject(PrefabTribeHomeInfo, Common.Instance.UILayer);
            m_tribe_battle_info = obj.GetComponent<UITaskTribeInfo>();
            m_tribe_battle_info.Create(this, parent, tribe_inst);
        }
        return m_tribe_battle_info;
    }

    /// <summary>
    /// An open friendly panel is reused and rebound to the new tribe. bossidol picks the boss idol
    /// prefab only when a new panel has to be created.
    /// </summary>
    public UITaskTribeInfo ShowTribeFriendlyInfo(TribeInst tribe_inst, GameObject parent, bool bossidol, bool move_cam)
    {
        ClearTribeBattleInfo();
        ClearPortInfo();

        if (move_cam && parent != null)
        {
            MoveCameraTo(parent.transform.localPosition);
        }

        if (m_tribe_friend_info != null)
        {
            m_tribe_friend_info.Create(this, parent, tribe_inst);
        }
        else
        {
            GameObject prefab_obj = PrefabTribeFriendlyInfo;
            if (bossidol)
            {
                prefab_obj = PrefabTribeBossIdolInfo;
            }

            if (prefab_obj != null)
            {
                GameObject obj = Common.CreateObject(prefab_obj, Common.Instance.UILayer);
                m_tribe_friend_info = obj.GetComponent<UITaskTribeInfo>();
                m_tribe_friend_info.Create(this, parent, tribe_inst);
            }
        }

        return m_tribe_friend_info;
    }

    public UITaskTribeInfo ShowTribeBattleInfo(TribeInst tribe_inst, TaskInst task_inst, GameObject parent)
    {
        ClearAllInfo();

        MoveCameraTo(parent.transform.localPosition);

        if (PrefabTribeBattleInfo != null)
        {
            GameObject obj = Common.CreateObject(PrefabTribeBattleInfo, Common.Instance.UILayer);
            m_tribe_battle_info = obj.GetComponent<UITaskTribeInfo>();
            m_tribe_battle_info.Create(this, parent, tribe_inst);

            if (task_inst != null)
            {
                m_tribe_battle_info.BindTaskInstID(task_inst);
            }
        }

        return m_tribe_battle_info;
    }

    public UITribeNoPowerConfirmDlg ShowNoPowerConfirmDlg()
    {
        UITribeNoPowerConfirmDlg result = null;
        if (this.PrefabNoPowerConfirmDlg != null)
        {
            GameObject obj = Common.CreateObject(PrefabNoPowerConfirmDlg, Common.Instance.UILayer);
            result = obj.GetComponent<UITribeNoPowerConfirmDlg>();
        }
        return result;
    }

    private UICombatTips m_combat_tips = null;
    /// <summary>
    /// Destroys any previous tip and highlights the matching row in the open combat list. The tip
    /// is then anchored on the marker the combat refers to. For Task combats BoxInstID is read as
    /// the enemy task ID of a Boss marker; for Island combats it is read as an island instance ID.
    /// The result is null when nothing matches.
    /// </summary>
    public UICombatTips ShowPopCombatTips(CombatInst combat_inst)
    {
        if (m_combat_tips != null)
        {
            GameObject.Destroy(m_combat_tips.gameObject);
        }
        m_combat_tips = null;

        if (UIManager.Instance.CurCombatList != null)
        {
            for (int i = 0; i < UIManager.Instance.CurCombatList.CurCombatItemList.size; i++)
            {
                UIMessageCombatItem item = UIManager.Instance.CurCombatList.CurCombatItemList[i];
                item.SetHighlightStatus(item.MyInst.ID == combat_inst.ID);
            }
        }

        if(combat_inst.MyType == CombatType.Task)
        {
            int enermy_id = combat_inst.BoxInstID;
            UITaskItem item = FindTaskItemByEnermyID(TaskType.Boss, enermy_id);
            if (item != null)
            {
                CreateCombatTips(item.gameObject, combat_inst);
            }
        }
        else if(combat_inst.MyType == CombatType.Island)
        {
            int inst_id = combat_inst.BoxInstID;
            IslandInst island_inst = IslandInfo.Instance.GetIslandInst(inst_id);
            if (island_inst != null)
            {
                UIIslandItem item = GetIslandItemByPosition(island_inst.ProtoID, island_inst.Position);
                if (item != null)
                {
                    CreateCombatTips(item.gameObject, combat_inst);
                }
            }
            else if (combat_inst.TargetTribeInstID == MyTribe.ID)
            {
                CreateCombatTips(m_home_tribe_obj, combat_inst);
            }
        }
        else if (combat_inst.MyType == CombatType.PK)
        {
            if (combat_inst.TargetTribeInstID == MyTribe.ID)
            {
                CreateCombatTips(m_home_tribe_obj, combat_inst);
            }
        }

        return m_combat_tips;
    }

    public EffectBase CreateIslandWaitingEffect(GameObject parent)
    {
        EffectBase ret = null;
        if (PrefabEffectWaiting != null)
        {
            ret = EffectManager.Instance.CreateEffect(true, PrefabEffectWaiting.gameObject, parent);
        }
        return ret;
    }

    /// <summary>
    /// Combats with a TotalTime above 0 use the full tip prefab. The camera aims 150 units above
    /// the anchor and the tip sits 40 units above it, so the tip stays on screen.
    /// </summary>
    private void CreateCombatTips(GameObject parent, CombatInst combat_inst)
    {
        GameObject prefab_obj = PrefabPopCombatTips;
        if (combat_inst.TotalTime > 0)
        {
            prefab_obj = PrefabPopCombatFull;
        }

        if (prefab_obj != null)
        {
            this.MoveCameraTo(parent.transform.localPosition + new Vector3(0.0f, 150.0f, 0.0f));
            GameObject obj = Common.CreateObject(prefab_obj, parent);
            m_combat_tips = obj.GetComponent<UICombatTips>();
            m_combat_tips.Create(this, combat_inst);

            obj.transform.localPosition += new Vector3(0.0f, 40.0f, 0.0f);
        }
    }

    /// <summary>
    /// Acts only on a real change, showing or hiding the world background, block and farm roots
    /// while the map covers the screen.
    /// </summary>
    private void SetBackgroundActive(bool active)
    {
        if (m_background_active != active)
        {
            m_background_active = active;
            if (WorldManager.Instance.WorldBGRoot != null)
            {
                WorldManager.Instance.WorldBGRoot.SetActive(active);
            }
            if (WorldManager.Instance.BlockRoot != null)
            {
                WorldManager.Instance.BlockRoot.SetActive(active);
            }
            if (WorldManager.Instance.FarmRoot != null)
            {
                WorldManager.Instance.FarmRoot.SetActive(active);
            }
        }
    }

    public UITaskItem FindTaskItem(int task_id)
    {
        if (m_task_items.ContainsKey(task_id))
        {
            return m_task_items[task_id];
        }
        return null;
    }

    /// <summary>
    /// Returns the first task item whose instance has the given type and current enemy. Items
    /// without an instance are skipped.
    /// </summary>
    public UITaskItem FindTaskItemByEnermyID(TaskType task_type, int target_id)
    {
        UITaskItem ret = null;
        for (int i = 0; i < m_task_item_list.size; i++)
        {
            UITaskItem item = m_task_item_list[i];
            if (item.MyInst != null)
            {
                if (item.MyInst.MyData.MyTaskType == task_type && item.MyInst.CurEnermyTribeID == target_id)
                {
                    ret = item;
                    break;
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// Returns the first task item of the given type that has an instance and is bound to that
    /// tribe instance ID.
    /// </summary>
    public UITaskItem FindTaskItemByTribeInstID(TaskType task_type, int tribe_inst_id)
    {
        UITaskItem ret = null;
        for (int i = 0; i < m_task_item_list.size; i++)
        {
            UITaskItem item = m_task_item_list[i];
            if (item.MyInst != null)
            {
                if (item.MyInst.MyData.MyTaskType == task_type && item.MyTribe != null && item.MyTribe.ID == tribe_inst_id)
                {
                    ret = item;
                    break;
                }
            }
        }
        return ret;
    }

    private bool m_is_boat_forwarding = false;
    private SpringPosition m_map_spring = null;
    /// <summary>
    /// Pans to the boat and moves it forward. Further clicks are ignored until the button's spin
    /// tween ends; its one-shot finish callback clears m_is_boat_forwarding. Without that tween
    /// there is no lock.
    /// </summary>
    public void OnClickBoatForward()
    {
        if (CurBoat != null && !m_is_boat_forwarding)
        {
            if (DragMapControler != null)
            {
                m_map_spring = DragMapControler.Switch2Pos(CurBoat.transform.localPosition, 3.0f );
                m_map_spring.onFinished = OnMoveToBoatFinish;
            }
            else
            {
                OnMoveToBoatFinish();
            }
            CurBoat.GoForward();

            if (m_btn_boat_rotation != null)
            {
                m_btn_boat_rotation.ResetToBeginning();
                m_btn_boat_rotation.PlayForward();

                m_is_boat_forwarding = true;
                EventDelegate.Add(m_btn_boat_rotation.onFinished, new EventDelegate.Callback(OnBoatForwardFinish), true);
            }
        }
    }

    private void OnBoatForwardFinish()
    {
        if (m_is_boat_forwarding)
        {
            m_is_boat_forwarding = false;
        }
    }

    /// <summary>
    /// Detaches the spring's finish callback so later springs from Switch2Pos do not call back
    /// here.
    /// </summary>
    private void OnMoveToBoatFinish()
    {
        if (m_map_spring != null)
        {
            m_map_spring.onFinished = null;
            m_map_spring = null;
        }
    }

    private void ClearAllItems()
    {
        ClearTaskItems();
    }
    
    /// <summary>
    /// Visiting the player's own tribe takes the CloseUI branch, so the board simply closes.
    /// </summary>
    public void OnClickBackToHome()
    {
        OnClickVisitTribe(m_home_tribe_obj, AccountInfo.TribeInstID, 0);
    }

    /// <summary>
    /// Shared state for the current transition. Each battle or visit method fills what its finish
    /// callback reads, so only one transition should run at a time.
    /// </summary>
    private Vector2 m_last_cam_pos;
    private int m_cur_move_tribe_inst_id;
    private int m_cur_move_task_id;
    private int m_target_inst_id;
    /// <summary>
    /// For another tribe, the markers are cleared and the island target stored, and the tribe is
    /// reloaded only after the fog animation finishes. For the player's tribe the board just
    /// closes. Nothing happens without a drag controller.
    /// </summary>
    public void OnClickVisitTribe(GameObject parent, int inst_id, int island_inst_id)
    {
        if (DragMapControler != null)
        {
            m_last_cam_pos = -this.DragMapControler.cachedTransform.localPosition;

            m_cur_move_tribe_inst_id = inst_id;

            if (parent != null)
            {
                m_map_spring = DragMapControler.Switch2Pos(parent.transform.localPosition, 3.0f);
            }

            if (inst_id != HomeManager.Instance.MyTribe.ID)
            {
                this.ClearAllItems();
                
                Common.Instance.CurIslandInstID = island_inst_id;
                m_cur_move_tribe_inst_id = inst_id;

                if (m_fog_board != null)
                {
                    UpdateCurrentBorderIndex();
                    m_fog_board.AnimatedFillWindow();
                    m_fog_board.OnBGFinished = OnFillFogAllFinish;
                }
                else
                {
                    OnFillFogAllFinish();
                }
            }
            else
            {
                CloseUI();
            }
        }
    }

    /// <summary>
    /// The callback is detached first so later fog fills do not reload the tribe again.
    /// </summary>
    private void OnFillFogAllFinish()
    {
        if (m_fog_board != null)
        {
            m_fog_board.OnBGFinished = null;
        }

        CloseUI();
        HomeManager.Instance.ReloadTribe(m_cur_move_tribe_inst_id, Common.Instance.CurIslandInstID, true);
    }

    private TaskData m_cur_move_task_data = null;
    public void OnBeginTaskBattle(GameObject parent, TaskData task_data)
    {
        if (DragMapControler != null)
        {
            // Task ID 1 may start without enough warriors, whereas every other task needs
            // BattleInfo to report enough.
            if(task_data.ID == 1 || BattleInfo.Instance.HasEnoughWarriors())
            {
                m_last_cam_pos = -DragMapControler.cachedTransform.localPosition;

                m_cur_move_task_data = task_data;

                m_map_spring = DragMapControler.Switch2Pos(parent.transform.localPosition, 3.0f);

                ClearAllItems();
                
                if (m_fog_board != null)
                {
                    Common.PlaySound(Common.Instance.AudioOnGoToBattle);

                    UpdateCurrentBorderIndex();
                    m_fog_board.AnimatedFillWindow();
                    m_fog_board.OnBGFinished = OnMoveToTaskBattleFinish;
                }
                else
                {
                    OnMoveToTaskBattleFinish();
                }
            }
        }
    }

    public void OnBeginIslandBattle(IslandInst island_inst, GameObject target)
    {
        if (DragMapControler != null && BattleInfo.Instance.HasEnoughWarriors())
        {
            // Camera move to target
            if (target != null)
            {
                m_last_cam_pos = -DragMapControler.cachedTransform.localPosition;
               
                m_map_spring = DragMapControler.Switch2Pos(target.transform.localPosition, 3.0f);
            }

            // Zeroing the task ID makes a late network reply in OnCheckTribePKValiabelData start
            // an island combat instead of a tribe combat.
            m_cur_move_task_id = 0;

            m_target_inst_id = island_inst.ID;
            Common.Instance.CurIslandInstID = island_inst.ID;

            if (m_fog_board != null)
            {
                Common.PlaySound(Common.Instance.AudioOnGoToBattle);

                // m_tribe_pk_valiable is not reset in this path, so the result of the previous
                // check stays in force until the server reply arrives. Offline, it is set to
                // true.
                if (AccountInfo.WorkingOnNetwork)
                {
                    m_cur_move_tribe_inst_id = island_inst.TargetID;
                    m_is_waiting_check_valiable = true;
                    NetworkDispatcher.Instance.SubmitCheckTribePKValidate(m_cur_move_tribe_inst_id);
                }
                else
                {
                    m_tribe_pk_valiable = true;
                }

                UpdateCurrentBorderIndex();

                // Set before the fill animation starts so a fast server reply waits for the fog.
                // Without a fog board the finish callback runs at once and the flag stays false.
                m_is_waiting_fog = true;
                m_fog_board.AnimatedFillWindow();
                m_fog_board.OnBGFinished = OnMoveToIslandBattleFinish;
            }
            else
            {
                OnMoveToIslandBattleFinish();
            }
        }
    }

    /// <summary>
    /// Warns the player and replays the cleared-block grid, revealing the map again after the fog
    /// fill.
    /// </summary>
    private void CanNotPKTribe()
    {
        CommonNetwork.Instance.BeginWarning(Localization.Get("PKTribeOnline"));

        if (m_fog_board != null)
        {
            m_fog_board.AnimatedClearWindowByList(m_fog_clear_list);
        }
    }

    /// <summary>
    /// The fog finish and the server check can arrive in either order, and whichever comes second
    /// starts the combat. For example, if the fog ends first the check is still pending, so nothing
    /// happens here and OnCheckTribePKValiabelData starts the combat.
    /// </summary>
    private void OnMoveToIslandBattleFinish()
    {
        if (m_fog_board != null)
        {
            m_fog_board.OnBGFinished = null;
        }

        m_is_waiting_fog = false;
        if (!m_is_waiting_check_valiable)
        {
            if (m_tribe_pk_valiable)
            {
                BattleInfo.Instance.BeginCombatIslandTribe(m_target_inst_id);
            }
            else
            {
                CanNotPKTribe();
            }
        }
    }

    /// <summary>
    /// Attacking the player's own tribe, or playing offline, counts as valid without a server
    /// check. Otherwise the flag is reset to false and a check is sent.
    /// </summary>
    public void OnBeginTribeBattle(int task_id, int tribe_inst_id, int target_inst_id, GameObject target)
    {
        if (DragMapControler != null && BattleInfo.Instance.HasEnoughWarriors() )
        {
            // Camera move to target
            if (target != null)
            {
                m_last_cam_pos = -DragMapControler.cachedTransform.localPosition;
               
                m_map_spring = DragMapControler.Switch2Pos(target.transform.localPosition, 3.0f);
            }

            m_cur_move_task_id = task_id;
            m_cur_move_tribe_inst_id = tribe_inst_id;
            m_target_inst_id = target_inst_id;

            if (m_fog_board != null)
            {
                Common.PlaySound(Common.Instance.AudioOnGoToBattle);
                if (AccountInfo.WorkingOnNetwork && tribe_inst_id != AccountInfo.TribeInstID)
                {
                    m_tribe_pk_valiable = false;
                    m_is_waiting_check_valiable = true;
                    NetworkDispatcher.Instance.SubmitCheckTribePKValidate(tribe_inst_id);
                }
                else
                {
                    m_tribe_pk_valiable = true;
                }

                UpdateCurrentBorderIndex();

                m_is_waiting_fog = true;
                m_fog_board.AnimatedFillWindow();

                m_fog_board.OnBGFinished = OnMoveToTribeBattleFinish;
            }
            else
            {
                OnMoveToTribeBattleFinish();
            }
        }
    }

    private bool m_is_waiting_check_valiable = false;
    private bool m_is_waiting_fog = false;
    private bool m_tribe_pk_valiable = false;

    /// <summary>
    /// Replies that are not awaited, or that are for a different tribe, are ignored. A task ID
    /// above 0 starts a tribe combat and 0 starts an island combat.
    /// </summary>
    private void OnCheckTribePKValiabelData(int tribe_inst_id, bool valiable)
    {
        if (m_is_waiting_check_valiable && m_cur_move_tribe_inst_id == tribe_inst_id)
        {
            m_is_waiting_check_valiable = false;
            
            m_tribe_pk_valiable = valiable;
            if (!m_is_waiting_fog)
            {
                if (m_tribe_pk_valiable)
                {
                    if (m_cur_move_task_id > 0)
                    {
                        BattleInfo.Instance.BeginCombatTribe(m_cur_move_task_id, m_cur_move_tribe_inst_id, m_target_inst_id);
                    }
                    else
                    {
                        BattleInfo.Instance.BeginCombatIslandTribe(m_target_inst_id);
                    }
                    
                }
                else
                {
                    CanNotPKTribe();
                }
            }
        }
    }

    /// <summary>
    /// Same two-way handshake as the island path, but it always starts a tribe combat with the
    /// stored task, tribe and target IDs.
    /// </summary>
    private void OnMoveToTribeBattleFinish()
    {
        if (m_fog_board != null)
        {
            m_fog_board.OnBGFinished = null;
        }

        m_is_waiting_fog = false;
        if (!m_is_waiting_check_valiable)
        {
            if (m_tribe_pk_valiable)
            {
                BattleInfo.Instance.BeginCombatTribe(m_cur_move_task_id, m_cur_move_tribe_inst_id, m_target_inst_id);
            }
            else
            {
                CanNotPKTribe();
            }
        }
    }

    /// <summary>
    /// Stores the combat, clears the markers, closes the message list and plays the replay after
    /// the fog fill.
    /// </summary>
    public void OnBeginReplay(CombatInst combat_inst)
    {
        m_wait_combat_inst = combat_inst;
        
        ClearAllItems();
        
        if (UIManager.Instance != null)
        {
            UIManager.Instance.CloseMessageList();
        }

        if (m_fog_board != null)
        {
            Common.PlaySound(Common.Instance.AudioOnGoToBattle);

            UpdateCurrentBorderIndex();
            
            m_fog_board.AnimatedFillWindow();
            m_fog_board.OnBGFinished = OnWaitToReplayFinish;
        }
        else
        {
            OnWaitToReplayFinish();
        }
    }

    private CombatInst m_wait_combat_inst = null;
    /// <summary>
    /// The stored combat is cleared after use, so a second fog callback does not replay it again.
    /// </summary>
    private void OnWaitToReplayFinish()
    {
        if (m_fog_board != null)
        {
            m_fog_board.OnBGFinished = null;
        }

        if (m_wait_combat_inst != null)
        {
            BattleInfo.Instance.BeginCombatReplay(m_wait_combat_inst);
            m_wait_combat_inst = null;
        }
    }

    /// <summary>
    /// Starts a pirate combat on inst_id after the fog fill, subject to the same warrior check as
    /// other battles.
    /// </summary>
    public void OnBeginPirateBattle(int inst_id, GameObject target)
    {
        if (DragMapControler != null && BattleInfo.Instance.HasEnoughWarriors() )
        {
            // Camera move to target
            if (target != null)
            {
                m_last_cam_pos = -DragMapControler.cachedTransform.localPosition;
                
                m_map_spring = DragMapControler.Switch2Pos(target.transform.localPosition, 3.0f);
            }

            m_target_inst_id = inst_id;

            ClearAllItems();

            if (m_fog_board != null)
            {
                Common.PlaySound(Common.Instance.AudioOnGoToBattle);
                
                UpdateCurrentBorderIndex();

                m_fog_board.AnimatedFillWindow();
                m_fog_board.OnBGFinished = OnMoveToPirateBattleFinish;
            }
            else
            {
                OnMoveToPirateBattleFinish();
            }
        }
    }

    private void OnMoveToPirateBattleFinish()
    {
        if (m_fog_board != null)
        {
            m_fog_board.OnBGFinished = null;
        }

        BattleInfo.Instance.BeginCombatPirate(m_target_inst_id);
    }

    /// <summary>
    /// Starts the stored task once with false and then forgets it, so a repeated callback starts
    /// nothing.
    /// </summary>
    private void OnMoveToTaskBattleFinish()
    {
        if (m_fog_board != null)
        {
            m_fog_board.OnBGFinished = null;
        }


        if (m_cur_move_task_data != null)
        {
            BattleInfo.Instance.BeginTask(m_cur_move_task_data.ID, false);
            m_cur_move_task_data = null;
        }
    }
    
    private Vector3 lastTaskMapPos = Vector3.zero;
    private Vector3 targetTaskMapPos = Vector3.zero;
    private void DrawLineTask()
    {
        Vector3 delLen = lastTaskMapPos - targetTaskMapPos;
        float tanVal = -delLen.x;
        float tanHelp = -delLen.y;
        float delAngleByZ = delLen.magnitude;
        float tan = Mathf.Atan(tanHelp / tanVal);
        float sin = Mathf.Asin(tanHelp / delAngleByZ);
        float delAngle = tan / Mathf.Deg2Rad;
        if ((sin > 0 && tan < 0) || (sin < 0 && tan > 0))
        {
            delAngle = delAngle + 180.0f;
        }

        GameObject obj = Common.CreateObject(PrefabLine, TaskRoot);
        obj.transform.localPosition = lastTaskMapPos;
        Quaternion quaternion = Quaternion.AngleAxis(delAngle, new Vector3(0, 0, 1));
        obj.transform.localRotation = quaternion;
        obj.GetComponent<UISprite>().width = Mathf.CeilToInt(delLen.magnitude);
    }
}
