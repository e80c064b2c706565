/*
 * Keeps every tribe instance in one dictionary under its ID, reached through the static Instance.
 * UpdateTribeInst stores a tribe, ties it to its parent, and passes each list the tribe carries to
 * the registry that owns that kind of instance. Register swaps any copy in those lists for the
 * object already registered, so the tribe and the registries share one object. GenerateTribeInst
 * builds a new tribe from the data bank and stores it before making its buildings and avatars,
 * then registers it fully, then adds the extras an own tribe gets. Rankings, experience lookups
 * and a woods total are read from the same data.
 */
using System;
using System.Collections.Generic;

namespace CroodsLibs
{
    /// <summary>
    /// Registry of the tribe instances by ID. Registering a tribe also registers everything it
    /// carries (children, buildings, avatars, farms, missions ...), so a tribe read back from the
    /// save file is complete again. The resource events are raised by TribeInst.
    /// </summary>
    public class TribeInfo
    {
        /// <summary>
        /// Static, so one listener hears the changes of every tribe; each call names the tribe by
        /// its instance id.
        /// </summary>
        public delegate void DgtOnTribeValueChange(int tribe_inst_id, int nums);
        public static DgtOnTribeValueChange OnTribeMoneyAdd;
        public static DgtOnTribeValueChange OnTribeMoneyUse;
        public static DgtOnTribeValueChange OnTribeWoodsAdd;
        public static DgtOnTribeValueChange OnTribeWoodsUse;
        public static DgtOnTribeValueChange OnTribeDiamondAdd;
        public static DgtOnTribeValueChange OnTribeDiamondUse;

        public delegate void DgtOnTribeProductsChange(int tribe_inst_id, int product_id, int nums);
        public static DgtOnTribeProductsChange OnTribeProductsAdd;
        public static DgtOnTribeProductsChange OnTribeProductsUse;

        public delegate void DgtOnTribeInstInitialed(TribeInst inst);
        public static DgtOnTribeInstInitialed OnTribeInstInitialed;

        public static TribeInfo Instance = new TribeInfo();

        /// <summary>
        /// Writing to this dictionary directly stores a tribe without the parent link and list
        /// registration that UpdateTribeInst adds.
        /// </summary>
        public Dictionary<int, TribeInst> TribeInsts = new Dictionary<int, TribeInst>();

        /// <summary>
        /// Null when no tribe is registered under the id.
        /// </summary>
        public TribeInst GetTribeInst(int inst_id)
        {
            TribeInst inst = null;
            TribeInsts.TryGetValue(inst_id, out inst);
            return inst;
        }

        /// <summary>
        /// A linear scan over all tribes; when several share a proto, the one returned is whichever
        /// the dictionary enumerates first.
        /// </summary>
        public TribeInst GetTribeInstByProtoID(int proto_id)
        {
            foreach (TribeInst inst in TribeInsts.Values)
            {
                if (inst.ProtoID == proto_id)
                {
                    return inst;
                }
            }

            return null;
        }

        public void UpdateTribeInst(TribeInst inst)
        {
            // A tribe registered again under the same ID replaces the earlier object here.
            TribeInsts[inst.ID] = inst;

            TribeInst parent_inst = GetTribeInst(inst.ParentID);
            // The second check keeps a tribe whose ParentID is its own ID from being made its own
            // child.
            if (parent_inst != null && parent_inst != inst)
            {
                // Drops an older object with the same ID from the parent's children, so the parent
                // does not hold two copies of one tribe.
                parent_inst.ChildTribeInstList.RemoveAll(c => c.ID == inst.ID && c != inst);
                parent_inst.UpdateChildTribe(inst);
            }

            // Passing UpdateTribeInst makes this recursive through the child tribes; since this
            // tribe was stored above, a child already known is only swapped in, not visited again.
            Register(inst.ChildTribeInstList, GetTribeInst, UpdateTribeInst);
            Register(inst.BuildingInstList, BuildingInfo.Instance.GetBuildingInst, BuildingInfo.Instance.UpdatgeBuildingInst);
            Register(inst.AvatarInstList, AvatarInfo.Instance.GetAvatarInst, AvatarInfo.Instance.UpdatgeAvatarInst);
            // Warriors are avatars too, so they share the avatar registry with the avatar list.
            Register(inst.WarriorInstList, AvatarInfo.Instance.GetAvatarInst, AvatarInfo.Instance.UpdatgeAvatarInst);
            Register(inst.FarmInstList, FarmInfo.Instance.GetFarmInst, FarmInfo.Instance.UpdateFarmInst);
            Register(inst.MissionInstList, MissionInfo.Instance.GetMissionInst, MissionInfo.Instance.UpdateMissionInst);
            Register(inst.CurMissionInstList, MissionInfo.Instance.GetMissionInst, MissionInfo.Instance.UpdateMissionInst);
            Register(inst.BattleMissionInstList, MissionInfo.Instance.GetMissionInst, MissionInfo.Instance.UpdateMissionInst);
            Register(inst.TaskInstList, TaskInfo.Instance.GetTaskInst, TaskInfo.Instance.UpdateTaskInst);
            Register(inst.IslandInstList, IslandInfo.Instance.GetIslandInst, IslandInfo.Instance.UpdateIslandInst);
            Register(inst.OrderInstList, OrderInfo.Instance.GetOrderInst, OrderInfo.Instance.UpdateOrderInst);
            Register(inst.CombatInstList, CombatInfo.Instance.GetCombatInst, CombatInfo.Instance.UpdatgeCombatInst);
            Register(inst.DefenseCombatInstList, CombatInfo.Instance.GetCombatInst, CombatInfo.Instance.UpdatgeCombatInst);
        }

