// Stand-in for NGUI's buttons, input, bars, grid and the small UI behaviours: they act on the messages (OnClick, OnPress) sent to their object.
using System.Collections.Generic;
using UnityEngine;

// Colours its target widget by state.
public class UIButtonColor : MonoBehaviour
{
    public enum State { Normal, Hover, Pressed, Disabled }

    public GameObject tweenTarget;
    public Color hover = new Color(0.88f, 0.88f, 0.88f, 1f);
    public Color pressed = new Color(0.72f, 0.72f, 0.72f, 1f);
    public Color disabledColor = new Color(0.5f, 0.5f, 0.5f, 1f);

    protected State mState = State.Normal;
    bool mInit;
    Color mDefaultColor = Color.white;

    protected UIWidget targetWidget
    {
        get { return tweenTarget != null ? tweenTarget.GetComponent<UIWidget>() : null; }
    }

    protected void Init()
    {
        if (mInit) return;
        if (tweenTarget == null) tweenTarget = gameObject;
        UIWidget w = targetWidget;
        if (w == null) return;
        mInit = true;
        mDefaultColor = w.color;
        OnInit();
    }

    protected virtual void OnInit() { }

    protected virtual void Awake() { Init(); }

    public Color defaultColor
    {
        get { Init(); return mDefaultColor; }
        set
        {
            Init();
            mDefaultColor = value;
            if (mState == State.Normal && targetWidget != null) targetWidget.color = value;
        }
    }

    public virtual void SetState(State state, bool instant)
    {
        Init();
        mState = state;
        UIWidget w = targetWidget;
        if (w == null) return;
        // NGUI tweens the widget towards the state's colour unless instant is set, whereas this
        // stub ignores instant and sets the colour at once.
        w.color = state == State.Hover ? hover : state == State.Pressed ? pressed :
            state == State.Disabled ? disabledColor : mDefaultColor;
    }

    protected virtual void OnPress(bool isPressed)
    {
        if (enabled && mState != State.Disabled) SetState(isPressed ? State.Pressed : State.Normal, false);
    }
}

// Runs its onClick delegates on a click, with UIButton.current naming it meanwhile.
public class UIButton : UIButtonColor
{
    public static UIButton current;

    public List<EventDelegate> onClick = new List<EventDelegate>();
    string mNormalSprite;

    protected override void OnInit()
    {
        UISprite sprite = tweenTarget.GetComponent<UISprite>();
        if (mNormalSprite == null && sprite != null) mNormalSprite = sprite.spriteName;
    }

    public string normalSprite
    {
        get { Init(); return mNormalSprite; }
        set
        {
            Init();
            mNormalSprite = value;
            UISprite sprite = tweenTarget != null ? tweenTarget.GetComponent<UISprite>() : null;
            if (sprite != null && mState == State.Normal) sprite.spriteName = value;
        }
    }

    public bool isEnabled
    {
        get { return enabled && mState != State.Disabled; }
        set
        {
            enabled = value;
            SetState(value ? State.Normal : State.Disabled, true);
        }
    }

    public override void SetState(State state, bool instant)
    {
        base.SetState(state, instant);
        UISprite sprite = tweenTarget != null ? tweenTarget.GetComponent<UISprite>() : null;
        if (sprite != null && state == State.Normal && mNormalSprite != null) sprite.spriteName = mNormalSprite;
    }

    protected virtual void OnClick()
    {
        if (!isEnabled) return;
        UIButton previous = current;
        current = this;
        EventDelegate.Execute(onClick);
        current = previous;
    }
}

// Sends functionName (with this object as argument) to its target, or to its own object, on its trigger.
public class UIButtonMessage : MonoBehaviour
{
    public enum Trigger { OnClick, OnMouseOver, OnMouseOut, OnPress, OnRelease, OnDoubleClick }

    public GameObject target;
    public string functionName;
    public Trigger trigger = Trigger.OnClick;
    public bool includeChildren;

