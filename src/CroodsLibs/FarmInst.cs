/*
 * Runs one farm plot through weeding, seeding, optional diamond speed-up and harvest, keeping its
 * stage in the inherited State integer and its crop in ProductID and StartGrowingTimeOA. Each
 * action checks the current stage, charges the owning tribe where needed, and changes stage only
 * through ChangeState, which fires OnFarmInstUpdate. Weeding, seeding and harvest also give the
 * tribe experience and fire their own static event. The events are static, so one handler sees
 * every plot.
 */
using System;

using static CroodsLibs.LocalData;
using UnityEngine;


namespace CroodsLibs
{
    /// <summary>
    /// Farm plot state machine: Pre (weeds) -&gt; Waiting (weeding), Waiting -&gt; Growing (seeding),
    /// Growing -&gt; GrowUp (diamond speed-up), GrowUp -&gt; Waiting (harvest). Each step fires
    /// OnFarmInstUpdate through ChangeState.
    /// </summary>
    public class FarmInst : BaseInst
    {
        /// <summary>
        /// Fired by ChangeState on each real stage change, and again at the end of a successful
        /// seed, speed-up or harvest.
        /// </summary>
        public static DgtOnFarmInstUpdate OnFarmInstUpdate;
        public static DgtOnFarmInstDoWeeds OnFarmInstDoWeeds;
        public static DgtOnFarmInstSeed OnFarmInstSeed;
        public static DgtOnFarmInstGather OnFarmInstGather;

        public int Position;                                        //地块
        public int ProductID;                                       //在种产品

        /// <summary>
        /// OLE Automation date written when seeding; it is the start point for judging ripeness.
        /// </summary>
        public double StartGrowingTimeOA;                               //生长开始时间,用来判断果实是否成熟

        public FarmInst()
        {
        }

        /// <summary>
        /// Typed view of the inherited State integer, so the stage and State always hold the same
        /// value.
        /// </summary>
        public FarmBlockState MyState
        {
            get
            {
                return (FarmBlockState)State;
            }
            set
            {
                State = (int)value;
            }
        }


        public DateTime StartGrowingTime
        {
            get
            {
                return DateTime.FromOADate(StartGrowingTimeOA);
            }
        }

