/*
 * Moves a task's boat marker along its chain of route points on the task board and plays out its
 * arrival at the end. Create places the boat on the task's current point. GoForward, or the end of
 * each tween, calls GoToNext, which either advances the task locally or asks the server. Both
 * paths end in UpdateGoForwardStatus, which clears fog, tweens the boat, moves the camera and
 * stores the new CurRootSpot. A box on the reached point stops the automatic chaining. Reaching
 * RootStep runs an optional dialog, then a reward window, then refreshes the task list and raises
 * OnBoatFinishRoot.
 */
using UnityEngine;
using System.Collections;

// 任务板上的船
public class UIBoat : MonoBehaviour
{
	public delegate void DgtOnBoatFinishRoot(UIBoat ownerui, CroodsLibs.TaskInst task_inst);
	/// <summary>
	/// Raised once the end reward window closes, after the task list has been refreshed.
	/// </summary>
	public static DgtOnBoatFinishRoot OnBoatFinishRoot;

	public UISprite UISpriteIcon;
	public AudioClip AudioClipArrive;

	private UITaskBoard m_task_board;
	private CroodsLibs.TaskInst m_task_inst;
	
	private CroodsLibs.BoxInst m_cur_box_inst;

	private TweenPosition m_boat_tw_position;

	private int m_cur_position = 0;  // 从0开始
	private UIBoatRootItem m_boat_root_item = null;

	private UIRootBoxItem m_cur_box_item = null;
	
	/// <summary>
	/// Tracks the mirror state of UISpriteIcon, where true means the unflipped scale (1,1,1). It
	/// changes only when horizontal movement reverses, so purely vertical moves keep the last
	/// facing.
	/// </summary>
	private bool m_cur_face_to_left = true;  // 当前朝左

	// Use this for initialization
	void Awake()  
	{
		// 网络事件订阅
		if (NetworkDispatcher.Instance != null) {
			NetworkDispatcher.Instance.OnTaskBoatGoForwardData += OnTaskBoatGoForwardData;
		}
		
		m_boat_tw_position = gameObject.GetComponent<TweenPosition>();
		if (m_boat_tw_position != null) {
			// Stops the tween from playing on spawn; it runs only after UpdateGoForwardStatus
			// fills in its from and to points.
			m_boat_tw_position.enabled = false;
		}
	}

    void OnDestroy()
    {
		// 网络事件订阅
		if (NetworkDispatcher.Instance != null) {
			NetworkDispatcher.Instance.OnTaskBoatGoForwardData -= OnTaskBoatGoForwardData;
		}
	}

	public void Create(UITaskBoard board, CroodsLibs.TaskInst task_inst)
	{
		m_task_board = board;
		m_task_inst = task_inst;
		
		m_boat_root_item = m_task_board.FindBoatRootByPosition (task_inst.ProtoID, task_inst.CurRootSpot);
		if (m_boat_root_item != null) {
			transform.localPosition = m_boat_root_item.transform.localPosition;
			
			Vector2 from_pos = Vector2.zero;

			// Spot 0 has no earlier route point, so the heading is taken from the parent task's
			// prefab position; on any other spot it is taken from the previous point, spot - 1.
			if (task_inst.CurRootSpot == 0) {  // 当前还在船头
				CroodsLibs.LocalData.TaskData root_data = CroodsLibs.LocalDataManager.Instance.DataBank.TaskDB[task_inst.MyData.ParentID];

				GameObject item = (GameObject)ResourceManager.Instance.Load(ResourceManager.ResourceType.Task, root_data.PrefabName);
				from_pos = item.transform.localPosition;
			}
			else {
				UIBoatRootItem item = m_task_board.FindBoatRootByPosition(task_inst.ProtoID, task_inst.CurRootSpot - 1);
				from_pos = item.transform.localPosition;
			}

			// 计算方向
			UpdateBoatDirection(from_pos, transform.localPosition);

			// 查找当前是否有要打开的宝箱或海盗
			SearchCurRootBox();
		}
    }
	
	/// <summary>
	/// A pirate box on the current point is opened instead of moving; any other box, or none, lets
	/// the boat advance.
	/// </summary>
	public void GoForward()
	{
		// 如果是一个海盗宝箱，先暂停，点击宝箱后再前进
		if (m_cur_box_item != null && m_cur_box_item.MyInst != null && m_cur_box_item.MyInst.MyType == CroodsLibs.BoxType.Pirate) {
			// 打开海盗宝箱
			m_cur_box_item.OnClickBox();
		}
		else {
			GoToNext();
		}
	}
	
