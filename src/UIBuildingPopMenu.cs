/*
 * Builds the pop-up menu shown over a selected building and adapts its buttons to the building's
 * state. Create fills in name and grade, decides whether the operation button shows, then picks
 * one of three layouts. Under construction, Move becomes Cancel and Upgrade becomes a
 * diamond-priced Skip. While upgrading, Upgrade becomes a diamond-priced Skip. Otherwise Upgrade
 * shows the next grade's cost. Start makes the building flash, shows its effect range if it has
 * one and raises the static opened event, and OnDestroy hides the range again. Opening any other
 * UI behaviour closes this menu, and each action handler here closes the menu before handing off
 * to the owning building.
 */
using UnityEngine;
using System.Collections.Generic;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class UIBuildingPopMenu : UIBuilding
{
    /// <summary>
    /// Raised from Start with the opened menu; it is static so listeners can subscribe without
    /// holding a reference to any menu.
    /// </summary>
    public delegate void DgtOnBuildingPopOpened(UIBuildingPopMenu ui);
    public static DgtOnBuildingPopOpened OnBuildingPopOpened;

    public UILabel UILabelMove;
    public UILabel UILabelUpgradeBtn;
    public UILabel UILabelName;
    public UILabel UILabelGrade;
    public UIButton UIBtnOperation;
    public UILabel UILabelOperation;
    public GameObject BtnRoot;
    public GameObject PrefabUINeedResShow;

    /// <summary>
    /// This flag makes CloseUI do its work only once, even when closing is triggered from more than
    /// one path, such as a button handler and another UI opening.
    /// </summary>
    private bool m_is_colosed;

    protected override void Awake()
    {
        base.Awake();

        UIGameBehavier.OnUIBehavierOpened += this.OnOtherUIBehavierOpened;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        UIGameBehavier.OnUIBehavierOpened -= this.OnOtherUIBehavierOpened;

        // The range effect was started in Start only when RangeMax > 0, so the same test decides
        // whether to close it.
        if (OwnerBuilding.MyData.RangeMax > 0)
        {
            OwnerBuilding.CloseEffectRange();
        }
    }

    /// <summary>
    /// This empty override keeps the base handling from running for this menu.
    /// </summary>
    public override void OnDragControlClick(GameObject obj)
    {
    }

    public override void Create(Building owner)
    {
        base.Create(owner);

        if (UILabelName != null)
        {
            UILabelName.text = OwnerBuilding.MyData.Name;
        }

        if (UILabelGrade != null)
        {
            UILabelGrade.text = OwnerBuilding.MyInst.Grade.ToString();
        }

        if (UIBtnOperation != null)
        {
            // The operation button is hidden when the building has no operation name or is
            // mid-upgrade; otherwise its label is localized.
            if (string.IsNullOrEmpty(OwnerBuilding.OperationName) || OwnerBuilding.MyInst.MyState == BuildingInstState.Upgrade)
            {
                UIBtnOperation.gameObject.SetActive(false);
            }
            else if (UILabelOperation != null)
            {
                UILabelOperation.text = Localization.Get(OwnerBuilding.OperationName);
            }
            // Because && binds tighter than ||, this reads as (Technology or Boss with ProductID >
            // 0) or (Home below grade 2). For example, a Home at grade 1 hides the button, while a
            // Technology with ProductID 0 keeps it.
            if ((OwnerBuilding is BuildingTechnology || OwnerBuilding is BuildingBoss) && OwnerBuilding.ProductID > 0 || OwnerBuilding is BuildingHome && OwnerBuilding.MyInst.Grade < 2)
            {
                UIBtnOperation.gameObject.SetActive(false);
            }
        }

        // The states InBuild and None share the construction layout.
        if (OwnerBuilding.MyInst.MyState == BuildingInstState.InBuild || OwnerBuilding.MyInst.MyState == BuildingInstState.None)
        {
            if (UIBtnOperation != null)
            {
                UIBtnOperation.gameObject.SetActive(false);
            }

            if (UILabelMove != null)
            {
                UILabelMove.text = Localization.Get("Cancel");
            }

            if (UIBtnMove != null)
            {
                // The move handler is replaced with cancel-build, so this button cancels
                // construction instead of starting a move.
                EventDelegate.Remove(UIBtnMove.onClick, this.OnClickMove);
                EventDelegate.Add(UIBtnMove.onClick, this.OnClickCancelBuild);
            }

            if (UILabelUpgradeBtn != null)
            {
                UILabelUpgradeBtn.text = Localization.Get("Skip");
            }

            if (UIBtnUpgrade != null)
            {
                UIBtnUpgrade.normalSprite = "BigButtonRed";
                // The upgrade handler is replaced with finish-now, so this button pays to complete
                // construction.
                EventDelegate.Remove(UIBtnUpgrade.onClick, this.OnClickUpgrade);
                EventDelegate.Add(UIBtnUpgrade.onClick, this.OnClickFinishBuildImmediately);
            }

            // The construction skip is priced from the full BuildTime, while the upgrade branch
            // below prices from the remaining time.
            int diamond = CommonManager.Instance.ConvertTimeToDiamond(OwnerBuilding.BuildTime);

            if (PrefabUINeedResShow != null)
            {
                GameObject ui_obj = Common.CreateObject(PrefabUINeedResShow, BtnRoot);
                // The resource key is the enum name plus "S", giving "DiamondS" here.
                ui_obj.GetComponent<UINeedResShow>().Create(ProductType.Diamond.ToString() + "S", diamond);
            }
        }
        else
        {
            if (UIBtnMove != null)
            {
                // Home and Gate cannot be moved, which matches UIBuildingMove never swapping with
                // them either.
                if (OwnerBuilding.MyType == BuildingType.Home || OwnerBuilding.MyType == BuildingType.Gate)
                {
                    UIBtnMove.gameObject.SetActive(false);
                }
            }

            if (OwnerBuilding.MyInst.MyState == BuildingInstState.Upgrade)
            {
                if (UILabelUpgradeBtn != null)
                {
                    UILabelUpgradeBtn.text = Localization.Get("Skip");
                }

                if (UIBtnUpgrade != null)
                {
                    UIBtnUpgrade.normalSprite = "BigButtonRed";
                    EventDelegate.Remove(UIBtnUpgrade.onClick, this.OnClickUpgrade);
                    EventDelegate.Add(UIBtnUpgrade.onClick, this.OnClickFinishUpgradeImmediately);
                }

                // The skip price comes from RemainUpgradeTime, so it falls as the upgrade
                // progresses.
                int diamond = CommonManager.Instance.ConvertTimeToDiamond(OwnerBuilding.MyInst.RemainUpgradeTime);

                if (PrefabUINeedResShow != null)
                {
                    GameObject ui_obj = Common.CreateObject(PrefabUINeedResShow, BtnRoot);
                    ui_obj.GetComponent<UINeedResShow>().Create(ProductType.Diamond.ToString() + "S", diamond);
                }
            }
            else
            {
                if (UILabelUpgradeBtn != null)
                {
                    UILabelUpgradeBtn.text = Localization.Get("Upgrade");
                }

                if (UIBtnUpgrade != null)
                {
                    UIBtnUpgrade.normalSprite = "BigButtonGreen";
                }

                BuildingGradeGrowthData data = OwnerBuilding.MyInst.GetUpgradeData();
                // When GetUpgradeData returns null, no cost item is created.
                if (data != null)
                {
                    // The item is created before the resource check, so a ResourceID1 other than
                    // Money or Woods leaves an item whose Create was never called.
                    GameObject ui_obj = Common.CreateObject(PrefabUINeedResShow, BtnRoot);
                    if (data.ResourceID1 == (int)ProductType.Money)
                    {
                        ui_obj.GetComponent<UINeedResShow>().Create(ProductType.Money.ToString() + "S", data.ResourceNum1);
                    }
                    else if (data.ResourceID1 == (int)ProductType.Woods)
                    {
                        ui_obj.GetComponent<UINeedResShow>().Create(ProductType.Woods.ToString() + "S", data.ResourceNum1);
                    }
                }
            }
        }
    }

    protected override void Start()
    {
        base.Start();

        if (OwnerBuilding.CurMeshColor != null)
        {
            // The flash marks the selected building; CloseUI stops it.
            OwnerBuilding.CurMeshColor.StartFlash(MeshColor.BlendMode.Plus, Color.white, new Color(0.2f, 0.2f, 0.0f, 1.0f), 1.0f, 0.0f, true);
        }

        if (OwnerBuilding.MyData.RangeMax > 0)
        {
            OwnerBuilding.PlayEffectRange(OwnerBuilding.MyData.RangeMax);
        }

        // The closed flag is reset before the opened event fires, so a listener that closes the
        // menu right away is honoured.
        m_is_colosed = false;
        if (OnBuildingPopOpened != null)
        {
            OnBuildingPopOpened(this);
        }
    }

    public override void CloseUI()
    {
        // This guard keeps StopFlash, DestroyUI and the closed notification to a single run.
        if (!m_is_colosed)
        {
            if (OwnerBuilding.CurMeshColor != null)
            {
                OwnerBuilding.CurMeshColor.StopFlash();
            }

            DestroyUI();

            m_is_colosed = true;
            if (OnUIBehavierClosed != null)
            {
                OnUIBehavierClosed(this);
            }
        }
    }

    public void OnClickOperation()
    {
        CloseUI();
        OwnerBuilding.ShowUIOperation();
    }
    
    private void OnClickFinishBuildImmediately()
    {
        CloseUI();
        OwnerBuilding.FinishBuildImmediately();
    }

    private void OnClickCancelBuild()
    {
        CloseUI();
        OwnerBuilding.CancelBuild();
    }

    public override void OnClickMove()
    {
        CloseUI();
        base.OnClickMove();
    }

    private void OnOtherUIBehavierOpened(UIGameBehavier ui)
    {
        // The check lets the menu ignore an opening notification about itself and close only for
        // other UIs.
        if (ui != this)
        {
            CloseUI();
        }
    }
}
