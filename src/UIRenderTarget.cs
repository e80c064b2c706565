/*
 * Points a camera at a target's current x and y position every frame and renders the view into a
 * UI texture; because of ExecuteInEditMode this also runs in the editor.
 */
using UnityEngine;


[ExecuteInEditMode]
public class UIRenderTarget : MonoBehaviour
{
    public UITexture UITextureAvatar;
    public Camera RenderCamera;
    public GameBehaviour MyTarget;

    public void Create(GameBehaviour target)
    {
        MyTarget = target;
	}

    void Start()
    {
        if (RenderCamera != null)
        {
            RenderCamera.gameObject.SetActive(true);
            RenderCamera.orthographicSize = 0.5f;
            // UITextureAvatar's main texture has to be a RenderTexture, or this cast fails.
            RenderCamera.targetTexture = (RenderTexture)UITextureAvatar.mainTexture;
        }
    }

    void OnDestroy()
    {
        if (RenderCamera != null)
        {
            RenderCamera.gameObject.SetActive(false);
        }
    }

    void Update()
    {
        if (MyTarget != null && RenderCamera != null)
        {
            RenderCamera.transform.localPosition = new Vector3(MyTarget.CurPos.x, MyTarget.CurPos.y, 0);
        }
    }
}
