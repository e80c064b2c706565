/*
 * Counts seeding toward a mission and marks an empty farm. Create sets the single order entry.
 * UpdateIndicator clears UIs, sets m_cur_step to WaitUIMain and marks the first Waiting farm. The
 * in-growth popup handler relies on that step to point at its finish button.
 */
using UnityEngine;

using FarmInst = CroodsLibs.FarmInst;
using FarmBlockState = CroodsLibs.FarmBlockState;
using BuildingInstState = CroodsLibs.BuildingInstState;

public class MissionFarmSeed : MissionBase
{
	public MissionFarmSeed() : base(){ }
	protected override void Awake ()
	{
		base.Awake ();

		UIFarmBlockInGrowth.OnUIFarmInGrowthOpened += OnUIFarmInGrowthOpened;
		CroodsLibs.FarmInst.OnFarmInstSeed += OnFarmInstSeed;
	}

	protected override void OnDestroy ()
	{
		base.OnDestroy ();
		
		UIFarmBlockInGrowth.OnUIFarmInGrowthOpened -= OnUIFarmInGrowthOpened;
		CroodsLibs.FarmInst.OnFarmInstSeed -= OnFarmInstSeed;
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

	void OnFarmInstSeed(CroodsLibs.FarmInst inst, int product_id)
	{
		// A TargetID of 0 accepts any seed, and each seeding adds 1.
		if( MyData.TargetID==0 || MyData.TargetID == product_id )
			DoMissionAction ( 1 );
	}

	protected override void UpdateIndicator ()
	{
		base.UpdateIndicator ();

		UIManager.Instance.ClearUIs ();
		// This step is what OnUIFarmInGrowthOpened checks before pointing at the finish button.
		m_cur_step = MStep.WaitUIMain;
		FarmBlock[] farm_list = WorldManager.Instance.FingFarmsByState (FarmBlockState.Waiting);
		if (farm_list != null && farm_list.Length > 0) {
			for (int i=0; i< farm_list.Length; ++i) {
				FarmBlock farm = farm_list [i];
				if (farm.MyInst.MyState == FarmBlockState.Waiting) {
					Common.Instance.ShowIndicator (farm);
					break;
				}
			}
		}
	}
	
	void OnUIFarmInGrowthOpened(UIFarmBlockInGrowth ownerui)
	{
		// The finish button is pointed at only with skip guidance on, after a 0.2 s delay.
		if( m_cur_step == MStep.WaitUIMain && MyData.IndicateSkip )
		{
			Common.Instance.ShowUIPointerDelay(ownerui.UIBtnFinish, true, 0.2f);
		}
	}
}