	// 移动到下一站
	private bool GoToNext()
	{
		// Returns true when a move was started or requested, and false when no route point is set
		// or CurRootSpot has reached RootStep. Offline the task instance advances itself and the
		// result is applied at once; online only a request is sent, and the move arrives through
		// OnTaskBoatGoForwardData.
		bool result = false;
		
		if (m_boat_root_item == null) {
			return result;
		}

		// 没有到终点前，可以一直前进
		if (m_task_inst.CurRootSpot < m_task_inst.MyData.RootStep) {
			// 单机模式直接走
			if (!AccountInfo.WorkingOnNetwork) {
				int next_position = m_task_inst.GoForwardBoat();
				UpdateGoForwardStatus(next_position);
			}
			// 网络模式服务器会推消息
			else {
				NetworkDispatcher.Instance.SubmitTaskInstForwardBoat(m_task_inst.ID);
				
				Common.DebugLog(LogLevel.Log, "SubmitTaskInstForwardBoat : " + m_task_inst.ID + ", CurRootSpot = " + m_task_inst.CurRootSpot);
			}

			result = true;
		}

		return result;
	}
	
	protected void OnTaskBoatGoForwardData(int task_inst_id, int next_root)
	{
		Common.DebugLog(LogLevel.Log, "OnTaskBoatGoForwardData : " + task_inst_id + ", next_root = " + next_root);
		// Ignores pushes for other tasks and any next_root that is not beyond the current spot, so
		// a repeated or stale push cannot move the boat twice or backwards.
		if (task_inst_id == m_task_inst.ID && m_task_inst.CurRootSpot < next_root) {  // 只有一个boat，所以CurRootSpot即表示位置也表示boat的ID
			UpdateGoForwardStatus(next_root);
		}
	}

	// 更新前进后的状态
	protected void UpdateGoForwardStatus(int next_position)
	{
		// 已经达到终点
		if (next_position >= m_task_inst.MyData.RootStep) {
			// 达到终点，立刻解迷雾
			UITaskItem task_item = m_task_board.FindTaskItem(m_task_inst.MyData.ID);
			// The end handling runs before the move below, so the fog clears and the dialog or
			// reward window opens while the boat is still tweening to its last point.
			if (task_item != null) {
				m_task_board.ImmediatelyClearFog(task_item.transform.localPosition);
			}

			// 网络模式刷新下终点任务
			if (AccountInfo.WorkingOnNetwork) {
				// Online, the finished instance is fetched again from the server and the island
				// rewards are added to the tribe storage.
				NetworkDispatcher.Instance.SubmitGetTaskInstByID(m_task_inst.ID);

				// 添加奖励
				m_task_board.MyTribe.AddStorage(m_task_inst.GetIslandTaskRewards());
			}

			// 显示对话
			if (m_task_inst.MyData.OpenDialogID > 0) {
				UIGodDialog ui_dialog = Common.Instance.ShowGodDialog (m_task_inst.MyData.OpenDialogID);
				ui_dialog.OnDialogFinish = OnEndDialogFinish;
			}
			else {
				OnEndDialogFinish();
			}

			// 播放到达音效
			if (AudioClipArrive != null) {
				NGUITools.PlaySound(AudioClipArrive);
			}
		}

		m_boat_root_item = m_task_board.FindBoatRootByPosition (m_task_inst.ProtoID, next_position);

		// 解位置上的迷雾
		m_boat_root_item.SetVisible (true);
		m_task_board.ImmediatelyClearFog(m_boat_root_item.transform.localPosition);
		
		// 显示下一站
		m_cur_box_inst = null;
		// The box state is cleared before searching because SearchCurRootBox keeps the old values
		// when the new point has no box.
		m_cur_box_item = null;
		if (m_boat_root_item != null) {
			// 查找当前是否有要打开的宝箱或海盗
			SearchCurRootBox();
			if (m_cur_box_item != null) {
				StartCoroutine(WaitToShowBox(m_cur_box_item));
			}
			
			Vector2 from_pos = transform.localPosition;
			Vector2 to_pos = m_boat_root_item.transform.localPosition;
			// 计算方向
			UpdateBoatDirection(from_pos, to_pos);
			
			// 移动到下一个位置
			if (m_boat_tw_position != null) {
				m_boat_tw_position.from = from_pos;
				m_boat_tw_position.to = to_pos;
				m_boat_tw_position.ResetToBeginning();
				m_boat_tw_position.PlayForward();
				
				// Added as one-shot, so each tween fires OnTwPosFinish once and listeners do not
				// pile up across moves.
				EventDelegate.Add (m_boat_tw_position.onFinished, OnTwPosFinish, true);
			}
			m_task_board.MoveCameraTo(m_boat_root_item.transform.localPosition);
			
			// Set after from_pos was read from the current transform; online, this new value is
			// what makes later duplicate pushes fail the check in OnTaskBoatGoForwardData.
			m_task_inst.CurRootSpot = next_position;

			// 解位置上的迷雾
			m_task_board.ImmediatelyClearFog(m_boat_root_item.transform.localPosition);
			
			// 通知船走动
			m_task_board.DoBoatGoForward();
		}
	}
	
