/*
 * Counts the target product added to the player's tribe toward a mission. Guidance looks for an
 * avatar of a subordinate tribe carrying that product and points at its collect button. Create
 * guards the product lookup, so an unknown target leaves m_product_data null.
 */
using UnityEngine;

using TribeInfo = CroodsLibs.TribeInfo;
using LocalData = CroodsLibs.LocalData;
using LocalDataManager = CroodsLibs.LocalDataManager;
using TribeType = CroodsLibs.LocalData.TribeType;

public class MissionGatherTribute : MissionBase
{
	private CroodsLibs.LocalData.ProductData m_product_data=null;
	public MissionGatherTribute() : base(){ }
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
		
		if( LocalDataManager.Instance.DataBank.ProductDB.ContainsKey( MyData.TargetID ) ) {
			m_product_data = LocalDataManager.Instance.DataBank.ProductDB [MyData.TargetID];
		}
	}
	
	protected override void UpdateIndicator ()
	{
		base.UpdateIndicator ();
		
		UIManager.Instance.ClearUIs ();

		for (int i=0;i<WorldManager.Instance.TotalAvatarList.size;++i) {
			Avatar ava = WorldManager.Instance.TotalAvatarList[i];
			// Only avatars whose tribe's ParentID equals the player's tribe id are considered.
			if( ava.MyInst.MyTribeInst!=null && ava.MyInst.MyTribeInst.ParentID == AccountInfo.TribeInstID ) {
				if( ava.MyProductItem!=null && ava.MyProductItem.ProductID == MyData.TargetID )
				{
					// The camera is bound to the first matching avatar over 0.5 s, and its product
					// button gets an immediate pointer. The search then stops.
					WorldManager.Instance.SetBindingCamera(ava,0.5f);
					Common.Instance.ShowUIPointer(ava.MyProductItem.UIBtnClick);
					break;
				}
			}
		}
	}
	
	void OnTribeProductsAdd(int tribe_id, int product_id, int count)
	{
		// The full added count is credited, but only while the home scene exists and only for the
		// player's tribe and the target product.
		if ( HomeManager.Instance!=null && AccountInfo.MyTribe.ID == tribe_id && product_id == MyData.TargetID ) {
			DoMissionAction( count );
		}
	}
}
