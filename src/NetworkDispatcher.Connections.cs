/*
 * Connects the client to the login and game servers, builds and sends their request packets, and
 * turns replies into client-side account, version, tribe, building and farm data. Each connection
 * has two fields: the connecter field is set while an attempt is pending and the info field once
 * the channel is up. The connect methods only start an attempt. Connection results and packets
 * come back later as queued events that DispatchEvent drains, so the Submit methods can send only
 * after the matching Connect event has stored the channel info. Each reply is routed by packet ID
 * through m_dct_parsers to an OnParse method, which reads fields in the exact order the server
 * wrote them.
 */
using UnityEngine;
using System.Collections.Generic;
using MxNetwork;

public partial class NetworkDispatcher : MonoBehaviour 
{
	//-------------
	void DispatchEvent()
	{
		// Takes a snapshot of the shared queue so the handlers below run without holding the lock.
		List<NetworkEvent> Events = null;
		// The queue is copied and cleared under one write lock, so no event added in between can
		// be lost or handled twice.
		m_lock_list_events.EnterWriteLock();
		Events = new List<NetworkEvent>(m_list_events.ToArray());
		m_list_events.Clear();
		m_lock_list_events.ExitWriteLock();

		if (Events == null)
			return;

		// Events are handled in queue order, so a Connect is always processed before packets that
		// arrived after it in the same batch.
		for (int i = 0; i < Events.Count; ++i)
		{
			NetworkEvent  evt = Events[i];

			switch (evt.Type)
			{
				case NetworkEventType.Connect:
				{
					// Only login-server and game-server nodes are handled; any other RemoteType
					// drops out of the inner switch with no action.
					switch ((NetworkDefine.Node)evt.Info.RemoteType)
					{
						case NetworkDefine.Node.LoginServer:
						OnEventConnectLoginServer(evt.Info);
						break;
						case NetworkDefine.Node.GameServer:
						OnEventConnectGameServer(evt.Info);
						break;
					}
				}
				break;
				case NetworkEventType.ConnectFailed:
				{
					switch ((NetworkDefine.Node)evt.Info.RemoteType)
					{
						case NetworkDefine.Node.LoginServer:
						OnEventConnectLoginServerFailed();
						break;
						case NetworkDefine.Node.GameServer:
						OnEventConnectGameServerFailed();
						break;
					}
				}
				break;
				case NetworkEventType.Disconnect:
				{
					switch ((NetworkDefine.Node)evt.Info.RemoteType)
					{
						case NetworkDefine.Node.LoginServer:
						OnEventDisconnectLoginServer();
						break;
						case NetworkDefine.Node.GameServer:
						OnEventDisconnectGameServer();
						break;
					}
				}
				break;
				case NetworkEventType.PacketRecieve:
				{
					//---system error
					if (evt.Packet.GetPacketResult() != 0)
					{
						// A nonzero result code counts as a server-side error. It is reported to
						// OnError with the protocol ID, and no parser runs for that packet.
						if(OnError != null)
							OnError(
								(int)evt.Packet.GetPacketResult(),
								(NetProtocol)evt.Packet.GetPacketID());
						break;
					}

					//---parse hander
					if (m_dct_parsers.ContainsKey((NetProtocol)evt.Packet.GetPacketID()))
					{
						// For packets of type 3, the request that was sent earlier is found by the
						// reply's token and taken out of the manager. The parser then gets both
						// the reply and the original request.
						if (evt.Packet.GetPacketType() == 3)
						{
							MxToken pm_token = null;
							MxNwkPacket pkt_request = null;
							// RemoveSendRequest fills pkt_request and pm_token through ref;
							// pm_token is not used afterwards.
							MxNetworkManager.GetInstance().RemoveSendRequest(evt.Packet.GetPacketToken(), ref pkt_request, ref pm_token);
							
							//---跳过包结构
							pkt_request.SetReadOffset(28);
							
							// After the read offset is moved, the parser reads the request's own
							// arguments from the start. For example, OnParseUpdateNameAndPassword
							// reads username and then password back out of it.
							m_dct_parsers[(NetProtocol)evt.Packet.GetPacketID()](evt.Packet,pkt_request);
						}
						else
						{
							// Packets of other types have no matching request, so the parser gets
							// null as its second argument.
							m_dct_parsers[(NetProtocol)evt.Packet.GetPacketID()](evt.Packet,null);
						}
					}
					else if (evt.Packet.GetPacketType() == 3)
					{
						MxToken pm_token = null;
						MxNwkPacket pkt_request = null;
						// A type-3 reply with no registered parser still has its request taken out
						// of the manager by token.
						MxNetworkManager.GetInstance().RemoveSendRequest(evt.Packet.GetPacketToken(), ref pkt_request, ref pm_token);
						
						//---跳过包结构
						pkt_request.SetReadOffset(28);
						
						//---no parse hander, just release the request pkt
					}
				}
				break;
				default:
				{
				}
				break;
			}
		}
	}
	
	/// <summary>
	/// Builds a request from loose arguments. Only string and int values are written, in the order
	/// given, and any other type is skipped. For example, ("a", 5, 2.0f) writes "a" and 5 and drops
	/// the float.
	/// </summary>
	public void SendRequestByLoginChannel(NetProtocol message,params object[] args)
	{
		// Nothing is sent unless the login channel is connected; the call simply returns and gives
		// no sign of it.
		if (m_connect_login_info == null)
			return;

		//---create pkt
		MxNwkPacket pkt_rq = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		pkt_rq.SetPacketID((uint)message);

		//---
		for (int i = 0; i < args.Length; ++i)
		{
			object arg = args[i];
			if (arg is string)
			{pkt_rq.Write((string)arg);}
			else if (arg is int)
			{pkt_rq.Write((int)arg);}
		}
		
		//---send
		MxNetworkManager.GetInstance().SendRequest(
			m_connect_login_info.HandleChannel,
			pkt_rq);
	}


