/*
 * Plays a scripted dialog. Create copies the lines for a dialog id from the local data bank and
 * shows the first one. Each line's role id picks a hero model that slides in beside a speech
 * bubble, and the words then appear with a typewriter effect. A step state (None, FadeIn,
 * Typewritting, Stop) lets the coroutines and Update tell whether their moment has already passed.
 * A click either completes the current typing or drops the head line and shows the next; when no
 * lines remain, FinishDialog raises OnDialogFinish and destroys the object.
 */
using UnityEngine;
using System.Collections;
using CroodsLibs;

public class UIGodDialog : MonoBehaviour
{
    public delegate void DgtOnDialogFinish();
    /// <summary>
    /// An instance delegate, raised by FinishDialog just before the object is destroyed.
    /// </summary>
    public DgtOnDialogFinish OnDialogFinish;

    public GameObject PrefabHero;

    public GameObject ModelRoot;
    public UISprite UISpriteBG;
    public UILabel UILabelWords;
    public UILabel UILabelTips;
    public TweenPosition TweenAvatarIn;
    public UITweener TweenWordsIn;

    public TypewriterEffect CurTypewriterEffect;

    /// <summary>
    /// Lines still to show. Index 0 is the line on screen; it is removed when the player clicks
    /// past it.
    /// </summary>
    private BetterList<LocalData.DialogData> m_cur_dialog_list;
    private string m_cur_words;

    private enum TalkStep
    {
        None = 0,
        FadeIn,
        Typewritting,
        Stop,
    }

    private TalkStep m_cur_talk_step;

    /// <summary>
    /// These positions are captured in Awake and serve as the unmirrored layout when Talk moves the
    /// bubble to the other side.
    /// </summary>
    private Vector3 m_org_words_pos;
    private Vector3 m_org_tips_pos;
    private Vector3 m_org_avatar_pos;

    private string m_cur_anim_name; // 当前播放动作

    private bool m_words_is_in; // 对话框已入场

    private UIAvatarItem m_cur_hero_item; // 当前的英雄

    private AvatarInst m_hero_inst; // 英雄

    /// <summary>
    /// Starts true so that the SetVisible(false) call in Awake passes the change check and actually
    /// hides the label and the model.
    /// </summary>
    private bool m_is_visible = true;

	void Awake() 
    {
        m_cur_dialog_list = new BetterList<LocalData.DialogData>();

        // The list must already exist, because ResetState clears it.
        ResetState();
        SetVisible(false); // 默认设为不可见

        if (UILabelTips != null)
        {
            UILabelTips.gameObject.SetActive(false);
        }

        if (UILabelWords != null)
        {
            m_org_words_pos = UILabelWords.transform.localPosition;
        }

        if (UILabelTips != null)
        {
            m_org_tips_pos = UILabelTips.transform.localPosition;
        }

        if (ModelRoot != null)
        {
            m_org_avatar_pos = ModelRoot.transform.localPosition;
        }

        if (TweenAvatarIn != null)
        {
            TweenAvatarIn.enabled = false; // 避免运行时自动播放
        }

        if (TweenWordsIn != null)
        {
            TweenWordsIn.enabled = false; // 避免运行时自动播放
        }
	}

    private void ResetState()
    {
        m_cur_dialog_list.Clear();
        m_cur_talk_step = TalkStep.None;
        m_words_is_in = false;

        if (UILabelWords != null)
        {
            UILabelWords.text = string.Empty;
        }
    }

    /// <summary>
    /// Succeeds only when the avatar's PlayAnimation returns a value above zero, yet
    /// m_cur_anim_name is recorded even on failure. With no hero item it returns false and changes
    /// nothing.
    /// </summary>
    private bool PlayAnimation(string anim_name, float speed)
    {
        bool success = false;

        if (m_cur_hero_item != null)
        {
            m_cur_hero_item.MyAvatar.ChangeAnimSpeed(speed);
            float play_result = m_cur_hero_item.MyAvatar.PlayAnimation(anim_name);

            success = play_result > 0;
            m_cur_anim_name = anim_name;
        }

        return success;
    }

