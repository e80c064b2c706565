using System;
using System.Collections.Generic;

namespace CroodsLibs
{
    /// <summary>
    /// Registry of TaskInst by id, plus the task rules: unlock by parent and home grade, boat
    /// routes, finishing a task and the rewards of beating a tribe.
    /// </summary>
    public class TaskInfo
    {
        public static TaskInfo Instance = new TaskInfo();

        private Dictionary<int, TaskInst> m_task_insts = new Dictionary<int, TaskInst>();

        public TaskInst GetTaskInst(int inst_id)
        {
            TaskInst inst = null;
            m_task_insts.TryGetValue(inst_id, out inst);
            return inst;
        }

        /// <summary>
        /// Keeps the task under its id, in its tribe's task list, and its route boxes in BoxInfo.
        /// </summary>
        public void UpdateTaskInst(TaskInst inst)
        {
            m_task_insts[inst.ID] = inst;
            if (inst.MyTribeInst != null && !inst.MyTribeInst.TaskInstList.Contains(inst))
            {
                inst.MyTribeInst.TaskInstList.Add(inst);
                inst.MyTribeInst.CheckDataIntegrity(true);
            }
            for (int i = 0; i < inst.BoxInstList.Count; i++)
            {
                BoxInfo.Instance.UpdateBoxInst(inst.BoxInstList[i]);
            }
        }

        /// <summary>
        /// Creates the tribe's instance of the task on its first finish. The stars and rewards are
        /// settled by TaskInst.FinishTask, which pays only stars above the best so far.
        /// </summary>
        public TaskInst FinishTask(int tribe_inst_id, int task_id, int stars, int souls)
        {
            TaskInst inst = TribeInfo.Instance.GetTribeInst(tribe_inst_id).FindTaskInstByProtoID(task_id);
            if (inst == null)
            {
                inst = new TaskInst();
                inst.ID = CommonManager.Instance.GetLastInstID();
                inst.ProtoID = task_id;
                inst.TribeInstID = tribe_inst_id;
                inst.Type = LocalDataManager.Instance.DataBank.TaskDB[task_id].Type;
                UpdateTaskInst(inst);
            }
            inst.FinishTask(stars, souls);
            inst.FinishTimeOA = CommonManager.Instance.CurDateTimeOA;
            return inst;
        }

        public bool ValidTask(int tribe_inst_id, int task_id)
        {
            return ValidTaskByParent(tribe_inst_id, task_id) && ValidTaskByHomeGrade(tribe_inst_id, task_id);
        }

        /// <summary>
        /// A task opens once both its parents are finished; a parent id of 0 or less means none.
        /// </summary>
        public bool ValidTaskByParent(int tribe_inst_id, int task_id)
        {
            TribeInst tribe = TribeInfo.Instance.GetTribeInst(tribe_inst_id);
            LocalData.TaskData data = LocalDataManager.Instance.DataBank.TaskDB[task_id];
            return IsFinished(tribe, data.ParentID) && IsFinished(tribe, data.ParentID2);
        }

        /// <summary>
        /// Finished means won at least once: stars now, or a finish count kept after a reset to
        /// replay. An Empty task or a port counts once its instance exists: the one is finished with
        /// 0 stars, the other opened, and its sea routes sail before it has stars.
        /// </summary>
        private bool IsFinished(TribeInst tribe, int task_id)
        {
            if (task_id <= 0)
            {
                return true;
            }
            TaskInst inst = tribe.FindTaskInstByProtoID(task_id);
            return inst != null && (inst.FinishStars > 0 || inst.TotalFinishCount > 0 || inst.MyData.MyTaskType == LocalData.TaskType.Empty || inst.MyData.MyTaskType == LocalData.TaskType.Port);
        }

        public bool ValidTaskByHomeGrade(int tribe_inst_id, int task_id)
        {
            return TribeInfo.Instance.GetTribeInst(tribe_inst_id).GetHomeGrade() >= LocalDataManager.Instance.DataBank.TaskDB[task_id].HomeGrade;
        }

        /// <summary>
        /// A route can be sailed when it is open, its instance exists and the boat is mid-route or
        /// its waiting time has passed.
        /// </summary>
        public bool ValidBoatRoot(int tribe_inst_id, int task_id)
        {
            TaskInst inst = TribeInfo.Instance.GetTribeInst(tribe_inst_id).FindTaskInstByProtoID(task_id);
            return inst != null && ValidTask(tribe_inst_id, task_id) && inst.CheckBoatStatus();
        }

        /// <summary>
        /// Stars for the win plus the share of the target's money and woods it loses. A won battle
        /// also rolls the chance of a DNA piece; without win the list is the fixed part shown before
        /// battle, next to the DNA chances (all DNA but the last).
        /// </summary>
        public List<StorageInst> GetAttackerTribeRewards(TribeInst attacker, TribeInst target, bool win)
        {
            List<StorageInst> ret = new List<StorageInst>();
            int[] ids = { (int)LocalData.ProductType.Star, (int)LocalData.ProductType.Money, (int)LocalData.ProductType.Woods };
            int[] nums = { CommonManager.Instance.PKAttackWin, (int)Math.Ceiling(target.Money * CommonManager.Instance.PKLostResourceRate),
                (int)Math.Ceiling(target.Woods * CommonManager.Instance.PKLostResourceRate) };
            for (int i = 0; i < ids.Length; i++)
            {
                if (nums[i] > 0)
                {
                    ret.Add(new StorageInst(ids[i], nums[i]));
                }
            }
            LocalData.ProductData[] dnas = LocalDataManager.Instance.DataBank.GetDNAProducts();
            if (win && dnas.Length > 1 && CommonManager.Instance.CheckDNARewardChance())
            {
                ret.Add(new StorageInst(dnas[new Random().Next(0, dnas.Length - 1)].ProductID, 1));
            }
            return ret;
        }
    }
}
