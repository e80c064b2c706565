/*
 * Represents one combat record between the owning tribe and a target, and settles its outcome.
 * While the record is open (IsFinished false), UpdateAvatarInsts can store the avatar lineup.
 * FinishCombat then closes the record once, branching on the combat type to grant rewards, adjust
 * the defending tribe and record both sides' rewards through SaveRewards. Rewards and avatars are
 * kept as parallel int arrays of IDs and amounts, and the Get methods rebuild objects from those
 * pairs. Most state changes raise the static OnCombatInstUpdate event so listeners can refresh the
 * record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CroodsLibs {
    public class CombatInst : BaseInst {
        public delegate void DgtOnCombatInstUpdate(CombatInst inst);
        /// <summary>
        /// Static, so one subscriber list serves every combat record; it is raised by FinishCombat,
        /// DoCheckInfo, a defence payout, SaveRewards and AddRewards.
        /// </summary>
        public static CombatInst.DgtOnCombatInstUpdate OnCombatInstUpdate;

        public int TargetTribeInstID;
        public List<ActionInst> ActionInstList = new List<ActionInst>();
        public List<int> ActionInstIDList = new List<int>();
        /// <summary>
        /// Stored as an OLE Automation date number and exposed as a DateTime through StartTime;
        /// LastCheckTimeOA works the same way.
        /// </summary>
        public double StartTimeOA;
        public float TotalTime;
        public bool AttackWin;
        public int FinishStars;
        public string MyTribeName = string.Empty;
        public string TargetTribeName = string.Empty;
        public int CombatTypeValue;
        public bool Rewarded;
        public int[] AttackRewardIDs = null;
        public int[] AttackRewardNums = null;
        public int[] TargetRewardIDs = null;
        public int[] TargetRewardNums = null;
        /// <summary>
        /// Its meaning depends on the combat type: FinishCombat uses it as a task ID key for Task,
        /// a box instance to remove for Pirate, an island instance ID for Island, and a task proto
        /// ID for PK.
        /// </summary>
        public int BoxInstID;
        public int[] AvatarInstIDs = null;
        public int[] AvatarInstGrades = null;
        public int[] AvatarInstNums = null;
        /// <summary>
        /// Set to 2 by FinishCombat when a player-owned defender holds off an Island or PK attack
        /// at zero stars, and paid out once by GetDefenceRewards.
        /// </summary>
        public int DefenceDiamonds = 0;
        public double LastCheckTimeOA;
        public bool IsFake;

        /// <summary>
        /// Starts true, so FinishCombat and UpdateAvatarInsts do nothing until IsFinished is set to
        /// false.
        /// </summary>
        protected bool m_is_finished = true;

        /// <summary>
        /// Pairs IDs with amounts by index and drops entries past the end of the shorter array, so
        /// 3 IDs with 2 amounts give 2 rewards; a null array gives an empty list.
        /// </summary>
        public List<StorageInst> GetAttackRewards() {
            List<StorageInst> rewards = new List<StorageInst>();
            if (rewards.Count == 0 && this.AttackRewardIDs != null && this.AttackRewardNums != null) {
                for (int i=0; i<this.AttackRewardIDs.Length; i++) {
                    if (AttackRewardNums.Length > i) {
                        StorageInst inst = new StorageInst();
                        inst.ProductID = AttackRewardIDs[i];
                        inst.Count = AttackRewardNums[i];
                        rewards.Add(inst);
                    }
                }
            }
            return rewards;
        }

        public List<StorageInst> GetTargetRewards() {
            List<StorageInst> rewards = new List<StorageInst>();
            if (rewards.Count == 0 && this.TargetRewardIDs != null && this.TargetRewardNums != null) {
                for (int i = 0; i < this.TargetRewardIDs.Length; i++) {
                    if (TargetRewardNums.Length > i) {
                        StorageInst inst = new StorageInst();
                        inst.ProductID = TargetRewardIDs[i];
                        inst.Count = TargetRewardNums[i];
                        rewards.Add(inst);
                    }
                }
            }
            return rewards;
        }

        /// <summary>
        /// A missing amount defaults to 0 and a missing grade to 1, so 2 IDs with a single grade
        /// make the second avatar grade 1. Entries where GenerateAvatarInst returns null are
        /// skipped, so the result can be shorter than AvatarInstIDs.
        /// </summary>
        public AvatarInst[] GetAvatarInsts() {
            List<AvatarInst> ret = new List<AvatarInst>();
            if (this.AvatarInstIDs == null) {
                return ret.ToArray();
            }
            for (int i=0; i<this.AvatarInstIDs.Length; i++) {
                int proto_id = this.AvatarInstIDs[i];
                int count = 0;
                if (this.AvatarInstNums != null && this.AvatarInstNums.Length > i) {
                    count = this.AvatarInstNums[i];
                }
                int grade = 1;
                if (this.AvatarInstGrades != null && this.AvatarInstGrades.Length > i) {
                    grade = this.AvatarInstGrades[i];
                }
                AvatarInst avatar_inst = AvatarInfo.Instance.GenerateAvatarInst(proto_id, this.TribeInstID, grade, false);
                if (avatar_inst != null) {
                    avatar_inst.Count = count;
                    ret.Add(avatar_inst);
                }
            }
            return ret.ToArray();
        }

        public TribeInst TargetTribeInst {
            get {
                return TribeInfo.Instance.GetTribeInst(TargetTribeInstID);
            }
        }

        public CombatType MyType {
            get {
                return (CombatType)CombatTypeValue;
            }
            set {
                CombatTypeValue = (int)value;
            }
        }

        public DateTime StartTime {
            get {
                return DateTime.FromOADate(StartTimeOA);
            }
        }

        public DateTime LastCheckTime {
            get {
                return DateTime.FromOADate(LastCheckTimeOA);
            }
        }

        public bool IsFinished {
            get {
                return m_is_finished;
            }
            set {
                m_is_finished = value;
            }
        }

        /// <summary>
        /// Once IsIntegrity is true it is not recomputed; while it is false, the record counts as
        /// complete when at least as many ActionInst objects are loaded as there are IDs listed.
        /// </summary>
        public override bool CheckDataIntegrity(bool include_parent) {
            if (!this.IsIntegrity) {
                this.IsIntegrity = this.ActionInstIDList.Count <= this.ActionInstList.Count;
            }
            return this.IsIntegrity;
        }

        /// <summary>
        /// The Contains check keeps the list free of duplicates, so repeated updates with the same
        /// action leave one entry.
        /// </summary>
        public void UpdateActionInst(ActionInst act_inst) {
            if (!ActionInstList.Contains(act_inst)) {
                ActionInstList.Add(act_inst);
            }
        }

        /// <summary>
        /// Accepts the lineup only while the combat is open and returns whether it was stored; the
        /// arrays are kept by reference.
        /// </summary>
        public bool UpdateAvatarInsts(int[] avatar_ids, int[] avatar_nums, int[] avatar_grades) {
            bool ret = false;
            if (!this.IsFinished) {
                this.AvatarInstIDs = avatar_ids;
                this.AvatarInstNums = avatar_nums;
                this.AvatarInstGrades = avatar_grades;
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Settles the combat at most once: the first call on an open record marks it finished and
        /// stores the time, result and stars, and any later call returns an empty list with no
        /// effect. The returned list holds the attacker's rewards for the chosen branch and is
        /// empty when zero stars were earned.
        /// </summary>
        public List<StorageInst> FinishCombat(float total_time, bool attack_win, int stars, int souls = 0) {
            List<StorageInst> ret = new List<StorageInst>();
            if (!this.IsFinished) {
                this.IsFinished = true;
                this.TotalTime = total_time;
                this.AttackWin = attack_win;
                this.FinishStars = stars;
                if (this.MyType == CombatType.Task) {
                    if (this.FinishStars > 0 && this.MyTribeInst != null) {
                        // The task table is indexed directly by BoxInstID, so for Task combats
                        // that field holds the task ID.
                        LocalData.TaskData task_data = LocalDataManager.Instance.DataBank.TaskDB[this.BoxInstID];
                        if (task_data != null) {
                            if (task_data.MyTaskType == LocalData.TaskType.Elite) {        // 精英关卡
                                // Elite tasks request base rewards at 3 stars, whatever star count
                                // was earned.
                                ret = task_data.GetBaseRewards(3, CommonManager.Instance.TaskRewardIncludeBuildingWoods);

                                if (souls > 0) {
                                    // Souls are capped per battle, so with a cap of 50 a claim of
                                    // 80 adds 50 Soul.
                                    if (souls > CommonManager.Instance.MaxSoulPerBattle) {
                                        souls = CommonManager.Instance.MaxSoulPerBattle;
                                    }
                                    ret.Add(new StorageInst((int)LocalData.ProductType.Soul, souls));
                                }
                                // 额外奖励：boss精华
                                if (task_data.EnermyID > 0 && LocalDataManager.Instance.DataBank.AvatarDB.ContainsKey(task_data.EnermyID)) {
                                    LocalData.AvatarData d = LocalDataManager.Instance.DataBank.AvatarDB[task_data.EnermyID];
                                    if (d.MyType == LocalData.AvatarType.Boss) {
                                        StorageInst spirit = LocalDataManager.Instance.DataBank.GetRandomBossSpirit(task_data.EnermyID);
                                        if (spirit != null) {
                                            ret.Add(spirit);
                                        }
                                    }
                                }

                                // 地图任务奖励
                                ret.InsertRange(0, task_data.GetRandomRewards());
                                // Map task rewards were inserted at the front, so the saved list
                                // puts them before base, soul and boss rewards. Saving happens
                                // before the rewards are added to the tribe's storage.
                                this.SaveRewards(true, ret);
                                this.MyTribeInst.AddStorage(ret);                               

                                // The next elite enemy is the first child task of the finished
                                // one, or 0 when there is none. The tribe's task that pointed at
                                // this task is then moved on to it and OnTribeInstNewEliteTask is
                                // raised.
                                int next_enermy = 0;
                                LocalData.TaskData[] next_tasks = LocalDataManager.Instance.DataBank.GetTasksByParent(task_data.ID);
                                if (next_tasks != null && next_tasks.Length > 0) {
                                    next_enermy = next_tasks[0].ID;
                                }
                                TaskInst task_inst = this.MyTribeInst.FindTaskInstByEnermyID(LocalData.TaskType.None, task_data.ID);
                                if (task_inst != null) {
                                    task_inst.SetEnermyID(next_enermy, false);
                                    if (TribeInst.OnTribeInstNewEliteTask != null) {
                                        TribeInst.OnTribeInstNewEliteTask(this.MyTribeInst, task_inst, next_enermy);
                                    }
                                }
                            } else {    // 普通关卡
                                // Normal tasks hand completion to TaskInfo.FinishTask and record
                                // that task's rewards; this branch adds no storage in this method.
                                TaskInst task_inst = TaskInfo.Instance.FinishTask(this.TribeInstID, this.BoxInstID, this.FinishStars, souls);
                                ret = task_inst.GetTaskRewards();
                                this.SaveRewards(true, ret);
                            }
                        }
                    }
                } else if (this.MyType == CombatType.Pirate) {
                    if (this.FinishStars > 0 && this.MyTribeInst != null) {
                        if (BoxInstID  > 0) {
                            BoxInfo.Instance.RemoveBoxInst(BoxInstID);
                        }
                        System.Random rd = new System.Random();
                        int rateF = rd.Next(1, 5);
                        // rateF is 1 to 4 because Next excludes its upper bound, giving a 10% to
                        // 40% bonus on ten times DiamondToMoney. With DiamondToMoney 5 and rateF
                        // 3, the payout is 5 × 10 × 1.3 = 65 Money.
                        int money = (int)(CommonManager.Instance.DiamondToMoney * 10 * (1 + rateF / 10f));
                        ret.Add(new StorageInst((int)LocalData.ProductType.Money, money));
                        this.MyTribeInst.AddStorage(ret);
                        this.SaveRewards(true, ret);



                    }
                } else if (this.MyType == CombatType.Island) {
                    IslandInst island_inst = IslandInfo.Instance.GetIslandInst(this.BoxInstID);
                    if (island_inst != null) {
                        TribeInst target_tribe = TribeInfo.Instance.GetTribeInst(island_inst.TargetID);
                        if (target_tribe != null) {
                            // The defender's under-attack state is cleared whether or not the
                            // attack succeeded.
                            target_tribe.FinishUnderAttack();

                            if (this.FinishStars > 0 && this.MyTribeInst != null) {
                                ret = TaskInfo.Instance.GetAttackerTribeRewards(this.MyTribeInst, target_tribe, true);
                                this.MyTribeInst.AddStorage(ret);
                                this.SaveRewards(true, ret);

                                List<StorageInst> reward_list = new List<StorageInst>();
                                // The defender loses a rounded-up share of its Money and Woods: at
                                // a rate of 0.15, 1000 Money loses 150 and 7 Money loses 2 (from
                                // 1.05). This list is recorded as the target's rewards.
                                reward_list.Add(new StorageInst((int)LocalData.ProductType.Money, (int)Math.Ceiling(target_tribe.Money * CommonManager.Instance.PKLostResourceRate)));
                                reward_list.Add(new StorageInst((int)LocalData.ProductType.Woods, (int)Math.Ceiling(target_tribe.Woods * CommonManager.Instance.PKLostResourceRate)));
                                target_tribe.ReduceWoodsAndMoney(reward_list);
                                this.SaveRewards(false, reward_list);
                                if (CommonManager.Instance.PKDefenseLose > 0)
                                    target_tribe.AddStar(-CommonManager.Instance.PKDefenseLose);
                               
                                // 自己打自己
                                if (island_inst.TribeInstID == this.TribeInstID) {
                                    // The island's target is cleared when the island's owner is
                                    // the attacking tribe; otherwise the attacker becomes the
                                    // island's new target.
                                    island_inst.SetTargetID(0);
                                } else {    // 自己打别人
                                    island_inst.SetTargetID(this.TribeInstID);
                                }
                            } else if (this.FinishStars == 0 && this.TargetTribeInst != null && this.TargetTribeInst.AccountID > 0) {            // 防守胜利 且 防守方为玩家
                                this.DefenceDiamonds = 2;
                            }
                        }
                    }
                } else if (this.MyType == CombatType.PK) {
                    if (TargetTribeInst != null)
                        TargetTribeInst.FinishUnderAttack();

                            // On a successful PK, the attacker's task whose proto ID matches
                            // BoxInstID has its enemy cleared before rewards are granted.
                            if (this.FinishStars > 0 && this.MyTribeInst != null && this.TargetTribeInst != null) {
                                TaskInst protoTask = MyTribeInst.FindTaskInstByProtoID(BoxInstID);
                                if(protoTask != null)
                                {
                                    protoTask.SetEnermyID(0, true);
                                }
                                ret = TaskInfo.Instance.GetAttackerTribeRewards(this.MyTribeInst, this.TargetTribeInst, true);
                                this.MyTribeInst.AddStorage(ret);
                                this.SaveRewards(true, ret);

                                // The same list granted to the attacker is removed from the
                                // defender and saved as the target's rewards.
                                this.TargetTribeInst.ReduceWoodsAndMoney(ret);
                                this.SaveRewards(false, ret);
                            } else if(this.FinishStars == 0 && this.TargetTribeInst != null && this.TargetTribeInst.AccountID > 0) {            // 防守胜利 且 防守方为玩家
                                this.DefenceDiamonds = 2;
                            }
                }
                // Raised once more after all branches, in addition to any raises made by
                // SaveRewards.
                if (OnCombatInstUpdate != null) {
                    OnCombatInstUpdate(this);
                }
            }
            return ret;
        }

        /// <summary>
        /// Stamps the check time from the shared current time and notifies listeners.
        /// </summary>
        public void DoCheckInfo() {
            this.LastCheckTimeOA = CommonManager.Instance.CurDateTimeOA;
            if (OnCombatInstUpdate != null) {
                OnCombatInstUpdate(this);
            }
        }

        /// <summary>
        /// Pays the stored defence diamonds to the target tribe once: the field is zeroed after
        /// payment, so a second call returns an empty dictionary and raises nothing.
        /// </summary>
        public Dictionary<int, int> GetDefenceRewards() {
            Dictionary<int, int> rewards = new Dictionary<int, int>();
            if (this.DefenceDiamonds > 0 && this.TargetTribeInst != null) {
                rewards.Add((int)LocalData.ProductType.Diamond, this.DefenceDiamonds);
                this.TargetTribeInst.AddDiamond(this.DefenceDiamonds);
                this.DefenceDiamonds = 0;
                if (OnCombatInstUpdate != null) {
                    OnCombatInstUpdate(this);
                }
            }
            return rewards;
        }

        /// <summary>
        /// Replaces, rather than appends to, the chosen side's arrays, skipping null entries so IDs
        /// and amounts stay the same length.
        /// </summary>
        public void SaveRewards(bool is_attacker, List<StorageInst> reward_list) {
            List<int> ids = new List<int>();
            List<int> nums = new List<int>();
            for (int i=0; i<reward_list.Count; i++) {
                StorageInst inst = reward_list[i];
                if (inst != null) {
                    ids.Add(inst.ProductID);
                    nums.Add(inst.Count);
                }
            }
            if (is_attacker) {
                this.AttackRewardIDs = ids.ToArray();
                this.AttackRewardNums = nums.ToArray();
            } else {
                this.TargetRewardIDs = ids.ToArray();
                this.TargetRewardNums = nums.ToArray();
            }
            if (OnCombatInstUpdate != null) {
                OnCombatInstUpdate(this);
            }
        }

        /// <summary>
        /// Also replaces the chosen side's arrays, keeping only pairs whose product ID and amount
        /// are both positive; dictionary enumeration order sets the array order.
        /// </summary>
        public void AddRewards(bool is_attacker, Dictionary<int, int> rewards) {
            List<int> ids = new List<int>();
            List<int> nums = new List<int>();
            foreach (KeyValuePair<int, int> pair in rewards) {
                if (pair.Key > 0 && pair.Value > 0) {
                    ids.Add(pair.Key);
                    nums.Add(pair.Value);
                }
            }
            if (is_attacker) {
                this.AttackRewardIDs = ids.ToArray();
                this.AttackRewardNums = nums.ToArray();
            } else {
                this.TargetRewardIDs = ids.ToArray();
                this.TargetRewardNums = nums.ToArray();
            }
            if (OnCombatInstUpdate != null) {
                OnCombatInstUpdate(this);
            }
        }
    }
}
