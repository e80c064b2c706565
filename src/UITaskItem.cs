/*
 * A map marker for one task on the task board. The board calls Create once, then UpdateStatus each
 * time the marker must refresh. UpdateStatus reads the task's live instance from the board's tribe
 * and works out whether the task is available. It then builds or refreshes a port icon for Port
 * and Island tasks, or a child-tribe icon for all other tasks. It shows a pointer effect while
 * that icon is enabled. Network replies about the bound tribe or a PK tribe for this task rebuild
 * the tribe icon with the new tribe.
 */
using UnityEngine;
using CroodsLibs;

public class UITaskItem : UIBuildingItem
{
    public EffectBase PrefabEffectPoint;

    [HideInInspector]
    public LocalData.TaskData MyData;
    [HideInInspector]
    public TaskInst MyInst;
    [HideInInspector]
    public TribeInst MyTribe;

    private UITaskBoard m_task_board;

    [HideInInspector]
    public UIChildTribeIcon MyChildIcon;
    [HideInInspector]
    public UIPortIcon MyPortIcon;
    /// <summary>
    /// Holds the last star count read from a task instance with FinishStars of at least 0.
    /// Otherwise it keeps its earlier value, starting at 0.
    /// </summary>
    private int m_cur_stars;

    private bool m_is_enable;
    public bool IsEnable { get { return m_is_enable; } }

    private EffectBase m_point_effect;

    /// <summary>
    /// Starts as true on the assumption that the object starts active. SetItemActive only calls
    /// SetActive when the value changes.
    /// </summary>
    bool m_is_active = true;
    public void SetItemActive(bool active)
    {
        if (m_is_active != active)
        {
            m_is_active = active;
            this.gameObject.SetActive(m_is_active);
        }
    }

    protected override void Awake()
    {
        base.Awake();
        // Subscribes only if the dispatcher exists when Awake runs. The same check is made in
        // OnDestroy before unsubscribing.
        if (NetworkDispatcher.Instance != null)
        {
            NetworkDispatcher.Instance.OnGetPKTribeInstByTaskData += OnGetPKTribeInstByTaskData;
            NetworkDispatcher.Instance.OnGetTribeInstData += OnGetTribeInstData;
        }

        // 默认先禁用Sprite
        if (UISpriteIcon != null)
        {
            UISpriteIcon.enabled = false;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (NetworkDispatcher.Instance != null)
        {
            NetworkDispatcher.Instance.OnGetPKTribeInstByTaskData -= OnGetPKTribeInstByTaskData;
            NetworkDispatcher.Instance.OnGetTribeInstData -= OnGetTribeInstData;
        }
    }

    public void Create(UITaskBoard owner_ui, LocalData.TaskData task_data)
    {
        // 基类调用
        Create(null, owner_ui, task_data.ID);
        // The board and data are stored after the base Create, so the base call cannot rely on
        // them.
        this.m_task_board = owner_ui;
        this.MyData = task_data;
    }

    public void UpdateStatus()
    {
        MyInst = m_task_board.MyTribe.FindTaskInstByProtoID(MyData.ID);
        if (MyInst != null && MyInst.FinishStars >= 0)
        {
            m_cur_stars = MyInst.FinishStars;

            // MyTribe changes here only for child-tribe tasks that have a bound tribe. Otherwise
            // it keeps whatever an earlier callback set.
            if (MyData.MyTaskType == LocalData.TaskType.ChildTribe && MyData.BindTribeID > 0)
            {
                MyTribe = MyInst.BindTribeInst;
            }
        }
        m_is_enable = TaskInfo.Instance.ValidTaskByParent(m_task_board.MyTribe.ID, MyData.ID) 
            && TaskInfo.Instance.ValidTaskByHomeGrade(m_task_board.MyTribe.ID, MyData.ID);

        if (MyData.MyTaskType == LocalData.TaskType.Port 
            || MyData.MyTaskType == LocalData.TaskType.Island)
        {
            // The icon is created once and then only refreshed. The pointer effect follows the
            // icon's own IsEnable, not m_is_enable.
            if (MyPortIcon == null)
            {
                MyPortIcon = m_task_board.CreatePortIcon(this, gameObject, m_is_enable);
            }
            else
            {
                MyPortIcon.UpdateStatus();
            }

            if (MyPortIcon.IsEnable)
            {
                PlayEffectPoint();
            }
            else
            {
                CloseEffectPoint();
            }
        }
        else
        {
            if (MyChildIcon == null)
            {
                MyChildIcon = m_task_board.CreateTribeIcon(this, MyTribe, 
                    gameObject, m_is_enable, m_cur_stars);
            }
            else
            {
                MyChildIcon.UpdateStatus();
            }            

            if (MyChildIcon.IsEnable)
            {
                PlayEffectPoint();
            }
            else
            {
                CloseEffectPoint();
            }
        }
    }

    private void PlayEffectPoint()
    {
        // The null check on m_point_effect means repeated calls never stack a second effect.
        if (PrefabEffectPoint != null && m_point_effect == null)
        {
            m_point_effect = EffectManager.Instance.CreateEffect(
                true, PrefabEffectPoint.gameObject, this.gameObject);
        }
    }

    private void CloseEffectPoint()
    {
        if (m_point_effect != null)
        {
            GameObject.Destroy(m_point_effect.gameObject);
            m_point_effect = null;
        }
    }

    private void RefreshBindTribe(TribeInst tribe_inst)
    {
        this.MyTribe = tribe_inst;
        // Builds a new tribe icon through the board each time. The result is not stored in
        // MyChildIcon.
        m_task_board.CreateTribeIcon(this, MyTribe, this.gameObject, m_is_enable, m_cur_stars);
    }

    #region NetworkDispatcher callbacks

    private void OnGetTribeInstData(TribeInst inst)
    {
        // Only answers data for the tribe instance bound to this task. A zero or negative bound ID
        // never matches.
        if (MyInst != null && MyInst.BindTribeInstID > 0 
            && MyInst.BindTribeInstID == inst.ID)
        {
            RefreshBindTribe(inst);
        }
    }

    private void OnGetPKTribeInstByTaskData(int task_inst_id, TribeInst tribe_inst)
    {
        // Compares the incoming ID with the task's data ID. A null tribe keeps the previous
        // MyTribe, but the icon is still rebuilt.
        if (MyData.ID == task_inst_id)
        {
            if (tribe_inst != null)
            {
                this.MyTribe = tribe_inst;
            }
            m_task_board.CreateTribeIcon(this, MyTribe, this.gameObject, m_is_enable, m_cur_stars);
        }
    }
    #endregion NetworkDispatcher callbacks
}
