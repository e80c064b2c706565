/*
 * Shows a pointing hand that guides the player toward either a world object (SetTarget) or a UI
 * button (SetUITarget). For a world object it sits above the object, flashes its mesh, closes when
 * that object reports a click and then notifies OnIndicatorDestroy. For a button it parents itself
 * to the button, tints it in a loop and, unless permanent, closes when that button is clicked.
 * Each animation cycle runs PlayAnimation, then the drag tween or a Duration wait, then
 * OnTweenPositionFinish, which starts the next cycle or plays the click. OnDestroy removes the
 * tint, the flash and the click subscription.
 */
using System.Collections;
using UnityEngine;

public class UIHelpIndicator : MonoBehaviour
{
    /// <summary>
    /// Seconds one cycle lasts when there is no drag tween, since WaitToAnimFinish waits this long
    /// before ending the cycle.
    /// </summary>
    public float Duration = 1f;
    /// <summary>
    /// Seconds between the start of a click and the button scale pop plus click effect.
    /// </summary>
    public float EffectDelay = 0.5f;
    public DgtOnDestroy OnIndicatorDestroy;
    public DgtOnAnimationFinish OnAnimationFinish;
    public UISprite UISpriteHand;
    public UIPanel UIPanelThis;
    public TweenPosition TweenPositionStart;
    public EffectBase PrefabEffectClick;
    /// <summary>
    /// When false, the click plays at the start of each cycle and the cycle restarts as soon as the
    /// drag ends. When true, the click plays after the drag, and the next cycle starts only when
    /// the bound click effect instance destroys itself.
    /// </summary>
    public bool ClickAfterTweenPosition = false;
    [HideInInspector]
    public GameBehaviour MyTarget;

    private bool m_point_left = true;
    private GameObject m_cur_effect_obj;
    private TweenPosition m_tp_dragging;
    private UISpriteAnimation m_sprite_anim;
    private Vector3 m_tp_dragging_to;
    private UIButton MyUITarget;
    /// <summary>
    /// Makes CloseUI request Destroy at most once, since Destroy is deferred and the object stays
    /// reachable until the frame ends.
    /// </summary>
    private bool m_has_destroy = false;
    private GameObject m_cur_effect_root;

    /// <summary>
    /// Set by PlayAnimation. Its original scale and the hand's original position are cached only on
    /// the first call with a non-null button, so every cycle restores from the same baseline.
    /// </summary>
    private GameObject m_cur_button_obj;
    private Vector3 m_org_button_scale;
    private Vector3 m_org_hand_pos;
    
    public delegate void DgtOnDestroy(GameBehaviour target);
    public delegate void DgtOnAnimationFinish();

    void Awake()
    {
        TweenPosition tp = GetComponentInChildren<TweenPosition>();
        if (tp != null)
        {
            // Tween group 9 marks the drag tween. Its destination is cached so later cycles can
            // offset from the original, and it stays disabled until PlayAnimation starts it.
            if (tp.tweenGroup == 9)
            { 
                m_tp_dragging = tp;
                m_tp_dragging_to = m_tp_dragging.to;
                EventDelegate.Add(m_tp_dragging.onFinished, this.OnTweenPositionFinish);
                tp.enabled = false;
            }
            else if(tp.tweenGroup == 10)
            { 
                // A group 10 tween is only disabled so that it does not play on its own.
                tp.enabled = false;
            }
        }

        m_sprite_anim = GetComponentInChildren<UISpriteAnimation>();
        if (m_sprite_anim != null)
        {
            // Kept off until PlayClick or SetUITarget turns the sprite animation on.
            m_sprite_anim.enabled = false;
        }
    }

    void OnDestroy()
    {
        if (MyUITarget != null)
        { 
            TweenColor tc = MyUITarget.gameObject.GetComponent<TweenColor>();
            // Group 101 marks the tint configured by SetUITarget. This includes a TweenColor that
            // already existed and was reused there, which is removed here as well.
            if (tc != null && tc.tweenGroup == 101)
            {
                GameObject.Destroy(tc);
            }
        }
        if (MyTarget != null)
        {
            MyTarget.OnBehaviourOnClick -= OnBehaviourOnClick;
            if (MyTarget.CurMeshColor != null)
            {
                MyTarget.CurMeshColor.StopFlash();
                MyTarget.CurMeshColor.RevertShader();
            }
        }
    }