        /// <summary>
        /// Registers the list's instances that are not known yet; a copy (as read from the save)
        /// gives way to the instance already registered under its ID.
        /// </summary>
        internal static void Register<T>(List<T> list, Func<int, T> get, Action<T> update) where T : BaseInst
        {
            // Entries are replaced in place by index. Example: a list entry with ID 7 that is
            // already registered becomes the registered object; an entry with an unknown ID is
            // handed to update as it is.
            for (int idx = 0; idx < list.Count; idx++)
            {
                T inst = get(list[idx].ID);
                if (inst == null)
                {
                    update(list[idx]);
                }
                else
                {
                    list[idx] = inst;
                }
            }
        }

        /// <summary>
        /// Builds a tribe of the LocalTribeData proto: its default buildings with their guards, its
        /// master (whose horse the tribe owns), its starting money and woods. A player's own tribe (an account, not a child) also
        /// gets the starting diamonds, the default child tribes and its first missions.
        /// </summary>
        public TribeInst GenerateTribeInst(int account_id, int proto_id, string name, int parent_id, int master_id, bool is_child)
        {
            LocalData bank = LocalDataManager.Instance.DataBank;
            // An unknown proto returns null before anything is created or registered.
            if (!bank.TribeDB.ContainsKey(proto_id))
            {
                return null;
            }

            LocalData.TribeData t_data = bank.TribeDB[proto_id];
            // Example: account 5 with is_child false is an own tribe; account 0 or any child tribe
            // is not.
            bool own_tribe = account_id > 0 && !is_child;
            double now_oa = CommonManager.Instance.CurDateTimeOA;

            TribeInst inst = new TribeInst();
            inst.ID = CommonManager.Instance.GetLastTribeInstID();
            inst.TribeInstID = inst.ID;
            inst.ProtoID = proto_id;
            inst.Type = t_data.Type;
            inst.AccountID = account_id;
            inst.ParentID = parent_id;
            // Only a tribe with a parent gets a lord; a top tribe keeps the default.
            if (parent_id > 0)
            {
                inst.LordTribeInstID = parent_id;
            }
            inst.Name = string.IsNullOrEmpty(name) ? t_data.Name : name;
            inst.Grade = t_data.Grade;
            inst.Diamond = own_tribe ? CommonManager.Instance.InitialTribeDiamonds : 0;
            inst.Power = CommonManager.Instance.MaxTribePower;
            inst.CreateTimeOA = now_oa;
            inst.LastLoginTimeOA = now_oa;
            inst.LastGatherTimeOA = now_oa;
            inst.LastUpdatePowerTimeOA = now_oa;
            // Only the server keeps what it makes; a tribe made on the client (a battle's stand-ins) is not sent.
            inst.Permanent = CommonManager.Instance.IsServer;
            // Known from here on, but joins its parent only once it is complete (below).
            TribeInsts[inst.ID] = inst;

            if (bank.TribeBuildingDB.ContainsKey(proto_id))
            {
                foreach (LocalData.TribeBuildingData tb_data in bank.TribeBuildingDB[proto_id])
                {
                    // Each default building of the proto is placed at its data position in the
                    // Idle state; a building that fails to generate is skipped.
                    BuildingInst b_inst = BuildingInfo.Instance.GenerateBuildingInst(inst.ID, tb_data.BuildingID, tb_data.Position, BuildingInstState.Idle);
                    if (b_inst != null)
                    {
                        b_inst.ProduceCount = tb_data.ProduceCount;
                        b_inst.BindFighterDelayTime = tb_data.DelayTime;
                        // The guard is generated as an avatar of this tribe, and its id is bound
                        // to the building so the building knows its fighter.
                        if (tb_data.WarriorID > 0)
                        {
                            AvatarInst w_inst = AvatarInfo.Instance.GenerateAvatarInst(tb_data.WarriorID, inst.ID, 1, true);
                            if (w_inst != null)
                            {
                                b_inst.BindFighterInstID = w_inst.ID;
                            }
                        }
                    }
                }
            }

            // A positive master_id overrides the proto's own master.
            int master_proto_id = master_id > 0 ? master_id : t_data.MasterID;
            if (master_proto_id > 0)
            {
                AvatarInst m_inst = AvatarInfo.Instance.GenerateAvatarInst(master_proto_id, inst.ID, 1, true);
                if (m_inst != null)
                {
                    inst.MasterInstID = m_inst.ID;
                    if (m_inst.HorseInstID > 0)
                    {
                        inst.AddHorse(m_inst.HorseInstID);
                    }
                }
            }

            // Starting resources go through AddMoney and AddWoods rather than direct assignment.
            inst.AddMoney(t_data.Money);
            inst.AddWoods(t_data.Woods);
            // Registers the buildings, avatars and other lists filled above with their registries,
            // and joins the parent.
            UpdateTribeInst(inst);

            // Child tribes and the first missions are added only after the tribe itself is fully
            // registered.
            if (own_tribe)
            {
                foreach (LocalData.TribeData c_data in bank.DefaultChildTribes)
                {
                    inst.AddNewChildTribe(c_data.ID);
                }
                inst.RefreshCurrentMissionInstList();
            }

            return inst;
        }

