using UnityEngine;
using static CroodsLibs.LocalData;
namespace CroodsLibs
{
    /// <summary>
    /// 战斗类型
    /// </summary>
    public enum CombatType
    { 
        /// <summary>
        /// Values are fixed integers; reordering or inserting members before Pirate shifts Task, PK
        /// and Pirate.
        /// </summary>
        None = 0,   //无(空)
        Task,       //关卡
        PK,         //玩家PK
        Pirate,     //海盗
        /// <summary>
        /// Train is explicitly 6 and Island 5, so members are not in numeric order; Task=1, PK=2,
        /// Pirate=3 follow None by implicit increment, and 4 is unused.
        /// </summary>
        Train = 6,   //训练
        Island = 5, //岛屿
    }
    /// <summary>
    /// 箱子类型
    /// </summary>
    public enum BoxType
    { 
        None = 0,   //无
        /// <summary>
        /// Box values are pinned explicitly, so adding members cannot renumber existing ones.
        /// </summary>
        Treature = 1,//寻宝
        PKTribe = 2,//PK
        ChildTribe = 3,//部落
        Trade = 4,//交易
        Pirate = 5,//海盗
    }


    /// <summary>
    /// 角色行为类型
    /// </summary>
    public enum ActionType
    { 
        None = 0,   //无
        CreateAvatar = 1,   //角色创建
        UseSkill = 2,       //角色释放技能
        Movement = 3,       //角色移动
        AvatarDeath = 4,    //角色死亡
        BuildingDeath = 5,  //建筑死亡

    }
    /// <summary>
    /// 绑定对象类型(用于Memo行为填充数据)
    /// </summary>
    public enum BindTargetType
    { 
        None = 0,       //无
        TribeInst,      //TribeInst对象
        TribeProto,      //TribeProto对象
        Root,           //歷史根據點對象
    }
    /// <summary>
    /// 建筑实例状态
    /// </summary>
    public enum BuildingInstState
    {
        /// <summary>
        /// The gaps between 2, 99, 100 and 999 mean these states are not a contiguous range; do not
        /// loop over them or compare with less-than.
        /// </summary>
        None = -1,
        PreBuild = 0,   //预建造
        Idle = 1,//空闲
        Upgrade = 2,    //升级
        InBuild = 99,//建造中
        Destoy = 100,//拆除
        /// <summary>
        /// InPackage is 999, far above the build states, so it stays distinct from any state added
        /// between 2 and 99.
        /// </summary>
        InPackage = 999, // 角色仓库部队生产建筑
    }
    /// <summary>
    /// 农田块实例状态
    /// </summary>
    public enum FarmBlockState
    {
        /// <summary>
        /// Values run 0 to 3 by implicit increment in growth order, so inserting a member shifts
        /// every later stage.
        /// </summary>
        Pre = 0,        //未种植
        Waiting,        //等待发芽
        Growing,        //正在生长
        GrowUp,         //生长完毕
    }
    /// <summary>
    /// 任务链实例步骤
    /// </summary>
    public enum MissionStep
    { 
        /// <summary>
        /// None through Finished are 0 to 4 implicitly; Canceled is pinned at 9, leaving 5 to 8
        /// free for new steps.
        /// </summary>
        None,       //初始状态
        Dialog,     //角色对话
        WaitToAchieve,  //等待达成目标
        Achieve,        //已达成目标
        Finished,       //已完成
        Canceled = 9,     //取消
    }
    /// <summary>
    /// 交易订单状态
    /// </summary>
    public enum OrderState
    { 
         /// <summary>
         /// Members are 0 to 3 in declaration order; new states must be appended to keep existing
         /// values.
         /// </summary>
         None = 0,//无状态
         Achieved,//已达成
         Finished,//已完成
         Rejected,//已拒绝
    }
    /// <summary>
    /// 海岛类型
    /// </summary>
    public enum IslandType
    { 
        None = 0,
        Treasure = 1,
        Pirate = 2,
        Order = 3,
        Tribe = 4,
    }
    /// <summary>
    /// IslandInst.TargetID before any search (None) and after its target is cleared (Null)
    /// </summary>
    public enum IslandTargetType
    {
        None = -1,
        Null = 0,
    }
    /// <summary>
    /// Stars of an island combat settled without a battle; ReduceTen is a win, so the target
    /// loses its share of money and woods
    /// </summary>
    public enum IslandResultType
    {
        ReduceTen = 1,
    }
    /// <summary>
    /// 交易订单类型
    /// </summary>
    public enum OrderType
    { 
        /// <summary>
        /// Product and Battle are pinned to 0 and 1 explicitly.
        /// </summary>
        Product=0,
        Battle=1,
    }
    /// <summary>
    /// 仓库类型
    /// </summary>
    public enum StorageType
    { 
        /// <summary>
        /// Values 0 to 2 come from declaration order.
        /// </summary>
        None,
        Building,
        ProduceSlot,
    }
    /// <summary>
    /// 部落排行数据类型
    /// </summary>
    public struct TribeRankInfo
    {
        /// <summary>
        /// Plain value struct; copies are independent and the string defaults to null when unset.
        /// </summary>
        public int TribeInstID;
        public string Name;
        public int Rank;
        public int Star;
        public int Grade;
    }

}
