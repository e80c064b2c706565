/*
 * Base for a radial building menu whose items sit around a circle ItemIntevalAng degrees apart,
 * rotate together, and are visible only inside one quadrant. Awake points the screen-click message
 * at an "OnClickInfo" method on this object and creates empty background and item lists. Start
 * sets the angle range, adds the right margin, applies a zero rotation to set the initial
 * visibility, and places one grade background per building grade. OnDrag is an empty virtual for
 * subclasses.
 */
using UnityEngine;

public class UIBuildingMenu:UIBuilding
{
    // Data
    protected BetterList<GameObject> m_bg_obj_list;     // 图标底板列表  
    protected BetterList<UIBuildingItemContainer> m_item_obj_list;   // 物品图标列表

    protected float m_cur_dir;
    protected float m_cur_ang;
    protected float m_start_ang;
    protected float m_end_ang;
    protected float m_delta_ang;
    protected bool m_draging;

    // Prefabs
    public GameObject BGRoot;
    public GameObject ItemRoot;

	public GameObject LeftMargin;
	public GameObject RightMargin;

	public GameObject PrefatLeftMargin;
	public GameObject PrefatRightMargin;

    public GameObject PrefabItemBG;
    public GameObject PrefabItemContainer;
    public GameObject PrefabItem;
    public GameObject PrefabGradeStar;

    public UIButtonMessage UIBtnMsgInfo;        // 屏幕点击


    public float ItemIntevalAng = 30;           // 图标间隔(度)
    public float DragSpring = 10;


    protected override void Awake()
    {
        base.Awake();
        if (UIBtnMsgInfo != null)
        {
            UIBtnMsgInfo.target = gameObject;
            // UIButtonMessage calls by name, so this object needs a method named OnClickInfo to
            // receive screen clicks.
            UIBtnMsgInfo.functionName = "OnClickInfo";
        }
        m_bg_obj_list = new BetterList<GameObject>();
        m_item_obj_list = new BetterList<UIBuildingItemContainer>();
        m_draging = false;
    }

    protected override void Start()
    {
        base.Start();
        m_start_ang = 0f;
        // The angle range spans one interval per item; for example, 4 items at 30 degrees give 0
        // to 120.
        m_end_ang = m_item_obj_list.size * ItemIntevalAng;
        if (PrefatRightMargin != null && RightMargin != null)
        {
            GameObject r_margin = Common.CreateObject(PrefatRightMargin, RightMargin);
            r_margin.transform.localRotation = Quaternion.identity;
        }
        RotateItems(0f);

        float base_ang = 30;
        if (PrefabItemBG != null && PrefabGradeStar != null && OwnerBuilding != null && OwnerBuilding.MyInst != null)
        {
            for (int i = 0; i < OwnerBuilding.MyInst.Grade; i++)
            {
                GameObject itembg_obj = Common.CreateObject(PrefabItemBG, gameObject);
                // Background i is turned to 30 minus i intervals; with the default 30 that gives
                // 30, 0, -30 and so on, one per grade.
                itembg_obj.transform.Rotate(new Vector3(0, 0, 1), base_ang - ItemIntevalAng * i);

                UIBuildingItemContainer item_container = itembg_obj.GetComponent<UIBuildingItemContainer>();
                item_container.Create(PrefabGradeStar, i);
            }
        }
    }

    protected override void Update()
    {
        base.Update();
    }

    public virtual void OnDrag(Vector2 delta)
    {
    }

    private void RotateItems(float ang)
    {
        // m_cur_ang keeps the total rotation applied so far.
        m_cur_ang += ang;
        for (int i = 0; i < m_item_obj_list.size; i++)
        {
            // The background list is indexed by the item index, so when it is non-empty it needs
            // at least as many entries as the item list.
            if (m_bg_obj_list.size > 0)
            {
                m_bg_obj_list[i].gameObject.transform.Rotate(new Vector3(0, 0, 1), ang);
            }
            if (m_item_obj_list.size > 0)
            {
                m_item_obj_list[i].gameObject.transform.Rotate(new Vector3(0, 0, 1), ang);
                // The opposite turn on the inner item object cancels the container's spin, so the
                // icon keeps its orientation while it orbits.
                m_item_obj_list[i].CurItemObj.transform.Rotate(new Vector3(0, 0, 1), -ang);

                Vector3 cur_ang = m_item_obj_list[i].gameObject.transform.localRotation.eulerAngles;
                // Unity reports Euler angles from 0 to 360, so an item at -30 degrees reads 330
                // and is hidden, and one at exactly 0 is hidden too.
                if (cur_ang.z > 0 && cur_ang.z < 90)
                {
                    m_item_obj_list[i].SetItemVisible(true);
                }
                else
                {
                    m_item_obj_list[i].SetItemVisible(false);
                }
            }
        }
    }

    /// <summary>
    /// Releasing the press clears the drag flag, while pressing does not set it here.
    /// </summary>
    private void OnPress(bool press)
    {
        if (!press)
        {
            m_draging = press;
        }
    }
}
