/*
 * Holds the game-wide constants and helpers the registries share: fixed building proto IDs, tuning
 * values read from the first CommonDB row of the loaded tables, clock access, diamond pricing and
 * the two instance ID counters. The tuning properties go through Data on every read, so they
 * follow whatever DataBank holds at that moment. The registries' Generate methods draw their IDs
 * from GetLastInstID. ClearAllInsts swaps every registry singleton for an empty one but leaves the
 * counters alone; Initialize sets those.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace CroodsLibs
{
    /// <summary>
    /// Global rules of the data layer: building and worker proto IDs, the rates and intervals of
    /// LocalCommonData (row 0, or the CommonData defaults while no row is loaded), server time,
    /// diamond prices and the instance ID counters.
    /// </summary>
    public class CommonManager
    {
        /// <summary>
        /// Single shared instance; unlike the registries, ClearAllInsts does not replace it.
        /// </summary>
        public static CommonManager Instance = new CommonManager();

        //---------- Proto IDs ----------
        public int RocksMineProtoID = 104;
        public int WoodsMineProtoID = 105;
        public int StoreProtoID = 111;
        public int MoneyStoreProtoID = 112;
        public int WoodsStoreProtoID = 113;
        public int WarriorProtoID = 121;
        public int MoneyProductionProtoID = 131;
        public int WoodsProductionProtoID = 132;
        public int TechnologyProtoID = 142;
        public int SquareProtoID = 151;
        public int BossIdolProtoID = 161;
        public int WorkerProtoID = 501;

        public int DiamondToMoney = 100;   // 一颗钻石抵多少金钱
        public bool IsServer = false;       // 客户端

        /// <summary>
        /// Probability, from 0 to 1, that CheckDNARewardChance returns true.
        /// </summary>
        const float DNARewardChance = 0.3f;
        System.Random m_random = new System.Random();

        // Counters of the last issued IDs; the starting values are those of a new save (GameData).
        int m_last_inst_id = 10000;
        /// <summary>
        /// Tribe IDs have their own counter, so tribes and other instances are numbered
        /// independently; with these start values the first issued IDs are 10001 and 1000001.
        /// </summary>
        int m_last_tribe_inst_id = 1000000;

        /// <summary>
        /// Static fallback holding the class's built-in values, shared by every CommonManager and
        /// used until a CommonDB row exists.
        /// </summary>
        static LocalData.CommonData m_default_data = new LocalData.CommonData();
        LocalData.CommonData Data
        {
            get
            {
                // Looked up on every read rather than cached, so tables loaded or replaced later
                // take effect at once; an empty CommonDB also falls back to the defaults.
                LocalData bank = LocalDataManager.Instance.DataBank;
                if (bank != null && bank.CommonDB != null && bank.CommonDB.Count > 0)
                {
                    return bank.CommonDB[0];
                }
                return m_default_data;
            }
        }

        //---------- LocalCommonData ----------
        public int PKDefenseLose { get { return Data.PKDefenseLose; } }
        public float IntelToSkillChance { get { return Data.IntelToSkillChance; } }
        public float DeffenseRate { get { return Data.DeffenseRate; } }
        public int MaxTribePower { get { return Data.MaxTribePower; } }
        public int PerTribePower { get { return Data.PerTribePower; } }
        public int NoTribePower { get { return Data.NoTribePower; } }
        public float DefaultPowerTime { get { return Data.DefaultPowerTime; } }
        public int MaxSoulPerBattle { get { return Data.MaxSoulPerBattle; } }
        public int PortNextGoInterval { get { return Data.PortNextGoInterval; } }
        public int BoatGiftDiamonds { get { return Data.BoatGiftDiamonds; } }
        public int MaxPKCountPerIslandRoot { get { return Data.MaxPKCountPerIslandRoot; } }
        public int FreeIslandRefreshTribeTime { get { return Data.FreeIslandRefreshTribeTime; } }
        public int PKIslandRefreshTribeTime { get { return Data.PKIslandRefreshTribeTime; } }
        public int RefreshBattlesInteval { get { return Data.RefreshBattlesInteval; } }
        public int RefreshBossTaskInteval { get { return Data.RefreshBossTaskInteval; } }
        public int EliteTaskDuration { get { return Data.EliteTaskDuration; } }
        public int PKAttackWin { get { return Data.PKAttackWin; } }
        public int PKChildWin { get { return Data.PKChildWin; } }
        public float PKLostResourceRate { get { return Data.PKLostResourceRate; } }
        public float TributePerHour { get { return Data.TributePerHour; } }
        public int RejectOrderDeleteTime { get { return Data.RejectOrderDeleteTime; } }
        public int FarmWeedsMoney { get { return Data.FarmWeedsMoney; } }
        public int FriendshipPerStar { get { return Data.FriendshipPerStar; } }
        public bool TaskRewardIncludeBuildingWoods { get { return Data.TaskRewardIncludeBuildingWoods; } }
        public int InitialTribeDiamonds { get { return Data.InitialTribeDiamonds; } }

        //---------- Time ----------
        public DateTime CurDateTime
        {
            // Local clock of this machine; the OA stamps the registries write come from it through
            // CurDateTimeOA.
            get { return DateTime.Now; }
        }

        public double CurDateTimeOA
        {
            // OLE Automation date: days as a double with the time of day as the fraction, so
            // adding 0.5 means twelve hours later.
            get { return CurDateTime.ToOADate(); }
        }

        /// <summary>
        /// Time passed since the given moment.
        /// </summary>
        public TimeSpan CompareDateTime(DateTime time)
        {
            // Negative when time lies in the future.
            return CurDateTime - time;
        }

        //---------- Diamonds ----------
        /// <summary>
        /// Diamonds for a wait, read off the LocalDiamondByTimeData rows (ascending TimeSecond):
        /// between two rows the price is interpolated, past the last row it keeps that row's rate.
        /// </summary>
        public int ConvertTimeToDiamond(float seconds)
        {
            // Zero or negative waits are free, and without loaded tables no price can be read.
            if (seconds <= 0 || LocalDataManager.Instance.DataBank == null)
            {
                return 0;
            }

            float last_time = 0;
            float last_diamond = 0;
            List<LocalData.DiamondByTimeData> rows = LocalDataManager.Instance.DataBank.DiamondByTimeDB;
            for (int idx = 0; idx < rows.Count; idx++)
            {
                LocalData.DiamondByTimeData row = rows[idx];
                // The TimeSecond > last_time test skips a row that repeats or precedes the
                // previous time, which also keeps the divisor below from being zero.
                if (seconds <= row.TimeSecond && row.TimeSecond > last_time)
                {
                    // Linear between the previous point (starting at 0 s, 0 diamonds) and this
                    // row, rounded up: with rows 60 s→5 and 3600 s→50, 30 s gives 2.5 → 3 and 1800
                    // s gives 5 + 45 × 1740 / 3540 ≈ 27.12 → 28.
                    return (int)Math.Ceiling(last_diamond + (row.Diamond - last_diamond) * (seconds - last_time) / (row.TimeSecond - last_time));
                }
                last_time = row.TimeSecond;
                last_diamond = row.Diamond;
            }

            // Past the last row the price grows at that row's diamonds per second: with the rows
            // above, 7200 s gives 50 × 7200 / 3600 = 100; an empty table gives 0.
            return last_time > 0 ? (int)Math.Ceiling(last_diamond * seconds / last_time) : 0;
        }

        public int ConvertMoneyToDiamond(int money)
        {
            // Rounded up, so any part of DiamondToMoney costs a whole diamond: 250 money gives 2.5
            // → 3 diamonds.
            return money > 0 ? (int)Math.Ceiling((float)money / DiamondToMoney) : 0;
        }

        /// <summary>
        /// One more production queue slot costs the building's money value once per slot it
        /// already has.
        /// </summary>
        public int ConvertQueueNumToDiamond(int building_id, int queue_num)
        {
            // building_id must be a key of BuildingDB; queue_num is the number of slots the
            // building already has.
            LocalData.BuildingData b_data = LocalDataManager.Instance.DataBank.BuildingDB[building_id];
            // A building worth 300 money with 2 slots pays 600 money, that is 6 diamonds, for its
            // third.
            return ConvertMoneyToDiamond(b_data.Money * queue_num);
        }

        public Dictionary<int, int> ConvertStorageListToDict(List<StorageInst> storage_list)
        {
            Dictionary<int, int> result = new Dictionary<int, int>();
            for (int idx = 0; idx < storage_list.Count; idx++)
            {
                StorageInst si = storage_list[idx];
                // Repeated product IDs are summed: entries 7×3 and 7×2 give 7 → 5.
                if (result.ContainsKey(si.ProductID))
                {
                    result[si.ProductID] += si.Count;
                }
                else
                {
                    result.Add(si.ProductID, si.Count);
                }
            }

            return result;
        }

        //---------- Misc ----------
        /// <summary>
        /// Trimmed, without control characters, and cut to max_len characters.
        /// </summary>
        public string CheckStringValidate(string text, int max_len)
        {
            StringBuilder sb = new StringBuilder();
            // A null text gives an empty string, as does a max_len of 0 or less.
            if (text != null)
            {
                // Trim runs first, so only outer whitespace is cut; inner control characters are
                // dropped afterwards and do not count toward max_len, so "  a\tbc " with max_len 2
                // gives "ab".
                foreach (char c in text.Trim())
                {
                    if (!char.IsControl(c) && sb.Length < max_len)
                    {
                        sb.Append(c);
                    }
                }
            }

            return sb.ToString();
        }

        public bool CheckDNARewardChance()
        {
            return m_random.NextDouble() < DNARewardChance;
        }

        public void DebugLog(string msg)
        {
            UnityEngine.Debug.Log(msg);
        }

        //---------- Instance IDs ----------
        public void Initialize(int last_tribe_inst_id, int last_inst_id)
        {
            // Takes the last IDs already in use; the next issued IDs are one above them.
            m_last_tribe_inst_id = last_tribe_inst_id;
            m_last_inst_id = last_inst_id;
        }

        /// <summary>
        /// Issues the next instance ID; that ID is the last one from now on.
        /// </summary>
        public int GetLastInstID()
        {
            // Interlocked.Increment returns the new value, so each caller gets a distinct ID even
            // when two threads call at once.
            return System.Threading.Interlocked.Increment(ref m_last_inst_id);
        }

        public int GetLastTribeInstID()
        {
            // Same scheme as GetLastInstID, on the separate tribe counter.
            return System.Threading.Interlocked.Increment(ref m_last_tribe_inst_id);
        }

        /// <summary>
        /// Empties every registry (a new login or a cleared save starts from nothing).
        /// </summary>
        public void ClearAllInsts()
        {
            // Each registry's static Instance is replaced, not emptied, so code still holding an
            // old registry object keeps seeing its old data.
            TribeInfo.Instance = new TribeInfo();
            AvatarInfo.Instance = new AvatarInfo();
            BuildingInfo.Instance = new BuildingInfo();
            EquipInfo.Instance = new EquipInfo();
            FarmInfo.Instance = new FarmInfo();
            TaskInfo.Instance = new TaskInfo();
            IslandInfo.Instance = new IslandInfo();
            BoxInfo.Instance = new BoxInfo();
            MemoInfo.Instance = new MemoInfo();
            StorageInfo.Instance = new StorageInfo();
            OrderInfo.Instance = new OrderInfo();
            CombatInfo.Instance = new CombatInfo();
            MissionInfo.Instance = new MissionInfo();
            ActionInfo.Instance = new ActionInfo();
        }
    }
}
