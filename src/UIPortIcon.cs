/*
 * Shows one port or island icon on the task map, keeps track of whether its task is unlocked and,
 * for port tasks, shows a badge with the number of ready child tasks. Create links it to a
 * UITaskItem and its TaskData and must run before any event arrives, since every handler reads
 * m_task_data. The boat-port validation reply sets the enabled flag and, on success, requests the
 * task instances for the port and each child. Task-instance replies then trigger a recount. A
 * click shows a warning for island tasks, a lock message or a go-home prompt while disabled, or
 * for enabled ports an optional opening dialog followed by the port panel.
 */
using UnityEngine;

using CroodsLibs;
using static CroodsLibs.LocalData;

public class UIPortIcon : MonoBehaviour
{
    public UISprite UISpriteIcon;
    public UINums UINumsIcon;
    /// <summary>
    /// Comes from Create, from the validation replies, or from the task item through UpdateStatus.
    /// </summary>
    private bool m_is_enable;
    private TaskData m_task_data;
    private UITaskBoard m_task_board;
    private UITaskItem m_task_item;

    public bool IsEnable
    {
        get { return m_is_enable; }
    }

    void Awake()
    {
        if (NetworkDispatcher.Instance != null)
        {
            NetworkDispatcher.Instance.OnValidBoatRootData += new NetworkDispatcher.DgtOnValidBoatRootData(OnValidBoatRootData);
            NetworkDispatcher.Instance.OnValidBoatPortData += new NetworkDispatcher.DgtOnValidBoatPortData(OnValidBoatPortData);
            NetworkDispatcher.Instance.OnGetTaskInstByTribeData += new NetworkDispatcher.DgtOnGetTaskInstByTribeData(OnGetTaskInstByTribeData);
            NetworkDispatcher.Instance.OnGetTaskInstData += new NetworkDispatcher.DgtOnGetTaskInstData(OnGetTaskInstData);
            NetworkDispatcher.Instance.OnFinshTaskInstData += new NetworkDispatcher.DgtOnFinshTaskInstData(OnFinshTaskInstData);
        }
    }

    void OnDestroy()
    {
        if (NetworkDispatcher.Instance != null)
        {
            NetworkDispatcher.Instance.OnValidBoatRootData -= new NetworkDispatcher.DgtOnValidBoatRootData(OnValidBoatRootData);
            NetworkDispatcher.Instance.OnValidBoatPortData -= new NetworkDispatcher.DgtOnValidBoatPortData(OnValidBoatPortData);
            NetworkDispatcher.Instance.OnGetTaskInstByTribeData -= new NetworkDispatcher.DgtOnGetTaskInstByTribeData(OnGetTaskInstByTribeData);
            NetworkDispatcher.Instance.OnGetTaskInstData -= new NetworkDispatcher.DgtOnGetTaskInstData(OnGetTaskInstData);
            NetworkDispatcher.Instance.OnFinshTaskInstData -= new NetworkDispatcher.DgtOnFinshTaskInstData(OnFinshTaskInstData);
        }
    }

    public void Create(UITaskBoard board, UITaskItem item, bool is_enable)
    {
        m_task_board = board;
        m_is_enable = is_enable;
        m_task_data = item.MyData;
        m_task_item = item;

        if(UISpriteIcon != null)
        {
            UISpriteIcon.spriteName = m_task_data.Icon;
            UISpriteIcon.MakePixelPerfect();
        }
        UpdatePortState();
    }

    /// <summary>
    /// This reply only updates the flag and does not recount the badge.
    /// </summary>
    void OnValidBoatRootData(int tribe_inst_id, int task_id, bool is_succeed)
    {
        if (m_task_data.ID == task_id)
        {
            m_is_enable = is_succeed;
        }
    }

    /// <summary>
    /// When the port validates, its own instance and one instance for each child task are
    /// requested. Those replies arrive in OnGetTaskInstByTribeData, and the badge is recounted now
    /// either way.
    /// </summary>
    void OnValidBoatPortData(int tribe_inst_id, int task_id, bool is_succeed)
    {
        if (m_task_data.ID == task_id)
        {
            m_is_enable = is_succeed;
            if (m_is_enable)
            {
                NetworkDispatcher.Instance.SubmitTaskInstByTribeInstandProto(m_task_board.MyTribe.ID, task_id);
                TaskData[] sub_tasks = LocalDataManager.Instance.DataBank.GetTasksByParent(m_task_data.ID);
                if (sub_tasks != null && sub_tasks.Length > 0)
                {
                    for (int i = 0; i < sub_tasks.Length; i++)
                    {
                        NetworkDispatcher.Instance.SubmitTaskInstByTribeInstandProto(m_task_board.MyTribe.ID, sub_tasks[i].ID);
                    }
                }
            }
            UpdatePortState();
        }
    }

    /// <summary>
    /// Finishing this port's own task recounts its badge.
    /// </summary>
    void OnFinshTaskInstData(TaskInst inst)
    {
        if (m_task_data.ID == inst.ProtoID)
        {
            UpdatePortState();
        }
    }

