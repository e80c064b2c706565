// Stand-in for NGUI's widgets, panels, root and atlas: they keep the values the game sets and reads; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    public Color color = Color.white;
    public Pivot pivot = Pivot.Center;
    public int depth;
    public int width = 100;
    public int height = 100;

    public float alpha
    {
        get { return color.a; }
        set { color.a = value; }
    }

    public Vector2 localSize { get { return new Vector2(width, height); } }

    // The panel that would draw this widget: the nearest one up the hierarchy.
    public UIPanel panel { get { return NGUITools.FindInParents<UIPanel>(gameObject); } }

    // Snaps the widget to whole pixels.
    public virtual void MakePixelPerfect()
    {
        Vector3 p = transform.localPosition;
        transform.localPosition = new Vector3(Mathf.RoundToInt(p.x), Mathf.RoundToInt(p.y), Mathf.RoundToInt(p.z));
    }
}

public class UILabel : UIWidget
{
    public string text = "";
    public int fontSize = 16;
}

public class UIBasicSprite : UIWidget
{
    public enum Flip { Nothing, Horizontally, Vertically, Both }

    public Flip flip = Flip.Nothing;
    public float fillAmount = 1f;
}

public class UISprite : UIBasicSprite
{
    public UIAtlas atlas;
    public string spriteName;
}

public class UITexture : UIBasicSprite
{
    public Texture mainTexture;
    public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
}

// Holds the sprites' material and the names of the sprites it contains.
public class UIAtlas : MonoBehaviour
{
    public Material spriteMaterial;
    public List<string> spriteNames = new List<string>();
}

public class UIDrawCall : MonoBehaviour
{
    public enum Clipping { None, SoftClip, AlphaClip, ConstrainButDontClip }
}

public class UIPanel : MonoBehaviour
{
    public int depth;
    public float alpha = 1f;
    public UIDrawCall.Clipping clipping = UIDrawCall.Clipping.None;
    // The clipped area: centre (x, y) and size (width, height).
    public Rect baseClipRegion;
}

public class UIRoot : MonoBehaviour
{
    // The height of the screen in UI units.
    public int manualHeight = 720;

    // UI units per screen pixel under the root that holds go.
    public static float GetPixelSizeAdjustment(GameObject go)
    {
        UIRoot root = NGUITools.FindInParents<UIRoot>(go);
        return root != null && Screen.height > 0 ? (float)root.manualHeight / Screen.height : 1f;
    }
}
