/*
 * Serves as the base for a building's popup panel. It binds to the owner building, labels the
 * current operation and turns button clicks into building actions, closing either first or on
 * success. It also listens to the static building-upgrade event and closes when its own building
 * is upgraded.
 */
using UnityEngine;

public class UIBuilding : UIGameBehavier 
{
	[HideInInspector]
	public Building OwnerBuilding;
	[HideInInspector]
	public BuildingProduction OwnerBuildingProduct;

	public UIPanel UIPanelBG;
	public UIButton UIBtnUpgrade;
	public UIButton UIBtnInfo;
	public UIButton UIBtnMove;
	public UILabel UILabelOperationName;
	
	protected override void Awake()
	{
		base.Awake();
		
		// The static event holds a reference to this panel until OnDestroy removes the handler, so
		// the two must stay paired.
		CroodsLibs.BuildingInfo.OnBuildingUpgrade += OnBuildingInstUpgrade;
	}
	protected override void OnDestroy()
	{
		base.OnDestroy();
		CroodsLibs.BuildingInfo.OnBuildingUpgrade -= OnBuildingInstUpgrade;
	}
	
    public virtual void Create(Building owner)
    {
        Create((GameBehaviour)owner);

        OwnerBuilding = owner;
        // OwnerBuildingProduct stays null for buildings that are not a BuildingProduction.
        if (OwnerBuilding != null && OwnerBuilding is BuildingProduction)
        {
            OwnerBuildingProduct = OwnerBuilding as BuildingProduction;
        }

		int pos = 0;
		if(OwnerBuilding != null && OwnerBuilding.MyInst != null)
		{
			pos = OwnerBuilding.MyInst.Position;
		}
		
		if(UILabelOperationName != null)
		{
			// With no owner building, the label falls back to the Home localization key.
			string operation_name = "Home";
			if(OwnerBuilding != null)
			{
				operation_name = OwnerBuilding.OperationName;
			}
			
			UILabelOperationName.text = Localization.Get(operation_name);
		}
    }
	
	public virtual void OnClickFinishUpgradeImmediately()
	{
		if(OwnerBuilding != null)
		{
			// The panel closes only when the building reports that the instant finish succeeded.
			bool ret = OwnerBuilding.FinishUpgradeImmediately();
			if(ret)
			{
				CloseUI();	
			}
		}
	}
	
	public virtual void OnClickDoUpgrade()
	{
		if(OwnerBuilding != null)
		{
			HomeManager.Instance.TryUpgrade(OwnerBuilding);
		}

		CloseUI();
	}
	
	public virtual void OnClickUpgrade()
	{
		CloseUI();
		UIManager.Instance.ShowBuildingInfoUpgrqade(OwnerBuilding);
	}
	
	public virtual void OnClickInfo()
	{
		CloseUI();
		UIManager.Instance.ShowBuildingInfo(OwnerBuilding);
	}
	
	public virtual void OnClickDestroy()
	{
		CloseUI();
		
		OwnerBuilding.ToDie();
	}
	
	public virtual void OnClickMove()
	{
		CloseUI();
		OwnerBuilding.BeginMoveState();
	}
	
	protected virtual void OnBuildingInstUpgrade(CroodsLibs.BuildingInst inst)
	{
		// Matching by instance ID means upgrades of other buildings leave this panel open.
		if(OwnerBuilding != null && OwnerBuilding.MyInst != null && inst.ID == OwnerBuilding.MyInst.ID)
		{
			CloseUI();
		}
	}
}
