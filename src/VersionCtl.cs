/*
 * Drives the download of version content, with the version list kept lowest first. Each step
 * requests the entities of the first version through NetworkDispatcher. NotifyVersionEntitesUpdate
 * downloads them, drops that version and requests the next one, until OnVersionConfirm fires with
 * the list empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class VersionCtl {

	public class VersionInfo
	{
		public int Version;
		public string Addr;
		public List<string> Entities;
	}

	public static uint ServerVersion
	{
		get{ return m_server_version; }
		set{ m_server_version = value; }
	}

	public static List<int> VersionList
	{
		get{ return m_version_list; }
		set{ m_version_list = value; }
	}

	public delegate void DgtVersionUpdate(int ver, float progress);
	public static DgtVersionUpdate OnVersionUpdate;
	
	public delegate void DgtVersionConfirm();
	public static DgtVersionConfirm OnVersionConfirm;
	

	private static uint	m_server_version;
	// min -> max
	private static List<int> m_version_list = new List<int>();
	
	static public void NotifyVersionListUpdate()
	{
		if(NetworkDispatcher.Instance != null)
		{
			if(m_version_list.Count > 0)
			{
				NetworkDispatcher.Instance.SubmitGetVersionEntites(m_version_list[0]);
			}
			else
			{
				if(OnVersionConfirm != null)
				{
					OnVersionConfirm();
				}
			}
		}
	}


	/// <summary>
	/// A hidden MonoBehaviour on a persistent GameObject, used only to run coroutines for this
	/// static class; it is created on first use.
	/// </summary>
	private class Runner : MonoBehaviour {}
	private static Runner m_runner;

	static public void NotifyVersionEntitesUpdate(VersionInfo vi)
	{
		if(m_runner == null)
		{
			GameObject go = new GameObject("VersionCtl");
			UnityEngine.Object.DontDestroyOnLoad(go);
			m_runner = go.AddComponent<Runner>();
		}
		m_runner.StartCoroutine(LoadEntities(vi));
	}

	private static System.Collections.IEnumerator LoadEntities(VersionInfo vi)
	{

		for(int i=0; i<vi.Entities.Count; i++)
		{
			// Caching is keyed by the version number, so a changed version downloads again.
			WWW www = WWW.LoadFromCacheOrDownload(vi.Addr + vi.Entities[i], vi.Version);
			yield return www;
			UnityEngine.Object[] objs = www.assetBundle.LoadAll();
			foreach(UnityEngine.Object obj in objs)
			{
				Common.DebugLog(LogLevel.Log, obj.ToString());
			}
			objs = null;
			www.assetBundle.Unload(true);
			if(OnVersionUpdate != null)
			{
				// Progress is reported before the current entity is counted, so three entities
				// report 0, 0.33 and 0.67 and never 1.
				OnVersionUpdate(vi.Version, (float)i/(float)(vi.Entities.Count));
			}
		}
		//  Remove after loading complete
		m_version_list.RemoveAt(0);
		if(m_version_list.Count > 0)
		{
			NetworkDispatcher.Instance.SubmitGetVersionEntites(m_version_list[0]);
		}
		else
		{
			if(OnVersionConfirm != null)
			{
				OnVersionConfirm();
			}
		}
	}
}
