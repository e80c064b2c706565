/*
 * Holds the static server list, the recent server IDs and the current server, and fires
 * OnServersUpdate or OnRecentServersUpdate whenever the matching list is assigned.
 */
using UnityEngine;

public class ServerInfo {

	public delegate void DgtServersUpdate();
	public static DgtServersUpdate OnServersUpdate = null;
	
	public delegate void DgtRecentServersUpdate();
	public static DgtRecentServersUpdate OnRecentServersUpdate = null;

	private static GameServerInfo[] m_servers;
	public static GameServerInfo[] Servers { get{return m_servers;} set{ m_servers = value; if(OnServersUpdate!=null) OnServersUpdate();} }
	
	private static int[] m_recents;
	public static int[] RecentServers { get{return m_recents;} set{ m_recents = value; if(OnRecentServersUpdate!=null) OnRecentServersUpdate();} }
	
	// 当前连接的服务器
	public static GameServerInfo GameServerCurrent;

	public class GameServerInfo
	{
		public int ID;
		public string Name;
		public string IP;
		public int Port;
		public int State;
	}

	public static GameServerInfo FindServer(string name)
	{
		// Returns the first server whose Name matches exactly, or null; Servers must be assigned
		// first, since foreach over a null array throws.
		foreach(GameServerInfo gsi in Servers)
		{
			if(gsi.Name == name)
			{
				return gsi;
			}
		}
		return null;
	}
}
