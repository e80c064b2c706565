/*
 * Provides shared button behaviour: press feedback, click sounds, and the enabled, highlight and
 * visible states. Awake records the original scale, background sprite name and label colour, and
 * falls back to components on the same object when fields are empty. A press either swaps the
 * background to a suffixed sprite, or scales the button up 10% and swaps in a tinted copy of its
 * atlas, and release reverts the change. SetEnable and SetHighlight both feed UpdateStates, which
 * derives colours, sprite and highlight marker from the two flags.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
[RequireComponent(typeof(UIButtonMessage))]
public class UIButtonBase : MonoBehaviour
{
    public delegate void DgtOnPressButton(bool press);
    public DgtOnPressButton OnPressButton;

    public string OnPressExt = string.Empty;
    public string OnHighlightExt = string.Empty;
    public bool AutoResizeBG = true;
    public bool OnPressHighlight = true;

    public AudioClip AudioOnClick;
    public AudioClip AudioOnClickDisable;
    public Color ColorEnable = new Color(1.0f, 1.0f, 1.0f, 1.0f);
    public Color ColorDisable = new Color(0.5f, 0.5f, 0.5f, 1.0f);
    public Color ColorHighlight = new Color(1.0f, 1.0f, 0.0f, 1.0f);
    public UILabel UILabelName;
    public UILabel UILabelTips;
    public UISprite UISpriteBG;
    public UISprite UISpriteIcon;
    public UISprite UISpriteHighlight;
    public UIButtonMessage UIBtnMsgClick;
    public UINums UINumsIndicator;
    [HideInInspector]
    public int ObjectID;

    protected string m_sprite_name;
    protected bool m_enabled = true;
    protected bool m_visible = true;
    protected bool m_highlight;
    protected Color m_org_label_color;
    protected TweenScale m_tween_scale;
    private UIAtlas m_org_atlas;
    private UIAtlas m_high_atlas;
    private Vector3 m_org_scale;

    protected virtual void Awake()
    {
        m_enabled = true;

        m_org_scale = this.transform.localScale;

        TweenScale tween_scale = this.GetComponent<TweenScale>();
        // SetVisible animates only a TweenScale in group 0; tweens in other groups are not used.
        if (tween_scale != null && tween_scale.tweenGroup == 0)
        {
            m_tween_scale = tween_scale;
        }

        if (UISpriteBG == null)
        {
            UISpriteBG = this.GetComponent<UISprite>();
        }
        if (UIBtnMsgClick == null)
        {
            UIBtnMsgClick = this.GetComponent<UIButtonMessage>();
        }
        if (UISpriteBG != null)
        {
            // This base name is what press and highlight suffixes are appended to, and capturing
            // it once stops suffixes from stacking across presses.
            m_sprite_name = UISpriteBG.spriteName;
        }
        if (UILabelName != null)
        {
            m_org_label_color = UILabelName.color;
        }

        ObjectID = 0;
    }

    private void OnPress(bool press)
    {
        // A press suffix takes priority, and scale and atlas feedback apply only when none is set.
        // For example, base "Btn" with suffix "_down" shows "Btn_down" while pressed.
        if (!string.IsNullOrEmpty(OnPressExt))
        {
            if (UISpriteBG != null)
            {
                if (press)
                {
                    UISpriteBG.spriteName = m_sprite_name + OnPressExt;
                }
                else
                {
                    UISpriteBG.spriteName = m_sprite_name;
                }
                if (this.AutoResizeBG)
                {
                    UISpriteBG.MakePixelPerfect();
                }
            }
        }
        else if (Common.Instance != null && UISpriteBG != null)
        {
            if (press)
            {
                // A disabled button gets no scale or highlight on press, but OnPressButton is
                // still raised below.
                if (m_enabled)
                {
                    this.transform.localScale = m_org_scale * 1.1f;
            
                    if (OnPressHighlight)
                    {
                        m_org_atlas = UISpriteBG.atlas;
                        // Cloning both atlas and material gives this button its own copy, so
                        // setting _PlusColor does not tint other sprites sharing the original
                        // atlas.
                        m_high_atlas = (UIAtlas)GameObject.Instantiate(m_org_atlas);
                        m_high_atlas.spriteMaterial = new Material(m_org_atlas.spriteMaterial);
                        m_high_atlas.spriteMaterial.SetColor("_PlusColor", new Color(0.1f, 0.1f, 0.0f, 0.0f));
                        UISpriteBG.atlas = m_high_atlas;
                    }
                }
            }
            else
            {
                // Scale is reset on every release, including on disabled buttons where the press
                // changed nothing.
                this.transform.localScale = m_org_scale;

                if (OnPressHighlight)
                {
                    // Restored on release only when a press applied the highlight atlas.
                    if (m_high_atlas != null)
                    {
                        UISpriteBG.atlas = m_org_atlas;
                        // Destroying the cloned atlas object releases the per-press copy made on
                        // press.
                        GameObject.Destroy(m_high_atlas.gameObject);
                        m_high_atlas = null;
                    }
                }
            }
        }

        if (OnPressButton != null)
        {
            // Listeners receive both press and release, whatever the enabled state.
            OnPressButton(press);
        }
    }

    public virtual void OnClick()
    {
        if (m_enabled)
        {
            // Clicks are not blocked when disabled; they only play the other sound.
            Common.PlaySound(AudioOnClick);
        }
        else
        {
            Common.PlaySound(AudioOnClickDisable);
        }
    }

    public void SetEnable(bool is_enable)
    {
        // Setting the same value again skips the visual refresh.
        if (m_enabled != is_enable)
        {
            m_enabled = is_enable;

            UpdateStates();
        }
    }

    public void SetHighlight(bool highlight)
    {
        // Unlike SetEnable, this always re-applies the visuals.
        m_highlight = highlight;
        UpdateStates();
    }

    public void SetVisible(bool visible)
    {
        if (m_tween_scale != null)
        {
            if (visible)
            {
                m_tween_scale.PlayForward();
            }
            else
            {
                m_tween_scale.PlayReverse();
            }
        }
        else
        {
            // Without a usable tween, visibility toggles the whole object's active state.
            this.gameObject.SetActive(visible);
        }
    }

    private void UpdateStates()
    {
        // Disabled overrides highlight: both colours become ColorDisable, and the sprite and
        // highlight marker stay as they were.
        if (!m_enabled)
        {
            if (UISpriteBG != null)
            {
                UISpriteBG.color = ColorDisable;
            }
            if (UILabelName != null)
            {
                UILabelName.color = ColorDisable;
            }
        }
        else
        {
            if (UISpriteBG != null)
            {
                UISpriteBG.color = ColorEnable;
            }
            if (m_highlight)
            {
                if (UILabelName != null)
                {
                    UILabelName.color = ColorHighlight;
                }
                if (UISpriteBG != null)
                {
                    // Highlight swaps to the base name plus OnHighlightExt, e.g. "Btn" with "_hl"
                    // gives "Btn_hl".
                    UISpriteBG.spriteName = m_sprite_name + OnHighlightExt;
                    if (this.AutoResizeBG)
                    {
                        UISpriteBG.MakePixelPerfect();
                    }
                }
                if (UISpriteHighlight != null)
                {
                    UISpriteHighlight.gameObject.SetActive(true);
                }
            }
            else
            {
                if (UILabelName != null)
                {
                    UILabelName.color = m_org_label_color;
                }
                if (UISpriteBG != null)
                {
                    UISpriteBG.spriteName = m_sprite_name;
                    if (this.AutoResizeBG)
                    {
                        UISpriteBG.MakePixelPerfect();
                    }
                }
                if (UISpriteHighlight != null)
                {
                    UISpriteHighlight.gameObject.SetActive(false);
                }
            }
        }
    }

    public void SetNumsInicator(int nums)
    {
        if (UINumsIndicator != null)
        {
            UINumsIndicator.UpdateNums(nums);
        }
    }
}
