/*
 * Order row for a rejected order: it shows the remaining delete time, refreshed once per second,
 * and the diamond price set at Create. It lets the player pay to remove the order.
 */
using UnityEngine;
using CroodsLibs;


public class UIRejectItem : UIOrderItem {	
	public UILabel UILabelTime;
	public UILabel UILabelDiamonds;

	/// <summary>
	/// Starts above one second so the first Update fills the time label at once.
	/// </summary>
	float m_cur_tick_time = 100f;

	public override void Create (UIOrderBoard ownerui, OrderInst inst, int idx)
	{
		base.Create (ownerui, inst, idx);

		int remain_secs = MyInst.GetRemainDeleteSeconds();

		int diamonds = CommonManager.Instance.ConvertTimeToDiamond(remain_secs);
		
		if(UILabelDiamonds != null)
		{
			UILabelDiamonds.text = diamonds.ToString();
		}
	}

	protected void Update()
	{
		m_cur_tick_time += Time.deltaTime;

		if(m_cur_tick_time >= 1f)
		{
			m_cur_tick_time = 0f;
			
			int remain_secs = MyInst.GetRemainDeleteSeconds();
			
			if(UILabelTime != null)
			{
				UILabelTime.text = Common.GetTimeStringBySeconds(remain_secs, false);
			}
		}
	}

	public void OnClickRemove()
	{
		int rem_secs = MyInst.GetRemainDeleteSeconds();

		int diamonds = CommonManager.Instance.ConvertTimeToDiamond(rem_secs);

		// The diamond balance is checked here before DeleteOrder; if it is too low, the not-enough
		// dialog is shown instead.
		if(AccountInfo.MyTribe.Diamond >= diamonds)
		{
			OrderManager.Instance.DeleteOrder(MyInst, true);
		}
		else
		{
			UIManager.Instance.ShowDiamondNotEnoughDialog();
		}
	}
}
