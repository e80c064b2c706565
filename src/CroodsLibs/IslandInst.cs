/*
 * One island on the tribe's map, whose behaviour depends on its IslandType. Order islands hold
 * requested products, and their reward is money summed from product prices. Pirate and Tribe
 * islands point at a target tribe through TargetID, and Treasure islands reward their stored
 * products. CreateTime0A is reset whenever the target changes and drives the refresh countdowns.
 * On the server, UpdateIslandStatus clears targets whose tribe is gone and, once the free refresh
 * interval passes, searches for a new opponent.
 */
using System.Collections.Generic;

using static CroodsLibs.LocalData;
using UnityEngine;


namespace CroodsLibs
{
    public class IslandInst : BaseInst
    {
        public static DgtOnIslandInstUpdate OnIslandInstUpdate;

        public int Position;                                        //所属位置
        public double CreateTime0A;                                 //创建时间,订单、海盗、部落 时有使用
        public int[] ProductIDs;                                    //订单
        public int[] ProductNums;
        /// <summary>
        /// Starts at -1 and is compared against IslandTargetType values. Any value above 0 is
        /// treated as a real target id.
        /// </summary>
        public int TargetID = -1;                                   //寻宝、海盗、部落都会用到

        public IslandInst()
        {
        }

        public IslandType MyType
        {
            get
            {
                return (IslandType)Type;
            }
            set
            {
                Type = (int)value;
            }
        }

        public System.DateTime CreateTime
        {
            get
            {
                return System.DateTime.FromOADate(CreateTime0A);
            }
        }

