/*
 * Spotlights one UI button during a tutorial step. Create stores the owner, the function name and
 * the auto-pilot flag. Start waits 0.3 s, finds the first UIButtonMessage under the UI layer whose
 * name contains that function name, moves it onto this mask at the same spot, raises it with a
 * panel at depth 26 and spawns a hand indicator on it. ResetButton, also called from OnDestroy,
 * puts the button back with its original parent, position and depth. Clicking the mask itself
 * advances the owner's dialog when no button is focused.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class UIMask : MonoBehaviour
{
    public GameObject PrefabIndicator;
    public Dirction IndicatorDirection;
    /// <summary>
    /// Up keeps the prefab's rotation. Down, Left and Right rotate the indicator by 180, 90 and −45
    /// degrees.
    /// </summary>
    public enum Dirction
    {
        Up = 0,
        Down,
        Left,
        Right,
    }

    private UIButtonMessage m_old_btn;
    private UIPanel m_btn_panel;
    private Vector3 m_org_loc_pos;
    private Transform m_org_parent;
    private Vector3 m_target_pos;
    private GameObject m_indicator_obj;
    /// <summary>
    /// Drag masks hide themselves when a building or farm item is dragged out, and auto-pilot
    /// triggers the drag item's action instead of sending a click.
    /// </summary>
    public bool IsDragMask = false;
    private bool m_auto_pilot = false;
    private HelperBase m_owner;

    private string m_funcName = string.Empty;
    /// <summary>
    /// The sentinel means the button had no UIPanel of its own, so ResetButton destroys the panel
    /// that was added rather than restoring a depth.
    /// </summary>
    private int m_org_depth = -1000;

    /// <summary>
    /// Must run before Start, since Start reads the function name to decide whether to focus a
    /// button.
    /// </summary>
    public void Create(HelperBase owner, string functionName, bool auto_pilot)
    {
        m_owner = owner;
        m_funcName = functionName;
        m_auto_pilot = auto_pilot;
    }

    void OnDestroy()
    {
        if (IsDragMask)
        {
            UIBuildingDragItem.OnDragOut -= OnDragOut;
            UIFarmItem.OnDragOut -= OnDragOut;
        }
        if (m_indicator_obj != null)
        {
            GameObject.Destroy(m_indicator_obj);
        }

        ResetButton();
    }

    public void ResetButton()
    {
        if (m_old_btn != null)
        {
            if (m_org_parent != null)
            {
                // The button is inactive while it is moved back, then reactivated, so its
                // components re-run their enable logic under the restored parent.
                m_old_btn.gameObject.SetActive(false);
                m_old_btn.transform.parent = m_org_parent;
                m_old_btn.transform.localPosition = m_org_loc_pos;
                if (m_org_depth == -1000)
                    GameObject.Destroy(m_btn_panel);
                else
                    m_btn_panel.depth = m_org_depth;
                
                UIBuildingDragItem ubdi = m_old_btn.gameObject.GetComponent<UIBuildingDragItem>();
                if(ubdi != null)
                {
                    // Clipping was turned off while the item was focused outside its original
                    // hierarchy.
                    ubdi.ClipModel = true;
                }

                m_old_btn.gameObject.SetActive(true);
            }
            else
            {
                // A button that had no parent cannot be returned anywhere, so it is destroyed.
                GameObject.Destroy(m_old_btn.gameObject);
            }
            m_old_btn = null;
        }
    }

    // Use this for initialization
    void Start()
    {
        if (IsDragMask)
        {
            UIBuildingDragItem.OnDragOut += OnDragOut;
            UIFarmItem.OnDragOut += OnDragOut;
        }
        if (!string.IsNullOrEmpty(m_funcName))
        {
            StartCoroutine(WaiToStart());
        }
    }

    void OnDragOut(GameBehaviour owner)
    {
        this.gameObject.SetActive(false);
    }

    IEnumerator WaiToStart()
    {
        // Gives the UI a short delay before the button search runs.
        yield return new WaitForSeconds(0.3f);
        FocusOnButton(m_funcName, PrefabIndicator);
    }

    void FocusOnButton(string funcName, GameObject prefab_hand)
    {
        UIButtonMessage[] ubms = Common.Instance.UILayer.GetComponentsInChildren<UIButtonMessage>();
        for (int i = 0; i < ubms.Length; i++)
        {
            // A substring match is used, and the first match wins because the loop breaks after
            // it.
            if(ubms[i].name.Contains(funcName))
            {
                m_old_btn = ubms[i];
                m_old_btn.gameObject.SetActive(false);
                m_org_loc_pos = m_old_btn.transform.localPosition;
                m_org_parent = m_old_btn.transform.parent;
                
                // Example: a button at local (10, 0) under a parent at (100, 50) under the UI
                // layer sums to (110, 50). Scale and rotation are ignored, and the sum is then
                // mapped through this mask's transform to a world position.
                Vector3 lpos = GetLocalPosition(m_old_btn.gameObject.transform);
                m_target_pos = this.gameObject.transform.TransformPoint(lpos);
                m_old_btn.transform.parent = this.gameObject.transform;
                m_old_btn.transform.localScale = Vector3.one;
                m_old_btn.transform.position = m_target_pos;

                m_btn_panel = m_old_btn.GetComponent<UIPanel>();
                if (m_btn_panel != null)
                {
                    m_org_depth = m_btn_panel.depth;
                }
                else
                {
                    m_btn_panel = m_old_btn.gameObject.AddComponent<UIPanel>();
                }
                // Fixed depth 26 draws the focused button above the mask.
                m_btn_panel.depth = 26;

                m_old_btn.gameObject.SetActive(true);
                UITabFuncIcon utfi = m_old_btn.gameObject.GetComponent<UITabFuncIcon>();
                if(utfi!=null)
                {
                    utfi.Flip();
                }
                UIBuildingDragItem ubdi = m_old_btn.gameObject.GetComponent<UIBuildingDragItem>();
                if(ubdi != null)
                {
                    ubdi.ClipModel = false;
                }
                if (prefab_hand != null)
                {
                    m_indicator_obj = Common.CreateObject(prefab_hand, this.gameObject);
                    m_indicator_obj.transform.position = m_target_pos;
                    // Passing the button makes each indicator cycle pop its scale.
                    m_indicator_obj.GetComponent<UIHelpIndicator>().PlayAnimation(m_old_btn.gameObject);
                    if (IndicatorDirection == Dirction.Down)
                    {
                        m_indicator_obj.transform.localRotation = Quaternion.Euler(0, 0, 180);
                    }
                    else if(IndicatorDirection == Dirction.Left)
                    {  
                        m_indicator_obj.transform.localRotation = Quaternion.Euler(0, 0, 90);
                    }
                    else if (IndicatorDirection == Dirction.Right)
                    {
                        m_indicator_obj.transform.localRotation = Quaternion.Euler(0, 0, -45);
                    }
                }

                if (m_auto_pilot)
                {
                    // After one second the step completes itself as if the player had acted.
                    StartCoroutine(WaitToAutoPilot(m_old_btn));
                }

                break;
            }
        }
    }

    IEnumerator WaitToAutoPilot(UIButtonMessage button)
    {
        yield return new WaitForSeconds(1.0f);
        // For drag masks only UIBuildingDragItem and UIFarmItem are triggered. A button with
        // neither does nothing.
        if (IsDragMask)
        {
            UIBuildingDragItem drag_item = button.gameObject.GetComponent<UIBuildingDragItem>();
            if (drag_item != null)
            {
                drag_item.DoTriggerAction(true);
            }
            else
            {
                UIFarmItem farm_item = button.gameObject.GetComponent<UIFarmItem>();
                if (farm_item != null)
                {
                    farm_item.DoTriggerAction(farm_item.Owner);
                }
            }
        }
        else
        {
            button.SendMessage("OnClick");
        }
    }

    Vector3 GetLocalPosition(Transform trans)
    {
        Vector3 lpos = trans.localPosition;
        // Recursion stops at the UI layer or at a root transform.
        if (trans.parent != null && trans.parent.gameObject != Common.Instance.UILayer)
        {
            lpos += GetLocalPosition(trans.parent.transform);
        }
        return lpos;
    }

    void OnClick()
    {
        // A click on the mask only advances the dialog in dialog-only steps, where no button was
        // named.
        if (string.IsNullOrEmpty(m_funcName) && m_owner != null)
        {
            m_owner.TryShowNextDialog();
        }
    }
}
