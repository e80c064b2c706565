/*
 * Models one placed building of a tribe: its grade, state, timestamps, a warehouse of finished
 * goods and a production queue, with all stats read from LocalDataManager's static tables. Most
 * stats are the building's base data plus the growth row for its current grade, if one exists.
 * Production runs as a queue: InsertProductSlot or InsertWarriorSlot add slots, StartProduce sets
 * ProductID from the head slot, and FinishProduce stores one unit and removes one from the head.
 * Construction and upgrades move MyState through ChangeState, and times are stored as OLE
 * Automation doubles compared against CommonManager's clock. Changes are announced through static
 * delegates on this class and on BuildingInfo, which all instances share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace CroodsLibs
{
    /// <summary>
    /// ProtoID, Type, State, ID, TribeInstID and MyTribeInst are not declared here and come from
    /// the base; Type and State are plain ints that MyType and MyState cast to enums.
    /// </summary>
    public class BuildingInst : BaseInst
    {
        /// <summary>
        /// Static, so one subscriber list serves every building and handlers tell buildings apart
        /// by the instance argument; every raise below checks for null first.
        /// </summary>
        public delegate void DgtOnBuldingInstUpdate(BuildingInst inst);
        public static DgtOnBuldingInstUpdate OnBuildingInstUpdate;

        public delegate void DgtOnBuldingInstStartProduce(BuildingInst inst);
        public static DgtOnBuldingInstStartProduce OnBuldingInstStartProduce;

        /// <summary>
        /// product_id is the ProductID captured before FinishProduce resets it to 0, so handlers
        /// still learn what was made.
        /// </summary>
        public delegate void DgtOnBuldingInstFinishProduce(BuildingInst inst, int product_id);
        public static DgtOnBuldingInstFinishProduce OnBuldingInstFinishProduce;

        /// <summary>
        /// res maps each output resource id to the amount actually stored, which can be lower than
        /// the table amount when the warehouse runs out of room.
        /// </summary>
        public delegate void DgtOnBuldingAutoAddStorage(BuildingInst inst, int org_prod_id, Dictionary<int, int> res);
        public static DgtOnBuldingAutoAddStorage OnBuldingAutoAddStorage;

        /// <summary>
        /// return_money is the same flag ReduceItemInProduceQueue was called with, so handlers know
        /// whether costs went back to the tribe.
        /// </summary>
        public delegate void DgtOnBuldingInstReduceQueueNum(BuildingInst inst,
                        StorageInst slot, bool return_money);
        public static DgtOnBuldingInstReduceQueueNum OnBuldingInstReduceQueueNum;

        /// <summary>
        /// fighter_id is 0 when the building is being unbound, as RecycleBindBoss does.
        /// </summary>
        public delegate void DgtOnBuldingInstChangeBindFighter(BuildingInst inst, int fighter_id);
        public static DgtOnBuldingInstChangeBindFighter OnBuldingInstChangeBindFighter;


        /// <summary>
        /// Starts at 1, and GradeGrowthData returns null at grade 1, so a new building uses base
        /// data alone; Upgrade increments it.
        /// </summary>
        public int Grade = 1;
        public int Position;
        public int Style = 1;

        public int RoleID;
        /// <summary>
        /// Ten fixed slots where 0 marks an empty one; AddMakeup fills the first 0 and RemoveMakeup
        /// writes 0 back.
        /// </summary>
        public int[] Makeups = new int[10];
        /// <summary>
        /// Id of what is being made now, 0 when nothing is in production; for warrior, boss idol
        /// and technology buildings it holds an avatar instance id instead of a product id.
        /// </summary>
        public int ProductID;
        /// <summary>
        /// Extra queue slots on top of the base and grade values; PlusQueueNum raises it one at a
        /// time up to the table maximum.
        /// </summary>
        public int ExtQueueNum;
        public bool IsUpgrading;            // 在升级中

        public double CreateTimeOA;      // 创建时间，建造时间，生产的起始时间
        /// <summary>
        /// Also the start of the accumulation window for TryProduceWithMine, which is why gathering
        /// from a full building and collecting mine output reset it.
        /// </summary>
        public double StartWorkTimeOA;      // 建造并生产的开始时间
        public double StartUpgradeTimeOA;   // 升级开始时间

        public int BindFighterInstID;        // 绑定的勇士ID，或领地boss，或技术boss
        public float BindFighterDelayTime;    // 捆绑勇士延期时间
        
        /// <summary>
        /// When non-zero it replaces MyData.ProduceCount in CurProduceCount; the grade bonus is
        /// still added on top.
        /// </summary>
        public int ProduceCount;            // 有些建筑与生产间隔相关

        /// <summary>
        /// 进入的物品队列，只有背包和房子里有
        /// </summary>
        public List<StorageInst> ProductQueueList = new List<StorageInst>();

        /// <summary>
        /// 建筑生产的产品线
        /// </summary>
        public List<StorageInst> Products = new List<StorageInst>();

        /// <summary>
        /// Product storage ID list, no use
        /// </summary>
        public List<int> ProductStorageIDList = new List<int>();

        /// <summary>
        /// Cache Product queue storage ID, no use
        /// </summary>
        public List<int> ProductQueueIDList = new List<int>();

        /// <summary>
        /// Cached result of ProduceTime; 0 or less means not yet computed, and ChangeProductID
        /// clears it so a new product gets its own time.
        /// </summary>
        float m_cur_produce_time;
        /// <summary>
        /// -1 means MaxStorage must be recomputed; Upgrade sets it back to -1 so the new grade's
        /// storage bonus is picked up.
        /// </summary>
        int m_max_storage = -1;

        public BuildingInst()
        {
        }


        /// <summary>
        /// Looked up on every access and not cached, so table changes are seen at once.
        /// </summary>
        public LocalData.BuildingData MyData
        {
            get
            {
                return LocalDataManager.Instance.DataBank.BuildingDB[ProtoID];
            }
        }

        public DateTime CreateTime
        {
            get { return DateTime.FromOADate(CreateTimeOA); }
        }

        public DateTime StartWorkTime
        {
            get { return DateTime.FromOADate(StartWorkTimeOA); }
        }

        public DateTime StartUpgradeTime
        {
            get { return DateTime.FromOADate(StartUpgradeTimeOA); }
        }


        /// <summary>
        /// 取得总数量
        /// </summary>
        public int CurStorage
        {
            get
            {
                // Counts the warehouse space in use: product 12 and products typed Spirit or DNA
                // are skipped, so they never fill the building. Example: entries of 30 wood and 5
                // DNA give 30.
                int count = 0;
                for (int i = 0; i < Products.Count; i++)
                {
                    StorageInst inst = Products[i];
                    if (inst.ProductID == 12)
                    {
                        continue;
                    }
                    // Ids missing from ProductDB are not skipped and count toward the total.
                    if (LocalDataManager.Instance.DataBank.ProductDB.ContainsKey(inst.ProductID))
                    {
                        LocalData.ProductData pdata = LocalDataManager.Instance.DataBank.ProductDB[inst.ProductID];
                        if (pdata.MyType == LocalData.ProductType.Spirit
                                || pdata.MyType == LocalData.ProductType.DNA)
                        {
                            continue;
                        }
                    }

                    count += inst.Count;
                }
                return count;
            }
        }


        //升级时间
        public float UpgradeTime
        {
            get
            {
                // Takes the next grade's NeedTime, so at the top grade, where no row exists, the
                // upgrade time is 0.
                LocalData.BuildingGradeGrowthData data = GetUpgradeData();
                return data != null ? data.NeedTime : 0;
            }
        }


        public LocalData.BuildingType MyType
        {
            get
            {
                return (LocalData.BuildingType)Type;
            }
            set
            {
                Type = (int)value;
            }
        }


        public BuildingInstState MyState
        {
            get
            {
                return (BuildingInstState)State;
            }
            set
            {
                State = (int)value;
            }
        }

        /// <summary>
        /// 队列长度，包括增加的
        /// </summary>
        public int QueueNum
        {
            get
            {
                // Example: base 2, ExtQueueNum 1 and grade growth 1 give a queue of 4.
                int num = MyData.QueueNum + ExtQueueNum;
                if (GradeGrowthData != null)
                {
                    num += GradeGrowthData.QueueNum;
                }
                return num;
            }
        }


        public float CurHP
        {
            get
            {
                // Only the current grade's growth row is added, not a sum over all grades up to
                // it.
                float hp = MyData.HP;
                if (GradeGrowthData != null)
                {
                    hp += GradeGrowthData.HP;
                }
                return hp;
            }
        }


        public float CurAtt
        {
            get
            {
                float att = MyData.Att;
                if (GradeGrowthData != null)
                {
                    att += GradeGrowthData.Att;
                }
                return att;
            }
        }

        public int CurProduceCount
        {
            get
            {
                // Example: ProduceCount 0, base 60 and grade growth 20 give 80; with ProduceCount
                // 40 the base is ignored and the result is 60.
                int cnt = ProduceCount;
                if (cnt == 0)
                {
                    cnt = MyData.ProduceCount;
                }
                if (GradeGrowthData != null)
                {
                    cnt += GradeGrowthData.ProduceCount;
                }

                return cnt;
            }
        }


        /// <summary>
        /// 当前生产速度加速
        /// </summary>
        public float CurProduceSpeedUp
        {
            get
            {
                // A fraction later used as a (1 - speed_up) multiplier: 0.2 means production takes
                // 80% of the table time.
                float speed_up = MyData.ProduceSpeedUp;
                if (GradeGrowthData != null)
                {
                    speed_up += GradeGrowthData.ProduceSpeedUp;
                }
                return speed_up;
            }
        }


        /// <summary>
        /// 生产时间，变成了四位数
        /// !!注意，这个值是经过科技树加速计算的
        /// </summary>
        public virtual float ProduceTime
        {
            get
            {
                // Computed once per ProductID and cached; if no branch matches the value stays 0
                // and is recomputed on each read. Example: table time 100 with speed-up 0.25 gives
                // 75.
                if (m_cur_produce_time <= 0 && ProductID > 0)
                {
                    // For boss idol and technology buildings the time is the bound avatar's
                    // TotalUpgradeTime, with no speed-up applied.
                    if (ProtoID == CommonManager.Instance.BossIdolProtoID
                        || ProtoID == CommonManager.Instance.TechnologyProtoID)
                    {
                        AvatarInst avt = AvatarInfo.Instance.GetAvatarInst(ProductID);
                        m_cur_produce_time = avt.TotalUpgradeTime;
                    }
                    // A warrior building's ProductID is the avatar instance in training: its proto's time.
                    else if (ProtoID == CommonManager.Instance.WarriorProtoID && AvatarInfo.Instance.GetAvatarInst(ProductID) != null)
                    {
                        m_cur_produce_time = LocalDataManager.Instance.DataBank.ProductDB[AvatarInfo.Instance.GetAvatarInst(ProductID).ProtoID].ProduceTime * (1 - CurProduceSpeedUp);
                    }
                    else if (LocalDataManager.Instance.DataBank.ProductDB.ContainsKey(ProductID))
                    {
                        // Normal products: table time scaled by the building's speed-up.
                        LocalData.ProductData pdata = LocalDataManager.Instance.DataBank.ProductDB[ProductID];
                        m_cur_produce_time = pdata.ProduceTime * (1 - CurProduceSpeedUp);
                    }
                }
                return m_cur_produce_time;
            }
        }


        //升级数据
        public LocalData.BuildingGradeGrowthData GradeGrowthData
        {
            get
            {
                // Returns null for grade 1 or for a grade with no row, and every stat getter
                // treats null as no bonus.
                if (LocalDataManager.Instance.DataBank.BuildingGradeGrowthDB.ContainsKey(ProtoID))
                {
                    Dictionary<int, LocalData.BuildingGradeGrowthData> dict
                        = LocalDataManager.Instance.DataBank.BuildingGradeGrowthDB[ProtoID];
                    if (Grade > 1 && dict.ContainsKey(Grade))
                    {
                        return dict[Grade];
                    }
                }
                return null;
            }
        }


        /// <summary>
        /// 取得升级剩余时间
        /// </summary>
        public float RemainUpgradeTime
        {
            get
            {
                if (MyState == BuildingInstState.Upgrade)
                {
                    // Not clamped at 0, so once the elapsed time passes UpgradeTime the result
                    // goes negative; FinishUpgradingImmediately relies only on it being below 3.
                    float tm = UpgradeTime - CurUpgradeTime;
                    return tm;
                }
                return 0;
            }
        }

        /// <summary>
        /// 当前建造时间，在建状态时使用
        /// </summary>
        public float CurUpgradeTime
        {
            get
            {
                float cur_tm = 0;
                if (MyState == BuildingInstState.Upgrade)
                {
                    // Measured on CommonManager's clock rather than the system clock, from the
                    // moment StartUpgrade recorded.
                    cur_tm = (float)((CommonManager.Instance.CurDateTime - StartUpgradeTime).TotalSeconds);
                }
                return cur_tm;
            }
        }


        /// <summary>
        /// 物品仓库的总量
        /// </summary>
        public int MaxStorage
        {
            get
            {
                // Computed on first read and cached. Example: base storage 100 plus a grade bonus
                // of 50 gives 150 until Upgrade clears the cache.
                if (m_max_storage < 0)
                {
                    LocalData.BuildingData bdata = LocalDataManager.Instance.DataBank.BuildingDB[ProtoID];
                    m_max_storage = bdata.Storage;

                    LocalData.BuildingGradeGrowthData grade_growth = GradeGrowthData;
                    if (grade_growth != null)
                    {
                        if (grade_growth.Storage != 0)
                        {
                            m_max_storage += grade_growth.Storage;
                        }
                    }
                }
                return m_max_storage;
            }
        }


        /// <summary>
        /// 取得所有的产品
        /// </summary>
        /// <returns>Count</returns>
        public int GatherAllStorageToTribe()
        {
            // Returns the total moved to the tribe. The loop is stable because UseStorage lowers
            // counts but never removes entries from Products.
            int cnt = 0;
            for (int i = 0; i < Products.Count; i++)
            {
                StorageInst inst = Products[i];
                cnt += GatherStorageToTribe(inst.ProductID, inst.Count);
            }
            return cnt;
        }


        /// <summary>
        /// 取得物品
        /// 采集1个产品只增加1的采集Exp
        /// </summary>
        /// <param name="product_id"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public int GatherStorageToTribe(int product_id, int count)
        {
            int gather_cnt = 0;
            // Nothing happens unless the building has a tribe and a single entry holds at least
            // count of this product.
            if (count > 0 && MyTribeInst != null && ValidStorage(product_id, count))
            {
                // The tribe may accept fewer than requested, and only that accepted amount is
                // later taken from the building.
                gather_cnt = MyTribeInst.AddStorage(product_id, count);
                if (gather_cnt > 0)
                {
                    // Runs before UseStorage, so it tests whether the building was full before
                    // this gather; a full production building restarts its work timer so the time
                    // spent full yields no output in TryProduceWithMine.
                    if (CurStorage >= MaxStorage && MyType == LocalData.BuildingType.Production)
                    {
                        StartWorkTimeOA = CommonManager.Instance.CurDateTimeOA;
                    }
                }
                UseStorage(product_id, gather_cnt);

                if (MyTribeInst != null)
                {
                    // Products 4 and 5 earn GatherGoods experience and all others GatherProducts,
                    // one point per unit gathered.
                    if(product_id == 4
                            || product_id == 5)
                    {
                        MyTribeInst.AddExpByType(LocalData.TribeExpEvent.GatherGoods, gather_cnt);
                    }
                    else
                    {
                        MyTribeInst.AddExpByType(LocalData.TribeExpEvent.GatherProducts, gather_cnt);
                    }
                }
            }
            return gather_cnt;
        }


        /// <summary>
        /// 增加物品
        /// </summary>
        /// <param name="product_id"></param>
        /// <param name="count"></param>
        /// <returns>增加的数量</returns>
        public int AddStorage(int product_id, int count)
        {
            // Adds up to the free capacity and returns what was actually stored. Auto-resource
            // products are not stored themselves: each of their ProduceResources is added by a
            // recursive call at its table amount, and count is ignored.
            bool auto_res = false;
            int added_cnt = 0;
            // Computed once for this call; in the auto-resource branch each recursive call
            // recomputes its own remaining space as earlier outputs fill it.
            int cur_remain_store = MaxStorage - CurStorage;
            if (cur_remain_store > 0)
            {
                LocalData.ProductData pdata = null;
                if (LocalDataManager.Instance.DataBank.ProductDB.ContainsKey(product_id))
                {
                    pdata = LocalDataManager.Instance.DataBank.ProductDB[product_id];

                    if (pdata.AutoResources)
                    {
                        auto_res = true;
                    }
                }

                if (auto_res)
                {
                    int cnt = 0;
                    Dictionary<int, int> res = new Dictionary<int, int>();
                    //产出的材料
                    foreach (KeyValuePair<int, int> kv in pdata.ProduceResources)
                    {
                        if (kv.Key > 0 && kv.Value > 0)
                        {
                            // Keys come from a dictionary, so res.Add cannot collide; v can be 0
                            // once the warehouse is full.
                            int v = AddStorage(kv.Key, kv.Value);
                            res.Add(kv.Key, v);
                            cnt += v;
                        }
                    }


                    if (OnBuldingAutoAddStorage != null)
                    {
                        OnBuldingAutoAddStorage(this, product_id, res);
                    }

                    added_cnt = cnt;


                }
                else
                {
                    //处理产品容量问题
                    if (count > cur_remain_store)
                    {
                        count = cur_remain_store;
                    }

                    bool cur_product_exist = false;
                    // Merges into the first entry of the same product and persists it.
                    for (int i = 0; i < Products.Count; i++)
                    {
                        StorageInst inst = Products[i];
                        if (inst.ProductID == product_id)
                        {
                            inst.Count += count;
                            cur_product_exist = true;

                            inst.UpdateToDB();
                            break;
                        }
                    }

                    if (!cur_product_exist)
                    {
                        // A new building storage entry is generated instead; this method does not
                        // append it to Products itself.
                        StorageInfo.Instance.GenerateStorageInst(TribeInstID, ID,
                            StorageType.Building, product_id, count);
                    }

                    // Both events carry the clamped count, not the requested one.
                    if (BuildingInfo.OnBuildingStorageAdded != null)
                    {
                        BuildingInfo.OnBuildingStorageAdded.Invoke(this, product_id, count);
                    }

                    if (BuildingInfo.OnBuildingStorageUpdate != null)
                    {
                        BuildingInfo.OnBuildingStorageUpdate.Invoke(this);
                    }


                    added_cnt = count;
                }

            }
            else
            {
                // A full building stores nothing and raises no events.
                added_cnt = 0;
            }

            return added_cnt;
        }

        /// <summary>
        /// 清除所有库存
        /// </summary>
        public void ClearStorage()
        {
            // Empties only the in-memory list; nothing is deleted or written to the database here.
            Products.Clear();
            if (BuildingInfo.OnBuildingStorageUpdate != null)
            {
                BuildingInfo.OnBuildingStorageUpdate.Invoke(this);
            }
        }

        /// <summary>
        /// 剩余容量
        /// </summary>
        public int RemainStorage
        {
            get
            {
                return MaxStorage - CurStorage;
            }
        }

        /// <summary>
        /// 减少物品
        /// </summary>
        /// <param name="product_id"></param>
        /// <param name="count"></param>
        /// <returns>是否成功</returns>
        public bool UseStorage(int product_id, int count)
        {
            bool result = false;
            // Takes from the first entry of the product that holds enough; it never splits across
            // entries, and an entry that drops to 0 stays in the list.
            for (int i = 0; i < Products.Count; i++)
            {
                StorageInst inst = Products[i];
                //减少数量
                if (inst.ProductID == product_id && inst.Count >= count)
                {
                    inst.Count -= count;
                    result = true;

                    inst.UpdateToDB();
                    break;
                }
            }

            if (result)
            {
                if (BuildingInfo.OnBuldingStorageUsed != null)
                {
                    BuildingInfo.OnBuldingStorageUsed(this, product_id, count);
                }

                if (BuildingInfo.OnBuildingStorageUpdate != null)
                {
                    BuildingInfo.OnBuildingStorageUpdate.Invoke(this);
                }
            }
            return result;
        }

        public virtual bool UseStorage(Dictionary<int, int> products)
        {
            // Every pair is checked before anything is taken, so a failure deducts nothing.
            bool result = ValidStorage(products);
            if (result)
            {
                foreach (KeyValuePair<int, int> kv in products)
                {
                    UseStorage(kv.Key, kv.Value);
                }
            }
            return result;
        }


        public bool ValidStorage(int product_id, int count)
        {
            bool result = false;
            // Checks entries one by one without summing, so two entries of 3 and 4 do not satisfy
            // a request for 5.
            for (int i = 0; i < Products.Count; i++)
            {
                StorageInst inst = Products[i];
                if (inst.ProductID == product_id && inst.Count >= count)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        public bool ValidStorage(Dictionary<int, int> products)
        {
            // An empty dictionary is valid.
            bool result = true;
            foreach (KeyValuePair<int, int> pair in products)
            {
                if (!ValidStorage(pair.Key, pair.Value))
                {
                    result = false;
                    break;
                }
            }
            return result;
        }


        public int GetStorageByProductID(int product_id)
        {
            // Returns the first matching entry's count, or 0 when the product is absent.
            for (int i = 0; i < Products.Count; i++)
            {
                StorageInst inst = Products[i];
                if (inst.ProductID == product_id)
                {
                    return inst.Count;
                }
            }
            return 0;
        }

        /// <summary>
        /// 物品改变建筑的状态
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public bool ChangeState(BuildingInstState state)
        {
            bool result = false;
            // Asking for the current state returns false and raises no event.
            if (MyState != state)
            {
                // Tribe experience for a new building is granted only when leaving InBuild or None
                // for Idle; finishing an upgrade also returns to Idle but earns nothing here,
                // since Upgrade grants its own.
                if (state == BuildingInstState.Idle && (MyState == BuildingInstState.InBuild || MyState == BuildingInstState.None))
                {
                    if (MyTribeInst != null)
                    {
                        MyTribeInst.AddExpByType(LocalData.TribeExpEvent.CreateBuilding);
                    }
                }

                MyState = state;
                result = true;
                if (OnBuildingInstUpdate != null)
                {
                    OnBuildingInstUpdate(this);
                }
            }
            return result;
        }

        public bool CanRecruitBoss(int proto_id, bool use_res)
        {
            bool result = false;
            // Reads the avatar's grade-1 RoleGradeExp row; with use_res the tribe must hold
            // ResourceNum1 of ResourceID1, otherwise only the id check applies.
            if (LocalDataManager.Instance.DataBank.ProductDB.ContainsKey(proto_id))
            {
                LocalData.AvatarData pd = LocalDataManager.Instance.DataBank.AvatarDB[proto_id];
                LocalData.RoleGradeExpData gd
                    = LocalDataManager.Instance.DataBank.GetRoleGradeExp(pd.GradeExpID, 1);
                if (!use_res ||
                    (MyTribeInst.ValidStorage(gd.ResourceID1, gd.ResourceNum1)))
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// 绑定训练师
        /// </summary>
        /// <param name="proto_id"></param>
        /// <param name="use_res"></param>
        /// <returns></returns>
        public AvatarInst RecruitBossToBind(int proto_id, bool use_res)
        {
            AvatarInst inst = null;
            // Returns null when CanRecruitBoss fails; otherwise it reuses the tribe's avatar of
            // that proto, or generates a grade-1 one, and binds it.
            if (CanRecruitBoss(proto_id, use_res))
            {
                if (use_res)
                {
                    LocalData.RoleGradeExpData gd = LocalDataManager.Instance.DataBank.GetRoleGradeExp(LocalDataManager.Instance.DataBank.AvatarDB[proto_id].GradeExpID, 1);
                    // The cost is paid before looking for an existing avatar, so reusing one still
                    // costs the same.
                    MyTribeInst.UseStorage(gd.ResourceID1, gd.ResourceNum1);
                }
                inst = MyTribeInst.FindAvatarInstByProtoID(proto_id);
                if (inst == null)
                {
                    inst = AvatarInfo.Instance.GenerateAvatarInst(proto_id,
                        TribeInstID, 1);
                }
                //绑定
                ChangeBindFighterID(inst.ID);
            }
            return inst;
        }


        /// <summary>
        /// 回收绑定的Boss
        /// </summary>
        /// <returns></returns>
        public bool RecycleBindBoss()
        {
            bool result = false;
            // Unbinds by setting the id to 0; returns false when nothing was bound.
            if (BindFighterInstID > 0)
            {
                ChangeBindFighterID(0);
                result = true;
            }
            return result;
        }


        public bool ChangeBindFighterID(int avatar_inst_id)
        {
            bool result = false;
            // Rebinding the same id returns false and raises no events.
            if (BindFighterInstID != avatar_inst_id)
            {
                BindFighterInstID = avatar_inst_id;
                // Only a boss idol building calls the tribe's UserPowerByBattleAvatar with
                // MaxTribePower on a binding change.
                if (ProtoID == CommonManager.Instance.BossIdolProtoID
                    && MyTribeInst != null)
                {
                    MyTribeInst.UserPowerByBattleAvatar(CommonManager.Instance.MaxTribePower);
                }

                if (OnBuldingInstChangeBindFighter != null)
                {
                    OnBuldingInstChangeBindFighter(this, avatar_inst_id);
                }

                if (OnBuildingInstUpdate != null)
                {
                    OnBuildingInstUpdate.Invoke(this);
                }
                result = true;
            }
            return result;
        }


        public bool ChangeProductID(int product_id)
        {
            bool result = false;
            // Setting the same product is a no-op that returns false.
            if (ProductID != product_id)
            {
                ProductID = product_id;
                m_cur_produce_time = 0;

                // Reading ProduceTime after the cache reset recomputes and stores the time for the
                // new product straight away.
                float tm = ProduceTime;

                if (OnBuildingInstUpdate != null)
                {
                    OnBuildingInstUpdate.Invoke(this);
                }

                result = true;
            }
            return result;
        }


        /// <summary>
        /// 队列加产品
        /// </summary>
        /// <param name="product_id"></param>
        /// <returns></returns>
        public bool InsertProductSlot(int product_id, bool use_res)
        {
            bool result = false;
            // With use_res, auto-resource products cost nothing and others take their
            // ProduceResources from the tribe; a missing tribe makes the insert fail.
            if (use_res)
            {
                TribeInst trb_info = TribeInfo.Instance.GetTribeInst(TribeInstID);
                if (trb_info != null)
                {
                    //使用物料
                    LocalData.ProductData data = LocalDataManager.Instance.DataBank.ProductDB[product_id];
                    result = data.AutoResources || trb_info.UseStorage(data.ProduceResources);
                }
            }
            else
            {
                result = true;
            }
            
            //加入队列
            bool cmb = false;
            if (result)
            {
                // Merges only with the last slot: queuing A, A gives one slot of 2, but A, B, A
                // gives three slots.
                if (ProductQueueList.Count > 0)
                {
                    StorageInst last_inst = ProductQueueList[ProductQueueList.Count - 1];
                    if (last_inst.ProductID == product_id)
                    {
                        last_inst.Count++;
                        last_inst.UpdateToDB();
                        cmb = true;
                    }
                }
                if (!cmb)
                {
                    //变成建筑库的物品
                    StorageInst new_inst = StorageInfo.Instance.GenerateStorageInst(TribeInstID, ID,
                        StorageType.ProduceSlot, product_id, 1);
                    // True only if a new ProduceSlot storage was generated, so a failed generation
                    // reports failure even after resources were paid.
                    cmb = (new_inst != null);
                }
            }

            return cmb;
        }

        /// <summary>
        /// 队列加战士
        /// </summary>
        /// <param name="avatar_inst_id"></param>
        /// <param name="count"></param>
        /// <param name="use_res"></param>
        /// <returns></returns>
        public bool InsertWarriorSlot(int avatar_inst_id, int count, bool use_res)
        {
            bool result = false;
            // Warrior slots use the avatar instance id as their ProductID; the cost is the Money
            // of the avatar's proto in ProductDB, charged to the parent tribe when ParentID > 0.
            AvatarInst inst = AvatarInfo.Instance.GetAvatarInst(avatar_inst_id);
            if (inst != null)
            {
                bool cmb = false;
                if (use_res)
                {
                    //使用物料
                    if (MyTribeInst != null)
                    {
                        LocalData.ProductData pdata = LocalDataManager.Instance.DataBank.ProductDB[inst.ProtoID];
                        if (MyTribeInst.ParentID > 0)
                        {
                            cmb = MyTribeInst.ParentTribeInst.UseMoney(pdata.Money);
                        }
                        else
                        {
                            cmb = MyTribeInst.UseMoney(pdata.Money);
                        }
                    }
                }
                else
                {
                    cmb = true;
                }


                if (cmb)
                {
                    //先看看队列中有没有一样的
                    for (int i = 0; i < ProductQueueList.Count; i++)
                    {
                        StorageInst queue_inst = ProductQueueList[i];
                        if (queue_inst.ProductID == avatar_inst_id)
                        {
                            queue_inst.Count += count;
                            queue_inst.UpdateToDB();
                            result = true;
                            break;
                        }
                    }

                    //加到存储
                    if (!result)
                    {
                        //变成建筑库的物品
                        StorageInst new_inst = StorageInfo.Instance.GenerateStorageInst(TribeInstID, ID,
                            StorageType.ProduceSlot, avatar_inst_id, count);
                        result = (new_inst != null);
                    }

                }
            }
            else
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// 生产队列中当前数量
        /// </summary>
        public int CurInProducingCount
        {
            get
            {
                // Sums every slot's count, including the unit now in production.
                int cnt = 0;
                for (int i = 0; i < ProductQueueList.Count; i++)
                {
                    cnt += ProductQueueList[i].Count;
                }
                return cnt;
            }
        }

        /// <summary>
        /// 减少一个发生队列
        /// </summary>
        public bool ReduceItemInProduceQueue(int slot_id, bool return_money)
        {
            bool result = false;
            // The slot must be in this building's queue; one unit is removed per call.
            StorageInst slot = StorageInfo.Instance.GetStorageInst(slot_id);
            if (slot != null && ProductQueueList.Contains(slot))
            {


                //资源处理
                if (return_money && MyTribeInst != null)
                {
                    // Warrior buildings refund the avatar's Money; others refund each positive
                    // material in ProduceResources. Refunds go to the parent tribe when ParentID >
                    // 0, the same tribe charged in InsertWarriorSlot.
                    if (MyType == LocalData.BuildingType.Warrior)
                    {
                        AvatarInst ava_inst = AvatarInfo.Instance.GetAvatarInst(slot.ProductID);
                        if (ava_inst != null)
                        {
                            LocalData.ProductData pdata = LocalDataManager.Instance.DataBank.ProductDB[ava_inst.ProtoID];
                            if (MyTribeInst.ParentID > 0)
                            {
                                MyTribeInst.ParentTribeInst.AddMoney(pdata.Money);
                            }
                            else
                            {
                                MyTribeInst.AddMoney(pdata.Money);
                            }
                        }
                    }
                    else
                    {
                        LocalData.ProductData pdata = LocalDataManager.Instance.DataBank.ProductDB[slot.ProductID];
                        //退回材料
                        foreach (KeyValuePair<int, int> kv in pdata.ProduceResources)
                        {
                            if (kv.Key > 0 && kv.Value > 0)
                            {
                                if (MyTribeInst.ParentID > 0)
                                {
                                    MyTribeInst.ParentTribeInst.AddStorage(kv.Key, kv.Value);
                                }
                                else
                                {
                                    MyTribeInst.AddStorage(kv.Key, kv.Value);
                                }
                            }
                        }
                    }
                }

                // Removing the last unit deletes the slot. If that slot was in production (the
                // queue head), the building goes idle.
                if (slot.Count <= 1)
                {
                    if (ProductID == slot.ProductID && ProductQueueList[0] == slot)
                    {
                        ChangeProductID(0);
                    }
                    StorageInfo.Instance.RemoveStorageInst(slot);
                    result = true;
                }
                else
                {
                    // More than one unit left: the slot stays and is persisted with one less.
                    --slot.Count;
                    slot.UpdateToDB();
                    result = true;
                }

                // Raised after the slot was removed or decremented, so handlers see the new queue
                // state.
                if (OnBuldingInstReduceQueueNum != null)
                {
                    OnBuldingInstReduceQueueNum(this, slot, return_money);
                }
            }
            return result;
        }

        public int TryProduceWithMine()
        {
            // Output is time based: floor(CurProduceCount × hours since StartWorkTime). Example:
            // 60 per hour over 1200 seconds gives 20, which is over 10 and is stored.
            int prod_cnt = 0;
            if (RemainStorage > 0)
            {
                // A building with mine data and no product takes the mine building's product
                // first.
                if (MyData.MineBuildingID > 0 && ProductID == 0)
                {
                    LocalData.BuildingData bdata = LocalDataManager.Instance.DataBank.BuildingDB[MyData.MineBuildingID];
                    ChangeProductID(bdata.ProductID);
                }

                double secs = (CommonManager.Instance.CompareDateTime(StartWorkTime)).TotalSeconds;
                int cnt = (int)Math.Floor(CurProduceCount * (float)secs / 3600f);
                // Ten units or fewer are left to accumulate, since the timer is not reset; once
                // collected, the timer resets even if AddStorage stored fewer because of capacity.
                if (cnt > 10)
                {
                    prod_cnt = AddStorage(ProductID, cnt);
                    StartWorkTimeOA = CommonManager.Instance.CurDateTimeOA;

                    if(OnBuildingInstUpdate != null)
                    {
                        OnBuildingInstUpdate.Invoke(this);
                    }
                }
            }
            return prod_cnt;
        }


        /// <summary>
        /// 当前产品剩余生产时间
        /// 只计算一个，剩余的不算了
        /// </summary>
        public float RemainProduceTime
        {
            get
            {
                // Covers only the unit in production. Example: ProduceTime 75 with 30 seconds
                // elapsed gives 45; negative results are clamped to 0.
                float tm = 0;
                if (ProductID > 0 && LocalDataManager.Instance.DataBank.ProductDB.ContainsKey(ProductID))
                {
                    tm = ProduceTime - (float)CommonManager.Instance.CompareDateTime(StartWorkTime).TotalSeconds;
                    if (tm < 0)
                    {
                        tm = 0;
                    }
                }
                return tm;
            }
        }


        /// <summary>
        /// 开始生产一个产品
        /// </summary>
        public bool StartProduce(bool continous)
        {
            bool result = false;
            // Only starts when nothing is in production and the queue has a head slot.
            if (ProductID == 0 && ProductQueueList.Count > 0)
            {
                StorageInst pinst = ProductQueueList[0];
                // Marks the head slot as in production and persists the flag.
                pinst.IsProducing = true;
                pinst.UpdateToDB();

                ChangeProductID(pinst.ProductID);
                // With continous true the start time is kept, so time carried over by
                // FinishProduce counts toward this unit.
                if (!continous)
                {
                    StartWorkTimeOA = CommonManager.Instance.CurDateTimeOA;
                }

                if (OnBuildingInstUpdate != null)
                {
                    OnBuildingInstUpdate.Invoke(this);
                }

                if (OnBuldingInstStartProduce != null)
                {
                    OnBuldingInstStartProduce(this);
                }

                result = true;
            }
            return result;
        }


        /// <summary>
        /// 立即完成，使用钻石
        /// </summary>
        /// <returns></returns>
        public bool FinishProduceAll()
        {
            // Finishes one unit per pass and starts the next with a fresh timer. The loop ends
            // when FinishProduce leaves ProductID at 0 with an empty queue, or stops with false at
            // the first unit that cannot be paid for.
            bool result = true;
            while (ProductID > 0)
            {
                if (FinishProduce(true))
                {
                    if (ProductQueueList.Count > 0)
                    {
                        StartProduce(false);
                    }
                }
                else
                {
                    result = false;
                    break;
                }
            }

            return result;
        }


        /// <summary>
        /// 完成当前生产
        /// </summary>
        /// <returns></returns>
        public bool FinishProduce(bool use_diamond)
        {
            bool result = false;
            if (ProductID > 0 && ProductQueueList.Count > 0)
            {
                float tm = ProduceTime;
                // One second of tolerance: with ProduceTime 75, an elapsed 74.2 seconds counts as
                // done and costs nothing.
                if (CommonManager.Instance.CompareDateTime(StartWorkTime).TotalSeconds >= tm - 1)
                {
                    //直接成功
                    result = true;
                }
                else if (use_diamond && MyTribeInst != null)
                {
                    // The diamond price is based on the full production time, not on what remains.
                    int cost = CommonManager.Instance.ConvertTimeToDiamond(ProduceTime);
                    result = MyTribeInst.UseDiamond(cost);
                }
                

                if (result)
                {
                    int p_id = ProductID;
                    // Stores one unit of the finished product in this building's warehouse.
                    AddStorage(ProductID, 1);
                    // Removes one unit from the head slot; when that was its last unit,
                    // ReduceItemInProduceQueue also clears ProductID.
                    ReduceItemInProduceQueue(ProductQueueList[0].ID, false);
                    if (!use_diamond && ProductQueueList.Count > 0)
                    {
                        // Finished by time with more queued: the start moves forward by exactly
                        // one production time, so overflow carries over. Example: tm 75 and 100
                        // seconds elapsed puts the next unit 25 seconds in, which
                        // StartProduce(true) keeps.
                        StartWorkTimeOA = StartWorkTime.AddSeconds(tm).ToOADate();
                    }

                    // Clears the product so StartProduce can take the next head slot.
                    ChangeProductID(0);


                    if (OnBuldingInstFinishProduce != null)
                    {
                        OnBuldingInstFinishProduce(this, p_id);
                    }

                    if (OnBuildingInstUpdate != null)
                    {
                        OnBuildingInstUpdate.Invoke(this);
                    }
                }
            }
            return result;
        }


        public LocalData.BuildingGradeGrowthData GetUpgradeData()
        {
            // Looks up the row for the next grade; null at the top grade or when the proto has no
            // growth table.
            int next_grade = Grade + 1;
            if (LocalDataManager.Instance.DataBank.BuildingGradeGrowthDB.ContainsKey(ProtoID) &&
                    LocalDataManager.Instance.DataBank.BuildingGradeGrowthDB[ProtoID].ContainsKey(next_grade))
            {
                return LocalDataManager.Instance.DataBank.BuildingGradeGrowthDB[ProtoID][next_grade];
            }

            return null;
        }


        /// <summary>
        /// 取得建筑剩余时间
        /// </summary>
        public float RemainBuildTime
        {
            get
            {
                // The build duration is the ProduceTime stored in ProductDB under the building's
                // ProtoID, counted from CreateTime and clamped at 0.
                float tm = 0;
                if(MyState == BuildingInstState.InBuild || MyState == BuildingInstState.None)
                {
                    LocalData.ProductData pdata = LocalDataManager.Instance.DataBank.ProductDB[ProtoID];
                    tm = pdata.ProduceTime - (float)(CommonManager.Instance.CurDateTime - CreateTime).TotalSeconds;
                    if (tm < 0)
                    {
                        tm = 0;
                    }
                }
                return tm;
            }
        }


        /// <summary>
        /// 建造完成
        /// </summary>
        /// <param name="skip"></param>
        /// <returns></returns>
        public bool FinishBuild(bool skip)
        {
            bool result = false;

            if(MyState == BuildingInstState.InBuild || MyState == BuildingInstState.None)
            {
                // skip bypasses the timer; StartWorkTimeOA is then set to now so time-based output
                // counts from completion, not from creation.
                if (RemainBuildTime <= 0 || skip)
                {
                    ChangeState(BuildingInstState.Idle);

                    StartWorkTimeOA = CommonManager.Instance.CurDateTimeOA;

                    result = true;
                    if (OnBuildingInstUpdate != null)
                    {
                        OnBuildingInstUpdate.Invoke(this);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 使用钻石立即建成
        /// </summary>
        /// <returns></returns>
        public bool FinishBuildImmediately()
        {
            bool result = false;
            if (MyState == BuildingInstState.InBuild || MyState == BuildingInstState.None)
            {
                TribeInst tribe = TribeInfo.Instance.GetTribeInst(TribeInstID);
                // Priced on the remaining build time, then finished with skip so the timer check
                // cannot refuse it.
                int cost = CommonManager.Instance.ConvertTimeToDiamond(RemainBuildTime);

                if (tribe.UseDiamond(cost))
                {
                    result = FinishBuild(true);
                }
            }
            return result;
        }


        /// <summary>
        /// 满足限制条件
        /// </summary>
        /// <returns></returns>
        public bool CanUpgradeByHomeGrade()
        {
            bool result = false;
            // A home building is limited by the tribe's grade, any other by the home building's
            // grade. Callers make sure GetUpgradeData is not null and a tribe exists before
            // calling.
            if (MyType == LocalData.BuildingType.Home)
            {
                result = MyTribeInst.Grade >= GetUpgradeData().HomeGrade;
            }
            else
            {
                result = MyTribeInst.GetHomeGrade() >= GetUpgradeData().HomeGrade;
            }
            return result;
        }

        /// <summary>
        /// 使用钻石升级
        /// </summary>
        /// <returns></returns>
        public bool DoUpgradeByDiamond()
        {
            bool result = false;
            if (MyTribeInst != null)
            {
                LocalData.BuildingGradeGrowthData bgdata = GetUpgradeData();
                if (bgdata != null && CanUpgradeByHomeGrade())
                {
                    // Cost is the diamond price of the upgrade time plus the diamond price of
                    // ResourceID1's Money × ResourceNum1. The upgrade then applies at once through
                    // Upgrade(true), without passing through the Upgrade state.
                    int cost = CommonManager.Instance.ConvertTimeToDiamond(bgdata.NeedTime);
                    LocalData.ProductData pdata = LocalDataManager.Instance.DataBank.ProductDB[
                        bgdata.ResourceID1];
                    cost += CommonManager.Instance.ConvertMoneyToDiamond(pdata.Money * bgdata.ResourceNum1);

                    if (MyTribeInst.UseDiamond(cost))
                    {
                        Upgrade(true);
                        result = true;
                    }
                }
            }
            return result;
        }



        /// <summary>
        /// 改变位置
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public bool ChangePosition(int position)
        {
            bool result = false;
            Position = position;
            if (OnBuildingInstUpdate != null)
            {
                OnBuildingInstUpdate.Invoke(this);
            }
            return result;
        }

        /// <summary>
        /// 开始升级
        /// </summary>
        /// <returns></returns>
        public bool StartUpgrade(bool use_res)
        {
            bool result = false;
            // Only an Idle building can start; the next grade must exist and meet the home grade
            // rule, and with use_res the tribe pays NeedResources.
            if(MyState == BuildingInstState.Idle)
            {
                float tm = 0;
                if (MyTribeInst != null)
                {
                    LocalData.BuildingGradeGrowthData bgdata = GetUpgradeData();
                    if (bgdata != null && CanUpgradeByHomeGrade())
                    {
                        tm = bgdata.NeedTime;
                        if (use_res)
                        {
                            if (MyTribeInst.UseStorage(bgdata.NeedResources))
                            {
                                result = true;
                            }
                        }
                        else
                        {
                            result = true;
                        }
                    }
                }

                if (result)
                {
                    // Sets the flag before the state; FinishUpgradingImmediately checks
                    // IsUpgrading while Upgrade checks the state.
                    IsUpgrading = true;
                    ChangeState(BuildingInstState.Upgrade);

                    // The upgrade clock starts now and RemainUpgradeTime counts down from it.
                    StartUpgradeTimeOA = CommonManager.Instance.CurDateTimeOA;

                    if (BuildingInfo.OnBuildingStartUpgrade != null)
                    {
                        BuildingInfo.OnBuildingStartUpgrade(this);
                    }

                    if (OnBuildingInstUpdate != null)
                    {
                        OnBuildingInstUpdate.Invoke(this);
                    }
                }

            }
            return result;
        }


        /// <summary>
        /// 升级
        /// </summary>
        /// <param name="skip_proc"></param>
        /// <returns></returns>
        public bool Upgrade(bool skip_proc)
        {
            bool result = false;
            // skip_proc applies the upgrade from any state; elapsed time is not checked here, so
            // callers decide when it is due.
            if (skip_proc || MyState == BuildingInstState.Upgrade)
            {
                result = true;
                Grade++;
                // Clears the cached capacity so MaxStorage picks up the new grade's bonus.
                m_max_storage = -1;
                IsUpgrading = false;
                ChangeState(BuildingInstState.Idle);

                if (MyTribeInst != null)
                {
                    // The new grade is passed with the experience event.
                    MyTribeInst.AddExpByType(LocalData.TribeExpEvent.UpgradeBuilding, Grade);
                }

                if (BuildingInfo.OnBuildingUpgrade != null)
                {
                    BuildingInfo.OnBuildingUpgrade(this);
                }

                if (OnBuildingInstUpdate != null)
                {
                    OnBuildingInstUpdate.Invoke(this);
                }
            }
            return result;
        }

        /// <summary>
        /// 使用钻石立即升完
        /// </summary>
        /// <returns></returns>
        public bool FinishUpgradingImmediately()
        {
            bool result = false;
            if (IsUpgrading)
            {
                // Below 3 seconds left, including a negative remainder, the upgrade completes
                // free; otherwise diamonds are charged for the remaining time.
                if (RemainUpgradeTime < 3)
                {
                    Upgrade(false);
                    result = true;
                }
                else
                {
                    TribeInst tribe = TribeInfo.Instance.GetTribeInst(TribeInstID);
                    int cost = CommonManager.Instance.ConvertTimeToDiamond(RemainUpgradeTime);

                    if (tribe.UseDiamond(cost))
                    {
                        Upgrade(false);
                        result = true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 扩充队列
        /// </summary>
        /// <returns></returns>
        public bool PlusQueueNum()
        {
            bool result = false;
            LocalData.BuildingData bld = LocalDataManager.Instance.DataBank.BuildingDB[ProtoID];
            // Example: base 2, grade bonus 1, ExtQueueNum 1 and MaxQueueNum 5 allow one more
            // purchase, after which QueueNum is 5 and further calls return false.
            if (QueueNum < bld.MaxQueueNum)
            {
                ExtQueueNum++;

                result = true;

                if (OnBuildingInstUpdate != null)
                {
                    OnBuildingInstUpdate.Invoke(this);
                }
            }
            return result;
        }


        /// <summary>
        /// 得到改造Index
        /// </summary>
        /// <param name="makeup_id"></param>
        /// <returns></returns>
        public int GetMakupIndex(int makeup_id)
        {
            // Returns the first slot holding makeup_id or -1; passing 0 finds the first empty
            // slot.
            int index = -1;
            for (int i = 0; i < Makeups.Length; i++)
            {
                if (Makeups[i] == makeup_id)
                {
                    index = i;
                    break;
                }
            }
            return index;
        }


        /// <summary>
        /// 按类型得到改造Index
        /// </summary>
        /// <param name="mtype"></param>
        /// <returns></returns>
        public int GetMakupIndexByType(LocalData.MakeupType mtype)
        {
            int index = -1;
            for (int i = 0; i < Makeups.Length; i++)
            {
                int makeup = Makeups[i];
                // Empty slots are skipped, so every filled slot must exist in MakeupDB.
                if (makeup > 0)
                {
                    LocalData.MakeupData mdata = LocalDataManager.Instance.DataBank.MakeupDB[makeup];
                    if (mdata.MyType == mtype)
                    {
                        index = i;
                        break;
                    }
                }
            }
            return index;
        }


        /// <summary>
        /// 清除改造-Idle状态
        /// </summary>
        /// <param name="makeup_id"></param>
        /// <returns></returns>
        public bool RemoveMakeup(int makeup_id)
        {
            bool result = false;
            int index = GetMakupIndex(makeup_id);
            if (index > -1)
            {
                // Clears the first slot holding this makeup; other copies are left alone.
                Makeups[index] = 0;
                result = true;

                if (OnBuildingInstUpdate != null)
                {
                    OnBuildingInstUpdate.Invoke(this);
                }
            }
            return result;
        }

        /// <summary>
        /// 增加改造
        /// </summary>
        /// <param name="makeup_id"></param>
        /// <returns></returns>
        public bool AddMakeup(int makeup_id)
        {
            bool result = false;
            // Fills the first empty slot; with all ten filled it returns false.
            int index = GetMakupIndex(0);
            if (index > -1)
            {
                Makeups[index] = makeup_id;
                result = true;

                if (OnBuildingInstUpdate != null)
                {
                    OnBuildingInstUpdate.Invoke(this);
                }
            }
            return result;
        }


        public bool ChangeMakeup(int makeup_id)
        {
            bool result = false;
            // Replaces any makeup of the same type; the new one goes into the first empty slot,
            // which may come before the freed one. Listeners can get two updates, one for the
            // removal and one for the add.
            LocalData.MakeupData mdata = LocalDataManager.Instance.DataBank.MakeupDB[makeup_id];
            int index = GetMakupIndexByType(mdata.MyType);
            if (index > -1)
            {
                RemoveMakeup(Makeups[index]);
            }

            result = AddMakeup(makeup_id);
            return result;
        }

        /// <summary>
        /// 增加产品
        /// </summary>
        /// <param name="inst"></param>
        public void AddProducts(StorageInst inst)
        {
            // Ignores null and entries already in the list.
            if (inst != null && !Products.Contains(inst))
            {
                Products.Add(inst);

                if (OnBuildingInstUpdate != null)
                {
                    OnBuildingInstUpdate.Invoke(this);
                }
            }
        }


        /// <summary>
        /// 增加到物品队列
        /// </summary>
        /// <param name="inst"></param>
        public void AddProductQueue(StorageInst inst)
        {
            // Append order is queue order: index 0 is the head that StartProduce and FinishProduce
            // use.
            if (inst != null && !ProductQueueList.Contains(inst))
            {
                ProductQueueList.Add(inst);

                if (OnBuildingInstUpdate != null)
                {
                    OnBuildingInstUpdate.Invoke(this);
                }
            }
        }

        public void RemoveProductQueue(StorageInst inst)
        {
            // Marks the entry deleted and persists it even when it was not in this queue.
            if (inst != null)
            {
                if (ProductQueueList.Contains(inst))
                {
                    ProductQueueList.Remove(inst);
                }
                inst.IsDelete = true;
                inst.UpdateToDB();
            }
        }
    }
}