        /// <summary>
        /// Builds a new list on every read by pairing ProductIDs and ProductNums by index. IDs
        /// without a matching count are dropped, and extra counts are ignored. If either array is
        /// null, the result is an empty list.
        /// </summary>
        public List<StorageInst> Products
        {
            get
            {
                List<StorageInst> list = new List<StorageInst>();
                if(ProductIDs != null && ProductNums != null)
                {
                    for (int i = 0; i < ProductIDs.Length; i++)
                    {
                        if(ProductNums.Length > i)
                        {
                            list.Add(new StorageInst(ProductIDs[i], ProductNums[i]));
                        }
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Returns null for a Pirate island whose target is not in TribeDB. Other types return the
        /// Products list itself.
        /// </summary>
        public List<StorageInst> Rewards
        {
            get
            {
                List<StorageInst> list = null;
                if(MyType == IslandType.Order)                      //订单酬劳
                {
                    list = new List<StorageInst>();
                    if (Products != null)
                    {
                        int drops = 0;
                        for (int i = 0; i < Products.Count; i++)
                        {
                            StorageInst product = Products[i];
                            if(LocalDataManager.Instance != null && LocalDataManager.Instance.DataBank != null && LocalDataManager.Instance.DataBank.ProductDB.ContainsKey(product.ProductID))
                            {
                                ProductData product_data = LocalDataManager.Instance.DataBank.ProductDB[product.ProductID];
                                // Unknown product ids add nothing. Example: 2 of a product priced
                                // 5 and 3 of a product priced 10 give 2*5 + 3*10 = 40 money.
                                drops += product_data.Money * product.Count;
                            }
                        }
                        list.Add(new StorageInst((int)ProductType.Money, drops));
                    }
                }
                else if(MyType == IslandType.Pirate)                //海盗掠夺收获
                {
                    if (LocalDataManager.Instance.DataBank.TribeDB.ContainsKey(TargetID))
                    {
                        list = new List<StorageInst>();
                        TribeData tribe_data = LocalDataManager.Instance.DataBank.TribeDB[TargetID];
                        list.Add(new StorageInst((int)ProductType.Money, tribe_data.Money));
                    }
                }
                else
                {
                    //其他岛屿奖励
                    list = Products;
                }
                return list;
            }
        }

        public void SetRootPosition(int pos)
        {
            if(Position != pos)
            {
                Position = pos;
                if (OnIslandInstUpdate != null)
                {
                    OnIslandInstUpdate(this);
                }
            }
        }

        /// <summary>
        /// Setting a new target also resets CreateTime0A to now, which restarts the countdown in
        /// GetResetPKTribeCountdown.
        /// </summary>
        public void SetTargetID(int id)
        {
            if (TargetID != id)
            {
                TargetID = id;
                CreateTime0A = CommonManager.Instance.CurDateTimeOA;
                if (OnIslandInstUpdate != null)
                {
                    OnIslandInstUpdate(this);
                }
            }
        }

        /// <summary>
        /// With use_res false, the order counts as submitted without taking anything from storage.
        /// </summary>
        public bool SubmitProducts(bool use_res)
        {
            bool ret = false;
            if(!use_res || MyTribeInst.UseStorage(Products))
            {
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Only Pirate and Treasure islands pay out. Every type is removed from IslandInfo
        /// afterwards. Dictionary.Add throws if the same product id appears twice in Rewards.
        /// </summary>
        public Dictionary<int, int> GetRewards()
        {
            Dictionary<int, int> dict = new Dictionary<int, int>();
            if ((MyType == IslandType.Pirate || MyType == IslandType.Treasure) && Rewards != null)
            {
                for (int i = 0; i < Rewards.Count; i++)
                {
                    dict.Add(Rewards[i].ProductID, Rewards[i].Count);
                }
                MyTribeInst.AddStorage(Rewards);
            }
            IslandInfo.Instance.RemoveIslandInst(ID);

            return dict;
        }

        /// <summary>
        /// Seconds left until the target may be refreshed for free, clamped at 0. It is 0 when
        /// there is no target. Example: with a refresh time of 600 and 200 seconds since
        /// CreateTime, 400 is returned.
        /// </summary>
        public float GetResetPKTribeCountdown()
        {
            float value = 0;
            if(TargetID > 0)
            {
                value = (float)(CommonManager.Instance.PKIslandRefreshTribeTime - CommonManager.Instance.CompareDateTime(CreateTime).TotalSeconds);
                if(value < 0)
                {
                    value = 0;
                }
            }
            return value;
        }

        public TribeInst SearchPKTribe(bool use_res)
        {
            TribeInst inst = null;
            float countdown = GetResetPKTribeCountdown();
            // The search is free when less than a second remains or use_res is false. Otherwise
            // the tribe pays diamonds for the remaining time, and a failed payment returns null.
            if (countdown < 1 || !use_res || MyTribeInst.UseDiamond(CommonManager.Instance.ConvertTimeToDiamond(countdown)))
            {
                MemoInst memo_inst = MemoInfo.Instance.GetMemoInst(TribeInstID);
                // A found tribe becomes the new target, which also restarts the countdown. When no
                // tribe is found, the old target is kept.
                inst = memo_inst.GetPKTribeInst(false);
                if(inst != null)
                {
                    SetTargetID(inst.ID);
                }
            }
            return inst;
        }

        /// <summary>
        /// 检查海岛目标是否可用
        /// </summary>
        /// <returns></returns>
        public bool CheckTargetAvailable()
        {
            bool ret = false;
            if (TargetID > 0 && MyType == IslandType.Tribe)
            {
                if (TribeInfo.Instance.GetTribeInst(TargetID) != null)
                {
                    ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// 更新海岛状态(员工更新，服务器生成数据)
        /// </summary>
        public void UpdateIslandStatus()
        {
            // Target clearing and opponent generation run only on the server.
            if (!CommonManager.Instance.IsServer)
                return;

            if (MyType == IslandType.Tribe)
            {
                //判断存在目标部落时,部落是否已经被删除
                if (TargetID > 0)
                {
                    if (!CheckTargetAvailable())
                    {
                        // A deleted target becomes IslandTargetType.Null, and the zero
                        // CreateTime0A puts CreateTime far in the past, so the refresh check below
                        // passes at once.
                        TargetID = (int)IslandTargetType.Null;
                        CreateTime0A = 0;
                    }
                }

                if (TargetID <= 0)
                {
                    //判断岛屿刷新间隔时间
                    if (CommonManager.Instance.CompareDateTime(CreateTime).TotalSeconds >= CommonManager.Instance.FreeIslandRefreshTribeTime)
                    {
                        // When TargetID equals IslandTargetType.None, a new opponent is picked
                        // without creating a combat. Otherwise a found opponent also produces an
                        // island combat that is finished at once with the ReduceTen result.
                        bool no_act = false;            //之前没有搜索过对手
                        if(TargetID == (int)IslandTargetType.None)
                        {
                            no_act = true;
                        }
                        TribeInst inst = SearchPKTribe(false);
                        if (inst != null && !no_act)
                        {
                            CombatInst combat_inst = CombatInfo.Instance.GenerateCombatInst(CombatType.Island, inst.ID, TribeInstID, CommonManager.Instance.CurDateTimeOA, ID);
                            combat_inst.FinishCombat(0, true, (int)IslandResultType.ReduceTen);
                        }
                    }
                }
            }
        }

        public delegate void DgtOnIslandInstUpdate(IslandInst inst);
    }
}
