/*
 * Loads the scene named in BattleInfo asynchronously behind a progress screen. Start resets the
 * flags, shows a random localized tip and initializes local data synchronously, which sets
 * m_loaded_data. Update then starts the loadScene coroutine once and maps the operation's progress
 * onto the upper half of the slider and label. Once both data and scene are loaded, FinishLoading
 * raises Common.OnLastLevelDestroy, whose handler here shows the fog board under FogRoot.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CroodsLibs;

public class Loading : MonoBehaviour
{
    public GameObject FogRoot;
    public UISlider UISliderLoading;
    public UILabel UILabelTips;
    public UILabel UILabelLoading;
    public GameObject AvatarRoot;
    public GameObject TipsRoot;

    string m_scene_name;
    AsyncOperation m_async = null;
    float progress = 0.0f;
    float m_cur_world_width = 400;
    float m_dir = 1;

    bool m_loaded_data = false;
    bool m_loaded_scene = false;
    bool m_is_loading_scene = false;

    Avatar m_cur_avatar = null;
    Vector3 m_start_pos;

    UIFogBoard m_fog_board = null;

    void Awake()
    {
        Common.DebugLog(LogLevel.Log, "Loading Awake");
        // Subscribing in Awake and unsubscribing in OnDestroy stops the shared event from calling
        // this handler after the object is gone.
        Common.OnLastLevelDestroy += OnLastLevelDestroy;
    }

    void OnDestroy()
    {
        Common.OnLastLevelDestroy -= OnLastLevelDestroy;
        Common.DebugLog(LogLevel.Log, "Loading OnDestroy : " + m_scene_name);
    }

    void Start()
    {
		m_scene_name = BattleInfo.Instance.LoadingSceneName;
        m_cur_world_width = 400;
        progress = 0.0f;
        m_dir = 1;
        m_loaded_data = false;
        m_loaded_scene = false;
        m_is_loading_scene = false;

        if (UILabelTips != null)
        {
            // The tip key is "LoadingTips" followed by the random number, e.g. "LoadingTips3".
            int r = NGUITools.RandomRange(0, 5);
            UILabelTips.text = Localization.Get("LoadingTips" + r);
        }

        if (UISliderLoading != null)
            UISliderLoading.value = 0.0f;

        if (UISliderLoading != null)
            UISliderLoading.value = 0.1f;

        Common.InitialLocalData();

        m_loaded_data = true;

        // Data loading fills the slider up to 0.3; scene loading starts at 0.5 in Update.
        if (UISliderLoading != null)
            UISliderLoading.value = 0.3f;

        Common.DebugLog(LogLevel.Log, "Loading Start : " + m_scene_name);
    }

    void OnLastLevelDestroy()
    {
        if (Common.Instance != null)
            m_fog_board = Common.Instance.ShowFogBoard(FogRoot, true);
    }

    void Update()
    {
        if (m_async == null && m_is_loading_scene == false)
        {
            if (m_loaded_data)
            {
                // Set before starting the coroutine so the next frame does not start a second
                // load; the coroutine assigns m_async before its first yield, which moves Update
                // to the progress branch.
                m_is_loading_scene = true;
                StartCoroutine(this.loadScene());
            }
            else
            {
                if (UILabelLoading != null)
                    UILabelLoading.text = Localization.Get("LoadingData") + "...";
            }
        }
        else if (m_async != null && m_loaded_scene == false)
        {
            if (m_async.isDone)
            {
                Common.DebugLog(LogLevel.Log, "loadScene m_async.isDone.");
                m_loaded_scene = true;
            }
            else
            {
                // Scene progress fills the second half of the bar: an operation progress of 0.5
                // gives 0.75, shown as 75%.
                progress = 0.5f + 0.5f * m_async.progress;

                if (UILabelLoading != null)
                    UILabelLoading.text = Localization.Get("LoadingScene") + " : " + Mathf.CeilToInt(progress * 100).ToString() + "%";

                if (UISliderLoading != null)
                    UISliderLoading.value = progress;

                // The avatar slides along x by the world width times progress, e.g. 400 * 0.75 =
                // 300 units from m_start_pos, with the sign of m_dir setting the direction.
                if (m_cur_avatar != null)
                    m_cur_avatar.cachedTransform.localPosition = m_start_pos + m_dir * new Vector3(m_cur_world_width * progress, 0, 0);

            }
        }
        else if (m_loaded_data && m_loaded_scene)
        {
            FinishLoading();
        }
    }

    void FinishLoading()
    {
        if (Common.OnLastLevelDestroy != null)
            Common.OnLastLevelDestroy();
    }

    IEnumerator loadScene()
    {
        Common.DebugLog(LogLevel.Log, "Loading loadScene.");
        m_loaded_scene = false;
        m_async = Application.LoadLevelAsync(m_scene_name);
        yield return m_async;
        FinishLoading();
        yield break;
    }

}
