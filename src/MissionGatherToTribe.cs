/*
 * Counts the target product added to the player's tribe toward a mission. When a target is set,
 * guidance opens the map.
 */
using UnityEngine;

using TribeInfo = CroodsLibs.TribeInfo;
using LocalDataManager = CroodsLibs.LocalDataManager;

public class MissionGatherToTribe : MissionBase
{
	private CroodsLibs.LocalData.ProductData m_product_data=null;
	public MissionGatherToTribe() : base(){ }
	protected override void Awake ()
	{
		base.Awake ();
		
		TribeInfo.OnTribeProductsAdd += OnTribeProductsAdd;
	}
	
	protected override void OnDestroy ()
	{
		base.OnDestroy ();
		
		TribeInfo.OnTribeProductsAdd -= OnTribeProductsAdd;
	}
	
	public override void Create (CroodsLibs.MissionInst inst)
	{
		base.Create (inst);
		
		OrderProductList.Clear ();
		CroodsLibs.StorageInst order1=new CroodsLibs.StorageInst ();
		order1.ProductID=MyData.TargetID;
		order1.Count=MyData.TotalCount;
		OrderProductList.Add (order1);
		
		m_product_data = LocalDataManager.Instance.DataBank.ProductDB [MyData.TargetID];
	}
	
	void OnTribeProductsAdd(int tribe_id, int product_id, int count)
	{
		// The full added count is credited, but only while the home scene exists and only for the
		// player's tribe.
		if ( HomeManager.Instance!=null && AccountInfo.MyTribe.ID == tribe_id && product_id == MyData.TargetID ) {
			DoMissionAction( count );
		}
	}
	
	protected override void UpdateIndicator ()
	{
		base.UpdateIndicator ();

		if (MyData.TargetID > 0) {
			UIManager.Instance.ShowMap(MapType.None );
		}
	}
}
