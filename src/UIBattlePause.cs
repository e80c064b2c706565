/*
 * Drives the in-battle pause panel. Awake hides buttons that do not apply to the running platform,
 * and Start opens a shared click mask and sets the sound label. The close paths (mask click,
 * close, continue, test and return-to-login) all go through CloseUI, and OnDestroy then closes the
 * mask. The other handlers call CommonNetwork, BattleManager or an input dialog, and the toggles
 * write straight into AccountInfo.Option.
 */
using UnityEngine;
using CroodsLibs;

public class UIBattlePause : MonoBehaviour
{

    public UIButton UIBtnMusic;
    public UIButton UIBtnSound;
    public UIButton UIBtnLogin;
    public UIButton UIBtnExit;
    public UIButton UIBtnShare;
    public UIButton UIBtnContinue;
    public UIButton UIBtnTrick;
    public UILabel UILabelSound;

    /// <summary>
    /// Mask opened in Start; its click callback closes this panel.
    /// </summary>
    private UIBaseMask m_base_mask;
    
    private void Awake()
    {
        if (UIBtnExit != null)
        {
            // The exit button stays visible on every platform except iPhone.
            UIBtnExit.gameObject.SetActive(Application.platform != RuntimePlatform.IPhonePlayer);
        }
        if (Common.IsMobileDevice)
        {
            if (UIBtnLogin != null)
            {
                UIBtnLogin.gameObject.SetActive(false);
            }
            if (UIBtnShare != null)
            {
                UIBtnShare.gameObject.SetActive(false);
            }
        }
        if (UIBtnExit != null)
        {
            UIBtnExit.gameObject.SetActive(Application.platform != RuntimePlatform.IPhonePlayer);
        }
    }

    // Use this for initialization
    void Start()
    {
        // ShowMask(false) is paired with CloseMask in OnDestroy, so the mask opened here is closed
        // when the panel is destroyed.
        m_base_mask = Common.Instance.ShowMask(false);
        m_base_mask.OnClickMask = this.OnClickMask;
        if (UIBtnTrick != null)
        {
            // The trick button is shown only on platforms other than Android and iPhone.
            UIBtnTrick.gameObject.SetActive(Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer);
        }
        UpdateOptionStatus();
    }

    public void OnDestroy()
    {
        Common.Instance.CloseMask();
    }

    private void OnClickMask()
    {
        CloseUI();
    }

    /// <summary>
    /// Lets BattleManager restore its status, if one exists, before the panel is destroyed. The
    /// null check lets the panel close even when there is no battle manager.
    /// </summary>
    private void CloseUI()
    {
        if (BattleManager.Instance != null)
        {
            BattleManager.Instance.RevertBattleStatus();
        }
        GameObject.Destroy(this.gameObject);
    }

    public void OnClickClose()
    {
        CloseUI();
    }

    public void OnClickTest()
    {
        // Closes the panel first, then forces a three-star finish and ends the game.
        CloseUI();
        if (BattleManager.Instance != null)
        {
            BattleManager.Instance.FinishStars = 3;
            BattleManager.Instance.GameOver();
        }
    }

    public void OnClickContinue()
    {
        CloseUI();
    }

    public void OnClickPoint()
    {
        CommonNetwork.Instance.BeginWarning(Localization.Get("NotOpened"));
    }

    public void OnClickQuit()
    {
        if (BattleManager.Instance != null)
        {
            BattleManager.Instance.OnClickQuit();
        }
    }

    public void OnClickReturnLogin()
    {
        CloseUI();
        CommonNetwork.Instance.SafetyDisconnectGameServer();
        CommonNetwork.Instance.ReturnToLogin();
    }

    public void OnClickExit()
    {
        // Disconnects and logs out of the SDK before quitting; the panel is not destroyed first.
        CommonNetwork.Instance.SafetyDisconnectGameServer();

        // 注销SDK
        CommonNetwork.Instance.LogoutSDK();

        Application.Quit();
    }

    public void OnClickMusic()
    {
        AccountInfo.Option.EnableMusic = !AccountInfo.Option.EnableMusic;
        UpdateOptionStatus();
    }

    public void OnClickSound()
    {
        AccountInfo.Option.EnableSound = !AccountInfo.Option.EnableSound;
        UpdateOptionStatus();
    }

    private void UpdateOptionStatus()
    {
        if (UILabelSound != null)
        {
            // The label names the action the next click performs: while sound is on it shows
            // DisableSound, otherwise EnableSound.
            UILabelSound.text = AccountInfo.Option.EnableSound ? Localization.Get("DisableSound") : Localization.Get("EnableSound");
        }
    }

    public void OnClickShare()
    {
    }

    public void OnClickGiftCard()
    {
        InputDlg dlg = UIManager.Instance.CreateInputDialog(Localization.Get("PleaseInputGiftCard"), string.Empty, 8, 8);
        dlg.OnDlgInput = OnDlgGiftCardInput;
    }

    private void OnDlgGiftCardInput(string giftCard)
    {
        // The code is submitted for the player's tribe only while WorkingOnNetwork is set;
        // otherwise the input is dropped.
        if (AccountInfo.WorkingOnNetwork)
        {
            NetworkDispatcher.Instance.SubmitTribeUseGiftCard(AccountInfo.MyTribe.TribeInstID, giftCard);
        }
    }
}
