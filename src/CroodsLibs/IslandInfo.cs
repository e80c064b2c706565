/*
 * Keeps every island instance in one dictionary keyed by instance ID and mirrors each one in its
 * tribe's island list, so a tribe reaches its islands directly while lookups by tribe, task and
 * position scan the dictionary. GenerateIslandInst builds a new island and registers it;
 * UpdateIslandInst and RemoveIslandInst keep the dictionary and the tribe list in step.
 */
using System.Collections.Generic;

namespace CroodsLibs
{
    /// <summary>
    /// Registry of IslandInst by id. An island's ProtoID is the route task it lies on, so islands
    /// are found by tribe, task and position; each is listed in its tribe's IslandInstList.
    /// </summary>
    public class IslandInfo
    {
        public static IslandInfo Instance = new IslandInfo();

        private Dictionary<int, IslandInst> m_island_insts = new Dictionary<int, IslandInst>();

        /// <summary>
        /// The ID comes from the shared instance counter and the creation stamp from the current OA
        /// time; product_ids and product_nums are kept as the same array objects the caller passed.
        /// </summary>
        public IslandInst GenerateIslandInst(int tribe_inst_id, int task_id, int position, IslandType island_type, int[] product_ids, int[] product_nums)
        {
            IslandInst inst = new IslandInst();
            inst.ID = CommonManager.Instance.GetLastInstID();
            inst.ProtoID = task_id;
            inst.TribeInstID = tribe_inst_id;
            inst.Position = position;
            inst.MyType = island_type;
            inst.ProductIDs = product_ids;
            inst.ProductNums = product_nums;
            inst.CreateTime0A = CommonManager.Instance.CurDateTimeOA;
            UpdateIslandInst(inst);
            return inst;
        }

        public IslandInst GetIslandInst(int inst_id)
        {
            IslandInst inst = null;
            m_island_insts.TryGetValue(inst_id, out inst);
            return inst;
        }

        public IslandInst[] GetIslandsByTribe(int tribe_inst_id, int task_id)
        {
            List<IslandInst> ret = new List<IslandInst>();
            // Full scan of all islands; the result follows dictionary order, and an empty array
            // comes back when nothing matches.
            foreach (IslandInst inst in m_island_insts.Values)
            {
                if (inst.TribeInstID == tribe_inst_id && inst.ProtoID == task_id)
                {
                    ret.Add(inst);
                }
            }
            return ret.ToArray();
        }

        public IslandInst GetIslandByTribeAndPosition(int tribe_inst_id, int task_id, int position)
        {
            IslandInst[] insts = GetIslandsByTribe(tribe_inst_id, task_id);
            for (int i = 0; i < insts.Length; i++)
            {
                // The first island found at that position wins; null when there is none.
                if (insts[i].Position == position)
                {
                    return insts[i];
                }
            }
            return null;
        }

        public void UpdateIslandInst(IslandInst inst)
        {
            m_island_insts[inst.ID] = inst;
            // The Contains check keeps repeated updates of the same island from listing it twice;
            // an island whose tribe is not found stays in the dictionary only.
            if (inst.MyTribeInst != null && !inst.MyTribeInst.IslandInstList.Contains(inst))
            {
                inst.MyTribeInst.IslandInstList.Add(inst);
            }
        }

        public void RemoveIslandInst(int inst_id)
        {
            IslandInst inst = GetIslandInst(inst_id);
            // An unknown ID does nothing.
            if (inst != null)
            {
                m_island_insts.Remove(inst_id);
                if (inst.MyTribeInst != null)
                {
                    inst.MyTribeInst.IslandInstList.Remove(inst);
                }
            }
        }
    }
}
