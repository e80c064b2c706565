/*
 * Button panel for pulling up a float. Create subscribes to the float's pull-up-finish and destroy
 * events and freezes the camera; a click calls DoPullUp. A finished pull-up hides the panel, the
 * float's destruction destroys it, and OnDestroy unfreezes the camera.
 */
using UnityEngine;

public class UIFloatPullUp : MonoBehaviour
{
    public UIButton  UIBtnPullUp;

    private Floats m_cur_float;

    private void Awake()
    {
        if (UIBtnPullUp != null)
        {
            EventDelegate.Add(UIBtnPullUp.onClick, OnClickPullUpFloat);
        }        
    }

    private void OnDestroy()
    {
        WorldManager.Instance.StaticCamera = false;
    }

    public void Create(Floats the_float)
    {       
        m_cur_float = the_float;
        m_cur_float.OnPullUpFinish += OnPullUpFinish;
        m_cur_float.OnFloatDestroy += OnFloatDestroy;

        WorldManager.Instance.StaticCamera = true;        
    }

    public void OnClickPullUpFloat()
    {
        if (m_cur_float != null)
        {
            m_cur_float.DoPullUp();
        }
    }

    /// <summary>
    /// Only the finish handler is removed, so the panel still hears OnFloatDestroy and can destroy
    /// itself while hidden.
    /// </summary>
    private void OnPullUpFinish(PoolFish fish, bool timeout)
    {
        if (m_cur_float != null)
        {
            m_cur_float.OnPullUpFinish -= OnPullUpFinish;
        }

        gameObject.SetActive(false);
    }

    private void OnFloatDestroy()
    {
        if (m_cur_float != null)
        {
            m_cur_float.OnFloatDestroy -= OnFloatDestroy;
        }

        Destroy(this.gameObject);
    }
}