    /// <summary>
    /// Recounts for the port's own instance or for any child whose ParentID is this port.
    /// </summary>
    void OnGetTaskInstByTribeData(int tribe_inst_id, int task_id, TaskInst task_inst)
    {
        if(m_task_data.ID == task_id || task_inst.MyData.ParentID == m_task_data.ID)
        {
            UpdatePortState();
        }
    }

    /// <summary>
    /// Only child tasks of this port cause a recount here.
    /// </summary>
    void OnGetTaskInstData(TaskInst task_inst)
    {
        if(task_inst.MyData.ParentID == m_task_data.ID)
        {
            UpdatePortState();
        }
    }

    /// <summary>
    /// Resyncs the flag from the owning task item before recounting.
    /// </summary>
    public void UpdateStatus()
    {
        m_is_enable = m_task_item.IsEnable;
        UpdatePortState();
    }

    /// <summary>
    /// Only port tasks with a badge are counted. A child counts when the player's tribe has its
    /// instance and ValidBoatRoot passes. For example, 3 children, 2 with instances and 1 of those
    /// valid, shows 1. With no children, the badge is left unchanged.
    /// </summary>
    public void UpdatePortState()
    {
        if (m_task_data.MyTaskType == TaskType.Port && UINumsIcon != null)
        {
            TaskData[] sub_tasks = LocalDataManager.Instance.DataBank.GetTasksByParent(m_task_data.ID);
            if (sub_tasks != null && sub_tasks.Length > 0)
            {
                int new_port_nums = 0;
                for (int i = 0; i < sub_tasks.Length; i++)
                {
                    TaskData tdata = sub_tasks[i];
                    TaskInst inst = m_task_board.MyTribe.FindTaskInstByProtoID(tdata.ID);
                    if (inst != null && TaskInfo.Instance.ValidBoatRoot(m_task_board.MyTribe.ID, tdata.ID))
                    {
                        new_port_nums++;
                    }
                }
                UINumsIcon.UpdateNums(new_port_nums);
            }
        }
    }

    void OnClick()
    {
        // Island tasks only show their name as a warning, whether or not they are enabled.
        if (m_task_data.MyTaskType == TaskType.Island)
        {
            CommonNetwork.Instance.BeginWarning(m_task_data.Name, Color.white);
        }
        else if (!m_is_enable)
        {
            // A home grade too low for the task offers a trip home. For example, the task needs 5
            // and home is 3, so the dialog appears. Any other lock shows the generic message.
            if (m_task_data.HomeGrade > m_task_board.MyTribe.GetHomeGrade())
            {                
                string title = string.Format(Localization.Get("TaskLockedByHomeGrade"), m_task_board.MyTribe.GetHomeInst().MyData.Name, m_task_data.HomeGrade);
                string content = string.Format(Localization.Get("TaskLockedByHomeGradeTips"), m_task_board.MyTribe.GetHomeInst().MyData.Name, m_task_data.HomeGrade);
                ConfirmDlg dlg = UIManager.Instance.CreateConfirmDialog(title, content, string.Empty, Localization.Get("GoHome"), Localization.Get("Cancel"));
                dlg.OnDlgConfirm = new ConfirmDlg.DgtOnDlgConfirm(OnConfirmGoHome);
            }
            else
            {
                CommonNetwork.Instance.BeginWarning(Localization.Get("PortLocked"));
            }
        }
        else if (m_task_data.MyTaskType == TaskType.Port)
        {
            if (m_task_data.OpenDialogID > 0)
            {
                TaskInst task_inst = m_task_board.MyTribe.FindTaskInstByProtoID(m_task_data.ID);
                // The opening dialog plays only before the port has any stars; a port whose task
                // instance has not arrived yet counts as having none.
                if (task_inst == null || task_inst.FinishStars == 0)
                {
                    UIGodDialog dialog = Common.Instance.ShowGodDialog(m_task_data.OpenDialogID);
                    dialog.OnDialogFinish = new UIGodDialog.DgtOnDialogFinish(OnDialogFinished);
                }
                else
                {
                    OnDialogFinished();
                }
            }
            else
            {
                OnDialogFinished();
            }
        }        
    }

    /// <summary>
    /// Only a confirm leaves for home; a cancel does nothing.
    /// </summary>
    private void OnConfirmGoHome(bool confirm)
    {
        if(confirm)
        {
            m_task_board.OnClickBackToHome();
        }
    }

    /// <summary>
    /// Opens the port panel on the UI layer and moves the camera to the task item's local position.
    /// </summary>
    private void OnDialogFinished()
    {
        m_task_board.ShowPortInfo(m_task_data, Common.Instance.UILayer);
        m_task_board.MoveCameraTo(m_task_item.transform.localPosition);
    }

    /// <summary>
    /// Gestures that start on the icon are passed to the map controller so the map still pans.
    /// </summary>
    void OnDrag(Vector2 delta)
    {
        if (m_task_board != null)
        {
            m_task_board.DragMapControler.OnDrag(delta);
        }
    }

    void OnPress(bool isDown)
    {
        if (m_task_board != null)
        {
            m_task_board.DragMapControler.OnPress(isDown);
        }
    }
}
