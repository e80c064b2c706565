/*
 * Draws one fog cell at a grid position with a sprite chosen by a numeric value; it can hide, fade
 * or destroy itself.
 */
using UnityEngine;

public class UIFogBlock : MonoBehaviour
{

	public SpriteRenderer SpriteFog;
	/// <summary>
	/// Starts at -1, so any nonnegative first value from Create is applied.
	/// </summary>
	[HideInInspector]
	public int CurValue = -1;

	public UISprite UISpriteFog;
	public TweenAlpha TweenAlphaFade;

	private TweenAlpha m_tween_alpha;
	private bool m_fade_in;
	[HideInInspector]
	public int IndexX;
	[HideInInspector]
	public int indexY;



	private string m_fog_title = "FogMask";
	private bool m_visible = true;



	public void Create (int idx_x, int idx_y, int value)
	{
		this.IndexX = idx_x;
		this.indexY = idx_y;

		SetValue (value);
	    
	}

	

	private void TweenAlpha (bool fadein)
	{
		m_fade_in = fadein;

		m_tween_alpha = this.gameObject.GetComponent<TweenAlpha>();
		if (m_tween_alpha == null)
		{
			m_tween_alpha = this.gameObject.AddComponent<TweenAlpha>();
		}
		// Rewinds the tween before setting from and to; fade-in runs 0 to 1, fade-out 1 to 0, over
		// 0.3 seconds.
		m_tween_alpha.ResetToBeginning();
		m_tween_alpha.duration = 0.3f;
		m_tween_alpha.from = m_fade_in ? 0f : 1f; 
		m_tween_alpha.to = m_fade_in ? 1f : 0f;
		m_tween_alpha.PlayForward();
		
		// Registered as one-shot, so the callback fires once per tween; after a fade-out it
		// destroys the block.
		EventDelegate.Add(m_tween_alpha.onFinished, new EventDelegate.Callback(this.OnTweenFinish), true);
		
		
	}

	private void OnTweenFinish ()
	{
		if (!m_fade_in) {
			Destroy (gameObject);
		}
	}
     
	public void RemoveBlock()
	        {
		                Destroy(this.gameObject);
		    }

	public void SetValue (int value)
	{
		if (CurValue != value) {
			CurValue = value;
			// The sprite name is the prefix plus the value, e.g. 3 gives FogMask3; it is
			// reassigned only when it differs.
			string title = m_fog_title + value.ToString();
			if (UISpriteFog != null && UISpriteFog.spriteName != title)
			{
				UISpriteFog.spriteName = title;
			}
		}
	}
	
	public void SetVisible (bool visible)
	{
		if (m_visible != visible) {
			m_visible = visible;
			this.gameObject.SetActive(m_visible);
		}
	}
}