    public void SetTarget(GameBehaviour target)
    {
        if (MyTarget != null && MyTarget.gameObject == target)
        {
            return;
        }
        if (target != null && MyTarget != target)
        {
            MyTarget = target;
            MyTarget.OnBehaviourOnClick += OnBehaviourOnClick;
            // Example: CurWorldPos (100, 200) with BodyRect (40, 60) gives (100, 260). For a
            // FarmBlock that becomes (120, 230), centring the hand on the block. Any y above 300
            // is then clamped to 300.
            float x = target.CurWorldPos.x;
            float y = target.CurWorldPos.y + target.BodyRect.y;
            if (target is FarmBlock)
            {
                x += (target.BodyRect.x / 2);
                y -= (target.BodyRect.y / 2);
            }

            //y最大为300，避免任务追踪文字被遮住
            if (y > 300.0f)
            {
                y = 300.0f;
            }
            // Depth comes from the UI layer so the hand draws in that layer's plane.
            transform.localPosition = new Vector3(x, y, Common.Instance.UILayer.transform.localPosition.z);
            if (MyTarget.CurMeshColor != null)
            {
                MyTarget.CurMeshColor.StartFlash(MeshColor.BlendMode.Plus, Color.white, new Color(0.2f, 0.2f, 0f, 1f), 1f, 0f, true);
            }

            //播放动画
            PlayAnimation(null);
        }
    }

    public void CloseUI()
    {
        if (!m_has_destroy)
        { 
            Destroy(gameObject);
            m_has_destroy = true;
        }
    }

    public void SetUITarget(UIButton target, bool point_left, Vector3 pos, bool permanent)
    {
        // Re-targeting the same button is ignored. A null target falls through to CloseUI.
        if (MyUITarget != null && MyUITarget == target)
        {
            return;
        }
        m_point_left = point_left;
        bool has_taget = false;
        MyUITarget = target;
        if (MyUITarget != null)
        {
            has_taget = true;
            // Fallback width used when the button has no tween target widget. It sets how far the
            // hand is offset sideways.
            float target_width = 100f;
            if (MyUITarget.tweenTarget != null)
            {
                UIWidget widget = MyUITarget.tweenTarget.GetComponent<UIWidget>();
                if (widget != null)
                {
                    target_width = widget.width;
                    if (UIPanelThis != null && widget.panel != null)
                    {
                        // Two above the target's panel keeps the hand in front of the button.
                        UIPanelThis.depth = widget.panel.depth + 2;
                    }
                    else if (UIPanelThis != null)
                    {
                        // This branch runs when the target's widget has no panel.
                        UIPanelThis.depth = NGUITools.CalculateNextDepth(widget.gameObject) + 2;
                    }
                    TweenColor tc = target.gameObject.GetComponent<TweenColor>();
                    if (tc == null)
                    {
                        tc = target.gameObject.AddComponent<TweenColor>();
                    }
                    tc.tweenGroup = 101;
                    tc.style = UITweener.Style.Loop;
                    tc.from = Color.white;
                    tc.to = Color.yellow;
                    tc.duration = 1;
                    // The curve rises 0→1→0 over the one-second duration, so with Loop style the
                    // button pulses white→yellow→white.
                    Keyframe k1 = new Keyframe(0f, 0f);
                    Keyframe k2 = new Keyframe(0.5f, 1f);
                    Keyframe k3 = new Keyframe(1f, 0f);
                    tc.animationCurve = new AnimationCurve(k1, k2, k3);
                }
            }

            // Example: widget width 200 gives w_off 50. Pointing left moves pos.x by +50 plus the
            // hand width and mirrors the sprite. Otherwise pos.x moves by −50.
            float w_off = (target_width / 4);
            if (point_left)
            {
                pos += new Vector3(w_off + UISpriteHand.width, 0f, 0f);
                UISpriteHand.flip = UIBasicSprite.Flip.Horizontally;
            }
            else
            {
                pos += new Vector3(-w_off, 0f, 0f);
            }
            // Parenting to the button makes pos a local offset from it and lets the hand follow
            // the button.
            this.transform.parent = target.transform;
            if (TweenPositionStart != null)
            {
                // The hand flies in from an offset built from the camera-to-button vector scaled
                // by RootScale, and ends at pos.
                Vector3 start = (WorldManager.Instance.MainCameraTransform.position - target.transform.position) * WorldManager.Instance.RootScale;
                TweenPositionStart.ResetToBeginning();
                TweenPositionStart.from = start;
                TweenPositionStart.to = pos;
                TweenPositionStart.PlayForward();
            }
            else
            {
                this.transform.localPosition = pos;
            }

            if (m_sprite_anim != null)
            {
                m_sprite_anim.Reset();
                m_sprite_anim.loop = true;
                m_sprite_anim.enabled = true;
                m_cur_effect_root = target.gameObject;
                // Spawns a click effect under the button 0.5 s from now and then every second.
                // Each spawn replaces the previous instance.
                InvokeRepeating("WaitToCreateEffect", 0.5f, 1f);
            }

            if (!permanent)
            {
                // Only non-permanent indicators close on the button's click.
                EventDelegate.Add(MyUITarget.onClick, OnUITargetClick);
            }
        }

        if (!has_taget)
        {
            CloseUI();
        }
    }

    void WaitToCreateEffect()
    {
        PlayEffectClick(false, m_cur_effect_root);
    }

