/*
 * Save record for one player, holding a key, the tribe instance and the next local ID counters.
 * LoadInCache pushes it into the runtime managers, but only the first time it is called.
 */
using System;
using UnityEngine;
using CroodsLibs;

public class GameData {
	private bool m_has_loaded = false;

	/// Unique key for GameData.
  public String Key = String.Empty;
  public TribeInst MyTribeInst;
  
  public int LocalInstID = 10000;
  public int LocalTribeInstID = 1000000;

  public GameData() {
  	m_has_loaded = false;
  }
  
  public GameData(string key) {
  	Key = key;
  	m_has_loaded = false;
  }
  
  public bool HasLoaded {
  	get {
  		return m_has_loaded;
  	}
  }

  public void LoadInCache() {
        Common.DebugLog(LogLevel.Test, "Start LoadInCache.");
  	if (!m_has_loaded) {
      // Seeds the instance ID counters before any instances are registered.
      CommonManager.Instance.Initialize(LocalTribeInstID, LocalInstID);
      
      // Clearing first leaves MyTribeInst as the only tribe instance.
      TribeInfo.Instance.TribeInsts.Clear();
      
			if (MyTribeInst != null) {
        TribeInfo.Instance.UpdateTribeInst(MyTribeInst);
			}
	    m_has_loaded = true;
	  }
 
    Common.DebugLog(LogLevel.Test, "Finish LoadInCache.");
  }
}
