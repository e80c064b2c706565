/*
 * Counts farm harvests toward a mission and points at a farm to harvest. Create records the target
 * product and count as the single order entry. UpdateIndicator clears open UIs and marks a
 * matching ripe farm.
 */
using UnityEngine;

public class MissionFarmGather : MissionBase
{
	public MissionFarmGather() : base(){ }
	protected override void Awake ()
	{
		base.Awake ();

		CroodsLibs.FarmInst.OnFarmInstGather += OnFarmInstGather;
	}

	protected override void OnDestroy ()
	{
		base.OnDestroy ();
		
		CroodsLibs.FarmInst.OnFarmInstGather -= OnFarmInstGather;
	}
	
	public override void Create (CroodsLibs.MissionInst inst)
	{
		base.Create (inst);
		
		OrderProductList.Clear ();
		CroodsLibs.StorageInst order1=new CroodsLibs.StorageInst ();
		order1.ProductID=MyData.TargetID;
		order1.Count=MyData.TotalCount;
		OrderProductList.Add (order1);
	}

	void OnFarmInstGather(CroodsLibs.FarmInst inst, int product_id)
	{
		// A TargetID of 0 accepts any product, and each gather adds 1.
		if( MyData.TargetID==0 || MyData.TargetID == product_id )
		DoMissionAction ( 1 );
	}

	protected override void UpdateIndicator ()
	{
		base.UpdateIndicator ();
		
		UIManager.Instance.ClearUIs ();
		
		// The first matching farm whose instance is GrowUp is marked. A Growing one found earlier
		// is kept only as a fallback.
		FarmBlock[] farm_list = WorldManager.Instance.FingFarmsByState (CroodsLibs.FarmBlockState.GrowUp);
		if (farm_list != null && farm_list.Length > 0) {
			FarmBlock farm_wait = null;
			for (int i=0; i< farm_list.Length; ++i) {
				FarmBlock farm = farm_list [i];
				if (MyData.TargetID == 0 || MyData.TargetID == farm.ProductID) {
					if (farm.MyInst.MyState == CroodsLibs.FarmBlockState.GrowUp) {
						Common.Instance.ShowIndicator(farm);
						// Clearing the fallback stops a growing farm from also being marked once a
						// ripe one was found.
						farm_wait = null;
						break;
					} else if(farm_wait==null && farm.MyInst.MyState == CroodsLibs.FarmBlockState.Growing ) {
						farm_wait = farm;
					}
				}
			}
			
			// The growing fallback is marked only when skip guidance is enabled.
			if( farm_wait!=null && MyData.IndicateSkip ){
				Common.Instance.ShowIndicator(farm_wait);
			}
		}
	}
}
