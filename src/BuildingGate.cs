/*
 * Lines up avatars that check in at the gate to its left, in arrival order, and puts their AI
 * worker into waiting mode until they check out.
 */
using UnityEngine;

public class BuildingGate : Building
{

    protected override void OnCheckInHome(Avatar avatar)
    {
        base.OnCheckInHome(avatar);
        if (!WaitingList.Contains(avatar))
        {
            WaitingList.Add(avatar);
            // Uses the list size after adding, so the first avatar stands 150 units left of the
            // gate and the second 300.
            avatar.MoveToPos(CurPos + new Vector3(WaitingList.size*(-150f), 0, 0), this);
            if (avatar.CurAIWorker != null)//current worker
            {
                avatar.CurAIWorker.IsWaitingMode = true;
            }
        }
    }
    protected override void OnCheckOutHome(Avatar avatar)
    {
        base.OnCheckOutHome(avatar);
        if (WaitingList.Contains(avatar))
        {
            if (avatar.CurAIWorker != null)//current worker
            {
                avatar.CurAIWorker.IsWaitingMode = false;
            }
            WaitingList.Remove(avatar);
        }
    }
}
