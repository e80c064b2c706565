/*
 * Shows the time left until a task's enemies refresh, with the diamond price for that time,
 * updated once per second. Create finds the player's task instance by proto ID and starts the
 * UpdateRepeat timer, or destroys the panel at once if there is none. Dragging or clicking the
 * task board, or pressing close, also destroys it.
 */
using UnityEngine;
using CroodsLibs;

public class UITaskWaiting : MonoBehaviour
{
    public UILabel UILabelTime;
    public UILabel UILabelDiamond;

    UITaskBoard m_task_board = null;
    TaskInst m_task_inst = null;

    void Awake()
    {
        UITaskDrag.OnTaskBoardOnDrag += OnTaskBoardOnDrag;
        UITaskDrag.OnTaskBoardOnClick += OnTaskBoardOnClick;
    }

    void OnDestroy()
    {
        UITaskDrag.OnTaskBoardOnDrag -= OnTaskBoardOnDrag;
        UITaskDrag.OnTaskBoardOnClick -= OnTaskBoardOnClick;
    }

    void OnTaskBoardOnDrag(bool ondrag)
    {
        CloseUI();
    }

    void OnTaskBoardOnClick()
    {
        CloseUI();
    }

    public void OnClickBtnClose()
    {
        CloseUI();
    }

    public virtual void Create(UITaskBoard board, int task_id)
    {
        m_task_board = board;
        m_task_inst = m_task_board.MyTribe.FindTaskInstByProtoID(task_id);
        if (m_task_inst != null)
        {
            InvokeRepeating("UpdateRepeat", 0, 1);
        }
        else
        {
            CloseUI();
        }
    }

    void UpdateRepeat()
    {
        // Rounds up so a fraction of a second still shows and is priced as a full second.
        int remain_seconds = (int)Mathf.CeilToInt(m_task_inst.RemainRefreshEnermyTime);
        if (UILabelTime != null)
            UILabelTime.text = Common.GetTimeStringBySeconds(remain_seconds, false);
        if (UILabelDiamond != null)
            UILabelDiamond.text = CommonManager.Instance.ConvertTimeToDiamond(remain_seconds).ToString();
    }

    protected void CloseUI()
    {
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Shows the diamond-shortage dialog when the player's tribe cannot pay the price for the
    /// remaining time. The panel closes in every case.
    /// </summary>
    public void OnClickDiamond()
    {
        int remain_seconds = (int)Mathf.CeilToInt(m_task_inst.RemainRefreshEnermyTime);
        int diamond_nums = CommonManager.Instance.ConvertTimeToDiamond(remain_seconds);
        if (m_task_board.MyTribe.Diamond >= diamond_nums)
        {
        }
        else
        {
            UIManager.Instance.ShowDiamondNotEnoughDialog();
        }
        CloseUI();
    }
}