    public void Create(int dialog_id)
    {
        // An unknown id does nothing: no lines are shown, no finish event is raised and the object
        // is not closed.
        if (LocalDataManager.Instance.DataBank.DialogDB.ContainsKey(dialog_id))
        {
            var dialogs = LocalDataManager.Instance.DataBank.DialogDB[dialog_id];

            if (dialogs.Count > 0)
            {
                for (int i = 0; i < dialogs.Count; ++i)
                {
                    m_cur_dialog_list.Add(dialogs[i]);
                }

                ShowNextWords(); // show first dialog
            }
            else
            {
                // An empty line list still raises OnDialogFinish and destroys the object.
                FinishDialog(); // 为空则不显示
            }
        }
    }

    private void CloseUI()
    {
        Common.Instance.CloseMaskDialog();
        Destroy(gameObject);
    }

    // 头像滑入动画结束
    public void OnAvatarFadeInFinish()
    {
        // 如果想飞那么直接在动作里弄成飞行就行了，这边只要播一下动作就行
        if (!PlayAnimation("Talk", 1))
        {
            // Fallback for a model that has no usable Talk animation.
            PlayAnimation("Idle", 1);
        }
    }

    private void SetVisible(bool visible)
    {
        // Only a real change toggles the objects, so repeated calls with the same value have no
        // effect.
        if (m_is_visible != visible)
        {
            m_is_visible = visible;

            if (UILabelWords != null)
            {
                UILabelWords.gameObject.SetActive(m_is_visible);
            }

            if (ModelRoot != null)
            {
                ModelRoot.SetActive(m_is_visible);
            }
        }
    }

