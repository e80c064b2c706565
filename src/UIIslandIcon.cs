/*
 * Shows an island entry on a task board. Whether the tribe's boat route reaches it sets IsEnable,
 * and whether the task passes the home-grade check decides if its name is shown or it appears as a
 * blacked-out "???". OnSelected marks the current island in red.
 */
using UnityEngine;
using System;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class UIIslandIcon : MonoBehaviour
{
	public UILabel UILabelName;
	public UISprite UISpriteBG;
	public UISprite UISpriteIcon;
	public UIButton UIBtnClick;

	private bool m_is_enable;

	private TaskData m_target_data;

	private UITaskBoard m_task_board;

	private Color m_title_color;

	public bool IsEnable { get { return m_is_enable; } }
	public TaskData MyData { get { return m_target_data; } }

	public void Create(UITaskBoard task_board, TaskData island_data)
	{
		m_task_board = task_board;
		m_target_data = island_data;
		m_is_enable = TaskInfo.Instance.ValidBoatRoot(m_task_board.MyTribe.ID, m_target_data.ID);
		bool is_valid_task = TaskInfo.Instance.ValidTaskByHomeGrade(m_task_board.MyTribe.ID, m_target_data.ID);

		if (UISpriteIcon != null)
		{
			// Seeding Unity's shared Random with the task ID gives each island the same icon on
			// every call, one of "Island0" to "Island4". It also reseeds every later Random call.
			UnityEngine.Random.seed = m_target_data.ID;
			UISpriteIcon.spriteName = "Island" + UnityEngine.Random.Range(0, 5).ToString();
		}
		if (UILabelName != null)
		{
			// The label's original colour is saved before any change, so OnSelected can restore it
			// when the island is not current.
			m_title_color = UILabelName.color;
		}

		if (is_valid_task)
		{
			if (UILabelName != null)
			{
				UILabelName.text = m_target_data.Name;
			}
		}
		else
		{
			if (UILabelName != null)
			{
				UILabelName.text = "???";
			}
			if (UISpriteBG != null)
			{
				UISpriteBG.color = Color.black;
			}
			if (UISpriteIcon != null)
			{
				UISpriteIcon.color = Color.black;
			}
		}
	}

	public void OnSelected(bool is_current)
	{
		if (UIBtnClick != null)
		{
			UIBtnClick.normalSprite = is_current ? "BGBlockOn" : "BGBlock";
		}
		if (UILabelName != null)
		{
			UILabelName.color = is_current ? Color.red : m_title_color;
		}
	}
}
