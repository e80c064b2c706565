/*
 * Keeps AvatarInst objects in one dictionary keyed by instance id and builds new ones from
 * AvatarDB proto data. GenerateAvatarInst fills an instance from the proto, creates an EquipInst
 * for each EquipIDs entry found in EquipDB and converts its attributes, then registers it through
 * UpdatgeAvatarInst when permanent or straight into the dictionary otherwise. RemoveAvatarInst
 * reverses the registration: it drops the entry, sets IsDelete and takes the avatar out of its
 * tribe and its parent tribe's warrior list. The static delegates give other code shared hooks for
 * avatar events.
 */
using System;
using System.Collections.Generic;

namespace CroodsLibs
{
    /// <summary>
    /// Registry of the avatar instances by ID. The upgrade, skill, evolution and horse events are
    /// raised by AvatarInst.
    /// </summary>
    public class AvatarInfo
    {
        public delegate void DgtOnAvatarInstEvent(AvatarInst inst);
        public static DgtOnAvatarInstEvent OnAvatarInstUpgrade;
        public static DgtOnAvatarInstEvent OnAvatarInstStartUpgrading;
        public static DgtOnAvatarInstEvent OnAvatarInstStartEvolution;
        public static DgtOnAvatarInstEvent OnAvatarInstChangeHorse;

        public delegate void DgtOnAvatarInstEvolution(AvatarInst inst, int proto_id, int next_proto_id);
        public static DgtOnAvatarInstEvolution OnAvatarInstEvolution;

        public delegate void DgtOnAvatarInstSkill(AvatarInst inst, int skill_id);
        public static DgtOnAvatarInstSkill OnAvatarInstUpgradeSkill;
        public static DgtOnAvatarInstSkill OnAvatarInstEvolutionSkill;

        public delegate void DgtOnAvatarInstSkillID(int avatar_inst_id, int skill_id);
        public static DgtOnAvatarInstSkillID OnAvatarInstStudySkill;
        public static DgtOnAvatarInstSkillID OnAvatarInstForgetSkill;
        public static DgtOnAvatarInstSkillID OnAvatarInstResetSkill;

        public static AvatarInfo Instance = new AvatarInfo();

        /// <summary>
        /// One entry per id; registering another object with an id already present replaces the old
        /// entry.
        /// </summary>
        Dictionary<int, AvatarInst> m_avatar_insts = new Dictionary<int, AvatarInst>();

        public AvatarInst GetAvatarInst(int inst_id)
        {
            // An unknown id yields null, which GetProtoIDByInstID turns into proto 0.
            AvatarInst inst = null;
            m_avatar_insts.TryGetValue(inst_id, out inst);
            return inst;
        }

        public int GetProtoIDByInstID(int inst_id)
        {
            AvatarInst inst = GetAvatarInst(inst_id);
            return inst != null ? inst.ProtoID : 0;
        }