    /// <summary>
    /// 说一句话
    /// </summary>
    /// <param name="avatar_id"></param>
    /// <param name="word"></param>
    public void Talk(int avatar_id, string word)
    {
        if (UILabelWords != null)
        {
            Common.Instance.ShowMaskDialog();

            // 删除原有如果有不同
            bool need_reverse_image = false;
            // A different speaker replaces the old one: the avatar instance and its model are
            // removed, and the layout is mirrored further down. The same speaker keeps its model,
            // so no slide-in plays.
            if (m_hero_inst != null && m_hero_inst.ProtoID != avatar_id)
            {
                AvatarInfo.Instance.RemoveAvatarInst(m_hero_inst.ID);
                m_hero_inst = null;

                if (m_cur_hero_item != null)
                {
                    Destroy(m_cur_hero_item.gameObject);
                    m_cur_hero_item = null;
                }

                need_reverse_image = true;
            }

            if (m_hero_inst == null)
            {
                m_hero_inst = AvatarInfo.Instance.GenerateAvatarInst(avatar_id, 0, 1, false); // inst
            }

            // 头像动画
            bool has_new_item = false;

            // A model is built only when none exists, that is, for the first line or after a
            // change of speaker.
            if (PrefabHero != null && ModelRoot != null && m_hero_inst != null && m_cur_hero_item == null)
            {
                GameObject new_item = Common.CreateObject(PrefabHero, ModelRoot);

                m_cur_hero_item = new_item.GetComponent<UIAvatarItem>();
                m_cur_hero_item.Create(null, null, m_hero_inst, Common.GameState.Home);

                // Walk at speed 5 gives the quick slide-in motion, which lasts until another
                // animation is played.
                PlayAnimation("Walk", 5); // 使用行走动作快速滑入
                has_new_item = true;

                // 重新配置方向
                if (need_reverse_image)
                {
                    // Negating the x scale mirrors the model. Each change of speaker flips it
                    // again, so speakers alternate sides.
                    ModelRoot.transform.localScale = new Vector3(-ModelRoot.transform.localScale.x, ModelRoot.transform.localScale.y, ModelRoot.transform.localScale.z);
                }

                // 使对话框的箭头 和 人物重合
                if (m_cur_hero_item != null && m_cur_hero_item.MyAvatar != null)
                {
                    Avatar cur_avatar = m_cur_hero_item.MyAvatar;

                    if (cur_avatar.EyePoint != null)
                    {
                        Vector3 end_pos = cur_avatar.EyePoint.transform.position;
                        Vector3 bg_pos = UISpriteBG.transform.position;

                        // 翻转图象
                        if (need_reverse_image)
                        {
                            // Flip and pivot both toggle, so the bubble and its tail switch sides
                            // with every change of speaker.
                            UISpriteBG.flip = (UISpriteBG.flip == UIBasicSprite.Flip.Horizontally) ? UIBasicSprite.Flip.Nothing : UIBasicSprite.Flip.Horizontally;
                            UISpriteBG.pivot = (UISpriteBG.pivot == UIWidget.Pivot.Left) ? UIWidget.Pivot.Right : UIWidget.Pivot.Left;

                            // With pivot Right the bubble extends to the left, so both labels
                            // shift left by the bubble's width. For example, a width of 400 and an
                            // original x of 50 give x = -350. The model moves to its mirrored x.
                            UILabelWords.transform.localPosition = (UISpriteBG.pivot == UIWidget.Pivot.Right) ? new Vector3(-UISpriteBG.width + m_org_words_pos.x, m_org_words_pos.y, m_org_words_pos.z) : m_org_words_pos;
                            UILabelTips.transform.localPosition = (UISpriteBG.pivot == UIWidget.Pivot.Right) ? new Vector3(-UISpriteBG.width + m_org_tips_pos.x, m_org_tips_pos.y, m_org_tips_pos.z) : m_org_tips_pos;
                            ModelRoot.transform.localPosition = (UISpriteBG.pivot == UIWidget.Pivot.Right) ? new Vector3(-m_org_avatar_pos.x, m_org_avatar_pos.y, m_org_avatar_pos.z) : m_org_avatar_pos;
                        }

                        // 需要定位到话语框尖角
                        float end_x = cur_avatar.transform.position.x;
                        // Half the body width, divided by RootScale, puts the bubble's tip beside
                        // the model: to its left when the pivot is Right, to its right otherwise.
                        // The y is the eye point plus 50 units divided by RootScale.
                        float real_offset_x = cur_avatar.BodyRect.x / 2 / WorldManager.Instance.RootScale;
                        end_x = (UISpriteBG.pivot == UIWidget.Pivot.Right) ? (end_x - real_offset_x) : (end_x + real_offset_x);
                        UISpriteBG.transform.position = new Vector3(end_x, end_pos.y + 50 / WorldManager.Instance.RootScale, bg_pos.z);
                    }
                }
            }

            if (has_new_item)
            {
                // 头像动画移动
                if (TweenAvatarIn != null)
                {
                    TweenAvatarIn.ResetToBeginning();
                    // The model slides in from 300 units out on the side the bubble faces.
                    TweenAvatarIn.from = (UISpriteBG.pivot == UIWidget.Pivot.Right) ? new Vector3(300, 0, 0) : new Vector3(-300, 0, 0);
                    TweenAvatarIn.PlayForward();
                }

                // 文字背景动画移动
                if (TweenWordsIn != null)
                {
                    TweenWordsIn.ResetToBeginning();
                    TweenWordsIn.PlayForward();
                }
            }
           
            SetVisible(true);
            m_cur_words = word;

            // Once the bubble has come in, later lines start typing at once. The first line waits
            // for the fade-in coroutine.
            if (m_words_is_in)
            {
                DoWordsTypeWritting();
            }
            else
            {
                m_cur_talk_step = TalkStep.FadeIn;
                StartCoroutine(WaitToWordsFadeIn());
            }
        }
    }

    private IEnumerator WaitToWordsFadeIn()
    {
        yield return new WaitForSeconds(0.25f); // 使用 TweenWords 花的时间

        // Typing starts only if the step is still FadeIn after the wait.
        if (m_cur_talk_step == TalkStep.FadeIn)
        {
            m_words_is_in = true;

            DoWordsTypeWritting();
        }
    }