    void PlayEffectClick(bool bind_anim, GameObject root)
    {
        if (PrefabEffectClick != null)
        {
            // Only one click effect exists at a time.
            if (m_cur_effect_obj != null)
            {
                Destroy(m_cur_effect_obj);
            }
            m_cur_effect_obj = Common.CreateObject(PrefabEffectClick.gameObject, root);
            if (bind_anim)
            {
                // The bound callback lets the effect's own destruction drive the next cycle when
                // ClickAfterTweenPosition is set.
                m_cur_effect_obj.GetComponent<EffectBase>().OnEffectInstDestroy = OnEffectClickDestroy;
            }
        }
    }

    void OnUITargetClick()
    {
        // UIButton.current is the button whose onClick is firing, so clicks routed from other
        // buttons are ignored.
        if (MyUITarget != null && UIButton.current.gameObject == MyUITarget.gameObject)
        {
            if (this.gameObject != null)
            {
                EventDelegate.Remove(MyUITarget.onClick, OnUITargetClick);
                CloseUI();
            }
        }
    }

    public void SetTarget(GameBehaviour target, bool bind_camera)
    {
        SetTarget(target);
        if(bind_camera)
        {
            // For a Makeup, the camera follows its Owner instead of the Makeup itself.
            if(target is Makeup)
            {
                WorldManager.Instance.SetBindingCamera(((Makeup)target).Owner, 0.5f);
            }
            else
            {
                WorldManager.Instance.SetBindingCamera(target, 0.5f);
            }
        }
    }

    public void PlayAnimation(GameObject target)
    {
        if (target != null && m_cur_button_obj == null)
        {
            m_org_button_scale = target.transform.localScale;
            if (UISpriteHand != null)
            {
                m_org_hand_pos = UISpriteHand.gameObject.transform.localPosition;
            }
        }
        m_cur_button_obj = target;

        if (m_cur_button_obj != null)
        {
            // Undoes the 1.2× pop left by the previous cycle's TweenScale.
            m_cur_button_obj.transform.localScale = m_org_button_scale;
            Vector3 inner_off = new Vector3(-16f, 16f, 0f);
            if (UISpriteHand != null)
            {
                // The (-16,16) nudge is applied to the hand position cached on the first call, so
                // the hand sprite stays in place across cycles. The drag target is set absolutely
                // from the cached value as well.
                UISpriteHand.gameObject.transform.localPosition = m_org_hand_pos + inner_off;
            }
            if (m_tp_dragging != null)
            {
                // Example: a cached drag target of (0, 0) becomes (−16, 16), applied absolutely so
                // the offset never accumulates.
                m_tp_dragging.to = m_tp_dragging_to + inner_off;
            }
        }

        if (m_sprite_anim != null)
        {
            m_sprite_anim.Reset();
            m_sprite_anim.enabled = false;
        }

        if (!ClickAfterTweenPosition)
        {
            PlayClick();
        }

        if (m_tp_dragging != null)
        {
            // The drag tween's onFinished, hooked in Awake, calls OnTweenPositionFinish. Without a
            // drag tween, a timed coroutine ends the cycle instead.
            m_tp_dragging.ResetToBeginning();
            m_tp_dragging.PlayForward();
        }
        else
        {
            StartCoroutine(WaitToAnimFinish());
        }
    }

    void PlayClick()
    {
        if (m_sprite_anim != null)
        {
            m_sprite_anim.Reset();
            m_sprite_anim.enabled = true;
        }
        StartCoroutine(WaitToClickEffect());
    }

    IEnumerator WaitToClickEffect()
    {
        yield return new WaitForSeconds(EffectDelay);
        if (m_cur_button_obj != null)
        {
            // A fresh TweenScale is added on every click and pops the button once from its
            // original scale to 1.2× over 0.3 s.
            TweenScale ts = m_cur_button_obj.AddComponent<TweenScale>();
            ts.from = m_org_button_scale;
            ts.to = m_org_button_scale * 1.2f;
            ts.duration = 0.3f;
            ts.style = UITweener.Style.Once;
        }
        // The effect is spawned under the indicator and bound, so its destruction reaches
        // OnEffectClickDestroy.
        PlayEffectClick(true, this.gameObject);
    }

    IEnumerator WaitToAnimFinish()
    {
        yield return new WaitForSeconds(Duration);
        OnTweenPositionFinish();
    }

    void OnTweenPositionFinish()
    {
        if (OnAnimationFinish != null)
        {
            // Raised once per finished cycle, before the next cycle or click starts.
            OnAnimationFinish();
        }
        if (!ClickAfterTweenPosition)
        {
            PlayAnimation(m_cur_button_obj);
        }
        else
        {
            PlayClick();
        }
    }

    void OnEffectClickDestroy()
    {
        if (ClickAfterTweenPosition)
        {
            PlayAnimation(m_cur_button_obj);
        }
    }

    void OnBehaviourOnClick(GameBehaviour target)
    {
        // The event can report other behaviours, so only a click on the tracked target finishes
        // the indicator.
        if (MyTarget == target)
        {
            FinishIndicator();
        }
    }

    void FinishIndicator()
    {
        // Destroy is deferred, so MyTarget is still valid when the callback runs.
        CloseUI();
        if (OnIndicatorDestroy != null)
        {
            OnIndicatorDestroy(MyTarget);
        }
    }
}
