using System.Collections.Generic;

namespace CroodsLibs
{
    /// <summary>
    /// Registry of OrderInst by id; each order is listed in its tribe's OrderInstList. New orders
    /// pay the goods' money value, plus friendship with the tribe that placed them.
    /// </summary>
    public class OrderInfo
    {
        public static OrderInfo Instance = new OrderInfo();

        private Dictionary<int, OrderInst> m_order_insts = new Dictionary<int, OrderInst>();

        /// <summary>
        /// An order placed by order_tribe_inst_id: a product order asks for 1 to 5 of one product the
        /// home grade allows; a battle order asks to beat an NPC tribe (its proto in ProtoID) near
        /// that grade. The picks are seeded by the order id.
        /// </summary>
        public OrderInst GenerateOrderInst(int tribe_inst_id, int order_tribe_inst_id, OrderType order_type)
        {
            OrderInst inst = NewOrderInst(tribe_inst_id, order_type);
            inst.OrderTribeInstID = order_tribe_inst_id;
            System.Random rd = new System.Random(inst.ID);
            Dictionary<int, int> products = new Dictionary<int, int>();
            int money = 0;
            if (order_type == OrderType.Battle)
            {
                LocalData.TribeData[] tds = LocalDataManager.Instance.DataBank.GetTribesByTypeAndPreferGrade(LocalData.TribeType.NPC, inst.MyTribeInst.GetHomeGrade());
                LocalData.TribeData td = tds[rd.Next(0, tds.Length)];
                inst.ProtoID = td.ID;
                money = td.Money;
            }
            else
            {
                List<LocalData.ProductData> pds = LocalDataManager.Instance.DataBank.GetValidProductsByHomeGrade(inst.MyTribeInst.GetHomeGrade());
                if (pds.Count > 0)
                {
                    products.Add(pds[rd.Next(0, pds.Count)].ProductID, rd.Next(1, 6));
                }
            }
            SetProductsAndRewards(inst, products, money);
            return inst;
        }

        /// <summary>
        /// A trade order for the goods of an island; finishing it removes the island.
        /// </summary>
        public OrderInst GenerateOrderInst(int tribe_inst_id, int island_inst_id, Dictionary<int, int> products)
        {
            OrderInst inst = NewOrderInst(tribe_inst_id, OrderType.Product);
            inst.IslandInstID = island_inst_id;
            SetProductsAndRewards(inst, products, 0);
            return inst;
        }

        private OrderInst NewOrderInst(int tribe_inst_id, OrderType order_type)
        {
            OrderInst inst = new OrderInst();
            inst.ID = CommonManager.Instance.GetLastInstID();
            inst.TribeInstID = tribe_inst_id;
            inst.MyType = order_type;
            inst.CreateTimeOA = CommonManager.Instance.CurDateTimeOA;
            return inst;
        }

        /// <summary>
        /// The money reward is the given money plus the products' value (Money × count).
        /// </summary>
        private void SetProductsAndRewards(OrderInst inst, Dictionary<int, int> products, int money)
        {
            inst.ProductIDs = new List<int>(products.Keys).ToArray();
            inst.ProductNums = new List<int>(products.Values).ToArray();
            foreach (KeyValuePair<int, int> kvp in products)
            {
                money += LocalDataManager.Instance.DataBank.ProductDB[kvp.Key].Money * kvp.Value;
            }
            List<int> ids = new List<int>();
            List<int> nums = new List<int>();
            if (money > 0)
            {
                ids.Add((int)LocalData.ProductType.Money);
                nums.Add(money);
            }
            if (inst.OrderTribeInstID > 0)
            {
                ids.Add((int)LocalData.ProductType.Friendship);
                nums.Add(CommonManager.Instance.FriendshipPerStar);
            }
            inst.RewardIDs = ids.ToArray();
            inst.RewardNums = nums.ToArray();
            UpdateOrderInst(inst);
        }

        public OrderInst GetOrderInst(int inst_id)
        {
            OrderInst inst = null;
            m_order_insts.TryGetValue(inst_id, out inst);
            return inst;
        }

        public void UpdateOrderInst(OrderInst inst)
        {
            m_order_insts[inst.ID] = inst;
            if (inst.MyTribeInst != null && !inst.MyTribeInst.OrderInstList.Contains(inst))
            {
                inst.MyTribeInst.OrderInstList.Add(inst);
                inst.MyTribeInst.CheckDataIntegrity(true);
            }
        }

        /// <summary>
        /// With use_res the wait before deletion is paid in diamonds; false when the tribe cannot.
        /// </summary>
        public bool RemoveOrderInst(int inst_id, bool use_res)
        {
            OrderInst inst = GetOrderInst(inst_id);
            if (inst == null || (use_res && !inst.MyTribeInst.UseDiamond(CommonManager.Instance.ConvertTimeToDiamond(inst.GetRemainDeleteSeconds()))))
            {
                return false;
            }
            m_order_insts.Remove(inst_id);
            if (inst.MyTribeInst != null)
            {
                inst.MyTribeInst.OrderInstList.Remove(inst);
            }
            return true;
        }
    }
}
