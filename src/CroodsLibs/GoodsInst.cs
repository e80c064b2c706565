/*
 * Record of a crystal listing: its source, member account, crystal count, estimated diamond value
 * and posting time.
 */
using System;

using static CroodsLibs.LocalData;
using UnityEngine;


namespace CroodsLibs
{
    public class GoodsInst : BaseInst
    {
        public static DgtOnGoodsInstUpdate OnGoodsInstUpdate;

        public int SourceType;                                      //水晶来源
        public int AccountID;                                       //成员账号ID
        public int Count;                                           //水晶数
        public int Diamonds;                                        //估计价值
        public double CreateTimeOA;                                 //发布时间

        public GoodsInst()
        {
        }

        /// <summary>
        /// Turns the stored OLE Automation posting time into a DateTime.
        /// </summary>
        private DateTime CreateTime
        {
            get
            {
                return DateTime.FromOADate(CreateTimeOA);
            }
        }

        public delegate void DgtOnGoodsInstUpdate(GoodsInst inst);
    }
}
