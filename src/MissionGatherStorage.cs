/*
 * Counts products added to the player's tribe toward a mission and points at matching collection
 * items on production buildings. Create sets the order entry and loads the product data that
 * UpdateIndicator compares against, so it must run first.
 */
using UnityEngine;

using TribeInfo = CroodsLibs.TribeInfo;
using LocalDataManager = CroodsLibs.LocalDataManager;
using BuildingType = CroodsLibs.LocalData.BuildingType;

public class MissionGatherStorage : MissionBase
{
	private CroodsLibs.LocalData.ProductData m_product_data=null;
	public MissionGatherStorage() : base(){ }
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
		
		// The product is read with the indexer, so the target id is expected to be a key of
		// ProductDB.
		m_product_data = LocalDataManager.Instance.DataBank.ProductDB [MyData.TargetID];
	}
	
	void OnTribeProductsAdd(int tribe_inst_id, int product_id, int count)
	{
		// Only additions while the home scene exists, for the player's own tribe and the target
		// product, count. Each adds its count.
		if ( HomeManager.Instance!=null && AccountInfo.MyTribe.ID == tribe_inst_id && product_id == MyData.TargetID ) {
			DoMissionAction( count );
		}
	}
	
	protected override void UpdateIndicator ()
	{
		base.UpdateIndicator ();
	
		UIManager.Instance.ClearUIs ();

		if (MyData.TargetID > 0) {
			for (int i=0;i<WorldManager.Instance.BuildingList.size;++i) {
				Building building = WorldManager.Instance.BuildingList [i];
				if (building.MyType == BuildingType.Production || building.MyType == BuildingType.Factory) {
					// A building matches if it makes the target product itself, or if its product
					// type equals the target product's type.
					if( building.ProductID == MyData.TargetID || building.MyProductType == m_product_data.MyType ) {
						for (int j=0;j< building.ProductItemList.size; ++j) {
							BuildingProductItem item = building.ProductItemList [j];
							if (item.ProductID == MyData.TargetID) {
								// There is no break, so each matching item found moves the camera
								// and shows a pointer.
								WorldManager.Instance.MoveCameraToTarget (building,0,0.5f);
								Common.Instance.ShowUIPointerDelay (item.UIBtnClick);
							}
						}
					}
				}
			}
		}
	}
}
