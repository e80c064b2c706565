/*
 * A mine that makes temporary workers produce when they arrive and carry its product away when
 * they leave. SetWorker equips the avatar with the product's tool before the base class registers
 * it.
 */
using UnityEngine;
using CroodsLibs;

public class BuildingMine : Building
{
    #region Overrides
    protected override void Start()
    {
        base.Start();

        // Mines for product 5 shift their model 240 units along x.
        if (MyData.ProductID == 5)
        {
            ModelRoot.transform.localPosition = new Vector3(240, 0, 0);
        }
    }

    protected override void OnCheckInHome(Avatar avatar)
    {
        base.OnCheckInHome(avatar);

        if (TempWorkerList.Contains(avatar))
        {
            if (avatar.CurAIWorker != null)
            {
                // Working time is reset so that production on each visit counts from zero.
                avatar.CurAIWorker.CurWorkingTime = 0;
            }
            avatar.CurActStateMachine.ChangeState(WorkProducingState.Instance);
        }
    }

    protected override void OnCheckOutHome(Avatar avatar)
    {
        // Only temporary workers carry ProduceCount units of the product away, but every departing
        // avatar with an AI worker is sent home.
        if (TempWorkerList.Contains(avatar))
        {
            if (avatar.CurAIWorker != null)
            {
                avatar.CurAIWorker.StartCarrying(MyData.ProductID, MyData.ProduceCount);
            }
        }
        if (avatar.CurAIWorker != null)
        {
            avatar.CurAIWorker.BackToHome();
        }

        base.OnCheckOutHome(avatar);
    }

    public override bool SetWorker(Avatar avatar)
    {
        avatar.UpdateProductTool(MyData.ProductID);
        return base.SetWorker(avatar);
    }
    #endregion
}
