/*
 * Plays optional NGUI scale and rotation tweens when the object is clicked or PlayTween is called,
 * keeping both disabled until then.
 */
using UnityEngine;

public class OrderItemTween : MonoBehaviour {

    public TweenScale TweenScaleClick;
    public TweenRotation TweenRotationClick;

    void Awake()
    {
        // Disabling the tweens here stops them from playing on start; PlayTween restarts each one
        // from its beginning.
        if (TweenScaleClick != null)
        {
            TweenScaleClick.enabled = false;
        }
        if (TweenRotationClick != null)
        {
            TweenRotationClick.enabled = false;
        }
    }

    void OnClick()
    {
        PlayTween();
    }

    public void PlayTween()
    {
        if (TweenScaleClick != null)
        {
            TweenScaleClick.ResetToBeginning();
            TweenScaleClick.PlayForward();
        }
        if (TweenRotationClick != null)
        {
            // When the random value is 0, from and to swap, and the swap persists, so the spin
            // direction can reverse between plays.
            int randomValue = NGUITools.RandomRange(0, 1);
            if (randomValue == 0)
            {
                Vector3 temp_vector3 = new Vector3();
                temp_vector3 = TweenRotationClick.from;
                TweenRotationClick.from = TweenRotationClick.to;
                TweenRotationClick.to = temp_vector3;
            }

            TweenRotationClick.ResetToBeginning();
            TweenRotationClick.PlayForward();
        }
    }
}
