// Stand-in for the game server's record writers: each writes a data-layer instance field by field
// in the order and width the client's Parse*Package reads it back.
using System;
using System.Collections.Generic;
using System.Linq;
using CroodsLibs;
using MxNetwork;

namespace GameServer
{
    static class Rec
    {
        public static void I(this MxNwkPacket p, params int[] v) { foreach (int x in v) p.Write(x); }
        public static void F(this MxNwkPacket p, params float[] v) { foreach (float x in v) p.Write(x); }
        public static void D(this MxNwkPacket p, params double[] v) { foreach (double x in v) p.Write(x); }
        public static void B(this MxNwkPacket p, params bool[] v) { foreach (bool x in v) p.Write((byte)(x ? 1 : 0)); }
        public static void S(this MxNwkPacket p, string s) { p.Write(s ?? ""); }

        public static void Ints(this MxNwkPacket p, IEnumerable<int> v)
        {
            int[] a = v == null ? new int[0] : v.ToArray();
            p.Write(a.Length);
            p.I(a);
        }

        public static void Ids<T>(this MxNwkPacket p, List<T> v) where T : BaseInst { p.Ints(v.Select(x => x.ID)); }

        /// <summary>Reward pairs {product ID, count}.</summary>
        public static void Pairs(this MxNwkPacket p, Dictionary<int, int> d)
        {
            p.Write(d == null ? 0 : d.Count);
            if (d != null) foreach (KeyValuePair<int, int> kv in d) p.I(kv.Key, kv.Value);
        }

        /// <summary>
        /// The instance ID and its record, or ID 0 for none. A record made without an ID (a reward
        /// stack) gets one, so the client's registry keeps the records of one reply apart.
        /// </summary>
        public static void One<T>(this MxNwkPacket p, T x, Action<MxNwkPacket, T> record) where T : BaseInst
        {
            if (x == null)
            {
                p.Write(0);
                return;
            }
            if (x.ID == 0) x.ID = CommonManager.Instance.GetLastInstID();
            p.Write(x.ID);
            record(p, x);
        }

        public static void List<T>(this MxNwkPacket p, IList<T> v, Action<MxNwkPacket, T> record) where T : BaseInst
        {
            p.Write(v == null ? 0 : v.Count);
            if (v != null) foreach (T x in v) p.One(x, record);
        }

        public static void Boxes(this MxNwkPacket p, IList<BoxInst> v)
        {
            p.Write(v == null ? 0 : v.Count);
            if (v != null) foreach (BoxInst b in v) Box(p, b);
        }

        /// <summary>
        /// The whole tribe with the extended block. Timers that ran out while nobody was looking
        /// (building, upgrading) are settled first, as the client settles them on its side.
        /// </summary>
        public static void Tribe(MxNwkPacket p, TribeInst t)
        {
            foreach (BuildingInst b in t.BuildingInstList)
            {
                b.FinishBuild(false);
                if (b.IsUpgrading && b.RemainUpgradeTime <= 0) b.Upgrade(false);
            }
            foreach (AvatarInst a in t.AvatarInstList)
            {
                if (a.IsUpgrading && a.RemainUpgradeTime <= 0) a.FinishUpgrading();
            }
            p.I(t.ProtoID, t.TribeInstID, t.Type, t.State, t.AccountID, t.ParentID, t.MasterInstID);
            p.S(t.Name);
            p.I(t.Grade, t.VIP, t.Exp, t.Diamond, t.Soul, t.Star, t.Friendship, t.LordTribeInstID, t.BoxInstID, t.PopGrade, t.Power, t.LastRank);
            p.D(t.LastGatherTimeOA, t.LastUpdatePowerTimeOA);
            p.List(t.ChildTribeInstList, Tribe);
            p.List(t.BuildingInstList, Building);
            p.List(t.AvatarInstList, Role);
            p.List(t.FarmInstList, Farm);
            p.B(true);
            p.D(t.CreateTimeOA, t.LastLoginTimeOA, t.LastRefreshTaskTimeOA, t.LastGetRankRewardTimeOA);
            p.List(t.ProductList, Storage);
            // the combat log the tribe keeps is its defence log (TribeInst.CheckDataIntegrity)
            p.Ids(t.DefenseCombatInstList);
            p.Ids(t.TaskInstList);
            p.Ids(t.MissionInstList);
            p.Ids(t.OrderInstList);
            p.Ints(t.HorseIDs);
            p.Ints(t.PopGradeRewardLogs);
        }

        public static void Building(MxNwkPacket p, BuildingInst b)
        {
            p.I(b.ProtoID, b.TribeInstID, b.Type, b.State, b.Position, b.Grade, b.Style, b.RoleID, b.ProductID, b.ExtQueueNum);
            p.B(b.IsUpgrading);
            p.D(b.CreateTimeOA, b.StartWorkTimeOA, b.StartUpgradeTimeOA);
            p.I(b.BindFighterInstID);
            p.F(b.BindFighterDelayTime);
            p.I(b.ProduceCount);
            p.Ints(b.Makeups);
            p.List(b.Products, Storage);
            p.List(b.ProductQueueList, Storage);
        }

