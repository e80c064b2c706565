/*
 * Equipment-change panel built on UIEquipItem. It closes itself when any DragController click is
 * broadcast, or when SelfDestroy is called. Create walks EquipDB and then asks EquipRoot's grid to
 * reposition its children.
 */
using System;
using CroodsLibs;
using System.Collections.Generic;
using static CroodsLibs.LocalData;
using UnityEngine;

public class UIEquipsChange : UIEquipItem {
	private int etype;
	private int avaid;
	public GameObject EquipRoot;
	public GameObject PrefabEquipItem;
	
	void Awake() {
		DragController.OnDragControlClick += OnDragControlClick;
	}
	
	void OnDestroy() {
		// DragController's click event is static, so the handler is removed here to keep clicks
		// from reaching a destroyed panel.
		DragController.OnDragControlClick -= OnDragControlClick;
	}
	
	private	void OnDragControlClick(GameObject obj) {
		Destroy(gameObject);
	}

	public void Create(int etype, int avaid, GameObject grandfather){
		foreach (KeyValuePair<Int32, EquipData> kvp in LocalDataManager.Instance.DataBank.EquipDB)	{
			if(kvp.Value.AvatarID == avaid && kvp.Value.Type == etype){
			}
		}
		// The grid lays out its children again on its next update.
		EquipRoot.GetComponent<UIGrid>().repositionNow = true;
	}
	
	public void SelfDestroy() {
		Destroy(gameObject);
	}
}
