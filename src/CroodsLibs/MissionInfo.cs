/*
 * Keeps mission instances by ID and, when a mission is first registered, files it in its tribe's
 * lists by step and type. GenerateMissionInst creates a mission and registers it through
 * UpdateMissionInst.
 */
using System.Collections.Generic;

namespace CroodsLibs
{
    /// <summary>
    /// Registry of MissionInst by id. A mission is listed in its tribe's MissionInstList, in
    /// CurMissionInstList until it is finished, and in BattleMissionInstList when it is a battle
    /// mission.
    /// </summary>
    public class MissionInfo
    {
        public static MissionInfo Instance = new MissionInfo();

        private Dictionary<int, MissionInst> m_mission_insts = new Dictionary<int, MissionInst>();

        public MissionInst GenerateMissionInst(int tribe_inst_id, int proto_id)
        {
            MissionInst inst = new MissionInst();
            inst.ID = CommonManager.Instance.GetLastInstID();
            inst.ProtoID = proto_id;
            inst.TribeInstID = tribe_inst_id;
            // ProtoID must be set before this line, since MyData is read through it.
            inst.Type = inst.MyData.Type;
            inst.CreateTimeOA = CommonManager.Instance.CurDateTimeOA;
            UpdateMissionInst(inst);
            return inst;
        }

        public MissionInst GetMissionInst(int inst_id)
        {
            MissionInst inst = null;
            m_mission_insts.TryGetValue(inst_id, out inst);
            return inst;
        }

        public void UpdateMissionInst(MissionInst inst)
        {
            m_mission_insts[inst.ID] = inst;
            TribeInst tribe = inst.MyTribeInst;
            // Sorting into the lists happens only when the tribe does not yet list the mission; a
            // later update, such as reaching Finished, does not move it out of CurMissionInstList
            // here.
            if (tribe != null && !tribe.MissionInstList.Contains(inst))
            {
                tribe.MissionInstList.Add(inst);
                if (inst.MyStep != MissionStep.Finished)
                {
                    tribe.CurMissionInstList.Add(inst);
                }
                if (inst.MyData.MyType == LocalData.MissionType.Battle)
                {
                    tribe.BattleMissionInstList.Add(inst);
                }
                // Runs only on this first listing, not on every update.
                tribe.CheckDataIntegrity(true);
            }
        }
    }
}
