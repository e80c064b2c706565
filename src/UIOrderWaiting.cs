/*
 * Shows a waiting order's remaining delete time and its diamond price, refreshing both each
 * second, and lets the player pay diamonds to delete the order early.
 */
using UnityEngine;
using CroodsLibs;

public class UIOrderWaiting : UIBaseOrderInfo
{
	public UILabel UILabelTime;
	public UILabel UILabelDiamond;

	public override void Create (int order_inst_id)
	{
		base.Create (order_inst_id);

		OnUpdateStatus();

		// Runs by name once per second after a one-second delay; the direct call above fills the
		// labels immediately.
		InvokeRepeating("OnUpdateStatus", 1f, 1f);
	}

	void OnUpdateStatus()
	{
		int remain_secs = m_cur_order_inst.GetRemainDeleteSeconds();

		if(UILabelDiamond != null)
		{
			UILabelDiamond.text = CommonManager.Instance.ConvertTimeToDiamond(remain_secs).ToString();
		}

		if(UILabelTime != null)
		{
			UILabelTime.text = Common.GetTimeStringBySeconds(remain_secs, false);	
		}
	}

	public void OnClickDiamond()
	{
		if(OrderManager.Instance.DeleteOrder(m_cur_order_inst, true))
		{
			Destroy(gameObject);
		}
		else
		{
			UIManager.Instance.ShowDiamondNotEnoughDialog();
		}
	}
}
