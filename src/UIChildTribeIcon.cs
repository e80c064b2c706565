/*
 * Draws one node of the task board: the player's own tribe, another tribe, or a task or its
 * current enemy. It also wires the node's click to the board. UpdateStatus picks the click
 * callback first, then hands off to one of the three Update…Icon methods, which reuse that
 * callback for the title button they create. Network and task events run the same path again when
 * a matching task instance finishes or awaited tribe data arrives. The node also handles gathering
 * a tribe's tribute with a float-up label, and forwards drags and presses so the map still pans
 * over it.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIChildTribeIcon : MonoBehaviour
{
	public UINums UINumsIcon;
	public GameObject PrefabTributeIcon;
	public GameObject PrefabEffectEmptyWoods;
	public GameObject PrefabEffectEmptyMoney;
    public UISprite UISpriteBuilding;
    public UISprite UISpriteBG;
    public UISprite UISpriteIcon;
    public GameObject IconRoot;
    public UIButton UIBtnClick;
    public List<UISprite> UISpriteStarList;

	[HideInInspector] public CroodsLibs.LocalData.TaskData MyTaskData;
	[HideInInspector] public CroodsLibs.TaskInst MyTaskInst;
	[HideInInspector] public CroodsLibs.TribeInst MyTribeInst;
	[HideInInspector] public UIGameBehavier OwnerUI;
	
	private GameObject m_cur_tribute_item = null;
	
	private UITaskBoard m_task_board;

	/// <summary>
	/// The methods that create a title destroy the previous one first, so the node keeps at most
	/// one title.
	/// </summary>
	private UIRootBoxTitle m_box_title = null;
	private UITaskItem m_task_item;

	/// <summary>
	/// Starts as the value passed to Create. UpdateStatus then recomputes it from the parent and
	/// home-grade checks, and UpdateTaskDataIcon may override it again.
	/// </summary>
	private bool m_is_enable = false;
	
    public GameObject PrefabLableAddProductNum;

	// 针对部落船相关功能，船走到对应位置会清除迷雾
	private BoxCollider m_box_collider;
	
	/// <summary>
	/// Chosen in UpdateStatus and reused for title buttons; null means the node takes no clicks.
	/// </summary>
	private EventDelegate.Callback m_click_callback = null;
	/// <summary>
	/// Tribe id that OnGetTribeInstData waits for; it is reset to 0 after a match.
	/// </summary>
	private int m_wait_pk_home_tribe_inst_id = 0;
 
	public UITaskItem MyTaskItem
	{
		get { return m_task_item; }
	}

	public bool IsEnable
	{
		get { return m_is_enable; }
	}

    void Awake()
    {
		// The event is static, so OnDestroy must remove this handler or the event would keep
		// calling the destroyed icon.
		CroodsLibs.TaskInst.OnTaskEnermyTribeUpdate += OnTaskEnermyTribeUpdate;

		// 网络事件订阅
		if (NetworkDispatcher.Instance != null) {
			NetworkDispatcher.Instance.OnGetTribeInstData += OnGetTribeInstData;
			NetworkDispatcher.Instance.OnRefreshEnermyTribeData += OnRefreshEnermyTribeData;
			NetworkDispatcher.Instance.OnFinshTaskInstData += OnFinshTaskInstData;
		}
		
		m_box_collider = GetComponent<BoxCollider>();
    }

    void OnDestroy()
    {
		CroodsLibs.TaskInst.OnTaskEnermyTribeUpdate -= OnTaskEnermyTribeUpdate;

		// 网络事件订阅
		if (NetworkDispatcher.Instance != null) {
			NetworkDispatcher.Instance.OnGetTribeInstData -= OnGetTribeInstData;
			NetworkDispatcher.Instance.OnRefreshEnermyTribeData -= OnRefreshEnermyTribeData;
			NetworkDispatcher.Instance.OnFinshTaskInstData -= OnFinshTaskInstData;
		}
	}

	public void Create(UITaskBoard owner_ui, UITaskItem item, CroodsLibs.LocalData.TaskData task_data, CroodsLibs.TribeInst tribe_inst, bool enable, int stars)
	{
		OwnerUI = owner_ui;
		m_task_board = owner_ui;
		MyTribeInst = tribe_inst;
		MyTaskData = task_data;
		m_task_item = item;
		m_is_enable = enable;
		
		// Create only stores its inputs; all display work happens in UpdateStatus, which the event
		// handlers call again later.
		UpdateStatus();
	}
	
	public void UpdateStatus()
	{
		bool enable = false;
		
		// The instance is looked up only while enabled; otherwise MyTaskInst keeps what an earlier
		// call found.
		if (MyTaskData != null && m_is_enable) {
			MyTaskInst = m_task_board.MyTribe.FindTaskInstByProtoID(MyTaskData.ID);
		}
		// 已经完成
		if ((MyTaskInst != null && MyTaskInst.FinishStars > 0) || (MyTribeInst != null && MyTribeInst.ID == AccountInfo.TribeInstID)) {
			// Finished tasks and the player's own tribe open the tribe view; every other node
			// opens the task.
			m_click_callback = m_task_board.OnClickTribe;
		} else {
			m_click_callback = m_task_board.OnClickTask;
		}
		
		// 部落船返回的部落数据
		if (MyTribeInst != null && MyTribeInst.ID == AccountInfo.TribeInstID) {
			UpdateHomeTribeIcon(MyTribeInst);
		} else {
            if (MyTaskData != null)
            {
                // enable only decides whether the click callback stays. m_is_enable also needs the
                // home-grade check, and it drives the icon drawing.
                enable = CroodsLibs.TaskInfo.Instance.ValidTaskByParent(m_task_board.MyTribe.ID, MyTaskData.ID);
                m_is_enable = enable && CroodsLibs.TaskInfo.Instance.ValidTaskByHomeGrade(m_task_board.MyTribe.ID, MyTaskData.ID);

                if (!enable)
                {
                    m_click_callback = null;
                }

                // 任务模板数据
                if (MyTaskInst == null || MyTaskInst.FinishStars <= 0 && MyTaskData.MyTaskType != CroodsLibs.LocalData.TaskType.Empty)
                {
                    // Because && binds tighter than ||, the template icon is used when there is no
                    // instance, or when the instance has no stars and the type is not Empty.
                    // Finished or Empty-type tasks go on to the enemy and tribe branches.
                    UpdateTaskDataIcon(MyTaskData, m_is_enable);
                }
                else
                {
                    // An enemy on the task that is not the player's own tribe is drawn from the
                    // TaskDB entry keyed by CurEnermyTribeID, always as enabled. Ids missing from
                    // TaskDB draw nothing.
                    if (MyTaskInst.CurEnermyTribeID > 0 && MyTaskInst.CurEnermyTribeID != AccountInfo.TribeInstID)
                    {
                        if (MyTaskData.MyTaskType == CroodsLibs.LocalData.TaskType.Boss || MyTaskData.MyTaskType == CroodsLibs.LocalData.TaskType.Elite || MyTaskData.MyTaskType == CroodsLibs.LocalData.TaskType.Empty)
                        {
                            // 当前是否存在敌人
                            if (CroodsLibs.LocalDataManager.Instance.DataBank.TaskDB.ContainsKey(MyTaskInst.CurEnermyTribeID))
                            {
                                CroodsLibs.LocalData.TaskData enermy_task_data = CroodsLibs.LocalDataManager.Instance.DataBank.TaskDB[MyTaskInst.CurEnermyTribeID];

                                UpdateTaskDataIcon(enermy_task_data, true);
                            }
                        }
                        else if (MyTaskData.MyTaskType == CroodsLibs.LocalData.TaskType.Battle)
                        {
                            if (CroodsLibs.LocalDataManager.Instance.DataBank.TaskDB.ContainsKey(MyTaskInst.CurEnermyTribeID))
                            {
                                CroodsLibs.LocalData.TaskData enermy_task_data = CroodsLibs.LocalDataManager.Instance.DataBank.TaskDB[MyTaskInst.CurEnermyTribeID];

                                UpdateTaskDataIcon(enermy_task_data, true);
                            }
                        }
                    }
                    else if (MyTribeInst != null && MyTribeInst.ParentID == AccountInfo.TribeInstID)
                    {
                        // 几种特殊类型
                        UpdateOtherTribeIcon(MyTribeInst);
                    }
                    else
                    {
                        // A finished task with no enemy and no child tribe of the player hides the
                        // whole node; UpdateTaskDataIcon reactivates it when it later draws a
                        // title.
                        gameObject.SetActive(false);
                    }
                }
            }

            if (UINumsIcon != null)
            {
                UINumsIcon.UpdateNums(0);
            }
		}
		
		// Clearing first stops repeated UpdateStatus calls from stacking the same callback on the
		// button.
		UIBtnClick.onClick.Clear();
		if (m_click_callback != null) {
			EventDelegate.Add (UIBtnClick.onClick, m_click_callback);
		}
	}
	
	// 1、本方部落
	private void UpdateHomeTribeIcon(CroodsLibs.TribeInst tribe_inst)
	{
		if (UISpriteBG != null) {
			UISpriteBG.enabled = false;
		}
		if (UISpriteIcon != null) {
			UISpriteIcon.gameObject.SetActive (false);
		}
		if (UISpriteBuilding != null) {
			UISpriteBuilding.spriteName = "Home";
			UISpriteBuilding.MakePixelPerfect();
		}
		
		if (m_box_title != null) {
			Destroy(m_box_title.gameObject);
		}
		// The home node shows only the localized MyTribe title, with no icon and grade 0, next to
		// the Home building sprite.
		m_box_title = m_task_board.CreateBoxTitle(gameObject, Localization.Get("MyTribe"), string.Empty, 0, false, false, false);
	}
	
	// 2、其他主城部落
	private void UpdateOtherTribeIcon(CroodsLibs.TribeInst tribe_inst)
	{
		// 部落头像
		string icon_name = string.Empty;
		if (tribe_inst.MasterAvatarInst != null) {
			icon_name = tribe_inst.MasterAvatarInst.MyData.Icon;
		}
		else if (tribe_inst.MyData != null) {
			// When there is no live master avatar instance, the icon comes from AvatarDB using the
			// tribe data's MasterID.
			CroodsLibs.LocalData.AvatarData avatar_data = CroodsLibs.LocalDataManager.Instance.DataBank.AvatarDB[tribe_inst.MyData.MasterID];
			icon_name = avatar_data.Icon;	
		}

		if (UISpriteIcon != null) {
			UISpriteIcon.spriteName = icon_name;
		}
		if (UISpriteBG != null) {
			UISpriteBG.enabled = true;
			// The background is red when the tribe's lord is another player and green when the
			// player is the lord.
			UISpriteBG.spriteName = tribe_inst.LordTribeInstID != AccountInfo.TribeInstID ? "IconBGSmallRed" : "IconBGSmallGreen";
		}

		// 别人领地显示文本
		if (tribe_inst.LordTribeInstID != AccountInfo.TribeInstID) {
			if (m_box_title != null) {
				Destroy(m_box_title.gameObject);
			}
			// Only tribes under another lord get a name-and-grade title; a tribe the player rules
			// keeps any earlier title.
			m_box_title = m_task_board.CreateEnermyTitle(gameObject, tribe_inst.Name, string.Empty, tribe_inst.Grade, false, true);
			if (m_box_title.UIBtnIcon != null && m_click_callback != null) {
				EventDelegate.Add(m_box_title.UIBtnIcon.onClick, m_click_callback);
			}
		}
	}
	
	// 3、任务模块
	private void UpdateTaskDataIcon(CroodsLibs.LocalData.TaskData task_data, bool enable)
	{
		m_is_enable = enable;

		// 部落头像
		string icon_name = string.Empty;
		// 指向敌人的任务
		CroodsLibs.TaskInst task_inst = null;
		// For Elite tasks the icon comes from the enemy. The instance whose enemy points at this
		// task is found, and the avatar is taken from that enemy task's EnermyID.
		if (task_data.MyTaskType == CroodsLibs.LocalData.TaskType.Elite) {
			task_inst = m_task_board.MyTribe.FindTaskInstByEnermyID(CroodsLibs.LocalData.TaskType.None, task_data.ID);
			CroodsLibs.LocalData.TaskData enermy_task_data = CroodsLibs.LocalDataManager.Instance.DataBank.TaskDB[task_inst.CurEnermyTribeID];
			if (enermy_task_data.EnermyID > 0) {
				CroodsLibs.LocalData.AvatarData avatar_data = CroodsLibs.LocalDataManager.Instance.DataBank.AvatarDB[enermy_task_data.EnermyID];
				icon_name = avatar_data.Icon;
			}
		}
		else {
			// For other types an avatar is used only when EnermyID is set and present in AvatarDB.
			// Otherwise icon_name stays empty and no title is drawn below.
			if (task_data.EnermyID > 0 && CroodsLibs.LocalDataManager.Instance.DataBank.AvatarDB.ContainsKey(task_data.EnermyID)) {
				task_inst = m_task_board.MyTribe.FindTaskInstByProtoID(task_data.ID);
				if (task_data.EnermyID > 0) {
					CroodsLibs.LocalData.AvatarData avatar_data = CroodsLibs.LocalDataManager.Instance.DataBank.AvatarDB[task_data.EnermyID];
					icon_name = avatar_data.Icon;
				}
			}
		}
		
		// The round icon and its background show only for enabled ChildTribe tasks; every other
		// type hides both.
		if (task_data.MyTaskType == CroodsLibs.LocalData.TaskType.ChildTribe) {
			if (m_is_enable) {
				if (UISpriteIcon != null && !string.IsNullOrEmpty(icon_name)) {
					UISpriteIcon.spriteName = icon_name;
					UISpriteIcon.MakePixelPerfect();
					UISpriteIcon.enabled = true;
				}

				if (UISpriteBG != null) {
					UISpriteBG.enabled = true;
				}
			}
			else {
				if (UISpriteIcon != null) {
					UISpriteIcon.enabled = false;
				}
				
				if (UISpriteBG != null) {
					UISpriteBG.enabled = false;
				}
			}
		}
		else {
			if (UISpriteIcon != null) {
				UISpriteIcon.enabled = false;
			}
			
			if (UISpriteBG != null) {
				UISpriteBG.enabled = false;
			}
		}
		
		// 战斗建筑
		if (UISpriteBuilding != null) {
			// The building sprite is likewise shown only for ChildTribe tasks.
			UISpriteBuilding.enabled = task_data.MyTaskType == CroodsLibs.LocalData.TaskType.ChildTribe;
		}

		if (m_box_title != null) {
			Destroy(m_box_title.gameObject);
		}
		
		// 如果是精英关卡，判断是否已被占领
		double add_elite_duration = 0f;
		if (m_is_enable && task_data.MyTaskType == CroodsLibs.LocalData.TaskType.Elite && task_inst != null) {
			// Seconds since the enemy last changed. At or past EliteTaskDuration the node is
			// disabled. Before that, the remainder becomes a countdown: a duration of 3600 with
			// 1000 elapsed gives 2600 seconds, and the title uses the EliteBG icon.
			double no_remainder_sec = CroodsLibs.CommonManager.Instance.CompareDateTime(task_inst.LastUpdateEnermyTime).TotalSeconds;
			if (no_remainder_sec >= CroodsLibs.CommonManager.Instance.EliteTaskDuration) {
				m_is_enable = false;  // 只有超过时间才能被占领
			}
			else {
				add_elite_duration = CroodsLibs.CommonManager.Instance.EliteTaskDuration - no_remainder_sec;
				icon_name = "EliteBG";
			}
		}


		// 关卡
		if (m_is_enable && !string.IsNullOrEmpty(icon_name)) {
			// A title is drawn only when the node is enabled with a non-empty icon name; this also
			// reactivates a node that UpdateStatus hid.
			if (!gameObject.activeSelf) {
				gameObject.SetActive(true);
			}
			
			int cur_boss_grade = 0;
			bool is_boss = task_data.MyTaskType == CroodsLibs.LocalData.TaskType.Boss || task_data.MyTaskType == CroodsLibs.LocalData.TaskType.Elite;
			if (is_boss) {
				cur_boss_grade = task_data.Grade;
				// Bosses, and Elites in chapter 2, show their grade raised by the instance's
				// finish count: a Grade of 10 finished 3 times shows 13. Other Elites show the
				// plain Grade.
				if (task_data.Chapter == 2 || task_data.MyTaskType == CroodsLibs.LocalData.TaskType.Boss) {  // 章节2要有动态
					if (task_inst != null) {
						cur_boss_grade += task_inst.TotalFinishCount;
					}
				}
			}

			m_box_title = m_task_board.CreateBoxTitle(gameObject, task_data.Name, icon_name, cur_boss_grade, is_boss, true, task_data.MyTaskType == CroodsLibs.LocalData.TaskType.Elite);
			if (m_box_title.UIBtnIcon != null && m_click_callback != null) {
				EventDelegate.Add(m_box_title.UIBtnIcon.onClick, m_click_callback);
			}

			// 倒计时
			if (task_data.MyTaskType == CroodsLibs.LocalData.TaskType.Elite && add_elite_duration > 0) {
				m_box_title.StartCountdown(add_elite_duration);
			}
		}
	}
		
	private void OnGetTribeInstData(CroodsLibs.TribeInst tribe_inst)
	{
		// Acts only on the awaited tribe, then clears the wait so later pushes for it are ignored.
		if (m_wait_pk_home_tribe_inst_id == tribe_inst.ID) {
			UpdateOtherTribeIcon(tribe_inst);
			m_wait_pk_home_tribe_inst_id = 0;
		}
	}
	
	private void OnFinshTaskInstData(CroodsLibs.TaskInst task_inst)
	{
		// Matches by instance ID or by prototype ID, which covers a node that has no instance yet.
		// Forcing m_is_enable lets UpdateStatus look the instance up again.
		if ((MyTaskInst != null && task_inst.ID == MyTaskInst.ID) || (MyTaskData != null && MyTaskData.ID == task_inst.ProtoID)) {
			m_is_enable = true;
			UpdateStatus();
		}
	}
	
	private void OnTaskEnermyTribeUpdate(CroodsLibs.TaskInst task_inst)
	{
		if (MyTaskInst != null && task_inst.ID == MyTaskInst.ID) {
		}
	}
	
	private void OnRefreshEnermyTribeData(int task_inst_id, int enermy_tribe_id)
	{
		if (MyTaskInst != null && task_inst_id == MyTaskInst.ID) {
		}
	}

	// 显示部落可领取的资源
	private void UpdateTributeIcon()
	{
		if (PrefabTributeIcon != null) {
			int count = MyTribeInst.GetCurrentTribute();
			if (count > 0) {
				// The tribute icon is created once, 30 units above the node, and kept while
				// tribute remains; at zero it is destroyed.
				if (m_cur_tribute_item == null) {
					m_cur_tribute_item = Common.CreateObject(PrefabTributeIcon, gameObject);
					m_cur_tribute_item.transform.localPosition = new Vector3(0, 30, 0);
					
					CroodsLibs.LocalData.ProductData data = CroodsLibs.LocalDataManager.Instance.DataBank.ProductDB[5];
					if (data != null) {
						UISprite[] sprites = m_cur_tribute_item.GetComponentsInChildren<UISprite>();
						for (int i = 0; i < sprites.Length; ++i) {
							// Only the first sprite from the AtlasUIProduct atlas gets the
							// product's icon.
							if (sprites[i].atlas.name == "AtlasUIProduct") {
								sprites[i].spriteName = data.Icon;
								break ;
							}
						}
					}
					
					// 添加事件
					UIButton ub = m_cur_tribute_item.GetComponent<UIButton>();
					EventDelegate.Add(ub.onClick, OnClickTribute);
				}
			}
			else {
				if (m_cur_tribute_item != null) {
					Destroy(m_cur_tribute_item);
				}
			}
		}
	}
	
	// 领取部落资源
	public void OnClickTribute()
	{
		// GatherTribute returns the amount taken. A result of 0 or less opens the full-warehouse
		// confirm dialog instead.
		int real_gather = MyTribeInst.GatherTribute();
		if (real_gather > 0) {
			if (AccountInfo.WorkingOnNetwork) {
				NetworkDispatcher.Instance.SubmitGatherTribeRes(MyTribeInst.ID);
			}
			
			if (MyTribeInst.MyData.ProductID == 5 && PrefabEffectEmptyWoods != null) {
				PlayEffectEmpty(PrefabEffectEmptyWoods);
			}
			else if (PrefabEffectEmptyMoney != null) {
				PlayEffectEmpty(PrefabEffectEmptyMoney);
			}

			if (MyTribeInst.MyData != null)
            {
                ShowFloatUpText(MyTribeInst.MyData.ProductID, real_gather);
            }

			// 隐藏可采集
			if (MyTribeInst.GetCurrentTribute() <= 0 && m_cur_tribute_item != null) {
				// The icon is removed only when nothing is left to gather.
				Destroy(m_cur_tribute_item);
			}
		}
		else {
			// 资源满提示
			ConfirmDlg cd = UIManager.Instance.CreateConfirmDialog(Localization.Get("WarehouseIsFull"), string.Empty, Localization.Get("GoToUpgradeWarehouse"), (Dictionary<int, int>)null);
			cd.OnDlgConfirm = OnDlgConfirmProductStoreFull;
		}
	}
	
	private void OnDlgConfirmProductStoreFull(bool confirm)
	{
		if (confirm) {
			// 对话框点确认前往仓库
			Building[] stores = null;
			// The store prototype depends on the tribe's product ID; any other ID finds no store
			// and nothing happens.
			if (MyTribeInst.MyData.ProductID == 5) {
				stores = WorldManager.Instance.FindBuildingsByID(CroodsLibs.CommonManager.Instance.WoodsStoreProtoID);
			} else if (MyTribeInst.MyData.ProductID == 4) {
				stores = WorldManager.Instance.FindBuildingsByID(CroodsLibs.CommonManager.Instance.MoneyStoreProtoID);
			}
			if (stores != null && stores.Length > 0) {
				UIManager.Instance.ClearUIs();
				
				// Clears the open UIs, then opens only the first matching building.
				stores[0].OnClick();
			}
		}
	}
	
	public EffectBase PlayEffectEmpty(GameObject prefab)
	{
		EffectBase eb = null;
		// Returns null when there is no prefab or no HomeManager instance.
		if (prefab != null && HomeManager.Instance != null) {
			eb = EffectManager.Instance.CreateEffect(true, prefab, gameObject);
		}
		return eb;
	}
	
	protected void ShowFloatUpText(int productId, int count)
	{
		if (PrefabLableAddProductNum != null) {
			GameObject fx = Common.CreateObject(PrefabLableAddProductNum, gameObject);
			fx.transform.localPosition = new Vector3(0, 0, 0);
			UILabel label = fx.GetComponent<UILabel>();
			TweenPosition tw_pos = fx.GetComponent<TweenPosition>();
			// The label rises 100 units from the node's centre and reads, for example, "name + 25"
			// for a gather of 25.
			tw_pos.from = fx.transform.localPosition;
			tw_pos.to = fx.transform.localPosition + new Vector3(0, 100, 0);
			
			CroodsLibs.LocalData.ProductData data = CroodsLibs.LocalDataManager.Instance.DataBank.ProductDB[productId];
			label.text = data.Name + " + " + count;
			
			label.gameObject.SetActive (true);
			label.gameObject.GetComponent<TweenPosition>().ResetToBeginning();
			label.gameObject.GetComponent<TweenPosition>().PlayForward();
		}
	}

	private void OnDrag(Vector2 delta)
	{
		// Forwarding drag and press lets the board map pan even when the touch starts on this
		// node.
		if (m_task_board != null) {
			m_task_board.DragMapControler.OnDrag(delta);
		}
    }
	
	private void OnPress(bool isDown)
	{
		if (m_task_board != null) {
			m_task_board.DragMapControler.OnPress(isDown);
		}
	}
}
