using System.Collections.Generic;

namespace CroodsLibs
{
    /// <summary>
    /// The store: finds goods rows and finishes purchases, delivering Nums of the goods' product
    /// (TheID) into the tribe.
    /// </summary>
    public class GoodsInfo
    {
        public static GoodsInfo Instance = new GoodsInfo();

        public LocalData.GoodsData GetGoodsData(int goods_id)
        {
            foreach (List<LocalData.GoodsData> goods_list in LocalDataManager.Instance.DataBank.GoodsDB.Values)
            {
                for (int i = 0; i < goods_list.Count; i++)
                {
                    if (goods_list[i].GoodsID == goods_id)
                    {
                        return goods_list[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Pays the price from the tribe's storage. Goods priced in RMB are paid outside the game
        /// and come through FinishPurchaseByCode, so they fail here.
        /// </summary>
        public bool FinishPurchase(int tribe_inst_id, int goods_id)
        {
            LocalData.GoodsData gdata = GetGoodsData(goods_id);
            TribeInst tribe = TribeInfo.Instance.GetTribeInst(tribe_inst_id);
            if (gdata == null || tribe == null || gdata.MyPriceType == LocalData.ProductType.RMB || !tribe.UseStorage(gdata.PriceType, gdata.Price))
            {
                return false;
            }
            tribe.AddStorage(gdata.TheID, gdata.Nums);
            return true;
        }

        /// <summary>
        /// Like FinishPurchase, but diamonds make up for the part of the price the tribe lacks.
        /// </summary>
        public bool FinishPurchaseWithDiamond(int tribe_inst_id, int goods_id)
        {
            LocalData.GoodsData gdata = GetGoodsData(goods_id);
            TribeInst tribe = TribeInfo.Instance.GetTribeInst(tribe_inst_id);
            if (gdata == null || tribe == null || gdata.MyPriceType == LocalData.ProductType.RMB
                || !tribe.UseStorageWithDiamond(new Dictionary<int, int> { { gdata.PriceType, gdata.Price } }))
            {
                return false;
            }
            tribe.AddStorage(gdata.TheID, gdata.Nums);
            return true;
        }

        /// <summary>
        /// Delivers the goods with this product code once its payment order has completed.
        /// </summary>
        public bool FinishPurchaseByCode(int tribe_inst_id, string code)
        {
            LocalData.GoodsData gdata = LocalDataManager.Instance.DataBank.GetGoodsDataByCode(code);
            TribeInst tribe = TribeInfo.Instance.GetTribeInst(tribe_inst_id);
            if (gdata == null || tribe == null)
            {
                return false;
            }
            tribe.AddStorage(gdata.TheID, gdata.Nums);
            return true;
        }
    }
}
