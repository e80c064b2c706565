/*
 * Models one order that a tribe puts to the player, and pays out its rewards once the order is
 * fulfilled. The order keeps its required goods and its rewards as parallel ID and count arrays,
 * and the Products and Rewards properties pair them into StorageInst lists. FinishOrder checks the
 * order is still open and then checks its condition: goods in storage for product orders, or a
 * matching combat for battle orders. On success it pays the rewards, marks the order Finished
 * through ChangeStatus, removes any linked island, and raises the finish event. ChangeStatus
 * records the finish or reject time, which GetRemainDeleteSeconds later counts down from.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using static CroodsLibs.LocalData;
namespace CroodsLibs
{
    //订单实例类------------------------------------
    //所有的上下架操作必须发送通知事件
    public class OrderInst : BaseInst
    {
        //订单终或上下架通知事件
        public delegate void DgtOnOrderInstUpdate(OrderInst inst);
        /// <summary>
        /// Raised by ChangeStatus whenever the state actually changes, including the change to
        /// Finished made inside FinishOrder.
        /// </summary>
        public static DgtOnOrderInstUpdate OnOrderInstUpdate;

        //订单结束通知
        public delegate void DgtOnOrderInstFinish(OrderInst inst);
        /// <summary>
        /// Raised only by FinishOrder, after the state has already become Finished, so listeners
        /// see the final state.
        /// </summary>
        public static DgtOnOrderInstFinish OnOrderInstFinish;

        //订单状态
        public int OrderStateValue;
        //创建时间的OADate
        public double CreateTimeOA;
        //拒绝或完成时间的OADate
        public double RejectTimeOA;
        //这个订单要求商品
        public int[] ProductIDs;
        /// <summary>
        /// Parallel to ProductIDs by index, so entry i is the count for ProductIDs[i].
        /// </summary>
        public int[] ProductNums;
        //完成后的奖励
        public int[] RewardIDs;
        /// <summary>
        /// Parallel to RewardIDs by index, in the same way as ProductNums.
        /// </summary>
        public int[] RewardNums;
        //订单所属部落
        public int OrderTribeInstID;
        //生成关联的岛屿InstID
        public int IslandInstID;
        //任务达成(需要在场景中进行特殊逻辑实现)
        private bool m_achieved = false;
        /// <summary>
        /// Nothing in this class reads or sets this flag; FinishOrder does not check it.
        /// </summary>
        public bool Achieved
        {
            get
            {
                return m_achieved;
            }
            set
            {
                m_achieved = value;
            }
        }
        //订单达成条件的特殊信息(任务目标描述)
        private string m_info = string.Empty;
        public string Info
        {
            get
            {
                return m_info;
            }
            set
            {
                m_info = value;
            }
        }


        //所属部落
        public TribeInst OrderTribeInst
        {
            get
            {
                // Looked up again on every access rather than cached, and the code here
                // null-checks it before use.
                return TribeInfo.Instance.GetTribeInst(OrderTribeInstID);
            }
        }

        //类型
        public OrderType MyType
        {
            get
            {
                return (OrderType)Type;
            }
            set
            {
                Type = (int)value;
            }
        }

        //状态
        public OrderState MyStatus
        {
            get
            {
                return (OrderState)OrderStateValue;
            }
            set
            {
                OrderStateValue = (int)value;
            }
        }

        //创建时间
        public DateTime CreateTime
        {
            get
            {
                // Converted from the stored OLE Automation double on each read.
                return DateTime.FromOADate(CreateTimeOA);
            }
        }

        //订单完成或拒绝时间
        public DateTime RejectTime
        {
            get
            {
                return DateTime.FromOADate(RejectTimeOA);
            }
        }


        //要求的商品
        //ProductID和Count
        public List<StorageInst> Products
        {
            get
            {
                // A new list is built on every read, so editing it never changes ProductIDs or
                // ProductNums.
                List<StorageInst> products = new List<StorageInst>();
                if (ProductIDs != null && ProductNums != null)
                {
                    for (var i = 0; i < ProductIDs.Length; i++)
                    {
                        // Pairs are cut to the shorter array: IDs {3,5,7} with nums {2,4} give
                        // (3,2) and (5,4), and ID 7 is dropped.
                        if (ProductNums.Length > i)
                        {
                            StorageInst product = new StorageInst();
                            product.ProductID = ProductIDs[i];
                            product.Count = ProductNums[i];
                            products.Add(product);
                        }
                    }
                }
                return products;
            }
        }
        //要求的奖励
        //ProductID和Count
        public List<StorageInst> Rewards
        {
            get
            {
                List<StorageInst> rewards = new List<StorageInst>();
                // Gives an empty list if either reward array is null.
                if (RewardIDs != null && RewardNums != null)
                {
                    for (var i = 0; i < RewardIDs.Length; i++)
                    {
                        if (RewardNums.Length > i)
                        {
                            StorageInst product = new StorageInst();
                            product.ProductID = RewardIDs[i];
                            product.Count = RewardNums[i];
                            rewards.Add(product);
                        }
                    }
                }
                return rewards;
            }
        }


        //------------------------------------------
        //改变状态
        //返回值表示改变是否成功
        public bool ChangeStatus(OrderState new_state)
        {
            bool ret = false;
            // Setting the current state again returns false and raises no event.
            if (MyStatus != new_state)
            {
                MyStatus = new_state;
                // Both end states stamp RejectTimeOA, so it holds the finish time as well as the
                // reject time.
                if (MyStatus == OrderState.Rejected || MyStatus == OrderState.Finished)
                {
                    RejectTimeOA = CommonManager.Instance.CurDateTimeOA;
                }
                if (OnOrderInstUpdate != null)
                {
                    OnOrderInstUpdate(this);
                }
                ret = true;
            }
            return ret;
        }


        //完成订单
        //* 检查资源是否足够
        //* 扣除资源
        //* 添加奖励要求的资源
        public List<StorageInst> FinishOrder(bool use_res,int combat_inst_id = 0)
        {
            List<StorageInst> rewards = new List<StorageInst>();
            // An order that is already finished or rejected returns an empty list and changes
            // nothing.
            if (MyStatus != OrderState.Finished && MyStatus != OrderState.Rejected)
            {
                bool task_ok = false;
                // Order types other than Product and Battle leave task_ok false, so they never
                // complete here.
                if (MyType == OrderType.Product)
                {
                    //检查是否有足够的库存
                    if (!use_res || MyTribeInst.UseStorage(this.Products))
                    {
                        // With use_res false, the order passes without UseStorage being called.
                        task_ok = true;
                    }

                    //提交任务过程中，如果是副将NPC，根据商品获取成长属性点
                    if(task_ok && OrderTribeInst != null && OrderTribeInst.MasterAvatarInst != null)
                    {
                        for (int i = 0;i < this.Products.Count;i++)
                        {
                            StorageInst storage = this.Products[i];
                            // The indexer is used without a ContainsKey check, unlike
                            // StorageInst.MyData.
                            var product_data = LocalDataManager.Instance.DataBank.ProductDB[storage.ProductID];

                            //根据属性添加成长点数
                            if(product_data.GrowthAttribType > -1)
                            {
                                // Each required product with a growth type adds one point,
                                // whatever its count.
                                OrderTribeInst.MasterAvatarInst.AddAttribGrowthPoint(product_data.MyAttribType, 1);
                            }
                        }
                    }
                }
                else if (MyType == OrderType.Battle)
                {
                    //检查是否匹配战斗
                    CombatInst combat_inst = CombatInfo.Instance.GetCombatInst(combat_inst_id);
                    // The combat must belong to this order's TribeInstID and have the same
                    // ProtoID.
                    if(combat_inst != null
                        && combat_inst.TribeInstID == this.TribeInstID
                        && combat_inst.ProtoID == this.ProtoID)
                    {
                        task_ok = true;
                    }
                }
                if (task_ok)
                {
                    //添加订单要求的奖励
                    for (var i = 0; i < this.Rewards.Count; i++)
                    {
                        //奖励商品为良好的关系
                        StorageInst storage = this.Rewards[i];
                        // A reward with ProductID 10 goes to AddFriendship on the order's tribe
                        // instead of into storage. If the tribe lookup is null, it falls through
                        // to storage.
                        if(storage.ProductID == 10 && this.OrderTribeInst != null)
                        {
                            //良好的关系
                            this.OrderTribeInst.AddFriendship(storage.Count);
                        }
                        else
                        {
                            // Reward goods go to MyTribeInst, not to the order's own tribe.
                            MyTribeInst.AddStorage(storage.ProductID, storage.Count);
                        }
                    }
                    // Returns a fresh pairing of the reward arrays, the same entries that were
                    // just paid out.
                    rewards = this.Rewards;
                    //订单完成
                    this.ChangeStatus(OrderState.Finished);
                    // Zero or a negative ID means no island is linked.
                    if(this.IslandInstID > 0)
                    {
                        //删除关联的岛屿
                        IslandInfo.Instance.RemoveIslandInst(this.IslandInstID);
                    }
                    if (OnOrderInstFinish != null)
                    {
                        OnOrderInstFinish(this);
                    }
                }

            }
            // Empty unless the order completed during this call.
            return rewards;
        }

        //订单在拒绝状态下会被删除
        //计算还剩多少秒会被删除
        public int GetRemainDeleteSeconds()
        {
            // Elapsed seconds are rounded up: with a delete time of 60 and 10.2 s elapsed, ceil
            // gives 11 and the result is 49.
            var ret = CommonManager.Instance.RejectOrderDeleteTime - (int)Math.Ceiling((CommonManager.Instance.CurDateTime - this.RejectTime).TotalSeconds);
            // Clamped to zero once the delete time has passed. If RejectTimeOA was never set, its
            // 0 maps to a far-past date, so the result is also 0.
            if (ret < 0)
            {
                ret = 0;
            }
            return ret;
        }
    }
}
