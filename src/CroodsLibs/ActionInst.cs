/*
 * Holds one combat action as XML-serializable data: combat id, time, action type and target
 * fields. The action type is written as a plain int element and exposed as an enum through an
 * ignored property, and the owning combat is looked up by id on each read.
 */
using UnityEngine;
using System.Xml.Serialization;

namespace CroodsLibs
{
    public class ActionInst : BaseInst
    {
        [XmlElement("CombatID")]
        public int CombatInstID;
        [XmlElement("Time")]
        public float ActionTime;

        /// <summary>
        /// Casts both ways, so only the int element gets serialized.
        /// </summary>
        [XmlIgnore()]
        public ActionType PlayerActionType
        {
            get
            {
                return (ActionType)ActionTypeValue;
            }
            set
            {
                ActionTypeValue = (int)value;
            }
        }
        [XmlElement("ActionType")]
        public int ActionTypeValue;

        [XmlElement("TargetID")]
        public int TargetID;
        [XmlElement("TargetObjectID")]
        public int TargetObjcetID;
        [XmlElement("TargetPosX")]
        public float TargetPosX;

        [XmlIgnore()]
        public CombatInst MyCombatInst
        {
            get
            {
                return CombatInfo.Instance.GetCombatInst(CombatInstID);
            }
        }

        public delegate void DgtOnActionInstUpdate(ActionInst inst);
        public static DgtOnActionInstUpdate OnActionInstUpdate;
    }
}
