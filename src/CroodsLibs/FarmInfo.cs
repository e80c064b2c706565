using System;
using System.Collections.Generic;

namespace CroodsLibs
{
    /// <summary>
    /// Registry of the farm plot instances by ID.
    /// </summary>
    public class FarmInfo
    {
        public static FarmInfo Instance = new FarmInfo();

        Dictionary<int, FarmInst> m_farm_insts = new Dictionary<int, FarmInst>();

        public FarmInst GetFarmInst(int inst_id)
        {
            FarmInst inst = null;
            m_farm_insts.TryGetValue(inst_id, out inst);
            return inst;
        }

        /// <summary>
        /// A new plot of the tribe at the position, still waiting to be cleared.
        /// </summary>
        public FarmInst GenerateFarmInst(int tribe_inst_id, int proto_id, int position)
        {
            FarmInst inst = new FarmInst();
            inst.ID = CommonManager.Instance.GetLastInstID();
            inst.ProtoID = proto_id;
            inst.TribeInstID = tribe_inst_id;
            inst.Type = LocalDataManager.Instance.DataBank.BuildingDB[proto_id].Type;
            inst.Position = position;
            inst.MyState = FarmBlockState.Pre;
            UpdateFarmInst(inst);

            return inst;
        }

        /// <summary>
        /// Registers the plot and puts it in its tribe, in place of any copy with the same ID.
        /// </summary>
        public void UpdateFarmInst(FarmInst inst)
        {
            m_farm_insts[inst.ID] = inst;
            if (inst.MyTribeInst != null)
            {
                List<FarmInst> list = inst.MyTribeInst.FarmInstList;
                list.RemoveAll(f => f.ID == inst.ID && f != inst);
                if (!list.Contains(inst))
                {
                    list.Add(inst);
                }
            }
        }

        public void RemoveFarmInst(int inst_id)
        {
            FarmInst inst = GetFarmInst(inst_id);
            if (inst != null)
            {
                m_farm_insts.Remove(inst_id);
                inst.IsDelete = true;
                if (inst.MyTribeInst != null)
                {
                    inst.MyTribeInst.FarmInstList.Remove(inst);
                }
            }
        }
    }
}
