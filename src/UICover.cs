/*
 * Fades a cover sprite in or out with a TweenAlpha and shows an optional progress slider. FadeIn
 * and the slightly delayed FadeOut both restart the tween. OnBGFinish, hooked in Awake, reports
 * completion once per run through OnBGFinished and destroys the cover after a fade-out.
 */
using UnityEngine;
using System.Collections;

public class UICover : MonoBehaviour {

	public delegate void DgtOnBGFinished();
	public DgtOnBGFinished OnBGFinished;
	
	public UISprite UISpriteBG;
	public UISprite UISpriteLeft;
	public UISprite UISpriteRight;
	public UISlider UISliderBar;
	public TweenAlpha TweenAlphaBG;

	private bool m_is_finished = false;
	private bool m_play_fadeout = true;
	private float m_fade_duration = 0.5f;

	// Use this for initialization
	void Awake () {
		if (TweenAlphaBG != null)
		{
			EventDelegate.Add(TweenAlphaBG.onFinished, OnBGFinish);
			TweenAlphaBG.enabled = false;
		}

		if (UISliderBar != null)
		{
			UISliderBar.gameObject.SetActive(false);
		}
	}

	public void FadeIn()
	{
		m_play_fadeout = false;

		if (UISpriteBG != null)
		{
            UISpriteBG.alpha = 0;
		}

		if (TweenAlphaBG != null)
		{
			TweenAlphaBG.ResetToBeginning();
			TweenAlphaBG.duration = m_fade_duration;
			TweenAlphaBG.from = 0;
			TweenAlphaBG.to = 1;
			TweenAlphaBG.PlayForward();
			m_is_finished = false;
		}
	}

	public void FadeOut()
	{
		Common.DebugLog(LogLevel.Log, "UICover FadeOut.");
		StartCoroutine(WaitToFadeOut());
	}


	IEnumerator WaitToFadeOut()
	{
		yield return new WaitForSeconds(0.05f);
		
		m_play_fadeout = true;

		if (UISpriteBG != null)
		{
			UISpriteBG.alpha = 1.0f;
		}

		if( TweenAlphaBG != null )
		{
			TweenAlphaBG.ResetToBeginning();
			TweenAlphaBG.duration = m_fade_duration;
			TweenAlphaBG.from = 1;
			TweenAlphaBG.to = 0;
			TweenAlphaBG.PlayForward();
			m_is_finished = false;
			Common.DebugLog(LogLevel.Log, "UICover WaitToFadeOut.");
		}
		
	}

	void OnBGFinish()
	{
		// m_is_finished keeps the callback to one call per tween run, and it is reset each time a
		// fade starts.
		if (!m_is_finished)
		{
			m_is_finished = true;
			if (OnBGFinished != null)
			{
				OnBGFinished.Invoke();
			}

			// After a fade-out the whole cover object is destroyed; after a fade-in it stays.
			if (m_play_fadeout)
			{
				GameObject.Destroy(this.gameObject);
			}
			Common.DebugLog(LogLevel.Log, "UICover OnBGFinish.");
		}
	}

	public void SetSlider( float value )
	{
		if (UISliderBar != null)
		{
			// The bar is hidden in Awake and appears on the first SetSlider call.
			if(!UISliderBar.gameObject.activeSelf)
			{
				UISliderBar.gameObject.SetActive(true);
			}
			UISliderBar.value = value;
		}
	}
}
