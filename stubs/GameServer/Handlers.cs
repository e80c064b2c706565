// Stand-in for the login and game servers' request handling: one handler per parser key of the client.
using System;
using System.Collections.Generic;
using System.Linq;
using CroodsLibs;
using MxNetwork;
using static CroodsLibs.LocalData;
using static DBRetType;
using static NetProtocol;

namespace GameServer
{
    public static partial class Server
    {
        /// <summary>
        /// One request: reads its fields in the order the client's Submit wrote them, and the reply
        /// A. The lookups read an instance ID and fail with the matching "not exists" code.
        /// </summary>
        class Req
        {
            public readonly MxNwkPacket Q;
            public MxNwkPacket A = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_ACK);
            readonly int m_channel;

            public Req(MxNwkPacket q, int h) { Q = q; m_channel = h; }

            public int I() { return Q.ReadInt32(); }
            public bool B() { return Q.ReadUInt8() == 1; }
            public float F() { return Q.ReadFloat(); }
            public double D() { return Q.ReadDouble(); }
            public string S() { return Q.ReadString(); }
            public int[] Ints() { int[] v = new int[I()]; for (int i = 0; i < v.Length; i++) v[i] = I(); return v; }

            public Account Acc
            {
                get { Account a; Sessions.TryGetValue(m_channel, out a); return a; }
                set { Sessions[m_channel] = value; }
            }
            public TribeInst My { get { return Acc == null ? null : TribeInfo.Instance.GetTribeInst(Acc.TribeID); } }

            public TribeInst Tribe() { return Need(TribeInfo.Instance.GetTribeInst(I()), NotExistsTribe); }
            public BuildingInst Bld() { return Need(BuildingInfo.Instance.GetBuildingInst(I()), NotExistsBuildingInst); }
            public AvatarInst Ava() { return Need(AvatarInfo.Instance.GetAvatarInst(I()), NotExistsRoleInst); }
            public EquipInst Eqp() { return Need(EquipInfo.Instance.GetEquipInst(I()), NotExistsEquipInst); }
            public FarmInst Frm() { return Need(FarmInfo.Instance.GetFarmInst(I()), NotExistsFarmInst); }
            public CombatInst Cmb() { return Need(CombatInfo.Instance.GetCombatInst(I()), NotExistsCombatInst); }
            public TaskInst Tsk() { return Need(TaskInfo.Instance.GetTaskInst(I()), NotExistsTaskInst); }
            public MissionInst Msn() { return Need(MissionInfo.Instance.GetMissionInst(I()), NotExistsMISSIONInst); }
            public OrderInst Ord() { return Need(OrderInfo.Instance.GetOrderInst(I()), NotExistsOrderInst); }
            public BoxInst Box() { return Need(BoxInfo.Instance.GetBoxInst(I()), NotExistsBoxInst); }
            public IslandInst Isl() { return Need(IslandInfo.Instance.GetIslandInst(I()), NotExistsIslandInst); }

            /// <summary>A tribe's footprint memo (keyed by the tribe's ID), made on first use.</summary>
            public MemoInst Memo()
            {
                int id = I();
                MemoInst m = MemoInfo.Instance.GetMemoInst(id);
                if (m == null && TribeInfo.Instance.GetTribeInst(id) != null)
                {
                    m = new MemoInst { ID = id, TribeInstID = id };
                    MemoInfo.Instance.UpdateMemoInst(m);
                }
                return Need(m, NotExistsMemoInst);
            }
        }

        static T Need<T>(T x, DBRetType code) where T : class
        {
            if (x == null)
            {
                throw new Fail(code);
            }
            return x;
        }

        static int Count<T>(List<T> list) { return list == null ? 0 : list.Count; }

        static Account NewAccount(string name, string password)
        {
            Account a = new Account { ID = ++LastAccountID, Name = name, Password = password };
            Accounts[name] = a;
            return a;
        }

        /// <summary>A new token for the account (the game server accepts it as often as asked), and the server list.</summary>
        static void Login(Req r, Account a)
        {
            string token = Guid.NewGuid().ToString("N");
            Tokens[token] = a;
            r.A.S(token);
            Servers(r);
        }

        /// <summary>One server, this stand-in's game port; no recent servers.</summary>
        static void Servers(Req r)
        {
            r.A.Write(1);
            r.A.Write((byte)1);
            r.A.S("127.0.0.1:" + GamePort);
            r.A.S("127.0.0.1");
            r.A.Write((short)GamePort);
            r.A.Write((sbyte)1);
            r.A.Write(0);
        }

