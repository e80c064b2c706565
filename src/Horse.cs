/*
 * Sets up a mount for an avatar. Create stores the owner and id, reads the matching data record
 * and builds the first mesh prefab, whose renderers are then searched by name for the ride and
 * health-bar attachment points. Higher grades can overlay parts from a later prefab onto
 * same-named base renderers.
 */
using System.Collections.Generic;
using UnityEngine;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class Horse : GameBehaviour {
	HorseData m_horse_data;
	public List<GameObject> PrefabMeshList;
	public string RidePointName;
	
	[HideInInspector]
	public GameObject RidePoint;
	
	[HideInInspector]
	public GameObject HPBarPoint;
	
	[HideInInspector]
	public int HorseID;
	[HideInInspector]
	public Avatar Owner;
	
	[HideInInspector]
	public float CurAutoTickTime;
	
	[HideInInspector]
	public bool HasTarget;
	[HideInInspector]
	public float TargetPosX;
	
	#region properties
	public HorseData MyData {
		get { return m_horse_data; } 
	}
	#endregion
	
	public void Create(Avatar owner, int id) {
		this.Owner = owner;
		this.HorseID = id;
		
		this.CurAutoTickTime = 0;
		
		this.HasTarget = false;
		this.TargetPosX = 0;
		
		// An id missing from the horse table leaves the data record unchanged.
		if (LocalDataManager.Instance.DataBank.HorseDB.ContainsKey(this.HorseID)) {
			m_horse_data = LocalDataManager.Instance.DataBank.HorseDB[this.HorseID];	
		}
		
		if (this.PrefabMeshList.Count > 0) {
			GameObject prefab = this.PrefabMeshList[0];
			UpdateMesh(prefab, true);
		}
	}
	
	protected override void UpdateMesh(GameObject prefab, bool calc_bounds) {
		
		base.UpdateMesh(prefab, calc_bounds);
		
		for (int i = 0; i < m_base_mesh_obj_list.size; i++) {
			var mesh_renderer = m_base_mesh_obj_list[i];
			// Points are matched by object name; if several renderers share a name, the last one
			// found wins.
			if (mesh_renderer.name == this.RidePointName) {
				this.RidePoint = mesh_renderer.gameObject;
			}
			else if (mesh_renderer.name == "FX_Point02") {
				this.HPBarPoint = mesh_renderer.gameObject;
			}
		}
	}
	
	void UpdateHorseEquip() {
		if (this.MyData.Grade > 1 && this.PrefabMeshList.Count > 0) {
			
			// The grade picks the prefab, clamped to the list, so grade 3 with two prefabs uses
			// index 1.
			int idx = this.MyData.Grade - 1;
			if (this.MyData.Grade > this.PrefabMeshList.Count) {
				idx = this.PrefabMeshList.Count - 1;
			}
			
			GameObject dragon_arm_base = this.PrefabMeshList[idx];
			
			GameObject dragon_arm = Common.CreateObject(dragon_arm_base, this.gameObject);
			
			var mr_list = dragon_arm.GetComponentsInChildren<MeshRenderer>();
			foreach (var mr in mr_list) {
				// A matching renderer hides the same-named base renderer and takes its place with
				// an identity local transform.
				if (m_mesh_render_db.ContainsKey(mr.name)) {
					var mr_src = m_mesh_render_db[mr.name];
					mr_src.enabled = false;
					
					mr.gameObject.transform.parent = mr_src.gameObject.transform;
					mr.gameObject.transform.localPosition = Vector3.zero;
					mr.gameObject.transform.localScale = Vector3.one;
					mr.gameObject.transform.localRotation = Quaternion.identity;	
				}
				
			}
			
			// The moved renderers are no longer children of this copy, so hiding it only hides the
			// unmatched parts.
			dragon_arm.SetActive(false);
		}	
	}
}
