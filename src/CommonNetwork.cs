using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using CroodsLibs;

public class CommonNetwork : MonoBehaviour
{
	private enum ConnAction
	{
		None,
		Login,
		Reg,
	}

	public enum ConnectState
	{
		Prepare,
		ConnectToLogin,
		ConnectToGame,
	}

	static Dictionary<ResourceManager.ResourceType, AssetBundle> m_assetbundles = new Dictionary<ResourceManager.ResourceType, AssetBundle>();

	public delegate void DgtOnLoadResourcesFromWWW(ResourceManager.ResourceType rtype, AssetBundle bundle);

	public static DgtOnLoadResourcesFromWWW OnLoadResourcesFromWWW;
	public ConnectState CurConnectState = ConnectState.Prepare;
	public static CommonNetwork Instance = null;

	public GameObject PrefabUIConnecting;
	public GameObject PrefabUIWarningDlg;
	public GameObject PrefabUIPopTips;
	public GameObject PrefabNetworkDispatcher;
	public GameObject UILayer
	{
		get
		{
			if(m_uilayer == null && Common.Instance != null)
			{ 
				m_uilayer = Common.Instance.UILayer;
			}
			
			return m_uilayer;
		}
	}
	
	private GameObject m_uilayer = null;
	

	public static string DeviceUniqueIdentifier
	{
		get
		{
			return SystemInfo.deviceUniqueIdentifier;
		}
	}

	private bool m_is_reconnecting_game = false;
	public bool IsReconnectingGame
	{
		set
		{
			if(m_is_reconnecting_game != value)
			{
				m_is_reconnecting_game = value;
				if(m_is_reconnecting_game)
				{
					m_reconnect_count = 0;
					StartCoroutine(WaitToReconnectGameServer());
					ShowConnecting(string.Empty);
				}
				else
				{
					CloseConnecting();
				}
			}
		}
		get
		{
			return m_is_reconnecting_game;
		}
	}

	void Awake()
	{
		if(Instance != null) 
		{
			Common.DebugLog(LogLevel.Log, "CommonNetwork.Instance Alreay Exist!");
			Destroy(gameObject);
			return;
		}
		Instance = this;
		DontDestroyOnLoad(gameObject); 

		m_uilayer = GameObject.Find("UILayer");
		if(PrefabNetworkDispatcher != null && NetworkDispatcher.Instance == null)
		{
			GameObject temp_nd = (GameObject)GameObject.Instantiate(PrefabNetworkDispatcher);
			temp_nd.transform.parent = transform;
			DontDestroyOnLoad(temp_nd);
		}
	}
	
	void OnDestroy()
	{
		if(Instance != this)
		{
			return;
		}
		if(NetworkDispatcher.Instance != null)
		{
			NetworkDispatcher.Instance.OnDisconnectLoginServerConfirm -= OnDisconnectLoginServerConfirm;
			NetworkDispatcher.Instance.OnDisconnectGameServerConfirm -= OnDisconnectGameServerConfirm;
			NetworkDispatcher.Instance.OnError -= OnNetworkError;
			NetworkDispatcher.Instance.OnConnectLoginServerConfirm -= OnLoginConnected;
			NetworkDispatcher.Instance.OnConnectLoginServerFailed -= OnLoginConnectFailed;
			NetworkDispatcher.Instance.OnConnectGameServerConfirm -= OnGameServerConnected;
			NetworkDispatcher.Instance.OnConnectGameServerFailed -= OnGameServerConnectFailed;
			NetworkDispatcher.Instance.OnGetTribeInstData -= OnGetTribeInstData;
			NetworkDispatcher.Instance.OnGetGameServerList -= OnGetGameServerList;

			NetworkDispatcher.Instance.DisconnectLoginServer();
			NetworkDispatcher.Instance.DisconnectGameServer();
		}

		AccountInfo.OnAccountValidateToken -= OnValidateLoginToken;
		AccountInfo.OnAccountCreate -= OnCreateAccount;
		anysdk.AnySDKAnalytics.stopSession();
	}
	