        static void Version(Req r) { r.A.I(CurVersion, MinVersion, CurVersion); }

        /// <summary>
        /// A port or sea route the tribe has opened gets its task instance, the way an empty task
        /// gets one: a finish without stars.
        /// </summary>
        static void OpenTask(TribeInst t, int task_id)
        {
            if (t.FindTaskInstByProtoID(task_id) == null && TaskInfo.Instance.ValidTask(t.ID, task_id))
            {
                TaskInfo.Instance.FinishTask(t.ID, task_id, 0, 0);
            }
        }

        static void GiftCard(Req r)
        {
            TribeInst t = r.Tribe();
            string code = r.S();
            List<StorageInst> list = new List<StorageInst>();
            Dictionary<int, int> items;
            if (Cards.TryGetValue(code, out items) && UsedCards.Add(t.ID + " " + code))
            {
                foreach (KeyValuePair<int, int> kv in items)
                {
                    t.AddStorage(kv.Key, kv.Value);
                    list.Add(new StorageInst(kv.Key, kv.Value) { TribeInstID = t.ID });
                }
            }
            r.A.List(list, Rec.Storage);
        }

        /// <summary>A tribe may be attacked unless its player is on line or someone attacks it already.</summary>
        static bool MayBeAttacked(TribeInst t) { return t != null && !t.IsOnline && t.UnderAttackByTribeInstID <= 0; }

        /// <summary>
        /// An island's rival search, paid as the data layer's: another player's village that may be attacked, the
        /// nearest in grade, comes before the NPC tribe that search picks.
        /// </summary>
        static TribeInst PKRival(IslandInst i, bool use_res)
        {
            TribeInst npc = i.SearchPKTribe(use_res), me = i.MyTribeInst;
            TribeInst p = npc == null ? null : TribeInfo.Instance.TribeInsts.Values.Where(t => t.AccountID > 0 && t.AccountID != me.AccountID && t.ParentID == 0 && MayBeAttacked(t))
                .OrderBy(t => Math.Abs(t.Grade - me.Grade)).FirstOrDefault();
            if (p != null) i.SetTargetID(p.ID);
            return p ?? npc;
        }

