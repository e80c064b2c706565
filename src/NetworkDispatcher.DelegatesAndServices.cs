/*
 * Builds request packets for login-server and game-server calls, decodes the replies and hands the
 * decoded data to callbacks typed by the delegates declared here. It also turns network-library
 * observer callbacks into NetworkEvent objects. Each Submit method first checks that the
 * connection it needs exists. It then writes a packet ID and its arguments in a fixed order and
 * sends the packet on the stored channel. The matching OnParse method gets the reply packet and
 * the original request packet, so it can reread fields the reply leaves out. The observer classes
 * handle nothing themselves; they only push events onto the shared Instance through PushEvent.
 */
using MxNetwork;
using System;
using System.Collections.Generic;
using UnityEngine;

using CroodsLibs;
using static CroodsLibs.LocalData;


public partial class NetworkDispatcher : MonoBehaviour
{
    #region types and define

    /// <summary>
    /// Kinds of queued events; the observer classes below produce all four of them.
    /// </summary>
    private enum NetworkEventType {
        Connect,
        Disconnect,
        ConnectFailed,
        PacketRecieve
    }

    public enum ConnectorType {
        Login,
        Updater, 
        GameServer
    };

    /// <summary>
    /// Signature shared by the OnParse methods here: pkt is the server reply, and pkt_rq is the
    /// request that produced it, which some parsers reread to recover arguments the reply does not
    /// carry.
    /// </summary>
    private delegate void DgtParsePacket(MxNwkPacket pkt, MxNwkPacket pkt_rq);

    /// <summary>
    /// Parameterless notifications for connection state changes, one set per server kind.
    /// </summary>
    public delegate void DgtConnectLoginServerConfirm();
    public delegate void DgtConnectLoginServerFailed();
    public delegate void DgtDisconnectLoginServerConfirm();
    public delegate void DgtConnectUpdateConfirm();
    public delegate void DgtConnectGameServerConfirm();
    public delegate void DgtConnectGameServerFailed();
    public delegate void DgtDisconnectGameServerConfirm();
    /// <summary>
    /// Error callback shape: the server's return code together with the protocol ID of the message
    /// it concerns.
    /// </summary>
    public delegate void DgtError(int ret_code, NetProtocol msg_id);