        /// <summary>
        /// When use_res is false the plot is cleared for free. When it is true, the tribe must pay
        /// GetWeedsMoney first; if that fails, nothing changes and false is returned.
        /// </summary>
        public bool DoWeeds(bool use_res)
        {
            bool ret = false;
            if (MyState == FarmBlockState.Pre)
            {
                // The price is read while this plot is still Pre, so it is not counted in the
                // doubling.
                if (!use_res || MyTribeInst.UseMoney(GetWeedsMoney()))
                {
                    ret = true;
                    ChangeState(FarmBlockState.Waiting);
                    if (OnFarmInstDoWeeds != null)
                    {
                        OnFarmInstDoWeeds(this);
                    }
                    //算经验
                    if(MyTribeInst != null)
                    {
                        MyTribeInst.AddExpByType(TribeExpEvent.CreateFarm, 1);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Price doubles with every plot already cleared of weeds, this one excluded because it is
        /// still Pre. Example: base 10 with 3 cleared plots costs 10 * 2^3 = 80.
        /// </summary>
        public int GetWeedsMoney()
        {
            // Counts every plot of the tribe that has left Pre, including Waiting, Growing and
            // GrowUp plots.
            int num = 0;
            for (int i = 0; i < MyTribeInst.FarmInstList.Count; i++)
            {
                var inst = MyTribeInst.FarmInstList[i];
                if(inst.MyState != FarmBlockState.Pre)
                {
                    num++;
                }
            }
            // Math.Pow returns a double, so it is floored and cast back to int before the
            // multiply.
            var cost = CommonManager.Instance.FarmWeedsMoney * (int)Math.Floor(Math.Pow(2, num));
            return cost;
        }

        /// <summary>
        /// Returns false and fires nothing when the plot is already in new_state, so callers can
        /// use the result to tell whether the move really happened.
        /// </summary>
        public bool ChangeState(FarmBlockState new_state)
        {
            bool ret = false;
            if (new_state != MyState)
            {
                MyState = new_state;
                ret = true;
                if (OnFarmInstUpdate != null)
                {
                    OnFarmInstUpdate(this);
                }
            }

            return ret;
        }

        /// <summary>
        /// Only a Waiting plot can be sown. The crop and start time are stored after ChangeState
        /// succeeds.
        /// </summary>
        public bool SeedingFarm(int product_id)
        {
            bool ret = false;
            if (MyState == FarmBlockState.Waiting)
            {
                if (ChangeState(FarmBlockState.Growing))
                {
                    // The update fired inside ChangeState runs before these fields are set. The
                    // OnFarmInstUpdate call at the end of this method lets handlers see the new
                    // crop and start time.
                    ProductID = product_id;
                    StartGrowingTimeOA = CommonManager.Instance.CurDateTimeOA;
                    ret = true;
                    //算经验
                    if(MyTribeInst != null)
                    {
                        MyTribeInst.AddExpByType(TribeExpEvent.SeedFarm, 1);
                    }
                    if (OnFarmInstSeed != null)
                    {
                        OnFarmInstSeed(this, ProductID);
                    }
                    if (OnFarmInstUpdate != null)
                    {
                        OnFarmInstUpdate(this);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Needs a crop, the Growing stage, and enough diamonds. The price comes from the product's
        /// full ProduceTime, not from the time left.
        /// </summary>
        public bool GrownUpImmediately()
        {
            bool ret = false;
            if (ProductID > 0)
            {
                if(MyState == FarmBlockState.Growing)
                {
                    var product_data = LocalDataManager.Instance.DataBank.ProductDB[ProductID];
                    int cost = CommonManager.Instance.ConvertTimeToDiamond(product_data.ProduceTime);
                    if (MyTribeInst != null && MyTribeInst.Diamond >= cost)
                    {
                        if (ChangeState(FarmBlockState.GrowUp))
                        {
                            // Diamonds are taken only after the stage change succeeds, so a failed
                            // change costs nothing.
                            MyTribeInst.UseDiamond(cost);
                            ret = true;
                            if (OnFarmInstUpdate != null)
                            {
                                OnFarmInstUpdate(this);
                            }
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Harvest adds the building's ProduceCount of the crop to tribe storage. The plot goes
        /// back to Waiting only if storage accepted at least one unit; if AddStorage returns 0, the
        /// crop stays ready.
        /// </summary>
        public bool GatherFarm()
        {
            bool ret = false;
            if (ProductID > 0)
            {
                if(MyState == FarmBlockState.GrowUp)
                {
                    // The yield depends on the plot's building prototype, not on the product.
                    var building_data = LocalDataManager.Instance.DataBank.BuildingDB[ProtoID];
                    int get_num = MyTribeInst.AddStorage(ProductID, building_data.ProduceCount);
                    if (get_num > 0)
                    {
                        if (ChangeState(FarmBlockState.Waiting))
                        {
                            if (OnFarmInstGather != null)
                            {
                                // Fired before ProductID is cleared, so handlers can still read
                                // the harvested crop from the instance.
                                OnFarmInstGather(this, ProductID);
                            }

                            ProductID = 0;
                            ret = true;
                            //算经验
                            if(MyTribeInst != null)
                            {
                                // Experience scales with the amount stored. Example: 5 units
                                // accepted give 5 points of GatherProducts experience.
                                MyTribeInst.AddExpByType(TribeExpEvent.GatherProducts, get_num);
                            }
                            if(OnFarmInstUpdate != null)
                            {
                                OnFarmInstUpdate(this);
                            }
                        }
                    }
                }
            }

            return ret;
        }

        public delegate void DgtOnFarmInstDoWeeds(FarmInst inst);
        public delegate void DgtOnFarmInstGather(FarmInst inst, int product_id);
        public delegate void DgtOnFarmInstSeed(FarmInst inst, int product_id);
        public delegate void DgtOnFarmInstUpdate(FarmInst inst);
    }
}
