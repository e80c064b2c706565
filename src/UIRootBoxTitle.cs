/*
 * Builds a title box over an item or enemy, with the title text, a background sized to that text,
 * a grade badge and an icon button. Awake saves the starting positions of the badge and the icon.
 * The six-argument Create runs the five-argument one first. For big boxes it then puts the badge
 * and icon back at those saved positions and shows the background, title and time labels only for
 * elite boxes. StartCountdown then updates the time label once per second until the count goes
 * below zero, and then destroys the object.
 */
using UnityEngine;

public class UIRootBoxTitle : MonoBehaviour
{
    public UISprite UISpriteBG;
    public UISprite UISpriteGradeBG;
    public UISprite UISpriteIcon;
    public UIButton UIBtnIcon;
    public UILabel UILabelTitle;
    public UILabel UILabelTime;
    public UILabel UILabelGrade;

    /// <summary>
    /// Remaining seconds, which UpdateCountdown lowers by one on each tick.
    /// </summary>
    double m_countdown_time = 0;
    /// <summary>
    /// Saved in Awake, before any Create call moves these objects, so the big-box branch can
    /// restore them.
    /// </summary>
    Vector3 m_org_grade_pos = Vector3.zero;
    Vector3 m_org_icon_pos = Vector3.zero;
    void Awake()
    {
        if (UISpriteGradeBG != null)
        {
            m_org_grade_pos = UISpriteGradeBG.transform.localPosition;
        }

        if (UIBtnIcon != null)
        {
            m_org_icon_pos = UIBtnIcon.transform.localPosition;
        }
    }

    public void Create(string title, string sprite_name, int grade, bool is_big, bool is_enermy, bool is_elite)
    {
        Create(title, sprite_name, grade, is_big, is_enermy);
        // Elite boxes hide the grade badge whatever the grade is.
        if (is_elite)
        {
            if (UISpriteGradeBG != null)
            {
                UISpriteGradeBG.gameObject.SetActive(false);
            }
        }
        // For big boxes this undoes the badge and icon offsets that the inner Create applied.
        if (is_big)
        {
            if (UISpriteGradeBG != null)
            {
                UISpriteGradeBG.transform.localPosition = m_org_grade_pos;
            }
            if (UIBtnIcon != null)
            {
                UIBtnIcon.transform.localPosition = m_org_icon_pos;
            }
            if (UISpriteBG != null)
            {
                UISpriteBG.gameObject.SetActive(is_elite);
                if(is_elite)
                {
                    UISpriteBG.spriteName = "EliteBG";
                    UISpriteBG.MakePixelPerfect();
                }
            }
            if (UILabelTitle != null)
            {
                UILabelTitle.gameObject.SetActive(is_elite);
            }
            if (UILabelTime != null)
            {
                UILabelTime.gameObject.SetActive(is_elite);
            }
        }
    }

    public void Create(string title, string sprite_name, int grade, bool is_big, bool is_enermy)
    {
        // The title width sets both the background width and the icon offset, and it stays 0
        // without a title label; for example, a label 100 wide gives a background of 135 and an
        // icon x of -50.
        int nTitleWidth = 0;
        int nBGWidth = 0;
        if (UILabelTitle != null)
        {
            UILabelTitle.text = title;
            nTitleWidth = UILabelTitle.width;
            nBGWidth = nTitleWidth + 35;
        }

        if (UISpriteBG != null)
        {
            UISpriteBG.spriteName = (is_enermy ? "TitleBGEnemy" : "TitleBGItem");
            UISpriteBG.width = nBGWidth;
        }
        

        // A grade of zero or less hides the badge, and the grade label text is left unchanged.
        if (grade <= 0)
        {
            if (UISpriteGradeBG != null)
            {
                UISpriteGradeBG.gameObject.SetActive(false);
            }
        }
        else
        {
            if (UILabelGrade != null)
            {
                UILabelGrade.text = grade.ToString();
            }

            if (UISpriteGradeBG != null)
            {
                UISpriteGradeBG.spriteName = is_enermy ? "NumBGRed" : "NumBGGreen";
            }
        }
        
        if (UIBtnIcon != null)
        {
            if (!string.IsNullOrEmpty(sprite_name))
            {
                UIBtnIcon.gameObject.SetActive(true);
                UIBtnIcon.normalSprite = sprite_name;
                // This is integer division, so a title width of 101 gives an x of -50.
                UIBtnIcon.transform.localPosition = new Vector3(-nTitleWidth / 2, UIBtnIcon.transform.localPosition.y, 0);
                if (is_big)
                {
                    if (UISpriteIcon != null)
                    {
                        UISpriteIcon.width = 90;
						UISpriteIcon.height = UISpriteIcon.width;
                    }

                    if (UISpriteGradeBG != null)
                    {
                        // The badge sits 10 left of the icon and 10 below its current y, so each
                        // call lowers it 10 further.
                        UISpriteGradeBG.transform.localPosition = new Vector3(-nTitleWidth / 2 - 10, UISpriteGradeBG.transform.localPosition.y - 10, 0);
                    }
                }
            }
            else
            {
                UIBtnIcon.gameObject.SetActive(false);
                if (UISpriteGradeBG != null)
                {
                    // With no icon, the badge moves to x 0 and 35 below its current y.
                    UISpriteGradeBG.transform.localPosition = new Vector3(0, UISpriteGradeBG.transform.localPosition.y - 35, 0);
                }
            }
			
        }
        
    }

    public void StartCountdown(double countdown_time)
    {
        // A time of zero or less starts nothing.
        if(countdown_time > 0.0d)
        {
            m_countdown_time = countdown_time;
            if (UILabelTitle != null)
            {
                UILabelTitle.gameObject.SetActive(true);
            }
            InvokeRepeating("UpdateCountdown", 0.0f, 1.0f);
        }
    }

    void UpdateCountdown()
    {
        if (UILabelTime != null)
        {
            // The label shows the time before it is lowered, so a start of 3 shows 3, 2, 1 and 0,
            // and the object is destroyed on that last tick; the cast drops fractional seconds.
            UILabelTime.text = Localization.Get("RemainTimeTips") + Common.GetTimeStringBySeconds((int)m_countdown_time, true);
        }

        --m_countdown_time;
        if (m_countdown_time < 0)
        {
            m_countdown_time = 0;
            // Repeating calls are stopped before the object is destroyed.
            CancelInvoke();
            Destroy(gameObject);
        }
    }


    public void OnClickIcon()
    {


    }
}
