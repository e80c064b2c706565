/*
 * Instantiates an equipment mesh as a child and binds it to an owning avatar and an equipment
 * instance. Awake builds the mesh once, caches the first child Animation and all child
 * MeshRenderers, and applies UpgradeTexture. Create then records owner, type and instance ID and
 * copies grade and prototype ID from the instance.
 */
using UnityEngine;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class Equip : MonoBehaviour {
	private EquipData m_equip_data;
	
	public bool ExchangeBody = false;
	public GameObject PrefabMesh;
	private GameObject m_cur_mesh_obj;
	private MeshRenderer[] m_base_mesh_obj_list;
	public GameObject CurMeshObj {
		get{ return m_cur_mesh_obj; }
	}
	public MeshRenderer[] CurMeshRenders {
		get{ return m_base_mesh_obj_list; }
	}
	
	public int EquipID = 0;
	public EquipType MyType = EquipType.None;
	
	public Texture UpgradeTexture;
	
	[HideInInspector]
	public Avatar Owner = null;
	[HideInInspector]
	public Animation MyAnimation = null;
	
	[HideInInspector]
  public int InstID = 0;
  
  /// <summary>
  /// Looked up from EquipInfo on every access, not cached.
  /// </summary>
  public EquipInst MyInst {
    get {
      return EquipInfo.Instance.GetEquipInst(InstID);
    }
  }
  
  [HideInInspector]
  public int Grade = 1;
	
	void Awake() {
		if (PrefabMesh != null  && m_cur_mesh_obj == null) {
			m_cur_mesh_obj = Common.CreateObject(PrefabMesh, gameObject);
			m_cur_mesh_obj.transform.localRotation = Quaternion.identity;
			MyAnimation = GetComponentInChildren<Animation>();
			m_base_mesh_obj_list = GetComponentsInChildren<MeshRenderer>();
			if (UpgradeTexture != null) {
				for (int i = 0; i < m_base_mesh_obj_list.Length; i++) {
					// Reading .material gives each renderer its own material copy, so the texture
					// swap does not touch the shared asset.
					m_base_mesh_obj_list[i].material.mainTexture = UpgradeTexture;
				}
			}
		} else {
			// An empty array keeps CurMeshRenders non-null when there is no prefab.
			m_base_mesh_obj_list = new MeshRenderer[0];
		}
	}
	
	public void Create(Avatar owner, int inst_id, EquipType etype) {
    InstID = inst_id;
		Owner = owner;
		MyType = etype;
		if (MyInst != null) {
		  Grade = MyInst.Grade;
      EquipID = MyInst.ProtoID;
      if (LocalDataManager.Instance.DataBank.EquipDB.ContainsKey(EquipID)) {
        // m_equip_data stays unset if the prototype ID is absent from EquipDB.
        m_equip_data = LocalDataManager.Instance.DataBank.EquipDB[EquipID];
      }
		}

	}
	
	public void PlayAnimation(string anim_name) {
		// Missing clips are ignored; the speed is reset to 1 before each play.
		if (MyAnimation != null && MyAnimation.GetClip(anim_name) != null) {
		  MyAnimation[anim_name].speed = 1f;
			MyAnimation.Play(anim_name);
		}

	}
	
	void OnEnable() {
    if (MyAnimation != null) {
				MyAnimation.enabled = true;
		}
	}
	
	void OnDisable() {
    if (MyAnimation != null) {
				MyAnimation.enabled = false;
		}
	}
}