    void OnClick() { if (trigger == Trigger.OnClick) Send(); }
    void OnDoubleClick() { if (trigger == Trigger.OnDoubleClick) Send(); }
    void OnHover(bool isOver) { if (isOver ? trigger == Trigger.OnMouseOver : trigger == Trigger.OnMouseOut) Send(); }
    void OnPress(bool isPressed) { if (isPressed ? trigger == Trigger.OnPress : trigger == Trigger.OnRelease) Send(); }

    void Send()
    {
        if (!enabled || string.IsNullOrEmpty(functionName)) return;
        GameObject to = target != null ? target : gameObject;
        // NGUI sends with SendMessageOptions.DontRequireReceiver, whereas this stub passes no
        // options, so Unity's default that a receiver is required applies.
        if (includeChildren)
            to.BroadcastMessage(functionName, gameObject);
        else
            to.SendMessage(functionName, gameObject);
    }
}

public class UIInput : MonoBehaviour
{
    public enum OnReturnKey { Default, Submit, NewLine }

    public UILabel label;
    public string defaultText = "";
    public int characterLimit;
    public OnReturnKey onReturnKey = OnReturnKey.Default;
    public int selectionStart;
    public int selectionEnd;
    public bool isSelected;
    // Public so that a clone copies it.
    [HideInInspector] public string mValue = "";

    // The typed text, cut to characterLimit; the label shows it, or defaultText while it is empty.
    public string value
    {
        get { return mValue; }
        set
        {
            mValue = value ?? "";
            if (characterLimit > 0 && mValue.Length > characterLimit) mValue = mValue.Substring(0, characterLimit);
            if (label != null) label.text = mValue.Length > 0 ? mValue : defaultText;
        }
    }

    public string text
    {
        get { return value; }
        set { this.value = value; }
    }
}

// A value from 0 to 1; a change runs onChange, releasing a drag calls onDragFinished.
public class UIProgressBar : MonoBehaviour
{
    public delegate void OnDragFinished();

    public List<EventDelegate> onChange = new List<EventDelegate>();
    public OnDragFinished onDragFinished;
    // Public so that a clone copies it.
    [HideInInspector] public float mValue = 1f;

    public float value
    {
        get { return mValue; }
        set
        {
            float v = Mathf.Clamp01(value);
            // NGUI's setter also redraws the bar's foreground and thumb and sets
            // UIProgressBar.current while onChange runs, whereas this stub only stores the clamped
            // value and runs onChange.
            if (v == mValue) return;
            mValue = v;
            EventDelegate.Execute(onChange);
        }
    }

    protected virtual void OnPress(bool isPressed)
    {
        if (!isPressed && onDragFinished != null) onDragFinished();
    }
}

public class UISlider : UIProgressBar { }

public class UIScrollBar : UIProgressBar { }

// Lays its children out in cells, line by line.
public class UIGrid : MonoBehaviour
{
    public enum Arrangement { Horizontal, Vertical }

    public Arrangement arrangement = Arrangement.Horizontal;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public int maxPerLine;
    public bool hideInactive = true;
    public bool repositionNow;

    void Start() { Reposition(); }

    void Update()
    {
        if (!repositionNow) return;
        repositionNow = false;
        Reposition();
    }

    public void Reposition()
    {
        int i = 0;
        foreach (Transform child in transform)
        {
            if (hideInactive && !child.gameObject.activeSelf) continue;
            int along = maxPerLine > 0 ? i % maxPerLine : i;
            int line = maxPerLine > 0 ? i / maxPerLine : 0;
            float z = child.localPosition.z;
            child.localPosition = arrangement == Arrangement.Horizontal
                ? new Vector3(cellWidth * along, -cellHeight * line, z)
                : new Vector3(cellWidth * line, -cellHeight * along, z);
            ++i;
        }
    }
}

// Moves its object so that a child comes to the centre (the parent's origin), then calls onFinished.
public class UICenterOnChild : MonoBehaviour
{
    public float springStrength = 8f;
    public SpringPosition.OnFinished onFinished;

    public void CenterOn(Transform target)
    {
        if (target == null) return;
        // The target's position in the parent's space.
        Vector3 offset = target.localPosition;
        for (Transform t = target.parent; t != null && t != transform.parent; t = t.parent)
            offset = t.localPosition + t.localRotation * Vector3.Scale(t.localScale, offset);
        // NGUI centres by springing the enclosing scroll view's panel with SpringPanel, whereas
        // this stub springs this object itself with SpringPosition.
        SpringPosition sp = SpringPosition.Begin(gameObject, transform.localPosition - offset, springStrength);
        sp.onFinished = Finished;
    }

