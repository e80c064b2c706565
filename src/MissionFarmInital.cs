/*
 * Counts weeding actions toward a mission and marks the first farm whose instance is still in the
 * Pre state. UI is cleared before the indicator is placed.
 */
using UnityEngine;

using FarmInst = CroodsLibs.FarmInst;
using FarmBlockState = CroodsLibs.FarmBlockState;
using BuildingInstState = CroodsLibs.BuildingInstState;

public class MissionFarmInital : MissionBase
{
	public MissionFarmInital() : base(){ }
	protected override void Awake ()
	{
		base.Awake ();
		
		CroodsLibs.FarmInst.OnFarmInstDoWeeds += OnFarmInstDoWeeds;
	}
	
	protected override void OnDestroy ()
	{
		base.OnDestroy ();
		
		CroodsLibs.FarmInst.OnFarmInstDoWeeds -= OnFarmInstDoWeeds;
	}
	
	void OnFarmInstDoWeeds(CroodsLibs.FarmInst inst )
	{
		// Every weeding event adds 1, whatever farm or tribe it belongs to.
		DoMissionAction ( 1 );
	}

	protected override void UpdateIndicator ()
	{
		base.UpdateIndicator ();

		UIManager.Instance.ClearUIs ();

		FarmBlock[] farm_list = WorldManager.Instance.FingFarmsByState (FarmBlockState.Pre);
		if (farm_list != null && farm_list.Length > 0) {
			for (int i=0; i< farm_list.Length; ++i) {
				FarmBlock farm = farm_list [i];
				// The state is checked again on each instance, and only the first farm still in
				// Pre receives the indicator.
				if (farm.MyInst.MyState == FarmBlockState.Pre) {
					Common.Instance.ShowIndicator (farm);
					break;
				}
			}
		}
		
	}
}