    private void DoWordsTypeWritting()
    {
        m_cur_talk_step = TalkStep.Typewritting;

        if (UILabelWords != null)
        {
            UILabelWords.text = m_cur_words;
        }

        if (CurTypewriterEffect != null)
        {
            // The text is set before Reset so that the effect restarts on the new words.
            CurTypewriterEffect.Reset(); // 开始打字机效果
        }

        // 动作过程说话
        if (!PlayAnimation("Talk", 1))
        {
            PlayAnimation("Idle", 1);
        }
    }

	private int CalculateWigth(string text0)
    {
	    int return_value = 0;

	    byte[] datas = System.Text.Encoding.Default.GetBytes(text0);
	    int length = datas.Length;

        int font_size = 30;

        if (UILabelWords != null)
        {
            font_size = UILabelWords.fontSize;
        }

	    // The width estimate is the byte count times half the font size. The bytes come from the
	    // system default encoding, so one character can count for more than one. For example, 10
	    // bytes at size 30 give 150.
	    int width_of_char = length * font_size/2; //文字所用宽度 
	    return_value = width_of_char;

	    return return_value;
	}

    void OnClick()
    {
        bool has_next_word = false;

        // 针对打字过程点击
        if (CurTypewriterEffect != null && CurTypewriterEffect.IsPlaying)
        {
            // A click during typing only completes the text, and the line stays on screen until
            // the next click.
            CurTypewriterEffect.Finish();
            DoFinishTypewritting();
        } 
        else
        {
            if (m_cur_dialog_list != null && m_cur_dialog_list.size > 0)
            {
                // Drops the line just shown. ShowNextWords then shows the new head line, or
                // returns false when none is left, which finishes the dialog.
                m_cur_dialog_list.RemoveAt(0);
                has_next_word = ShowNextWords();
            }

            if (!has_next_word)
            {
                FinishDialog();
            }
        }
    }

    void Update()
    {
        // 自动检测打字是否完成
        if (m_cur_talk_step == TalkStep.Typewritting && CurTypewriterEffect != null && !CurTypewriterEffect.IsPlaying)
        {
            // This catches typing that ends without a click. DoFinishTypewritting guards against
            // running twice.
            DoFinishTypewritting();
        }
    }

    private void DoFinishTypewritting()
    {
        // The Stop check ensures that the click path and Update cannot both start WaitToIdle for
        // the same line.
        if (m_cur_talk_step != TalkStep.Stop)
        {
            m_cur_talk_step = TalkStep.Stop;

            StartCoroutine(WaitToIdle());

            if (UILabelTips != null)
            {
                UILabelTips.gameObject.SetActive(true);
            }
        }
    }

    private IEnumerator WaitToIdle()
    {
        yield return new WaitForSeconds(1f);

        // Switches to Idle one second after the text is complete, unless a new line has changed
        // the step in the meantime.
        if (m_cur_talk_step == TalkStep.Stop)
        {
            PlayAnimation("Idle", 1);
        }
    }

    private bool ShowNextWords()
    {
        if (m_cur_dialog_list != null && m_cur_dialog_list.size > 0)
        {
            var cur_dialog = m_cur_dialog_list[0];
            int cur_role_id = cur_dialog.RoleID;
            // A role id of 0 is replaced by the player's master avatar, if one exists; otherwise 0
            // is passed to Talk unchanged.
            if (cur_role_id == 0 && WorldManager.Instance.MyTribeInst.MasterAvatarInst != null)
            {
                cur_role_id = WorldManager.Instance.MyTribeInst.MasterAvatarInst.ProtoID;
            }
            Talk(cur_role_id, cur_dialog.Words);
            return true;
        }

        return false;
    }

    public void FinishDialog()
    {
        m_cur_dialog_list.Clear();

        if (OnDialogFinish != null)
        {
            OnDialogFinish(); // 指示外部关闭 UI
        }

        CloseUI();
    }
}
