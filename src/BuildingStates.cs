using UnityEngine;
using CroodsLibs;

// The building states. BuildingStateMachine saves each one into the BuildingInst; Execute runs
// once a second from Building.OnUpdateInHome, so timed states only advance in the home scene.

/// <summary>
/// A newly placed building waits in move mode; Building.EndMoveState starts the build once it is
/// put down.
/// </summary>
public class BuildingPreBuildState : BuildingState
{
	public static readonly BuildingPreBuildState Instance = new BuildingPreBuildState();

	public override void Enter( Building item ) {
		item.ShowPreBuild();
		if ( HomeManager.Instance != null ) {
			item.BeginMoveState();
		}
	}
}

/// <summary>
/// Under construction until the BuildingInst's build time has run out.
/// </summary>
public class BuildingBuildState : BuildingState
{
	public static readonly BuildingBuildState Instance = new BuildingBuildState();

	public override void Enter( Building item ) {
		item.StartInBuild();
		// Online, a building just placed is created on the server; its reply joins the server's instance to it.
		if ( AccountInfo.WorkingOnNetwork && item.MyInst != null && item.MyInst.IsLocal && item.MyInst.TribeInstID > 0 ) {
			NetworkDispatcher.Instance.SubmitCreateTribeInstNewBuilding( item.MyInst.TribeInstID, item.ProtoID, item.MyInst.Position, false );
		}
	}

	public override void Execute( Building item, float deltatime ) {
		if ( item.MyInst != null && item.MyInst.FinishBuild( false ) ) {
			item.FinishBuild();
		}
	}
}

/// <summary>
/// Upgrading until the upgrade time has run out; BuildingInst.Upgrade raises the event on which
/// the building finishes the upgrade and goes back to idle.
/// </summary>
public class BuildingUpgradeState : BuildingState
{
	public static readonly BuildingUpgradeState Instance = new BuildingUpgradeState();

	public override void Enter( Building item ) {
		item.StartBuildingUpgrading();
	}

	public override void Execute( Building item, float deltatime ) {
		if ( item.MyInst != null && item.MyInst.RemainUpgradeTime <= 0f ) {
			item.MyInst.Upgrade( false );
		}
	}
}

/// <summary>
/// Working state: shows the idle mesh and lets the subclasses refresh their workers and
/// production. Display-only copies stay as they were created.
/// </summary>
public class BuildingIdleState : BuildingState
{
	public static readonly BuildingIdleState Instance = new BuildingIdleState();

	public override void Enter( Building item ) {
		if ( !item.OnlyForDisp ) {
			item.UpdateIdleState();
		}
	}
}

/// <summary>
/// Destroyed: Building.ToDie has cleared it and shows the ruin; only the HP bar is left to hide.
/// </summary>
public class BuildingDestroyState : BuildingState
{
	public static readonly BuildingDestroyState Instance = new BuildingDestroyState();

	public override void Enter( Building item ) {
		if ( item.CurHPBar != null ) {
			item.CurHPBar.SetVisible( false );
		}
	}
}

/// <summary>
/// Held while out of control (stone, dizzy); the idle-only work of the building pauses.
/// </summary>
public class BuildingFreezeState : BuildingState
{
	public static readonly BuildingFreezeState Instance = new BuildingFreezeState();
}
