/*
 * Stores BoxInst objects by id and keeps the box lists of tasks and memos in line with that
 * registry. GenerateBoxInst stamps a new box with an id and the current time and then goes through
 * UpdateBoxInst, which links the box to its tribe's task whose proto id matches TaskID.
 * RemoveBoxInst drops the box from the dictionary and then from every list that may hold it.
 */
using System.Collections.Generic;

namespace CroodsLibs
{
    /// <summary>
    /// Registry of BoxInst by id. A box with a TaskID also sits in that task's BoxInstList; a
    /// removed box leaves the box lists of its tribe's tasks and memo.
    /// </summary>
    public class BoxInfo
    {
        public static BoxInfo Instance = new BoxInfo();

        private Dictionary<int, BoxInst> m_box_insts = new Dictionary<int, BoxInst>();

        public BoxInst GenerateBoxInst(int tribe_inst_id, BoxType box_type, BindTargetType bind_type, int bind_target_id, int[] product_ids, int[] product_nums, int task_id)
        {
            BoxInst inst = new BoxInst();
            inst.ID = CommonManager.Instance.GetLastInstID();
            inst.TribeInstID = tribe_inst_id;
            inst.MyType = box_type;
            inst.MyBindType = bind_type;
            inst.BindTargetID = bind_target_id;
            inst.ProductIDs = product_ids;
            inst.ProductNums = product_nums;
            inst.TaskID = task_id;
            inst.CreateTimeOA = CommonManager.Instance.CurDateTimeOA;
            UpdateBoxInst(inst);
            return inst;
        }

        public BoxInst GetBoxInst(int inst_id)
        {
            BoxInst inst = null;
            m_box_insts.TryGetValue(inst_id, out inst);
            return inst;
        }

        public void UpdateBoxInst(BoxInst inst)
        {
            m_box_insts[inst.ID] = inst;
            // TaskID is matched against task proto ids; a TaskID of 0 or a box without a tribe
            // links to no task.
            TaskInst task = inst.TaskID > 0 && inst.MyTribeInst != null ? inst.MyTribeInst.FindTaskInstByProtoID(inst.TaskID) : null;
            // The Contains check keeps repeated updates of the same box from adding it to the task
            // twice.
            if (task != null && !task.BoxInstList.Contains(inst))
            {
                task.BoxInstList.Add(inst);
            }
        }

        public void RemoveBoxInst(int inst_id)
        {
            BoxInst inst = GetBoxInst(inst_id);
            if (inst != null)
            {
                m_box_insts.Remove(inst_id);
                if (inst.MyTribeInst != null)
                {
                    // The box is taken out of every task of the tribe, not only the one its TaskID
                    // names.
                    for (int i = 0; i < inst.MyTribeInst.TaskInstList.Count; i++)
                    {
                        inst.MyTribeInst.TaskInstList[i].BoxInstList.Remove(inst);
                    }
                }
                // The memo is looked up by the box's tribe instance id.
                MemoInst memo = MemoInfo.Instance.GetMemoInst(inst.TribeInstID);
                if (memo != null)
                {
                    memo.BoxInstList.Remove(inst);
                    // The position entry is removed only while it still points at this box, so
                    // another box now at that position keeps its entry.
                    if (memo.BoxInstsByPos.ContainsKey(inst.Position) && memo.BoxInstsByPos[inst.Position] == inst)
                    {
                        memo.BoxInstsByPos.Remove(inst.Position);
                    }
                    if (memo.BoxInstListByTaskID.ContainsKey(inst.TaskID))
                    {
                        memo.BoxInstListByTaskID[inst.TaskID].Remove(inst);
                    }
                }
            }
        }
    }
}
