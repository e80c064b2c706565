/*
 * Lists combat log rows for the player's tribe. At Start it picks the defence or the attack combat
 * list by IsDefence, and builds one row for each Island, PK or Task combat. It subscribes to
 * static events in Awake. A reward claimed in the tips popup refreshes the row with the same
 * combat ID, and closing the task board closes this panel.
 */
using UnityEngine;
using System.Collections.Generic;
using CroodsLibs;

public class UICombatList : UIGameBehavier
{

	public GameObject ItemRoot;
	public GameObject PrefabCombatItem;
	private TribeInst MyTribe;
	/// <summary>
	/// Holds the spawned rows in display order; a row's index sets its vertical offset.
	/// </summary>
	private BetterList<UIMessageCombatItem> m_cur_combat_item_list;
    public bool IsDefence = true;


    public BetterList<UIMessageCombatItem> CurCombatItemList { get { return m_cur_combat_item_list; } }

	protected override void Awake ()
	{
		base.Awake ();
		UICombatTips.OnGetCombatReward+=OnGetCombatReward;
		UITaskBoard.OnTaskBoardClosed+=OnTaskBoardClosed;
	}


	protected override void OnDestroy ()
	{
		base.OnDestroy ();
		UICombatTips.OnGetCombatReward-=OnGetCombatReward;
		UITaskBoard.OnTaskBoardClosed-=OnTaskBoardClosed;
	}
	
	// Use this for initialization
	protected override void Start ()
	{
		base.Start ();
		m_cur_combat_item_list = new BetterList<UIMessageCombatItem> ();
		MyTribe = TribeInfo.Instance.GetTribeInst (AccountInfo.TribeInstID);
        if(IsDefence)
		    UpdateCombatLogs (MyTribe.DefenseCombatInstList);
        else
            UpdateCombatLogs(MyTribe.CombatInstList);
	}

	
	private void UpdateCombatLogs (List<CombatInst> combat_list)
	{

		// Destroys every previous row first, so a rebuild starts the offsets from zero again.
		for(int i = 0; i < m_cur_combat_item_list.size; ++i)
		{
			Destroy (m_cur_combat_item_list[i].gameObject);
		}
		m_cur_combat_item_list.Clear ();


		// Walks the list backwards, so the last combat gets the top slot; combats of any other
		// type get no row.
		for (int i=combat_list.Count-1; i>=0; --i) {

			CombatInst inst = combat_list[i];
			if (inst.MyType == CombatType.Island || inst.MyType == CombatType.PK) {

				CreateCombatLogs (inst);

			} else if (inst.MyType == CombatType.Task) {

				CreateCombatLogs (inst);

			}

		}
	}

	private void CreateCombatLogs (CombatInst com_inst)
	{
		if (PrefabCombatItem != null && ItemRoot != null) {
			GameObject obj = Common.CreateObject (PrefabCombatItem, ItemRoot);
			UIMessageCombatItem item = obj.GetComponent<UIMessageCombatItem> ();
			item.Create (com_inst);
			// Each row sits 100 units below the one before it: the third row added lands at y =
			// -200.
			obj.transform.localPosition = new Vector3 (0, -100 * m_cur_combat_item_list.size, 0);
			m_cur_combat_item_list.Add (item);
		}
	}


	private UIMessageCombatItem FindCombatItem (CombatInst inst)
	{
		UIMessageCombatItem result = null;
		for (int i = 0; i < m_cur_combat_item_list.size; ++i) {
			UIMessageCombatItem item = m_cur_combat_item_list[i];
			if (item.MyInst.ID == inst.ID) {
				result = item;
				break;
			}
		}
		return result;
	}


	private void OnGetCombatReward(CombatInst inst)
	{
		UIMessageCombatItem item = FindCombatItem (inst);
		if (item != null) {
			item.UpdateStatus ();
		}
	}


	private void OnTaskBoardClosed(UITaskBoard board)
	{
		CloseUI ();
	}

	
}