	void OnErrorLog(int code,NetProtocol msg)
	{
	}

	//-------------common handlers
	//---
	byte bool2B(bool IsOrNot){
		// true maps to 1 and false to 0; SubmitCreateTribe writes its flag byte the same way.
		int iorn = IsOrNot?1:0;
		byte result = (byte)iorn;
		return result;
	}
	/// <summary>
	/// Only byte 1 gives true. Byte 0 and any other value, such as 2, give false.
	/// </summary>
	bool B2bool(byte org_byte){
		bool result = false;
		if (org_byte == 1) result = true;
		if (org_byte == 0) result = false;
		return result;
	}

	//---登录服务器
	public void ConnectLoginServer(bool connect_out) 
	{
		// A login attempt that is still pending blocks a new one.
		if (m_connecter_login != null)
		{
			return;
		}
		
		// An already open login channel also blocks a new attempt; DisconnectLoginServer or the
		// Disconnect event must clear it first.
		if (m_connect_login_info != null)
		{
			return;
		}

		// A false argument can still become true if Common.IsChannelVersion() says so, while a
		// true argument is never overridden.
		if(!connect_out){
			connect_out = Common.IsChannelVersion();
		}

		ConnectOut = connect_out;
		// connect_out selects the LoginServer settings and otherwise the DebugServer settings, for
		// IP, port and host name alike.
		string ip   = connect_out? LoginServerIP : DebugServerIP;
		// int.Parse throws if the configured port string is not a whole number, and then no
		// connecter is created.
		int    port = int.Parse(connect_out? LoginServerPort : DebugServerPort);
		string sName = connect_out? LoginServerName : DebugServerName;
		// A configured host name takes priority over the IP: the first address DNS returns
		// replaces it. If the lookup fails or returns nothing, the configured IP is kept.
		if (!string.IsNullOrEmpty(sName))
		{
			try
			{
				System.Net.IPAddress[] lianjiedizhi = System.Net.Dns.GetHostAddresses(sName);
				if ( lianjiedizhi != null && lianjiedizhi.Length > 0)
				{
					Common.DebugLog(LogLevel.Log,"GetHostAddresses LoginServerIP : "+lianjiedizhi[0].ToString());
					ip = lianjiedizhi[0].ToString();
				}
			}
			catch (System.Exception ex)
			{
				Common.DebugLog(LogLevel.Log,"GetHostAddresses Failed: "+ex.Message);
			}
		}

		// Any current game-server selection and channel info are cleared before logging in again.
		// The game channel itself is not closed here.
		ServerInfo.GameServerCurrent = null;
		m_connect_game_server_info = null;

		// MX: 在构造函数处，你可以配置很多发送和接收参数。
		MxNwkConnecterDesc dsc = new MxNwkConnecterDesc(
			ip, 
			port,
			false, //非IPV6目标，复用frontend配置的地址（请参考dsc.IPVersion = IP_VERSION_DUAL_STACK）
			73u, 
			0, // no delay 0 
			101u,0
			);

		Common.DebugLog(LogLevel.Log,"ConnectLoginServer = "+ip.ToString() + ":" + port);

		// MX: 多线程方式，异步方式会与单线程方式冲突，不能在一起使用。
		m_connecter_login = MxNetworkManager.GetInstance().CreateConnecter(
			dsc, 
			new ConnectorObs(NetworkDefine.Node.LoginServer),
			new ChannelObs(),
			false);
	}
	
	//---
	void OnEventConnectLoginServer(ConnectEventInfo info)
	{
		// Once connected, the pending connecter is dropped and the channel info becomes the gate
		// that every login Submit method checks.
		m_connecter_login = null;
		m_connect_login_info = info;
		if(OnConnectLoginServerConfirm != null){OnConnectLoginServerConfirm();}
	}
	void OnEventConnectLoginServerFailed()
	{
		// Clearing both fields lets ConnectLoginServer start a fresh attempt.
		m_connecter_login = null;
		m_connect_login_info = null;
		if(OnConnectLoginServerFailed != null){OnConnectLoginServerFailed();}
	}

	//---
	public void DisconnectLoginServer()
	{
		// Only an open channel is closed; a pending attempt is left alone.
		if (m_connect_login_info == null)
		{
			return;
		}
		
		MxNetworkManager.GetInstance().CloseChannel(
			m_connect_login_info.HandleChannel);
		
		// The info is cleared at once, so Submit calls stop before the Disconnect event arrives.
		// OnEventDisconnectLoginServer then clears it again.
		m_connect_login_info = null;
	}
	void OnEventDisconnectLoginServer()
	{
		// Server-side or network disconnects reach here through DispatchEvent and leave the login
		// channel unusable.
		m_connect_login_info = null;
		if(OnDisconnectLoginServerConfirm != null){OnDisconnectLoginServerConfirm();}
	}

	//---receive
	void OnParseGetVersionList(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		// The whole version list is replaced, not merged, before listeners are notified.
		VersionCtl.VersionList = new List<int>();
		// A count is followed by that many unsigned 32-bit values. Each is cast to int, so values
		// above int.MaxValue become negative.
		int num = pkt.ReadInt32();
		for (int i = 0; i < num; i++) {
			VersionCtl.VersionList.Add((int)pkt.ReadUInt32());
		}
		VersionCtl.NotifyVersionListUpdate();
	}

