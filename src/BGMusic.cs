/*
 * Plays background music from one object that lives across scene loads. Awake keeps only the first
 * instance and maps each music type to its clip array. The parameterless PlayBGM picks a type from
 * whichever scene manager exists. PlayBGM with a type stops the current clip, starts a random clip
 * from that type's array at zero volume and sets a fade flag. Update then raises the volume each
 * frame up to the user's AudioVolume.
 */
using UnityEngine;

public class BGMusic : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; AccountInfo checks it for null before starting or
    /// stopping music.
    /// </summary>
    public static BGMusic Instance;

    public AudioClip[] AudioClipDaytime;
    public AudioClip[] AudioClipNight;
    public AudioClip[] AudioClipFight;
    public AudioClip[] AudioClipFightBossStart;
    public AudioClip[] AudioClipFightBossLoop;
    public AudioClip[] AudioClipLogin;
    public AudioClip[] AudioClipMap;

    /// <summary>
    /// -1 means no clip is playing; StopBGM resets it to this value.
    /// </summary>
    int m_cur_audio_idx;
    BGMType m_cur_bgm_type;
    AudioSource m_audio_source;
    public System.Collections.Generic.Dictionary<BGMType, AudioClip[]> AudioClipBGMs;
    bool m_playing_boss_start = false;

    bool m_is_fadein = false;

    public enum BGMType
    {
        None = 0,
        Daytime,
        Night,
        Rain,
        Snow,
        Fight,
        BossStart,
        BossLoop,
        Login,
        Map,
    }
    void Awake()
    {
        // A later copy, such as one from reloading a scene, destroys itself so that only one
        // player remains.
        if (Instance != null)
        {
            Common.DebugLog(LogLevel.Log, "BGMusic.Instance Alreay Exist!");
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);

        m_cur_audio_idx = -1;
        m_cur_bgm_type = BGMType.None;

        // None, Rain and Snow get no entry, so only the seven added types may be passed to
        // PlayBGM.
        AudioClipBGMs = new System.Collections.Generic.Dictionary<BGMType, AudioClip[]>();
        AudioClipBGMs.Add(BGMType.Daytime, AudioClipDaytime);
        AudioClipBGMs.Add(BGMType.Night, AudioClipNight);
        AudioClipBGMs.Add(BGMType.Fight, AudioClipFight);
        AudioClipBGMs.Add(BGMType.BossStart, AudioClipFightBossStart);
        AudioClipBGMs.Add(BGMType.BossLoop, AudioClipFightBossLoop);
        AudioClipBGMs.Add(BGMType.Login, AudioClipLogin);
        AudioClipBGMs.Add(BGMType.Map, AudioClipMap);
        // An AudioSource is expected on the same object; PlayBGM uses it without a null check.
        m_audio_source = GetComponent<AudioSource>();

        m_playing_boss_start = false;
    }

    void Start()
    {
        if (Instance == this)
        {
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void PlayBGM()
    {
        // HomeManager is checked before BattleManager, and Login is the fallback when neither
        // exists.
        if (HomeManager.Instance != null)
        {
            if (Common.Instance.CurGameState == Common.GameState.Map)
                PlayBGM(BGMType.Map, true);
            else
                PlayBGM(BGMType.Daytime, true);
        }
        else
        if (BattleManager.Instance != null)
        {
            PlayBGM(BGMType.Fight, true);
        }
        else
        {
            PlayBGM(BGMType.Login, true);
        }
    }

    public void PlayBGM(BGMType btype, bool loop)
    {
        // Because the clip is stopped first, isPlaying is false below, so a clip starts whenever
        // the array is non-empty.
        StopBGM();
        if (loop != m_audio_source.loop)
        {
            m_audio_source.loop = loop;
        }
        if (m_cur_bgm_type != btype || !m_audio_source.isPlaying)
        {
            if (AudioClipBGMs[btype].Length > 0)
            {
                // NGUITools.RandomRange includes both ends, so with 3 clips idx is 0, 1 or 2.
                int idx = NGUITools.RandomRange(0, AudioClipBGMs[btype].Length - 1);
                if (idx != m_cur_audio_idx)
                {
                    m_audio_source.clip = AudioClipBGMs[btype][idx];
                    m_audio_source.volume = 0.0f;
                    m_audio_source.Play();
                    m_cur_audio_idx = idx;
                    m_is_fadein = true;
                }
            }
        }
    }

    public void StopBGM()
    {
        if (m_audio_source != null)
        {
            m_audio_source.Stop();
        }
        m_cur_audio_idx = -1;
    }

    void Update()
    {
        if (m_is_fadein && m_audio_source != null)
        {
            // At 0.3 per second, reaching an AudioVolume of 1.0 takes about 3.3 seconds, after
            // which the volume is clamped and fading stops.
            m_audio_source.volume += 0.3f * Time.deltaTime;
            if (m_audio_source.volume >= AccountInfo.Option.AudioVolume)
            {
                m_audio_source.volume = AccountInfo.Option.AudioVolume;
                m_is_fadein = false;
            }
        }
    }
}