    void Finished()
    {
        if (onFinished != null) onFinished();
    }
}

public class UIPlaySound : MonoBehaviour
{
    public enum Trigger { OnClick, OnMouseOver, OnMouseOut, OnPress, OnRelease }

    public AudioClip audioClip;
    public Trigger trigger = Trigger.OnClick;
    public float volume = 1f;
    public float pitch = 1f;

    void OnClick() { if (trigger == Trigger.OnClick) Play(); }
    void OnHover(bool isOver) { if (isOver ? trigger == Trigger.OnMouseOver : trigger == Trigger.OnMouseOut) Play(); }
    void OnPress(bool isPressed) { if (isPressed ? trigger == Trigger.OnPress : trigger == Trigger.OnRelease) Play(); }

    void Play()
    {
        if (enabled) NGUITools.PlaySound(audioClip, volume, pitch);
    }
}

// Shows the atlas sprites whose names start with namePrefix one after another, framesPerSecond a second.
public class UISpriteAnimation : MonoBehaviour
{
    public int framesPerSecond = 30;
    public string namePrefix = "";
    public bool loop = true;

    UISprite mSprite;
    List<string> mFrames = new List<string>();
    int mIndex;
    float mDelta;
    bool mActive = true;

    public bool isPlaying { get { return enabled && mActive; } }

    void Start() { RebuildFrames(); }

    void RebuildFrames()
    {
        mSprite = GetComponent<UISprite>();
        mFrames.Clear();
        if (mSprite != null && mSprite.atlas != null)
            foreach (string name in mSprite.atlas.spriteNames)
                if (name.StartsWith(namePrefix)) mFrames.Add(name);
        mFrames.Sort(string.CompareOrdinal);
    }

    void Update()
    {
        if (!mActive || mFrames.Count < 2 || framesPerSecond <= 0) return;
        mDelta += Time.deltaTime;
        float rate = 1f / framesPerSecond;
        // NGUI advances at most one frame per Update, whereas this stub steps through every frame
        // whose time has passed, so a long delta skips frames.
        while (mDelta >= rate && mActive)
        {
            mDelta -= rate;
            if (++mIndex >= mFrames.Count)
            {
                mIndex = loop ? 0 : mFrames.Count - 1;
                mActive = loop;
            }
        }
        mSprite.spriteName = mFrames[mIndex];
    }

    public void Reset()
    {
        RebuildFrames();
        mActive = true;
        mIndex = 0;
        mDelta = 0f;
        if (mSprite != null && mFrames.Count > 0) mSprite.spriteName = mFrames[0];
    }
}

// Types out its label's text, charsPerSecond characters a second, from Reset() on.
public class TypewriterEffect : MonoBehaviour
{
    public int charsPerSecond = 20;

    UILabel mLabel;
    string mFullText = "";
    float mShown;
    bool mPlaying;

    public bool IsPlaying { get { return mPlaying; } }

    public void Reset()
    {
        mLabel = GetComponent<UILabel>();
        mFullText = mLabel != null ? mLabel.text : "";
        mShown = 0f;
        mPlaying = mFullText.Length > 0;
        if (mLabel != null) mLabel.text = "";
    }

    void Update()
    {
        if (!mPlaying) return;
        mShown += System.Math.Max(1, charsPerSecond) * RealTime.deltaTime;
        int n = System.Math.Min(mFullText.Length, Mathf.FloorToInt(mShown));
        // NGUI's typewriter starts when the component is enabled and steps over BBCode tags as one
        // unit, whereas this stub cuts the text at a plain character count, so a tag can be shown
        // half-typed.
        mLabel.text = mFullText.Substring(0, n);
        if (n >= mFullText.Length) mPlaying = false;
    }

    public void Finish()
    {
        if (mLabel != null) mLabel.text = mFullText;
        mPlaying = false;
    }
}
