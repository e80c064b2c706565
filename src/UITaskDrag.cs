using UnityEngine;

/// <summary>
/// Pans and zooms the task board map. The map's local position is minus the map point at the
/// screen centre; the zoom scales the map's parent, so halfScreenSize / CurScale map units are
/// visible on each side. Panning keeps the view inside the borders from UpdateRectBorders, which
/// start as the whole picture.
/// </summary>
public class UITaskDrag : MonoBehaviour
{
    public delegate void DgtOnTaskBoardOnClick();
    public static DgtOnTaskBoardOnClick OnTaskBoardOnClick;

    public delegate void DgtOnTaskBoardOnDrag(bool on_drag);
    public static DgtOnTaskBoardOnDrag OnTaskBoardOnDrag;

    public Vector2 PicSizeHalf = new Vector2(1024f, 1024f);
    public float MinScale = 0.5f;
    public float StartZoom = 1f;

    [HideInInspector]
    public float CurScale = 1f;

    private Transform mTrans;
    private float m_left;
    private float m_right;
    private float m_top;
    private float m_bottom;
    private bool m_dragged;
    private float m_from_scale;
    private float m_to_scale;
    private float m_scale_time;
    private float m_scale_duration;

    public Transform cachedTransform
    {
        get
        {
            if (mTrans == null)
            {
                mTrans = transform;
            }
            return mTrans;
        }
    }

    /// <summary>
    /// Half the screen in UI units.
    /// </summary>
    public Vector2 halfScreenSize
    {
        get { return new Vector2(Screen.width, Screen.height) * WorldManager.Instance.CurAspect / 2f; }
    }

    void Awake()
    {
        m_left = -PicSizeHalf.x;
        m_right = PicSizeHalf.x;
        m_top = PicSizeHalf.y;
        m_bottom = -PicSizeHalf.y;

        // Only scaled here; the position is kept inside the borders from the first move on.
        CurScale = StartZoom;
        SetParentScale();
    }

    void Update()
    {
        if (m_scale_time < m_scale_duration)
        {
            m_scale_time += Time.deltaTime;
            ApplyScale(m_from_scale + (m_to_scale - m_from_scale) * Mathf.Clamp01(m_scale_time / m_scale_duration));
        }
    }

    /// <summary>
    /// A press stops a running Switch2Pos. Releasing after a drag ends the drag; releasing without
    /// one is a click on the board.
    /// </summary>
    public void OnPress(bool pressed)
    {
        if (pressed)
        {
            m_dragged = false;
            SpringPosition spring = GetComponent<SpringPosition>();
            if (spring != null)
            {
                spring.enabled = false;
            }
        }
        else if (m_dragged)
        {
            if (OnTaskBoardOnDrag != null)
            {
                OnTaskBoardOnDrag(false);
            }
        }
        else if (OnTaskBoardOnClick != null)
        {
            OnTaskBoardOnClick();
        }
    }

    public void OnDrag(Vector2 delta)
    {
        if (!m_dragged)
        {
            m_dragged = true;
            if (OnTaskBoardOnDrag != null)
            {
                OnTaskBoardOnDrag(true);
            }
        }

        // Screen pixels to UI units, then to map units at the current zoom.
        Vector3 move = delta * WorldManager.Instance.CurAspect / CurScale;
        cachedTransform.localPosition = ClampPos(cachedTransform.localPosition + move);
    }

    /// <summary>
    /// Zooms to scale, never below MinScale, over time seconds.
    /// </summary>
    public void ScaleMap(float scale, float time)
    {
        m_from_scale = CurScale;
        m_to_scale = scale < MinScale ? MinScale : scale;
        m_scale_time = 0;
        m_scale_duration = time;
        if (time <= 0)
        {
            ApplyScale(m_to_scale);
        }
    }

    /// <summary>
    /// Springs the map so that pos, a point of the map, comes to the screen centre as far as the
    /// borders allow.
    /// </summary>
    public SpringPosition Switch2Pos(Vector3 pos, float strength)
    {
        Vector3 target = ClampPos(new Vector3(-pos.x, -pos.y, cachedTransform.localPosition.z));
        return SpringPosition.Begin(gameObject, target, strength);
    }

    public void UpdateRectBorders(int left, int right, int top, int bottom)
    {
        m_left = left;
        m_right = right;
        m_top = top;
        m_bottom = bottom;

        cachedTransform.localPosition = ClampPos(cachedTransform.localPosition);
    }

    private void ApplyScale(float scale)
    {
        CurScale = scale;
        SetParentScale();
        cachedTransform.localPosition = ClampPos(cachedTransform.localPosition);
    }

    private void SetParentScale()
    {
        if (cachedTransform.parent != null)
        {
            cachedTransform.parent.localScale = new Vector3(CurScale, CurScale, 1f);
        }
    }

    /// <summary>
    /// A window narrower than the view is centred.
    /// </summary>
    private Vector3 ClampPos(Vector3 pos)
    {
        Vector2 half = halfScreenSize / CurScale;
        pos.x = -ClampCentre(-pos.x, m_left + half.x, m_right - half.x);
        pos.y = -ClampCentre(-pos.y, m_bottom + half.y, m_top - half.y);
        return pos;
    }

    private static float ClampCentre(float centre, float min, float max)
    {
        if (min > max)
        {
            return (min + max) / 2f;
        }
        return Mathf.Clamp(centre, min, max);
    }
}
