/*
 * Handles an item that the player drags to the right out of the building's item bar to drop it on
 * a placement slot. OnDrag adds up movement. Once the x total passes 150, the item moves to the UI
 * layer, a slot and an effect indicator are spawned, the owner UI is hidden, and the item follows
 * the finger. Entering or leaving the slot's collider switches m_is_triggered and the flashing.
 * The action fires on release in OnPress, or in Update when ActionOnRelease is false.
 * DoTriggerAction only sets m_wait_to_destroy, and the next Update destroys the item and closes
 * the owner UI; a release away from the slot calls FinishAction instead.
 */
using UnityEngine;

public class UIBuildingDragItem : UIBuildingItem {
    public delegate void DgtOnClickItem(UIBuildingDragItem item);
    public delegate void DgtOnDragOut(GameBehaviour owner);
    /* 静态变量 */
    public static DgtOnDragOut OnDragOut = null;
    /// <summary>
    /// Per-instance handler, called on click only while the item is enabled.
    /// </summary>
    public DgtOnClickItem OnClickItem = null;
    public AudioClip AudioOnDrag = null;
    /* 预设值 */
    public GameObject PrefabUISlot;                 // 占位体Prefab
    public GameObject PrefabEffectIndicator;        // 设备特效体Prefab
    public GameObject PriceRoot;
    public GameObject PrefabPriceItem;              // 数量Prefab
    public GameObject PrefabLockItem;
    public UILabel UILabelNums;
    public bool ClipModel = true;                 // 是否裁剪模型（默认为true）
    /// <summary>
    /// After Create, m_org_scale is one times this value; dragging out divides it back out, so the
    /// dragged mesh is at scale 1 (for example 0.5 in the bar becomes 1 while dragged).
    /// </summary>
    public float ModelScaleRate = 1;                // 物件在物品栏的大小（目前1为默认）
    /// <summary>
    /// When false, Update fires the action as soon as the slot is touched instead of waiting for
    /// release.
    /// </summary>
    public bool ActionOnRelease = true;             // 是否是手指离开才执行触发功能（默认true）
    /* 运行时变量 */
    protected Vector2 m_building_body_size = Vector2.zero;
    protected Transform m_org_parent;                // 原始父物件
    protected Vector3 m_org_position;                // 原始坐标
    protected Vector3 m_parent_pos = Vector3.zero;            // 父物件坐标
    protected BoxCollider m_box_collider;
    /// <summary>
    /// Drag total scaled by WorldManager.Instance.CurAspect; zeroed on Create, on release and in
    /// Reset.
    /// </summary>
    protected Vector2 m_delta_drag = Vector2.zero;            // 拉动距离统计
    protected Vector3 m_org_scale = Vector3.one;             // 原始比例
    protected bool m_is_triggered = false;               // 是否有触发slot
    protected GameObject m_cur_slot_obj = null;              // 触发的slot
    protected BetterList<GameObject> m_price_obj_list;
    /// <summary>
    /// Set by DoTriggerAction; the next Update destroys the item.
    /// </summary>
    protected bool m_wait_to_destroy = false;
    private GameObject m_cur_effect_indicator = null;      // 充能特效体

    /* API */

    protected override void Awake() {
        base.Awake();
        m_box_collider = GetComponent<BoxCollider>();
        m_price_obj_list = new BetterList<GameObject>();
        m_wait_to_destroy = false;
    }

    public override void Create(GameBehaviour owner, UIGameBehavier owner_ui, int id) {
        base.Create(owner, owner_ui, id);
        m_delta_drag = Vector2.zero;
        m_org_scale = Vector3.one * ModelScaleRate;
    }

    protected override void Start() {
        base.Start();
        m_is_triggered = false;
        // Start records the parent and local position that Reset later restores.
        m_org_parent = transform.parent;
        m_org_position = transform.localPosition;
        m_parent_pos = transform.parent.transform.position * Common.Instance.RootScale;
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        // Removes the slot and indicator if the item is destroyed mid-drag.
        DestroySlot();
    }

    protected override void OnClickButton() {
        base.OnClickButton();
        // Disabled items still run the base click but skip OnClickItem.
        if (!Enable) {
            return;
        }
        if (OnClickItem != null) {
            OnClickItem(this);
        }
    }

    protected virtual void OnDrag(Vector2 delta) {
        if (!Enable) {
            return;
        }
        // Any drag ends a running long press.
        if (m_is_hold) {
            // 通知长按结束
            DoHoldItemAction(false);
        }
        // Example: with CurAspect 1, a rightward movement of more than 150 in total triggers the
        // drag-out; only x is tested, so leftward or vertical drags never drag out.
        m_delta_drag += new Vector2(delta.x,delta.y) *WorldManager.Instance.CurAspect;
        // 达到一定距离开始进行拖出
        if (m_delta_drag.x > 150) {
            // 拖出物品栏，生成新的实体，飞到指定位置
            if (m_draged_out == false) {
                m_draged_out = true;
                // 是否隐藏UI
                SetOwnerUIVisible(false);
                // 生成UISlot
                CreateSlot();
                Common.PlaySound(AudioOnDrag);
                // Reparenting to the UI layer takes the item out of the item bar's hierarchy.
                transform.parent = Common.Instance.UILayer.transform;
                if (m_cur_mesh_obj != null) {
                    m_cur_mesh_obj.transform.localScale = m_org_scale / ModelScaleRate;
                    // 移动坐标到中心点比例为0.5f，0.5f
                    transform.localPosition -= (Vector3)m_building_body_size / 2;
                }
                // Jumps by the whole accumulated drag so the item catches up with the finger.
                transform.localPosition += new Vector3(m_delta_drag.x, m_delta_drag.y, 0);
                if (PriceRoot != null) {
                    PriceRoot.SetActive(false);
                }
                // 开始闪烁
                DoFlashing();
                if (OnDragOut != null) {
                    OnDragOut(OwnerBuilding);
                }
            }
            // Runs on every drag frame past the threshold, moving the item by the scaled delta.
            transform.localPosition += new Vector3(delta.x, delta.y, 0) * WorldManager.Instance.CurAspect;
        }
    }

