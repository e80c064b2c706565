/*
 * Base behaviour for battle icon buttons. It holds the shared NGUI widgets, an enabled flag with a
 * matching white or black look, a cooldown timer drawn as the cover sprite's fill, and
 * press-and-hold detection. Subclasses fill in Create and Initial, decide Enable in their own
 * Update and put their work in DoAction. OnClickAction runs DoAction only when the button is
 * enabled and not cooling down. Holding a press for half a second calls OnHoldPressButton, and
 * releasing after such a hold calls OnReleasePressButton. Cooldown only counts down while the
 * battle manager exists and its stage is Start.
 */
using UnityEngine;
using LocalData = CroodsLibs.LocalData;

public class BtnCreateIcon : MonoBehaviour
{
    public delegate void DgtOnBtnClicked(BtnCreateIcon btn);
    public DgtOnBtnClicked OnBtnClicked;

    public delegate void DgtOnBtnEnabled(BtnCreateIcon btn, bool enabled);
    public DgtOnBtnEnabled OnBtnEnabled;

    public UIButton UIBtnClick;
    public UISprite UISpriteIcon;
    public UISprite UISpriteCover;
    public UILabel UILabelNums;
    public UILabel UILabelName;
    public UISprite UISpriteBG;

    public int ID;
    public int Nums;
    public float CooldownTime;
    /// <summary>
    /// Remaining cooldown in seconds; any value above zero makes IsCooldown true, and clicks are
    /// then ignored.
    /// </summary>
    protected float m_cur_cooldown_time;
    protected string m_org_spritebg_name;
    private bool m_cur_is_hold;
    private bool m_cur_is_press;
    private float m_cur_press_tick;

    public bool IsCooldown
    {
        get
        {
            if(m_cur_cooldown_time > 0)
            {
                return true;
            }
            return false;
        }
    }

    protected bool m_cur_enable = true;
    /// <summary>
    /// The setter acts only on a real change. Enabling paints the icon and background white and
    /// sets the button Normal. Disabling paints them black, turns the UIButton component off and
    /// sets it Disabled.
    /// </summary>
    public bool Enable
    {
        get
        {
            return m_cur_enable;
        }
        set
        {
            if(m_cur_enable != value)
            {
                m_cur_enable = value;
                if (m_cur_enable)
                {
                    if (UISpriteIcon != null)
                    {
                        UISpriteIcon.color = Color.white;
                    }
                    if (UISpriteBG != null)
                    {
                        UISpriteBG.color = Color.white;
                    }
                    if (UIBtnClick != null)
                    {
                        UIBtnClick.enabled = true;
                        UIBtnClick.SetState(UIButtonColor.State.Normal, true);
                    }
                }
                else
                {
                    if (UISpriteIcon != null)
                    {
                        UISpriteIcon.color = Color.black;
                    }
                    if (UISpriteBG != null)
                    {
                        UISpriteBG.color = Color.black;
                    }
                    if (UIBtnClick != null)
                    {
                        UIBtnClick.enabled = false;
                        UIBtnClick.SetState(UIButtonColor.State.Disabled, true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clears the cover fill and the name label so the icon looks ready and unnamed until Initial
    /// runs. Also records the background sprite's name and zeroes the timer.
    /// </summary>
    protected virtual void Awake()
    {
        if(UISpriteCover != null)
        {
            UISpriteCover.fillAmount = 0;
        }
        if(UILabelName != null)
        {
            UILabelName.text = string.Empty;
        }
        if(UISpriteBG != null)
        {
            m_org_spritebg_name = UISpriteBG.spriteName;
        }
        m_cur_cooldown_time = 0;
    }

    public virtual void Create(int id)
    {
        ID = id;
    }

    public virtual void Initial(string name, string icon_name)
    {
        if (UISpriteIcon != null)
        {
            UISpriteIcon.spriteName = icon_name;
        }
        if (UILabelName != null)
        {
            UILabelName.text = name;
        }
    }

    protected virtual void Start()
    {
    }

    /// <summary>
    /// Receives NGUI's press message; the state check drops repeats. A new press resets the hold
    /// timer. A release calls OnReleasePressButton only if the hold threshold was reached, so a
    /// short tap neither opens nor closes a tip.
    /// </summary>
    void OnPress(bool press)
    {
        if (m_cur_is_press != press)
        {
            m_cur_is_press = press;
            if (m_cur_is_press)
            {
                m_cur_press_tick = 0;
                m_cur_is_hold = false;
            }
            else if (m_cur_is_hold)
            {
                OnReleasePressButton();
                m_cur_is_hold = false;
            }
        }
    }

    protected virtual void OnHoldPressButton()
    {
    }

    protected virtual void OnReleasePressButton()
    {
    }

    protected virtual void Update()
    {
        // Hold timing runs before the battle-stage check below, so tips work outside the Start
        // stage too.
        if(m_cur_is_press && !m_cur_is_hold)
        {
            m_cur_press_tick += Time.deltaTime;
            // For example, at 60 frames per second the tick reaches 0.5 after about 30 frames.
            // m_cur_is_hold then stops further hold calls for the rest of this press.
            if(m_cur_press_tick >= 0.5f)
            {
                OnHoldPressButton();
                m_cur_is_hold = true;
            }
        }

        if (BattleManager.Instance == null || BattleManager.Instance.CurBattleStage != BattleManager.BattleStage.Start)
            return;
        
        UpdateCooldown();
    }

    /// <summary>
    /// Starts at -1, which no clamped fill can equal, so the first cooldown frame always writes the
    /// fill.
    /// </summary>
    private float m_last_fill_value = -1;
    protected virtual void UpdateCooldown()
    {
        if (m_cur_cooldown_time > 0)
        {
            m_cur_cooldown_time -= Time.deltaTime;
            if (m_cur_cooldown_time < 0)
            {
                m_cur_cooldown_time = 0;
            }

            if (UISpriteCover != null)
            {
                // The fill is the fraction of cooldown left, clamped to 0..1. For example, 0.3 s
                // left of a 0.5 s cooldown gives 0.6. It is written only when it differs from the
                // last value written.
                float value = m_cur_cooldown_time / CooldownTime;
                if (value > 1)
                {
                    value = 1;
                }
                else if (value < 0)
                {
                    value = 0;
                }
                if (!Mathf.Approximately(m_last_fill_value, value))
                {
                    UISpriteCover.fillAmount = value;
                    m_last_fill_value = value;
                }
            }
        }
    }

    public void OnClickAction()
    {
        // A disabled button and one still cooling down both swallow the click.
        if (!Enable || IsCooldown)
            return;
        DoAction();
    }

    public virtual void DoAction()
    {
    }

    public virtual void StartCooldown()
    {
        // A CooldownTime of zero or below leaves the timer untouched, so the button is ready again
        // at once unless a subclass sets the timer itself.
        if(CooldownTime > 0)
        {
            m_cur_cooldown_time = CooldownTime;    
            if(UISpriteCover != null)
            {
                UISpriteCover.fillAmount = 1;
            }
        }
    }

    /// <summary>
    /// Stores the count and mirrors it on the numbers label when one is wired.
    /// </summary>
    public virtual void SetNums(int nums)
    {
        Nums = nums;
        if(UILabelNums != null)
        {
            UILabelNums.text = Nums.ToString();
        }
    }
}
