/*
 * Fills a building's tab with the avatar assigned to it: name, description, icon, a removal button
 * and four attribute rows built from a prefab. Refresh first hides the attribute and progress
 * roots. UpdateWarriorInfos then shows them again only when the building has an owner and
 * AttribsRoot is bound. It rebuilds the rows through SetAttribTitle, which destroys the rows from
 * the previous call before creating new ones.
 */
using UnityEngine;
using System.Collections.Generic;
using static CroodsLibs.LocalData;

public class UIHouseFuncWarrior : UITabContentBase
{
    public GameObject AttribsRoot;
    public UILabel UILabelName;
    public UILabel UILabelInfo;
    public UISprite UISpriteIcon;
    public UIButtonBase UIBtnRemove;
    public List<ProgressBarAddPoint> ProgressList;
    public GameObject ProgressRoot;

    public GameObject PrefabAttItem;

    ProductData m_product_data;
    /// <summary>
    /// Rows created by the last SetAttribTitle call, kept so the next call can destroy them instead
    /// of stacking new rows on top of old ones.
    /// </summary>
    BetterList<GameObject> lastAttribList = new BetterList<GameObject>();

    /// <summary>
    /// Vertical spacing of attribute rows: row i sits at y = -height*(i+1), so with 93 the four
    /// rows land at -93, -186, -279 and -372.
    /// </summary>
    float height = 93;

    protected override void Awake()
    {
        base.Awake();

        if (UIBtnRemove != null)
        {
            // The button dispatches by target object and method name, so renaming OnClickRemove
            // would quietly stop the click from reaching it.
            UIBtnRemove.UIBtnMsgClick.target = this.gameObject;
            UIBtnRemove.UIBtnMsgClick.functionName = "OnClickRemove";
        }
    }

    protected override void Start()
    {
        base.Start();
    }

    public override void Refresh()
    {
        base.Refresh();

        // Hidden up front so a building with no owner shows no stale attributes; only the owner
        // branch of UpdateWarriorInfos turns them back on.
        AttribsRoot.SetActive(false);
        ProgressRoot.SetActive(false);


        UpdateWarriorInfos();
    }
    private void UpdateWarriorInfos()
    {
        if (this.OwnerBuilding.BuildingOwner != null)
        {
            AvatarData data = OwnerBuilding.BuildingOwner.MyData;

            if (UILabelName != null)
                UILabelName.text = this.OwnerBuilding.BuildingOwner.MyInst.Name;
            if (UILabelInfo != null)//更新描述
                UILabelInfo.text = data.Info;
            if (UISpriteIcon != null)//小头像
                UISpriteIcon.spriteName = data.Icon;

            if (AttribsRoot != null)
            {
                AttribsRoot.SetActive(true);
                ProgressRoot.SetActive(true);
                   
                SetAttribTitle();//显示角色的属性（力量、敏捷、治疗、智力）
                UpdateWarriorAttrib();          
            }
            if (UIBtnRemove != null)//移除角色按钮
                UIBtnRemove.gameObject.SetActive(true);
        }
        else
        {
            if (UIBtnRemove != null)//当前房间没有分配角色，隐藏移除角色按钮
                UIBtnRemove.gameObject.SetActive(false);
        }
    }

    void UpdateWarriorAttrib()
    {
        BetterList<int> cur_values = new BetterList<int>();//属性值
        BetterList<Color> colors = new BetterList<Color>();//颜色
        colors.Add(new Color(0, 1, 0));
        colors.Add(new Color(0, 1, 1));
        colors.Add(new Color(0, 0, 1));
        Avatar avatar = OwnerBuilding.BuildingOwner;
    }

    /// <summary>
    /// Re-reads the owner so the labels, rows and removal button match whoever currently owns the
    /// building.
    /// </summary>
    void OnBuildingOwerChange()
    {
        UpdateWarriorInfos();
    }

    void OnClickRemove()
    {
        UIManager.Instance.ClearUIs();
    }

    void SetAttribTitle()
    {
        foreach (GameObject r in lastAttribList)
        {
            DestroyImmediate(r);
        }
        lastAttribList.Clear();

        Avatar avatar = OwnerBuilding.BuildingOwner;
        // Casts 0 to 3 to AttribType, so the row order follows the enum's first four values, each
        // row showing the owner's value for that type.
        for (int i = 0; i < 4; i++)
        {
            GameObject rt = Common.CreateObject(PrefabAttItem, AttribsRoot);
            rt.GetComponent<UIAvatarAttribItem>().Create((AttribType)i, avatar.GetAttribValueByType((AttribType)i),
                Color.red, false, true
                );
            rt.transform.localPosition = new Vector3(0, -height * (i + 1));
            lastAttribList.Add(rt);
        }
    }

}
