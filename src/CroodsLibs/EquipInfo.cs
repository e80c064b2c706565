using System;
using System.Collections.Generic;

namespace CroodsLibs
{
    /// <summary>
    /// Registry of the equipment instances by ID. The upgrade and evolution events are raised by
    /// EquipInst.
    /// </summary>
    public class EquipInfo
    {
        public delegate void DgtOnEquipInstEvolution(EquipInst inst);
        public static DgtOnEquipInstEvolution OnEquipInstEvolution;
        public static DgtOnEquipInstEvolution OnEquipInstUpgrade;

        public static EquipInfo Instance = new EquipInfo();

        Dictionary<int, EquipInst> m_equip_insts = new Dictionary<int, EquipInst>();

        public EquipInst GetEquipInst(int inst_id)
        {
            EquipInst inst = null;
            m_equip_insts.TryGetValue(inst_id, out inst);
            return inst;
        }

        /// <summary>
        /// The equipment of one avatar made from the given LocalEquipData proto.
        /// </summary>
        public EquipInst[] GetEquipInstsByEquipID(int avatar_inst_id, int equip_id)
        {
            List<EquipInst> result = new List<EquipInst>();
            foreach (EquipInst inst in m_equip_insts.Values)
            {
                if (inst.RoleInstID == avatar_inst_id && inst.ProtoID == equip_id)
                {
                    result.Add(inst);
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Registers the equipment and puts it on the avatar that wears it.
        /// </summary>
        public void UpdateEquipInst(EquipInst inst)
        {
            m_equip_insts[inst.ID] = inst;
            if (inst.MyAvatarInst != null)
            {
                inst.MyAvatarInst.UpdateAvatarEquip(inst);
            }
        }
    }
}
