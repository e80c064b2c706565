using UnityEngine;

public class DragController : MonoBehaviour {
  public delegate void DgtOnClick(GameObject obj);
  
  public static DgtOnClick OnDragControlClick = null;
  
  public delegate void DgtOnDrag(GameObject obj);
  
  public static DgtOnDrag OnDragControlDrag = null;
  
  /// <summary>
  /// Draggable flag. Set to false when we want to disable drags
  /// </summary>  
  public bool Draggable = true;
  
  
  /// <summary>
  /// Set on the first drag movement so OnDragControlDrag fires once per gesture; cleared again on
  /// release or click.
  /// </summary>
  private bool m_is_dragging = false;
  private float m_last_drag_time = 0f;

  void OnClick() {
    if (m_is_dragging) {
      m_is_dragging = false;
    }
    if (OnDragControlClick != null) {
      OnDragControlClick.Invoke(gameObject);
    }
  }

  /// <summary>
  /// NGUI Callback
  /// </summary>
  /// <param name="delta">Delta.</param>
  void OnDrag(Vector2 delta) {
    if (CanDragCamera()) {
      // only send the event first time we drag
      if (m_is_dragging == false) {
        m_is_dragging = true;
        if (OnDragControlDrag != null) {
          OnDragControlDrag.Invoke(gameObject);
        }
      }
      
      // Time of the latest movement, read on release to decide whether momentum is kept.
      m_last_drag_time = RealTime.time;
      WorldManager.Instance.DragCamera(delta);
    }
  }

  /// <summary>
  /// NGUI Callback
  /// </summary>
  /// <param name="press">If set to <c>true</c> press.</param>
  void OnPress(bool press) {
    if (CanDragCamera()) {
      WorldManager.Instance.PressDragCamera(press);
    }
    // reset momentum when the drag ended some time after the last movement
    if (!press && m_is_dragging) {
      m_is_dragging = false;
      // If the pointer rested more than 0.2 s after its last movement before release, momentum is
      // dropped so a still release does not fling the camera.
      if ((RealTime.time - m_last_drag_time) > 0.2f) {
        WorldManager.Instance.ResetMomentum();
      }
    }
    
  }
  
  /// <summary>
  /// Drags reach the camera only while this control is draggable, a WorldManager exists and its
  /// camera is not static.
  /// </summary>
  private bool CanDragCamera() {
    return Draggable && (WorldManager.Instance != null) && !WorldManager.Instance.StaticCamera;
  }
}  
