/*
 * Holds the state of the network dispatcher, a Unity component kept as a single instance across
 * scene loads. That state covers the login and debug server addresses, and a connection record and
 * a connecter for each of the login server and the game server. It also covers a table of packet
 * parsers keyed by protocol, a list of network events with a reader-writer lock beside it, and the
 * C# events that listeners subscribe to for connection changes, errors and each kind of server
 * reply. Awake stores the first instance in the static Instance field and destroys the game object
 * of any later copy.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Threading;
using MxNetwork;

public partial class NetworkDispatcher : MonoBehaviour
{
    /// <summary>
    /// Null until the first Awake runs. After that it points at the surviving dispatcher.
    /// </summary>
    public static NetworkDispatcher Instance = null;

    // Login server of a channel build (ConnectOut) and of a debug build; a Name that resolves
    // replaces the IP.
    public string LoginServerIP = "127.0.0.1";
    public string LoginServerPort = "9001";
    public string LoginServerName = "127.0.0.1";
    public string DebugServerIP = "127.0.0.1";
    public string DebugServerPort = "9001";
    public string DebugServerName = "127.0.0.1";
    /// <summary>
    /// Picks between the login pair and the debug pair of address fields.
    /// </summary>
    public bool ConnectOut = false;

    /// <summary>
    /// The login server and the game server each have their own connection record and connecter, so
    /// the two connections are tracked apart.
    /// </summary>
    private ConnectEventInfo m_connect_login_info = null;
    private ConnectEventInfo m_connect_game_server_info = null;
    private MxNwkConnecter m_connecter_login = null;
    private MxNwkConnecter m_connecter_game_server = null;
    /// <summary>
    /// Dictionary keys are unique, so at most one parser is held for each protocol value.
    /// </summary>
    private Dictionary<NetProtocol, DgtParsePacket> m_dct_parsers = new Dictionary<NetProtocol, DgtParsePacket>();
    private List<NetworkEvent> m_list_events = new List<NetworkEvent>();
    /// <summary>
    /// The lock is a separate object from the list. It protects the list only where code takes it
    /// around each access.
    /// </summary>
    private ReaderWriterLockSlim m_lock_list_events = new ReaderWriterLockSlim();

    /// <summary>
    /// Connection events come as confirm, failed and disconnect for each of the two servers, plus
    /// one general error event. An event with no subscribers is null, so it needs a null check
    /// before it is raised.
    /// </summary>
    public event DgtConnectLoginServerConfirm OnConnectLoginServerConfirm;
    public event DgtConnectLoginServerFailed OnConnectLoginServerFailed;
    public event DgtDisconnectLoginServerConfirm OnDisconnectLoginServerConfirm;
    public event DgtConnectGameServerConfirm OnConnectGameServerConfirm;
    public event DgtConnectGameServerFailed OnConnectGameServerFailed;
    public event DgtDisconnectGameServerConfirm OnDisconnectGameServerConfirm;
    public event DgtError OnError;

    /// <summary>
    /// Reply events, one for each kind of server reply that listeners can subscribe to.
    /// </summary>
    public event DgtOnGetGiftCarddata OnGetGiftCardData;
    public event DgtOnGetBoardCastMsg OnGetBoardCastMsg;
    public event DgtOnGetFarmInstData OnGetFarmInstData;
    public event DgtOnGetMemoInstData OnGetMemoInstData;
    public event DgtOnGetTribeInstData OnGetTribeInstData;
    public event DgtOnGetMemoBoxInstsData OnGetMemoBoxInstsData;
    public event DgtOnGetTaskInstByTribeData OnGetTaskInstByTribeData;
    public event DgtOnGetTaskInstData OnGetTaskInstData;
    public event DgtOnGetAvatarInstData OnGetAvatarInstData;
    public event DgtOnRecruitBossToBindData OnRecruitBossToBindData;
    public event DgtOnTaskBoatGoForwardData OnTaskBoatGoForwardData;
    public event DgtOnGetPKTribeInstData OnGetPKTribeInstData;
    public event DgtOnGetPKTribeByBoxData OnGetPKTribeByBoxData;
    public event DgtOnGetPKTribeInstByTaskData OnGetPKTribeInstByTaskData;
    public event DgtOnGetPKTribeInstByMemoData OnGetPKTribeInstByMemoData;
    public event DgtOnGetEquipInstData OnGetEquipInstData;
    public event DgtOnGetBuildingInstData OnGetBuildingInstData;
    public event DgtOnCreateFarmInstData OnCreateFarmInstData;
    public event DgtOnCreateAvatarInstData OnCreateAvatarInstData;
    public event DgtOnCreateCombatInstData OnCreateCombatInstData;
    public event DgtOnCreateOrderInstData OnCreateOrderInstData;
    public event DgtOnCreateMissionInstData OnCreateMissionInstData;
    public event DgtOnGetIslandsByTribeData OnGetIslandsByTribeData;
    public event DgtOnValidBoatPortData OnValidBoatPortData;
    public event DgtOnStartBoatModeData OnStartBoatModeData;
    public event DgtResetTaskInstBoatCountData OnResetTaskInstBoatCountData;
    public event DgtOnValidBoatRootData OnValidBoatRootData;
    public event DgtOnGoForwardData OnGoForwardData;
    public event DgtOnGetRankRewardData OnGetRankRewardData;
    public event DgtOnGetBoxInstData OnGetBoxInstData;
    public event DgtOnGetIslandByTribeAndPositionData OnGetIslandByTribeAndPositionData;
    public event DgtOnSubmitGetBoxRewardByID OnGetBoxRewardByID;
    public event DgtOnSubmitGetBoxRewardByMemo OnGetBoxRewardByMemo;
    public event DgtOnSearchIslandTribeData OnSearchIslandTribeData;
    public event DgtOnFinishCombatData OnFinishCombatData;
    public event DgtOnMissionGetRewardData OnMissionGetRewardData;
    public event DgtOnRefreshEnermyTribeData OnRefreshEnermyTribeData;
    public event DgtOnRefreshTribeTasksData OnRefreshTribeTasksData;
    public event DgtOnGetRankByTribeData OnGetRankByTribeData;
    public event DgtOnGetRankListData OnGetRankListData;
    public event DgtOnGetGameServerList OnGetGameServerList;
    public event DgtOnFinshTaskInstData OnFinshTaskInstData;
    public event DgtOnGetCurrentVersion OnGetCurrentVersion;
    public event DgtOnAddNewTribeData OnAddNewTribeData;
    public event DgtOnGetCurMissionInstListData OnGetCurMissionInstListData;
    public event DgtOnCheckTribePKValiabelData OnCheckTribePKValiabelData;

    void Awake()
    {
        // Only the first dispatcher survives scene loads; a copy brought in later destroys itself.
        if (Instance != null)
        {
            Common.DebugLog(LogLevel.Log, "NetworkDispatcher.Instance Alreay Exist!");
            // Destroy removes the whole duplicate game object, not only this component. The return
            // keeps the duplicate from replacing Instance.
            Destroy(gameObject);
            return;
        }
        Instance = this;
        // Unity keeps only root game objects across scene loads this way, so the dispatcher's
        // object needs to sit at the root of the scene.
        DontDestroyOnLoad(gameObject);
    }
}
