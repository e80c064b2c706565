/*
 * Shows a popup for one defended combat: enemy name, result title, end time, diamond reward, lost
 * resources and attacking warriors. Create must run before any click handler, because they all
 * read the stored combat and owner board. Claiming the reward raises the static OnGetCombatReward
 * event so list views can refresh. Before a replay, both tribes of the combat must be loaded;
 * missing ones are requested over the network and replies are counted until none are awaited.
 * Dragging or closing the task board destroys the popup.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class UICombatTips : MonoBehaviour
{

	public UILabel UILabelTitle;
	public UILabel UILabelDatetime;
	public UILabel UILabelPoints;
	public UILabel UILabelDiamonds;
	public GameObject RewardRoot;
	public UIButton UIBtnReplay;

	public GameObject PrefabWarriorIcon;
	public GameObject WarriorRoot;
	public UILabel UILabelGrade;
	public UILabel UILabelEnermyName;

	public GameObject ResourceRoot;
	public GameObject PrefabResourceItem;

	private CombatInst m_combat_inst;
	/// <summary>
	/// Owner board; it receives the replay request and is passed to the warrior icons.
	/// </summary>
	private UITaskBoard m_task_board;

	public delegate void DgtOnGetCombatReward(CombatInst inst);
	public static DgtOnGetCombatReward OnGetCombatReward;

	private List<GameObject> m_resource_obj_list = new List<GameObject>();

	private bool m_is_revenge;
	private int m_wait_datas;
	private bool m_wait_my_tribe;
	private bool m_wait_target_tribe;

	/// <summary>
	/// Hooks static and dispatcher events; OnDestroy removes the same handlers so a destroyed popup
	/// is not called back.
	/// </summary>
	private void Awake ()
	{
		UITaskDrag.OnTaskBoardOnDrag+=OnTaskBoardOnDrag;
		UITaskBoard.OnTaskBoardClosed+=OnTaskBoardClosed;
		if (NetworkDispatcher.Instance != null)
			NetworkDispatcher.Instance.OnGetTribeInstData += OnGetTribeInstData;
	}


	private void OnDestroy ()
	{
		UITaskDrag.OnTaskBoardOnDrag-=OnTaskBoardOnDrag;
		UITaskBoard.OnTaskBoardClosed-=OnTaskBoardClosed;
		if (NetworkDispatcher.Instance != null)
			NetworkDispatcher.Instance.OnGetTribeInstData -= OnGetTribeInstData;
	}

	private void OnTaskBoardOnDrag (bool drag)
	{
		if (drag) {
			this.CloseUI ();
		}
	}
	
	
	private void CloseUI ()
	{
		Destroy (gameObject);
	}


	
	public void OnClickClose ()
	{
		CloseUI ();
	}
	
	
	public void Create (UITaskBoard owner, CombatInst combat_inst)
	{
		m_task_board = owner;
		m_combat_inst = combat_inst;

		if (UILabelEnermyName != null) {
			UILabelEnermyName.text = m_combat_inst.MyTribeName;
		}

		if (UILabelTitle != null) {
			UILabelTitle.text = Common.Instance.GetCombatDefenseMessage (m_combat_inst, !m_combat_inst.AttackWin);
		}
		if (UILabelDatetime != null) {
			// The start time is an OLE Automation date; adding TotalTime seconds gives the
			// combat's end, shown relative to now.
			UILabelDatetime.text = Common.Instance.GetTimeStringFromNow (DateTime.FromOADate (m_combat_inst.StartTimeOA).AddSeconds (m_combat_inst.TotalTime));
		}
		
		if (UILabelPoints != null) {
			UILabelPoints.gameObject.SetActive (false);
		}

		if (RewardRoot != null) {
			RewardRoot.SetActive (m_combat_inst.DefenceDiamonds > 0);
		}
		if (UILabelDiamonds != null) {
			if (m_combat_inst.DefenceDiamonds > 0) {
				UILabelDiamonds.text = "+" + m_combat_inst.DefenceDiamonds.ToString ();
			} else {
				UILabelDiamonds.gameObject.SetActive (false);
			}
		}
		
		
		if (UIBtnReplay != null) {
			// Replay is offered only for combats longer than 15 seconds that recorded at least one
			// action.
			UIBtnReplay.gameObject.SetActive (m_combat_inst.TotalTime > 15 && m_combat_inst.ActionInstList.Count > 0);
		}

		UpdateWarriorList ();
		
		UpdateResourceLost ();
		
		// Marks the combat as checked locally, then sends the same check to the server when
		// online.
		m_combat_inst.DoCheckInfo ();
		
		if (AccountInfo.WorkingOnNetwork) {
			NetworkDispatcher.Instance.SubmitDoCheckCombatInfo (m_combat_inst.ID);
		}

		
	}
	
	
	private void UpdateResourceLost ()
	{
		if (m_combat_inst.TargetRewardIDs != null && ResourceRoot != null && PrefabResourceItem != null) {
			
			// TargetRewardNums is read at the same index, so it is treated as parallel to
			// TargetRewardIDs; items are laid out 200 units apart horizontally.
			for (int i=0; i<m_combat_inst.TargetRewardIDs.Length; ++i) {
				int id = m_combat_inst.TargetRewardIDs [i];
				int num = m_combat_inst.TargetRewardNums [i];
				
				GameObject obj = Common.CreateObject (PrefabResourceItem, ResourceRoot);
				(obj.GetComponent<UIPriceItem> ()).Create (ProductType.Product, id, num, -1, false);	
				obj.transform.localPosition = new Vector3 (200f * m_resource_obj_list.Count, 0f);
				
				m_resource_obj_list.Add (obj);
			}
			
		} else {
			if (ResourceRoot != null)
				ResourceRoot.SetActive (false);
		}
	}
	
	private void UpdateWarriorList ()
	{
		int index = 0;
		// Skips the whole grid when the ID and count arrays differ in length.
		if (WarriorRoot != null && PrefabWarriorIcon != null && m_combat_inst.AvatarInstIDs.Length == m_combat_inst.AvatarInstNums.Length) {
			for (int i=0; i<m_combat_inst.AvatarInstIDs.Length; ++i) {
				int id = m_combat_inst.AvatarInstIDs [i];
				int num = m_combat_inst.AvatarInstNums [i];
				
				if (num > 0) {
					
					AvatarData avatar = null;
					if (LocalDataManager.Instance.DataBank.AvatarDB.ContainsKey (id)) {
						avatar = LocalDataManager.Instance.DataBank.AvatarDB [id];
					}
					if (avatar != null) {
						
						GameObject obj = Common.CreateObject (PrefabWarriorIcon, WarriorRoot);
						
						UIWarriorIcon icon = obj.GetComponent<UIWarriorIcon> ();
						icon.Create ((GameBehaviour)null, m_task_board, avatar);
						
						if (icon.UILabelCount != null) {
							icon.UILabelCount.text = num.ToString ();
						}
						
						// Five icons per row, 62 units apart; index advances only for icons
						// actually shown, so the eighth icon (index 7) goes to x = 124, y = 62.
						float pos_x = (index % 5) * 62f;
						float pos_y = (index / 5) * 62f;
						
						obj.transform.localPosition = new Vector3 (pos_x, pos_y, 0);
						index ++;
					}
				}
				
				
			}
			
		}
	}
	
	
	
	public void OnClickGetReward ()
	{
		if (m_combat_inst != null) {
			
			// The reward screen and the server call happen only when there is something to claim;
			// hiding the reward and raising the event happen either way.
			Dictionary<int, int> reward_list = m_combat_inst.GetDefenceRewards ();
			if (reward_list.Count > 0) {
				
				UIManager.Instance.ShowUIGetReward (reward_list, false);
				
				if (AccountInfo.WorkingOnNetwork) {
					NetworkDispatcher.Instance.SubmitGetCombatInstDefenceRewards (m_combat_inst.ID);
				}
			}
			
			if (RewardRoot != null) {
				RewardRoot.SetActive (false);
			}
			if (OnGetCombatReward != null) {
				OnGetCombatReward (m_combat_inst);
			}
		}
	}
	
	public void OnClickReplay ()
	{
		m_is_revenge = false;
		TryGetIntegrityDatas ();
		
		// A nonzero count means tribe requests are pending, and OnGetTribeInstData starts the
		// replay once they all arrive.
		if (m_wait_datas == 0) {
			StartReplay ();
		}
	}

	private void StartReplay ()
	{
		// Unity defers Destroy to the end of the frame, so the board can still be called right
		// after it.
		CloseUI ();
		m_task_board.OnBeginReplay (m_combat_inst);
	}

	private void TryGetIntegrityDatas ()
	{
		// Resets the counter on each call; with both tribes missing it becomes 2 and two requests
		// are sent, one per tribe ID.
		m_wait_datas = 0;
		m_wait_my_tribe = false;
		m_wait_target_tribe = false;
		if (m_combat_inst.MyTribeInst == null) {
			m_wait_datas ++;
			m_wait_my_tribe = true;
			if (AccountInfo.WorkingOnNetwork) {
				NetworkDispatcher.Instance.SubmitGetTribeByID (m_combat_inst.TribeInstID);
			}
		}
		if (m_combat_inst.TargetTribeInst == null) {
			m_wait_datas ++;
			m_wait_target_tribe = true;
			if (AccountInfo.WorkingOnNetwork) {
				NetworkDispatcher.Instance.SubmitGetTribeByID (m_combat_inst.TargetTribeInstID);
			}
		}
	}

	/// <summary>
	/// Each reply for a tribe still awaited lowers the counter once; replies for unrelated or cached
	/// tribes and repeat replies are ignored.
	/// </summary>
	private void OnGetTribeInstData (TribeInst tribe_inst)
	{
		if (m_wait_datas > 0) {
			if (m_wait_my_tribe && tribe_inst.ID == m_combat_inst.TribeInstID) {
				m_wait_my_tribe = false;
				m_wait_datas --;
			}
			if (m_wait_target_tribe && tribe_inst.ID == m_combat_inst.TargetTribeInstID) {
				m_wait_target_tribe = false;
				m_wait_datas --;
			}

			// With m_is_revenge set, the last reply starts a fight against the combat's own tribe
			// instead of a replay.
			if (m_wait_datas == 0) {
				if (m_is_revenge) {
					BattleInfo.Instance.BeginCombatTribe (0, m_combat_inst.MyTribeInst.ID, 0);
				} else {
					StartReplay ();
				}
			}
		}
	}

	private void OnTaskBoardClosed (UITaskBoard board)
	{
		CloseUI();
	}
	
}
