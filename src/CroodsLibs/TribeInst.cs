/*
 * Holds one tribe's state (currencies, experience and grade, friendship and popularity level,
 * power shield, relations to parent, lord and child tribes, and cached lists of buildings,
 * avatars, tasks, missions, combats and orders) and applies every change to it. Money, woods and
 * other goods live in building instances found by prototype ID, while diamonds, soul, star,
 * experience and friendship are plain fields. The product-ID switch in AddStorage, UseStorage,
 * ValidStorage and their relatives routes each request to the matching path. Almost every mutation
 * ends by raising the static OnTribeInstUpdate, and many also raise a narrower event. Callers
 * listen to these events instead of polling.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using static CroodsLibs.LocalData;



namespace CroodsLibs
{
    /// <summary>
    /// Most lookups go through the singletons TribeInfo, AvatarInfo, LocalDataManager,
    /// CommonManager and MemoInfo. A TribeInst therefore holds IDs and cached lists, and it
    /// resolves related instances on demand rather than owning them.
    /// </summary>
    public class TribeInst : BaseInst
    {
        //-------------------------------------
        public delegate void DgtOnTribeInstAddFriendship(TribeInst inst, int nums);
        /// <summary>
        /// All events here are static, so one subscriber hears changes from every TribeInst and
        /// must filter by the inst argument. Each raise is wrapped in a null check because a
        /// delegate with no subscribers is null.
        /// </summary>
        public static DgtOnTribeInstAddFriendship OnTribeInstAddFriendship;

        //-------------------------------------
        public delegate void DgtOnTribeInstUpdate(TribeInst inst);
        public static DgtOnTribeInstUpdate OnTribeInstUpdate;

        //-------------------------------------
        public delegate void DgtOnTribeNameChange(TribeInst inst);
        public static DgtOnTribeNameChange OnTribeNameChange;

        //-------------------------------------
        public delegate void DgtOnChildTribeAdded(TribeInst inst, TribeInst child);
        public static DgtOnChildTribeAdded OnChildTribeAdded;

        //-------------------------------------
        public delegate void DgtOnTribeInstUpgrade(TribeInst inst, int old_grade, int grade);
        public static DgtOnTribeInstUpgrade OnTribeInstUpgrade;

        //-------------------------------------
        public delegate void DgtOnTribeInstAddExp(TribeInst inst, int add_exp);
        public static DgtOnTribeInstAddExp OnTribeInstAddExp;

        //-------------------------------------
        public delegate void DgtOnTribeInstPopGradeUp(TribeInst inst, int old_grade, int grade);
        public static DgtOnTribeInstPopGradeUp OnTribeInstPopGradeUp;

        //-------------------------------------
        public delegate void DgtOnTribeInstGetPopGradeRewards(TribeInst inst, int grade);
        public static DgtOnTribeInstGetPopGradeRewards OnTribeInstGetPopGradeRewards;

        //-------------------------------------
        public delegate void DgtOnTribeInstAddWarriorStorage(TribeInst inst, int avatar_inst_id, int count);
        public static DgtOnTribeInstAddWarriorStorage OnTribeInstAddWarriorStorage;

        //-------------------------------------
        public delegate void DgtOnTribeInstRefreshBattleTasks(TribeInst inst, TaskInst[] tasks);
        public static DgtOnTribeInstRefreshBattleTasks OnTribeInstRefreshBattleTasks;

        //-------------------------------------
        public delegate void DgtOnTribeInstPowerUpdated(TribeInst inst, int nums);
        public static DgtOnTribeInstPowerUpdated OnTribeInstPowerUpdated;

        //-------------------------------------
        public delegate void DgtOnTribeInstSoulUpdated(TribeInst inst);
        public static DgtOnTribeInstSoulUpdated OnTribeInstSoulUpdated;

        //-------------------------------------
        public delegate void DgtOnTribeInstNewEliteTask(TribeInst inst, TaskInst task_inst, int task_id);
        public static DgtOnTribeInstNewEliteTask OnTribeInstNewEliteTask;

        //-------------------------------------
        public delegate void DgtOnTribeInstStarUpdated(TribeInst inst, int delta_star);
        public static DgtOnTribeInstStarUpdated OnTribeInstStarUpdated;

        //-------------------------------------
        public delegate void DgtOnTribeInstFinishPK(TribeInst inst);
        public static DgtOnTribeInstFinishPK OnTribeInstFinishPK;

        //--------------- For Server----------------
        public int AccountID = 0;
        /// <summary>
        /// ParentID 0 marks a top-level tribe. UserPowerByBattleAvatar uses that case to drain the
        /// whole shield, and CheckDataIntegrity uses it to skip the parent check.
        /// </summary>
        public int ParentID = 0;

        /// <summary>
        /// MasterInstID is 0 until a master avatar exists. On the server, MasterAvatarInst can fill
        /// it in lazily.
        /// </summary>
        public int MasterInstID = 0;
        public string Name;
        public int Grade = 1;

        public int VIP = 0;
        public int Exp = 0;
        public int Diamond = 0;
        public int Soul = 0;
        public int Star = 0;
        public int Friendship = 0;

        /// <summary>
        /// Times are stored as OLE Automation doubles and turned into DateTime through FromOADate.
        /// An unset value of 0 converts to the OA epoch, far in the past, so interval checks treat
        /// it as long elapsed.
        /// </summary>
        public double CreateTimeOA = 0;
        public double LastLoginTimeOA = 0;

        /// <summary>
        /// HorseIDs may be null until the first AddHorse. Every reader checks for null, and
        /// AddHorse replaces the array rather than resizing it.
        /// </summary>
        public int[] HorseIDs;  //关联骑士[int] 用逗号分开

        public int BoxInstID = 0;  //领地宝箱实例ID

        //---------- 部落人气--------
        public int PopGrade = 0;  //人气等级
        /// <summary>
        /// PopGradeRewardLogs holds the popularity grades whose rewards were already claimed.
        /// CanGetPopGradeReward scans it, and GetPopGradeRewards rebuilds it with one more entry.
        /// Null means nothing has been claimed yet.
        /// </summary>
        public int[] PopGradeRewardLogs;  //领人气等级奖励日志[int] 用逗号分开

        public double LastRefreshTaskTimeOA = 0;  //上一次刷新野外部族任务的时间

        //---------- 圣域护盾--------
        public int Power = 0;  //圣域护盾
        public double LastUpdatePowerTimeOA = 0;  //上一次刷新护盾数值的时间

        //---------- 排名--------
        public int LastRank = 0;  //上一次刷新护排名
        public double LastGetRankRewardTimeOA = 0;  //上一次领取排名奖励时间

        /// <summary>
        /// m_is_online is toggled only by GetOnline and GoOffline, through IsOnline.
        /// FinishUnderAttack reads it to decide whether to raise OnTribeInstFinishPK.
        /// </summary>
        private bool m_is_online = false;

        //---------- 保护时间--------
        private int m_underattack_by_tribe_inst_id = 0;  //被攻打你的部落ID
        /// <summary>
        /// m_underattack_starttime_oa is set by StartUnderAttack and never cleared by
        /// FinishUnderAttack, which resets only the attacker ID. A zero attacker ID, not this time,
        /// therefore marks the end of an attack.
        /// </summary>
        private double m_underattack_starttime_oa = 0;  //上次被攻打时间

        public List<int> AvatarProtoIDList = new List<int>();  //客户端缓存部落内的图鉴ID列表
        private int m_remind_avatar_count = 0;  //客户端缓存图鉴提醒数
        private int m_remind_defense_count = 0;  //客户端缓存战斗日志未查看数
        private int m_remind_lostcombat_count = 0;  //客户端缓存部落资源掠夺日志未查看数

        /// <summary>
        /// m_cur_rank_by_star is a cached rank. It is only stored and returned here, through
        /// CurRankByStar and GetCurRankByStar, and never computed in this class.
        /// </summary>
        private int m_cur_rank_by_star = 0;

        /// <summary>
        /// m_wait_to_addchild_inst is a single slot holding a child tribe whose data was incomplete
        /// when UpdateChildTribe added it. CheckDataIntegrity announces and clears it later. A
        /// second incomplete child added before that overwrites the first.
        /// </summary>
        protected TribeInst m_wait_to_addchild_inst = null;

        //[客户端]当前主任务数量=====================
        private int m_last_mission_proto_id = 0;

        /// <summary>
        /// m_lock_dimand_obj guards the check-then-subtract in UseDiamond and the whole
        /// shortfall-and-pay sequence in UseStorageWithDiamond. C# locks are reentrant, so the
        /// nested UseDiamond call inside UseStorageWithDiamond takes it again on the same thread
        /// without blocking.
        /// </summary>
        private object m_lock_dimand_obj = new object();

        public List<MissionInst> CurMissionInstList = new List<MissionInst>();  //[客户端]当前任务实例列表

        public TribeInst() { }

        //=========================================
        public bool IsOnline
        {
            set { m_is_online = value; }
            get { return m_is_online; }
        }

        //=========================================
        public int UnderAttackByTribeInstID
        {
            set { m_underattack_by_tribe_inst_id = value; }
            get { return m_underattack_by_tribe_inst_id; }
        }
        public double UnderAttackStartTimeOA
        {
            set { m_underattack_starttime_oa = value; }
            get { return m_underattack_starttime_oa; }
        }
        public DateTime UnderAttackStartTime
        {
            // UnderAttackStartTime is derived on each read from UnderAttackStartTimeOA. It reads
            // as the OA epoch when no attack has been recorded.
            get { return DateTime.FromOADate(UnderAttackStartTimeOA); }
        }

        //=========================================== 
        public List<IslandInst> IslandInstList = new List<IslandInst>();

        //-----------
        public List<OrderInst> OrderInstList = new List<OrderInst>();

        //-----------------
        public List<TaskInst> TaskInstList = new List<TaskInst>();

        //-----------------
        public List<MissionInst> MissionInstList = new List<MissionInst>();

        //-----------------
        public List<CombatInst> CombatInstList = new List<CombatInst>();

        //-----------------
        public List<BuildingInst> BuildingInstList = new List<BuildingInst>();

        //-----------------
        public List<AvatarInst> AvatarInstList = new List<AvatarInst>();

        //-----------------
        public List<FarmInst> FarmInstList = new List<FarmInst>();

        //-----------------
        public List<StorageInst> ProductList = new List<StorageInst>();

        //-----------------
        public List<TribeInst> ChildTribeInstList = new List<TribeInst>();

        //-----------------
        public List<AvatarInst> WarriorInstList = new List<AvatarInst>();

        //---------- PK Defense----------
        public List<CombatInst> DefenseCombatInstList = new List<CombatInst>();

        //---------- Tasks Defense----------
        public List<MissionInst> BattleMissionInstList = new List<MissionInst>();

        //---------- 领地----------
        public List<int> BuildingIDList = new List<int>();
        public List<int> AvatarIDList = new List<int>();
        public List<int> FarmIDList = new List<int>();
        public List<int> ProductStorageIDList = new List<int>();
        public List<int> ChildTribeIDList = new List<int>();

        public List<int> CombatInstIDList = new List<int>();  //[服务器]当前领地的战斗日志ID缓存列表

        public List<int> TaskInstIDList = new List<int>();  //[服务器]当前领地的任务实例ID缓存列表
        public List<int> MissionInstIDList = new List<int>();  //[服务器]当前领地的任务实例ID缓存列表
        public List<int> OrderInstIDList = new List<int>();  //[服务器]当前领地的消息实例ID缓存列表

        /// <summary>
        /// MyData returns the static TribeData row for ProtoID. It returns null when the data bank
        /// or tribe table is not loaded or has no such prototype, and callers such as
        /// MasterAvatarInst and GetTributeByHours dereference it directly.
        /// </summary>
        public TribeData MyData
        {
            get
            {
                if (LocalDataManager.Instance.DataBank != null && LocalDataManager.Instance.DataBank.TribeDB != null &&
                   LocalDataManager.Instance.DataBank.TribeDB.ContainsKey(ProtoID))
                {
                    return LocalDataManager.Instance.DataBank.TribeDB[ProtoID];
                }

                return null;
            }
        }

        /// <summary>
        /// Reading MasterAvatarInst can have side effects. On the server, when MasterInstID points
        /// at no live avatar, it generates a grade-1 avatar from the tribe's table master, stores
        /// the new ID and raises OnTribeInstUpdate. It returns null only when MasterInstID is 0, or
        /// on the client when the lookup fails.
        /// </summary>
        public AvatarInst MasterAvatarInst
        {
            get
            {
                if (MasterInstID > 0)
                {
                    AvatarInst m_inst = AvatarInfo.Instance.GetAvatarInst(MasterInstID);
                    // Generation needs all four conditions: no live avatar, a table MasterID above
                    // 0, an owning account (AccountID above 0) and server mode. Unowned or
                    // client-side tribes just see a null master.
                    if (m_inst == null && MyData.MasterID > 0 && AccountID > 0 && CommonManager.Instance.IsServer)
                    {
                        m_inst = AvatarInfo.Instance.GenerateAvatarInst(MyData.MasterID, ID, 1, true);
                        MasterInstID = m_inst.ID;

                        if (OnTribeInstUpdate != null)
                        {
                            OnTribeInstUpdate(this);
                        }
                    }
                    return m_inst;
                }
                return null;
            }
        }

        public TribeInst ParentTribeInst
        {
            get { return TribeInfo.Instance.GetTribeInst(ParentID); }
        }

        /// <summary>
        /// LordTribeInstID starts at -1, which GatherTribute treats as no lord because it requires
        /// a value above 0. ChangeParentTribe sets it to the new parent, and ChangeLordTribe can
        /// move it elsewhere.
        /// </summary>
        public int LordTribeInstID = -1;
        public TribeInst LordTribeInst
        {
            get { return TribeInfo.Instance.GetTribeInst(LordTribeInstID); }
        }

        /// <summary>
        /// LastGatherTime is the start of the current tribute accrual window. GetCurrentTribute
        /// measures hours from it, and ChangeLordTribe and a successful GatherTribute reset it to
        /// now.
        /// </summary>
        public DateTime LastGatherTime
        {
            get { return DateTime.FromOADate(LastGatherTimeOA); }
        }

        public DateTime LastLoginTime
        {
            get { return DateTime.FromOADate(LastLoginTimeOA); }
        }

        public DateTime LastRefreshTaskTime
        {
            get { return DateTime.FromOADate(LastRefreshTaskTimeOA); }
        }

        public DateTime LastUpdatePowerTime
        {
            get { return DateTime.FromOADate(LastUpdatePowerTimeOA); }
        }

        public DateTime LastGetRankRewardTime
        {
            get { return DateTime.FromOADate(LastGetRankRewardTimeOA); }
        }

        public double LastGatherTimeOA = 0;  //上一次采集的时间

        //-----------
        public int RemindAvatarCount  //客户端缓存
        {
            set { m_remind_avatar_count = value; }
            get { return m_remind_avatar_count; }
        }
        public int RemindDefenseCount  //客户端缓存
        {
            set { m_remind_defense_count = value; }
            get { return m_remind_defense_count; }
        }
        public int RemindLostCombatCount  //客户端缓存
        {
            set { m_remind_lostcombat_count = value; }
            get { return m_remind_lostcombat_count; }
        }

        //-----------
        public int CurRankByStar
        {
            set { m_cur_rank_by_star = value; }
            get { return m_cur_rank_by_star; }
        }


        private bool m_permanent = true;
        public bool Permanent
        {
            set { m_permanent = value; }
            get { return m_permanent; }
        }

        //----------------------------------------
        public override bool CheckDataIntegrity(bool include_parent)
        {
            // The check runs only while IsIntegrity is false. Once it passes, later calls return
            // true without recomputing. It passes when none of the four server ID caches lists
            // more entries than the matching loaded instance list, so an empty cache always
            // satisfies its part.
            if (!IsIntegrity)
            {
                //-----------
                IsIntegrity = (CombatInstIDList.Count <= DefenseCombatInstList.Count &&
                              TaskInstIDList.Count <= TaskInstList.Count &&
                              MissionInstIDList.Count <= MissionInstList.Count &&
                              OrderInstIDList.Count <= OrderInstList.Count);

                //-----------
                if (IsIntegrity)
                {
                    //-----------
                    if (ParentID > 0 && include_parent)
                    {
                        // The parent is checked with include_parent false, so a parent and child
                        // cannot call each other back and forth. The parent's own pending-child
                        // notification can fire from here.
                        TribeInst p_inst = TribeInfo.Instance.GetTribeInst(ParentID);
                        if (p_inst != null)
                        {
                            p_inst.CheckDataIntegrity(false);
                        }
                    }

                    //-----------
                    if (m_wait_to_addchild_inst != null)
                    {
                        //-----------
                        if (m_wait_to_addchild_inst.MasterAvatarInst != null && m_wait_to_addchild_inst.MasterAvatarInst.ProducedCount == 0)
                        {
                            // A pending child whose master avatar has ProducedCount 0 bumps the
                            // client reminder counter before OnChildTribeAdded announces the
                            // child. The slot is then cleared, so the announcement happens at most
                            // once.
                            RemindAvatarCount++;
                        }

                        //-----------
                        if (OnChildTribeAdded != null)
                        {
                            OnChildTribeAdded(this, m_wait_to_addchild_inst);
                        }

                        m_wait_to_addchild_inst = null;
                    }

                    //-----------
                    if (TribeInfo.OnTribeInstInitialed != null)
                    {
                        // TribeInfo.OnTribeInstInitialed fires exactly once per tribe, on the call
                        // where IsIntegrity first becomes true.
                        TribeInfo.OnTribeInstInitialed(this);
                    }
                }
            }

            return IsIntegrity;
        }

        //----------------------------------------
        public void UpgradeTribeAllBuildings(int grade)
        {
            //-----------
            for (int idx = 0; idx < BuildingInstList.Count; idx++)
            {
                BuildingInst b_inst = BuildingInstList[idx];
                // The loop bound uses the grade captured at loop start, so each building gets
                // exactly (grade minus current grade) Upgrade calls whatever Upgrade does. For
                // example, a building at grade 2 with target 5 gets 3 calls, and one already at or
                // above the target gets none. Nothing is ever lowered.
                for (int ig = b_inst.Grade; ig < grade; ig++)
                {
                    b_inst.Upgrade(true);
                }
            }

            //-----------
            for (int idx = 0; idx < AvatarInstList.Count; idx++)
            {
                AvatarInst b_inst = AvatarInstList[idx];
                for (int ig = b_inst.Grade; ig < grade; ig++)
                {
                    b_inst.Upgrade();
                }
            }
        }

        //----------------------------------------
        public int GetCurRankByStar()
        {
            return m_cur_rank_by_star;
        }

        //----------------------------------------
        public void GetOnline()
        {
            // GetOnline does nothing if the tribe is already online, so LastLoginTimeOA and the
            // update event change only on an offline-to-online transition.
            if (!IsOnline)
            {
                IsOnline = true;
                LastLoginTimeOA = CommonManager.Instance.CurDateTimeOA;

                if (OnTribeInstUpdate != null)
                {
                    OnTribeInstUpdate(this);
                }
            }
        }

        /// <summary>
        /// GoOffline is likewise a no-op unless the tribe is online. On the transition it finishes
        /// every unfinished combat in CombatInstList with zeroed arguments and a false flag, so no
        /// combat is left running for an offline tribe.
        /// </summary>
        public void GoOffline()
        {
            if (IsOnline)
            {
                IsOnline = false;

                //----------[结束战斗]----------
                for (int idx = 0; idx < CombatInstList.Count; idx++)
                {
                    CombatInst c_inst = CombatInstList[idx];
                    if (!c_inst.IsFinished)
                    {
                        c_inst.FinishCombat(0.0f, false, 0, 0);
                    }
                }
            }
        }

        /// <summary>
        /// StartUnderAttack records the attacker and the start time. A later call simply overwrites
        /// both with the newer attacker.
        /// </summary>
        public void StartUnderAttack(int att_tribe_inst_id)
        {
            UnderAttackByTribeInstID = att_tribe_inst_id;
            UnderAttackStartTimeOA = CommonManager.Instance.CurDateTimeOA;
        }

        /// <summary>
        /// FinishUnderAttack clears only the attacker ID, and it raises OnTribeInstFinishPK only
        /// while the tribe is online. An offline tribe ends the attack silently.
        /// </summary>
        public void FinishUnderAttack()
        {
            UnderAttackByTribeInstID = 0;

            //-----------
            if (IsOnline)
            {
                if (OnTribeInstFinishPK != null)
                {
                    OnTribeInstFinishPK(this);
                }
            }
        }

        /// <summary>
        /// AddNewChildTribe generates the child tribe for the same account with this tribe's ID
        /// passed as parent. It then links it through ChangeParentTribe, records its occupy time,
        /// and registers each of the child's avatars as role instances of this tribe. It returns
        /// null and does nothing else if generation fails.
        /// </summary>
        public TribeInst AddNewChildTribe(int proto_id)
        {
            TribeData t_data = LocalDataManager.Instance.DataBank.TribeDB[proto_id];
            TribeInst child_inst = TribeInfo.Instance.GenerateTribeInst(AccountID, proto_id, string.Empty, this.ID, 0, true);
            if (child_inst != null)
            {
                child_inst.ChangeParentTribe(TribeInstID);

                MemoInfo.Instance.UpdateOccupyTribeTime(child_inst.ID);

                //----------
                for (int ipm = 0; ipm < child_inst.AvatarInstList.Count; ipm++)
                {
                    TribeInfo.Instance.UpdateTribeRoleInsts(ID, child_inst.AvatarInstList[ipm]);
                }
            }

            return child_inst;
        }

        /// <summary>
        /// AddWarriorStorage checks capacity in space units: the avatar's Space times nums must fit
        /// in GetMaxWarriorCount minus GetTotalWarriorCount. For example, with capacity 30, 25
        /// used, Space 2 and nums 3, the cost is 6, which exceeds 5, so it returns false without
        /// raising the event.
        /// </summary>
        public bool AddWarriorStorage(int avatar_inst_id, int nums)
        {
            bool result = false;
            AvatarInst a_inst = AvatarInfo.Instance.GetAvatarInst(avatar_inst_id);
            if (a_inst != null)
            {
                AvatarData a_data = LocalDataManager.Instance.DataBank.AvatarDB[a_inst.ProtoID];
                int cut = a_data.Space * nums;
                if (cut <= (GetMaxWarriorCount() - GetTotalWarriorCount()))  //判断是否超过领地的最大容纳
                {
                    BuildingInst[] ws = FindBuildingInstsByProtoID(CommonManager.Instance.WarriorProtoID);
                    for (int idx = 0; idx < ws.Length; idx++)
                    {
                        BuildingInst w_inst = ws[idx];
                        if (w_inst.CurStorage < w_inst.MaxStorage)
                        {
                            // Units are poured into warrior buildings in list order, skipping full
                            // ones, until nums reaches 0. The event then receives the remainder
                            // that no building accepted, and result is true once any building
                            // accepted some.
                            int add = w_inst.AddStorage(avatar_inst_id, nums);
                            nums -= add;
                            result = true;

                            if (nums <= 0)
                            {
                                break;
                            }
                        }
                    }

                    //----------
                    if (OnTribeInstAddWarriorStorage != null)
                    {
                        OnTribeInstAddWarriorStorage(this, avatar_inst_id, nums);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// UseWarriorStorage draws up to nums units of one avatar from the warrior buildings in
        /// order and returns how many were taken. For example, a request of 10 against buildings
        /// holding 4 and 8 takes 4 from the first and then 6 from the second, returning 10.
        /// </summary>
        public int UseWarriorStorage(int avatar_inst_id, int nums)
        {
            int result = 0;
            AvatarInst a_inst = AvatarInfo.Instance.GetAvatarInst(avatar_inst_id);
            if (a_inst != null)
            {
                BuildingInst[] ws = FindBuildingInstsByProtoID(CommonManager.Instance.WarriorProtoID);
                for (int idx = 0; idx < ws.Length; idx++)
                {
                    BuildingInst w_inst = ws[idx];
                    // cur_count is the building's total stock across all avatars, not this
                    // avatar's share. A building holding other avatars is asked for that amount,
                    // and the request counts only if UseStorage reports success.
                    int cur_count = w_inst.CurStorage;
                    if (cur_count > 0)
                    {
                        if (cur_count < nums)
                        {
                            if (w_inst.UseStorage(avatar_inst_id, cur_count))
                            {
                                nums -= cur_count;
                                result += cur_count;
                            }
                        }
                        else
                        {
                            if (w_inst.UseStorage(avatar_inst_id, nums))
                            {
                                result += nums;
                                break;
                            }
                        }
                    }
                }
            }

            return result;
        }

        //----------------------------------------
        public bool ChangeParentTribe(int parent_tribe_inst_id)
        {
            bool result = false;
            // ChangeParentTribe is a no-op returning false when the tribe already has this parent.
            // Otherwise it first detaches from the current parent's child list, so the tribe never
            // stays listed under two parents.
            if (parent_tribe_inst_id != ParentID)
            {
                if (ParentTribeInst != null && ParentTribeInst.ChildTribeInstList.Contains(this))
                {
                    ParentTribeInst.ChildTribeInstList.Remove(this);
                }

                TribeInst parent_inst = TribeInfo.Instance.GetTribeInst(parent_tribe_inst_id);
                if (parent_inst != null)
                {
                    // Moving to a new parent also makes that parent the lord. A tribe with a lord
                    // elsewhere is pulled back under its parent, and the occupy time restarts
                    // through MemoInfo.
                    ParentID = parent_inst.ID;
                    LordTribeInstID = parent_inst.ID;
                    parent_inst.UpdateChildTribe(this);

                    MemoInfo.Instance.UpdateOccupyTribeTime(ID);

                    if (OnTribeInstUpdate != null)
                    {
                        OnTribeInstUpdate(this);
                    }

                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// ChangeLordTribe returns false and changes nothing when the lord is unchanged. A real
        /// change restarts the tribute window, so tribute accrued under the old lord is not carried
        /// over to the new one.
        /// </summary>
        public bool ChangeLordTribe(int lord_tribe_inst_id, int box_inst_id)
        {
            bool result = false;
            if (LordTribeInstID != lord_tribe_inst_id)
            {
                LordTribeInstID = lord_tribe_inst_id;

                LastGatherTimeOA = CommonManager.Instance.CurDateTimeOA;

                MemoInfo.Instance.ChangeOccupyStatus(ID, lord_tribe_inst_id);

                if (box_inst_id > 0)
                {
                    // A box ID equal to the current one while the new lord is the parent removes
                    // that box and clears BoxInstID. A different positive ID replaces the stored
                    // one. A box_inst_id of 0 or less leaves BoxInstID alone.
                    if (BoxInstID == box_inst_id)
                    {
                        if (lord_tribe_inst_id == ParentID)
                        {
                            BoxInfo.Instance.RemoveBoxInst(box_inst_id);
                            BoxInstID = 0;
                        }
                    }
                    else
                    {
                        BoxInstID = box_inst_id;
                    }
                }

                if (OnTribeInstUpdate != null)
                {
                    OnTribeInstUpdate(this);
                }

                result = true;
            }

            return result;
        }

        //----------------------------------------
        public void UpdateChildTribe(TribeInst child_inst)
        {
            // UpdateChildTribe ignores a child that is already listed. A new child is announced at
            // once if its data is complete; otherwise it is parked in m_wait_to_addchild_inst
            // until this tribe's CheckDataIntegrity passes.
            if (!ChildTribeInstList.Contains(child_inst))
            {
                ChildTribeInstList.Add(child_inst);
                if (child_inst.CheckDataIntegrity(false))
                {
                    if (OnChildTribeAdded != null)
                    {
                        OnChildTribeAdded(this, child_inst);
                    }
                }
                else
                {
                    m_wait_to_addchild_inst = child_inst;
                }
            }
        }

        //---------- Pop Grade----------
        public TribePopGradeGrowthData GetPopGradeGrowthData(int grade)
        {
            // GetPopGradeGrowthData does a linear search of the popularity growth table and
            // returns the first row whose Grade matches, or null. A null result for PopGrade + 1
            // is how the code detects the top popularity level.
            for (int idx = 0; idx < LocalDataManager.Instance.DataBank.TribePopGrowthList.Count; idx++)
            {
                TribePopGradeGrowthData p_data = LocalDataManager.Instance.DataBank.TribePopGrowthList[idx];
                if (grade == p_data.Grade)
                {
                    return p_data;
                }
            }

            return null;
        }

        /// <summary>
        /// Friendship always grows by nums. If a next popularity level exists, DoPopGradeUp is
        /// repeated to climb as many levels as the new total allows. AddFriendship always returns
        /// true, which AddStorage relies on for product 10.
        /// </summary>
        public bool AddFriendship(int nums)
        {
            bool result = true;
            Friendship += nums;

            //----------
            TribePopGradeGrowthData p_data1 = GetPopGradeGrowthData(PopGrade + 1);
            if (p_data1 != null)
            {
                int old_grade = PopGrade;
                while (DoPopGradeUp().Count > 0) ;

                if (PopGrade > old_grade)
                {
                    if (OnTribeInstPopGradeUp != null)
                    {
                        OnTribeInstPopGradeUp(this, old_grade, PopGrade);
                    }
                }
            }

            //-----------
            if (OnTribeInstAddFriendship != null)
            {
                OnTribeInstAddFriendship(this, nums);
            }

            //-----------
            if (OnTribeInstUpdate != null)
            {
                OnTribeInstUpdate(this);
            }

            return result;
        }

        /// <summary>
        /// DoPopGradeUp raises PopGrade by at most one level, when Friendship reaches the next
        /// level's threshold, and returns that level's table reward list. Friendship is not
        /// consumed, and rewards are not granted here; GetPopGradeRewards grants them.
        /// </summary>
        public List<StorageInst> DoPopGradeUp()
        {
            List<StorageInst> result = new List<StorageInst>();
            TribePopGradeGrowthData p_data = GetPopGradeGrowthData(PopGrade + 1);
            if (p_data != null)
            {
                if (Friendship >= p_data.Friendship)
                {
                    int old_grade = PopGrade;
                    result = p_data.Rewards;
                    PopGrade++;

                    if (OnTribeInstPopGradeUp != null)
                    {
                        OnTribeInstPopGradeUp(this, old_grade, PopGrade);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// A popularity reward is claimable for any grade from the start up to the current PopGrade
        /// that is not in PopGradeRewardLogs. For example, at PopGrade 3 with log {1, 3}, only
        /// grade 2 is claimable; grade 4 is not yet.
        /// </summary>
        public bool CanGetPopGradeReward(int grade)
        {
            bool result = false;
            if (grade <= PopGrade)
            {
                result = true;
                if (PopGradeRewardLogs != null)
                {
                    for (int idx = 0; idx < PopGradeRewardLogs.Length; idx++)
                    {
                        if (PopGradeRewardLogs[idx] == grade)
                        {
                            result = false;
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// GetPopGradeRewards grants the level's rewards through AddStorage, appends the grade to
        /// the log so CanGetPopGradeReward refuses it next time, and returns the reward list. It
        /// returns an empty list when the claim is refused or the level has no table row.
        /// </summary>
        public List<StorageInst> GetPopGradeRewards(int grade)
        {
            List<StorageInst> result = new List<StorageInst>();
            if (CanGetPopGradeReward(grade))
            {
                TribePopGradeGrowthData p_data = GetPopGradeGrowthData(grade);
                if (p_data != null)
                {
                    result = p_data.Rewards;
                    AddStorage(result);

                    List<int> log = new List<int>();
                    if (PopGradeRewardLogs != null)
                    {
                        log = new List<int>(PopGradeRewardLogs);
                    }

                    log.Add(grade);
                    PopGradeRewardLogs = log.ToArray();

                    if (OnTribeInstGetPopGradeRewards != null)
                    {
                        OnTribeInstGetPopGradeRewards(this, grade);
                    }

                    if (OnTribeInstUpdate != null)
                    {
                        OnTribeInstUpdate(this);
                    }
                }
            }

            return result;
        }

        //----------
        public void UpdateToDB()
        {
            // UpdateToDB only raises OnTribeInstUpdate. Any saving is done by that event's
            // subscribers.
            if (OnTribeInstUpdate != null)
            {
                OnTribeInstUpdate(this);
            }
        }

        //----------------------------------------
        public TaskInst[] RefreshTaskBattles()
        {
            // RefreshTaskBattles runs only when at least RefreshBattlesInteval seconds have passed
            // since LastRefreshTaskTime; an unset time always qualifies. It then reopens stale
            // boss tasks, re-rolls one Empty-type task as an elite task, and refreshes islands.
            List<TaskInst> refresh_tasks = new List<TaskInst>();
            bool refreshed = false;

            //-----------
            if (CommonManager.Instance.CompareDateTime(LastRefreshTaskTime).TotalSeconds >= CommonManager.Instance.RefreshBattlesInteval)
            {
                //---------- Check Boss Task----------
                TaskInst[] task_insts = GetValidTaskInstByType(TaskType.Boss, 0);
                // GetValidTaskInstByType with enemy ID 0 returns only boss tasks that are finished
                // and have no current enemy tribe.
                if (task_insts != null && task_insts.Length > 0)
                {
                    List<int> bind_inst_ids = new List<int>();
                    for (int idx = 0; idx < task_insts.Length; idx++)
                    {
                        TaskInst t_inst = task_insts[idx];
                        if (t_inst.FinishStars > 0)
                        {
                            // A finished boss task whose enemy data is older than
                            // RefreshBossTaskInteval is set back to FinishStars -1.
                            // GetValidTaskInstByType requires FinishStars above 0, so the task
                            // drops out of the finished set and becomes playable again.
                            if (CommonManager.Instance.CompareDateTime(t_inst.LastUpdateEnermyTime).TotalSeconds > CommonManager.Instance.RefreshBossTaskInteval)
                            {
                                t_inst.FinishStars = -1;  //刷新动态关卡俘虏目标的关卡未完成状态
                                if (TaskInst.OnTaskInstUpdate != null)
                                {
                                    TaskInst.OnTaskInstUpdate(t_inst);
                                }

                                refresh_tasks.Add(t_inst);
                                refreshed = true;
                            }
                        }
                    }
                }

                //----------(Check NPC Task)----------
                TaskInst et_inst = GetRandomTaskInstForEnermy(TaskType.Empty);
                // RefreshEliteTask decides whether the randomly chosen Empty-type task actually
                // changed. Only then is the new-elite event raised, with the task's current enemy
                // tribe, and the task included in the result.
                if (et_inst != null && et_inst.RefreshEliteTask())
                {
                    if (OnTribeInstNewEliteTask != null)
                    {
                        OnTribeInstNewEliteTask(this, et_inst, et_inst.CurEnermyTribeID);
                    }

                    refresh_tasks.Add(et_inst);
                    refreshed = true;
                }

                //-----------
                int valid_island_count = 0;
                // Islands are split into two groups. Islands with an available target count toward
                // valid_island_count. Islands without one become refresh candidates, but only once
                // FreeIslandRefreshTribeTime seconds have passed since their creation.
                List<IslandInst> is_list2 = new List<IslandInst>();
                for (int idx = 0; idx < MyTribeInst.IslandInstList.Count; idx++)
                {
                    IslandInst island_inst = MyTribeInst.IslandInstList[idx];
                    if (island_inst.TargetID > 0 && island_inst.CheckTargetAvailable())
                    {
                        valid_island_count++;
                    }
                    else
                    {
                        //-----------
                        if (CommonManager.Instance.CompareDateTime(island_inst.CreateTime).TotalSeconds >= CommonManager.Instance.FreeIslandRefreshTribeTime)
                        {
                            is_list2.Add(island_inst);
                        }
                    }
                }

                //-----------
                int need_create_island_count = (GetHomeGrade() * 2) - valid_island_count;
                // The island target is twice the home building's grade, minus valid islands,
                // capped by the number of candidates and by the number of whole intervals elapsed,
                // rounded up. For example, home grade 3 gives 6; with 4 valid that leaves 2; 5
                // candidates keep it at 2; 1.5 elapsed intervals round up to 2, so 2 islands
                // refresh.
                if (need_create_island_count > 0)
                {
                    if (need_create_island_count > is_list2.Count)
                    {
                        need_create_island_count = is_list2.Count;
                    }

                    //-----------
                    int max_create_island_count = (int)Math.Ceiling(CommonManager.Instance.CompareDateTime(LastRefreshTaskTime).TotalSeconds / CommonManager.Instance.RefreshBattlesInteval);
                    // Because the interval cap uses the time since LastRefreshTaskTime, and that
                    // time advances only when something refreshed, a tribe that repeatedly
                    // refreshes nothing builds up a larger allowance for a later call.
                    if (need_create_island_count > max_create_island_count)
                    {
                        need_create_island_count = max_create_island_count;
                    }

                    //-----------
                    for (int ip = 0; ip < need_create_island_count; ip++)
                    {
                        // Each draw seeds a new Random from the current millisecond, the loop
                        // index, the target count and the tribe instance ID, so draws within one
                        // call use different seeds. RemoveAt then takes the chosen island out, so
                        // no island is picked twice.
                        System.Random rr1 = new System.Random(CommonManager.Instance.CurDateTime.Millisecond + ip * 10000 + need_create_island_count * 1000 + TribeInstID);
                        int idx = rr1.Next(0, is_list2.Count);

                        IslandInst island_inst = is_list2[idx];
                        island_inst.UpdateIslandStatus();
                        refreshed = true;

                        //-----------
                        is_list2.RemoveAt(idx);
                    }
                }
            }

            //-----------
            if (refreshed)
            {
                // The refresh time and both events advance only when at least one task or island
                // changed. Refreshed islands set refreshed but are not in the task array passed to
                // OnTribeInstRefreshBattleTasks.
                LastRefreshTaskTimeOA = CommonManager.Instance.CurDateTimeOA;
                if (OnTribeInstUpdate != null)
                {
                    OnTribeInstUpdate(this);
                }

                //-----------
                if (OnTribeInstRefreshBattleTasks != null)
                {
                    OnTribeInstRefreshBattleTasks(this, refresh_tasks.ToArray());
                }
            }

            // RefreshTaskBattles returns the same tasks the event received, or an empty array when
            // the interval has not passed or nothing changed.
            return refresh_tasks.ToArray();
        }

        /// <summary>
        /// A task qualifies for GetValidTaskInstByType only if it is finished (FinishStars above
        /// 0), has the given type, and has exactly the given current enemy tribe ID. Passing 0 as
        /// enermyid selects tasks with no enemy assigned.
        /// </summary>
        public TaskInst[] GetValidTaskInstByType(TaskType task_type, int enermyid)
        {
            List<TaskInst> check_tasks = new List<TaskInst>();
            for (int idx = 0; idx < TaskInstList.Count; idx++)
            {
                TaskInst t_inst = TaskInstList[idx];
                if (t_inst.FinishStars > 0 && t_inst.MyData.MyTaskType == task_type && t_inst.CurEnermyTribeID == enermyid)
                {
                    check_tasks.Add(t_inst);
                }
            }

            return check_tasks.ToArray();
        }

        /// <summary>
        /// GetRandomTaskInstForEnermy matches TaskType literally, so TaskType.Empty selects only
        /// Empty-type tasks rather than acting as a wildcard. It returns null when none match, and
        /// the single match when there is only one, without using the random generator.
        /// </summary>
        public TaskInst GetRandomTaskInstForEnermy(TaskType task_type)
        {
            TaskInst result = null;
            List<TaskInst> tasks = new List<TaskInst>();
            for (int idx = 0; idx < TaskInstList.Count; idx++)
            {
                TaskInst t_inst = TaskInstList[idx];
                if (t_inst.MyData.MyTaskType == task_type)
                {
                    tasks.Add(t_inst);
                }
            }

            int count = tasks.Count;
            if (count > 0)
            {
                int ridx = 0;
                if (count > 1)
                {
                    System.Random rr1 = new System.Random(CommonManager.Instance.CurDateTime.Millisecond + TribeInstID * 100 + count);
                    ridx = rr1.Next(0, count);
                }

                result = tasks[ridx];
            }

            return result;
        }

        /// <summary>
        /// FindTaskInstByBindTribeInstID returns the first task bound to the given tribe instance,
        /// or null.
        /// </summary>
        public TaskInst FindTaskInstByBindTribeInstID(int tribe_inst_id)
        {
            TaskInst result = null;
            for (int idx = 0; idx < TaskInstList.Count; idx++)
            {
                if (TaskInstList[idx].BindTribeInstID == tribe_inst_id)
                {
                    result = TaskInstList[idx];
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// In FindTaskInstByEnermyID, unlike GetRandomTaskInstForEnermy, TaskType.Empty is a
        /// wildcard that matches any task type. The first task whose current enemy tribe equals
        /// enemy_id wins.
        /// </summary>
        public TaskInst FindTaskInstByEnermyID(TaskType task_type, int enermy_id)
        {
            TaskInst result = null;
            for (int idx = 0; idx < TaskInstList.Count; idx++)
            {
                if (task_type == TaskType.Empty || TaskInstList[idx].MyData.MyTaskType == task_type)
                {
                    if (TaskInstList[idx].CurEnermyTribeID == enermy_id)
                    {
                        result = TaskInstList[idx];
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// FindTaskInstByProtoID returns the first task with this prototype ID. Later duplicates
        /// are never returned.
        /// </summary>
        public TaskInst FindTaskInstByProtoID(int task_id)
        {
            TaskInst result = null;
            for (int idx = 0; idx < TaskInstList.Count; idx++)
            {
                if (TaskInstList[idx].ProtoID == task_id)
                {
                    result = TaskInstList[idx];
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// GetNPCTaskCount counts tasks that currently have an enemy tribe assigned
        /// (CurEnermyTribeID above 0), whatever their type or finish state.
        /// </summary>
        public int GetNPCTaskCount()
        {
            int ncount = 0;
            for (int idx = 0; idx < TaskInstList.Count; idx++)
            {
                TaskInst t_inst = TaskInstList[idx];
                if (t_inst.CurEnermyTribeID > 0)
                {
                    ncount += 1;
                }
            }

            return ncount;
        }

        //----------------------------------------
        public TribeInst FindChildTribeInstByMasterID(int master_id)
        {
            // Children with a prototype are matched by the table's MasterID. Children with ProtoID
            // 0 or less fall back to their live master avatar's prototype, and reading
            // MasterAvatarInst there may generate that avatar on the server.
            for (int idx = 0; idx < ChildTribeInstList.Count; idx++)
            {
                TribeInst c_inst = ChildTribeInstList[idx];
                if (c_inst.ProtoID > 0)
                {
                    TribeData c_data = LocalDataManager.Instance.DataBank.TribeDB[c_inst.ProtoID];
                    if (c_data.MasterID == master_id)
                    {
                        return c_inst;
                    }
                }
                else
                {
                    if (c_inst.MasterAvatarInst != null && c_inst.MasterAvatarInst.ProtoID == master_id)
                    {
                        return c_inst;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// FindChildTribeInstByProtoID skips null entries in ChildTribeInstList and returns the
        /// first child with the prototype, or null.
        /// </summary>
        public TribeInst FindChildTribeInstByProtoID(int proto_id)
        {
            for (int idx = 0; idx < ChildTribeInstList.Count; idx++)
            {
                TribeInst c_inst = ChildTribeInstList[idx];
                if (c_inst != null && c_inst.ProtoID == proto_id)
                {
                    return c_inst;
                }
            }

            return null;
        }

        /// <summary>
        /// ValidProduct needs a single ProductList entry holding at least count. Stock split across
        /// several entries with the same product ID is not summed.
        /// </summary>
        public bool ValidProduct(int product_id, int count)
        {
            bool result = false;

            for (int idx = 0; idx < ProductList.Count; idx++)
            {
                StorageInst pd_inst = ProductList[idx];
                if (pd_inst.ProductID == product_id && pd_inst.Count >= count)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// FindAvatarInstByProtoID returns the first avatar with that prototype, or null.
        /// </summary>
        public AvatarInst FindAvatarInstByProtoID(int proto_id)
        {
            for (int idx = 0; idx < AvatarInstList.Count; idx++)
            {
                AvatarInst a_inst = AvatarInstList[idx];
                if (a_inst.ProtoID == proto_id)
                {
                    return a_inst;
                }
            }

            return null;
        }

        //----------------------------------------
        public int GetTributeByHours(float phours)
        {
            // gather_speed is per hour: the sum of CurProduceCount over the producing buildings.
            // Tribes whose table ProductID is 4 use money production buildings; all others use
            // woods production buildings.
            float gather_speed = 0.0f;
            BuildingInst[] b_insts;
            if (MyData.ProductID == 4)
            {
                b_insts = FindBuildingInstsByProtoID(CommonManager.Instance.MoneyProductionProtoID);
            }
            else
            {
                b_insts = FindBuildingInstsByProtoID(CommonManager.Instance.WoodsProductionProtoID);
            }

            if (b_insts != null && b_insts.Length > 0)
            {
                for (int idx = 0; idx < b_insts.Length; idx++)
                {
                    gather_speed += b_insts[idx].CurProduceCount;
                }
            }
            else
            {
                // With no matching production buildings, the global TributePerHour rate applies,
                // so even an empty tribe yields tribute. The result is truncated, not rounded: 2.5
                // hours at 10 per hour gives 25, and 0.09 hours at 10 gives 0.
                gather_speed = CommonManager.Instance.TributePerHour;
            }

            return (int)(phours * gather_speed);
        }

        public int GetCurrentTribute()
        {
            int lcount = 0;

            // Despite the variable name, the value is in hours. Under 0.05 hours (three minutes)
            // nothing accrues, and anything over 24 hours is capped at 24. For example, 30 hours
            // at a speed of 120 per hour yields 2880.
            float seconds = (float)(CommonManager.Instance.CurDateTime - this.LastGatherTime).TotalHours;
            if (seconds > 0.05f)
            {
                if (seconds > 24.0f)
                {
                    seconds = 24.0f;
                }

                lcount = GetTributeByHours(seconds);
            }

            return lcount;
        }

        /// <summary>
        /// GatherTribute delivers this tribe's accrued tribute to its lord as money or woods,
        /// according to the table ProductID. It returns how much the lord's storage accepted, or 0
        /// when there is no lord, no accrual, or the lord is not found.
        /// </summary>
        public int GatherTribute()
        {
            int result = 0;
            int gcount = GetCurrentTribute();

            if (LordTribeInstID > 0 && gcount > 0)
            {
                TribeInst lord_inst = TribeInfo.Instance.GetTribeInst(this.LordTribeInstID);
                if (lord_inst != null)
                {
                    if (MyData.ProductID == 4)
                    {
                        result = lord_inst.AddMoney(gcount);
                    }
                    else
                    {
                        result = lord_inst.AddWoods(gcount);
                    }

                    // The accrual window resets only when the lord accepted something. If the
                    // lord's storage is full, tribute keeps accruing, up to the 24-hour cap, for a
                    // later gather.
                    if (result > 0)
                    {
                        LastGatherTimeOA = CommonManager.Instance.CurDateTimeOA;
                    }

                    //-----------
                    if (OnTribeInstUpdate != null)
                    {
                        OnTribeInstUpdate(this);
                    }
                }
            }

            return result;
        }

        //----------------------------------------
        public void RequestBuildingList()
        {

        }

        /// <summary>
        /// AddBuilding ignores null and already-listed buildings, so BuildingInstList holds no
        /// duplicates through this path.
        /// </summary>
        public void AddBuilding(BuildingInst building_inst)
        {
            if (building_inst != null && !BuildingInstList.Contains(building_inst))
            {
                BuildingInstList.Add(building_inst);
            }
        }

        /// <summary>
        /// RemoveAvatar removes only from AvatarInstList. The ID caches such as AvatarIDList are
        /// not touched here.
        /// </summary>
        public void RemoveAvatar(AvatarInst inst)
        {
            if (inst != null && AvatarInstList.Contains(inst))
            {
                AvatarInstList.Remove(inst);
            }
        }

        public void RemoveBuilding(BuildingInst building_inst)
        {
            if (building_inst != null && BuildingInstList.Contains(building_inst))
            {
                BuildingInstList.Remove(building_inst);
            }
        }

        /// <summary>
        /// GetHomeInst returns the first Home-type building in list order, or null when the tribe
        /// has none.
        /// </summary>
        public BuildingInst GetHomeInst()
        {
            BuildingInst[] building_list = FindBuildingInstsByType(BuildingType.Home);
            if (building_list != null && building_list.Length > 0)
            {
                return building_list[0];
            }

            return null;
        }

        /// <summary>
        /// GetHomeGrade returns 0 when there is no Home building, which makes RefreshTaskBattles
        /// target zero islands.
        /// </summary>
        public int GetHomeGrade()
        {
            BuildingInst[] building_list = FindBuildingInstsByType(BuildingType.Home);
            if (building_list != null && building_list.Length > 0)
            {
                return building_list[0].Grade;
            }

            return 0;
        }

        /// <summary>
        /// The FindBuildingInsts helpers always return a new array, empty rather than null when
        /// nothing matches, so callers can take Length safely. The null checks some callers add
        /// never trigger.
        /// </summary>
        public BuildingInst[] FindBuildingInstsByType(BuildingType btype)
        {
            List<BuildingInst> result = new List<BuildingInst>();
            for (int idx = 0; idx < BuildingInstList.Count; idx++)
            {
                BuildingInst b_inst = BuildingInstList[idx];
                if (b_inst.MyType == btype)
                {
                    result.Add(b_inst);
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// FindBuildingInstByPosition returns the first building at the slot, or null when the slot
        /// is empty.
        /// </summary>
        public BuildingInst FindBuildingInstByPosition(int position)
        {
            BuildingInst result = null;
            for (int idx = 0; idx < BuildingInstList.Count; idx++)
            {
                if (BuildingInstList[idx].Position == position)
                {
                    result = BuildingInstList[idx];
                    break;
                }
            }

            return result;
        }

        public BuildingInst[] FindBuildingInstsByProtoID(int building_id)
        {
            List<BuildingInst> result = new List<BuildingInst>();
            for (int idx = 0; idx < BuildingInstList.Count; idx++)
            {
                if (BuildingInstList[idx].ProtoID == building_id)
                {
                    result.Add(BuildingInstList[idx]);
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// MaxStorage and CurStorage sum capacity and stock over every general store building.
        /// Single-product lookups elsewhere, such as ValidStorage and AddStorage, use only the
        /// first of these buildings.
        /// </summary>
        public int MaxStorage
        {
            get
            {
                int max_count = 0;
                BuildingInst[] b_insts = FindBuildingInstsByProtoID(CommonManager.Instance.StoreProtoID);
                for (int idx = 0; idx < b_insts.Length; idx++)
                {
                    max_count += b_insts[idx].MaxStorage;
                }

                return max_count;
            }
        }

        public int CurStorage
        {
            get
            {
                int cur_count = 0;
                BuildingInst[] b_insts = FindBuildingInstsByProtoID(CommonManager.Instance.StoreProtoID);
                for (int idx = 0; idx < b_insts.Length; idx++)
                {
                    cur_count += b_insts[idx].CurStorage;
                }

                return cur_count;
            }
        }

        //----------
        public int MaxMoney
        {
            get
            {
                int max_count = 0;
                BuildingInst[] b_insts = FindBuildingInstsByProtoID(CommonManager.Instance.MoneyStoreProtoID);
                // With no money store buildings, capacity falls back to the money production
                // buildings. AddMoney only fills store buildings, so in that case MaxMoney can be
                // positive while AddMoney adds nothing.
                if (b_insts.Length == 0)
                {
                    b_insts = FindBuildingInstsByProtoID(CommonManager.Instance.MoneyProductionProtoID);
                }

                for (int idx = 0; idx < b_insts.Length; idx++)
                {
                    max_count += b_insts[idx].MaxStorage;
                }

                return max_count;
            }
        }

        /// <summary>
        /// MaxWoods applies the same store-then-production fallback as MaxMoney, using the woods
        /// building prototypes.
        /// </summary>
        public int MaxWoods
        {
            get
            {
                int max_count = 0;
                BuildingInst[] b_insts = FindBuildingInstsByProtoID(CommonManager.Instance.WoodsStoreProtoID);
                if (b_insts.Length == 0)
                {
                    b_insts = FindBuildingInstsByProtoID(CommonManager.Instance.WoodsProductionProtoID);
                }

                for (int idx = 0; idx < b_insts.Length; idx++)
                {
                    max_count += b_insts[idx].MaxStorage;
                }

                return max_count;
            }
        }

        /// <summary>
        /// Money counts only money store buildings and has no production fallback, so stock held in
        /// production buildings is not counted here and cannot be spent by UseMoney.
        /// </summary>
        public int Money
        {
            get
            {
                int cur_count = 0;
                BuildingInst[] b_insts = FindBuildingInstsByProtoID(CommonManager.Instance.MoneyStoreProtoID);

                for (int idx = 0; idx < b_insts.Length; idx++)
                {
                    cur_count += b_insts[idx].CurStorage;
                }

                return cur_count;
            }
        }

        /// <summary>
        /// Woods likewise sums CurStorage over woods store buildings only.
        /// </summary>
        public int Woods
        {
            get
            {
                int cur_count = 0;
                BuildingInst[] b_insts = FindBuildingInstsByProtoID(CommonManager.Instance.WoodsStoreProtoID);
                for (int idx = 0; idx < b_insts.Length; idx++)
                {
                    cur_count += b_insts[idx].CurStorage;
                }

                return cur_count;
            }
        }

        /// <summary>
        /// ValidMoney compares against the store total. A zero or negative nums always passes.
        /// </summary>
        public bool ValidMoney(int nums)
        {
            return (Money >= nums);
        }

        /// <summary>
        /// AddMoney fills money store buildings in order under product ID 4 and returns the amount
        /// actually stored, which can be less than requested when the stores fill. Events fire only
        /// for a positive amount and report what was stored, not what was asked.
        /// </summary>
        public int AddMoney(int nums)
        {
            int add = 0;
            if (nums > 0 && MaxMoney > 0)
            {
                BuildingInst[] b_insts = FindBuildingInstsByProtoID(CommonManager.Instance.MoneyStoreProtoID);
                for (int idx = 0; idx < b_insts.Length; idx++)
                {
                    // Each building's AddStorage returns how much it took. A building that takes
                    // nothing is skipped without ending the loop, so a full first store does not
                    // block later ones.
                    int b_add = b_insts[idx].AddStorage(4, nums);
                    if (b_add > 0)
                    {
                        add += b_add;
                        nums -= b_add;

                        if (nums <= 0)
                        {
                            break;
                        }
                    }
                }

                //--------
                if (add > 0)
                {
                    if (TribeInfo.OnTribeMoneyAdd != null)
                    {
                        TribeInfo.OnTribeMoneyAdd(this.ID, add);
                    }

                    if (TribeInfo.OnTribeProductsAdd != null)
                    {
                        TribeInfo.OnTribeProductsAdd(this.ID, 4, add);
                    }

                    //-----------
                    if (OnTribeInstUpdate != null)
                    {
                        OnTribeInstUpdate(this);
                    }
                }
            }

            return add;
        }

        /// <summary>
        /// UseMoney pre-checks the store total, then drains stores in order, each by at most its
        /// current stock. For example, 150 against stores of 100 and 80 takes 100 and then 50.
        /// </summary>
        public bool UseMoney(int nums)
        {
            int old_num = nums;

            bool result = false;
            if (this.ValidMoney(nums))
            {
                BuildingInst[] b_insts = FindBuildingInstsByProtoID(CommonManager.Instance.MoneyStoreProtoID);
                for (int idx = 0; idx < b_insts.Length; idx++)
                {
                    BuildingInst b_inst = b_insts[idx];
                    if (b_inst.CurStorage > 0)
                    {
                        int dvalue = nums;
                        if (dvalue > b_inst.CurStorage)
                        {
                            dvalue = b_inst.CurStorage;
                        }

                        if (b_inst.UseStorage(4, dvalue))
                        {
                            nums -= dvalue;
                        }
                    }

                    if (nums <= 0)
                    {
                        break;
                    }
                }

                //-----------
                if (nums <= 0)
                {
                    // Success requires the whole amount to have been removed. The use events then
                    // report the requested amount old_num. Because of the pre-check, a failing
                    // per-building UseStorage is the only way to reach here with nums still above
                    // zero.
                    result = true;

                    //-----------
                    if (TribeInfo.OnTribeMoneyUse != null)
                    {
                        TribeInfo.OnTribeMoneyUse(this.ID, old_num);
                    }

                    if (TribeInfo.OnTribeProductsUse != null)
                    {
                        TribeInfo.OnTribeProductsUse(this.ID, 4, old_num);
                    }

                    //-----------
                    if (OnTribeInstUpdate != null)
                    {
                        OnTribeInstUpdate(this);
                    }
                }
            }

            return result;
        }

        //----------
        public int AddWoods(int nums)
        {
            int add = 0;
            // AddWoods mirrors AddMoney with product ID 5 and the woods store and woods events,
            // including the partial-add return value.
            if (nums > 0 && MaxWoods > 0)
            {
                BuildingInst[] b_insts = FindBuildingInstsByProtoID(CommonManager.Instance.WoodsStoreProtoID);
                for (int idx = 0; idx < b_insts.Length; idx++)
                {
                    int b_add = b_insts[idx].AddStorage(5, nums);
                    if (b_add > 0)
                    {
                        add += b_add;
                        nums -= b_add;

                        if (nums <= 0)
                        {
                            break;
                        }
                    }
                }

                //--------
                if (add > 0)
                {
                    if (TribeInfo.OnTribeWoodsAdd != null)
                    {
                        TribeInfo.OnTribeWoodsAdd(this.ID, add);
                    }

                    if (TribeInfo.OnTribeProductsAdd != null)
                    {
                        TribeInfo.OnTribeProductsAdd(this.ID, 5, add);
                    }

                    //-----------
                    if (OnTribeInstUpdate != null)
                    {
                        OnTribeInstUpdate(this);
                    }
                }
            }

            return add;
        }

        /// <summary>
        /// ValidWoods compares the woods store total against nums.
        /// </summary>
        public bool ValidWoods(int nums)
        {
            return (Woods >= nums);
        }

        /// <summary>
        /// UseWoods mirrors UseMoney for product ID 5 against the woods store buildings.
        /// </summary>
        public bool UseWoods(int nums)
        {
            int old_num = nums;

            bool result = false;
            if (this.ValidWoods(nums))
            {
                BuildingInst[] b_insts = FindBuildingInstsByProtoID(CommonManager.Instance.WoodsStoreProtoID);
                for (int idx = 0; idx < b_insts.Length; idx++)
                {
                    BuildingInst b_inst = b_insts[idx];
                    if (b_inst.CurStorage > 0)
                    {
                        int dvalue = nums;
                        if (dvalue > b_inst.CurStorage)
                        {
                            dvalue = b_inst.CurStorage;
                        }

                        if (b_inst.UseStorage(5, dvalue))
                        {
                            nums -= dvalue;
                        }
                    }

                    if (nums <= 0)
                    {
                        break;
                    }
                }

                //-----------
                if (nums <= 0)
                {
                    result = true;

                    //-----------
                    if (TribeInfo.OnTribeWoodsUse != null)
                    {
                        TribeInfo.OnTribeWoodsUse(this.ID, old_num);
                    }

                    if (TribeInfo.OnTribeProductsUse != null)
                    {
                        TribeInfo.OnTribeProductsUse(this.ID, 5, old_num);
                    }

                    //-----------
                    if (OnTribeInstUpdate != null)
                    {
                        OnTribeInstUpdate(this);
                    }
                }
            }

            return result;
        }


        //----------------------------------------
        public bool UseDiamond(int nums)
        {
            bool result = false;
            // The balance check and subtraction sit under one lock, so two concurrent UseDiamond
            // calls cannot both pass the check against the same Diamond value. Events are raised
            // after the lock is released.
            lock (m_lock_dimand_obj)
            {
                if (Diamond >= nums)
                {
                    System.Threading.Interlocked.Add(ref Diamond, -nums);
                    result = true;
                }
            }

            if (result)
            {

                //-----------
                if (TribeInfo.OnTribeDiamondUse != null)
                {
                    TribeInfo.OnTribeDiamondUse(this.ID, nums);
                }

                if (TribeInfo.OnTribeProductsUse != null)
                {
                    TribeInfo.OnTribeProductsUse(this.ID, 1, nums);
                }

                //-----------
                if (OnTribeInstUpdate != null)
                {
                    OnTribeInstUpdate(this);
                }
            }

            return result;
        }

        /// <summary>
        /// AddDiamond returns nums unchanged even when it is zero or negative. Such calls modify
        /// nothing and raise no events.
        /// </summary>
        public int AddDiamond(int nums)
        {
            int dadd = nums;
            if (nums > 0)
            {
                System.Threading.Interlocked.Add(ref Diamond, nums);

                //-----------
                if (TribeInfo.OnTribeDiamondAdd != null)
                {
                    TribeInfo.OnTribeDiamondAdd(this.ID, nums);
                }

                if (TribeInfo.OnTribeProductsAdd != null)
                {
                    TribeInfo.OnTribeProductsAdd(this.ID, 1, nums);
                }

                //-----------
                if (OnTribeInstUpdate != null)
                {
                    OnTribeInstUpdate(this);
                }
            }

            return dadd;
        }
        //----------
        public int AddExpByType(TribeExpEvent tevent, int count = 1)
        {
            // AddExpByType asks TribeInfo for the experience an event type is worth, scaled by
            // count, and grants it only when positive. It returns the looked-up amount either way.
            int add_exp = TribeInfo.Instance.GetTribeExpByEventType(tevent, count);
            if (add_exp > 0)
            {
                AddExp(add_exp);
            }

            return add_exp;
        }

        /// <summary>
        /// AddExp adds the experience, then spends it on as many grades as it covers. For example,
        /// Grade 1 with 0 Exp gains 250; if grade 2 needs 100 and grade 3 needs 120, Exp goes 250,
        /// 150, 30 and Grade ends at 3. Nonpositive nums returns false with no events.
        /// </summary>
        public bool AddExp(int nums)
        {
            bool result = false;
            if (nums > 0)
            {
                System.Threading.Interlocked.Add(ref Exp, nums);
                result = true;

                if (NextGradeExpData != null)  //是否升级
                {
                    int old_grade = Grade;

                    int ne = NextGradeExpData.NeedExp;
                    bool upgraded = false;
                    // The ne > 0 guard ends the loop when a grade row requires no experience. A
                    // missing next row, the top grade, sets ne to 0 and stops it too, leaving
                    // surplus Exp at the last grade.
                    while (ne > 0 && Exp >= ne)
                    {
                        System.Threading.Interlocked.Add(ref Exp, -ne);
                        System.Threading.Interlocked.Increment(ref Grade);
                        upgraded = true;

                        //----------
                        if (NextGradeExpData != null)
                        {
                            ne = NextGradeExpData.NeedExp;
                        }
                        else
                        {
                            ne = 0;
                        }
                    }

                    //-----------
                    if (upgraded)
                    {
                        if (OnTribeInstUpgrade != null)
                        {
                            OnTribeInstUpgrade(this, old_grade, Grade);
                        }
                    }
                }
                //-----------
                if (OnTribeInstAddExp != null)
                {
                    OnTribeInstAddExp(this, nums);
                }

                //-----------
                if (OnTribeInstUpdate != null)
                {
                    OnTribeInstUpdate(this);
                }
            }
            return result;
        }

        /// <summary>
        /// NextGradeExpData looks up the row for Grade + 1 on every read, so it reflects grade
        /// changes made inside AddExp's loop. It returns null at the highest grade in the table.
        /// </summary>
        public TribeGradeExpData NextGradeExpData
        {
            get
            {
                int ngrade = Grade + 1;
                if (LocalDataManager.Instance.DataBank.TribeGradeExpDB.ContainsKey(ngrade))
                {
                    return LocalDataManager.Instance.DataBank.TribeGradeExpDB[ngrade];
                }
                return null;
            }
        }

        /// <summary>
        /// AddStar accepts negative nums as a decrease and floors Star at 0. The event still
        /// reports the requested delta, so removing 10 from 4 leaves 0 but reports -10. A nums of 0
        /// returns true without events.
        /// </summary>
        public bool AddStar(int nums)
        {
            bool result = true;
            if (nums != 0)
            {
                System.Threading.Interlocked.Add(ref Star, nums);
                if (Star < 0)
                {
                    Star = 0;
                }

                if (OnTribeInstStarUpdated != null)
                {
                    OnTribeInstStarUpdated(this, nums);
                }

                //-----------
                if (OnTribeInstUpdate != null)
                {
                    OnTribeInstUpdate(this);
                }
            }

            return result;
        }

        /// <summary>
        /// UseStar fails when Star is below nums. A zero or negative nums passes the check, and the
        /// subtraction runs for it, but events fire only when nums is positive.
        /// </summary>
        public bool UseStar(int nums)
        {
            bool result = false;
            if (Star >= nums)
            {
                System.Threading.Interlocked.Add(ref Star, -nums);
                result = true;

                if (nums > 0)
                {
                    if (OnTribeInstStarUpdated != null)
                    {
                        OnTribeInstStarUpdated(this, -nums);
                    }

                    //-----------
                    if (OnTribeInstUpdate != null)
                    {
                        OnTribeInstUpdate(this);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// AddSoul always adds nums, including negative values, always returns true and always
        /// raises both events, even for 0.
        /// </summary>
        public bool AddSoul(int nums)
        {
            bool result = true;
            System.Threading.Interlocked.Add(ref Soul, nums);

            if (OnTribeInstSoulUpdated != null)
            {
                OnTribeInstSoulUpdated(this);
            }

            //-----------
            if (OnTribeInstUpdate != null)
            {
                OnTribeInstUpdate(this);
            }

            return result;
        }

        /// <summary>
        /// UseSoul returns true without changing anything when nums is zero or negative and Soul
        /// covers it. The subtraction and events happen only for a positive nums.
        /// </summary>
        public bool UseSoul(int nums)
        {
            bool result = false;
            if (Soul >= nums)
            {
                result = true;
                if (nums > 0)
                {
                    System.Threading.Interlocked.Add(ref Soul, -nums);

                    if (OnTribeInstSoulUpdated != null)
                    {
                        OnTribeInstSoulUpdated(this);
                    }

                    //-----------
                    if (OnTribeInstUpdate != null)
                    {
                        OnTribeInstUpdate(this);
                    }
                }
            }

            return result;
        }

        //----------------------------------------
        public bool ValidStorage(int product_id, int nums)
        {
            bool result = false;
            ProductData pd_data = LocalDataManager.Instance.DataBank.ProductDB[product_id];
            // Products 4 and 5 are checked against the money and woods stores, and 1, 6 and 8
            // against the Diamond, Soul and Star fields. Any other product is checked in the first
            // general store building only, and returns false when the tribe has no store.
            if (product_id == 4)
            {
                result = ValidMoney(nums);
            }
            else if (product_id == 5)
            {
                result = ValidWoods(nums);
            }
            else if (product_id == 1)
            {
                result = (Diamond >= nums);
            }
            else if (product_id == 6)
            {
                result = (Soul >= nums);
            }
            else if (product_id == 8)
            {
                result = (Star >= nums);
            }
            else
            {
                BuildingInst[] bi_list = FindBuildingInstsByProtoID(CommonManager.Instance.StoreProtoID);
                if (bi_list.Length > 0)
                {
                    result = bi_list[0].ValidStorage(product_id, nums);
                }
            }

            return result;
        }

        /// <summary>
        /// The dictionary overload of ValidStorage stops at the first product that fails. An empty
        /// dictionary is valid.
        /// </summary>
        public bool ValidStorage(Dictionary<int, int> products)
        {
            bool result = true;

            foreach (KeyValuePair<int, int> kvp in products)
            {
                if (!ValidStorage(kvp.Key, kvp.Value))
                {
                    result = false;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// The list overload validates each entry independently against current stock, and an empty
        /// list is valid.
        /// </summary>
        public bool ValidStorage(List<StorageInst> product_list)
        {
            bool result = true;

            for (int idx = 0; idx < product_list.Count; idx++)
            {
                if (!ValidStorage(product_list[idx].ProductID, product_list[idx].Count))
                {
                    result = false;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// UseStorage routes by product ID like ValidStorage. Only the general-store branch raises
        /// OnTribeProductsUse here, since UseMoney, UseWoods and UseDiamond raise their own.
        /// </summary>
        public bool UseStorage(int product_id, int nums)
        {
            bool result = false;
            ProductData pd_data = LocalDataManager.Instance.DataBank.ProductDB[product_id];
            if (product_id == 4)
            {
                result = UseMoney(nums);
            }
            else if (product_id == 5)
            {
                result = UseWoods(nums);
            }
            else if (product_id == 1)
            {
                result = UseDiamond(nums);
            }
            else if (product_id == 6)
            {
                result = UseSoul(nums);
            }
            else if (product_id == 8)
            {
                result = UseStar(nums);
            }
            else
            {
                // Only the first general store building is consulted, so goods held in other store
                // buildings cannot be spent through this path.
                BuildingInst[] bi_list = FindBuildingInstsByProtoID(CommonManager.Instance.StoreProtoID);
                if (bi_list.Length > 0)
                {
                    result = bi_list[0].UseStorage(product_id, nums);
                }

                if (result)
                {
                    if (TribeInfo.OnTribeProductsUse != null)
                    {
                        TribeInfo.OnTribeProductsUse(this.ID, product_id, nums);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The list overload of UseStorage validates the whole list first and spends nothing if any
        /// entry is short. After that, each entry is spent and the individual results are not
        /// rechecked.
        /// </summary>
        public bool UseStorage(List<StorageInst> product_list)
        {
            bool result = ValidStorage(product_list);
            if (result)
            {
                for (int idx = 0; idx < product_list.Count; idx++)
                {
                    UseStorage(product_list[idx].ProductID, product_list[idx].Count);
                }
            }

            return result;
        }

        /// <summary>
        /// The dictionary overload follows the same validate-then-spend order as the list overload.
        /// </summary>
        public bool UseStorage(Dictionary<int, int> products)
        {
            bool result = ValidStorage(products);
            if (result)
            {
                foreach (KeyValuePair<int, int> kvp in products)
                {
                    UseStorage(kvp.Key, kvp.Value);
                }
            }

            return result;
        }

        /// <summary>
        /// The list overload of AddStorage skips null entries and nonpositive IDs or counts. It
        /// returns one entry per processed item holding the amount actually stored, which may be
        /// below the request or 0 when storage is full.
        /// </summary>
        public StorageInst[] AddStorage(List<StorageInst> storage_list)
        {
            List<StorageInst> added_list = new List<StorageInst>();
            for (int idx = 0; idx < storage_list.Count; idx++)
            {
                StorageInst si = storage_list[idx];
                if (si != null && si.ProductID > 0 && si.Count > 0)
                {
                    int add = AddStorage(si.ProductID, si.Count);
                    added_list.Add(new StorageInst(si.ProductID, add));
                }
            }

            return added_list.ToArray();
        }

        /// <summary>
        /// The dictionary overload of AddStorage returns the amount actually added per processed
        /// product and omits skipped keys.
        /// </summary>
        public Dictionary<int, int> AddStorage(Dictionary<int, int> products)
        {
            Dictionary<int, int> added_list = new Dictionary<int, int>();

            foreach (KeyValuePair<int, int> kvp in products)
            {
                if (kvp.Key > 0 && kvp.Value > 0)
                {
                    int add = AddStorage(kvp.Key, kvp.Value);
                    added_list.Add(kvp.Key, add);
                }
            }

            return added_list;
        }

        /// <summary>
        /// AddStorage routes product IDs as follows: 4 money, 5 woods, 1 diamond, 7 tribe
        /// experience, 18 master avatar experience, 6 soul, 8 star, 10 friendship. Anything else
        /// goes to the first store building. The ProductDB row is read first, so an ID missing from
        /// that table fails before any routing.
        /// </summary>
        public int AddStorage(int product_id, int nums)
        {
            int result = 0;
            ProductData pd_data = LocalDataManager.Instance.DataBank.ProductDB[product_id];
            if (product_id == 4)
            {
                result = AddMoney(nums);
            }
            else if (product_id == 5)
            {
                result = AddWoods(nums);
            }
            else if (product_id == 1)
            {
                result = AddDiamond(nums);
            }
            else if (product_id == 7)
            {
                // For the counter-style products, the full nums is reported as added whenever the
                // underlying add returns true. Nothing is capped, unlike the building-backed
                // resources.
                if (AddExp(nums))
                {
                    result = nums;
                }
            }
            else if (product_id == 18)
            {
                // Product 18 needs a master avatar. Reading MasterAvatarInst may generate one on
                // the server, and without one the result stays 0.
                if (MasterAvatarInst != null && MasterAvatarInst.AddExp(nums))
                {
                    result = nums;
                }
            }
            else if (product_id == 6)
            {
                if (AddSoul(nums))
                {
                    result = nums;
                }
            }
            else if (product_id == 8)
            {
                if (AddStar(nums))
                {
                    result = nums;
                }
            }
            else if (product_id == 10)
            {
                if (AddFriendship(nums))
                {
                    result = nums;
                }
            }
            else
            {
                // Products of type Makeup never enter storage and always report 0 added. Other
                // goods report what the first store building accepted, and 0 when there is none.
                if (pd_data.MyType != ProductType.Makeup)
                {
                    BuildingInst[] bi_list = FindBuildingInstsByProtoID(CommonManager.Instance.StoreProtoID);
                    if (bi_list.Length > 0)
                    {
                        result = bi_list[0].AddStorage(product_id, nums);
                    }

                    if (result > 0)
                    {
                        if (TribeInfo.OnTribeProductsAdd != null)
                        {
                            TribeInfo.OnTribeProductsAdd(this.ID, product_id, result);
                        }
                    }
                }
            }

            return result;
        }

        //----------
        public bool ReduceWoodsAndMoney(List<StorageInst> storage_list)
        {
            // ReduceWoodsAndMoney spends only the money and woods entries (IDs 4 and 5) of the
            // list, ignores every other product, and returns true regardless of whether the spends
            // succeeded.
            bool result = true;

            for (int idx = 0; idx < storage_list.Count; idx++)
            {
                StorageInst si = storage_list[idx];
                if (si.ProductID == 4 || si.ProductID == 5)
                {
                    UseStorage(si.ProductID, si.Count);
                }
            }

            return result;
        }

        //--------
        public bool UseStorageWithDiamond(Dictionary<int, int> products)
        {
            bool result = false;
            // The lock covers measuring the shortfall, paying diamonds and spending stock, so
            // Diamond cannot change between the check and the payment within UseDiamond's own
            // locking.
            lock (m_lock_dimand_obj)
            {
                Dictionary<int, int> diff_list = ShortOfStorage(products);

                int need_diamonds = 0;
                foreach (KeyValuePair<int, int> kvp in diff_list)
                {
                    if (LocalDataManager.Instance.DataBank.ProductDB.ContainsKey(kvp.Key))
                    {
                        ProductData pd_data = LocalDataManager.Instance.DataBank.ProductDB[kvp.Key];
                        // Each short unit is priced at its product's Money value, converted to
                        // diamonds. For example, 40 wood short at Money 3 converts 120 money into
                        // diamonds. Shortages of products missing from ProductDB cost nothing.
                        need_diamonds += CommonManager.Instance.ConvertMoneyToDiamond(pd_data.Money * kvp.Value);
                    }
                }

                // If the diamonds cannot be paid, nothing is spent and false is returned. With no
                // shortage the cost is 0, and UseDiamond(0) succeeds whenever Diamond is not
                // negative, so the request is simply spent from stock.
                if (UseDiamond(need_diamonds))
                {
                    Dictionary<int, int> left_list = new Dictionary<int, int>();
                    foreach (KeyValuePair<int, int> kvp in products)
                    {
                        if (kvp.Key > 0 && kvp.Value > 0)
                        {
                            int idx = kvp.Key;
                            // The diamonds cover the missing part, so only the held part is spent.
                            // For example, a request of 100 wood with 60 in stock pays for 40 and
                            // spends 60, which leaves the validate step in UseStorage able to
                            // pass.
                            if (diff_list.ContainsKey(idx))  //存在的部分可以减除
                            {
                                left_list.Add(idx, products[idx] - diff_list[idx]);
                            }
                            else
                            {
                                left_list.Add(idx, products[idx]);
                            }
                        }
                    }

                    // UseStorage's result is not checked. result becomes true as soon as the
                    // diamonds are paid.
                    UseStorage(left_list);

                    result = true;
                }
            }

            return result;
        }

        //----------
        public int ShortOfStorage(int product_id, int nums)
        {
            // ShortOfStorage returns how many units are missing, never below 0: requested minus
            // held, clamped at 0. For example, a request of 50 with 80 held gives 0, and with 30
            // held gives 20. Product 7 compares against Exp and 10 against Friendship.
            int result = nums;
            ProductData pd_data = LocalDataManager.Instance.DataBank.ProductDB[product_id];
            if (product_id == 4)
            {
                result = nums - Money;
            }
            else if (product_id == 5)
            {
                result = nums - Woods;
            }
            else if (product_id == 1)
            {
                result = nums - Diamond;
            }
            else if (product_id == 7)
            {
                result = nums - Exp;
            }
            else if (product_id == 6)
            {
                result = nums - Soul;
            }
            else if (product_id == 8)
            {
                result = nums - Star;
            }
            else if (product_id == 10)
            {
                result = nums - Friendship;
            }
            else
            {
                // For general goods, result stays at the full request when there is no store
                // building, or when the first store has no entry for the product. Unheld goods
                // count as entirely missing.
                BuildingInst[] bi_list = FindBuildingInstsByProtoID(CommonManager.Instance.StoreProtoID);
                if (bi_list.Length > 0)
                {
                    List<StorageInst> p_list = bi_list[0].Products;
                    result = nums;

                    for (int idx = 0; idx < p_list.Count; idx++)
                    {
                        StorageInst pd_inst = p_list[idx];
                        if (pd_inst.ProductID == product_id)
                        {
                            result = nums - pd_inst.Count;
                            break;
                        }
                    }
                }
            }

            if (result < 0)
            {
                result = 0;
            }

            return result;
        }

        /// <summary>
        /// The dictionary overload of ShortOfStorage lists only products that are actually short,
        /// with their missing counts. Nonpositive keys or amounts are skipped, so an empty result
        /// means everything is covered.
        /// </summary>
        public Dictionary<int, int> ShortOfStorage(Dictionary<int, int> products)
        {
            Dictionary<int, int> short_list = new Dictionary<int, int>();

            foreach (KeyValuePair<int, int> kvp in products)
            {
                if (kvp.Key > 0 && kvp.Value > 0)
                {
                    int add = ShortOfStorage(kvp.Key, kvp.Value);
                    if (add > 0)
                    {
                        short_list.Add(kvp.Key, add);
                    }
                }
            }

            return short_list;
        }

        /// <summary>
        /// GetRemainProductStorage returns the current holding of one product, using the same
        /// routing as ShortOfStorage. Unheld general goods, or a tribe with no store, give 0.
        /// </summary>
        public int GetRemainProductStorage(int product_id)
        {
            int result = 0;
            ProductData pd_data = LocalDataManager.Instance.DataBank.ProductDB[product_id];
            if (product_id == 4)
            {
                result = Money;
            }
            else if (product_id == 5)
            {
                result = Woods;
            }
            else if (product_id == 1)
            {
                result = Diamond;
            }
            else if (product_id == 7)
            {
                result = Exp;
            }
            else if (product_id == 6)
            {
                result = Soul;
            }
            else if (product_id == 8)
            {
                result = Star;
            }
            else if (product_id == 10)
            {
                result = Friendship;
            }
            else
            {
                BuildingInst[] bi_list = FindBuildingInstsByProtoID(CommonManager.Instance.StoreProtoID);
                if (bi_list.Length > 0)
                {
                    for (int idx1 = 0; idx1 < bi_list[0].Products.Count; idx1++)
                    {
                        StorageInst pd_inst = bi_list[0].Products[idx1];
                        if (pd_inst.ProductID == product_id)
                        {
                            result = pd_inst.Count;
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The list overload of GetRemainProductStorage omits products held at 0. A product ID
        /// repeated in the list makes Dictionary.Add throw on its second occurrence if the product
        /// is held.
        /// </summary>
        public Dictionary<int, int> GetRemainProductStorage(List<int> product_list)
        {
            Dictionary<int, int> add_list = new Dictionary<int, int>();

            for (int idx = 0; idx < product_list.Count; idx++)
            {
                int lv = product_list[idx];

                int add = GetRemainProductStorage(lv);
                if (add > 0)
                {
                    add_list.Add(lv, add);
                }
            }

            return add_list;
        }

        //----------
        public BuildingInst[] GetSquareBuildings()
        {
            // GetSquareBuildings returns all buildings with the square prototype, possibly an
            // empty array.
            return FindBuildingInstsByProtoID(CommonManager.Instance.SquareProtoID);
        }

        /// <summary>
        /// Warrior buildings store troops keyed by avatar instance ID in ProductID, so each entry
        /// is weighted by that avatar's table Space. For example, 3 units of Space 2 plus 5 units
        /// of Space 1 occupy 11. Entries whose avatar no longer exists are not counted.
        /// </summary>
        public int GetTotalWarriorCount()
        {
            int warrior_total = 0;
            BuildingInst[] ws = FindBuildingInstsByProtoID(CommonManager.Instance.WarriorProtoID);
            for (int idx = 0; idx < ws.Length; idx++)
            {
                BuildingInst w_inst = ws[idx];
                for (int jdx = 0; jdx < w_inst.Products.Count; jdx++)
                {
                    StorageInst ps_inst = w_inst.Products[jdx];
                    if (ps_inst.Count > 0)
                    {
                        int a_inst_id = ps_inst.ProductID;
                        AvatarInst a_inst = AvatarInfo.Instance.GetAvatarInst(a_inst_id);
                        if (a_inst != null)
                        {
                            AvatarData a_data = LocalDataManager.Instance.DataBank.AvatarDB[a_inst.ProtoID];
                            warrior_total += (a_data.Space * ps_inst.Count);
                        }
                    }
                }
            }

            return warrior_total;
        }

        /// <summary>
        /// Warrior capacity is the sum of MaxStorage over warrior buildings, in the same space
        /// units that GetTotalWarriorCount and AddWarriorStorage use.
        /// </summary>
        public int GetMaxWarriorCount()
        {
            int max_count = 0;
            BuildingInst[] ws = FindBuildingInstsByProtoID(CommonManager.Instance.WarriorProtoID);
            for (int idx = 0; idx < ws.Length; idx++)
            {
                BuildingInst w_inst = ws[idx];
                max_count += w_inst.MaxStorage;
            }

            return max_count;
        }

        /// <summary>
        /// GetWarriorCountByInst returns raw unit counts, not space, for one avatar instance. It
        /// takes at most one matching entry per building.
        /// </summary>
        public int GetWarriorCountByInst(int inst_id)
        {
            int count = 0;
            BuildingInst[] ws = FindBuildingInstsByProtoID(CommonManager.Instance.WarriorProtoID);
            for (int idx = 0; idx < ws.Length; idx++)
            {
                BuildingInst w_inst = ws[idx];
                for (int jdx = 0; jdx < w_inst.Products.Count; jdx++)
                {
                    StorageInst ps_inst = w_inst.Products[jdx];
                    if (ps_inst.ProductID == inst_id)
                    {
                        count += ps_inst.Count;
                        break;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// ChangeName requires a name of at least two characters that differs from the current one.
        /// Failing names leave everything unchanged and raise no events.
        /// </summary>
        public bool ChangeName(string name)
        {
            bool result = false;
            if (!string.IsNullOrEmpty(name) && name.Length >= 2 && this.Name != name)
            {
                Name = name;

                //-----------
                if (OnTribeNameChange != null)
                {
                    OnTribeNameChange(this);
                }

                //-----------
                if (OnTribeInstUpdate != null)
                {
                    OnTribeInstUpdate(this);
                }

                result = true;
            }

            return result;
        }

        /// <summary>
        /// GetMissionInstByID does not stop at the first match, so with duplicate IDs the last
        /// matching mission in MissionInstList is returned.
        /// </summary>
        public MissionInst GetMissionInstByID(int id)
        {
            MissionInst result = null;
            for (int i = 0; i < MissionInstList.Count; i++)
            {
                if (MissionInstList[i].ID == id)
                {
                    result = MissionInstList[i];
                }
            }

            return result;
        }

        //----------
        public void AddHorse(int horse_id)
        {
            // AddHorse copies HorseIDs into a list and writes back a new array only when the horse
            // is new. Adding an owned horse changes nothing and raises no event.
            List<int> horses = new List<int>();
            if (HorseIDs != null)
            {
                horses = new List<int>(HorseIDs);
            }

            if (!horses.Contains(horse_id))
            {
                horses.Add(horse_id);
                HorseIDs = horses.ToArray();

                //-----------
                if (OnTribeInstUpdate != null)
                {
                    OnTribeInstUpdate(this);
                }
            }
        }

        /// <summary>
        /// ExistsHorse returns false when HorseIDs is null.
        /// </summary>
        public bool ExistsHorse(int horse_id)
        {
            bool result = false;
            if (HorseIDs != null)
            {
                List<int> horses = new List<int>(HorseIDs);
                if (horses.Contains(horse_id))
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// A horse can be bought only if it is not owned and exists in ProductDB. When use_res is
        /// true, its ProduceResources are charged through the validate-then-spend UseStorage
        /// overload, and a failed charge leaves the horse unowned.
        /// </summary>
        public bool BuyHorse(int horse_id, bool use_res)
        {
            bool result = false;

            if (!ExistsHorse(horse_id) && LocalDataManager.Instance.DataBank.ProductDB.ContainsKey(horse_id))
            {
                ProductData tp_data = LocalDataManager.Instance.DataBank.ProductDB[horse_id];
                if (!use_res || UseStorage(tp_data.ProduceResources))
                {
                    AddHorse(horse_id);
                    result = true;
                }
            }

            //-----------
            return result;
        }

        //----------------------------------------
        public AvatarInst GetPoweredAvatarInst()
        {
            // A Warrior-type master powers the shield directly. Otherwise the first boss idol
            // building with a bound fighter supplies the avatar, and null means nothing powers the
            // shield.
            AvatarInst result = null;
            if (MasterAvatarInst != null && MasterAvatarInst.MyType == AvatarType.Warrior)
            {
                result = MasterAvatarInst;
            }
            else
            {
                BuildingInst[] b_list = FindBuildingInstsByProtoID(CommonManager.Instance.BossIdolProtoID);
                if (b_list != null && b_list.Length > 0)
                {
                    for (int idx = 0; idx < b_list.Length; idx++)
                    {
                        int inst_id = b_list[idx].BindFighterInstID;
                        if (inst_id > 0)
                        {
                            result = AvatarInfo.Instance.GetAvatarInst(inst_id);
                            break;
                        }
                    }
                }
            }

            return result;
        }

        public float GetRemainPowerTime()
        {
            float goon_seconds = (float)CommonManager.Instance.CompareDateTime(LastUpdatePowerTime).TotalSeconds;
            // The remaining recovery time is the time a full recovery takes, scaled by the missing
            // fraction, minus the time elapsed since the last update, floored at 0. For example,
            // 3600 s total at Power 40 of 100 gives 2160, and 600 s elapsed leaves 1560.
            float total_power_time = GetTotalPowerTime() * (1.0f - ((float)Power / (float)CommonManager.Instance.MaxTribePower)) - goon_seconds;
            if (total_power_time <= 0.0f)
            {
                total_power_time = 0.0f;
            }

            return total_power_time;
        }

        /// <summary>
        /// GetTotalPowerTime uses the powering avatar's CurFoodRecover as the full recovery time,
        /// falling back to DefaultPowerTime when no avatar powers the shield.
        /// </summary>
        public float GetTotalPowerTime()
        {
            float total_power_time = CommonManager.Instance.DefaultPowerTime;

            if (MasterAvatarInst != null && MasterAvatarInst.MyType == AvatarType.Warrior)
            {
                total_power_time = MasterAvatarInst.CurFoodRecover;
            }
            else
            {
                AvatarInst p_inst = GetPoweredAvatarInst();
                if (p_inst != null)
                {
                    total_power_time = p_inst.CurFoodRecover;
                }
            }

            return total_power_time;
        }

        /// <summary>
        /// GetPlusPowerByTime has no default-time fallback, so a tribe with no powering avatar, or
        /// a recovery time of 0 or less, regains nothing by time.
        /// </summary>
        public int GetPlusPowerByTime()
        {
            float pp_floatval = 0.0f;
            float power_time = 0.0f;

            AvatarInst n_inst = GetPoweredAvatarInst();
            if (n_inst != null)
            {
                power_time = n_inst.CurFoodRecover;  //恢复的时间
            }

            //----------
            if (power_time > 0.0f)
            {
                float pass_seconds = (float)CommonManager.Instance.CompareDateTime(LastUpdatePowerTime).TotalSeconds;
                // Power regained is proportional to elapsed time, capped at full and floored to
                // whole points. For example, MaxTribePower 100, recovery 3600 s and 900 s elapsed
                // give 25.
                pp_floatval = CommonManager.Instance.MaxTribePower * pass_seconds / power_time;
                if (pp_floatval > CommonManager.Instance.MaxTribePower)
                {
                    pp_floatval = CommonManager.Instance.MaxTribePower;
                }
            }

            return (int)Math.Floor(pp_floatval);
        }

        /// <summary>
        /// RereshPowerByTime is a no-op at full power. It returns the current Power whether or not
        /// anything was added.
        /// </summary>
        public int RereshPowerByTime()
        {
            if (Power < CommonManager.Instance.MaxTribePower)
            {
                int ipp = GetPlusPowerByTime();
                if (ipp > 0)
                {
                    Power += ipp;
                    if (Power > CommonManager.Instance.MaxTribePower)
                    {
                        Power = CommonManager.Instance.MaxTribePower;
                    }
                    // The timestamp moves only when at least one whole point was gained. Short
                    // gaps that floor to 0 keep accumulating instead of being lost, but the
                    // fractional remainder of a successful gain is dropped.
                    LastUpdatePowerTimeOA = CommonManager.Instance.CurDateTimeOA;

                    //-----------
                    if (OnTribeInstPowerUpdated != null)
                    {
                        OnTribeInstPowerUpdated(this, ipp);
                    }

                    //-----------
                    if (OnTribeInstUpdate != null)
                    {
                        OnTribeInstUpdate(this);
                    }
                }
            }

            return Power;
        }

        /// <summary>
        /// RefreshChildTribePowerTime restarts the time-based recovery clock of every child below
        /// full power without changing their Power. The update event is raised for each such child,
        /// and true is returned if any child was touched.
        /// </summary>
        public bool RefreshChildTribePowerTime()
        {
            bool result = false;
            for (int idx = 0; idx < ChildTribeInstList.Count; idx++)
            {
                TribeInst child_inst = ChildTribeInstList[idx];
                if (child_inst.Power < CommonManager.Instance.MaxTribePower)
                {
                    child_inst.LastUpdatePowerTimeOA = CommonManager.Instance.CurDateTimeOA;

                    //-----------
                    if (OnTribeInstUpdate != null)
                    {
                        OnTribeInstUpdate(child_inst);
                    }

                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// GetPowerRecoverResources prices refilling as the powering avatar's ResourceID1 product,
        /// in an amount equal to MaxFood times the missing fraction, rounded up. For example,
        /// MaxFood 50 at Power 40 of 100 costs 30. It returns null at full power or with no
        /// powering avatar.
        /// </summary>
        public StorageInst GetPowerRecoverResources()
        {
            StorageInst result = null;

            if (Power < CommonManager.Instance.MaxTribePower)
            {
                AvatarInst n_inst = GetPoweredAvatarInst();
                if (n_inst != null)
                {
                    ProductData res2_pd = LocalDataManager.Instance.DataBank.ProductDB[n_inst.ProtoID];
                    ProductData res1_pd = LocalDataManager.Instance.DataBank.ProductDB[res2_pd.ResourceID1];

                    result = new StorageInst();
                    result.ProductID = res2_pd.ResourceID1;
                    // When rounding up, any missing power at all costs at least one unit, as long
                    // as MaxFood is positive.
                    result.Count = (int)Math.Ceiling(n_inst.MaxFood * (1.0f - ((float)Power / (float)CommonManager.Instance.MaxTribePower)));
                }
            }

            return result;
        }

        /// <summary>
        /// AddPower always refills to full power rather than by nums. It needs a recovery price
        /// from GetPowerRecoverResources, so with no powering avatar nothing happens even when
        /// use_res is false.
        /// </summary>
        public int AddPower(int nums, bool use_res, bool only_diamond)
        {
            if (Power < CommonManager.Instance.MaxTribePower)
            {
                bool consumed = false;

                StorageInst rsi = GetPowerRecoverResources();
                if (rsi != null)
                {
                    if (only_diamond)
                    {
                        int diamonds = CommonManager.Instance.ConvertMoneyToDiamond(rsi.MyData.Money * rsi.Count);
                        // The diamond payment is tried on the parent tribe first. Only if there is
                        // no parent, or the parent cannot pay, is this tribe charged.
                        if ((ParentTribeInst != null && ParentTribeInst.UseDiamond(diamonds)) || UseDiamond(diamonds))
                        {
                            consumed = true;
                        }
                    }
                    else
                    {
                        // With use_res false the refill is free. Otherwise the parent is charged
                        // first, then this tribe, and both failing leaves Power unchanged.
                        if (!use_res || (ParentTribeInst != null && ParentTribeInst.UseStorage(rsi.ProductID, rsi.Count)) || UseStorage(rsi.ProductID, rsi.Count))
                        {
                            consumed = true;
                        }
                    }
                }

                if (consumed)
                {
                    // ipp is the exact gap to full, so the clamp that follows never triggers here.
                    // The power event reports that gap.
                    int ipp = CommonManager.Instance.MaxTribePower - Power;
                    Power += ipp;
                    if (Power > CommonManager.Instance.MaxTribePower)
                    {
                        Power = CommonManager.Instance.MaxTribePower;
                    }

                    LastUpdatePowerTimeOA = CommonManager.Instance.CurDateTimeOA;

                    //-----------
                    if (OnTribeInstPowerUpdated != null)
                    {
                        OnTribeInstPowerUpdated(this, ipp);
                    }

                    //-----------
                    if (OnTribeInstUpdate != null)
                    {
                        OnTribeInstUpdate(this);
                    }
                }
            }

            return Power;
        }

        /// <summary>
        /// Each battle costs one PerTribePower step. A top-level tribe (ParentID 0) loses its whole
        /// shield at once. Power is floored at 0, and the event reports the full cost even when
        /// less remained.
        /// </summary>
        public bool UserPowerByBattleAvatar(int nums)
        {
            bool result = false;
            if (Power > 0)
            {
                int dpower = CommonManager.Instance.PerTribePower;
                // At Power 0 the method returns false and nothing changes, so a depleted shield is
                // not charged again.
                if (ParentID == 0)
                {
                    dpower = CommonManager.Instance.MaxTribePower;
                }

                Power -= dpower;
                if (Power < 0)
                {
                    Power = 0;
                }
                LastUpdatePowerTimeOA = CommonManager.Instance.CurDateTimeOA;

                result = true;
                //-----------
                if (OnTribeInstPowerUpdated != null)
                {
                    OnTribeInstPowerUpdated(this, -dpower);
                }

                //-----------
                if (OnTribeInstUpdate != null)
                {
                    OnTribeInstUpdate(this);
                }
            }

            return result;
        }

        //----------------------------------------
        public BuildingInst CreateNewBuilding(int building_id, int position, BuildingInstState state, bool use_res)
        {
            BuildingInst b_inst = null;

            return b_inst;
        }

        //----------------------------------------
        public int GetNewCombatCount(bool is_defence)
        {
            // The defence log is used when is_defence is true and the tribe's own combats
            // otherwise. Only Island, PK and Task combats are considered, and the method returns
            // how many of them have LastCheckTime later than now.
            List<CombatInst> new_list = this.DefenseCombatInstList;
            if (!is_defence)
            {
                new_list = this.CombatInstList;
            }

            int total_count = 0;
            int remind_count = 0;
            for (int idx = new_list.Count - 1; idx >= 0; idx--)
            {
                CombatInst c_inst = new_list[idx];
                if (c_inst.MyType == CombatType.Island || c_inst.MyType == CombatType.PK || c_inst.MyType == CombatType.Task)
                {
                    //-----------
                    if (c_inst.LastCheckTime > CommonManager.Instance.CurDateTime)
                    {
                        remind_count += 1;
                    }

                    total_count += 1;
                }
            }

            return remind_count;
        }

        //----------------------------------------
        public bool CanGetRankReward()
        {
            // A rank reward needs a positive LastRank, and either no earlier claim or an earlier
            // claim on a different day of the year than today.
            return (LastRank > 0 && (LastGetRankRewardTimeOA <= 0.0 || LastGetRankRewardTime.DayOfYear != CommonManager.Instance.CurDateTime.DayOfYear));
        }

        /// <summary>
        /// GetRankReward grants only the single reward at index idx from the rank's reward list,
        /// then marks today as claimed. An out-of-range idx returns an empty list and records no
        /// claim, so the day's claim is still available.
        /// </summary>
        public List<StorageInst> GetRankReward(int idx)
        {
            List<StorageInst> result = new List<StorageInst>();

            if (CanGetRankReward())
            {
                List<StorageInst> sil = LocalDataManager.Instance.DataBank.GetRewardsByRank(LastRank);
                if (sil.Count > idx)
                {
                    StorageInst si = sil[idx];
                    result.Add(si);

                    AddStorage(result);
                    LastGetRankRewardTimeOA = CommonManager.Instance.CurDateTimeOA;

                    if (OnTribeInstUpdate != null)
                    {
                        OnTribeInstUpdate(this);
                    }
                }
            }

            return result;
        }

        //----------------------------------------
        public int CurMainMissionCount  //[客户端]当前主任务数量=====================
        {
            // CurMainMissionCount counts Main-type missions in the client-side CurMissionInstList,
            // not in MissionInstList.
            get
            {
                int count = 0;
                for (int idx = 0; idx < this.CurMissionInstList.Count; idx++)
                {
                    if (this.CurMissionInstList[idx].MyData.MyType == MissionType.Main)  // Main
                    {
                        count += 1;
                    }
                }

                return count;
            }
        }

        //[根据主任务自动刷新]=====================
        public int LastMissionProtoID
        {
            // LastMissionProtoID holds the next index into the MissionList table, not a mission
            // ID. RefreshCurrentMissionInstList advances it past every mission it generates, so
            // each table row is generated at most once in sequence.
            set { m_last_mission_proto_id = value; }
            get { return m_last_mission_proto_id; }
        }
        //[根据主任务自动刷新]=====================
        public List<MissionInst> RefreshCurrentMissionInstList()
        {
            List<MissionInst> result = new List<MissionInst>();

            //-----------
            if (CurMainMissionCount < 5)
            {
                // Generation resumes at the saved index and stops only at the end of MissionList,
                // or after a Main mission once CurMainMissionCount reaches 5. Non-main missions
                // never stop the walk, and the method does nothing while five or more main
                // missions are current.
                for (int idx = LastMissionProtoID; idx < LocalDataManager.Instance.DataBank.MissionList.Count; idx++)
                {
                    MissionData m_data = LocalDataManager.Instance.DataBank.MissionList[idx];
                    MissionInst m_inst = MissionInfo.Instance.GenerateMissionInst(this.TribeInstID, m_data.ID);
                    result.Add(m_inst);
                    LastMissionProtoID = idx + 1;

                    //-----------
                    if (m_data.MyType == MissionType.Main)
                    {
                        if (CurMainMissionCount >= 5)
                        {
                            break;
                        }
                    }
                }
            }

            return result;
        }
    }
}