	public void SubmitGetVersionEntites(int ver)
	{
		if (m_connect_login_info == null)
			return;

		MxNwkPacket pkt_rq = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		pkt_rq.SetPacketID((uint)NetProtocol.EVENT_MLS_GET_VERSION_ENTITIES);
		// The version is sent as an unsigned 32-bit value, so a negative int is written as its
		// unsigned bit pattern.
		pkt_rq.Write((uint)ver);
		//---发送
		MxNetworkManager.GetInstance().SendRequest(m_connect_login_info.HandleChannel, pkt_rq);
	}
	//---receive
	void OnParseGetVersionEntites(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		// The reply holds an address string, then a count, then that many entity strings, read in
		// that order.
		VersionCtl.VersionInfo vif=new VersionCtl.VersionInfo();
		vif.Addr = pkt.ReadString();
		int num = pkt.ReadInt32();
		vif.Entities = new List<string>(num);

		for (int i = 0; i < num; i++) {
			vif.Entities.Add (pkt.ReadString ());
		}
		VersionCtl.NotifyVersionEntitesUpdate(vif);
	}
	
	//---login token
	public void SubmitGetServerListByToken(string Token)
	{
		if (m_connect_login_info == null)
			return;
		
		MxNwkPacket pkt_rq = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		pkt_rq.SetPacketID((uint)NetProtocol.EVENT_MLS_GET_SERVERLIST_BY_TOKEN);
		pkt_rq.Write(Token);
		
		//---发送
		MxNetworkManager.GetInstance().SendRequest(m_connect_login_info.HandleChannel, pkt_rq);
		Common.DebugLog(LogLevel.Log,"SendRequest: EVENT_MLS_GET_SERVERLIST_BY_TOKEN!");
	}
	
	//---login token
	void OnParseGetServerListByToken(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		Common.DebugLog(LogLevel.Log,"OnParseGetServerListByToken!");
		
		// The flag byte and account ID come before the server list and have to be read first so
		// the reader reaches it.
		bool bHasAccountInfo = B2bool(pkt.ReadUInt8());
		int ACCOUNT_ID = pkt.ReadInt32();
		
		// The packet is passed by ref so ParseGameServerList continues from the current read
		// position.
		ParseGameServerList(ref pkt);
	}
	
	//---create account
	public void SubmitCreateAccount(string username,string password)
	{
		if (m_connect_login_info == null)
		{
			return;
		}
		
		MxNwkPacket pkt_rq = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		pkt_rq.SetPacketID((uint)NetProtocol.EVENT_CREATE_ACCOUNT_REQUEST);
		pkt_rq.Write(username);
		pkt_rq.Write(password);
		
		//---发送
		MxNetworkManager.GetInstance().SendRequest(m_connect_login_info.HandleChannel, pkt_rq);
		Common.DebugLog(LogLevel.Log,"SubmitCreateAccount: username = "+username);

		// Credentials are cached when the request is sent, before the server answers, so later
		// code can reach them when the reply arrives.
		AccountInfo.CacheAccountInfo(username, password);
	}
	//---username / password
	void OnParseCreateAccount(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		AccountInfo.AccountCreate();
	}
	
	//---validate account
	public void SubmitValidateNameAndPassword(string username,string password)
	{
		if (m_connect_login_info == null)
		{
			return;
		}
		
		MxNwkPacket pkt_rq = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		// Sent after username and password as a fixed unsigned 32-bit value with 1 in its lowest
		// bit.
		uint isPhone = 0x00000001;
		
		pkt_rq.SetPacketID((uint)NetProtocol.EVENT_VALIDATE_NAME_AND_PASSWORD);
		pkt_rq.Write(username);
		pkt_rq.Write(password);
		pkt_rq.Write(isPhone);

		//---发送
		MxNetworkManager.GetInstance().SendRequest(m_connect_login_info.HandleChannel, pkt_rq);
		Common.DebugLog(LogLevel.Log,"SubmitValidateNameAndPassword: username = "+username);

		AccountInfo.CacheAccountInfo(username, password);
	}
	//---username / password
	void OnParseValidateNameAndPassword(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		// Validating with a name and password and validating by phone identifier get the same
		// reply layout, and both are read by ParseLoginPackage.
		ParseLoginPackage(pkt, pkt_rq);
	}
	
	//---validate identifier
	public void SubmitValidatePhoneIdentifier(string identifier)
	{
		if (m_connect_login_info == null)
		{
			return;
		}
		
		MxNwkPacket pkt_rq = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		pkt_rq.SetPacketID((uint)NetProtocol.EVENT_VALIDATE_PHONE_IDENTIFIER);
		pkt_rq.Write(identifier);
		
		//---发送
		MxNetworkManager.GetInstance().SendRequest(m_connect_login_info.HandleChannel, pkt_rq);
	}
	//---username / password
    void OnParseValidatePhoneIdentifier(MxNwkPacket pkt, MxNwkPacket pkt_rq)
    {
        ParseLoginPackage(pkt, pkt_rq);

		// After a phone-identifier login, the account is renamed right away: the first 16
		// characters of the device identifier become the username. Substring throws if the
		// identifier is shorter than 16 characters.
		SubmitUpdateNameAndPassword(
            CommonNetwork.DeviceUniqueIdentifier.Substring(0, 16), 
            "1234", 
            CommonNetwork.DeviceUniqueIdentifier);
    }
	