	void Start()
	{
		if(NetworkDispatcher.Instance != null)
		{
			NetworkDispatcher.Instance.OnDisconnectLoginServerConfirm += OnDisconnectLoginServerConfirm;
			NetworkDispatcher.Instance.OnDisconnectGameServerConfirm += OnDisconnectGameServerConfirm;
			NetworkDispatcher.Instance.OnError += OnNetworkError;
			NetworkDispatcher.Instance.OnConnectLoginServerConfirm += OnLoginConnected;
			NetworkDispatcher.Instance.OnConnectLoginServerFailed += OnLoginConnectFailed;
			NetworkDispatcher.Instance.OnConnectGameServerConfirm += OnGameServerConnected;
			NetworkDispatcher.Instance.OnConnectGameServerFailed += OnGameServerConnectFailed;
			NetworkDispatcher.Instance.OnGetTribeInstData += OnGetTribeInstData;
			NetworkDispatcher.Instance.OnGetGameServerList += OnGetGameServerList;
		}

		AccountInfo.OnAccountValidateToken += OnValidateLoginToken;
		AccountInfo.OnAccountCreate += OnCreateAccount;

		anysdk.AnySDKAnalytics.startSession();
	}
	
	private bool m_xmldb_loaded = false;
	public bool XmlDBLoaded
	{
		set
		{
			m_xmldb_loaded = value;
		}
		get
		{
			return m_xmldb_loaded;
		}
	}

	public GameObject ShowConnecting(string tips)
	{
		if(PrefabUIConnecting != null)
		{
			if(m_connecting_obj == null)
			{
				GameObject parent = GameObject.Find("UILayer");
				if(parent != null)
				{
					m_connecting_obj = Common.CreateObject(PrefabUIConnecting, parent);
					m_connecting_obj.GetComponent<ConnectingDlg>().Create(tips);
				}
			}
		}

		return m_connecting_obj;
	}

	public void CloseConnecting()
	{
		if(m_connecting_obj != null)
		{
			Destroy(m_connecting_obj);
		}
		m_connecting_obj = null;
	}

	private GameObject m_connecting_obj = null;

	public void OnApplicationPause(bool is_pause)
	{
#if UNITY_EDITOR || UNITY_EDITOR_WIN
		return;
#endif
		
		if(AccountInfo.WorkingOnNetwork)
		{
			if(CurConnectState == ConnectState.ConnectToGame)
			{
				if(is_pause)
				{
				}
				else
				{
					if(NetworkDispatcher.Instance != null)
					{
						NetworkDispatcher.Instance.CheckGameServerConnect();
					}
					else
					{
						ReturnToLogin();
					}
				}
			}
		}
	}

	void OnGetGameServerList(ServerInfo.GameServerInfo[] infos)
	{
	}


	void OnGameServerConnected()
	{
		Common.DebugLog(LogLevel.Log, "OnGameServerConnected");
		NetworkDispatcher.Instance.DisconnectLoginServer();
		IsReconnectingGame = false;
		CurConnectState = ConnectState.ConnectToGame;

		StartCoroutine(WaitToValidToken());
	}

	IEnumerator WaitToValidToken()
	{
		yield return new WaitForSeconds(0.1f);
		Common.DebugLog(LogLevel.Log, "SubmitValidateLoginToken : " + AccountInfo.Token);
		NetworkDispatcher.Instance.SubmitValidateLoginToken(AccountInfo.Token); 
	}

	void OnGameServerConnectFailed()
	{
		Common.DebugLog(LogLevel.Warning, "OnGameServerConnectFailed");
		if(IsReconnectingGame)
		{
			if(m_reconnect_count > 30)
			{
				BeginWarning(Localization.Get("CannotConnectToGameServer"));
				ReturnToLogin();
			}
			else
			{
				++m_reconnect_count;
				StartCoroutine(WaitToReconnectGameServer());
			}
		}
		else
		{
			IsReconnectingGame = true;
		}
	}

	void OnDisconnectGameServerConfirm()
	{
		Common.DebugLog(LogLevel.Warning, "OnDisconnectGameServerConfirm");
		if(CurConnectState == ConnectState.ConnectToGame)
		{
			IsReconnectingGame = true;
		}
		else
		{
			ReturnToLogin();
		}
	}
	
