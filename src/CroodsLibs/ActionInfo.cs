using System.Collections.Generic;

namespace CroodsLibs
{
    /// <summary>
    /// Registry of the player actions of combats (ActionInst) by id; each one also joins the
    /// ActionInstList of its combat.
    /// </summary>
    public class ActionInfo
    {
        public static ActionInfo Instance = new ActionInfo();

        private Dictionary<int, ActionInst> m_action_insts = new Dictionary<int, ActionInst>();

        /// <summary>
        /// With create, an unknown id gets a new, registered action.
        /// </summary>
        public ActionInst GetActionInst(int inst_id, bool create)
        {
            ActionInst inst = null;
            if (!m_action_insts.TryGetValue(inst_id, out inst) && create)
            {
                inst = new ActionInst();
                inst.ID = inst_id;
                UpdatgeActionInst(inst, false);
            }
            return inst;
        }

        /// <summary>
        /// With notify, OnActionInstUpdate is raised for the action.
        /// </summary>
        public void UpdatgeActionInst(ActionInst inst, bool notify)
        {
            m_action_insts[inst.ID] = inst;
            if (inst.MyCombatInst != null)
            {
                inst.MyCombatInst.UpdateActionInst(inst);
            }
            if (notify && ActionInst.OnActionInstUpdate != null)
            {
                ActionInst.OnActionInstUpdate(inst);
            }
        }
    }
}
