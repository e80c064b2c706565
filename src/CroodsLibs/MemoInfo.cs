using System.Collections.Generic;

namespace CroodsLibs
{
    /// <summary>
    /// Registry of MemoInst. Each tribe has one memo, kept under the tribe's id, and its occupy
    /// bookkeeping: who holds which tribe, which children a tribe has lost, and box rewards.
    /// </summary>
    public class MemoInfo
    {
        public static MemoInfo Instance = new MemoInfo();

        private Dictionary<int, MemoInst> m_memo_insts = new Dictionary<int, MemoInst>();

        /// <summary>
        /// The memo id is the tribe id. A known tribe without a memo gets an empty one.
        /// </summary>
        public MemoInst GetMemoInst(int inst_id)
        {
            MemoInst inst = null;
            if (!m_memo_insts.TryGetValue(inst_id, out inst) && TribeInfo.Instance.GetTribeInst(inst_id) != null)
            {
                inst = new MemoInst();
                inst.ID = inst_id;
                inst.TribeInstID = inst_id;
                UpdateMemoInst(inst);
            }
            return inst;
        }

        public void UpdateMemoInst(MemoInst inst)
        {
            m_memo_insts[inst.ID] = inst;
        }

        /// <summary>
        /// The tribe now serves lord_tribe_inst_id: every other memo drops it from its occupied
        /// tribes; a lord other than its parent occupies it and the parent records it as lost, while
        /// a return to the parent takes it off the parent's lost list.
        /// </summary>
        public void ChangeOccupyStatus(int tribe_inst_id, int lord_tribe_inst_id)
        {
            foreach (MemoInst memo in m_memo_insts.Values)
            {
                if (memo.ID != lord_tribe_inst_id)
                {
                    memo.RemoveOccupyTribe(tribe_inst_id);
                }
            }
            TribeInst tribe = TribeInfo.Instance.GetTribeInst(tribe_inst_id);
            MemoInst parent_memo = tribe != null ? GetMemoInst(tribe.ParentID) : null;
            if (parent_memo != null && lord_tribe_inst_id == tribe.ParentID)
            {
                parent_memo.RemoveLostChildTribe(tribe_inst_id);
                return;
            }
            if (parent_memo != null)
            {
                parent_memo.AddLostTribe(tribe_inst_id);
            }
            MemoInst lord_memo = GetMemoInst(lord_tribe_inst_id);
            if (lord_memo != null)
            {
                lord_memo.AddOccupyTribe(tribe_inst_id);
            }
        }

        /// <summary>
        /// Stamps the occupy time in the memo of the tribe's lord.
        /// </summary>
        public void UpdateOccupyTribeTime(int tribe_inst_id)
        {
            TribeInst tribe = TribeInfo.Instance.GetTribeInst(tribe_inst_id);
            MemoInst memo = tribe != null ? GetMemoInst(tribe.LordTribeInstID) : null;
            if (memo != null)
            {
                memo.LastOccupyTimeOA = CommonManager.Instance.CurDateTimeOA;
                if (MemoInst.OnMemoInstUpdate != null)
                {
                    MemoInst.OnMemoInstUpdate(memo);
                }
            }
        }

        /// <summary>
        /// Pays out a box of the tribe that holds rewards (the box then goes away); any other box
        /// stays and the result is empty.
        /// </summary>
        public Dictionary<int, int> GetRewardByBoxInst(int tribe_inst_id, int box_inst_id)
        {
            BoxInst box = BoxInfo.Instance.GetBoxInst(box_inst_id);
            if (box != null && box.TribeInstID == tribe_inst_id && box.Rewards != null && box.Rewards.Count > 0)
            {
                return box.GetRewards();
            }
            return new Dictionary<int, int>();
        }
    }
}