	private IEnumerator WaitToShowBox(UIRootBoxItem item)
	{
		// Waits 0.4 seconds (0.04 × 10), so the box appears while the boat slides in.
		yield return new WaitForSeconds(0.04f * 10);
		
		if (item != null) {
			item.ShowRootBox();
		}
	}
	
	// 更新方向
	protected void UpdateBoatDirection(Vector2 from_pos, Vector2 to_pos)
	{
		Vector2 direct = Vector2.ClampMagnitude(to_pos - from_pos, 1);
		// 向量夹角，范围[0, 180]
		float ret = Vector2.Angle(direct, Vector2.up);
		
		// 一共10个方向的图标，分别为0 36 72 108 ... ，每个方向图标变换的范围应该以最相近的方向为中心
		int offset = Mathf.RoundToInt(ret / 36.0f);
		// Vector2.Angle gives 0 to 180 degrees from straight up, so the names run Boat0, Boat36 …
		// Boat180, and left versus right comes from mirroring below. Example: a heading of (1,1)
		// is 45°; 45/36 = 1.25 rounds to 1, giving sprite Boat36.
		int dir = offset * 36;
		if (UISpriteIcon != null) {
			UISpriteIcon.spriteName = "Boat" + dir;
			UISpriteIcon.MakePixelPerfect();

			// Moving right flips the sprite with scale x = -1 and moving left restores it; an
			// equal x leaves it as it is.
			if (to_pos.x > from_pos.x && m_cur_face_to_left) {  // 当前朝左，则向右转
				m_cur_face_to_left = false;
				UISpriteIcon.transform.localScale = new Vector3(-1, 1, 1);
			}
			else if (to_pos.x < from_pos.x && !m_cur_face_to_left) {  // 当前朝右，则向左转
				m_cur_face_to_left = true;
				UISpriteIcon.transform.localScale = new Vector3(1, 1, 1);
			}
		}
	}
	
	// 查找当前是否有要打开的宝箱或海盗
	protected void SearchCurRootBox()
	{
		UIRootBoxItem[] box_list = m_task_board.GetBoxItems(m_task_inst.ID);
		if (box_list != null && box_list.Length > 0) {
			for (int i = 0; i < box_list.Length; ++i) {
				// 确保同一个位置只有一个数据
				CroodsLibs.BoxInst box_inst = box_list[i].MyInst;
				// Takes only the first box whose Position matches the boat's current point.
				if (box_inst.Position == m_boat_root_item.Position) {
					m_cur_box_inst = box_inst;
					m_cur_box_item = box_list[i];
					break;
				}
			}
		}
	}
	
	// 完成后的对话结束后，弹出终点奖励
	private void OnEndDialogFinish()
	{
		// Shows the task's ProductResources; closing that window continues in
		// OnGetEndRewardFinish.
		UIGetReward ui_reward = UIManager.Instance.ShowUIGetReward(m_task_inst.MyData.ProductResources, false);
		ui_reward.OnGetRewardFinish = OnGetEndRewardFinish;
	}

	// 终点任务获取奖励结束
	private void OnGetEndRewardFinish()
	{
		int find_task_id = 0;
		CroodsLibs.LocalData.TaskData[] child_task_data_list = CroodsLibs.LocalDataManager.Instance.DataBank.GetTasksByParent(m_task_inst.MyData.ID);
		// Only the first child task is considered. find_task_id stays 0 when there is no child or
		// the child already has an instance, and that 0 is passed to ShowTaskList.
		if (child_task_data_list != null && child_task_data_list.Length > 0) {  // 默认只有1个
			CroodsLibs.LocalData.TaskData child_task_data = child_task_data_list[0];
			
			// 如果子任务没有开始，解锁完成任务后解锁子任务
			if (m_task_board.MyTribe.FindTaskInstByProtoID(child_task_data.ID) == null) {
				find_task_id = child_task_data.ID;
				
				UITaskItem task_item = m_task_board.FindTaskItem(child_task_data.ID);
				if (task_item != null && task_item.MyChildIcon != null) {
					task_item.MyChildIcon.UpdateStatus();
				}
			}
		}
		
		m_task_board.ShowTaskList(find_task_id);
		
		if (OnBoatFinishRoot != null) {
			OnBoatFinishRoot(this, m_task_inst);
		}
	}

	protected void OnTwPosFinish()
	{
		// Chains the next move after each tween unless a box sits on the reached point or RootStep
		// is reached, which keeps the boat moving from point to point after a single GoForward.
		if (m_cur_box_inst == null) {  // 位置上的宝箱领取完关闭了再前进
			// 已经达到终点，停止
			if (m_task_inst.CurRootSpot >= m_task_inst.MyData.RootStep) {
				return ;
			}
			
			// 没有到终点前，可以一直前进
			GoToNext();
		}
	}
}
