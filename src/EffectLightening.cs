/*
 * Stretches a left-pivoted sprite between two points, both flattened onto z = 0, by setting its
 * width to their distance and rotating it to match their direction.
 */
using UnityEngine;

public class EffectLightening : EffectBase
{
    public UISprite UISpriteLightening;

    public void Create(Vector3 from, Vector3 to)
    {
        if (UISpriteLightening != null)
        {
            UISpriteLightening.pivot = UIWidget.Pivot.Left;

            from = new Vector3(from.x, from.y, 0.0f);
            to = new Vector3(to.x, to.y, 0.0f);

            var distance = Vector2.Distance(from, to);
            UISpriteLightening.width = (int)distance;
            // Turning the left axis onto from minus to points the sprite's rightward extent toward
            // to, and the width cast truncates, so points 3 and 4 apart give 5.
            UISpriteLightening.transform.localRotation = Quaternion.FromToRotation(Vector3.left, (from - to).normalized);
        }
    }
}
