/*
 * Counts fish gathered from the pool toward a mission. Guidance clears UIs and runs the pool's
 * click handler in place of the player.
 */
using UnityEngine;

using BuildingInfo = CroodsLibs.BuildingInfo;

public class MissionFish : MissionBase
{
	public MissionFish() : base(){ }
	protected override void Awake ()
	{
		base.Awake ();
		
		PoolComformDlg.OnPoolGatherFish += OnPoolGatherFish;
	}
	
	protected override void OnDestroy ()
	{
		base.OnDestroy ();
		
		PoolComformDlg.OnPoolGatherFish -= OnPoolGatherFish;
	}
	
	protected override void UpdateIndicator ()
	{
		base.UpdateIndicator ();
		
		UIManager.Instance.ClearUIs ();

		if (HomeManager.Instance.MyPool != null) {
			HomeManager.Instance.MyPool.OnClick();
		}
	}

	void OnPoolGatherFish(int fish_id, int count )
	{
		// The gathered count is added, not 1. A TargetID of 0 accepts any fish.
		if(MyData.TargetID==0 || MyData.TargetID==fish_id)
			DoMissionAction ( count );
	}
}
