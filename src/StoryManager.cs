/*
 * Singleton that keeps StoryPlaying in step with StoryBase's static start and finish events. It
 * subscribes in Awake and unsubscribes in OnDestroy. A finish clears the flag and loads the next
 * story only when the finished instance is the same reference as CurStoryInst.
 */
using System.Xml.Serialization;
using UnityEngine;
using static CroodsLibs.LocalData;

public class StoryManager : MonoBehaviour {
    public static StoryManager Instance;

    [HideInInspector]
    public StoryInst CurStoryInst;

    [HideInInspector]
    public bool StoryPlaying;
    private GameObject m_cur_story_obj;

    void Awake() {
        Instance = this;
        StoryBase.OnStoryStart += this.OnStoryStart;
        StoryBase.OnStoryFinish += this.OnStoryFinish;
        StoryPlaying = false;
    }
    void OnDestroy() {
        StoryBase.OnStoryStart -= this.OnStoryStart;
        StoryBase.OnStoryFinish -= this.OnStoryFinish;
    }

    void OnHomeInitialFinish() {
        LoadCurStory();
    }

    void LoadCurStory() {
    }

    /// <summary>
    /// Clears the reference after destroying it, so a second call does nothing.
    /// </summary>
    void CloseStoryObj() {
        if (m_cur_story_obj != null) {
            GameObject.Destroy(m_cur_story_obj);
            m_cur_story_obj = null;
        }
    }

    void OnStoryStart(StoryInst inst) {
        StoryPlaying = true;
    }
    void OnStoryFinish(StoryInst inst) {
        if(CurStoryInst == inst){
            StoryPlaying = false;
            LoadCurStory();
        }
    }

}
