using UnityEngine;

/// <summary>
/// Progress bar. UpdateProcess fills the front bar to cur and the preview bar behind it to up (both
/// 0..1); UpdateProcessByTime fills it by elapsed time against SetTotalTime and shows the time left.
/// </summary>
public class UIProcessBar : MonoBehaviour
{
    public UISprite UISpriteBG;
    public UISprite UISpriteProcess;
    public UISprite UISpriteUp;
    public UILabel UILabelTime;

    private float m_total_time;

    public void SetWidth(int width, bool show_time)
    {
        if (UISpriteBG != null)
        {
            UISpriteBG.width = width;
        }
        if (UISpriteProcess != null)
        {
            UISpriteProcess.width = width;
        }
        if (UISpriteUp != null)
        {
            UISpriteUp.width = width;
        }
        if (UILabelTime != null)
        {
            UILabelTime.gameObject.SetActive(show_time);
        }
    }

    public void SetTotalTime(float total_time)
    {
        m_total_time = total_time;
    }

    public void UpdateProcess(float cur, float up)
    {
        if (UISpriteProcess != null)
        {
            UISpriteProcess.fillAmount = Mathf.Clamp01(cur);
        }
        if (UISpriteUp != null)
        {
            UISpriteUp.fillAmount = Mathf.Clamp01(up);
        }
    }

    /// <summary>
    /// A total time of zero counts as done.
    /// </summary>
    public void UpdateProcessByTime(float cur_time)
    {
        UpdateProcess(m_total_time > 0 ? cur_time / m_total_time : 1f, 0);

        if (UILabelTime != null)
        {
            UILabelTime.text = Common.GetTimeStringBySeconds(Mathf.CeilToInt(Mathf.Clamp(m_total_time - cur_time, 0, m_total_time)));
        }
    }
}