	IEnumerator WaitToReconnectGameServer()
	{
		float delay = 1.0f;
		BeginWarning(Localization.Get("Wait " + delay + "s to Reconncet GameServer......"));
		yield return new WaitForSeconds(delay);
		
		if(NetworkDispatcher.Instance != null)
		{
			NetworkDispatcher.Instance.ConnectGameServer(ServerInfo.GameServerCurrent.IP, ServerInfo.GameServerCurrent.Port, true);
		}
	}

	
	public WarningDlg BeginWarning(string WarningText)
	{
		WarningDlg temp_dlg = null;
		if( (PrefabUIWarningDlg != null) && (UILayer != null) )
		{
			GameObject obj_warning = Common.CreateObject(PrefabUIWarningDlg, UILayer);
			temp_dlg = obj_warning.GetComponent<WarningDlg>();
			temp_dlg.Create( WarningText );

			/// 让所有以前的消息向上飘一小段距离
			for(int p = 0; p < WarningList.size; ++p)
			{
				if(WarningList[p] == null)
				{
					WarningList.RemoveAt(p);
					--p;
				}
			}
			for(int p = 0; p < WarningList.size; ++p)
			{
				WarningList[p].FloatUp();
			}
			
			WarningList.Add(temp_dlg);
		}

		return temp_dlg;
	}

	public WarningDlg BeginWarning(string WarningText, Color color)
	{
		WarningDlg temp_dlg = BeginWarning(WarningText);
		if(temp_dlg != null)
		{
			temp_dlg.LableWarningText.color = color;
		}
		return temp_dlg;
	}

	public UIPopTips ShowPopTips(string words, GameObject parent, Vector3 delta_pos)
	{
		ClosePopTips();
		GameObject obj = Common.CreateObject(PrefabUIPopTips, parent);
		m_cur_pop_tips = obj.GetComponent<UIPopTips>();
		m_cur_pop_tips.Create(words);
		obj.transform.localPosition += delta_pos;

		return m_cur_pop_tips;
	}

	public void ClosePopTips()
	{
		if(m_cur_pop_tips != null)
		{
			Destroy(m_cur_pop_tips.gameObject);
			m_cur_pop_tips = null;
		}
	}
	
	private BetterList<WarningDlg> WarningList = new BetterList<WarningDlg>();
	private UIPopTips m_cur_pop_tips;

	private int m_reconnect_count = 0;
	private ConnAction m_cur_connaction = ConnAction.None;


	void OnDisconnectLoginServerConfirm()
	{
		if(CurConnectState == ConnectState.ConnectToLogin)
		{
			CurConnectState = ConnectState.Prepare;
		}
		m_cur_connaction = ConnAction.None;
	}

	private void OnLoginConnected()
	{
		Common.DebugLog(LogLevel.Log, "CommonNetwork.OnLoginConnected");
		CurConnectState = ConnectState.ConnectToLogin;
		if(m_cur_connaction == ConnAction.Login)
		{
			LoginAccount();
		}
		else if(m_cur_connaction == ConnAction.Reg)
		{
			RegNewAccount();
		}
	}

	private void OnLoginConnectFailed()
	{
		Common.DebugLog(LogLevel.Warning, "OnLoginConnectFailed");
		if(CurConnectState == ConnectState.ConnectToLogin)
		{
			CurConnectState = ConnectState.Prepare;
		}
		m_cur_connaction = ConnAction.None;
	}

	private void OnNetworkError(int code, NetProtocol msg)
	{
		if(code == 1677721643) {
			ShowConnecting(Localization.Get("TribeIsUnderAttack"));
		}
		else {
			string str_error = code.ToString();
			if(NetworkDefine.ErrorStrings.ContainsKey(code))
			{
				str_error = NetworkDefine.ErrorStrings[code];
			}
			Common.DebugLog(LogLevel.Warning, "OnNetworkError : " + code.ToString() + "   " + msg.ToString());
			BeginWarning(str_error);
		}
	}

	public void RegNewAccount()
	{
		if(CurConnectState == ConnectState.ConnectToLogin)
		{
			m_cur_connaction = ConnAction.Reg;
			NetworkDispatcher.Instance.SubmitCreateAccount(AccountInfo.CacheName, AccountInfo.CachePassword);
		}
		else if(m_cur_connaction == ConnAction.None)
		{
			m_cur_connaction = ConnAction.Reg;
			NetworkDispatcher.Instance.ConnectLoginServer(NetworkDispatcher.Instance.ConnectOut);
		}
		else
		{
			BeginWarning("ConnectingToServerAndWait");
		}
	}

