using System.Collections.Generic;

namespace CroodsLibs
{
    /// <summary>
    /// Registry of CombatInst by id. A combat is listed (once per id) in its attacker's
    /// CombatInstList and in its target's DefenseCombatInstList.
    /// </summary>
    public class CombatInfo
    {
        public static CombatInfo Instance = new CombatInfo();

        private Dictionary<int, CombatInst> m_combat_insts = new Dictionary<int, CombatInst>();

        /// <summary>
        /// Opens a new combat (not finished) of tribe_inst_id against target_tribe_inst_id, whose proto
        /// becomes ProtoID (battle orders match on it). box_inst_id holds the task, island or box id.
        /// </summary>
        public CombatInst GenerateCombatInst(CombatType combat_type, int tribe_inst_id, int target_tribe_inst_id, double start_time_oa, int box_inst_id)
        {
            CombatInst inst = new CombatInst();
            inst.ID = CommonManager.Instance.GetLastInstID();
            inst.MyType = combat_type;
            inst.TribeInstID = tribe_inst_id;
            inst.TargetTribeInstID = target_tribe_inst_id;
            inst.StartTimeOA = start_time_oa;
            inst.BoxInstID = box_inst_id;
            inst.IsFinished = false;
            if (inst.MyTribeInst != null)
            {
                inst.MyTribeName = inst.MyTribeInst.Name;
            }
            if (inst.TargetTribeInst != null)
            {
                inst.ProtoID = inst.TargetTribeInst.ProtoID;
                inst.TargetTribeName = inst.TargetTribeInst.Name;
            }
            UpdatgeCombatInst(inst);
            return inst;
        }

        public CombatInst GetCombatInst(int inst_id)
        {
            CombatInst inst = null;
            m_combat_insts.TryGetValue(inst_id, out inst);
            return inst;
        }

        public void UpdatgeCombatInst(CombatInst inst)
        {
            m_combat_insts[inst.ID] = inst;
            if (inst.MyTribeInst != null && !inst.MyTribeInst.CombatInstList.Exists(c => c.ID == inst.ID))
            {
                inst.MyTribeInst.CombatInstList.Add(inst);
            }
            if (inst.TargetTribeInst != null && !inst.TargetTribeInst.DefenseCombatInstList.Exists(c => c.ID == inst.ID))
            {
                inst.TargetTribeInst.DefenseCombatInstList.Add(inst);
                inst.TargetTribeInst.CheckDataIntegrity(true);
            }
        }
    }
}