    /// <summary>
    /// Callback types for decoded replies; each OnParse method here checks its event for null
    /// before invoking it, so with no subscriber the decoded data is simply dropped.
    /// </summary>
    public delegate void DgtOnGetGiftCarddata(List<StorageInst> products);
    public delegate void DgtOnGetBoardCastMsg(List<BoardCastItemInfo> boardCastMsgList);
    public delegate void DgtOnGetFarmInstData(FarmInst inst);
    public delegate void DgtOnGetMemoInstData(MemoInst inst);
    public delegate void DgtOnGetTribeInstData(TribeInst inst);
    public delegate void DgtOnGetMemoBoxInstsData(BoxInst[] boxs);
    public delegate void DgtOnGetTaskInstByTribeData(int tribe_inst_id, int task_id, TaskInst task_inst);
    public delegate void DgtOnGetTaskInstData(TaskInst task_inst);
    public delegate void DgtOnGetAvatarInstData(AvatarInst inst);
    public delegate void DgtOnRecruitBossToBindData(int building_inst_id, AvatarInst avatar_inst);
    public delegate void DgtOnTaskBoatGoForwardData(int task_inst_id, int next_root);
    public delegate void DgtOnGetPKTribeInstData(TribeInst inst);
    public delegate void DgtOnGetPKTribeByBoxData(int box_inst_id, TribeInst inst);
    public delegate void DgtOnGetPKTribeInstByTaskData(int task_inst_id, TribeInst inst);
    public delegate void DgtOnGetPKTribeInstByMemoData(TribeInst inst);
    public delegate void DgtOnGetEquipInstData(EquipInst inst);
    public delegate void DgtOnGetBuildingInstData(BuildingInst inst);
    public delegate void DgtOnCreateFarmInstData(FarmInst inst);
    public delegate void DgtOnCreateAvatarInstData(AvatarInst inst);
    public delegate void DgtOnCreateCombatInstData(CombatInst inst);
    public delegate void DgtOnCreateOrderInstData(OrderInst inst);
    public delegate void DgtOnCreateMissionInstData(MissionInst inst);
    public delegate void DgtOnGetIslandsByTribeData(int tribe_inst_id, int task_id, IslandInst[] islands);
    public delegate void DgtOnValidBoatPortData(int tribe_inst_id, int task_id, bool is_succeed);
    public delegate void DgtOnStartBoatModeData(int task_inst_id, bool is_succeed);
    public delegate void DgtResetTaskInstBoatCountData(int task_inst_id);
    public delegate void DgtOnValidBoatRootData(int tribe_inst_id, int task_id, bool is_succeed);
    public delegate void DgtOnGoForwardData(int tribe_inst_id, int cur_spot, BoxInst[] boxes);
    public delegate void DgtOnGetRankRewardData(List<StorageInst> reward_list);
    public delegate void DgtOnGetBoxInstData(BoxInst inst);
    public delegate void DgtOnGetIslandByTribeAndPositionData(int tribe_inst_id, int task_id, int position, IslandInst island_inst);
    public delegate void DgtOnSubmitGetBoxRewardByID(int box_inst_id, Dictionary<int, int> rewards);
    public delegate void DgtOnSubmitGetBoxRewardByMemo(int box_inst_id, Dictionary<int, int> rewards);
    public delegate void DgtOnSearchIslandTribeData(int island_inst_id, TribeInst tribe_inst);
    public delegate void DgtOnFinishCombatData(int combat_inst_id, List<StorageInst> reward_list);
    public delegate void DgtOnMissionGetRewardData();
    public delegate void DgtOnRefreshEnermyTribeData(int task_inst_id, int enermy_tribe_id);
    public delegate void DgtOnRefreshTribeTasksData(int tribe_inst_id, TaskInst[] task_insts);
    public delegate void DgtOnGetRankByTribeData(int tribe_inst_id, int rank);
    public delegate void DgtOnGetRankListData(TribeRankInfo[] ranklist);
    public delegate void DgtOnGetGameServerList(ServerInfo.GameServerInfo[] server_list);
    public delegate void DgtOnFinshTaskInstData(TaskInst inst);
    public delegate void DgtOnGetCurrentVersion(int cur_version, int min_version,int localdata_version);
    public delegate void DgtOnAddNewTribeData(int tribe_inst_id, TribeInst child_inst);

    public delegate void DgtOnGetCurMissionInstListData(int tribe_inst_id, List<MissionInst> mission_list);
    public delegate void DgtOnCheckTribePKValiabelData(int tribe_inst_id, bool valiable);

    #endregion types and define

    #region network event dispatch