	public void LoginAccount()
	{
		if(CurConnectState == ConnectState.ConnectToLogin)
		{
			m_cur_connaction = ConnAction.Login;
			NetworkDispatcher.Instance.SubmitValidateNameAndPassword(AccountInfo.CacheName, AccountInfo.CachePassword);
		}
		else if(m_cur_connaction == ConnAction.None)
		{
			m_cur_connaction = ConnAction.Login;
			NetworkDispatcher.Instance.ConnectLoginServer(NetworkDispatcher.Instance.ConnectOut);
		}
		else
		{
			BeginWarning("ConnectingToServerAndWait");
		}
	}
	
	void OnCreateAccount()
	{
		if(NetworkDispatcher.Instance != null)
		{
			Common.DebugLog(LogLevel.Log, "OnCreateAccount");
			NetworkDispatcher.Instance.SubmitValidateNameAndPassword(AccountInfo.CacheName, AccountInfo.CachePassword);
		}
	}
	
	void OnValidateLoginToken(int tribe_inst_id)
	{
		if(NetworkDispatcher.Instance != null)
		{
			Common.DebugLog(LogLevel.Log, "OnValidateLoginToken");
		}
	}

	public void TryGetMyTribe()
	{
		if(AccountInfo.TribeInstID == 0)
		{
			Common.DebugLog(LogLevel.Log, "Request Create New Tribe");
			string tribe_name = AccountInfo.CacheName + Localization.Get("HomeOf");
			if(Common.IsChannelVersion()) {
				tribe_name = Localization.Get("MyTribe");
			}
			NetworkDispatcher.Instance.SubmitCreateTribe(1, tribe_name, 0, 901, true); 
		}
		else
		{
			Common.DebugLog(LogLevel.Log, "Request GetTribeByID = " + AccountInfo.TribeInstID);
			NetworkDispatcher.Instance.SubmitGetTribeInstIntegrated(AccountInfo.TribeInstID);
		}
	}

	void OnGetTribeInstData(TribeInst tribe_inst)
	{
	}

	public void SafetyDisconnectGameServer()
	{
		if(CurConnectState == ConnectState.ConnectToGame)
		{
			CurConnectState = ConnectState.Prepare;
		}
		NetworkDispatcher.Instance.SubmitDisconnectFromGameServer();
	}

	public void LogoutSDK()
	{
		if(Common.IsChannelVersion()) {
			if(anysdk.AnySDKUser.isFunctionSupported("logout")) {
				anysdk.AnySDKUser.callFunction("logout");
			}
		}
	}

	public void ReturnToLogin()
	{
		if(CurConnectState == ConnectState.ConnectToGame)
		{
			CurConnectState = ConnectState.Prepare;
		}
		LogoutSDK();
	    if(Application.loadedLevelName != "login") 
		{
			Application.LoadLevel("login");
	    }
	}

	public void StartLoadAssetBundles(ResourceManager.ResourceType rtype, string url, int version)
	{
		Common.DebugLog(LogLevel.Log, "StartLoadAssetBundles : " + url);
		StartCoroutine(LoadResourcesFromWWW(rtype, url, version));
	}
	
	static IEnumerator LoadResourcesFromWWW(ResourceManager.ResourceType rtype, string url, int version) 
	{
		if(!m_assetbundles.ContainsKey(rtype))
		{
			Common.DebugLog(LogLevel.Log, "Start WWW.LoadFromCacheOrDownload : " + url);
			WWW www = WWW.LoadFromCacheOrDownload(url, version);
			yield return www;
			if(!string.IsNullOrEmpty(www.error))
			{
				Common.DebugLog(LogLevel.Error, www.error);
			}
			else
			{
				m_assetbundles[rtype] = www.assetBundle;
			}

			if(OnLoadResourcesFromWWW != null)
			{
				OnLoadResourcesFromWWW(rtype, www.assetBundle);
			}
		}
	}

	public static Object LoadResource(ResourceManager.ResourceType rtype, string name)
	{
		Object r = null;
		if(m_assetbundles.ContainsKey(rtype))
		{
			AssetBundle temp_bundle = m_assetbundles[rtype];
			if(temp_bundle.Contains(name))
			{
				r = temp_bundle.Load(name);
			}
			else
			{
				Common.DebugLog(LogLevel.Error, name + " Not Contains in " + temp_bundle.mainAsset);
			}
		}

		return r;
	}
}
