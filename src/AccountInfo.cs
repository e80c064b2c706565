/*
 * Keeps the player's settings and login state. The nested UserOption holds the settings, and every
 * setter writes its value to PlayerPrefs and saves at once. The static Option instance is built
 * when AccountInfo is first used, and its constructor loads every stored value back. During login,
 * CacheAccountInfo holds the typed name and password. AccountValidateNameAndPassword stores the
 * token and copies those cached credentials into Option, as the remember flags allow.
 * AccountValidateToken then records the tribe id, sets WorkingOnNetwork and calls the subscribed
 * callback.
 */
using System.Text;
using UnityEngine;
using CroodsLibs;

public class AccountInfo
{
    public class UserOption
    {
        /// <summary>
        /// These initial values only last until the constructor's LoadPref call replaces them,
        /// except m_autopilot, which nothing persists or loads.
        /// </summary>
        bool m_access_internet = false, m_autopilot = false, m_rem_account = true, m_rem_password = true;
        float m_audiovolume = 1.0f, m_audiopitch = 1.0f;
        bool m_enable_music = true, m_enable_sound = true;
        string m_language = "Chinese", m_username = string.Empty, m_password = string.Empty;

        public bool Internet
        {
            set
            {
                m_access_internet = value;
                // Booleans are stored as 1 or 0, and Save is called on every set, so each change
                // is written immediately.
                PlayerPrefs.SetInt("Internet", m_access_internet ? 1 : 0);
                PlayerPrefs.Save();
            }
            get { return m_access_internet; }
        }
        public bool RememberAccount
        {
            set
            {
                m_rem_account = value;
                PlayerPrefs.SetInt("RememberAccount", m_rem_account ? 1 : 0);
                PlayerPrefs.Save();
            }
            get
            {
                return m_rem_account;
            }
        }
        public bool RememberPassword
        {
            set
            {
                m_rem_password = value;
                PlayerPrefs.SetInt("RememberPassword", m_rem_password ? 1 : 0);
                PlayerPrefs.Save();
            }
            get
            {
                return m_rem_password;
            }
        }
        public bool EnableMusic
        {
            set
            {
                m_enable_music = value;
                PlayerPrefs.SetInt("EnableMusic", m_enable_music ? 1 : 0);
                PlayerPrefs.Save();
            }
            get
            {
                return m_enable_music;
            }
        }
        /// <summary>
        /// Background music and the NGUI sound volume follow this flag, not EnableMusic, which is
        /// only stored.
        /// </summary>
        public bool EnableSound
        {
            set
            {
                m_enable_sound = value;
                if (m_enable_sound)
                {
                    if (BGMusic.Instance != null)
                    {
                        BGMusic.Instance.PlayBGM();
                    }
                    // The NGUI volume is switched fully on (1) or off (0); AudioVolume does not
                    // scale it.
                    NGUITools.soundVolume = 1f;
                }
                else
                {
                    if (BGMusic.Instance != null)
                    {
                        BGMusic.Instance.StopBGM();
                    }
                    NGUITools.soundVolume = 0f;
                }
                PlayerPrefs.SetInt("EnableSound", m_enable_sound ? 1 : 0);
                PlayerPrefs.Save();
            }
            get
            {
                return m_enable_sound;
            }
        }
        /// <summary>
        /// This flag is not stored, so it starts false on every run.
        /// </summary>
        public bool AutoPilot
        {
            set { m_autopilot = value; }
            get { return m_autopilot; }
        }
        /// <summary>
        /// 音效音量RangeValue
        /// </summary>
        public float AudioVolume
        {
            // BGMusic fades its clip up to this value, so a change affects the next fade-in, not a
            // clip already at full volume.
            set
            {
                m_audiovolume = value;
                PlayerPrefs.SetFloat("AudioVolumeValue", m_audiovolume);
                PlayerPrefs.Save();
            }
            get
            {
                return m_audiovolume;
            }
        }
        /// <summary>
        /// 频道音调值RangeValue
        /// </summary>
        public float AudioPitch
        {
            set
            {
                m_audiopitch = value;
                PlayerPrefs.SetFloat("AudioPitchValue", m_audiopitch);
                PlayerPrefs.Save();
            }
            get
            {
                return m_audiopitch;
            }
        }
        public string Language
        {
            set
            {
                m_language = value;
                PlayerPrefs.SetString("Language", m_language);
                PlayerPrefs.Save();
            }
            get
            {
                return m_language;
            }
        }
        public string Username
        {
            set
            {
                m_username = value;
                PlayerPrefs.SetString("Username", m_username);
                PlayerPrefs.Save();
            }
            get
            {
                return m_username;
            }
        }
        public string Password
        {
            set
            {
                m_password = value;
                PlayerPrefs.SetString("Password", m_password);
                PlayerPrefs.Save();
            }
            get
            {
                return m_password;
            }
        }
        public string DaytimeVersion
        {
            get
            {
                string ver = "0." + CommonManager.Instance.CurDateTime.Month.ToString() + "." +
                    CommonManager.Instance.CurDateTime.Day.ToString() + "." + CommonManager.Instance.CurDateTime.Hour.ToString();
                return ver;
            }
        }