    protected override void OnPress(bool press) {
        // Checked before the base call, so disabled items ignore presses entirely.
        if (!Enable) {
            return;
        }
        base.OnPress(press);
        if (!press) {
            m_delta_drag = Vector2.zero;
            // 判断是否触发了放置功能
            if (m_is_triggered) {
                if (ActionOnRelease) {
                    DoTriggerAction(false);
                }
                m_is_triggered = false;
            } else {
                if (m_draged_out) {
                    // 取消放置操作
                    FinishAction();
                    // 显示
                    SetOwnerUIVisible(true);
                }
            }
            // 复原
            if (m_draged_out) {
                FinishFlashing();
                DestroySlot();
                m_draged_out = false;
            }
        }
    }

    protected virtual void OnTriggerEnter(Collider collider) {
        // Only the slot spawned by this item counts as a hit.
        if (m_cur_slot_obj != null && collider.gameObject == m_cur_slot_obj) {
            m_is_triggered = true;
            FinishFlashing();
        }
    }

    protected virtual void OnTriggerExit(Collider collider) {
        // Leaving any collider clears the hit and restarts flashing.
        if (m_is_triggered) {
            m_is_triggered = false;
            DoFlashing();
        }
    }

    protected override void Update() {
        base.Update();
        if (m_wait_to_destroy) {
            // The owner UI is closed in the same frame the destroy is requested.
            Destroy(gameObject);
            if (OwnerUI != null) {
                OwnerUI.CloseUI();
            }
        } else {
            if (Enable) {
                if (m_draged_out) {
                    if (m_is_triggered) {
                        // 如果设置为不是释放时执行动作，则直接执行，否则等待释放
                        if (!ActionOnRelease) {
                            DoTriggerAction(false);
                            m_is_triggered = false;
                        }
                    }
                } else {
                    if (Visible) {
                        UpdateModelVisibleByPos();
                    }
                }
            } else {
                if (Visible) {
                    UpdateModelVisibleByPos();
                }
            }
        }
    }

    // 按物体位置判断是否要隐藏
    void UpdateModelVisibleByPos() {
    }

    void CreateSlot() {
        // 先放置占位符
        DestroySlot();
        if (PrefabUISlot != null) {
            m_cur_slot_obj = Common.CreateObject(PrefabUISlot, Common.Instance.UILayer);
            // 坐标位置x相等，使用底座的中心点位置
            Vector2 new_pos = Common.Instance.ConvertWorldToScreen((Vector2)OwnerBuilding.transform.localPosition + OwnerBuilding.BodyRect / 2);
            m_cur_slot_obj.transform.localPosition += new Vector3(new_pos.x, 0, 0);
        }
        if (PrefabEffectIndicator != null) {
            Building b = OwnerBuilding as Building;
            // The indicator is parented to the building's floor point, or to ModelRoot when that
            // is null.
            GameObject p = b.FloorPoint;
            if (p == null) {
                p = b.ModelRoot;
            }
            m_cur_effect_indicator = Common.CreateObject(PrefabEffectIndicator, p);
        }
    }

    void DestroySlot() {
        if (m_cur_slot_obj != null) {
            Destroy(m_cur_slot_obj);
        }
        if (m_cur_effect_indicator != null) {
            Destroy(m_cur_effect_indicator);
        }
    }

    public virtual void DoTriggerAction(bool immediately) {
        // The base action only flags destruction; subclasses override to do the real placement.
        m_wait_to_destroy = true;
    }

    public virtual void SetOwnerUIVisible(bool visible) {
        if (OwnerUI != null) {
            OwnerUI.SetUIVisible(visible);
        }
    }

    protected virtual void FinishAction() {
        // Cancelling destroys the item and clears every UI through UIManager.
        Destroy(gameObject);
        UIManager.Instance.ClearUIs();
    }

    protected virtual void Reset(bool show_ui) {
        // Returns the item to its recorded parent and position, shows the price again, zeros the
        // drag and restores the bar scale.
        transform.parent = m_org_parent;
        transform.localPosition = m_org_position;
        if (PriceRoot != null) {
            PriceRoot.SetActive(true);
        }
        m_delta_drag = Vector2.zero;
        if (m_cur_mesh_obj != null) {
            m_cur_mesh_obj.transform.localScale = m_org_scale;
            FinishFlashing();
        }
    }

    public override void SetVisible(bool visible) {
        base.SetVisible(visible);
        if (PriceRoot != null) {
            PriceRoot.SetActive(visible);
        }
        if (UILabelNums != null) {
            UILabelNums.gameObject.SetActive(visible);
        }
    }
}
