/*
 * On start, scales a sky sprite from screen width times the current aspect, placing it 390 units
 * up, and sizes a cover texture to that width and 768 high.
 */
using UnityEngine;

public class EffectSky : EffectBase
{
    public UISprite UISpriteSky;
    public UITexture UITextureCover;

    protected override void Start()
    {
        base.Start();

        if (UISpriteSky != null)
        {
            // A width of 1024 at aspect 1.0 gives scale 4.
            UISpriteSky.gameObject.transform.localScale = Vector3.one * (Screen.width * WorldManager.Instance.CurAspect / 256.0f);
            UISpriteSky.gameObject.transform.localPosition = new Vector3(0.0f, 390.0f, 0.0f);
        }

        if (UITextureCover != null)
        {
            UITextureCover.width = Mathf.CeilToInt(Screen.width * WorldManager.Instance.CurAspect);
            UITextureCover.height = 768;
        }
    }
}
