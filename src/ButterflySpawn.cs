/*
 * Keeps up to MaxButterflyNums butterflies alive under AvatarRoot. Every 3 seconds of accumulated
 * frame time it creates one if below the cap. It tracks them in a list, and when any butterfly
 * raises the static OnButterflyDestroy event, it drops that butterfly from the list and destroys
 * it.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class ButterflySpawn : MonoBehaviour {
  public GameObject PrefabButterfly;
  
  public int MaxButterflyNums = 2;
  
  private BetterList<GameObject> m_cur_obj_list;
  private float m_cur_tick_time;
  
  void Awake() {
  	// The event is static, so OnDestroy must unsubscribe or a destroyed spawner would keep
  	// receiving it.
  	Butterfly.OnButterflyDestroy += OnButterflyDestroy;
    m_cur_obj_list = new BetterList<GameObject>();
  }
  
  void OnDestroy() {
  	Butterfly.OnButterflyDestroy -= OnButterflyDestroy;
  }
  
  void Start() {
    m_cur_tick_time = 0f;
  }

  private void CreateButterfly() {
    if (WorldManager.Instance != null) {
    	GameObject go = Common.CreateObject(PrefabButterfly, WorldManager.Instance.AvatarRoot);
    	m_cur_obj_list.Add(go);
    }
  }
  
  private void RandomRemoveButterfly() {
    if (m_cur_obj_list.size > 0) {
      int k = NGUITools.RandomRange(0, m_cur_obj_list.size-1);
      Destroy(m_cur_obj_list[k]);
      m_cur_obj_list.RemoveAt(k);
    }
  }

  void Update() {
    if (WorldManager.Instance == null) {
    	return;
    }
    
    try {
      m_cur_tick_time += Time.deltaTime;
      if (m_cur_tick_time > 3f) {
        if (m_cur_obj_list.size < MaxButterflyNums) {
          CreateButterfly();
        }
        
        // The timer resets even at the cap, so the next check comes 3 seconds later.
        m_cur_tick_time = 0f;
      }
  				
    } catch (Exception e) {
      Debug.LogException(e);
    }
  }
  
  private void OnButterflyDestroy(Butterfly butterfly) {
    m_cur_obj_list.Remove(butterfly.gameObject);
    Destroy(butterfly.gameObject);
  }
  
}