        /// <summary>
        /// An avatar of this tribe joins its avatar list; an avatar of another tribe (a child
        /// tribe's) joins its warrior list.
        /// </summary>
        public void UpdateTribeRoleInsts(int tribe_inst_id, AvatarInst avatar_inst)
        {
            TribeInst inst = GetTribeInst(tribe_inst_id);
            if (inst != null && avatar_inst != null)
            {
                // The list is chosen by whose avatar it is: same tribe id goes to avatars, any
                // other id to warriors.
                List<AvatarInst> list = (avatar_inst.TribeInstID == tribe_inst_id) ? inst.AvatarInstList : inst.WarriorInstList;
                // Removes an older object with the same ID, then adds the new one once.
                list.RemoveAll(a => a.ID == avatar_inst.ID && a != avatar_inst);
                if (!list.Contains(avatar_inst))
                {
                    list.Add(avatar_inst);
                }
            }
        }

        public int GetTribeExpByEventType(LocalData.TribeExpEvent tevent, int count)
        {
            LocalData.TribeExpEventData e_data;
            // Example: an event worth 10 exp with count 3 gives 30; an event missing from the
            // table gives 0.
            if (LocalDataManager.Instance.DataBank.TribeExpEventDB.TryGetValue((int)tevent, out e_data))
            {
                return e_data.Exp * count;
            }

            return 0;
        }

        /// <summary>
        /// The woods won by destroying every default building of a tribe proto at the given grade.
        /// </summary>
        public int GetTotalWoodsByBuidlingDestroy(int proto_id, int grade)
        {
            int woods = 0;
            List<LocalData.TribeBuildingData> list;
            // A proto without default buildings gives 0.
            if (LocalDataManager.Instance.DataBank.TribeBuildingDB.TryGetValue(proto_id, out list))
            {
                for (int idx = 0; idx < list.Count; idx++)
                {
                    woods += BuildingInfo.Instance.GetWoodsByDestroy(list[idx].BuildingID, grade);
                }
            }

            return woods;
        }

        /// <summary>
        /// The players' main tribes ordered by stars, then grade; rank 1 is the first.
        /// </summary>
        public TribeRankInfo[] GetTribeInstIDListByRank(int start_rank, int count)
        {
            List<TribeInst> tribes = new List<TribeInst>();
            foreach (TribeInst inst in TribeInsts.Values)
            {
                // Only player accounts' top tribes are ranked; child tribes and tribes without an
                // account are left out.
                if (inst.AccountID > 0 && inst.ParentID == 0)
                {
                    tribes.Add(inst);
                }
            }
            // Sorted by stars descending, ties by grade descending: stars 50 grade 3, then stars
            // 50 grade 2, then stars 40; equal stars and grade keep no fixed order.
            tribes.Sort((t0, t1) => t0.Star != t1.Star ? t1.Star.CompareTo(t0.Star) : t1.Grade.CompareTo(t0.Grade));

            List<TribeRankInfo> result = new List<TribeRankInfo>();
            // A start_rank below 1 counts as 1. Example: start_rank 3 and count 2 read indexes 2
            // and 3, giving ranks 3 and 4; a start past the end gives an empty array.
            for (int idx = Math.Max(start_rank, 1) - 1; idx < tribes.Count && result.Count < count; idx++)
            {
                TribeInst inst = tribes[idx];
                // Only the tribes in the returned page get their CurRankByStar updated.
                inst.CurRankByStar = idx + 1;

                TribeRankInfo info = new TribeRankInfo();
                info.TribeInstID = inst.ID;
                info.Name = inst.Name;
                info.Rank = idx + 1;
                info.Star = inst.Star;
                info.Grade = inst.Grade;
                result.Add(info);
            }

            return result.ToArray();
        }
    }
}