        public static void Role(MxNwkPacket p, AvatarInst a)
        {
            p.I(a.ProtoID, a.TribeInstID, a.Type, a.State);
            p.S(a.Name);
            p.I(a.Age);
            p.B(a.PermenantMember);
            p.I(a.Grade, a.Exp, a.AttType);
            p.F(a.Friendship);
            p.I(a.SkillID1, a.SkillID2, a.SkillID3, a.SkillID4, a.SkillID5, a.HorseInstID, a.HouseInstID, a.CurBuildingInstID);
            p.D(a.CreateTimeOA, a.StartWorkTimeOA);
            p.B(a.IsUpgrading);
            p.D(a.StartUpgradeTimeOA);
            p.B(a.IsEvoluting);
            p.D(a.StartEvoTimeOA);
            p.F(a.GrowthExpAttrib0);
            p.I(a.Point, a.ProducedCount);
            p.F(a.PointGrowthAttribs.Take(4).ToArray());
            p.F(a.AttribGrowthExps.Take(4).ToArray());
            p.F(a.AttribGrowthPoint.Take(4).ToArray());
            p.List(a.EquipInstList, Equip);
            p.Ints(a.MySkillIDs);
            p.Ints(a.SkillGrades);
            p.Ints(a.SkillClasses);
        }

        public static void Equip(MxNwkPacket p, EquipInst e) { p.I(e.ProtoID, e.TribeInstID, e.Type, e.State, e.Grade, e.RoleInstID); }

        public static void Farm(MxNwkPacket p, FarmInst f)
        {
            p.I(f.ProtoID, f.TribeInstID, f.Type, f.State, f.Position, f.ProductID);
            p.D(f.StartGrowingTimeOA);
        }

        public static void Storage(MxNwkPacket p, StorageInst s)
        {
            p.I(s.ProtoID, s.TribeInstID, s.Type, s.State, s.BuildingInstID, s.ProductID, s.Count, s.Money);
            p.B(s.InSlot, s.IsProducing);
        }

        public static void Combat(MxNwkPacket p, CombatInst c)
        {
            p.I(c.ProtoID, c.TribeInstID, c.Type, c.State, c.TargetTribeInstID);
            p.D(c.StartTimeOA);
            p.F(c.TotalTime);
            p.B(c.AttackWin);
            p.I(c.FinishStars, c.CombatTypeValue);
            p.B(c.Rewarded);
            p.S(c.MyTribeName);
            p.S(c.TargetTribeName);
            p.I(c.BoxInstID, c.DefenceDiamonds);
            p.D(c.LastCheckTimeOA);
            p.B(c.IsFake);
            // the recorded actions (the ID list is the client's cache of what it still has to fetch)
            p.Ids(c.ActionInstList);
            p.Ints(c.AvatarInstIDs);
            p.Ints(c.AvatarInstNums);
            p.Ints(c.AvatarInstGrades);
            p.Ints(c.TargetRewardIDs);
            p.Ints(c.TargetRewardNums);
        }

        public static void Action(MxNwkPacket p, ActionInst a)
        {
            p.I(a.ProtoID, a.TribeInstID, a.Type, a.State, a.CombatInstID);
            p.F(a.ActionTime);
            p.I(a.ActionTypeValue, a.TargetID, a.TargetObjcetID);
            p.F(a.TargetPosX);
        }

        public static void Task(MxNwkPacket p, TaskInst t)
        {
            p.I(t.ProtoID, t.TribeInstID, t.Type, t.State, t.FinishStars);
            p.D(t.FinishTimeOA);
            p.I(t.BindTribeInstID);
            p.D(t.BindTribeTimeOA);
            p.I(t.CurEnermyTribeID);
            p.D(t.LastUpdateEnermyTimeOA, t.StartBoatTimeOA);
            p.I(t.BoatCountToday, t.ResetCountToday, t.CurRootSpot, t.TotalFinishCount);
            p.Boxes(t.BoxInstList);
        }

        /// <summary>The box record carries its own ID.</summary>
        public static void Box(MxNwkPacket p, BoxInst b)
        {
            p.I(b.ID, b.ProtoID, b.TribeInstID, b.Type, b.State, b.BindTargetTypeValue, b.BindTargetID, b.Position, b.DialogID, b.TaskID);
            p.D(b.CreateTimeOA);
            p.Ints(b.ProductIDs);
            p.Ints(b.ProductNums);
        }

        public static void Mission(MxNwkPacket p, MissionInst m)
        {
            p.I(m.ProtoID, m.TribeInstID, m.Type, m.State, m.CurStepValue, m.FinishCount);
            p.D(m.CreateTimeOA, m.CancelTimeOA);
        }

        public static void Order(MxNwkPacket p, OrderInst o)
        {
            p.I(o.ProtoID, o.TribeInstID, o.Type, o.State, o.OrderStateValue, o.OrderTribeInstID);
            p.D(o.CreateTimeOA, o.RejectTimeOA);
            p.I(o.IslandInstID);
            p.Ints(o.ProductIDs);
            p.Ints(o.ProductNums);
            p.Ints(o.RewardIDs);
            p.Ints(o.RewardNums);
        }

        public static void Memo(MxNwkPacket p, MemoInst m)
        {
            p.I(m.ProtoID, m.TribeInstID, m.Type, m.State, m.Point);
            p.D(m.LastOccupyTimeOA, m.LastGetBoxTimeOA);
            p.I(m.PKTribeInstID);
            p.D(m.PKTribeUpdateTimeOA);
            p.I(m.CurRootSpot);
            p.D(m.LastRootTimeOA);
            p.Ints(m.OccupyTribeInstIDs);
            p.Ints(m.LostTribeInstIDs);
            p.Boxes(m.BoxInstList);
        }

        /// <summary>An island's target is brought up to date (the server's part) before it is sent.</summary>
        public static void Island(MxNwkPacket p, IslandInst i)
        {
            i.UpdateIslandStatus();
            p.I(i.ProtoID, i.TribeInstID, i.Type, i.State, i.TargetID, i.Position);
            p.D(i.CreateTime0A);
            p.Ints(i.ProductIDs);
            p.Ints(i.ProductNums);
        }
    }
}
