/*
 * Shows one reminder in the reminder row. Create binds it to a target and an event, sets a
 * localized title and picks an icon by event. For building targets it also places a scaled copy of
 * the building mesh in the model node. StartFlash replays the background color tween and stops it
 * after five seconds. DestoryItem raises the static OnRemindItemDestory event before destroying
 * the object, so a listener can drop the item from its list while it still exists.
 */
using UnityEngine;

[RequireComponent(typeof(UIPlaySound))]
[RequireComponent(typeof(BoxCollider))]
public class RemindItem : MonoBehaviour
{

    public delegate void DgtOnRemindItemDestory(RemindItem item);
    /// <summary>
    /// Static, so one subscriber list serves every instance, and a listener attached once hears the
    /// destruction of each item.
    /// </summary>
    public static DgtOnRemindItemDestory OnRemindItemDestory;

    public UISprite UISpriteIcon;
    public UISprite UISpriteBG;
    public UILabel UILabelTitle;
    public UIAtlas UIAtlasHero;

    public Shader ItemShader; // 模型shader

    public GameObject ModelRoot; // 模型节点

    public UIButtonMessage UIBtnMsgClick;

    [HideInInspector]
    public GameBehaviour RemindTarget;
    [HideInInspector]
    public RemindManager.RemindEvent MyEvent;

    private MeshColor m_cur_mesh_color;
    private TweenColor m_bg_tw_color;

    void Awake()
    {
        if (UIBtnMsgClick != null)
        {
            // The button sends its message by name to this object, using the method name set on
            // the next line.
            UIBtnMsgClick.target = gameObject;
            UIBtnMsgClick.functionName = "OnClickItem";
        }

        if (UISpriteBG != null)
        {
            m_bg_tw_color = UISpriteBG.gameObject.GetComponent<TweenColor>();
            // The tween starts disabled. StartFlash plays it forward, and WaitToStopFlash turns it
            // off again.
            m_bg_tw_color.enabled = false; // 不由 TweenColor 自动播放
        }
    }

    /// <summary>
    /// 创建提醒
    /// </summary>
    /// <param name="target">提醒对象</param>
    /// <param name="revent">提醒事件</param>
    public void Create(GameBehaviour target, RemindManager.RemindEvent revent)
    {
        RemindTarget = target;
        MyEvent = revent;

        // 设置标题文本
        if (UILabelTitle != null)
        {
            // The enum member's name, for example FinishBuild, is used as the localization key.
            UILabelTitle.text = Localization.Get(revent.ToString());
        }

        // 设置图像
        string sprite_name = string.Empty;
        // Events with no case here (FinishFarm, StorageFull, AvatarUpgrade) leave the name empty,
        // which hides the icon below. BuildingUpgrade and HeroUpgrade share one icon.
        switch (MyEvent)
        {
            case RemindManager.RemindEvent.FinishBuild:
                sprite_name = "TaskBuilding";
                break;
            case RemindManager.RemindEvent.BuildingUpgrade:
                sprite_name = "TaskUpgrade";
                break;
            case RemindManager.RemindEvent.HeroUpgrade:
                sprite_name = "TaskUpgrade";
                break;
            case RemindManager.RemindEvent.FinishProdce:
                sprite_name = "TaskBreads";
                break;
            default:
                break;
        }

        if (UISpriteIcon != null)
        {
            if (!string.IsNullOrEmpty(sprite_name))
            {
                UISpriteIcon.spriteName = sprite_name;
            }
            else
            {
                UISpriteIcon.gameObject.SetActive(false);
            }
        }

        // 创建模型（建筑时）
        GameObject mesh_prefab = null;
        // Only Building targets get a mesh. For any other target mesh_prefab stays null and the
        // model step is skipped.
        if ((RemindTarget as Building) != null)
        {
            mesh_prefab = WorldManager.Instance.GetBuildingMeshFromCache(RemindTarget.ProtoID);
        }

        float mesh_scale = 0.2f;
        // A BuildingHome target is drawn at 0.15 instead of the default 0.2.
        if ((RemindTarget as BuildingHome) != null)
        {
            mesh_scale = 0.15f;
        }

        if (mesh_prefab != null && ModelRoot != null)
        {
            var new_mesh = Common.CreateMeshObject(mesh_prefab, ModelRoot);
            new_mesh.transform.localPosition += new Vector3(0, 0, -40); // 偏移位置，渲染优先
            new_mesh.transform.localRotation = Quaternion.identity;
            new_mesh.transform.localScale = Vector3.one * mesh_scale;

            // 为渲染顺序再加队列
            var all_ms = new_mesh.GetComponentsInChildren<MeshRenderer>();
            foreach (var ms in all_ms)
            {
                // Raising each material's render queue by 1000 makes Unity draw the mesh later
                // than before; for example, a queue of 2000 becomes 3000.
                Common.GetMaterial(ms.renderer).renderQueue += 1000;
            }
        }
    }

    public void StartFlash()
    {
        if (m_bg_tw_color != null)
        {
            m_bg_tw_color.ResetToBeginning();
            m_bg_tw_color.PlayForward();

            // Five seconds later the tween is disabled, so the color stays wherever the tween had
            // reached.
            Invoke("WaitToStopFlash", 5);
        }
    }

    void WaitToStopFlash()
    {
        if (m_bg_tw_color != null)
        {
            m_bg_tw_color.enabled = false;
        }
    }

    /// <summary>
    /// Listeners run first, while the item is still alive. Then Unity destroys the object at the
    /// end of the frame.
    /// </summary>
    public void DestoryItem()
    {
        if (OnRemindItemDestory != null)
        {
            OnRemindItemDestory(this);
        }

        Destroy(gameObject);
    }

    /// <summary>
    /// A click points the indicator at the target, if one is set, and then removes this reminder.
    /// </summary>
    void OnClick()
    {
        if (RemindTarget != null)
        {
            Common.Instance.ShowIndicator(RemindTarget);
        }

        this.DestoryItem();
    }
}
