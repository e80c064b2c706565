/*
 * Singleton that persists across scenes and stores GameData as an XML file. The first instance
 * loads on Awake, writing a fresh file if none exists, and saves on destroy. Save and SaveAllData
 * do nothing while AccountInfo.WorkingOnNetwork is set.
 */
using System;
using System.IO;
using UnityEngine;
using CroodsLibs;

public class GameDataManager : MonoBehaviour {
  public static GameDataManager Instance;
  private GameData gameData;
  public GameData MyData {
    get {
      // Lazily creates empty data, which also covers a Load that produced null.
      if (gameData == null) {
        gameData = new GameData(String.Empty);
      }
      return gameData;
    }
  }
  
  private string dataFileName = "CroodsData786.dat";
  
  //---------------------------------------------
  // called by unity engine
  //---------------------------------------------
  void Awake() {
    // A duplicate destroys itself. Its OnDestroy skips saving because Instance is not this.
    if (Instance != null) {
      Common.DebugLog(LogLevel.Log, "GameDataManager.Instance Alreay Exist!");
      Destroy(gameObject);
    } else {
      Instance = this;
      DontDestroyOnLoad(gameObject);
      Localization.language = "Chinese";
      
      Load();
    }
  }
  
  void OnDestroy() {
    if (Instance == this && !AccountInfo.WorkingOnNetwork) {
      SaveAllData();
    }
  }
  
  //---------------------------------------------
  // Methods
  //---------------------------------------------
  /// <summary>
  /// Clears the data.
  /// </summary>
  public void ClearData() {
    CommonManager.Instance.ClearAllInsts();
    gameData = new GameData(String.Empty);
    // The emptied data is written and then read back, so memory matches the file.
    Save();
    Load();
  }
  
  /// <summary>
  /// Deletes all data.
  /// </summary>
  private void DeleteAllData() {
    Common.DebugLog(LogLevel.Test, "Start DeleteAllData");
    DirectoryInfo folderPath = new DirectoryInfo(GetDataPath());
    FileInfo[] files = folderPath.GetFiles();
    for (int i = 0; i < files.Length; i++) {
      FileInfo fi = files[i];
      // Removes every other file in the data folder whose name contains "CroodsData". For example,
      // CroodsDataOld.dat is deleted while dataFileName is kept.
      if (fi.Name.Contains("CroodsData") && !fi.Name.Contains(dataFileName)) {
        File.Delete(fi.FullName);
      }
    }
    Common.DebugLog(LogLevel.Test, "Finish DeleteAllData");
  }
  
  /// <summary>
  /// Saves all data.
  /// </summary>
  public void SaveAllData() {
    if (AccountInfo.WorkingOnNetwork) {
      return;
    }
    
    Common.DebugLog(LogLevel.Test, "Start SaveAllData");
    Save();
    Common.DebugLog(LogLevel.Test, "Finish SaveAllData");
  }
  
  /// <summary>
  /// Save GameData.
  /// </summary>
  protected void Save() {
    if (AccountInfo.WorkingOnNetwork) {
      return;
    }
    
    DeleteAllData();

    // Counters are copied from CommonManager so the next LoadInCache resumes numbering from them.
    MyData.LocalInstID = CommonManager.Instance.GetLastInstID();
    MyData.LocalTribeInstID = CommonManager.Instance.GetLastTribeInstID();

    Common.DebugLog(LogLevel.Test, "Start Saving GameData...");
    XmlSaver iXmlSaver = new XmlSaver();
    string filepath = GetDataPath()+"/"+ dataFileName;
    string xml = iXmlSaver.SerializeObject(MyData, typeof(GameData));
    iXmlSaver.CreateXML(filepath, xml);
    Common.DebugLog(LogLevel.Test, "Finish Saving GameData...");
  }
  
  /// <summary>
  /// Load GameData.
  /// </summary>
  public void Load() {
    string filepath = GetDataPath() + "/" + dataFileName;
    Common.DebugLog(LogLevel.Log, "Load from file : " + filepath);
    XmlSaver iXmlSaver = new XmlSaver();
    if (iXmlSaver.hasFile(filepath)) {
      string xml = iXmlSaver.LoadXML(filepath);
      // If the result is not a GameData, the as cast leaves gameData null and MyData later creates
      // an empty one.
      GameData data = iXmlSaver.DeserializeObject(xml, typeof(GameData)) as GameData;
      gameData = data;
    } else {
      // A missing file is created from current data. Under networking, Save returns and nothing is
      // written.
      Save();
    }
  }
  
  private static string GetDataPath() {
    if (Application.platform == RuntimePlatform.IPhonePlayer) {
      // Strips the last five characters of dataPath and then its last path part before appending
      // Documents. For example, /x/Game.app/Data becomes /x/Documents.
      string destPath = Application.dataPath.Substring(0, Application.dataPath.Length - 5);
      destPath = destPath.Substring(0, destPath.LastIndexOf('/'));
      return destPath + "/Documents";
    }
    return Application.persistentDataPath;
  }
}