	//---update account's name/password/identifier
	public void SubmitUpdateNameAndPassword(string username,string password,string identifier)
	{
		if (m_connect_login_info == null)
		{
			return;
		}
		
		MxNwkPacket pkt_rq = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		
		pkt_rq.SetPacketID((uint)NetProtocol.EVENT_UPDATE_ACCOUNT_INFO);
		pkt_rq.Write(username);
		pkt_rq.Write(password);
		pkt_rq.Write(identifier);
		
		//---发送
		MxNetworkManager.GetInstance().SendRequest(m_connect_login_info.HandleChannel, pkt_rq);
		Common.DebugLog(LogLevel.Log,"SubmitUpdateNameAndPassword: username = "+username);
	}
	//---username / password
	void OnParseUpdateNameAndPassword(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		// These strings come from the original request, read back at the offset DispatchEvent set,
		// not from the server's reply. That gives the username and password that were actually
		// sent.
		string username = pkt_rq.ReadString();
		string password = pkt_rq.ReadString();

		AccountInfo.CacheAccountInfo(username, password);
		AccountInfo.SaveCachedNameAndPassword();
	}

	//---getlogin data
	void ParseLoginPackage(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		//---read account
		string account = pkt.ReadString();

		//---read game server list
		ParseGameServerList(ref pkt);

		// The account string is read first, but the account step runs only after the server list
		// has been parsed.
		AccountInfo.AccountValidateNameAndPassword(account);
	}

	//---游戏服务器
	public bool ConnectGameServer(string ip,int port, bool is_reconnect)
	{
		// A new attempt starts only if there is no open game channel and no pending attempt. The
		// return value tells the caller whether one was started.
		if (m_connect_game_server_info == null && m_connecter_game_server == null)
		{
			Common.DebugLog(LogLevel.Log,"Try ConnectGameServer = "+ip + ":" + port);

			// MX: 在构造函数处，你可以配置很多发送和接收参数。
			MxNwkConnecterDesc dsc = new MxNwkConnecterDesc(
				ip, 
				port,
				false, //非IPV6目标，复用frontend配置的地址（请参考dsc.IPVersion = IP_VERSION_DUAL_STACK）
				73u, 
				0, 100u, 0
				);
			
			// MX: 多线程方式，异步方式会与单线程方式冲突，不能在一起使用。
			m_connecter_game_server = MxNetworkManager.GetInstance().CreateConnecter(
				dsc, 
				new ConnectorObs(NetworkDefine.Node.GameServer),
				new ChannelObs(),
				is_reconnect);
			
			// true means only that the connecter was created; success or failure comes later
			// through OnConnectGameServerConfirm or OnConnectGameServerFailed.
			return true;
		}
		return false;
	}
	/// <summary>
	/// Every game-server Submit method calls this guard first. When there is no channel it also
	/// sets IsReconnectingGame on CommonNetwork as a side effect.
	/// </summary>
	public bool CheckGameServerConnect()
	{
		if (m_connect_game_server_info == null)
		{
			CommonNetwork.Instance.IsReconnectingGame = true;
			//失去连接
			return false;
		}
		return true;
	}
	//---
	void OnEventConnectGameServer(ConnectEventInfo info)
	{
		// The pending connecter is cleared once connected, so after this point IsGameServerConnect
		// returns false.
		m_connecter_game_server = null;
		m_connect_game_server_info = info;
		if(OnConnectGameServerConfirm != null){OnConnectGameServerConfirm();}
	}
	void OnEventConnectGameServerFailed()
	{
		m_connecter_game_server = null;
		m_connect_game_server_info = null;
		if(OnConnectGameServerFailed != null){OnConnectGameServerFailed();}
	}
	//---
	public void DisconnectGameServer()
	{
		if (m_connect_game_server_info == null)
		{
			return;
		}
		
		MxNetworkManager.GetInstance().CloseChannel(
			m_connect_game_server_info.HandleChannel);
		
		m_connect_game_server_info = null;
	}
	public bool IsGameServerConnect()
	{
		// Checks the pending connecter, not the channel info, so it is true only between
		// ConnectGameServer and the Connect or ConnectFailed event.
		return m_connecter_game_server != null;
	}
	void OnEventDisconnectGameServer()
	{
		m_connect_game_server_info = null;
		if(OnDisconnectGameServerConfirm != null){OnDisconnectGameServerConfirm();}
	}
	