        static readonly Dictionary<NetProtocol, Action<Req>> Handlers = new Dictionary<NetProtocol, Action<Req>>
        {
            // login server
            [EVENT_MLS_GET_CURRENT_VERSION] = Version,
            [EVENT_MGS_GET_CURRENT_VERSION] = Version,
            [EVENT_MLS_GET_BOARDCAST_MESSAGE_LIST] = r =>
            {
                int type = r.I();
                List<Note> list = Notes.Where(n => type == 0 || n.Type == type).ToList();
                r.A.Write(list.Count);
                foreach (Note n in list) { r.A.I(n.Id, n.Type); r.A.S(n.Title); r.A.S(n.Content); r.A.S(n.Time); }
            },
            [EVENT_MLS_CREATE_ACCOUNT] = r =>
            {
                string name = r.S(), password = r.S();
                if (name == "") throw new Fail(NameEmpty);
                if (password == "") throw new Fail(PasswordEmpty);
                if (Accounts.ContainsKey(name)) throw new Fail(UserNameExists);
                NewAccount(name, password);
            },
            [EVENT_MLS_VALIDATE_NAME_AND_PASSWORD] = r =>
            {
                string name = r.S(), password = r.S();
                if (name == "") throw new Fail(NameEmpty);
                if (password == "") throw new Fail(PasswordEmpty);
                Account a;
                if (!Accounts.TryGetValue(name, out a)) throw new Fail(UserNameNotExists);
                if (a.Password != password) throw new Fail(PasswordNotRight);
                Login(r, a);
            },
            // a device login: the identifier names the account, made on first use
            [EVENT_MLS_VALIDATE_PHONEIDENTIFIER] = r =>
            {
                string device = r.S();
                Account a;
                Login(r, Accounts.TryGetValue(device, out a) ? a : NewAccount(device, ""));
            },
            [EVENT_MLS_UPDATE_NAME_AND_PASSWOR] = r =>
            {
                string name = r.S(), password = r.S(), device = r.S();
                Account a = Need(Accounts.GetValueOrDefault(device), PhoneIdentifierNotExists);
                if (name != device && Accounts.ContainsKey(name)) throw new Fail(UserNameExists);
                Accounts.Remove(device);
                a.Name = name;
                a.Password = password;
                Accounts[name] = a;
            },
            // an SDK login: the platform token is the account's token
            [EVENT_MLS_GET_SERVERLIST_BY_TOKEN] = r =>
            {
                string token = r.S();
                Account a;
                bool known = Tokens.TryGetValue(token, out a);
                if (!known) Tokens[token] = a = NewAccount(token, "");
                r.A.B(known);
                r.A.Write(a.ID);
                Servers(r);
            },
            [EVENT_MLS_GET_SERVERLIST] = Servers,

            // game server: account and tribe
            [EVENT_MGS_VALIDATE_LOGIN_TOKEN] = r =>
            {
                Account a;
                if (!Tokens.TryGetValue(r.S(), out a)) { r.A.Write(-1); return; }
                r.Acc = a;
                TribeInst t = r.My;
                if (t != null)
                {
                    t.GetOnline();
                    // the rank the tribe logs in with stands for yesterday's closing rank (the rank reward's)
                    TribeInfo.Instance.GetTribeInstIDListByRank(1, int.MaxValue);
                    t.LastRank = t.GetCurRankByStar();
                }
                r.A.Write(a.TribeID);
            },
            [EVENT_MGS_OFFLINE_CLIENTSEND_TO_GAMESERVEROFFLINE] = r => r.My?.GoOffline(),
            [EVENT_MGS_CREATE_TRIBE] = r =>
            {
                Account a = Need(r.Acc, OnlineUserNotExists);
                if (a.TribeID > 0) throw new Fail(UserTribeExists);
                int proto = r.I();
                string name = r.S();
                int parent = r.I(), master = r.I();
                TribeInst t = Need(TribeInfo.Instance.GenerateTribeInst(a.ID, proto, name, parent, master, false), NotExistsTribe);
                a.TribeID = t.ID;
                t.GetOnline();
                r.A.One(t, Rec.Tribe);
            },
            [EVENT_MGS_GET_TRIBEINST_INTEGRATED] = r => r.A.One(Need(r.My, NotExistsTribe), Rec.Tribe),
            [EVENT_MGS_GET_TRIBE_BY_TRIBEID] = r => r.A.One(r.Tribe(), Rec.Tribe),
            [EVENT_MGS_ADD_NEWCHILDTRIBE] = r => r.A.One(r.Tribe().AddNewChildTribe(r.I()), Rec.Tribe),
            [EVENT_MGS_GET_TRIBE_TO_PK] = r =>
            {
                int id = r.I(), grade = r.I(), delta = r.I();
                r.A.One(Need(TribeInfo.Instance.TribeInsts.Values.FirstOrDefault(t => t.ID != id && t.AccountID > 0 && t.ParentID == 0 && Math.Abs(t.Grade - grade) <= delta), NotExistsTribe), Rec.Tribe);
            },
            [EVENT_MGS_CHANGE_TRIBEINSTNAME] = r => r.Tribe().ChangeName(r.S()),
            [EVENT_MGS_CHANGE_TRIBEINST_LORDTRIBE] = r => r.A.B(r.Tribe().ChangeLordTribe(r.I(), r.I())),
            [EVENT_MGS_GATHER_TRIBEINST_TRIBUTE] = r => r.Tribe().GatherTribute(),
            [EVENT_MGS_DO_TRIBEINST_POPGRADEUP] = r => r.A.Write(Count(r.Tribe().DoPopGradeUp())),
            [EVENT_MGS_GET_TRIBEINST_POPGRADEREWARDS] = r => r.A.Write(Count(r.Tribe().GetPopGradeRewards(r.I()))),
            [EVENT_MGS_ADD_TRIBEINST_POWER] = r => r.Tribe().AddPower(r.I(), r.B(), r.B()),
            [EVENT_MGS_USER_TRIBEINST_POWER_BY_BATTLEAVATAR] = r => r.Tribe().UserPowerByBattleAvatar(r.I()),
            [EVENT_MGS_RERESH_TRIBEINST_POWERBYTIME] = r => r.Tribe().RereshPowerByTime(),
            [EVENT_MGS_RERESH_TRIBEINST_CHILDTRIBEPOWERTIME] = r => r.Tribe().RefreshChildTribePowerTime(),
            [EVENT_MGS_ADD_TRIBEINST_EXPBYTYPE] = r => r.Tribe().AddExpByType((TribeExpEvent)r.I(), r.I()),
            [EVENT_MGS_GET_TRIBEINST_IDLISTBYRANK] = r =>
            {
                TribeRankInfo[] list = TribeInfo.Instance.GetTribeInstIDListByRank(r.I(), r.I());
                r.A.Write(list.Length);
                foreach (TribeRankInfo e in list) { r.A.Write(e.TribeInstID); r.A.S(e.Name); r.A.I(e.Rank, e.Star, e.Grade); }
            },
            [EVENT_MGS_GET_TRIBEINST_CURRANKBYSTAR] = r =>
            {
                TribeInst t = r.Tribe();
                TribeInfo.Instance.GetTribeInstIDListByRank(1, int.MaxValue);
                r.A.Write(t.GetCurRankByStar());
            },
            [EVENT_MGS_GET_RANK_REWARD] = r => r.A.List(r.Tribe().GetRankReward(r.I()), Rec.Storage),
            [EVENT_MGS_CHECK_TRIBE_PK_VALIBLE] = r => r.A.B(MayBeAttacked(TribeInfo.Instance.GetTribeInst(r.I()))),
            [EVENT_MGS_TRIBE_USE_GIFTCARD] = GiftCard,
            [EVENT_MGS_ADD_TRIBEEXP_OR_STAR_HUNPO_DIAMOND] = r =>
            {
                TribeInst t = r.Tribe();
                int n = r.I();
                ProductType type = (ProductType)r.Q.ReadUInt8();
                r.A.B(type == ProductType.Diamond ? t.AddDiamond(n) > 0 : type == ProductType.Star ? t.AddStar(n)
                    : type == ProductType.Soul ? t.AddSoul(n) : type == ProductType.TribeExp && t.AddExp(n));
            },
            [EVENT_MGS_ADD_TRIBESTORAGE] = r => r.A.Write(r.Tribe().AddStorage(r.I(), r.I())),
            [EVENT_MGS_ADD_TRIBEMONEY] = r => r.A.Write(r.Tribe().AddMoney(r.I())),
            [EVENT_MGS_ADD_TRIBEWOODS] = r => r.A.Write(r.Tribe().AddWoods(r.I())),
            [EVENT_MGS_FINISH_GOODS_PURCHASE] = r => GoodsInfo.Instance.FinishPurchase(r.I(), r.I()),
            [EVENT_MGS_FINISH_GOODS_PURCHASEWITHDIAMOND] = r => GoodsInfo.Instance.FinishPurchaseWithDiamond(r.I(), r.I()),
            [EVENT_MGS_USE_TRIBE_STORAGEWITHDIAMOND] = r =>
            {
                TribeInst t = r.Tribe();
                Dictionary<int, int> items = new Dictionary<int, int>();
                for (int n = r.I(); n > 0; n--) { int id = r.I(); items[id] = items.GetValueOrDefault(id) + r.I(); }
                t.UseStorageWithDiamond(items);
            },
            [EVENT_MGS_USE_TRIBEINST_WARRIORSTORAGE] = r => r.Tribe().UseWarriorStorage(r.I(), r.I()),
            [EVENT_MGS_BUY_HORSE_BY_TRIBEINSTID_HORSEID] = r => r.Tribe().BuyHorse(r.I(), r.B()),

            // buildings
            [EVENT_MGS_CREATE_BUILDINGINST] = r => r.A.One(Need(BuildingInfo.Instance.GenerateBuildingInst(r.Tribe().ID, r.I(), r.I(), BuildingInstState.Idle), NotExistsBuilding), Rec.Building),
            [EVENT_MGS_CREATE_TRIBEINST_NEWBUILDING] = r =>
            {
                TribeInst t = r.Tribe();
                int id = r.I(), position = r.I();
                ProductData cost;
                if (r.B() && !(LocalDataManager.Instance.DataBank.ProductDB.TryGetValue(id, out cost) && t.UseStorage(cost.ProduceResources))) throw new Fail(ResourceNumNotEnough);
                r.A.One(Need(BuildingInfo.Instance.GenerateBuildingInst(t.ID, id, position, BuildingInstState.InBuild), NotExistsBuilding), Rec.Building);
            },
            [EVENT_MGS_GET_BUILDINGINST_BY_INSTID] = r => r.A.One(r.Bld(), Rec.Building),
            [EVENT_MGS_CANCEL_BUILDING] = r => r.A.B(BuildingInfo.Instance.CancelBuilding(r.I())),
            [EVENT_MGS_FINISH_BUILDINGIMMEDIATELY] = r => r.Bld().FinishBuildImmediately(),
            [EVENT_MGS_EXCHANGE_BUILDINGPOSITION] = r => BuildingInfo.Instance.ExchangeBuilingPosition(r.I(), r.I()),
            [EVENT_MGS_START_BUILDINGUPGRADE] = r => r.Bld().StartUpgrade(r.B()),
            [EVENT_MGS_FINISH_BUILDINGUPGRADING] = r => r.Bld().FinishUpgradingImmediately(),
            [EVENT_MGS_CHANGE_BUILDINGMAKEUP] = r => r.Bld().ChangeMakeup(r.I()),
            [EVENT_MGS_DO_BUILDINGINST_UPGRADEBYDIAMOND] = r => r.A.B(r.Bld().DoUpgradeByDiamond()),
            [EVENT_MGS_ADD_BUILDINGINSTSTORAGE] = r => r.A.Write(r.Bld().AddStorage(r.I(), r.I())),
            [EVENT_MGS_CHANGE_BUILDINGINSTSTATE] = r => r.A.B(r.Bld().ChangeState((BuildingInstState)r.I())),
            [EVENT_MGS_CHANGE_BUILDINGINST_BINDFIGHTERID] = r => r.A.B(r.Bld().ChangeBindFighterID(r.I())),
            [EVENT_MGS_CHANGE_BUILDINGINST_PRODUCTID] = r => r.Bld().ChangeProductID(r.I()),
            [EVENT_MGS_ADD_BUILDINGINST_PRODUCTSLOT] = r => r.Bld().InsertProductSlot(r.I(), r.B()),
            [EVENT_MGS_ADD_BUILDINGINST_WARRIORSLOT] = r => r.Bld().InsertWarriorSlot(r.I(), r.I(), r.B()),
            [EVENT_MGS_START_BUILDINGINST_PRODUCE] = r => r.Bld().StartProduce(r.B()),
            [EVENT_MGS_FINISH_BUILDINGINST_PRODUCE] = r => r.Bld().FinishProduce(r.B()),
            [EVENT_MGS_TRY_BUILDINGINST_PRODUCEWITHMINE] = r => r.Bld().TryProduceWithMine(),
            [EVENT_MGS_FINISH_BUILDINGINST_FINISHPRODUCEALL] = r => r.Bld().FinishProduceAll(),
            [EVENT_MGS_GET_STORAGEINST_BY_INSTID] = r => r.A.One(Need(StorageInfo.Instance.GetStorageInst(r.I()), NotExistsBuildingInst), Rec.Storage),
            [EVENT_MGS_GET_GATHERSTORAGE_TO_TRIBE] = r => r.Bld().GatherStorageToTribe(r.I(), r.I()),
            [EVENT_MGS_GET_ALLGATHERSTORAGE_TO_TRIBE] = r => r.Bld().GatherAllStorageToTribe(),
            [EVENT_MGS_USE_BUILDINGINST_STORAGE] = r => r.Bld().UseStorage(r.I(), r.I()),
            [EVENT_MGS_REMOVE_REDUCEITEMPRODUCEQUEUE] = r => r.Bld().ReduceItemInProduceQueue(r.I(), r.B()),
            [EVENT_MGS_RECRUIT_BUILDINGINST_BOSSTOBIND] = r => r.A.One(r.Bld().RecruitBossToBind(r.I(), r.B()), Rec.Role),
            [EVENT_MGS_RECYCLE_BUILDINGINST_BINDBOSS] = r => r.Bld().RecycleBindBoss(),

            // avatars and equipment
            [EVENT_MGS_CREATE_ROLEINST] = r => r.A.One(Need(AvatarInfo.Instance.GenerateAvatarInst(r.I(), r.I(), r.I()), NotExistsRoleID), Rec.Role),
            [EVENT_MGS_GET_ROLEINST_BY_INSTID] = r => r.A.One(r.Ava(), Rec.Role),
            [EVENT_MGS_START_AVATARUPGRADINGBYTIME] = r => r.Ava().StartUpgradingByTime(r.B()),
            [EVENT_MGS_FINISH_AVATARUPGRADINGIMMEDIATELY] = r => r.A.B(r.Ava().FinishUpgradingImmediately()),
            [EVENT_MGS_DO_AVATARINST_EVOLUTIONSKILL] = r => r.Ava().EvolutionSkill(r.I(), r.B()),
            [EVENT_MGS_STUDY_AVATARINSTSKILL] = r => r.Ava().StudySkill(r.I(), r.B()),
            [EVENT_MGS_FORGET_AVATARINSTSKILL] = r => r.Ava().ForgetSkill(r.I()),
            [EVENT_MGS_RESET_AVATARINSTSKILLTREE] = r => r.Ava().ResetSkillTree(r.I()),
            [EVENT_MGS_UP_AVATARINST_UPGRADESKILL] = r => r.Ava().UpgradeSkill(r.I(), r.B()),
            [EVENT_MGS_ADD_AVATARINSTPRODUCEDCOUNT] = r => r.Ava().AddProducedCount(),
            [EVENT_MGS_CHANGE_HORSE_BY_AVATARINSTID_HORSEID] = r => r.Ava().ChangeHorse(r.I()),
            [EVENT_MGS_CREATE_EQUIPINST] = r =>
            {
                int proto = r.I(), tribe = r.I();
                AvatarInst a = r.Ava();
                EquipData data = Need(LocalDataManager.Instance.DataBank.EquipDB.GetValueOrDefault(proto), NotExistsEquip);
                EquipInst e = new EquipInst { ID = CommonManager.Instance.GetLastInstID(), ProtoID = proto, TribeInstID = tribe, Type = data.Type, Grade = 1, RoleInstID = a.ID };
                a.UpdateAvatarEquip(e);
                EquipInfo.Instance.UpdateEquipInst(e);
                r.A.One(e, Rec.Equip);
            },
            [EVENT_MGS_GET_EQUIPINST_BY_INSTID] = r => r.A.One(r.Eqp(), Rec.Equip),
            [EVENT_MGS_START_EQUIPUPGRADE] = r => r.A.B(r.Eqp().Upgrade(r.B())),
            [EVENT_MGS_START_EQUIPEVOLUTION] = r => r.A.B(r.Eqp().Evolution(r.B())),

            // farms: a plot is made when the player first clears its weeds
            [EVENT_MGS_CREATE_FARMINST] = r =>
            {
                FarmInst f = FarmInfo.Instance.GenerateFarmInst(r.Tribe().ID, r.I(), r.I());
                if (!f.DoWeeds(true)) f.DoWeeds(false);
                r.A.One(f, Rec.Farm);
            },
            [EVENT_MGS_GET_FARMINST_BY_INSTID] = r => r.A.One(r.Frm(), Rec.Farm),
            [EVENT_MGS_SEEDING_FARMINST] = r => r.Frm().SeedingFarm(r.I()),
            [EVENT_MGS_CHANGE_FARMINSTSTATE] = r => r.Frm().ChangeState((FarmBlockState)r.I()),
            [EVENT_MGS_FINISH_FARMINST_GROWNUPIMMEDIATELY] = r => r.Frm().GrownUpImmediately(),
            [EVENT_MGS_DO_FARMINSTWEEDS] = r => r.Frm().DoWeeds(r.B()),
            [EVENT_MGS_GATHER_FARMINST_BY_FARMINSTID] = r => r.Frm().GatherFarm(),

            // combats and their recorded actions
            [EVENT_MGS_CREATE_COMBATINST] = r =>
            {
                int tribe = r.I(), target = r.I();
                double start = r.D();
                CombatType type = (CombatType)r.I();
                CombatInst c = Need(CombatInfo.Instance.GenerateCombatInst(type, tribe, target, start, r.I()), NotExistsCombatInst);
                // a raid holds its target until it is finished (FinishCombat ends it)
                if (type == CombatType.PK || type == CombatType.Island) c.TargetTribeInst?.StartUnderAttack(tribe);
                r.A.One(c, Rec.Combat);
            },
            [EVENT_MGS_FINISH_COMBATINST] = r => r.A.List(r.Cmb().FinishCombat(r.F(), r.B(), r.I(), r.I()), Rec.Storage),
            [EVENT_MGS_GET_COMBATINST] = r => r.A.One(r.Cmb(), Rec.Combat),
            [EVENT_MGS_UPDATE_COMBAT_AVATARINSTS] = r => r.Cmb().UpdateAvatarInsts(r.Ints(), r.Ints(), r.Ints()),
            [EVENT_MGS_GET_COMBATINST_DEFENCEREWARDS] = r => r.A.Pairs(r.Cmb().GetDefenceRewards()),
            [EVENT_MGS_DO_CHECK_COMBAT_INFO] = r => r.Cmb().DoCheckInfo(),
            [EVENT_MGS_CREATE_ACTIONINST] = r =>
            {
                ActionInst a = new ActionInst { ID = CommonManager.Instance.GetLastInstID(), TribeInstID = r.I(), CombatInstID = r.I(), ActionTime = r.F(),
                    ActionTypeValue = r.I(), TargetID = r.I(), TargetObjcetID = r.I(), TargetPosX = r.F() };
                ActionInfo.Instance.UpdatgeActionInst(a, false);
                CombatInfo.Instance.GetCombatInst(a.CombatInstID)?.UpdateActionInst(a);
                r.A.One(a, Rec.Action);
            },
            [EVENT_MGS_GET_ACTIONINST] = r => r.A.One(Need(ActionInfo.Instance.GetActionInst(r.I(), false), NotExistsActionInst), Rec.Action),

            // tasks, boats and islands
            [EVENT_MGS_FINISH_TASKINST] = r => r.A.One(Need(TaskInfo.Instance.FinishTask(r.I(), r.I(), r.I(), r.I()), NotExistsTaskInst), Rec.Task),
            [EVENT_MGS_GET_TASKINST] = r => r.A.One(TaskInfo.Instance.GetTaskInst(r.I()), Rec.Task),
            [EVENT_MGS_GET_TASKINST_BYTRIBEINSTANDPROTO] = r => r.A.One(r.Tribe().FindTaskInstByProtoID(r.I()), Rec.Task),
            [EVENT_MGS_REFRESH_TRIBEINST_TASKBATTLES] = r => r.A.List(r.Tribe().RefreshTaskBattles(), Rec.Task),
            [EVENT_MGS_GET_REFRESHPKTRIBEINST_BY_TASKINSTID] = r => r.A.One(r.Tsk().RefreshPKTribeInst(), Rec.Tribe),
            [EVENT_MGS_FINISH_COMBATPKTRIBE_BY_TASKID_COMBATID] = r => r.A.Pairs(r.Tsk().FinishCombatPKTribe(r.I())),
            [EVENT_MGS_REFRESH_TASKINST_ENERMYTRIBE] = r => r.A.Write(r.Tsk().RefreshEnermyTribe(r.B())),
            [EVENT_MGS_FINISH_TASKINST_COMBATTASKNPC] = r => r.A.Write(Count(r.Tsk().FinishCombatTaskNPC(r.I()))),
            [EVENT_MGS_RESET_TASKINST_BOATCOUNT] = r => r.A.B(r.Tsk().ResetBoatCount(r.B())),
            [EVENT_MGS_START_TASKINST_BOATMODE] = r => r.A.B(r.Tsk().StartBoatMode()),
            [EVENT_MGS_GO_TASKINST_FOWARDBOAT] = r => r.A.Write(r.Tsk().GoForwardBoat()),
            [EVENT_MGS_DO_TASKINST_VALIDBOATROOT] = r => { TribeInst t = r.Tribe(); int id = r.I(); OpenTask(t, id); r.A.B(TaskInfo.Instance.ValidBoatRoot(t.ID, id)); },
            [EVENT_MGS_DO_TASKINST_VALIDBOATPORT] = r =>
            {
                TribeInst t = r.Tribe();
                int id = r.I();
                // the port opens with its sea routes, which the client fetches after this reply
                OpenTask(t, id);
                foreach (TaskData d in LocalDataManager.Instance.DataBank.GetTasksByParent(id)) OpenTask(t, d.ID);
                r.A.B(TaskInfo.Instance.ValidTask(t.ID, id));
            },
            [EVENT_MGS_GET_ISLANDINST_BY_INSTID] = r => r.Isl(),
            [EVENT_MGS_SUBMIT_ISLANDINST_PRODUCTS] = r => r.Isl().SubmitProducts(r.B()),
            [EVENT_MGS_GET_ISLANDINST_REWARDS] = r => r.A.Pairs(r.Isl().GetRewards()),
            [EVENT_MGS_SEARCH_ISLANDINST_PKTRIBE] = r => r.A.One(PKRival(r.Isl(), r.B()), Rec.Tribe),
            [EVENT_MGS_GET_ISLANDSINST_BYTRIBEINST] = r => r.A.List(IslandInfo.Instance.GetIslandsByTribe(r.I(), r.I()), Rec.Island),
            [EVENT_MGS_GET_ISLANDINST_BYTRIBEANDPOSITION] = r => r.A.One(IslandInfo.Instance.GetIslandByTribeAndPosition(r.I(), r.I(), r.I()), Rec.Island),

            // missions
            [EVENT_MGS_CREATE_MISSIONINST] = r => r.A.One(Need(MissionInfo.Instance.GenerateMissionInst(r.I(), r.I()), NotExistsMISSIONInst), Rec.Mission),
            [EVENT_MGS_GET_MISSIONINST] = r => r.A.One(r.Msn(), Rec.Mission),
            [EVENT_MGS_GET_CURRENT_MISSIONINST_LIST] = r => r.A.List(r.Tribe().RefreshCurrentMissionInstList(), Rec.Mission),
            [EVENT_MGS_ADD_MISSIONINST_FINISHCOUNT] = r => r.Msn().AddFinishCount(r.I()),
            [EVENT_MGS_CHANGE_MISSIONINSTSTEP] = r => r.Msn().ChangeMissionStep((MissionStep)r.I()),
            [EVENT_MGS_GET_MISSIONINSTREWARD] = r => r.A.B(r.Msn().GetReward()),
            [EVENT_MGS_CLEAR_MISSIONINST_FINISHCOUNT] = r => r.Msn().ClearFinishCount(),

            // orders
            [EVENT_MGS_CREATE_ORDERINST] = r => r.A.One(Need(OrderInfo.Instance.GenerateOrderInst(r.I(), r.I(), (OrderType)r.Q.ReadUInt8()), NotExistsOrderInst), Rec.Order),
            [EVENT_MGS_GET_ORDERINST_BY_INSTID] = r => r.A.One(r.Ord(), Rec.Order),
            [EVENT_MGS_REMOVE_ORDERINST_BY_INSTID] = r => OrderInfo.Instance.RemoveOrderInst(r.I(), r.B()),
            [EVENT_MGS_CHANGE_ORDERINST_BY_INSTID] = r => r.Ord().ChangeStatus((OrderState)r.I()),
            [EVENT_MGS_FINISH_ORDERINST_ORDER] = r => r.A.Write(Count(r.Ord().FinishOrder(r.B(), r.I()))),

            // reward boxes and the footprint memo
            [EVENT_MGS_GET_BOXINST_BY_TRIBEINSTID] = r => r.A.Boxes(r.Memo().BoxInstList),
            [EVENT_MGS_GET_BOXINST_BY_BOXINSTID] = r => Rec.Box(r.A, r.Box()),
            [EVENT_MGS_GET_BOXINSTREWARD_BY_BOXINSTID] = r => { r.Tribe(); r.A.Pairs(r.Box().GetRewards()); },
            [EVENT_MGS_GET_BOXINSTREWARD_BY_MEMOINFO] = r => r.A.Pairs(MemoInfo.Instance.GetRewardByBoxInst(r.I(), r.I())),
            [EVENT_MGS_GET_BOXINST_REWARDS] = r => r.A.Pairs(r.Box().GetRewards()),
            [EVENT_MGS_SUBMIT_BOXINST_PRODUCTS] = r => r.Box().SubmitProducts(r.B()),
            [EVENT_MGS_REMOVE_BOXINST_BY_BOXINSTID] = r => BoxInfo.Instance.RemoveBoxInst(r.I()),
            [EVENT_MGS_GET_BOXINST_REFRESHPKTRIBE_BY_BOXINSTID] = r => r.A.One(r.Box().RefreshPKChildTribeInst(), Rec.Tribe),
            [EVENT_MGS_GET_LOSTTRIBEIDS_BY_MEMOINFO] = r => r.Memo(),
            [EVENT_MGS_GET_OCCUPYTRIBEIDS_BY_MEMOINFO] = r => r.Memo(),
            [EVENT_MGS_GET_PKTRIBEINST_BY_MEMOINFO] = r => r.A.One(r.Memo().GetPKTribeInst(r.B()), Rec.Tribe),
            [EVENT_MGS_GET_CURPKREWARDS_BY_MEMOINFO] = r => r.A.Pairs(r.Memo().GetCurPKRewards()),
            [EVENT_MGS_FINISH_COMBATPKTRIBE_BY_MEMOINFO] = r => r.Memo().FinishCombatPKTribe(r.I()),
            [EVENT_MGS_GET_MEMOINST_BY_MEMOINSTID] = r => r.A.One(r.Memo(), Rec.Memo),
            [EVENT_MGS_GET_CURROOTSPOT_BY_MEMOINSTID] = r => r.Memo().GetCurRootSpot(),
            [EVENT_MGS_ADD_MEMOINST_ROOTBOXINSTS] = r => r.Memo().GenerateRootBoxInsts(r.I()),
            [EVENT_MGS_GO_MEMOINST_FORWARDROOT] = r =>
            {
                MemoInst m = r.Memo();
                BoxInst[] boxes = m.GoForwardRoot(r.B());
                r.A.Write(m.PKTribeInstID);
                r.A.Boxes(boxes);
            },
        };
    }
}
