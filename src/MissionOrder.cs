/*
 * Counts order completions toward the mission and guides the player to the order board.
 * UpdateIndicator points at the order button, and OnOrderBoardOpen points at the first achieved
 * order, but only while m_cur_step is WaitUIMain, a value this class never sets itself.
 */
using UnityEngine;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class MissionOrder : MissionBase
{
    protected override void Awake()
    {
        base.Awake();

        UIOrderBoard.OnOrderBoardOpen += OnOrderBoardOpen;
        OrderInst.OnOrderInstFinish += OnOrderInstFinish;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        UIOrderBoard.OnOrderBoardOpen -= OnOrderBoardOpen;
        OrderInst.OnOrderInstFinish -= OnOrderInstFinish;
    }

    public override void Create(MissionInst inst)
    {
        base.Create(inst);
    }

    protected override void UpdateIndicator()
    {
        base.UpdateIndicator();

        PoinToTribeButton("BtnOrder", false);
    }

    void OnOrderBoardOpen(UIOrderBoard ownerui)
    {
        if (m_cur_step == MStep.WaitUIMain)
        {
            for (int i = 0; i < ownerui.OrderItemList.size; i++)
            {
                UIOrderItem item = ownerui.OrderItemList[i];
                if (item.MyInst.Achieved)
                {
                    Common.Instance.ShowUIPointerDelay(item.UIBtnIcon, true, 0.3f);
                    break;
                }
            }
        }
    }

    void OnOrderInstFinish(OrderInst inst)
    {
        // Each finished order adds one action, whichever order it was.
        DoMissionAction(1);
    }
}
