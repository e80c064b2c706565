/*
 * Marks one route point of a task's boat path, keeps its index in Position and shows its icon once
 * revealed.
 */
using UnityEngine;

// 任务的航行点
public class UIBoatRootItem : MonoBehaviour
{
	public UISprite UISpriteIcon;
	
	private UITaskBoard m_task_board;
	private CroodsLibs.TaskInst m_task_inst;
	[HideInInspector] public int Position;

    public void Create(UITaskBoard board, CroodsLibs.TaskInst task_inst, int position)
	{
		Position = position;
		m_task_board = board;
		m_task_inst = task_inst;
		
		if (UISpriteIcon != null) {
			UISpriteIcon.gameObject.SetActive(false);
		}
		
		// 当前处于的位置前面的Root全部解锁
		if (m_task_inst.CurRootSpot > Position) {
			// Only points strictly before CurRootSpot start visible; UIBoat reveals each later
			// point when it moves there.
			SetVisible(true);
		}
	}

	public void SetVisible(bool visible)
	{
		if (UISpriteIcon != null) {
			UISpriteIcon.gameObject.SetActive(visible);
		}
	}
}
