/*
 * Drives the login screen from startup until the next scene loads. Awake creates any missing
 * manager singletons from prefabs and hides the login widgets; Start subscribes to SDK and network
 * events, clears the account ids and runs LoadVersionByWWW, which reads the local version number
 * and connects to the login server. Server replies are chained: connection confirmed, then the
 * version check, then broadcast messages and the asset bundle download. The player logs in through
 * the SDK on channel builds or through the username and password box otherwise; a validated token
 * leads to LoadGame, the fog animation, OnBGFinished and finally WaitToLoadLevel, which starts a
 * battle task or loads the home scene.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CroodsLibs;
using anysdk;

public class Login : MonoBehaviour
{
    public Camera MainCamera;
    public GameObject PrefabCommon;
    public GameObject PrefabCommonNetwork;
    public GameObject PrefabGameData;
    public GameObject PrefabBGMusic;
    public GameObject UILayer;
    public GameObject SceneRoot;
    public GameObject FogRoot;
    public GameObject LoginBoxRoot;
    public GameObject CoverRoot;

    public UITexture UITextureBG;
    public TweenAlpha TweenAlphaTex;
    public UITexture UITextureLogo;
    public UITweener TweenLogo;
    public TweenPosition TweenBoardcast;
    public UIButton UIBtnSDK;
    public UIButton UIBtnQuit;
    public UIButton UIBtnStart;
    public UIButton UIBtnNew;
    public UILabel UILabelStart;
    public UILabel UILabelNew;
    public UILabel UILabelVersion;
    public UIButtonCheckbox UIBtnChkAuto;
    public UIInput UIInputUsername;
    public UIInput UIInputPassword;

    public GameObject PrefabBoardcastItem;
    public GameObject BoardcastMsgRoot;

    string m_cur_username = string.Empty;
    string m_cur_password = string.Empty;
    UIFogBoard m_fog_board = null;
    bool m_server_offline = false;
    UIButton m_login_btn = null;
    bool m_load_battle = false;

    /// <summary>
    /// Each prefab is instantiated only when its singleton has no instance yet, so a manager that
    /// already exists is not created again.
    /// </summary>
    void Awake()
    {
        if (Common.Instance == null && PrefabCommon != null)
            Instantiate(PrefabCommon);

        if (CommonNetwork.Instance == null && PrefabCommonNetwork != null)
            Instantiate(PrefabCommonNetwork);

        if (GameDataManager.Instance == null && PrefabGameData != null)
            Instantiate(PrefabGameData);

        if (BGMusic.Instance == null && PrefabBGMusic != null)
            Instantiate(PrefabBGMusic);

        if (LoginBoxRoot != null)
            LoginBoxRoot.SetActive(false);

        if (TweenAlphaTex != null)
            TweenAlphaTex.enabled = false;

        if (CoverRoot != null)
            CoverRoot.SetActive(false);

        if (UITextureBG != null)
        {
            // Background height matches the screen in UI units and width keeps a 1.775 aspect,
            // e.g. a 720-pixel screen with adjustment 1 gives 720 by 1278.
            float fPixelSizeAdjustment = UIRoot.GetPixelSizeAdjustment(gameObject);
            UITextureBG.height = Mathf.CeilToInt(Screen.height * fPixelSizeAdjustment);
            UITextureBG.width = Mathf.CeilToInt(UITextureBG.height * 1.775f);
        }

        if (UITextureLogo != null)
            UITextureLogo.enabled = false;

        if (TweenLogo != null)
            TweenLogo.enabled = false;

        if (TweenBoardcast != null)
            TweenBoardcast.enabled = false;

    }

    /// <summary>
    /// Removes exactly the handlers Start added; the AccountInfo and AnySDKUser events are reached
    /// through their types, so leaving them attached would keep calling a destroyed component.
    /// </summary>
    void OnDestroy()
    {
        AccountInfo.OnAccountValidateToken -= OnAccountValidateLoginToken;
        AnySDKUser.OnAnySDKLoginSuccess -= OnAnySDKLoginSuccess;
        AnySDKUser.OnAnySDKLoginFail -= OnAnySDKLoginFail;
        AnySDKUser.OnAnySDKLoginNoNeed -= OnAnySDKLoginNoNeed;
        AnySDKUser.OnAnySDKEnterPlatform -= OnAnySDKEnterPlatform;
        AnySDKUser.OnAnySDKSwitchAccount -= OnAnySDKSwitchAccount;

		if(NetworkDispatcher.Instance != null)
		{
			NetworkDispatcher.Instance.OnGetCurrentVersion -= OnGetCurrentVersion;
			NetworkDispatcher.Instance.OnGetBoardCastMsg -= OnGetBoardcastMsg;
			NetworkDispatcher.Instance.OnConnectLoginServerConfirm -= OnLoginConnected;
			NetworkDispatcher.Instance.OnGetGameServerList -= OnGetGameServerList;
		}
    }

    void Start()
    {
        AccountInfo.OnAccountValidateToken += OnAccountValidateLoginToken;
        AnySDKUser.OnAnySDKLoginSuccess += OnAnySDKLoginSuccess;
        AnySDKUser.OnAnySDKLoginFail += OnAnySDKLoginFail;
        AnySDKUser.OnAnySDKLoginNoNeed += OnAnySDKLoginNoNeed;
        AnySDKUser.OnAnySDKEnterPlatform += OnAnySDKEnterPlatform;
        AnySDKUser.OnAnySDKSwitchAccount += OnAnySDKSwitchAccount;
        AnySDKAnalytics.setCaptureUncaughtException(true);

		if(BGMusic.Instance != null)
			BGMusic.Instance.PlayBGM();

        // The fog board kept here is animated later by LoadGame.
        if (FogRoot != null)
			m_fog_board = Common.Instance.ShowFogBoard(FogRoot, false);

        if (CroodsLibs.CommonManager.Instance != null)
            CroodsLibs.CommonManager.Instance.ClearAllInsts();

        UpdateStatus();

        // Clearing the ids makes each visit to this screen start without a selected account or
        // tribe.
        AccountInfo.AccountID = 0;
        AccountInfo.TribeInstID = 0;

		if(NetworkDispatcher.Instance != null)
		{
			NetworkDispatcher.Instance.OnConnectLoginServerConfirm += OnLoginConnected;
			NetworkDispatcher.Instance.OnGetBoardCastMsg += OnGetBoardcastMsg;
			NetworkDispatcher.Instance.OnGetCurrentVersion += OnGetCurrentVersion;
			NetworkDispatcher.Instance.OnGetGameServerList += OnGetGameServerList;
		}

        if (UITextureLogo != null)
            UITextureLogo.enabled = true;

        StartCoroutine(LoadVersionByWWW());
    }

    IEnumerator LoadVersionByWWW()
    {
        {
            string path = Application.streamingAssetsPath + "/" + Common.VersionFileName;
            Common.DebugLog(LogLevel.Log, path);

            int version = 0;

            WWW data = new WWW(path);
            yield return data;
            // On a read error or non-numeric text, version stays 0, so any positive minimum
            // version from the server triggers the update dialog.
            if (string.IsNullOrEmpty(data.error))
            {
                int.TryParse(data.text, out version);
            }

            Common.CurrentVersion = version;

            if (UILabelVersion != null)
            UILabelVersion.text = Localization.Get("Version") + Common.CurrentVersion.ToString();

            NetworkDispatcher.Instance.ConnectLoginServer(false);

            // The connecting indicator stays up until OnLoginConnected closes it.
            CommonNetwork.Instance.ShowConnecting(string.Empty);

            Common.DebugLog(LogLevel.Log, "Login Start ConnectLoginServer...");
        }
    }

    void UpdateStatus()
    {
        if (UIInputUsername != null && string.IsNullOrEmpty(AccountInfo.Option.Username) == false)
            UIInputUsername.value = AccountInfo.Option.Username;

        if (UIInputPassword != null && string.IsNullOrEmpty(AccountInfo.Option.Password) == false)
            UIInputPassword.value = AccountInfo.Option.Password;
    }

    void OnLoginConnected()
    {
        Common.DebugLog(LogLevel.Log, "Login.OnLoginConnected");
        CommonNetwork.Instance.CloseConnecting();
        // The reply arrives through OnGetCurrentVersion, subscribed in Start.
        NetworkDispatcher.Instance.SubmitGetVersionFromLoginServer();
    }

    void OnGetCurrentVersion(int cur_ver, int min_ver, int localdata_ver)
    {
        // Only the minimum version gates login: with local version 5, a min_ver of 6 shows the
        // dialog, while a min_ver of 5 or less goes on.
        if (Common.CurrentVersion < min_ver)
        {
            // The channel's display name comes from the key "C" plus the channel id, e.g. "C2",
            // and fills the placeholder of the PleaseGoToUpdate text.
            string channel_name = Localization.Get("C" + Common.ChannelID);
            string content = string.Format(Localization.Get("PleaseGoToUpdate"), channel_name);
			ConfirmDlg dlg = Common.Instance.CreateConfirmDialog(Localization.Get("VersionTooLow"), content, Localization.Get("Confirm"), null);
            dlg.OnDlgConfirm = OnUpdateDlgConfirm;
        }
        else
        {
			NetworkDispatcher.Instance.SubmitGetBoardCastMsgList(0);
            // Assigning replaces any earlier callback; OnLoadResourcesFromWWW clears it again, so
            // it handles a single load result.
            CommonNetwork.OnLoadResourcesFromWWW = OnLoadResourcesFromWWW;
			string url = "http://ysr.studio.example/download/BundleBinDB.unity3d";
            CommonNetwork.Instance.StartLoadAssetBundles(ResourceManager.ResourceType.XmlDB, url, localdata_ver);
        }
    }

    void OnLoadResourcesFromWWW(ResourceManager.ResourceType rtype, AssetBundle bundle)
    {
        Common.DebugLog(LogLevel.Log, "OnLoadResourcesFromWWW : " + rtype.ToString());
        CommonNetwork.OnLoadResourcesFromWWW = null;

        // XmlDBLoaded is the flag OnAccountValidateLoginToken checks before LoadGame; a null
        // bundle leaves it false.
        if (rtype == ResourceManager.ResourceType.XmlDB && bundle != null)
        {
            CommonNetwork.Instance.XmlDBLoaded = true;
        }
    }

    void OnUpdateDlgConfirm(bool confirm)
    {
        // Channel builds send the player to the SDK platform when it supports enterPlatform and
        // quit otherwise; other builds open the web page instead.
        if (Common.IsChannelVersion())
        {
            Common.DebugLog(LogLevel.Log, "OnUpdateDlgConfirm: Need To Update Version From Platform!");

            if (AnySDKUser.isFunctionSupported("enterPlatform"))
            {
                AnySDKUser.callFunction("enterPlatform");
            }
            else
            {
                Application.Quit();
            }
        }
        else
        {
            // 直接访问更新地址
            Application.OpenURL("http://www.studio.example");
        }
    }

	void OnGetBoardcastMsg(List<LocalData.BoardCastItemInfo> boardCastMsgList)
    {
		// j is the y position of the next item, starting at 0; after each item it moves by
		// Create's return value minus 40, e.g. a return of 100 puts the next item at 60.
		int j = 0;
		int count = boardCastMsgList.Count;
		for (int i = 0; i < count; ++i)
		{
			LocalData.BoardCastItemInfo l = boardCastMsgList[i];

			GameObject obj = Common.CreateObject(PrefabBoardcastItem, BoardcastMsgRoot);
			obj.transform.localPosition = new Vector3(0, j, 0);
			UIBoardcastMsg item = obj.GetComponent<UIBoardcastMsg>();
			j += item.Create(l.Title, l.Time, l.Content) - 40;

			// A single Offline message is enough to set m_server_offline, which makes OnClickSDK
			// show a warning instead of either login path.
			if (l.MyType == LocalData.BoardCastType.Offline)
				m_server_offline = true;
		}

		// With no messages ShowLoginBox runs right away; otherwise the broadcast tween plays
		// forward first.
		if(count == 0)
		{
			ShowLoginBox();
		}
		else if (TweenBoardcast != null)
			TweenBoardcast.PlayForward();
    }

    public void ShowLoginBox()
    {
        // The broadcast tween is reused: it is reset and pointed from the origin to y = -800 with
        // no delay, so playing it moves the panel down out of its place.
        if (TweenBoardcast != null)
        {
            TweenBoardcast.ResetToBeginning();
            TweenBoardcast.delay = 0.0f;
			TweenBoardcast.from = Vector3.zero;
			TweenBoardcast.to = new Vector3(0, -800, 0);
            TweenBoardcast.PlayForward();
        }

        if (TweenLogo != null)
            TweenLogo.PlayForward();
    }

    public void OnClickCloseInput()
    {
        if (LoginBoxRoot != null)
            LoginBoxRoot.SetActive(false);

        if (UIBtnSDK != null)
            UIBtnSDK.gameObject.SetActive(true);
    }

    public void OnClickSDK()
    {
        // UIButton.current is the button that raised this click; ShowLogining disables it and
        // CloseLogining enables it again.
        m_login_btn = UIButton.current;

        if (Common.IsChannelVersion())
        {
            if (m_server_offline)
            {
                CommonNetwork.Instance.BeginWarning(Localization.Get("ServerOffline"));
            }
            else
            {
                AnySDKUser.login();
                ShowLogining();
            }
        }
        else
        {
            if (m_server_offline)
            {
                CommonNetwork.Instance.BeginWarning(Localization.Get("ServerOffline"));
            }
            else
            {
                if (LoginBoxRoot != null)
                {
                    LoginBoxRoot.SetActive(true);
                    // The box pops in by replaying its TweenScale from the start each time it
                    // opens.
                    TweenScale ts = LoginBoxRoot.GetComponent<TweenScale>();
                    ts.ResetToBeginning();
                    ts.PlayForward();
                }

                if (UIBtnSDK != null)
                    UIBtnSDK.gameObject.SetActive(false);
            }
        }
    }

    public void OnClickTest()
    {
		NetworkDispatcher.Instance.DisconnectLoginServer();
        NetworkDispatcher.Instance.ConnectLoginServer(true);
    }

    void OnAnySDKLoginSuccess(string token, string uid)
    {
        Common.DebugLog(LogLevel.Log, "Login.OnAnySDKLoginSuccess.");
        // Token and channel uid are stored before the server list request; OnAnySDKLoginNoNeed
        // reuses the same token later.
        AccountInfo.WorkingOnNetwork = true;
        AccountInfo.Token = token;
        AccountInfo.ChannelUid = uid;
		NetworkDispatcher.Instance.SubmitGetServerListByToken(token);
    }

    void ShowLogining()
    {
        if (m_login_btn != null)
            m_login_btn.enabled = false;

        CommonNetwork.Instance.ShowConnecting(Localization.Get("InLogining"));
    }

    void CloseLogining()
    {
        if (m_login_btn != null)
            m_login_btn.enabled = true;

        CommonNetwork.Instance.CloseConnecting();
    }

    void OnAnySDKLoginFail()
    {
        CloseLogining();
    }

    void OnAnySDKEnterPlatform(bool entered)
    {
        // Clears the logging-in state only when this component is disabled; otherwise the event is
        // ignored.
        if (this.enabled == false)
        {
            CloseLogining();
        }
    }

    void OnAnySDKSwitchAccount(bool sucess)
    {
        CloseLogining();
    }

    void OnAnySDKLoginNoNeed()
    {
		NetworkDispatcher.Instance.SubmitGetServerListByToken(AccountInfo.Token);
    }

    void OnGetGameServerList(ServerInfo.GameServerInfo[] infos)
    {
        // Nothing happens when ServerInfo has no current game server set.
        if (ServerInfo.GameServerCurrent != null)
			NetworkDispatcher.Instance.ConnectGameServer(ServerInfo.GameServerCurrent.IP, ServerInfo.GameServerCurrent.Port, false);
    }

    public void OnClickLogin()
    {
        // Both fields are trimmed, so input made only of spaces counts as empty and gets the
        // warning.
        if (UIInputUsername != null)
            m_cur_username = UIInputUsername.value.Trim();

        if (UIInputPassword != null)
            m_cur_password = UIInputPassword.value.Trim();

        // The whole login attempt is skipped when CommonNetwork has no instance.
        if (CommonNetwork.Instance != null)
        {
            if (string.IsNullOrEmpty(m_cur_username) || string.IsNullOrEmpty(m_cur_password))
            {
                CommonNetwork.Instance.BeginWarning(Localization.Get("PleaseInputUserAndPsw"));
            }
            else
            {
                // Credentials are cached in AccountInfo before LoginAccount is called.
                AccountInfo.CacheAccountInfo(m_cur_username, m_cur_password);
                CommonNetwork.Instance.LoginAccount();
            }
        }
    }

    public void OnClickRegister()
    {
        if (UIInputUsername != null)
            m_cur_username = UIInputUsername.value.Trim();

        if (UIInputPassword != null)
            m_cur_password = UIInputPassword.value.Trim();

        if (string.IsNullOrEmpty(m_cur_username) || string.IsNullOrEmpty(m_cur_password))
        {
            CommonNetwork.Instance.BeginWarning(Localization.Get("PleaseInputUserAndPsw"));
        }
        else
        {
            // Uses the same input checks as OnClickLogin, but the cached credentials go to account
            // registration.
            AccountInfo.CacheAccountInfo(m_cur_username, m_cur_password);
            CommonNetwork.Instance.RegNewAccount();
        }
    }

    void OnAccountValidateLoginToken(int tribe_inst_id)
    {
        // Game loading goes ahead when the XML data bundle has loaded or when
        // NetworkDispatcher.ConnectOut is false; in any other case this validation does nothing.
        if (CommonNetwork.Instance.XmlDBLoaded || NetworkDispatcher.Instance.ConnectOut == false)
        {
            LoadGame();
        }
    }

    public void OnClickQuit()
    {
		if(NetworkDispatcher.Instance != null)
			NetworkDispatcher.Instance.DisconnectLoginServer();

        CommonNetwork.Instance.LogoutSDK();

        Application.Quit();
    }

    void LoadGame()
    {
        CloseLogining();

        if (LoginBoxRoot != null)
            LoginBoxRoot.SetActive(false);

        // AutoPilot is only ever set to true here; an unchecked box leaves the stored option as it
        // was.
        if (UIBtnChkAuto != null && UIBtnChkAuto.Checked)
            AccountInfo.Option.AutoPilot = true;

        // The implicit Unity object test is false once the board is destroyed; without a usable
        // board, OnBGFinished runs at once instead of after the fill animation.
        if (m_fog_board)
        {
            m_fog_board.AnimatedFillWindow();
            m_fog_board.OnBGFinished = OnBGFinished;
            Common.DebugLog(LogLevel.Log, "m_fog_board.AnimatedFillWindow");
        }
        else
        {
            OnBGFinished();
        }
    }

    void OnBGFinished()
    {
        Common.DebugLog(LogLevel.Log, "m_fog_board.OnBGFinished");

        if (m_fog_board != null)
        {
            // Clearing the callback stops a later finish from running this sequence again, and the
            // board is moved under the Common object's transform.
            m_fog_board.OnBGFinished = null;
            m_fog_board.transform.parent = Common.Instance.transform;
        }

        if (CoverRoot != null)
            CoverRoot.SetActive(true);

        if (TweenAlphaTex != null)
            TweenAlphaTex.PlayForward();

        if (SceneRoot != null)
            SceneRoot.gameObject.SetActive(false);

        StartCoroutine(WaitToLoadLevel());
    }

    IEnumerator WaitToLoadLevel()
    {
        if (TweenLogo != null)
            TweenLogo.gameObject.SetActive(false);

        if (m_fog_board != null)
            m_fog_board.ShowTips(true);

        // WaitForSeconds uses scaled time, so this half-second pause before loading data follows
        // Time.timeScale.
        yield return new WaitForSeconds(0.5f);

        Common.InitialLocalData();

		CommonNetwork.Instance.TryGetMyTribe();

        // In battle mode the first main task of type Battle or ChildTribe is started, falling back
        // to task id 1; e.g. tasks with ids 4 (Battle) and 7 (ChildTribe) start task 4. Without
        // battle mode the home scene loads.
        if (m_load_battle)
        {
            int task_id = 1;
            if (CroodsLibs.LocalDataManager.Instance.DataBank.MainTaskList.Count > 0)
            {
                for (int i = 0; i < CroodsLibs.LocalDataManager.Instance.DataBank.MainTaskList.Count; ++i)
                {
                    LocalData.TaskData tdata = CroodsLibs.LocalDataManager.Instance.DataBank.MainTaskList[i];
					if (tdata.MyTaskType == LocalData.TaskType.Battle || tdata.MyTaskType == LocalData.TaskType.ChildTribe)
                    {
                        task_id = tdata.ID;
                        break;
                    }
                }
            }

			BattleInfo.Instance.BeginTask(task_id, false);
        }
        else
        {
            Application.LoadLevel("home");
        }
    }
}
