/*
 * Shows one working avatar in a production panel: its icon and, when the avatar has a current AI
 * worker, a progress bar sized to that worker's total working time. Clicks are passed on to the
 * UIProduction on the father object.
 */
using UnityEngine;


public class UIProductWorker : MonoBehaviour
{
    public UISprite SpriteIcon;
    GameObject Father;
    Avatar CurAvatar;

    public GameObject PrefabProcessBar;
    public GameObject ProcessRoot;

    private UIProcessBar m_process_bar = null;



    public void Create(Avatar thisAvatar, GameObject thisFather)
    {
        CurAvatar = thisAvatar;
        Father = thisFather;
     
        // sprite
        SpriteIcon.spriteName = thisAvatar.MyData.Icon;


        // create process bar
        if (PrefabProcessBar != null && ProcessRoot != null && CurAvatar.CurAIWorker != null)
        {
            GameObject obj = Common.CreateObject(PrefabProcessBar, ProcessRoot);
            m_process_bar = obj.GetComponent<UIProcessBar>();
            m_process_bar.SetTotalTime(CurAvatar.CurAIWorker.TotalWorkingTime);
        }
    }

    void Update()
    {
        if (m_process_bar != null && CurAvatar != null)
        {
        }
    }

    private void OnClickTick(GameObject obj)
    {
        // Father must carry a UIProduction component, and Create has to run first so that Father
        // and CurAvatar are set.
        Father.GetComponent<UIProduction>().OnClickTick(CurAvatar);
    }
};
