/*
 * Tracks a mission to rename the player's tribe: in the home state it opens the rename dialog with
 * its close button hidden, and a name change on the player's own tribe reports one action.
 */
using UnityEngine;
using CroodsLibs ;

public class MissionTribeName : MissionBase
{
    protected override void Awake()
    {
        base.Awake();
		TribeInst.OnTribeNameChange += OnTribeNameChange ;
	}
	
	protected override void OnDestroy()
	{
		base .OnDestroy () ;
		TribeInst.OnTribeNameChange -= OnTribeNameChange ;
	}
	
	protected override void UpdateIndicator ()
	{
        if (Common.Instance.CurGameState == Common.GameState.Home )
		{
			base .UpdateIndicator () ;
			InputDlg dlg = UIManager.Instance.ShowChangeTribeName(false) ;
			if( dlg != null && dlg.UIBtnClose != null )
			{
				dlg.UIBtnClose.gameObject.SetActive(false) ;
			}
		}
	}
	
	private void OnTribeNameChange(TribeInst inst)
	{
		if( inst.ID == AccountInfo.MyTribe.ID )
		{
			DoMissionAction( 1 ) ;
		}
	}
}
