/*
 * Keeps this factory producing its configured default product on its own and shows a popup of the
 * products gained when storage is filled automatically. It subscribes to two static building
 * events in Awake and removes them in OnDestroy, and each handler acts only on this building's
 * instance ID; idle-state updates and storage use both lead into TryAutoProduce.
 */
using CroodsLibs;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BuildingAnimation : BuildingFactory
{
	#region Methods
	protected override void Awake()
	{
		base.Awake();
		// These are static events, so every instance must unsubscribe in OnDestroy or destroyed
		// buildings would still be called.
		BuildingInst.OnBuldingAutoAddStorage += OnBuldingAutoAddStorage;
		BuildingInfo.OnBuldingStorageUsed += OnBuldingStorageUsed;
	}
	protected override void OnDestroy()
	{
		base.OnDestroy();
		BuildingInst.OnBuldingAutoAddStorage -= OnBuldingAutoAddStorage;
		BuildingInfo.OnBuldingStorageUsed -= OnBuldingStorageUsed;
	}
	public override void UpdateIdleState()
	{
		base.UpdateIdleState();
		// The worker refresh runs through a coroutine, 0.1 seconds after the idle state is
		// applied.
		StartCoroutine(WaitToUpdateWorkers());
		TryAutoProduce();
	}
	void TryAutoProduce()
	{
		// Queues the default product without spending resources only when nothing is in
		// production, a default exists and storage is empty; for example, with MyData.ProductID 3
		// and CurStorage 1, nothing starts.
		if (ProductID == 0 && MyData.ProductID > 0 && MyInst.CurStorage == 0)
		{
			BuildProduct(MyData.ProductID, false);
		}
	}
	IEnumerator WaitToUpdateWorkers()
	{
		yield return new WaitForSeconds(0.1f);
		UpdateWorkers(0);
	}
	protected override void BindAvatarToBuilding(Avatar avatar)
	{
		base.BindAvatarToBuilding(avatar);
		if (avatar.ProtoID == MyData.WorkerID)
		{
			avatar.ChangeMeshRenderQueue(-200);
			avatar.OrgDirX = -1f;
			if (avatar.CurBoxCollider != null)
			{
				Destroy(avatar.CurBoxCollider);
			}
		}
	}
	void OnBuldingAutoAddStorage(BuildingInst inst, int org_prod_id, Dictionary<int, int> res)
	{
		if (inst.ID == MyInst.ID)
		{
			UIManager.Instance.ShowPopGetProducts(GetModelRoot(), BodyRect / 2, res);
		}
	}
	void OnBuldingStorageUsed(BuildingInst inst, int product_id, int count)
	{
		if (inst.ID == MyInst.ID)
		{
			TryAutoProduce();
		}
	}
	#endregion
}
