/*
 * A product/count unit, with an optional owning building and flags for slot and production state.
 * Orders use it as a plain ID/count pair. UpdateToDB only raises the static update event and
 * writes nothing itself, so any persisting is done by the event's subscribers.
 */
using UnityEngine;
namespace CroodsLibs
{
    //仓库数据单元实例类------------------------------------
    //用于仓库实例和识别管理
    public class StorageInst : BaseInst
    {
        //通知事件------------------
        public delegate void DgtOnStorageInstUpdate(StorageInst inst);
        public static DgtOnStorageInstUpdate OnStorageInstUpdate;
        //--------------------------

        //使用该实例的建筑ID
        public int BuildingInstID;
        /// <summary>
        /// Resolved through BuildingInfo from BuildingInstID on each read.
        /// </summary>
        public BuildingInst MyBuildingInst
        { 
            get
            {
                return BuildingInfo.Instance.GetBuildingInst(BuildingInstID);
            }
        }

        //商品ID
        public int ProductID;

        //商品数量
        public int Count;

        //该资源计价(计算商品总价时或者该资源在商品槽位时忽略不计算)
        public int Money;

        //是否在槽位中
        public bool InSlot = false;

        //是否在生产中
        public bool IsProducing = false;

        //是否显示数量
        private bool m_show_nums = true;
        public bool ShowNums
        {
            get
            {
                return m_show_nums;
            }
            set
            {
                m_show_nums = value;
            }
        }



        //仓库类型
        public StorageType MyType
        {
            get
            {
                return (StorageType)Type;
            }
            set
            {
                Type = (int)value;
            }
        }


        /// <summary>
        /// Leaves ProductID and Count at zero; OrderInst fills them in afterwards.
        /// </summary>
        public StorageInst()
        {
        }

        public StorageInst(int product_id,int count)
        {
            this.ProductID = product_id;
            this.Count = count;
        }


        //取出本地商品数据
        public LocalData.ProductData MyData
        {
            get
            {
                // Checks the key first, so an unknown ProductID gives null instead of an indexer
                // failure.
                if (LocalDataManager.Instance.DataBank.ProductDB.ContainsKey(this.ProductID))
                {
                    return LocalDataManager.Instance.DataBank.ProductDB[this.ProductID];
                }
                return null;
            }
        }

        //通知更新单元数量
        public void UpdateToDB()
        {
            // Does nothing when no handler is subscribed.
            if(OnStorageInstUpdate != null)
            {
                OnStorageInstUpdate(this);
            }
        }
    }
}
