/*
 * Opens the warehouse UI for this building after the base handling.
 */
using UnityEngine;

public class BuildingWarehouse : Building
{

	public override void ShowUIOperation()
	{
		base.ShowUIOperation();
		m_cur_ui_obj = UIManager.Instance.ShowWarehouse( this );
	}
}
