/*
 * Passes NGUI drag and press events from this object to the open task board's map drag controller,
 * and ignores them when no board is open.
 */
using UnityEngine;

public class UITaskDragConttroller : MonoBehaviour
{
    void OnDrag(Vector2 delta)
    {
        if (UIManager.Instance.CurTaskBoard != null)
        {
            UIManager.Instance.CurTaskBoard.DragMapControler.OnDrag(delta);
        }
    }

    void OnPress(bool isDown)
    {
        if (UIManager.Instance.CurTaskBoard != null)
        {
            UIManager.Instance.CurTaskBoard.DragMapControler.OnPress(isDown);
        }
    }

}
