/*
 * Draws a floating progress widget over an upgrading building. Create binds it to the building,
 * sets the diamond price and total time, and positions it above the body. Update advances the bar
 * every frame from the current upgrade time. The widget destroys itself when finish-now succeeds,
 * or when OnBuildingUpgrade reports this building's instance.
 */
using UnityEngine;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class UIBuildingUpgrading : MonoBehaviour
{
    public UIProcessBar ProcessBar;
    public UISprite UISpriteIcon;
    public UILabel UILabelDiamonds;
    public UIButton UIBtnFinish;

    [HideInInspector]
    public Building OwnerBuilding;

    private void Awake()
    {
        BuildingInfo.OnBuildingUpgrade += this.OnBuildingUpgrade;
    }

    private void OnDestroy()
    {
        BuildingInfo.OnBuildingUpgrade -= this.OnBuildingUpgrade;
    }

    public void Create(Building owner)
    {
        OwnerBuilding = owner;
        if (UILabelDiamonds != null && OwnerBuilding.MyInst != null)
        {
            // The diamond price is computed only here, so the label does not follow the shrinking
            // remaining time.
            UILabelDiamonds.text = CommonManager.Instance.ConvertTimeToDiamond(OwnerBuilding.MyInst.RemainUpgradeTime).ToString();
        }

        if (ProcessBar != null)
        {
            ProcessBar.SetWidth(200, true);
            ProcessBar.SetTotalTime(OwnerBuilding.MyInst.UpgradeTime);
        }

        if (UIBtnFinish != null)
        {
            // Putting the instance ID in the name gives each widget's finish button a distinct
            // name.
            UIBtnFinish.name = "BtnFinish_" + OwnerBuilding.MyInst.ID.ToString();
        }

        // The widget is centred horizontally at half the body width, with fixed height 320 and
        // depth -100.
        this.transform.localPosition = new Vector3(OwnerBuilding.BodyRect.x / 2.0f, 320, -100);
    }

    private void Update()
    {
        if (ProcessBar != null && OwnerBuilding != null && OwnerBuilding.MyInst != null)
        {
            ProcessBar.UpdateProcessByTime(OwnerBuilding.MyInst.CurUpgradeTime);
        }
    }

    public void OnClickFinish()
    {
        if (OwnerBuilding.FinishUpgradeImmediately())
        {
            GameObject.Destroy(this.gameObject);
        }
    }

    private void OnBuildingUpgrade(BuildingInst inst)
    {
        // Every widget gets every upgrade event, so only the one whose building matches the
        // instance removes itself.
        if (OwnerBuilding.InstID == inst.ID)
        {
            GameObject.Destroy(this.gameObject);
        }
    }
}
