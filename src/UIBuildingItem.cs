/*
 * Base behaviour for building menu icons. Awake links the NGUI button's click to the virtual
 * OnClickButton. NGUI's OnPress starts a press timer that Update advances, and crossing the hold
 * threshold raises the static OnHoldPressItem for ObjectID. Enable and SetVisible only change the
 * icon tint and show or hide the label, mesh or icon.
 */
using UnityEngine;

/// <summary>
/// Menu icon that tells a tap from a long press. Holding for more than 0.5 s fires OnHoldPressItem
/// once per press, and its release fires it again with hold = false.
/// </summary>
public class UIBuildingItem : MonoBehaviour
{
    public delegate void DgtOnHoldPressItem(bool hold, int id);
    public static DgtOnHoldPressItem OnHoldPressItem;

    public UIButton UIBtnMsgClick;
    public UISprite UISpriteIcon;
    public UILabel UILabelName;

    public GameObject ModelRoot;
    public Shader ItemShader;
    protected MeshColor m_cur_mesh_color = null; 
    protected GameObject m_cur_mesh_obj = null;//缓存mesh 
    protected MeshRenderer[] m_cur_mesh_renders = null;

    public Color ColorEnable = new Color(1, 1, 1, 1);
    public Color ColorDisable = new Color(0, 0, 0, 1);

    [HideInInspector]
    public UIGameBehavier OwnerUI = null;
    [HideInInspector]
    public Building OwnerBuilding = null;
    [HideInInspector]
    public int ObjectID = 0;
    public bool Visible = true;

    private Color m_org_color = Color.white;

    protected bool m_draged_out = false;
    protected bool m_cur_enable = true;
    protected bool m_is_press = false;
    protected float m_cur_press_time = 0;

    /// <summary>
    /// The setter acts only on a change, tinting the icon white when enabled and black when
    /// disabled.
    /// </summary>
    public bool Enable
    {
        get { return m_cur_enable; }
        set
        {
            if (m_cur_enable != value)
            {
                m_cur_enable = value;
                if (m_cur_enable)
                {
                    if (UISpriteIcon != null) UISpriteIcon.color = Color.white;
                }
                else
                {
                    if (UISpriteIcon != null) UISpriteIcon.color = Color.black;
                }
            }
        }
    }

    protected bool m_is_hold = false; 

    protected virtual void Awake()
    {
        if (UILabelName != null) m_org_color = UILabelName.color;
        m_cur_mesh_renders = new MeshRenderer[0]; 
        if (UIBtnMsgClick == null)
            UIBtnMsgClick = GetComponent<UIButton>();
        if (UIBtnMsgClick!=null)
        {
            // NGUI finds the handler by the name "OnClickButton", so renaming that method breaks
            // the click link without an error.
            EventDelegate evt_value = new EventDelegate(this, "OnClickButton"); 
            UIBtnMsgClick.onClick.Add(evt_value);
        }
    }

    public virtual void Create(GameBehaviour owner, UIGameBehavier owner_ui, int id)
    {
        OwnerBuilding = owner as Building;
        OwnerUI = owner_ui;
        ObjectID = id; 
        // Clearing press and hold lets a reused item start without a stale long press.
        m_is_press = false;
        m_is_hold = false;
    }

    protected virtual void Start()
    {
    }

    protected virtual void OnDestroy()
    {
    }

    protected virtual void Update()
    {
        // Time builds up only while the item is pressed, not dragged out and not yet holding.
        // After 0.5 s DoHoldItemAction(true) fires once, because it sets m_is_hold and clears
        // m_is_press.
        if (m_is_press && !m_draged_out && !m_is_hold)
        {
            m_cur_press_time += Time.deltaTime;
            if (m_cur_press_time > 0.5f)
            {
                DoHoldItemAction(true); 
            }
        }
    }

    
    protected virtual void DoHoldItemAction(bool hold)
    {
        m_is_hold = hold;
        if (OnHoldPressItem != null) OnHoldPressItem(m_is_hold, ObjectID);
        if(m_is_hold)
        {           
            m_is_press = false;
        }
    }

    protected virtual void OnPress(bool press)
    {
        // Disabled items ignore both press and release.
        if (!Enable) return; 
        m_is_press = press;
        if (press)
        {
            m_cur_press_time = 0;
        }
        else
        {
            // A release sends hold = false only if a hold was raised, so a short tap fires nothing
            // here.
            if(m_is_hold)
            {
                DoHoldItemAction(false);
            }
        }
    }

    protected virtual void DoFlashing()
    {
        // Flashing needs OwnerBuilding from Create and runs only when the building has a
        // MeshColor.
        if (OwnerBuilding.CurMeshColor != null)
        {//开始转色
            OwnerBuilding.CurMeshColor.StartFlash(MeshColor.BlendMode.Plus, new Color(0.75f, 0.75f, 0.75f, 1), new Color(1, 1, 1, 0.5f), 0.75f, 0);
        }
    }

    protected virtual void FinishFlashing()
    {
        if(OwnerBuilding.CurMeshColor!=null)
        {
            OwnerBuilding.CurMeshColor.StopFlash();
        }
    }

    public virtual void SetVisible(bool visible)
    {
        Visible = visible;

        if (UILabelName != null)
            UILabelName.gameObject.SetActive(visible);
        // When a mesh is present, the icon sprite stays hidden whatever the visible value is;
        // otherwise the sprite follows visible.
        if (m_cur_mesh_obj != null)
        {
            m_cur_mesh_obj.gameObject.SetActive(visible);
            if (UISpriteIcon!=null && UISpriteIcon.gameObject.activeSelf)
                UISpriteIcon.gameObject.SetActive(false);
        }
        else
        {
            if (UISpriteIcon!=null)
                UISpriteIcon.gameObject.SetActive(visible);
        }
    }

    protected virtual void OnClickButton()
    {
    }
}