	//---game server login token
	public void SubmitValidateLoginToken(string token)
	{
		if (!CheckGameServerConnect())
		{
			return;
		}
		
		MxNwkPacket pkt_rq = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		pkt_rq.SetPacketID((uint)NetProtocol.EVENT_GS_VALIDATE_LOGIN_TOKEN);
		pkt_rq.Write(token);
		
		//---发送
		MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt_rq);
	}
	//---ReturnLogin token
	void OnParseValidateLoginToken(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		// A tribe ID of 0 or more means the token was accepted; a negative one means it was
		// refused.
		int tribe_id = pkt.ReadInt32();
		Common.DebugLog(LogLevel.Log,"OnParseValidateLoginToken : tribe_id = "+tribe_id);
		if (tribe_id >= 0)
        {
            AccountInfo.AccountValidateToken(tribe_id);
        }
        else
        {
			// On refusal, the game channel is closed before returning to the login flow.
			DisconnectGameServer();
			CommonNetwork.Instance.ReturnToLogin();
        }
	}

	//---tribe handlers////////////////////
	//---
	public void SubmitCreateTribe (int tribe_id, string tribe_name, int parent_id, int master_inst_id, bool default_buildings)
	{
		if (!CheckGameServerConnect())
		{
			return;
		}
		
		MxNwkPacket pkt_rq = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		pkt_rq.SetPacketID((uint)NetProtocol.EVENT_GS_CREATE_TRIBE_REQUEST);
		
		pkt_rq.Write(tribe_id);
		pkt_rq.Write(tribe_name);
		pkt_rq.Write(parent_id);
		pkt_rq.Write(master_inst_id);

		// The default-buildings flag is sent as one byte, 1 or 0, after the four earlier fields.
		int db = default_buildings ? 1 : 0;
		pkt_rq.Write((byte)db);
		
		//---发送
		MxNetworkManager.GetInstance().SendRequest(
			m_connect_game_server_info.HandleChannel, 
			pkt_rq);
	}
	
	//---parse
	void OnParseCreateTribe(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		int inst_id = pkt.ReadInt32();
		
		ParseTribePackage(inst_id, ref pkt);
	}
	
	//---
	public void SubmitGetTribeByID(int tribe_id)
	{
		if (!CheckGameServerConnect())
		{
			return;
		}
		
		MxNwkPacket pkt_rq = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		pkt_rq.SetPacketID((uint)NetProtocol.EVENT_GS_GET_TRIBE_BY_ID);
		
		pkt_rq.Write(tribe_id);
		
		//---发送
		MxNetworkManager.GetInstance().SendRequest(
			m_connect_game_server_info.HandleChannel, 
			pkt_rq);
	}
	
	//---parse
	void OnParseGetTribeByID(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		int inst_id = pkt.ReadInt32();
		
		ParseTribePackage(inst_id, ref pkt);
	}

	public void SubmitGetTribeInstIntegrated(int tribe_inst_id)
	{
		if (!CheckGameServerConnect())
		{
			return;
		}
		
		MxNwkPacket pkt_rq = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		// This request has no payload beyond the packet ID; the reply is read like the other tribe
		// replies.
		pkt_rq.SetPacketID((uint)NetProtocol.EVENT_GS_GET_TRIBE_INST_INTEGRATED);
		
		//---发送
		MxNetworkManager.GetInstance().SendRequest(
			m_connect_game_server_info.HandleChannel, 
			pkt_rq);
	}
	
	//---parse
	void OnParseGetTribeInstIntegrated(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		int inst_id = pkt.ReadInt32();
		
		ParseTribePackage(inst_id, ref pkt);
	}
	
	//---read tribe map data
	CroodsLibs.TribeInst ParseTribePackage(int inst_id,ref MxNwkPacket pkt)
	{
		// An existing instance with this ID is reused and overwritten in place. Only an unknown ID
		// creates a new one.
		CroodsLibs.TribeInst Tribe = CroodsLibs.TribeInfo.Instance.GetTribeInst(inst_id);
		if (Tribe == null)
		{
			Tribe = new CroodsLibs.TribeInst();
			Tribe.ID = inst_id;
		}
		// Marks the data as coming from the server.
		Tribe.IsLocal = false;
		//---tribe
		Tribe.ProtoID            = pkt.ReadInt32();
		// Each read has to match the server's field order exactly. A missing or extra read shifts
		// every later field and every nested child that follows.
		Tribe.TribeInstID        = pkt.ReadInt32();
		Tribe.Type        = pkt.ReadInt32();
		
		Tribe.State       = pkt.ReadInt32();
		Tribe.AccountID   = pkt.ReadInt32();
		Tribe.ParentID    = pkt.ReadInt32();
		Tribe.MasterInstID= pkt.ReadInt32();
		
		Tribe.Name        = pkt.ReadString();
		
		Tribe.Grade       = pkt.ReadInt32();
		Tribe.VIP         = pkt.ReadInt32();
		Tribe.Exp         = pkt.ReadInt32();
		Tribe.Diamond     = pkt.ReadInt32();
		Tribe.Soul        = pkt.ReadInt32();
		Tribe.Star        = pkt.ReadInt32();
		Tribe.Friendship  = pkt.ReadInt32();
		Tribe.LordTribeInstID = pkt.ReadInt32();
		Tribe.BoxInstID       = pkt.ReadInt32();
		
		Tribe.PopGrade        = pkt.ReadInt32();
		Tribe.Power           = pkt.ReadInt32();
		Tribe.LastRank        = pkt.ReadInt32();
		
		Tribe.LastGatherTimeOA = pkt.ReadDouble();
		Tribe.LastUpdatePowerTimeOA = pkt.ReadDouble();
		
		//---player data
		if (AccountInfo.TribeInstID == 0 && Tribe.ParentID == 0)
		{AccountInfo.TribeInstID = Tribe.ID;}
		
		// The player's account ID is taken only from the tribe chosen above as the player's own. A
		// top-level tribe with ParentID 0 is chosen when none is set yet, so the first such tribe
		// parsed wins.
		if (AccountInfo.TribeInstID == Tribe.ID)
		{AccountInfo.AccountID = Tribe.AccountID;}
		
		// The tribe is stored before its children are parsed, so each recursive call finds the
		// parent already registered.
		CroodsLibs.TribeInfo.Instance.UpdateTribeInst(Tribe);
		
		//---parse child tribes
		int child_inst_count = pkt.ReadInt32();
		// Child tribes are nested inline in the same packet. Each recursive call reads a child's
		// whole block, its own children included, before the next child ID.
		for (int i = 0; i < child_inst_count; ++i)
		{
			int child_inst_id = pkt.ReadInt32();
			ParseTribePackage(child_inst_id,ref pkt);
		}

		// Child tribes are sorted by their master avatar's cost. Any pair where either tribe has
		// no master avatar compares as equal.
		if(Tribe.ChildTribeInstList.Count > 0){
			Tribe.ChildTribeInstList.Sort(CompareChildTribeByMaster);
		}
		
		//---parse building map
		child_inst_count = pkt.ReadInt32();
		for (int i = 0; i < child_inst_count; ++i)
		{
			int child_inst_id = pkt.ReadInt32();
			ParseBuildingPackage(child_inst_id,ref pkt);
		}

		//---parse role map
		child_inst_count = pkt.ReadInt32();
		for (int i = 0; i < child_inst_count; ++i)
		{
			int child_inst_id = pkt.ReadInt32();
			ParseRolePackage(child_inst_id, ref pkt);
		}

		//---parse farm map
		child_inst_count = pkt.ReadInt32();
		for (int i = 0; i < child_inst_count; ++i)
		{
			int child_inst_id = pkt.ReadInt32();
			ParseFarmPackage(child_inst_id,ref pkt);
		}

		// The flag says whether an extended block follows. Without the block, IsIntegrity is true
		// at once; with it, it starts false and is decided by the count check further down.
		bool bHasIntegrity = B2bool(pkt.ReadUInt8());
		Tribe.IsIntegrity = ! bHasIntegrity;

		if (bHasIntegrity)
		{
			Tribe.CreateTimeOA          = pkt.ReadDouble();
			Tribe.LastLoginTimeOA       = pkt.ReadDouble();
			Tribe.LastRefreshTaskTimeOA = pkt.ReadDouble();
			Tribe.LastGetRankRewardTimeOA = pkt.ReadDouble();

			// Storage instances owned by the tribe come first in the extended block, before the
			// four ID lists.
			child_inst_count = pkt.ReadInt32();
			for (int i = 0; i < child_inst_count; ++i)
			{
				int child_inst_id = pkt.ReadInt32();
				ParseStorageInstPackage(child_inst_id, ref pkt);
			}

			//---combat map
			int child_combat_count = pkt.ReadInt32();
			// Each ID list is rebuilt from scratch and skips duplicates. So if the server sends 3
			// combat IDs with one repeated, the list holds 2 while child_combat_count stays 3.
			Tribe.CombatInstIDList.Clear();
			for (int i = 0; i < child_combat_count; ++i)
			{
				int combat_inst_id = pkt.ReadInt32();
				if (!Tribe.CombatInstIDList.Contains(combat_inst_id))
				{
					Tribe.CombatInstIDList.Add(combat_inst_id);
				}
			}
			//---task map
			int child_task_count = pkt.ReadInt32();
			Tribe.TaskInstIDList.Clear();
			for (int i = 0; i < child_task_count; ++i)
			{
				int task_inst_id = pkt.ReadInt32();
				if (!Tribe.TaskInstIDList.Contains(task_inst_id))
				{
					Tribe.TaskInstIDList.Add(task_inst_id);
				}
			}
			//---mission map
			int child_mission_count = pkt.ReadInt32();
			Tribe.MissionInstIDList.Clear();
			for (int i = 0; i < child_mission_count; ++i)
			{
				int mission_inst_id = pkt.ReadInt32();
				if (!Tribe.MissionInstIDList.Contains(mission_inst_id))
				{
					Tribe.MissionInstIDList.Add(mission_inst_id);
				}
			}
			//---order map
			int child_order_count = pkt.ReadInt32();
			Tribe.OrderInstIDList.Clear();
			for (int i = 0; i < child_order_count; ++i)
			{
				int order_inst_id = pkt.ReadInt32();
				if (!Tribe.OrderInstIDList.Contains(order_inst_id))
				{
					Tribe.OrderInstIDList.Add(order_inst_id);
				}
			}

			//---horse data
			child_inst_count = pkt.ReadInt32();
			for (int i = 0; i < child_inst_count; ++i)
			{
				int child_inst_id = pkt.ReadInt32();
				
				Tribe.AddHorse(child_inst_id);
			}

			//---popgrade data
			child_inst_count = pkt.ReadInt32();
			// With a count of 0, the previous PopGradeRewardLogs array is kept, not emptied.
			if (child_inst_count > 0)
			{
				Tribe.PopGradeRewardLogs = new int[child_inst_count];
				for (int i = 0; i < child_inst_count; ++i)
				{
					int child_inst_id = pkt.ReadInt32();

					Tribe.PopGradeRewardLogs[i] = child_inst_id;
				}
			}


			//---- 以上代码，让客户端等到确认数据完全同步了才说是完全同步，即使这样，也是有可能取不到在数据库里因为还没有从数据库加载的数据，这个时候会有空的描述
			if (child_combat_count == 0 && child_task_count == 0 && child_mission_count == 0 && child_order_count == 0)
			{
				// With all four counts at zero, there is nothing left to load, so the tribe counts
				// as complete.
				Tribe.IsIntegrity = true;
			}
			else 
			{
				// The tribe counts as complete only when each loaded instance list already holds
				// as many entries as the server reported. For example, 2 combats reported and 2
				// already in CombatInstList passes, while only 1 loaded leaves IsIntegrity false.
				if (child_combat_count == Tribe.CombatInstList.Count &&
				    child_task_count == Tribe.TaskInstList.Count && 
				    child_mission_count == Tribe.MissionInstList.Count &&
				    child_order_count == Tribe.OrderInstList.Count)
				{
					Tribe.IsIntegrity = true;
				}
			}

			// Each combat, task, mission and order ID gets a request whether or not it is already
			// loaded. The replies arrive later as separate packets.
			for(int i=0;i<Tribe.CombatInstIDList.Count;i++){
				SubmitCombatInstGet(Tribe.CombatInstIDList[i]);
			}
			for(int i=0;i<Tribe.TaskInstIDList.Count;i++){
				SubmitGetTaskInstByID(Tribe.TaskInstIDList[i]);
			}
			for(int i=0;i<Tribe.MissionInstIDList.Count;i++){
				SubmitGetMissionInstByID(Tribe.MissionInstIDList[i]);
			}
			for(int i=0;i<Tribe.OrderInstIDList.Count;i++){
				SubmitGetOrderByID(Tribe.OrderInstIDList[i]);
			}
		}

		Common.DebugLog(LogLevel.Log, "ParseTribePackage : "+Tribe.ID);
		if(OnGetTribeInstData != null){
			OnGetTribeInstData(Tribe);
		}
		// OnGetTribeInstData fires for every parsed tribe. OnTribeInstInitialed fires only when
		// the tribe counts as complete, including each nested child tribe parsed through the
		// recursion.
		if(Tribe.IsIntegrity){
			if(CroodsLibs.TribeInfo.OnTribeInstInitialed != null){
				CroodsLibs.TribeInfo.OnTribeInstInitialed(Tribe);
			}
		}
		return Tribe;
	}

	/// <summary>
	/// Orders ascending by the master avatar's MyData.Cost. It returns 0 whenever either tribe
	/// lacks a master avatar.
	/// </summary>
	int CompareChildTribeByMaster(CroodsLibs.TribeInst tribe0, CroodsLibs.TribeInst tribe1){
		if(tribe0.MasterAvatarInst!=null && tribe1.MasterAvatarInst!=null){
			return tribe0.MasterAvatarInst.MyData.Cost.CompareTo(tribe1.MasterAvatarInst.MyData.Cost);
		}
		return 0;
		
	}
	
	//---建筑地块
	public void SubmitCreateBuilding(int tribe_id, int buildingID, int position)
	{
		if (!CheckGameServerConnect())
		{
			return;
		}

		// Building creation is also refused unless Common reports the current tribe as the
		// player's own.
		if(!Common.Instance.CheckCurrentMyTribe()){
			return;
		}

		MxNwkPacket pkt_rq = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		pkt_rq.SetPacketID((uint)NetProtocol.EVENT_GS_CREATE_BUILDING_REQUEST);
		
		pkt_rq.Write((int)tribe_id);
		pkt_rq.Write((int)buildingID);
		pkt_rq.Write((int)position);

		//---发送
		MxNetworkManager.GetInstance().SendRequest(
			m_connect_game_server_info.HandleChannel, 
			pkt_rq);
	}
	
	//---parse
	void OnParseCreateBuilding(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		int inst_id = pkt.ReadInt32();
		ParseBuildingPackage(inst_id, ref pkt);
	}
	
	//---
	public void SubmitGetBuildingByID(int building_id)
	{
		if (!CheckGameServerConnect())
		{
			return;
		}
		
		MxNwkPacket pkt_rq = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		pkt_rq.SetPacketID((uint)NetProtocol.EVENT_GS_GET_BUILDING_BY_ID);
		
		pkt_rq.Write(building_id);
		
		//---发送
		MxNetworkManager.GetInstance().SendRequest(
			m_connect_game_server_info.HandleChannel, 
			pkt_rq);
	}
	
	//---parse
	void OnParseGetBuildingByID(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		int inst_id = pkt.ReadInt32();
		
		ParseBuildingPackage(inst_id, ref pkt);
	}
	
	//---
	void ParseBuildingPackage(int inst_id, ref MxNwkPacket pkt)
	{
		// As with tribes, a known building is updated in place and an unknown ID creates a new
		// instance.
		CroodsLibs.BuildingInst BuildingInst = CroodsLibs.BuildingInfo.Instance.GetBuildingInst(inst_id);
		if (BuildingInst == null)
		{
			BuildingInst = new CroodsLibs.BuildingInst();
			BuildingInst.ID = inst_id;
		}
		BuildingInst.IsLocal = false;
		//---building proto id
		BuildingInst.ProtoID    = pkt.ReadInt32();
		
		//---building 
		BuildingInst.TribeInstID= pkt.ReadInt32();
		
		BuildingInst.Type   = pkt.ReadInt32();
		BuildingInst.State  = pkt.ReadInt32();
		BuildingInst.Position   = pkt.ReadInt32();
		BuildingInst.Grade  = pkt.ReadInt32();
		BuildingInst.Style  = pkt.ReadInt32();

		BuildingInst.RoleID = pkt.ReadInt32();
		BuildingInst.ProductID = pkt.ReadInt32();
		BuildingInst.ExtQueueNum = pkt.ReadInt32();
		BuildingInst.IsUpgrading = B2bool(pkt.ReadUInt8());
		
		BuildingInst.CreateTimeOA          = pkt.ReadDouble();
		BuildingInst.StartWorkTimeOA       = pkt.ReadDouble();
		BuildingInst.StartUpgradeTimeOA    = pkt.ReadDouble();
		
		BuildingInst.BindFighterInstID    = pkt.ReadInt32();
		BuildingInst.BindFighterDelayTime    = pkt.ReadFloat();

		BuildingInst.ProduceCount    = pkt.ReadInt32();

		// The building is stored before its makeup IDs and storages are read; the makeups and
		// storages are filled in on the same object afterwards.
		CroodsLibs.BuildingInfo.Instance.UpdatgeBuildingInst(BuildingInst);
		
		//---child storage makeups
		int child_inst_count = pkt.ReadInt32();
		
		// Makeup IDs are collected into a new array that fully replaces the previous Makeups.
		System.Collections.Generic.List<int> makes = new System.Collections.Generic.List<int>();
		
		for (int i = 0; i < child_inst_count; ++i)
		{
			int child_inst_id = pkt.ReadInt32();
			makes.Add(child_inst_id);
		}
		
		BuildingInst.Makeups = makes.ToArray();
		
		//---storages
		child_inst_count = pkt.ReadInt32();
		for (int i = 0; i < child_inst_count; ++i)
		{
			int child_inst_id = pkt.ReadInt32();
			ParseStorageInstPackage(child_inst_id,ref pkt);
		}
		// A second, separate storage list follows the first, and both are parsed by the same
		// routine, one after the other.
		child_inst_count = pkt.ReadInt32();
		for (int i = 0; i < child_inst_count; ++i)
		{
			int child_inst_id = pkt.ReadInt32();
			ParseStorageInstPackage(child_inst_id,ref pkt);
		}

		if(OnGetBuildingInstData!=null)
		{OnGetBuildingInstData(BuildingInst);}
	}
	
	//---农田地块
	public void SubmitCreateFarm(int tribe_id, int farmID, int position)
	{
		if (!CheckGameServerConnect())
		{
			return;
		}
		
		if(!Common.Instance.CheckCurrentMyTribe()){
			return;
		}

		MxNwkPacket pkt_rq = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		pkt_rq.SetPacketID((uint)NetProtocol.EVENT_GS_CREATE_FARM_REQUEST);
		
		pkt_rq.Write((int)tribe_id);
		pkt_rq.Write((int)farmID);
		pkt_rq.Write((int)position);
		
		//---发送
		MxNetworkManager.GetInstance().SendRequest(
			m_connect_game_server_info.HandleChannel, 
			pkt_rq);
	}
	
	//---parse
	void OnParseCreateFarm(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		int inst_id = pkt.ReadInt32();
		// Create and get replies share one farm layout but raise different events:
		// OnCreateFarmInstData here, OnGetFarmInstData for a fetch by ID.
		CroodsLibs.FarmInst farm = ParseFarmPackage(inst_id, ref pkt);
		
		if(OnCreateFarmInstData!=null)
		{OnCreateFarmInstData(farm);}
	}
	
	//---
	public void SubmitGetFarmByID(int farmId)
	{
		if (!CheckGameServerConnect())
		{
			return;
		}
		
		MxNwkPacket pkt_rq = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		pkt_rq.SetPacketID((uint)NetProtocol.EVENT_GS_GET_FARM_BY_ID);
		
		pkt_rq.Write((int)farmId);
		
		//---发送
		MxNetworkManager.GetInstance().SendRequest(
			m_connect_game_server_info.HandleChannel, 
			pkt_rq);
	}
	
	//---parse
	void OnParseGetFarmByID(MxNwkPacket pkt, MxNwkPacket pkt_rq)
	{
		int inst_id = pkt.ReadInt32();
		CroodsLibs.FarmInst farm = ParseFarmPackage(inst_id, ref pkt);
		
		if(OnGetFarmInstData!=null)
		{OnGetFarmInstData(farm);}
	}

	CroodsLibs.FarmInst ParseFarmPackage(int inst_id,ref MxNwkPacket pkt)
	{
		// A known farm is reused and updated in place. Farms carry no nested children, so only
		// these flat fields are read.
		CroodsLibs.FarmInst FarmInst = CroodsLibs.FarmInfo.Instance.GetFarmInst(inst_id);
		if (FarmInst == null)
		{
			FarmInst = new CroodsLibs.FarmInst();
			FarmInst.ID = inst_id;
		}
		FarmInst.IsLocal = false;

		//---farm proto id
		FarmInst.ProtoID    = pkt.ReadInt32();
		
		//---farm 
		FarmInst.TribeInstID= pkt.ReadInt32();
		FarmInst.Type   = pkt.ReadInt32();
		FarmInst.State  = pkt.ReadInt32();
		FarmInst.Position   = pkt.ReadInt32();
		FarmInst.ProductID  = pkt.ReadInt32();
		
		FarmInst.StartGrowingTimeOA = pkt.ReadDouble();
		
		CroodsLibs.FarmInfo.Instance.UpdateFarmInst(FarmInst);

		// Returned so the callers can pass the instance to their own events.
		return FarmInst;
	}
	
	//---
	public void SubmitCreateRole(int protoID, int tribeID, int defaultGrade)
	{
		if (!CheckGameServerConnect())
		{
			return;
		}
		
		// Role replies are parsed by ParseRolePackage, which ParseTribePackage also calls for each
		// role nested in a tribe.
		MxNwkPacket pkt_rq = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
		pkt_rq.SetPacketID((uint)NetProtocol.EVENT_GS_CREATE_ROLE_REQUEST);
		
		pkt_rq.Write(protoID);
		pkt_rq.Write(tribeID);
		pkt_rq.Write(defaultGrade);
		
		//---发送
		MxNetworkManager.GetInstance().SendRequest(
			m_connect_game_server_info.HandleChannel, 
			pkt_rq);
	}
}