    #region network events dispatch
    /// <summary>
    /// If the game-server connection check or the current-tribe check fails, nothing is sent and
    /// nothing is reported; otherwise the fields go out as tribe ID, building ID, position, then
    /// useRes as the byte from bool2B, and the server must read them in that order.
    /// </summary>
    public void SubmitCreateTribeInstNewBuilding(int tribeInstID, int BuildingID, int Postion, bool useRes)
    {
        if (!CheckGameServerConnect())
        {
            return;
        }
        if (!Common.Instance.CheckCurrentMyTribe())
        {
            return;
        }
        MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_CREATE_TRIBEINST_NEWBUILDING);
        pkt.Write(tribeInstID);
        pkt.Write(BuildingID);
        pkt.Write(Postion);
        pkt.Write(bool2B(useRes));
        MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
    }

    /// <summary>
    /// The reply starts with the tribe instance ID; ParseBuildingPackage takes the same packet by
    /// ref and reads the rest from where this read stopped.
    /// </summary>
    private void OnParseCreateTribeInstNewBuilding(MxNwkPacket pkt, MxNwkPacket pkt_rq)
    {
        int tribe_inst_id = pkt.ReadInt32();
        ParseBuildingPackage(tribe_inst_id, ref pkt);
    }

    /// <summary>
    /// Uses the same two guards as the other tribe-scoped requests; the request carries only the
    /// combat instance ID.
    /// </summary>
    public void SubmitDoCheckCombatInfo(int combat_inst_id)
    {
        if (!CheckGameServerConnect())
        {
            return;
        }
        if (!Common.Instance.CheckCurrentMyTribe())
        {
            return;
        }
        MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_DO_CHECK_COMBAT_INFO);
        pkt.Write(combat_inst_id);
        MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
    }

    private void OnParseCheckCombatInfo(MxNwkPacket pkt, MxNwkPacket pkt_rq)
    {
    }

    public void SubmitTribeUseGiftCard(int tribeInstId, string cardCode)
    {
        if (!CheckGameServerConnect())
        {
            return;
        }
        if (!Common.Instance.CheckCurrentMyTribe())
        {
            return;
        }
        MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_TRIBE_USE_GIFTCARD);
        // The code is replaced by what CheckStringValidate returns for it with argument 12, so the
        // packet carries that result rather than the raw argument.
        cardCode = CommonManager.Instance.CheckStringValidate(cardCode, 12);
        pkt.Write(tribeInstId);
        pkt.Write(cardCode);
        MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
    }

    /// <summary>
    /// The reply is a count followed by that many records, each an int product ID then the storage
    /// data ParseStorageInstPackage reads for that ID; a count of zero or less gives an empty list,
    /// which is still delivered to OnGetGiftCardData.
    /// </summary>
    private void OnParseTribeUseGiftCard(MxNwkPacket pkt, MxNwkPacket pktRq)
    {
        List<StorageInst> product = new List<StorageInst>();
        int count = pkt.ReadInt32();
        for (int i = 0; i < count; ++i)
        {
            int product_id = pkt.ReadInt32();
            StorageInst stoInstt = ParseStorageInstPackage(product_id, ref pkt);
            product.Add(stoInstt);
        }
        if (OnGetGiftCardData != null)
        {
            OnGetGiftCardData(product);
        }
    }

    /// <summary>
    /// Login-server request whose only guard is that login connection info exists; no game-server
    /// or tribe check applies.
    /// </summary>
    public void SubmitGetGameServerList()
    {
        if (m_connect_login_info == null)
        {
            return;
        }
        MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt.SetPacketID((uint)NetProtocol.EVENT_MLS_GET_SERVERLIST);
        MxNetworkManager.GetInstance().SendRequest(m_connect_login_info.HandleChannel, pkt);
    }

    private void OnParseGetGameServerList(MxNwkPacket pkt, MxNwkPacket pkt_rq)
    {
        ParseGameServerList(ref pkt);
    }
    /// <summary>
    /// Reply layout: an int count, then per server a uint8 ID, name and IP strings, an int16 port
    /// and an int8 state; after that, an int count of recent server IDs, each an int8.
    /// </summary>
    private void ParseGameServerList(ref MxNwkPacket pkt)
    {
        int count = pkt.ReadInt32();
        ServerInfo.GameServerInfo[] Servers = new ServerInfo.GameServerInfo[count];
        for (int i = 0; i < count; ++i)
        {
            Servers[i] = new ServerInfo.GameServerInfo();
            Servers[i].ID = pkt.ReadUInt8();
            Servers[i].Name = pkt.ReadString();
            Servers[i].IP = pkt.ReadString();
            Servers[i].Port = pkt.ReadInt16();
            Servers[i].State = pkt.ReadInt8();
        }

        int recent_count = pkt.ReadInt32();
        // With no recent entries, ServerInfo.RecentServers keeps its previous value rather than
        // being cleared.
        if (recent_count > 0)
        {
            int[] recents = new int[recent_count];
            for (int i = 0; i < recent_count; ++i)
            {
                recents[i] = pkt.ReadInt8();
            }
            ServerInfo.RecentServers = recents;
        }
        ServerInfo.Servers = Servers;
        // GameServerCurrent is set only when nothing was chosen before, so an earlier selection
        // survives a list refresh; with three servers the default would be Servers[2].
        if (ServerInfo.GameServerCurrent == null && Servers.Length > 0)
        {
            ServerInfo.GameServerCurrent = Servers[Servers.Length - 1];     // 初始化选择最新服务器为连接服务器
        }
        if (OnGetGameServerList != null)
        {
            OnGetGameServerList(Servers);
        }
    }

    /// <summary>
    /// The message type is the only argument; the log line records that the request went out.
    /// </summary>
    public void SubmitGetBoardCastMsgList(int MsgType)
    {
        if (m_connect_login_info == null)
        {
            return;
        }
        MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt.SetPacketID((uint)NetProtocol.EVENT_MLS_GET_BOARDCAST_MESSAGE_LIST);
        pkt.Write(MsgType);
        MxNetworkManager.GetInstance().SendRequest(m_connect_login_info.HandleChannel, pkt);
        Common.DebugLog(LogLevel.Log, "SubmitGetBoardCastMsgList");
    }

    /// <summary>
    /// Each record is read as an int ID, an int type, then title, content and time strings; C#
    /// evaluates the object initializer top to bottom, so this order must match the server's.
    /// </summary>
    private void OnParseGetBoardCastMsgList(MxNwkPacket pkt, MxNwkPacket pktRq)
    {
        int count = pkt.ReadInt32();
        List<BoardCastItemInfo> boardCastMsgList = new List<BoardCastItemInfo>();

        for (int i = 0; i < count; ++i)
        {
            BoardCastItemInfo boardCastMsg = new BoardCastItemInfo()
            {
                Id = pkt.ReadInt32(),
                Type = pkt.ReadInt32(),
                Title = pkt.ReadString(),
                Content = pkt.ReadString(),
                Time = pkt.ReadString()

            };
            boardCastMsgList.Add(boardCastMsg);
        }

        Common.DebugLog(LogLevel.Log, "OnGetBoardcastMsg, count = " + count.ToString());
        if (OnGetBoardCastMsg != null)
        {
            OnGetBoardCastMsg(boardCastMsgList);
        }
    }

    public void SubmitGetVersionFromLoginServer()
    {
        if (m_connect_login_info == null)
        {
            return;
        }
        MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt.SetPacketID((uint)NetProtocol.EVENT_MLS_GET_CURRENT_VERSION);
        MxNetworkManager.GetInstance().SendRequest(m_connect_login_info.HandleChannel, pkt);
        Common.DebugLog(LogLevel.Log, "SubmitGetVersionFromLoginServer");
    }

    /// <summary>
    /// Unlike the login-server version request, this one needs CheckGameServerConnect to pass.
    /// </summary>
    public void SubmitGetVersionFromGameServer()
    {
        if (!CheckGameServerConnect())
        {
            return;
        }
        MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_GET_CURRENT_VERSION);
        MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
    }

    /// <summary>
    /// Reads the current, minimum and local-data versions in that order, and all three go to
    /// OnGetCurrentVersion. Only the current version is stored, in VersionCtl.ServerVersion as
    /// UInt32, where a negative value such as -1 would become 4294967295.
    /// </summary>
    private void OnParseGetServerVersion(MxNwkPacket pkt, MxNwkPacket pktRq)
    {
        int current_version = pkt.ReadInt32();
        int min_version = pkt.ReadInt32();
        int localdata_version = pkt.ReadInt32();

        VersionCtl.ServerVersion = (UInt32)current_version;
        Common.DebugLog(LogLevel.Log, "OnParseGetServerVersion, min_ver = " + min_version.ToString() + ", localdata_ver = " + localdata_version.ToString());
        if (OnGetCurrentVersion != null)
        {
            OnGetCurrentVersion(current_version, min_version,localdata_version);
        }
    }

    /// <summary>
    /// The only guard is that m_connect_game_server_info is non-null; neither
    /// CheckGameServerConnect nor the current-tribe check runs. The tribe ID is written before the
    /// index.
    /// </summary>
    public void SubmitGetRankReward(int TribeInstID, int index)
    {
        if (m_connect_game_server_info == null)
        {
            return;
        }
        MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_GET_RANK_REWARD);
        pkt.Write(TribeInstID);
        pkt.Write(index);
        MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
    }

    /// <summary>
    /// Uses the same count-then-records layout as the gift card reply, and the list is delivered to
    /// OnGetRankRewardData even when empty.
    /// </summary>
    private void OnParseGetRankReward(MxNwkPacket pkt, MxNwkPacket pktRq)
    {
        List<StorageInst> reward_list = new List<StorageInst>();

        int reward_count = pkt.ReadInt32();
        for (int i = 0; i < reward_count; ++i)
        {
            int product_id = pkt.ReadInt32();
            StorageInst reward_inst = ParseStorageInstPackage(product_id, ref pkt);
            reward_list.Add(reward_inst);
        }
        if (OnGetRankRewardData != null)
        {
            OnGetRankRewardData(reward_list);
        }
    }

    public void SubmitGetCurrentMissionInstList(int tribe_inst_id)
    {
        if (!CheckGameServerConnect())
        {
            return;
        }
        MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_GET_CURRENT_MISSIONINST_LIST);
        pkt.Write(tribe_inst_id);
        MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
    }

    private void OnParseGetCurrentMissionInstList(MxNwkPacket pkt, MxNwkPacket pkt_rq)
    {
            int count = pkt.ReadInt32();
            // When the count is zero or less, no callback fires at all, so subscribers never see
            // an empty mission list.
            if (count > 0)
            {
                List<MissionInst> list = new List<MissionInst>();
                // The tribe ID is reread from the request because this reply starts directly with
                // the count; this relies on SubmitGetCurrentMissionInstList having written the ID
                // as the request's first field.
                int tribe_inst_id = pkt_rq.ReadInt32();
                for (int i = 0; i < count; ++i)
                {
                    int package_id = pkt.ReadInt32();
                    MissionInst mission_inst = ParseMissionPackage(package_id, ref pkt);
                    list.Add(mission_inst);
                }
                if (OnGetCurMissionInstListData != null)
                {
                    OnGetCurMissionInstListData(tribe_inst_id, list);
                }
            }
    }

    public void SubmitCheckTribePKValidate(int tribe_inst_id)
    {
        if (!CheckGameServerConnect())
        {
            return;
        }
        MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_REQUEST);
        pkt.SetPacketID((uint)NetProtocol.EVENT_MGS_CHECK_TRIBE_PK_VALIBLE);
        pkt.Write(tribe_inst_id);
        MxNetworkManager.GetInstance().SendRequest(m_connect_game_server_info.HandleChannel, pkt);
    }

    /// <summary>
    /// The reply is a single byte converted with B2bool; the tribe ID again comes from the first
    /// int of the request, as SubmitCheckTribePKValidate wrote it.
    /// </summary>
    private void OnParseCheckTribePKValiable(MxNwkPacket pkt, MxNwkPacket pkt_rq)
    {
        bool valiable = B2bool(pkt.ReadUInt8());
        int tribe_inst_id = pkt_rq.ReadInt32();
        if (OnCheckTribePKValiabelData != null)
        {
            OnCheckTribePKValiabelData(tribe_inst_id, valiable);
        }
    }
    /// <summary>
    /// A positive resID is decoded as a tribe package and then CloseConnecting is called; for zero
    /// or negative the rest of the packet is left unread and nothing happens.
    /// </summary>
    private void OnParseTribeFinishPK(MxNwkPacket pkt, MxNwkPacket pkt_rq)
    {
        int resID = pkt.ReadInt32();
        if (resID > 0)
        {
            TribeInst inst = ParseTribePackage(resID, ref pkt);
            
            CommonNetwork.Instance.CloseConnecting();
        }
    }
    #endregion network events dispatch

    #endregion network event disparch

    #region network connector observer
    /// <summary>
    /// Connector observer tagged with the node it targets, so a failure report can say which
    /// connection failed.
    /// </summary>
    public class ConnectorObs : MxNwkObsConnecter
    {
        public NetworkDefine.Node NodeType;

        public ConnectorObs(NetworkDefine.Node t)
        {
            this.NodeType = t;
        }

        public override bool OnConnectFailed()
        {
            // Failure events carry no packet and no channel; the node type travels in the
            // RemoteType slot of ConnectEventInfo, and every other field is zero or empty.
            Instance.PushEvent(new NetworkEvent(NetworkEventType.ConnectFailed, null, new ConnectEventInfo(0, 0, 0U, 0U, (uint)this.NodeType, 0U, string.Empty)));
            return true;
        }
    }

    public class ChannelObs : MxNwkObsChannel
    {
        public ChannelObs()
        {

        }

        /// <summary>
        /// The connect event carries the channel handle and both endpoints' types and IDs, with
        /// Result left at 0.
        /// </summary>
        public override bool OnConnected(int hChannel, UInt32 LocalType, UInt32 LocalID, UInt32 RemoteType, UInt32 RemoteID, string IP)
        {
            Common.DebugLog(LogLevel.Log, "ChannelObs.OnConnected");

            Instance.PushEvent(new NetworkEvent(NetworkEventType.Connect, null, new ConnectEventInfo(0, hChannel, LocalType, LocalID, RemoteType, RemoteID, IP)));

            return true;
        }

        public override bool OnDisConnected(int hChannel, int ErrorCode, UInt32 LocalType, UInt32 LocalID, UInt32 RemoteType, UInt32 RemoteID, string IP)
        {
            Common.DebugLog(LogLevel.Log, "ChannelObs.OnDisConnected, ErrorCode = " + ErrorCode.ToString());

            // The ErrorCode is only logged; the queued event does not carry it, so consumers
            // cannot tell a clean disconnect from an error one.
            Instance.PushEvent(new NetworkEvent(NetworkEventType.Disconnect, null, new ConnectEventInfo(0, hChannel, LocalType, LocalID, RemoteType, RemoteID, IP)));

            return true;
        }

        public override bool OnRecvPacket(int hChl, MxNwkPacket pPkt)
        {
            // The packet is queued as it arrived with no connection info; the channel handle hChl
            // is not recorded in the event.
            Instance.PushEvent(new NetworkEvent(NetworkEventType.PacketRecieve, pPkt, null));

            return true;
        }
    }

    #endregion network connector observer

    #region internal struct / class
    /// <summary>
    /// Connection details copied from observer callbacks; Result is 0 in every event built in this
    /// file.
    /// </summary>
    private class ConnectEventInfo
    {
        public int Result;
        public int HandleChannel;
        public UInt32 LocalType;
        public UInt32 LocalID;
        public UInt32 RemoteType;
        public UInt32 RemoteID;
        public string IP;

        public ConnectEventInfo(int ret, int chl, UInt32 lt, UInt32 lid, UInt32 rt, UInt32 rid, string ip)
        {
            Result = ret;
            HandleChannel = chl;
            LocalType = lt;
            LocalID = lid;
            RemoteType = rt;
            RemoteID = rid;
            IP = ip;
        }
    }

    /// <summary>
    /// Queue entry: in every construction here, packet events set Packet and leave Info null, while
    /// connect, disconnect and failure events do the reverse.
    /// </summary>
    private class NetworkEvent
    {
        public NetworkEventType Type;
        public MxNwkPacket Packet;
        public ConnectEventInfo Info;

        public NetworkEvent(NetworkEventType event_type, MxNwkPacket pkt, ConnectEventInfo info)
        {
            Type = event_type;
            Packet = pkt;
            Info = info;
        }
    }
    #endregion  internal struct / class
}
