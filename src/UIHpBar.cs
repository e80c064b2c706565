/*
 * Drives an HP or food bar built from a slider or a filled sprite, with an optional count label.
 * SetFillAmount acts only when the value changes: it shows the bar, writes the fill, and moves the
 * cached food effect when a food bar drops. With AutoDisapear on, it also hides the bar three
 * seconds after it reaches full. SetLabelNums writes the count text, SetSize sets the sprite
 * sizes, and SetFoodbar picks the sprite name from whether the slider is full.
 */
using UnityEngine;
using CroodsLibs;

/// <summary>
/// 血条
/// </summary>
public class UIHpBar : MonoBehaviour {
	public UISprite UISpriteHP;
	public UISprite UISpriteBG;
	public UISlider UISliderHP;
	public UILabel UILableNums;
	
	public float Margin = 2;
	
	public bool AutoDisapear = true;
	float m_last_showtime;
	bool m_visible = true;
	
	void Awake ()
	{
		// Replaces any slider set in the inspector with the first UISlider found under this
		// object; the bar then starts hidden.
		UISliderHP = GetComponentInChildren<UISlider> ();
		SetVisible (false);
	}

    public bool IsFoodBar = false;
	public GameObject EffectFoodUsing = null;
	public GameObject AnchorEffectFood = null;
    EffectBase m_cur_effect_food = null;
    float foodbarLength = 260;
    float lastFoodValue = 0;

    void Start()
    {
        if (IsFoodBar && m_cur_effect_food == null && EffectFoodUsing != null && AnchorEffectFood != null)
        {
            // Only food bars with both an effect prefab and an anchor get a cached effect, and it
            // is created once.
            m_cur_effect_food = EffectManager.Instance.CacheEffect(EffectFoodUsing, AnchorEffectFood, false);
        }
    }
	
	public void SetSize (Vector2 rect)
	{
		if (UISpriteBG != null) {
			UISpriteBG.width = (int)rect.x;
			UISpriteBG.height = (int)rect.y;
		}
		if (UISpriteHP != null) {
			// The fill sprite is inset by Margin on each axis; for example, a 100x20 rect with
			// Margin 2 gives 98x18.
			UISpriteHP.width = (int)rect.x - (int)Margin;
			UISpriteHP.height = (int)rect.y - (int)Margin;
		}
	}
	
	int m_cur_value = -1;
	int m_max_value = -1;
	
	public void SetLabelNums (int cur, int total)
	{
		if (cur != m_cur_value || total != m_max_value) {
			m_cur_value = cur;
			m_max_value = total;
			
			if (UILableNums != null) {
				UILableNums.text = cur.ToString () + "/" + total.ToString ();
			}
		}
	}
	
	/// <summary>
	/// -1 makes the first call with a value from 0 to 1 count as a change.
	/// </summary>
	float m_last_fill_value = -1;
	
	public void SetFillAmount (float fill)
	{		
		if (!Mathf.Approximately (m_last_fill_value, fill)) {
			SetVisible (true);
			m_last_fill_value = fill;

			// The slider wins; the sprite's fill amount is used only when there is no slider.
			if (UISliderHP != null) {
				UISliderHP.value = fill;
			} else if (UISpriteHP != null) {
				UISpriteHP.fillAmount = fill;
			}
     		if (UISliderHP != null)
			{
                // When the food value drops, the effect is reset and moved left by the emptied
                // share of foodbarLength; for example, a value of 0.75 places it at x = -260*0.25
                // = -65.
                if (m_cur_effect_food != null && UISliderHP.value < lastFoodValue)
                {
                    m_cur_effect_food.ResetState();
                    Vector3 vec = new Vector3(-foodbarLength * (1 - UISliderHP.value), 0f, 0f);
                    m_cur_effect_food.cachedTransform.localPosition = vec;
                }
                lastFoodValue = UISliderHP.value;
			}
			
            if (AutoDisapear)
            {
                // Below full, a pending hide is cancelled.
                if (fill < 1f)
                {
                    // 未满，延时消失
                    if (m_wait_to_dispear)
                    {
                        CancelInvoke("WaitToDisapear");
                    }
                }
                else
                {
                    // 满了，开始延时消失
                    if (!m_wait_to_dispear)
                    {
                        m_wait_to_dispear = true;
                        // At full, WaitToDisapear hides the bar 3 seconds later; the flag stops a
                        // second full value from scheduling it twice.
                        Invoke("WaitToDisapear", 3);
                    }
                }
            }
		}
	}

    bool m_wait_to_dispear = false;

    void WaitToDisapear()
    {
        SetVisible(false);
        m_wait_to_dispear = false;
    }
	
	public void SetVisible (bool visible)
	{
		// m_visible mirrors the active state, so SetActive is called only when it changes.
		if (m_visible != visible) {
			m_visible = visible;
			this.gameObject.SetActive (m_visible);
			if (m_visible && AutoDisapear) {
				m_last_showtime = Time.time;
			}
		}
	}

    public void SetFoodbar()
    {

        if (UISpriteHP != null && UISliderHP != null)
        {
            // Below full the sprite is Yao, and at exactly 1 it is RouTiao; each name is assigned
            // only when it differs.
            if (UISliderHP.value != 1f)
            {
                if (UISpriteHP.spriteName != "Yao")
                {
                    UISpriteHP.spriteName = "Yao";
                }
            }

            if (UISliderHP.value == 1f)
            {
                
                if (UISpriteHP.spriteName != "RouTiao")
                {
                    UISpriteHP.spriteName = "RouTiao";
                }
            }
        }
    }
}
