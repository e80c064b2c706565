/*
 * Shows one makeup entry for a building: its name and icon from the makeup table, a marker when
 * the building already has that makeup, and a selection highlight. The highlight follows a static
 * selection event that every icon listens to. Awake subscribes and OnDestroy unsubscribes, so
 * destroyed icons stop receiving it.
 */
using UnityEngine;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class UIHouseMakeupIcon : UIBuildingItem
{
    public UISprite UISpriteSelector;
    public UISprite SpriteBuyed;
    public UIButtonMessage UIBtnMsgIcon;

    protected override void Awake()
    {
        base.Awake();

        UIHouseFuncMakeupContent.OnMakeupSelected += OnMakeupSelected;
    }

    public override void Create(GameBehaviour owner, UIGameBehavier owner_ui, int id)
    {
        base.Create(owner, owner_ui, id);

        // Runs after base.Create, and looks the entry up by ObjectID.
        MakeupData data = LocalDataManager.Instance.DataBank.MakeupDB[ObjectID];

        if (UILabelName != null)
        {
            UILabelName.text = data.Name;
        }

        if (UISpriteIcon != null)
        {
            UISpriteIcon.spriteName = data.Icon;
        }

        UpdateSelect();
    }

    void UpdateSelect()
    {
        if (SpriteBuyed != null && OwnerBuilding.MyInst != null)
        {
            // A non-negative index means the building already has this makeup; with no SpriteBuyed
            // or no building instance, the marker is left as it was.
            if (OwnerBuilding.MyInst.GetMakupIndex(ObjectID) >= 0)
            {
                SpriteBuyed.gameObject.SetActive(true);
            }
            else
            {
                SpriteBuyed.gameObject.SetActive(false);
            }
        }
    }

    public void OnMark(bool isMark)
    {
        if (isMark)
        {
            UISpriteSelector.spriteName = "IconHeroBG";
        }
        else
        {
            UISpriteSelector.spriteName = "IconBgCover";
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        UIHouseFuncMakeupContent.OnMakeupSelected -= OnMakeupSelected;
    }

    void OnMakeupSelected(Building building, int id)
    {
        // Every icon hears every selection, so icons for other buildings or IDs switch to the
        // unselected sprite and only the exact match stays highlighted.
        if (building == OwnerBuilding && id == ObjectID)
        {
            OnMark(true);
        }
        else
        {
            OnMark(false);
        }
    }
}
