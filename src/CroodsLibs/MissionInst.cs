/*
 * Tracks one mission's progress for the owning tribe. FinishCount accumulates toward the mission
 * data's TotalCount, the step moves to Achieve when that total is reached, and GetReward pays out
 * before moving the step to Finished, which drops the mission from the tribe's current list. Each
 * change either goes through ChangeMissionStep or raises OnMissionInstUpdate directly.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace CroodsLibs
{
  #region missioninst
  public class MissionInst : BaseInst
  {
    public delegate void DgtOnMissionInstUpdate(MissionInst inst);

    /// <summary>
    /// Static, so one handler list is shared by every mission instance.
    /// </summary>
    public static DgtOnMissionInstUpdate OnMissionInstUpdate;

    public int CurStepValue;

    public int FinishCount;

    public double CreateTimeOA;
    public double CancelTimeOA;

    public LocalData.MissionData MyData
    {
      get
      {
        // Looked up by ProtoID on every read.
        return LocalDataManager.Instance.DataBank.GetMissionDataByID(ProtoID);
      }
    }

    public MissionStep MyStep
    {
      get
      {
        return (MissionStep)CurStepValue;
      }
    }

    public DateTime CreateTime 
    {
      get 
      { 
        return DateTime.FromOADate(CreateTimeOA); 
      } 
    }

    public DateTime CancelTime
    {
      get
      {
        return DateTime.FromOADate(CancelTimeOA);
      }
    }



    /// <summary>
    /// Setting the step already held does nothing and returns false, so no update is raised.
    /// </summary>
    public bool ChangeMissionStep(MissionStep cur_step)
    {
      bool has_executed = false;

      if (MyStep != cur_step)
      {
        CurStepValue = (int)cur_step;
        has_executed = true;

        // Reaching Finished removes the mission from the owning tribe's CurMissionInstList, if
        // present.
        if (MyStep == MissionStep.Finished)
        {
          if (MyTribeInst != null && MyTribeInst.CurMissionInstList.Contains(this))
          {
            MyTribeInst.CurMissionInstList.Remove(this);
          }
        }

        if (OnMissionInstUpdate != null)
        {
          OnMissionInstUpdate(this);
        }
      }

      return has_executed;
    }

    public bool ClearFinishCount()
    {
      FinishCount = 0;

      if (OnMissionInstUpdate != null)
      {
        OnMissionInstUpdate(this);
      }

      return true;
    }

    public bool AddFinishCount(int count)
    {
      FinishCount += count;

      // This relies on MissionStep's numeric order. With TotalCount 5 and FinishCount 3, adding 2
      // gives 5 and moves the mission to Achieve; a mission already at or past Achieve only
      // accumulates.
      if (CurStepValue < (int)MissionStep.Achieve && FinishCount >= MyData.TotalCount)
      {
        // ChangeMissionStep raises the update itself, so the else keeps each call to exactly one
        // notification.
        ChangeMissionStep(MissionStep.Achieve);
      }
      else if (OnMissionInstUpdate != null)
      {
        OnMissionInstUpdate(this);
      }

      return true;
    }

    /// <summary>
    /// Pays only from the Achieve step; from any other step, or with no owning tribe, it returns
    /// false and grants nothing.
    /// </summary>
    public bool GetReward()
    {
      bool has_executed = false;

      if (MyStep == MissionStep.Achieve)
      {
        if (MyTribeInst != null)
        {
          foreach (var kvp in MyData.RewardResources)
          {
            int product_id = kvp.Key;
            int count = kvp.Value;

            // Entries with a non-positive product ID or count, or an ID missing from ProductDB,
            // are skipped.
            if (product_id > 0 &&
                count > 0 &&
                LocalDataManager.Instance.DataBank.ProductDB.ContainsKey(product_id))
            {
              LocalData.ProductData product = LocalDataManager.Instance.DataBank.ProductDB[product_id];
              // Experience, star and soul products go to their own tribe counters; every other
              // product type goes into storage.
              switch (product.MyType)
              {
                case LocalData.ProductType.TribeExp:
                  MyTribeInst.AddExp(count);
                  break;
                case LocalData.ProductType.Star:
                  MyTribeInst.AddStar(count);
                  break;
                case LocalData.ProductType.Soul:
                  MyTribeInst.AddSoul(count);
                  break;
                default:
                  MyTribeInst.AddStorage(product_id, count);
                  break;
              }

            }
          }

          // Moving to Finished after the payout blocks a second claim, since the Achieve check no
          // longer passes.
          ChangeMissionStep(MissionStep.Finished);
          has_executed = true;

        }
      }

      return has_executed;
    }
  }
  #endregion
}
