/*
 * Turns touches on the battlefield into hero moves and skill targets. A click converts the screen
 * x to a world x using the camera position and aspect, walks the hero there, shows a target mark
 * and records the move as a player action. A press while a skill waits for a target sends the
 * converted position to the battle manager and shows the mark. The mark hides when the hero stops
 * or when a left or right move button is pressed. All input is handled only when the hero exists,
 * the battle is in its Start stage and the play mode is Normal.
 */
using UnityEngine;

public class TouchScreen : MonoBehaviour
{
    public GameObject PrefabTargetMark;
    private GameObject m_cur_mark_obj;
    private UIHeroTouchCtl m_btn_move_left;
    private UIHeroTouchCtl m_btn_move_right;

    private Avatar m_hero;
    public Avatar MyHero
    {
        get
        {
            if(m_hero == null && BattleManager.Instance != null && BattleManager.Instance.MyHero != null)
            {
                m_hero = BattleManager.Instance.MyHero;
                // The stop-move subscription is made the first time the hero is found; OnDestroy
                // therefore unsubscribes only when m_hero was set.
                m_hero.OnAvatarStopMove += OnAvatarStopMove;
            }
            return m_hero;
        }
    }

    void Start()
    {
        // Lets touches raise mouse events as well, so one click and press path serves both kinds
        // of input.
        Input.simulateMouseWithTouches = true;
        
        if(BattleManager.Instance != null)
        {
            m_btn_move_left = BattleManager.Instance.UIBtnMoveLeft;
            m_btn_move_right = BattleManager.Instance.UIBtnMoveRight;

            if(m_btn_move_left != null)
            {
                m_btn_move_left.OnHeroLRPress += OnPressMoveButton;
            }

            if(m_btn_move_right != null)
            {
                m_btn_move_right.OnHeroLRPress += OnPressMoveButton;
            }
        }
    }

    void OnPressMoveButton(bool press)
    {
        if(press)
        {
            HideMark();
        }
    }

    void OnDestroy()
    {
        if(m_hero != null)
        {
            m_hero.OnAvatarStopMove -= OnAvatarStopMove;
        }

        if(m_btn_move_left != null)
        {
            m_btn_move_left.OnHeroLRPress -= OnPressMoveButton;
        }

        if(m_btn_move_right != null)
        {
            m_btn_move_right.OnHeroLRPress -= OnPressMoveButton;
        }
    }

    private void OnClick()
    {
        if (MyHero != null && BattleManager.Instance.CurBattleStage == BattleManager.BattleStage.Start
            && BattleManager.Instance.MyPlayMode == BattlePlayMode.Normal)
        {
            /* 主角移动 */
            Vector2 scr_pos = Vector2.zero;
            // On touch devices the first touch is used; with no touches the mouse position is
            // used.
            if (Input.touches.Length > 0)
            {
                scr_pos = Input.touches[0].position;
            }
            else
            {
                scr_pos = Input.mousePosition;
            }
            OnPressMove(false, scr_pos);
        }
    }

    void OnPress(bool press)
    {
        if (MyHero != null && BattleManager.Instance.CurBattleStage == BattleManager.BattleStage.Start
            && BattleManager.Instance.MyPlayMode == BattlePlayMode.Normal)
        {
            Vector2 scr_pos = Vector2.zero;
            if (Input.touches.Length > 0)
            {
                scr_pos = Input.touches[0].position;
            }
            else
            {
                scr_pos = Input.mousePosition;
            }

            // A press serves only skill targeting; movement comes through OnClick.
            OnPressSkill(press, scr_pos);
        }
    }

    /* 按下释放技能按钮 */
    void OnPressSkill(bool press, Vector2 scr_pos)
    {
        if (press)
        {
            if(BattleManager.Instance.CurSelectSkillID > 0)
            {
                // World x is camera x plus (screen x − half the screen width) × aspect. For
                // example, with the camera at 100, a screen 960 wide, aspect 2 and a tap at 600,
                // this gives 100 + 120 × 2 = 340. Only x is passed on, with y 0.
                float x = WorldManager.Instance.MainCameraTransform.localPosition.x + (scr_pos.x - Screen.width / 2) * WorldManager.Instance.CurAspect;
                BattleManager.Instance.OnHeroPressSkillTarget(new Vector2(x, 0));
                ShowMark(x);
            }
        }
        else
        {
            
        }
    }

    void OnPressMove(bool press, Vector2 scr_pos)
    {
        if (press)
        {
            if (MyHero != null)
            {
                HideMark();
                MyHero.CancelWalk(false);
                // In this branch the hero heads for a field margin instead of the tapped point. A
                // tap more than half a screen width right of the hero picks the right margin; any
                // other tap picks the left margin.
                Vector2 self_scr_pos = Common.Instance.ConvertWorldToScreen(MyHero.CurWorldPos);
                float x = 0;
                if(scr_pos.x > self_scr_pos.x + Screen.width / 2)
                {
                    x = WorldManager.Instance.MarginRight;
                }
                else
                {
                    x = WorldManager.Instance.MarginLeft;
                }
                MyHero.MoveToPos(new Vector3(x, MyHero.DefaultY, 0), null);
                if (MyHero.OnAvatarStartMove != null)
                {
                    MyHero.OnAvatarStartMove(MyHero);
                }
				BattleInfo.Instance.AddPlayerAction(CroodsLibs.ActionType.Movement, 0, 0, x); //主角走
            }
        }
        else if (MyHero != null)
        {
            // Cancels the current walk first so the new target replaces it.
            MyHero.CancelWalk(false);
            float real_x = WorldManager.Instance.MainCameraTransform.localPosition.x + (scr_pos.x - Screen.width / 2) * WorldManager.Instance.CurAspect;
            MyHero.MoveToPos(new Vector3(real_x, MyHero.DefaultY, 0), null);
            if (MyHero.OnAvatarStartMove != null)
            {
                MyHero.OnAvatarStartMove(MyHero);
            }
            ShowMark(real_x);
			// Records the move and its target x in BattleInfo's player actions, matching the
			// margin move above.
			BattleInfo.Instance.AddPlayerAction(CroodsLibs.ActionType.Movement, 0, 0, real_x); //主角走
        }
    }

    void ShowMark(float pos_x)
    {
        if(m_cur_mark_obj == null && PrefabTargetMark != null)
        {
            // The mark is created once under the avatar root and reused after that.
            m_cur_mark_obj = Common.CreateObject(PrefabTargetMark, WorldManager.Instance.AvatarRoot);
        }
        if(m_cur_mark_obj != null)
        {
            m_cur_mark_obj.SetActive(true);
            // The mark sits at a fixed height of 40, and its tween replays from the start each
            // time it is shown.
            m_cur_mark_obj.transform.localPosition = new Vector3(pos_x, 40, 0);
            TweenPosition tween = m_cur_mark_obj.GetComponent<TweenPosition>();
            if (tween != null)
            {
                tween.ResetToBeginning();
                tween.PlayForward();
            }
        }
    }

    void HideMark()
    {
        if(m_cur_mark_obj != null)
        {
            m_cur_mark_obj.SetActive(false);
        }
    }

    void OnAvatarStopMove(Avatar avatar)
    {
        HideMark();
    }
}