        public UserOption()
        {
            LoadPref();
        }
        /// <summary>
        /// Each value is assigned through its setter, so loading writes every key back and saves
        /// again, and the EnableSound assignment also starts or stops BGMusic if one exists. A
        /// missing int key reads as 1 (true) and a missing float as 1.0.
        /// </summary>
        public void LoadPref()
        {
            Language = "Chinese";
            Language = PlayerPrefs.GetString("Language");
            RememberAccount = PlayerPrefs.GetInt("RememberAccount", 1) == 0 ? false : true;
            RememberPassword = PlayerPrefs.GetInt("RememberPassword", 1) == 0 ? false : true;
            Internet = PlayerPrefs.GetInt("Internet", 1) == 0 ? false : true;
            Username = PlayerPrefs.GetString("Username");
            Password = PlayerPrefs.GetString("Password");
            EnableMusic = PlayerPrefs.GetInt("EnableMusic", 1) == 0 ? false : true;
            EnableSound = PlayerPrefs.GetInt("EnableSound", 1) == 0 ? false : true;
            AudioPitch = PlayerPrefs.GetFloat("AudioPitchValue", 1.0f);
            AudioVolume = PlayerPrefs.GetFloat("AudioVolumeValue", 1.0f);
        }
    }//class UserOption

    /// <summary>
    /// This static initializer runs LoadPref the first time AccountInfo is touched, so PlayerPrefs
    /// must be usable by then.
    /// </summary>
    public static UserOption Option = new UserOption();

    //账号更新回调
    public delegate void DgtAccountCreate();
    /// <summary>
    /// Holds at most one delegate chain; AccountCreate calls it only when it is set.
    /// </summary>
    public static DgtAccountCreate OnAccountCreate = null;

    //帐号验证令牌回调
    public delegate void DgtAccountValidateToken(int tribe_id);
    public static DgtAccountValidateToken OnAccountValidateToken = null;

    //帐号密码缓存
    public static string CacheName;
    public static string CachePassword;
    public static string Token;

    //部落ID
    static int m_tribe_id = 0;
    public static int TribeInstID
    {
        get { return m_tribe_id; }
        set
        {
            if (m_tribe_id != value)
            {
                m_tribe_id = value;
            }
        }
    }
    /// <summary>
    /// The tribe is looked up again on every access, so it always follows the current TribeInstID.
    /// </summary>
    public static TribeInst MyTribe { get { return TribeInfo.Instance.GetTribeInst(TribeInstID); } }

    //account
    static int m_account_id = 0;
    public static int AccountID
    {
        set { m_account_id = value; }
        get { return m_account_id; }
    }
    public static bool WorkingOnNetwork = false;
    public static string ChannelUid = string.Empty;
    public static bool ShowFullModel = true;

    public static void CacheAccountInfo(string name, string pwd)
    {
        CacheName = name;
        CachePassword = pwd;
    }

    public static void AccountCreate()
    {
        if (OnAccountCreate != null)
        {
            OnAccountCreate();
        }
    }

    /// <summary>
    /// The token is stored before the cached credentials are saved.
    /// </summary>
    public static void AccountValidateNameAndPassword(string token)
    {
        Token = token;
        SaveCachedNameAndPassword();
    }

    /// <summary>
    /// With a remember flag off, an empty string is written, which clears the stored value. For
    /// example, RememberAccount true and RememberPassword false keeps the name but erases the saved
    /// password.
    /// </summary>
    public static void SaveCachedNameAndPassword()
    {
        if (Option.RememberAccount)
            Option.Username = CacheName;
        else
            Option.Username = string.Empty;
        if (Option.RememberPassword)
            Option.Password = CachePassword;
        else
            Option.Password = string.Empty;
    }

    public static void AccountValidateToken(int tribe_inst_id)
    {
        // The id is set before the callback runs, so the subscriber can read TribeInstID and
        // MyTribe.
        TribeInstID = tribe_inst_id;
        WorkingOnNetwork = true;
        if (OnAccountValidateToken != null)
        {
            OnAccountValidateToken(TribeInstID);
        }
    }

    static void BuildPref()
    {

    }
}//class AccountInfo
