/*
 * Extends the base order panel with the tribe's name and its master's icon, looked up in the local
 * tribe and avatar tables by the order's ProtoID; confirming just closes the panel.
 */
using UnityEngine;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class UIBattleOrderInfo : UIBaseOrderInfo
{
    public override void Create(int order_inst_id)
    {
        base.Create(order_inst_id);

        // The name and icon stay unchanged when the order is missing or its ProtoID is not a tribe
        // entry.
        if (m_cur_order_inst != null && LocalDataManager.Instance.DataBank.TribeDB.ContainsKey(m_cur_order_inst.ProtoID))
        {
            TribeData tribe_data = LocalDataManager.Instance.DataBank.TribeDB[m_cur_order_inst.ProtoID];
            AvatarData avatar_data = LocalDataManager.Instance.DataBank.AvatarDB[tribe_data.MasterID];

            if (UILabelName != null)
            {
                UILabelName.text = tribe_data.Name;
            }

            if (UISpriteIcon != null)
            {
                UISpriteIcon.spriteName = avatar_data.Icon;
            }
        }
    }

    public override void OnClickConfirmOrder()
    {
        if (UIManager.Instance.CurTaskBoard != null)
        {
            CloseUI();
        }
        else
        {
            CloseUI();
        }
    }
}