        /// <summary>
        /// A new avatar of the LocalAvatarData proto at the given grade (the proto's grade when 0),
        /// wearing the proto's equipment and riding its horse. A permanent member joins its tribe's lists; any other is
        /// a passing instance (previews, battle guards, replays) known only here. Warriors and
        /// bosses bring the proto's skills in their slots; a hero studies his.
        /// </summary>
        public AvatarInst GenerateAvatarInst(int proto_id, int tribe_inst_id, int grade, bool permanent = true)
        {
            LocalData.AvatarData a_data;
            // An unknown proto returns null before any instance id is taken from CommonManager.
            if (!LocalDataManager.Instance.DataBank.AvatarDB.TryGetValue(proto_id, out a_data))
            {
                return null;
            }

            AvatarInst inst = new AvatarInst();
            // The avatar and each equipment piece made below take their ids from
            // CommonManager.GetLastInstID.
            inst.ID = CommonManager.Instance.GetLastInstID();
            inst.ProtoID = proto_id;
            inst.TribeInstID = tribe_inst_id;
            inst.Type = a_data.Type;
            inst.Name = a_data.Name;
            inst.Age = a_data.Age;
            inst.AttType = a_data.AttType;
            inst.PermenantMember = permanent;
            // A grade of 0 or below falls back to the proto's grade; for example grade 0 with a
            // proto grade of 2 gives 2, while grade 3 stays 3.
            inst.Grade = grade > 0 ? grade : a_data.Grade;
            inst.CreateTimeOA = CommonManager.Instance.CurDateTimeOA;
            inst.StartWorkTimeOA = inst.CreateTimeOA;
            // The studied skill list starts empty for every avatar.
            inst.MySkillIDs = new int[0];
            inst.HorseInstID = a_data.HorseID;
            // Only non-hero avatars copy the five skill slots from the proto; a hero keeps the
            // slots' default values.
            if (inst.MyType != LocalData.AvatarType.Hero)
            {
                inst.SkillID1 = a_data.SkillID1;
                inst.SkillID2 = a_data.SkillID2;
                inst.SkillID3 = a_data.SkillID3;
                inst.SkillID4 = a_data.SkillID4;
                inst.SkillID5 = a_data.SkillID5;
            }

            // Equipment ids missing from EquipDB are skipped without error; each one found becomes
            // a grade 1 item owned by this avatar through RoleInstID.
            for (int idx = 0; idx < a_data.EquipIDs.Length; idx++)
            {
                LocalData.EquipData e_data;
                if (LocalDataManager.Instance.DataBank.EquipDB.TryGetValue(a_data.EquipIDs[idx], out e_data))
                {
                    EquipInst e_inst = new EquipInst();
                    e_inst.ID = CommonManager.Instance.GetLastInstID();
                    e_inst.ProtoID = e_data.ID;
                    e_inst.TribeInstID = tribe_inst_id;
                    e_inst.Type = e_data.Type;
                    e_inst.Grade = 1;
                    e_inst.RoleInstID = inst.ID;
                    inst.UpdateAvatarEquip(e_inst);
                }
            }
            // Runs once the proto fields, grade and equipment are all in place.
            inst.Convert1stTo2ndAttribs();

            if (permanent)
            {
                UpdatgeAvatarInst(inst);
            }
            else
            {
                // A passing instance is still findable through GetAvatarInst and its equipment is
                // still registered, but it never enters any tribe list.
                m_avatar_insts[inst.ID] = inst;
                TribeInfo.Register(inst.EquipInstList, EquipInfo.Instance.GetEquipInst, EquipInfo.Instance.UpdateEquipInst);
            }

            return inst;
        }

        /// <summary>
        /// Registers the avatar and its equipment, and puts it in its tribe's avatar list and in
        /// the parent tribe's warrior list.
        /// </summary>
        public void UpdatgeAvatarInst(AvatarInst inst)
        {
            m_avatar_insts[inst.ID] = inst;
            TribeInfo.Register(inst.EquipInstList, EquipInfo.Instance.GetEquipInst, EquipInfo.Instance.UpdateEquipInst);

            TribeInst t_inst = inst.MyTribeInst;
            if (t_inst != null)
            {
                // The avatar is offered to its own tribe first, then to the tribe named by
                // ParentID.
                TribeInfo.Instance.UpdateTribeRoleInsts(t_inst.ID, inst);
                TribeInfo.Instance.UpdateTribeRoleInsts(t_inst.ParentID, inst);
            }
        }

        public void RemoveAvatarInst(int inst_id)
        {
            AvatarInst inst = GetAvatarInst(inst_id);
            if (inst != null)
            {
                m_avatar_insts.Remove(inst_id);
                // Callers still holding the object can tell from IsDelete that it has left the
                // registry.
                inst.IsDelete = true;

                TribeInst t_inst = inst.MyTribeInst;
                if (t_inst != null)
                {
                    t_inst.RemoveAvatar(inst);
                    if (t_inst.ParentTribeInst != null)
                    {
                        // Mirrors the ParentID update in UpdatgeAvatarInst; an unknown id makes
                        // the whole method do nothing.
                        t_inst.ParentTribeInst.WarriorInstList.Remove(inst);
                    }
                }
            }
        }
    }
}
