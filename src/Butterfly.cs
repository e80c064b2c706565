/*
 * Moves a butterfly in straight lines toward random points above farm blocks, sometimes landing to
 * idle before choosing again. Start picks a mesh, places the spawn point, caches offsets and
 * screen bounds, then calls RandomSelectTarget. UpdateRepeat handles arrival, idling and the
 * off-screen check. Movement itself is split between UpdateRepeat and Update according to
 * visibility.
 */
using UnityEngine;
using System.Collections.Generic;

public class Butterfly : GameBehaviour {
	public delegate void DgtOnButterflyDestroy(Butterfly butterfly);

	public static DgtOnButterflyDestroy OnButterflyDestroy = null;

  public List<GameObject> PrefabMeshList;
  public float FlySpeed = 100f;
  
  private Vector3 m_target_pos;
  private float m_delta_pos_x;
  private float m_delta_pos_y;
  private float m_delta_pos_z;
  private Vector3 m_avatar_root_pos;
  private float m_screen_height;
  private Vector3 m_cur_dir;
  
  private float m_cur_idle_time;
  
  private enum MState {
    None,
    Fly,
    Idle,
    Dead,
  }
  
  private MState m_cur_state;
  
  protected override void Start() {
    base.Start();
    
    m_target_pos = Vector3.zero;
    
    if (ModelRoot != null && PrefabMeshList != null
        && PrefabMeshList.Count > 0) {
      // Frame count is never negative, so i is always a valid index into the mesh list.
      Random.seed = Time.frameCount;
          
      // The generator was just reseeded with the frame count, so butterflies started on the same
      // frame get the same mesh.
      int result = Random.Range(Time.frameCount, Time.frameCount + 23456);
      int i = result % PrefabMeshList.Count;
      
      UpdateMesh(PrefabMeshList[i], false);
    }
  
  
    float x_offset = Random.Range(WorldManager.Instance.StartLine.x, WorldManager.Instance.EndLine.x);
    // Spawn point is 500 units above the local origin, at a random x between the world's start and
    // end lines.
    mTrans.localPosition += new Vector3(x_offset, 500, 0);
    
    // Offset from AvatarRoot to FarmRoot. It is added to farm-block positions so targets share the
    // space of this butterfly, which ButterflySpawn creates under AvatarRoot. The z part is pulled
    // back a further 100.
    m_delta_pos_x = (WorldManager.Instance.FarmRoot.transform.localPosition.x
    - WorldManager.Instance.AvatarRoot.transform.localPosition.x);
    m_delta_pos_y = (WorldManager.Instance.FarmRoot.transform.localPosition.y
    - WorldManager.Instance.AvatarRoot.transform.localPosition.y);
    m_delta_pos_z = (WorldManager.Instance.FarmRoot.transform.localPosition.z
    - WorldManager.Instance.AvatarRoot.transform.localPosition.z - 100);
    // With Screen.height 640 and CurAspect 1.5 this is 960, so the butterfly is reported once
    // avatar-root y plus its own y leaves ±480.
    m_screen_height = Screen.height * WorldManager.Instance.CurAspect;
    m_avatar_root_pos = WorldManager.Instance.AvatarRoot.transform.localPosition;
    
    RandomSelectTarget();
  }
  
  private void RandomSelectTarget() {
  	if (WorldManager.Instance.FarmList.size > 0 ) {
  	  int k = NGUITools.RandomRange(0, WorldManager.Instance.FarmList.size-1);
  	  FarmBlock fb_target = WorldManager.Instance.FarmList[k];

      // Only when p is 0 is the block kept as m_cur_target, with the point 0–50 above it, so
      // arrival leads to idling. Otherwise the point is up to 700 high and arrival picks again.
      int p = NGUITools.RandomRange(0, 5);
      if (p == 0) {
      	float pos_y = Random.value * 50f;
        m_cur_target = fb_target;
        m_target_pos = fb_target.cachedTransform.localPosition
        + new Vector3(m_delta_pos_x, m_delta_pos_y + pos_y, m_delta_pos_z);
      } else {
      	float pos_y = Random.value * 700f;
        m_cur_target = null;
        m_target_pos = fb_target.cachedTransform.localPosition
        + new Vector3(m_delta_pos_x, m_delta_pos_y + pos_y, m_delta_pos_z);
      }
      
      if (m_target_pos.x - cachedTransform.localPosition.x > 0) {
        FaceTo(false);
      } else {
        FaceTo(true);
      }
      
      // Direction is fixed here, so each flight is a straight line.
      m_cur_dir = (m_target_pos - cachedTransform.localPosition).normalized;
  	}
  	
  	// Fly is set even when the farm list is empty, keeping the previous target and direction.
  	m_cur_state = MState.Fly;
    m_cur_idle_time = -1;
    PlayAnimation("Walk");
  }

  /// <summary>
  /// The unflipped model faces left, so a target to the right gets x scale -1.
  /// </summary>
  public void FaceTo(bool face_left) {
    if (ModelRoot == null) return;
    
    if (face_left) {
      ModelRoot.transform.localScale = new Vector3(1, 1, 1);
    } else {
      ModelRoot.transform.localScale = new Vector3(-1, 1, 1);
    }
  }

  protected override void UpdateRepeat() {
    base.UpdateRepeat();

    if (m_cur_state == MState.Fly) {
      var dis = Vector3.Distance(mTrans.localPosition, m_target_pos);
      if (dis < 10f) {
        if (m_cur_target != null) {
          m_cur_state = MState.Idle;
          PlayAnimation("Idle");
          m_cur_idle_time = 0;
        } else {
          RandomSelectTarget();
        }
      } else {
       
        Vector3 abs_pos = m_avatar_root_pos + mTrans.localPosition;
        if (abs_pos.y > (m_screen_height / 2)
        || abs_pos.y < (-m_screen_height / 2)) {
          if (OnButterflyDestroy != null) {
            OnButterflyDestroy(this);
          }
        }
      }
      
      // Hidden butterflies step here by m_update_inteval, and visible ones move each frame in
      // Update. Either way the speed is FlySpeed per second.
      if (!m_is_visible) {
        mTrans.localPosition += (FlySpeed * m_update_inteval) * m_cur_dir;
      }

    } else if (m_cur_state == MState.Idle) {
      m_cur_idle_time += m_update_inteval;
      
      // Idling ends after more than 5 seconds.
      if (m_cur_idle_time > 5f) {
        RandomSelectTarget();
      }
    }
  }
  
  void Update() {
    if (m_cur_state == MState.Fly && m_is_visible) {
      mTrans.localPosition += (FlySpeed * Time.deltaTime) * m_cur_dir;
    }
  }
}
