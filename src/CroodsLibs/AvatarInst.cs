/*
 * Holds the runtime state of one avatar and derives its stats, skills, growth and upgrade timers
 * from the static tables in LocalDataManager.Instance.DataBank. Its stats are built in two layers:
 * grade-scaled prototype values, cached in CurGradeAttribsData, plus bonus values that
 * Convert1stTo2ndAttribs derives from the four primary attributes. Any change to Grade, ProtoID or
 * primary points therefore has to clear that cache and rerun the conversion. Skills sit in five
 * slots, with grade and class arrays indexed by slot, while studied skills are kept separately in
 * MySkillIDs. Upgrades, evolutions and skill changes charge the owning tribe or its parent, and
 * most changes end by invoking the static OnAvatarInstUpdate delegate and, for some, a matching
 * AvatarInfo event.
 */
using System;
using System.Collections.Generic;

namespace CroodsLibs
{
    public class AvatarInst : BaseInst
    {
        public string Name;
        public int Age;
        public bool PermenantMember;
        public int Exp;
        /// <summary>
        /// Compared against each exchange row's AttType in Convert1stTo2ndAttribs, and only rows
        /// with a matching AttType add an attack bonus.
        /// </summary>
        public int AttType;
        /// <summary>
        /// AddFriendship only ever adds whole numbers to this float, because it truncates its
        /// argument to int first.
        /// </summary>
        public float Friendship;
        /// <summary>
        /// SkillID1 to SkillID5 are the five equipped skill slots, and 0 means the slot is empty.
        /// Slot i pairs with SkillGrades[i] and SkillClasses[i], and SkillIDs returns the slots in
        /// this order.
        /// </summary>
        public int SkillID1;
        public int SkillID2;
        public int SkillID3;
        public int SkillID4;
        public int SkillID5;
        public int HorseInstID;
        public int HouseInstID;
        public int CurBuildingInstID;
        /// <summary>
        /// Times are stored as OLE Automation date doubles, and the DateTime properties below
        /// convert them on read.
        /// </summary>
        public double CreateTimeOA;
        public double StartWorkTimeOA;
        public bool IsUpgrading;
        public double StartUpgradeTimeOA;
        public bool IsEvoluting;
        public double StartEvoTimeOA;
        public float GrowthExpAttrib0;
        /// <summary>
        /// Unspent attribute points. The constructor sets the start value to 10, PlusAttrib spends
        /// points, MinusAttrib refunds them, and each Upgrade adds one.
        /// </summary>
        public int Point;
        public int Grade = 1;
        /// <summary>
        /// Per-slot skill grades start at 1, so GetSkillGrade returns 1 for a slotted skill that
        /// has never been upgraded.
        /// </summary>
        public int[] SkillGrades = new int[] { 1, 1, 1, 1, 1 };
        /// <summary>
        /// Per-slot evolution classes start at 0, and EvolutionSkill looks up the row whose
        /// NextClasses equals the current class + 1.
        /// </summary>
        public int[] SkillClasses = new int[5];
        public int ProducedCount;
        /// <summary>
        /// Every skill the avatar has studied, equipped or not, and it may be null. AddSkill and
        /// ForgetSkill replace the whole array with a rebuilt copy rather than editing it in place.
        /// </summary>
        public int[] MySkillIDs;
        public List<int> EquipIDList = new List<int>();
        /// <summary>
        /// Equipment worn by the avatar, with at most one entry per equip MyType when it is filled
        /// through UpdateAvatarEquip. TotalEquipValues sums the stats of these entries.
        /// </summary>
        public List<EquipInst> EquipInstList;

        public AvatarInst()
        {
            // Equip list and starting Point are set here, while Grade, SkillGrades and the growth
            // arrays get their start values from field initializers.
            EquipInstList = new List<EquipInst>();
            Point = 10;
        }

        public int Count
        {
            get { return m_count; }
            set { m_count = value; }
        }
        public DateTime CreateTime { get { return DateTime.FromOADate(CreateTimeOA); } }
        public DateTime StartWorkTime { get { return DateTime.FromOADate(StartWorkTimeOA); } }
        public DateTime StartUpgradeTime { get { return DateTime.FromOADate(StartUpgradeTimeOA); } }
        public DateTime StartEvoTime { get { return DateTime.FromOADate(StartEvoTimeOA); } }

        public LocalData.AvatarType MyType
        {
            // Reinterprets the integer Type field as an AvatarType, and the setter writes the enum
            // back as an int.
            get { return (LocalData.AvatarType)Type; }
            set { Type = (int)value; }
        }

        public int[] SkillIDs
        {
           // Builds a new five-element array on every read, so writing into the result never
           // changes the slots. Loops that call SkillIDs in their condition and body allocate a
           // new array each time.
           get { return new int[]{ SkillID1, SkillID2, SkillID3, SkillID4, SkillID5 }; }
        }

        public int Index
        {
            get { return m_index; }
            set { m_index = value; }
        }

        public LocalData.AvatarData MyData
        {
            get
            {
                // Returns null when ProtoID has no prototype row. Many members below dereference
                // MyData directly, so they require ProtoID to be present in AvatarDB.
                if (LocalDataManager.Instance.DataBank.AvatarDB.ContainsKey(ProtoID))
                {
                    return LocalDataManager.Instance.DataBank.AvatarDB[ProtoID];
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Scales CurCost by 1 + 3 * (1 - power/100), so the cost is lowest at high power. With
        /// CurCost 10: power 100 gives factor 1 and cost 10, power 50 gives 2.5 and cost 25, and
        /// power 0 gives 4 and cost 40. The division is by 100.0f, so power is not cut to whole
        /// percents.
        /// </summary>
        public int GetActualCost(int power)
        {
            int cost = (int)Math.Floor(CurCost * (1.0f + 3.0f * (1.0f - power / 100.0f)));
            // Above power 133 the factor turns negative, for example power 200 gives 1 + 3 * (-1)
            // = -2 and a cost of -20, which is clamped here to 0.
            if (cost < 0)
            {
                cost = 0;
            }
            return cost;
        }

        public int TotalBattlePoint
        {
            get
            {
                // TotalEquipValues is rebuilt from the equip list on every read.
                LocalData.EquipData data = TotalEquipValues;
                float longShotFactor = 1.0f;
                // Avatars whose prototype has LongShot get a fixed 1.5 multiplier on the score.
                if (MyData.LongShot)
                {
                    longShotFactor = 1.5f;
                }

                // Score = ceil(factor * sqrt(HP) * Att / (60 / AttSpeed)), with each stat being
                // the avatar value plus the equipment total. Example: HP 100, Att 10, AttSpeed 6
                // and no LongShot give 1 * 10 * 10 / 10 = 10, returned as 100. A total AttSpeed of
                // 0 makes the divisor infinite and the result 0.
                int battlePoint = (int)Math.Ceiling(longShotFactor * Math.Pow(CurHP + data.HP, 0.5) * (CurAtt + data.Att) / (60.0f / (CurAttSpeed + data.AttSpeed)));

                return battlePoint * 10;
            }
        }

        public LocalData.EquipData TotalEquipValues
        {
            get
            {
                // Sums the ten stats of every worn item into one fresh EquipData.
                LocalData.EquipData data = new LocalData.EquipData();

                for (int i = 0; i < EquipInstList.Count; i++)
                {
                    EquipInst inst = EquipInstList[i];
                    // An item counts only when it has prototype data and its GradeGrowthID exists
                    // in EquipGradeGrowthDB. Otherwise even its base stats are left out.
                    if (inst.MyData != null)
                    {
                        if (LocalDataManager.Instance.DataBank.EquipGradeGrowthDB.ContainsKey(inst.MyData.GradeGrowthID))
                        {
                            LocalData.EquipGradeGrowthData growthData = LocalDataManager.Instance.DataBank.EquipGradeGrowthDB[inst.MyData.GradeGrowthID];
                            // Growth is linear in the item's grade above 1. Example: base Att 5,
                            // growth Att 2 and item Grade 3 give 5 + 2 * 2 = 9.
                            int level = inst.Grade - 1;
                            data.HP += inst.MyData.HP + growthData.HP * level;
                            data.HPRecover += inst.MyData.HPRecover + growthData.HPRecover * level;
                            data.MP += inst.MyData.MP + growthData.MP * level;
                            data.MPRecover += inst.MyData.MPRecover + growthData.MPRecover * level;
                            data.Food += inst.MyData.Food + growthData.Food * level;
                            data.FoodRecover += inst.MyData.FoodRecover + growthData.FoodRecover * level;
                            data.Att += inst.MyData.Att + growthData.Att * level;
                            data.AttSpeed += inst.MyData.AttSpeed + growthData.AttSpeed * level;
                            data.Def1 += inst.MyData.Def1 + growthData.Def1 * level;
                            data.MoveSpeed += inst.MyData.MoveSpeed + growthData.MoveSpeed * level;
                        }
                    }
                }

                return data;
            }
        }


        //------ 2nd Attribs
        public float MaxFood
        {
            get
            {
                // Each Max/Cur stat below is the grade value from CurGradeAttribsData plus the
                // matching m_ex_ bonus. The bonus is only as current as the last
                // Convert1stTo2ndAttribs call.
                float value = CurGradeAttribsData.Food;
                value += m_ex_food;
                return value;
            }
        }
        public float CurFoodRecover
        {
            get
            {
                float value = CurGradeAttribsData.FoodRecover;
                value += m_ex_foodrecover;
                return value;
            }
        }
        public int CurCost
        {
            get
            {
                // Cost has no m_ex_ bonus and is rounded up, so a grade cost of 12.2 reads as 13.
                int value = (int)Math.Ceiling(CurGradeAttribsData.Cost);
                return value;
            }
        }
        public float CurHP
        {
            get
            {
                float value = CurGradeAttribsData.HP;
                value += m_ex_hp;
                return value;
            }
        }
        public float CurHPRecover
        {
            get
            {
                float value = CurGradeAttribsData.HPRecover;
                value += m_ex_hprecover;
                return value;
            }
        }
        public float CurMP
        {
            get
            {
                float value = CurGradeAttribsData.MP;
                value += m_ex_mp;
                return value;
            }
        }
        public float CurMPRecover
        {
            get
            {
                float value = CurGradeAttribsData.MPRecover;
                value += m_ex_mprecover;
                return value;
            }
        }
        public float CurAttSpeed
        {
            get
            {
                float value = CurGradeAttribsData.AttSpeed;
                value += m_ex_attspeed;
                return value;
            }
        }
        public float CurMoveSpeed
        {
            get
            {
                float value = CurGradeAttribsData.MoveSpeed;
                value += m_ex_movespeed;
                return value;
            }
        }
        public float CurAtt
        {
            get
            {
                float value = CurGradeAttribsData.Att;
                value += m_ex_att;
                return value;
            }
        }
        public float CurDef
        {
            get
            {
                float value = CurGradeAttribsData.Def1;
                value += m_ex_def;
                return value;
            }
        }

        public float TotalUpgradeTime
        {
            get
            {
                float time = 0.0f;
                // Uses the AvatarDB indexer directly, so a ProtoID that is not in the table throws
                // KeyNotFoundException instead of returning 0.
                LocalData.AvatarData roleData = LocalDataManager.Instance.DataBank.AvatarDB[ProtoID];
                LocalData.RoleGradeExpData data = LocalDataManager.Instance.DataBank.GetRoleGradeExp(roleData.GradeExpID, Grade + 1);
                // When no row exists for Grade + 1, the upgrade time is 0.
                if (data != null)
                {
                    time = data.NeedTime;
                }
                return time;
            }
        }

        public float RemainUpgradeTime
        {
            get
            {
                float time = 0.0f;
                if (IsUpgrading)
                {
                    // Subtracts the seconds in the span that CompareDateTime returns for the start
                    // time from the full duration. Example: TotalUpgradeTime 600 and a span of 250
                    // s leave 350. A span longer than the duration is clamped to 0, and any avatar
                    // that is not upgrading reads 0.
                    time = TotalUpgradeTime - (float)CommonManager.Instance.CompareDateTime(StartUpgradeTime).TotalSeconds;
                    if (time < 0.0f)
                    {
                        time = 0.0f;
                    }
                }
                return time;
            }
        }

        public float RemainEvolutionTime
        {
            get
            {
                if (IsEvoluting)
                {
                    if (LocalDataManager.Instance.DataBank.RoleEvolutionDB.ContainsKey(ProtoID))
                    {
                        LocalData.RoleEvolutionData data = LocalDataManager.Instance.DataBank.RoleEvolutionDB[ProtoID];
                        // Remaining = NeedTime minus the seconds since StartEvoTime. Example:
                        // NeedTime 3600 and a start 1000 s ago give 2600. Unlike
                        // RemainUpgradeTime, this value is not clamped, so it goes negative once
                        // the time is past.
                        float time = data.NeedTime - (float)(CommonManager.Instance.CurDateTime - this.StartEvoTime).TotalSeconds;
                        return time;
                    }
                }
                return 0.0f;
            }
        }

        /// <summary>
        /// Recomputes every m_ex_ bonus from scratch, so it can be called repeatedly without piling
        /// up bonuses. Callers run it after any change to Grade, ProtoID, PointGrowthAttribs or
        /// AttribGrowthPoint.
        /// </summary>
        public void Convert1stTo2ndAttribs()
        {
            m_ex_food = 0.0f;
            m_ex_foodrecover = 0;
            m_ex_hp = 0;
            m_ex_hprecover = 0;
            m_ex_mp = 0;
            m_ex_mprecover = 0;
            m_ex_movespeed = 0.0f;
            m_ex_attspeed = 0.0f;
            m_ex_att = 0.0f;
            m_ex_def = 0;

            // All conversions read exchange table 1, keyed by primary attribute type.
            int ex_id = 1;

            // Only primary attribute types 0 to 3 are converted, which matches the four-element
            // growth arrays that GetAttribValueByType indexes.
            for (int i = 0; i < 4; i++)
            {
                int attrib_type = i;
                // The primary value is the sum of the prototype base, grade growth,
                // AttribGrowthPoint and PointGrowthAttribs for this type.
                float point = GetAttribValueByType((LocalData.AttribType)attrib_type);

                // A type with no exchange row adds nothing.
                if (LocalDataManager.Instance.DataBank.RoleAttribExchangeDB.ContainsKey(ex_id) && LocalDataManager.Instance.DataBank.RoleAttribExchangeDB[ex_id].ContainsKey(attrib_type))
                {
                    LocalData.RoleAttribExchangeData exData = LocalDataManager.Instance.DataBank.RoleAttribExchangeDB[ex_id][attrib_type];
                    // Each positive coefficient adds coefficient * primary value to its bonus.
                    // Example: a primary value of 20 and exData.HP 5 add 100 to m_ex_hp, while
                    // zero or negative coefficients are skipped.
                    if (exData.Food > 0)
                    {
                        m_ex_food += exData.Food * point;
                    }
                    if (exData.FoodRecover > 0)
                    {
                        m_ex_foodrecover += exData.FoodRecover * point;
                    }
                    if (exData.HP > 0)
                    {
                        m_ex_hp += exData.HP * point;
                    }
                    if (exData.HPRecover > 0)
                    {
                        m_ex_hprecover += exData.HPRecover * point;
                    }
                    if (exData.MP > 0)
                    {
                        m_ex_mp += exData.MP * point;
                    }
                    if (exData.MPRecover > 0)
                    {
                        m_ex_mprecover += exData.MPRecover * point;
                    }
                    if (exData.MoveSpeed > 0)
                    {
                        m_ex_movespeed += exData.MoveSpeed * point;
                    }
                    if (exData.AttSpeed > 0)
                    {
                        m_ex_attspeed += exData.AttSpeed * point;
                    }
                    // Attack is the one bonus that is also filtered by the avatar's AttType.
                    if (exData.Att > 0 && exData.AttType == this.AttType)
                    {
                        m_ex_att += exData.Att * point;
                    }
                    if (exData.Def1 > 0)
                    {
                        m_ex_def += exData.Def1 * point;
                    }
                }
            }
           
        }

        /// <summary>
        /// Cache behind CurGradeAttribsData. Null means it will be rebuilt from Grade on the next
        /// read.
        /// </summary>
        LocalData.ObjectDataWith2ndAttribs m_cur_grade_attribs_data = null;

        /// <summary>
        /// Builds stats for any grade from the prototype without touching the cache, so callers can
        /// also preview other grades. It requires MyData to be non-null.
        /// </summary>
        public LocalData.ObjectDataWith2ndAttribs GetAttribsDataByGrade(int grade)
        {
            LocalData.ObjectDataWith2ndAttribs tempData = new LocalData.ObjectDataWith2ndAttribs();
            
            tempData.Att = MyData.Att;
            tempData.Def1 = MyData.Def1;
            tempData.HP = MyData.HP;
            tempData.HPRecover = MyData.HPRecover;
            tempData.MP = MyData.MP;
            tempData.MPRecover = MyData.MPRecover;
            tempData.Food = MyData.Food;
            tempData.FoodRecover = MyData.FoodRecover;
            tempData.MoveSpeed = MyData.MoveSpeed;
            tempData.AttSpeed = MyData.AttSpeed;
            tempData.Cost = MyData.Cost;

            // With no GradeGrowthID, or an ID that is not in RoleGradeGrowthDB, the prototype's
            // base values are returned without flooring.
            if (MyData.GradeGrowthID > 0)
            {
                if (LocalDataManager.Instance.DataBank.RoleGradeGrowthDB.ContainsKey(MyData.GradeGrowthID))
                {
                    LocalData.RoleGradeGrowthData growthData = LocalDataManager.Instance.DataBank.RoleGradeGrowthDB[MyData.GradeGrowthID];
                    int level = grade - 1;
                    // Att, HP and Cost grow by compound interest: base * (1 + growth)^(grade - 1),
                    // floored. Example: Att 100 with growth 0.1 at grade 3 gives 100 * 1.21 = 121.
                    tempData.Att = (float)Math.Floor(tempData.Att * Math.Pow(1.0f + growthData.Att, level));
                    tempData.HP = (float)Math.Floor(tempData.HP * Math.Pow(1.0f + growthData.HP, level));
                    tempData.Cost = (float)Math.Floor(tempData.Cost * Math.Pow(1.0f + growthData.Cost, level));
                    // The remaining stats grow linearly: base + growth * (grade - 1), floored.
                    // Example: Def1 10 with growth 2 at grade 3 gives 14. MoveSpeed and AttSpeed
                    // are floored too, which drops any fractional part.
                    tempData.Def1 = (float)Math.Floor(tempData.Def1 + growthData.Def1 * level);
                    tempData.HPRecover = (float)Math.Floor(tempData.HPRecover + growthData.HPRecover * level);
                    tempData.MP = (float)Math.Floor(tempData.MP + growthData.MP * level);
                    tempData.MPRecover = (float)Math.Floor(tempData.MPRecover + growthData.MPRecover * level);
                    // Food grows linearly for heroes and by compound interest for every other
                    // avatar type.
                    if (MyType == LocalData.AvatarType.Hero)
                    {
                        tempData.Food = (float)Math.Floor(tempData.Food + growthData.Food * level);
                    }
                    else
                    {
                        tempData.Food = (float)Math.Floor(tempData.Food * Math.Pow(1.0f + growthData.Food, level));
                    }
                    tempData.FoodRecover = (float)Math.Floor(tempData.FoodRecover + growthData.FoodRecover * level);
                    tempData.MoveSpeed = (float)Math.Floor(tempData.MoveSpeed + growthData.MoveSpeed * level);
                    tempData.AttSpeed = (float)Math.Floor(tempData.AttSpeed + growthData.AttSpeed * level);
                }
            }

            return tempData;
        }
        /// <summary>
        /// Left out of XML serialization, so a deserialized avatar rebuilds this cache lazily from
        /// its saved Grade.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public LocalData.ObjectDataWith2ndAttribs CurGradeAttribsData
        {
            get 
            {
                // The cache is built lazily from the current Grade. Upgrade and Evolution clear
                // it.
                if (m_cur_grade_attribs_data == null)
                {
                    m_cur_grade_attribs_data = GetAttribsDataByGrade(Grade);
                }
                return m_cur_grade_attribs_data; 
            }
            // Lets a caller inject or clear the cache directly. Setting null makes the next read
            // rebuild it.
            set { m_cur_grade_attribs_data = value; }
        }
        //------ End

        public LocalData.RoleGradeGrowthData GradeGrowthData
        {
            get
            {
                LocalData.RoleGradeGrowthData value = null;
                // Returns null when the prototype has no positive GradeGrowthID or the ID is not
                // in RoleGradeGrowthDB.
                if (MyData.GradeGrowthID > 0 && LocalDataManager.Instance.DataBank.RoleGradeGrowthDB.ContainsKey(MyData.GradeGrowthID))
                {
                    value = LocalDataManager.Instance.DataBank.RoleGradeGrowthDB[MyData.GradeGrowthID];
                }
                return value;
            }

        }
        public LocalData.RoleGradeExpData GradeExpData
        {
            get
            {
                // Looks up the requirements for the next grade by scanning the prototype's exp
                // list for the first row whose NextGrade is Grade + 1. It returns null at the top
                // grade.
                int nextGrade = Grade + 1;
                LocalData.RoleGradeExpData value = null;
                if (MyData.GradeExpID > 0 && LocalDataManager.Instance.DataBank.RoleGradeExpDB.ContainsKey(MyData.GradeExpID))
                {
                    List<LocalData.RoleGradeExpData> dataList = LocalDataManager.Instance.DataBank.RoleGradeExpDB[MyData.GradeExpID];
                    for (int i = 0; i < dataList.Count; i++)
                    {
                        if (dataList[i].NextGrade == nextGrade)
                        {
                            value = dataList[i];
                            break;
                        }
                    }
                }
                return value;
            }
        }

        public float GetGradeGrowthByAttribType(LocalData.AttribType atype)
        {
            // Prototype base for one primary attribute, plus grade growth once the avatar is past
            // grade 1.
            float value = MyData.GetAttribValueByType(atype);
            // Grade 1 adds no growth. From grade 2 on, the growth is multiplied by Grade - 1,
            // as in the stat tables. This getter looks up GradeGrowthData twice.
            if (GradeGrowthData != null && Grade > 1)
            {
                value += GradeGrowthData.GetAttribValueByType(atype) * (Grade - 1);
            }
            return value;
        }

        public float GetAttribValueByType(LocalData.AttribType atype)
        {
            float value = GetGradeGrowthByAttribType(atype);
            // atype indexes four-element arrays, so only attribute types 0 to 3 are valid here.
            value += AttribGrowthPoint[(int)atype];
            value += GetPointGrowthValue(atype);

            return value;
        }

        //Skill related
        public bool CheckSkillInUse(int skill_id)
        {
            // Matches against the five equipped slots only. Passing 0 returns true whenever any
            // slot is empty.
            for (int i = 0; i < this.SkillIDs.Length; i++)
            {
                if (this.SkillIDs[i] == skill_id)
                {
                    return true;
                }
            }
            return false;
        }

        public bool CheckSkillStudied(int skill_id)
        {
            // Checks the studied list, which may be null before anything has been learned.
            if (this.MySkillIDs != null)
            {
                for (int i = 0; i < this.MySkillIDs.Length; i++)
                {
                    if (this.MySkillIDs[i] == skill_id)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the evolution row that takes the skill from its current class to the next one. It
        /// returns null when the skill is not slotted but has no class-1 row, or when it is already
        /// at the top class.
        /// </summary>
        public LocalData.SkillEvolutionData GetNextSkillEvolutionData(int skill_id)
        {
            int nextClasses = GetSkillClasses(skill_id) + 1;

            LocalData.SkillEvolutionData data = null;

            if (LocalDataManager.Instance.DataBank.SkillEvolutionDB.ContainsKey(skill_id))
            {
                List<LocalData.SkillEvolutionData> dataList = LocalDataManager.Instance.DataBank.SkillEvolutionDB[skill_id];
                if (dataList != null && dataList.Count > 0)
                {
                    for (int i = 0; i < dataList.Count; i++)
                    {
                        if (dataList[i].NextClasses == nextClasses)
                        {
                            data = dataList[i];
                            break;
                        }
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// True when a next evolution exists and, if use_res is set, the tribe's storage can cover
        /// its NeedResources.
        /// </summary>
        public bool CheckSkillEvolutionValidate(int skill_id, bool use_res)
        {
            bool value = false;
            LocalData.SkillEvolutionData data = GetNextSkillEvolutionData(skill_id);
            if (data != null)
            {
                if (use_res)
                {
                    // Resources are checked against the parent tribe when the avatar's tribe has
                    // one. MyTribeInst has to be non-null on this path.
                    TribeInst tinst = this.MyTribeInst;
                    if (tinst.ParentID > 0)
                    {
                        tinst = tinst.ParentTribeInst;
                    }

                    if (tinst.ValidStorage(data.NeedResources))
                    {
                        value = true;
                    }
                }
                else
                {
                    value = true;
                }
            }
            return value;
        }

        /// <summary>
        /// Evolves only the first slot that holds skill_id, and a skill that is not slotted returns
        /// false.
        /// </summary>
        public bool EvolutionSkill(int skill_id, bool use_res)
        {
            bool value = false;
            for (int i = 0; i < this.SkillIDs.Length; i++)
            {
                if (this.SkillIDs[i] == skill_id)
                {
                    LocalData.SkillEvolutionData data = GetNextSkillEvolutionData(skill_id);
                    if (data != null)
                    {
                        bool valid = CheckSkillEvolutionValidate(skill_id, use_res);
                        if (valid)
                        {
                            if (use_res)
                            {
                                TribeInst tinst = this.MyTribeInst;
                                if (tinst.ParentID > 0)
                                {
                                    tinst = tinst.ParentTribeInst;
                                }

                                tinst.UseStorage(data.NeedResources);
                            }
                            // Resources are taken only after CheckSkillEvolutionValidate has
                            // passed, and then the slot's class is set to the row's NextClasses.
                            this.SkillClasses[i] = data.NextClasses;
                            value = true;

                            if (AvatarInfo.OnAvatarInstEvolutionSkill != null)
                            {
                                AvatarInfo.OnAvatarInstEvolutionSkill(this, skill_id);
                            }
                            if (OnAvatarInstUpdate != null)
                            {
                                OnAvatarInstUpdate(this);
                            }
                        }
                    }
                    break;
                }
            }

            return value;
        }

        /// <summary>
        /// Raises the grade of the first slot that holds skill_id by one. skill_id must be
        /// positive, so empty slots (0) are skipped when Upgrade walks all five slots.
        /// </summary>
        public bool UpgradeSkill(int skill_id, bool use_res)
        {
            bool value = false;
            if (skill_id > 0)
            {
                for (int i = 0; i < this.SkillIDs.Length; i++)
                {
                    if (this.SkillIDs[i] == skill_id)
                    {
                        // The cost row is keyed by skill and target grade. With no row, for
                        // example at the top grade, nothing changes and the method returns false.
                        LocalData.SkillGradeExpData data = LocalDataManager.Instance.DataBank.GetSkillGradeExpData(skill_id, (GetSkillGrade(skill_id) + 1));
                        if (data != null)
                        {
                            TribeInst tinst = this.MyTribeInst;
                            if (tinst != null && tinst.ParentID > 0)
                            {
                                tinst = tinst.ParentTribeInst;
                            }

                            bool enough = false;
                            if (use_res)
                            {
                                // Soul is deducted only when the tribe holds at least the row's
                                // Soul amount, and otherwise the grade stays as it was. With
                                // use_res false the upgrade is free.
                                if (tinst.Soul >= data.Soul)
                                {
                                    tinst.UseSoul(data.Soul);
                                    enough = true;
                                }
                            }
                            else
                            {
                                enough = true;
                            }

                            if (enough)
                            {
                                this.SkillGrades[i] += 1;
                                value = true;

                                if (AvatarInfo.OnAvatarInstUpgradeSkill != null)
                                {
                                    AvatarInfo.OnAvatarInstUpgradeSkill(this, skill_id);
                                }
                                if (OnAvatarInstUpdate != null)
                                {
                                    OnAvatarInstUpdate(this);
                                }
                            }
                        }
                        break;
                    }
                }
            }

            return value;
        }

        public int GetSkillClasses(int skill_id)
        {
            // Returns 0 for a skill that is not in any slot, which is the same value as an
            // unevolved slotted skill.
            int value = 0;
            for (int i = 0; i < this.SkillIDs.Length; i++)
            {
                if (this.SkillIDs[i] == skill_id)
                {
                    if (this.SkillClasses.Length > i)
                    {
                        value = this.SkillClasses[i];
                    }
                    break;
                }
            }
            return value;
        }

        public int GetSkillGrade(int skill_id)
        {
            // Returns 0 for a skill that is not in any slot. Slotted skills start at 1 because of
            // the SkillGrades initializer.
            int value = 0;
            for (int i = 0; i < this.SkillIDs.Length; i++)
            {
                if (this.SkillIDs[i] == skill_id)
                {
                    if (this.SkillGrades.Length > i)
                    {
                        value = this.SkillGrades[i];
                    }
                    break;
                }
            }
            return value;
        }

        /// <summary>
        /// Records a skill as studied and, when possible, places it in a slot. It returns true
        /// whenever the skill was added to MySkillIDs, even if no slot was free.
        /// </summary>
        public bool AddSkill(int skill_id, bool force_add)
        {
            bool value = false;
            if (LocalDataManager.Instance.DataBank.SkillDB.ContainsKey(skill_id))
            {
                LocalData.SkillData data = LocalDataManager.Instance.DataBank.SkillDB[skill_id];
                // AvatarID 0 marks a skill open to any avatar, and any other value limits it to
                // that prototype.
                if (data.AvatarID == 0 || data.AvatarID == this.ProtoID)
                {
                    // A skill that has already been studied is rejected, so MySkillIDs holds no
                    // duplicates through this path.
                    if (!CheckSkillStudied(skill_id))
                    {
                        // Child skills need their parent studied first, unless force_add bypasses
                        // that check.
                        if (data.ParentID == 0 || force_add || CheckSkillStudied(data.ParentID))
                        {
                            // Copies the old array into a list, appends the skill and stores a new
                            // array.
                            List<int> idList = new List<int>();
                            if (this.MySkillIDs != null)
                            {
                                idList.AddRange(this.MySkillIDs);
                            }
                            idList.Add(skill_id);
                            this.MySkillIDs = idList.ToArray();

                            // Root or forced skills take the first empty slot. When all five slots
                            // are taken, the skill stays studied but unequipped.
                            if (data.ParentID == 0 || force_add)
                            {
                                if (this.SkillID1 == 0)
                                {
                                    this.SkillID1 = skill_id;
                                }
                                else if (this.SkillID2 == 0)
                                {
                                    this.SkillID2 = skill_id;
                                }
                                else if (this.SkillID3 == 0)
                                {
                                    this.SkillID3 = skill_id;
                                }
                                else if (this.SkillID4 == 0)
                                {
                                    this.SkillID4 = skill_id;
                                }
                                else if (this.SkillID5 == 0)
                                {
                                    this.SkillID5 = skill_id;
                                }
                            }
                            else
                            {
                                // A child skill replaces its parent in the parent's slot, which
                                // keeps the slot's grade and class entries. If the parent is not
                                // slotted, the child is studied but not equipped.
                                if (this.SkillID1 == data.ParentID)
                                {
                                    this.SkillID1 = skill_id;
                                }
                                else if (this.SkillID2 == data.ParentID)
                                {
                                    this.SkillID2 = skill_id;
                                }
                                else if (this.SkillID3 == data.ParentID)
                                {
                                    this.SkillID3 = skill_id;
                                }
                                else if (this.SkillID4 == data.ParentID)
                                {
                                    this.SkillID4 = skill_id;
                                }
                                else if (this.SkillID5 == data.ParentID)
                                {
                                    this.SkillID5 = skill_id;
                                }
                            }

                            if (OnAvatarInstUpdate != null)
                            {
                                OnAvatarInstUpdate(this);
                            }
                            value = true;
                        }
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Pays the skill's Soul cost through the tribe's UseSoul before adding the skill, and with
        /// use_res false the skill is free.
        /// </summary>
        public bool StudySkill(int skill_id, bool use_res)
        {
            bool value = false;
            if (LocalDataManager.Instance.DataBank.SkillDB.ContainsKey(skill_id))
            {
                LocalData.SkillData data = LocalDataManager.Instance.DataBank.SkillDB[skill_id];

                //Avatar ownership of the skill is checked in AddSkill
                if (!use_res || (this.MyTribeInst != null && this.MyTribeInst.UseSoul(data.Soul)))
                {
                    // AddSkill applies the avatar-ownership, duplicate and parent checks. If it
                    // fails after payment, the soul is returned to the same tribe.
                    if (AddSkill(skill_id, false))
                    {
                        if (AvatarInfo.OnAvatarInstStudySkill != null)
                        {
                            AvatarInfo.OnAvatarInstStudySkill(this.ID, skill_id);
                        }
                        value = true;
                    }
                    else if (use_res)
                    {
                        this.MyTribeInst.AddSoul(data.Soul);
                    }
                }
            }
            return value;
        }

        public bool ForgetSkill(int skill_id)
        {
            bool value = false;
            // The SkillDB indexer throws for an unknown skill_id.
            LocalData.SkillData data = LocalDataManager.Instance.DataBank.SkillDB[skill_id];
            // Only child skills (ParentID > 0) that have been studied can be forgotten, so root
            // skills always stay. A tribe is required because the cost is refunded to it.
            if (this.MyTribeInst != null && data.ParentID > 0 && CheckSkillStudied(skill_id))
            {
                //Replace skill slot
                if (this.SkillID1 == skill_id)
                {
                    this.SkillID1 = data.ParentID;
                }
                else if (this.SkillID2 == skill_id)
                {
                    this.SkillID2 = data.ParentID;
                }
                else if (this.SkillID3 == skill_id)
                {
                    this.SkillID3 = data.ParentID;
                }
                else if (this.SkillID4 == skill_id)
                {
                    this.SkillID4 = data.ParentID;
                }
                else if (this.SkillID5 == skill_id)
                {
                    this.SkillID5 = data.ParentID;
                }

                //Remove skill
                List<int> idList = new List<int>();
                if (this.MySkillIDs != null)
                {
                    idList.AddRange(this.MySkillIDs);
                }
                if (idList.Contains(skill_id))
                {
                    idList.Remove(skill_id);
                }
                this.MySkillIDs = idList.ToArray();

                // Forgetting refunds the skill's full Soul cost to the avatar's own tribe.
                this.MyTribeInst.AddSoul(data.Soul);

                if (AvatarInfo.OnAvatarInstForgetSkill != null)
                {
                    AvatarInfo.OnAvatarInstForgetSkill(this.ID, skill_id);
                }
                if (OnAvatarInstUpdate != null)
                {
                    OnAvatarInstUpdate(this);
                }
                value = true;
            }
            return value;
        }

        /// <summary>
        /// Unwinds every child of skill_id, depth first, and then puts skill_id back into its
        /// default slot. It always returns true.
        /// </summary>
        public bool ResetSkillTree(int skill_id)
        {
            bool value = true;
            // The children list uses keys of the form "0_" + skill_id, so only entries stored
            // under the 0 prefix are found.
            string key = string.Format("{0}_{1}", 0, skill_id);
            if (LocalDataManager.Instance.DataBank.SkillParentByAvatar.ContainsKey(key))
            {
                List<LocalData.SkillData> subSkillData = LocalDataManager.Instance.DataBank.SkillParentByAvatar[key];
                for (int i = 0; i < subSkillData.Count; i++)
                {
                    LocalData.SkillData child = subSkillData[i];
                    // Recurses into each child and then forgets it, so the whole subtree under
                    // skill_id is cleared and refunded.
                    ResetSkillTree(child.ID);
                    // Children are reset before they are forgotten. For a chain A to B to C with C
                    // slotted, resetting A first forgets C, so the slot returns to B, and then
                    // forgets B, so the slot returns to A, with each step refunding Soul.
                    ForgetSkill(child.ID);
                }
            }

            // Uses the AvatarDB indexer, so a ProtoID that is not in the table throws.
            LocalData.AvatarData roleData = LocalDataManager.Instance.DataBank.AvatarDB[this.ProtoID];
        
            // The skill is written into the slot whose index it has in the prototype's default
            // list. A skill that is not one of the prototype's defaults leaves all slots
            // unchanged.
            if (roleData.SkillID1 == skill_id)
            {
                this.SkillID1 = skill_id;
            }
            else if (roleData.SkillID2 == skill_id)
            {
                this.SkillID2 = skill_id;
            }
            else if (roleData.SkillID3 == skill_id)
            {
                this.SkillID3 = skill_id;
            }
            else if (roleData.SkillID4 == skill_id)
            {
                this.SkillID4 = skill_id;
            }
            else if (roleData.SkillID5 == skill_id)
            {
                this.SkillID5 = skill_id;
            }

            if (AvatarInfo.OnAvatarInstResetSkill != null)
            {
                AvatarInfo.OnAvatarInstResetSkill(this.ID, skill_id);
            }

            if (OnAvatarInstUpdate != null)
            {
                OnAvatarInstUpdate(this);
            }

            return value;
        }

        /// <summary>
        /// Keeps one item per equip type: an item of a type already worn replaces the old one in
        /// place, and a new type is appended. No update event fires.
        /// </summary>
        public void UpdateAvatarEquip(EquipInst equip_inst)
        {
            bool upd = false;
            for (int i = 0; i < this.EquipInstList.Count; i++)
            {
                if (this.EquipInstList[i].MyType == equip_inst.MyType)
                {
                    this.EquipInstList[i] = equip_inst;
                    upd = true;
                    break;
                }
            }

            if (!upd)
            {
                this.EquipInstList.Add(equip_inst);
            }
        }

        /// <summary>
        /// The three growth arrays are indexed by primary attribute type 0 to 3. PointGrowthAttribs
        /// holds levels bought with Point, AttribGrowthExps holds the partial exp toward the next
        /// AttribGrowthPoint, and AttribGrowthPoint holds points earned from that exp.
        /// </summary>
        public float[] PointGrowthAttribs = new float[4];
        public float[] AttribGrowthExps = new float[4];
        public float[] AttribGrowthPoint = new float[4];
        
        public float GetPointGrowthValue(LocalData.AttribType atype)
        {
            return PointGrowthAttribs[(int)atype];
        }

       
        /// <summary>
        /// Accepts negative amounts, and Point has no lower bound here. Zero is ignored without an
        /// event.
        /// </summary>
        public void AddAttirbPoint(int points)
        {
            if (points != 0)
            {
                this.Point += points;
                if (OnAvatarInstUpdate != null)
                {
                    OnAvatarInstUpdate(this);
                }
            }
        }
        
        /// <summary>
        /// Undoes one bought level of the attribute and refunds the NeedPoint of the level being
        /// removed, which is the amount PlusAttrib charged to reach it. It returns the new Point.
        /// </summary>
        public int MinusAttrib(LocalData.AttribType atype)
        {
            int attrib_id = (int)atype;
            int cur = (int)GetPointGrowthValue(atype);
            if (cur > 0)
            {
                if (LocalDataManager.Instance.DataBank.RoleAttribPointDB.ContainsKey(attrib_id))
                {
                    Dictionary<int, LocalData.RoleAttribPointData> subData = LocalDataManager.Instance.DataBank.RoleAttribPointDB[attrib_id];
                    // No refund or decrement happens when the current level has no cost row or is
                    // already 0. The stats are still recomputed and the event still fires.
                    if (subData.ContainsKey(cur))
                    {
                        LocalData.RoleAttribPointData rpoint = subData[cur];
                        this.Point += rpoint.NeedPoint;
                        PointGrowthAttribs[(int)atype] = PointGrowthAttribs[(int)atype] - 1;
                    }
                }
            }

            Convert1stTo2ndAttribs();

            if (OnAvatarInstUpdate != null)
            {
                OnAvatarInstUpdate(this);
            }
            return this.Point;
        }

        /// <summary>
        /// Buys one more level of the attribute when its cost is positive and affordable, and
        /// otherwise leaves the state unchanged. Either way it recomputes the bonuses, fires the
        /// update and returns Point.
        /// </summary>
        public int PlusAttrib(LocalData.AttribType atype)
        {
            // Example: at level 2 the cost is row 3's NeedPoint. A later MinusAttrib at level 3
            // refunds that same row, so buying and selling balance out.
            int need_point = GetNeedPointByAttrib(atype);
            if (need_point > 0 && this.Point >= need_point)
            {
                this.Point -= need_point;
                PointGrowthAttribs[(int)atype] = PointGrowthAttribs[(int)atype] + 1;
            }

            Convert1stTo2ndAttribs();

            if (OnAvatarInstUpdate != null)
            {
                OnAvatarInstUpdate(this);
            }
            return this.Point;
        }

        public int GetNeedPointByAttrib(LocalData.AttribType atype)
        {
            int value = 0;
            int attrib_id = (int)atype;
            if (LocalDataManager.Instance.DataBank.RoleAttribPointDB.ContainsKey(attrib_id))
            {
                Dictionary<int, LocalData.RoleAttribPointData> subData = LocalDataManager.Instance.DataBank.RoleAttribPointDB[attrib_id];
                // Costs are keyed by the level being bought, that is, the current level + 1. A
                // missing row gives 0, which PlusAttrib treats as maxed out.
                int next_cur = ((int)GetPointGrowthValue(atype) + 1);
                if (subData.ContainsKey(next_cur))
                {
                    LocalData.RoleAttribPointData rpoint = subData[next_cur];
                    value = rpoint.NeedPoint;
                }
            }
            return value;
        }

        /// <summary>
        /// Adds exp and performs as many grade-ups as it covers, keeping the leftover. It returns
        /// true for any positive amount, whether or not a level was gained.
        /// </summary>
        public bool AddExp(int nums)
        {
            bool value = false;
            if (nums > 0)
            {
                this.Exp += nums;

                int next_grade = this.Grade + 1;

                LocalData.AvatarData adata = LocalDataManager.Instance.DataBank.AvatarDB[ProtoID];
                LocalData.RoleGradeExpData rgeData = LocalDataManager.Instance.DataBank.GetRoleGradeExp(adata.GradeExpID, next_grade);
                
                // Each pass pays the next grade's NeedExp. Example: Exp 0 plus 250, with 100
                // needed for grade 2 and 120 for grade 3, gives grade 2 with 150 left, then grade
                // 3 with 30 left. The loop stops when no row exists for the next grade.
                while (rgeData != null && this.Exp >= rgeData.NeedExp)
                {
                    this.Exp -= rgeData.NeedExp;
                                       
                    if (OnAvatarInstUpdate != null)
                    {
                        OnAvatarInstUpdate(this);
                    }
                    // Upgrade bypasses the timed-upgrade path, so the IsUpgrading state is neither
                    // checked nor changed here.
                    Upgrade();
                    

                    next_grade = this.Grade + 1;
                    rgeData = LocalDataManager.Instance.DataBank.GetRoleGradeExp(adata.GradeExpID, next_grade);
                }

                value = true;
            }
            return value;
        }

        /// <summary>
        /// Pass a negative building_grade to skip the building requirement. Otherwise the building
        /// must be at least the row's BuildingGrade.
        /// </summary>
        public bool CheckUpgradeValidate(bool use_res, int building_grade)
        {
            bool value = false;

            LocalData.RoleGradeExpData data = LocalDataManager.Instance.DataBank.GetRoleGradeExp(this.MyData.GradeExpID, (this.Grade + 1));
            if (data != null)
            {
                // Fails when no row exists for the next grade, so an avatar at the top grade can
                // never start an upgrade.
                if (building_grade < 0 || building_grade >= data.BuildingGrade)
                {
                    if (use_res)
                    {
                        // Resources come from the parent tribe when there is one.
                        if (this.MyTribeInst != null && this.MyTribeInst.ParentID > 0)
                        {
                            TribeInst tinst = TribeInfo.Instance.GetTribeInst(this.MyTribeInst.ParentID);
                            if (tinst != null && tinst.ValidStorage(data.NeedResources))
                            {
                                value = true;
                            }
                        }
                        else if (this.MyTribeInst != null && this.MyTribeInst.ValidStorage(data.NeedResources))
                        {
                            value = true;
                        }
                    }
                    else
                    {
                        value = true;
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// When not upgrading, this validates the next grade, charges resources and starts the
        /// timer. When already upgrading, it only finishes the upgrade if the time has run out, and
        /// otherwise returns false.
        /// </summary>
        public bool StartUpgradingByTime(bool use_res)
        {
            bool value = false;
            // Resources come from the parent tribe when there is one, which matches the check in
            // CheckUpgradeValidate.
            if (!IsUpgrading)
            {
                LocalData.RoleGradeExpData data = LocalDataManager.Instance.DataBank.GetRoleGradeExp(this.MyData.GradeExpID, (this.Grade + 1));
                if (data != null)
                {
                    value = CheckUpgradeValidate(use_res, -1);
                    if (value)
                    {
                        if (use_res)
                        {
                            if (this.MyTribeInst.ParentID > 0)
                            {
                                TribeInst tinst = TribeInfo.Instance.GetTribeInst(this.MyTribeInst.ParentID);
                                if (tinst != null)
                                {
                                    tinst.UseStorage(data.NeedResources);
                                }
                            }
                            else if (this.MyTribeInst != null)
                            {
                                this.MyTribeInst.UseStorage(data.NeedResources);
                            }
                        }

                        IsUpgrading = true;
                        StartUpgradeTimeOA = CommonManager.Instance.CurDateTimeOA;
                        if (AvatarInfo.OnAvatarInstStartUpgrading != null)
                        {
                            AvatarInfo.OnAvatarInstStartUpgrading(this);
                        }

                        // A zero NeedTime finishes the upgrade in the same call, and
                        // FinishUpgrading then sends the update events.
                        if (RemainUpgradeTime <= 0.0f)
                        {
                            FinishUpgrading();
                        }
                        else
                        {
                            if (OnAvatarInstUpdate != null)
                            {
                                OnAvatarInstUpdate(this);
                            }
                        }
                    }
                }
            }
            else
            {
                if (RemainUpgradeTime <= 0.0f)
                {
                    value = FinishUpgrading();
                }
            }
            return value;
        }

        /// <summary>
        /// Completes a running upgrade early. Less than 3 s remaining is free, and otherwise the
        /// tribe, or its parent, pays diamonds.
        /// </summary>
        public bool FinishUpgradingImmediately()
        {
            bool value = false;
            if (IsUpgrading)
            {
                if (RemainUpgradeTime < 3.0f)
                {
                    FinishUpgrading();
                    value = true;
                }
                else
                {
                    TribeInst tinst = TribeInfo.Instance.GetTribeInst(this.TribeInstID);
                    if (tinst.ParentID > 0)
                    {
                        tinst = TribeInfo.Instance.GetTribeInst(tinst.ParentID);
                    }

                    // ConvertTimeToDiamond turns the remaining seconds into a diamond cost. If
                    // UseDiamond fails, the upgrade keeps running and the method returns false.
                    int cost = CommonManager.Instance.ConvertTimeToDiamond(RemainUpgradeTime);
                    if (tinst.UseDiamond(cost))
                    {
                        FinishUpgrading();
                        value = true;
                    }
                }
            }
            return value;
        }

        public bool FinishUpgrading()
        {
            bool value = false;
            if (IsUpgrading)
            {
                // Clearing the flag before Upgrade means code that reacts to the upgrade events
                // already sees IsUpgrading as false.
                IsUpgrading = false;
                Upgrade();
                value = true;
            }
            return value;
        }

        /// <summary>
        /// Applies one grade-up and its side effects. It has no guard of its own, so callers such
        /// as AddExp and FinishUpgrading decide when it runs.
        /// </summary>
        public void Upgrade()
        {
            this.Grade += 1;

            Convert1stTo2ndAttribs();
            // Clearing the cache makes the Cur* stats rebuild for the new grade on their next
            // read.
            m_cur_grade_attribs_data = null;
            // Each grade-up grants one attribute point, and AddAttirbPoint fires an update event
            // of its own.
            AddAttirbPoint(1);

            //For non-hero avatars, upgrade skills
            if (this.MyType != LocalData.AvatarType.Hero)
            {
                // Non-hero avatars also raise each slotted skill by one grade, free of charge.
                // Empty slots are skipped because UpgradeSkill requires a positive id.
                for (int i = 0; i < this.SkillIDs.Length; i++)
                {
                    UpgradeSkill(this.SkillIDs[i], false);
                }
            }
            
            
            if (AvatarInfo.OnAvatarInstUpgrade != null)
            {
                AvatarInfo.OnAvatarInstUpgrade(this);
            }
            if (OnAvatarInstUpdate != null)
            {
                OnAvatarInstUpdate(this);
            }

            //Check auto evolution
            if (LocalDataManager.Instance.DataBank.RoleEvolutionDB.ContainsKey(this.ProtoID))
            {
                LocalData.RoleEvolutionData data = LocalDataManager.Instance.DataBank.RoleEvolutionDB[this.ProtoID];
                // Evolves at once, without a timer or cost, when the new grade equals the row's
                // AutoGrade and the target prototype exists.
                if (data.AutoGrade == this.Grade && LocalDataManager.Instance.DataBank.AvatarDB.ContainsKey(data.NextRoleID))
                {
                    Evolution();
                }
            }
        }

        /// <summary>
        /// Charges NeedResources and starts the evolution timer. It returns IsEvoluting, so a call
        /// made while an evolution is already running also returns true.
        /// </summary>
        public bool StartEvolution(bool use_res)
        {
            if (!IsEvoluting && LocalDataManager.Instance.DataBank.RoleEvolutionDB.ContainsKey(this.ProtoID))
            {
                LocalData.RoleEvolutionData data = LocalDataManager.Instance.DataBank.RoleEvolutionDB[this.ProtoID];
                if (LocalDataManager.Instance.DataBank.AvatarDB.ContainsKey(data.NextRoleID))
                {

                    bool vvalue = false;
                    if (use_res)
                    {
                        // Unlike upgrades, resources are taken from the avatar's own tribe and
                        // never from a parent. A failed UseStorage leaves the avatar not evolving.
                        TribeInst tinst = TribeInfo.Instance.GetTribeInst(this.TribeInstID);
                        if (tinst != null && tinst.UseStorage(data.NeedResources))
                        {
                            vvalue = true;
                        }
                    }
                    else
                    {
                        vvalue = true;
                    }

                    if (vvalue)
                    {
                        IsEvoluting = true;
                        StartEvoTimeOA = CommonManager.Instance.CurDateTimeOA;
                        if (AvatarInfo.OnAvatarInstStartEvolution != null)
                        {
                            AvatarInfo.OnAvatarInstStartEvolution(this);
                        }
                        if (OnAvatarInstUpdate != null)
                        {
                            OnAvatarInstUpdate(this);
                        }
                    }
                }
            }
            return this.IsEvoluting;
        }

        /// <summary>
        /// Pays diamonds for the remaining evolution time and then evolves. If the tribe is missing
        /// or payment fails, nothing changes.
        /// </summary>
        public void FinishEvolutionImmediately()
        {
            if (IsEvoluting)
            {
                TribeInst tinst = TribeInfo.Instance.GetTribeInst(this.TribeInstID);

                int cost = CommonManager.Instance.ConvertTimeToDiamond(RemainEvolutionTime);
                if (tinst != null && tinst.UseDiamond(cost))
                {
                    Evolution();
                }
            }
        }

        /// <summary>
        /// Switches the avatar to the next prototype. It does not check IsEvoluting, so the
        /// auto-evolution in Upgrade and the timed path share it.
        /// </summary>
        public void Evolution()
        {
            if (LocalDataManager.Instance.DataBank.RoleEvolutionDB.ContainsKey(this.ProtoID))
            {
                LocalData.RoleEvolutionData data = LocalDataManager.Instance.DataBank.RoleEvolutionDB[this.ProtoID];
                if (LocalDataManager.Instance.DataBank.AvatarDB.ContainsKey(data.NextRoleID))
                {
                    this.ProtoID = data.NextRoleID;

                    LocalData.AvatarData adata = LocalDataManager.Instance.DataBank.AvatarDB[data.NextRoleID];
                    // Grade never decreases: it is raised to the new prototype's Grade only when
                    // that is higher.
                    if (adata.Grade > this.Grade)
                    {
                        this.Grade = adata.Grade;
                    }
                    this.IsEvoluting = false;
                    // The cache has to be cleared because GetAttribsDataByGrade reads the new
                    // prototype's base values and growth.
                    m_cur_grade_attribs_data = null;

                    Convert1stTo2ndAttribs();

                    if (AvatarInfo.OnAvatarInstEvolution != null)
                    {
                        AvatarInfo.OnAvatarInstEvolution(this, data.ID, data.NextRoleID);
                    }
                    if (OnAvatarInstUpdate != null)
                    {
                        OnAvatarInstUpdate(this);
                    }
                }
            }
        }

        public delegate void DgtOnAvatarInstUpdate(AvatarInst inst);
        /// <summary>
        /// The static delegate is shared by all avatars, and each call passes the changed instance.
        /// </summary>
        public static DgtOnAvatarInstUpdate OnAvatarInstUpdate;

        /// <summary>
        /// Adds earned growth points directly and recomputes the bonuses, without an update event.
        /// </summary>
        public void AddAttribGrowthPoint(LocalData.AttribType atype, int point)
        {
            int attrib = (int)atype;
            this.AttribGrowthPoint[attrib] += point;
            Convert1stTo2ndAttribs();
        }

        /// <summary>
        /// Accumulates attribute exp and converts it into at most one AttribGrowthPoint per call.
        /// </summary>
        public void AddAttribGrowthExp(LocalData.AttribType atype, float nums)
        {
            int attrib = (int)atype;
            this.AttribGrowthExps[attrib] += nums;

            // The threshold is CalcNextExp of the current points, taken before any point is added.
            float next_exp = CalcNextExp(AttribGrowthPoint[attrib]);
            // Both sides are truncated to int. Example: 0 points (threshold 30) and 75 exp give
            // times 2, but only one point is added and 75 % 30 = 15 is kept, with the fraction of
            // the exp dropped.
            int times = (int)AttribGrowthExps[attrib] / (int)next_exp;
            if (times > 0)
            {
                AddAttribGrowthPoint(atype, 1);
                AttribGrowthExps[attrib] = (int)AttribGrowthExps[attrib] % (int)next_exp;
                Convert1stTo2ndAttribs();

                if (OnAvatarInstUpdate != null)
                {
                    OnAvatarInstUpdate(this);
                }
            }
        }

        public void AddFriendship(double nums)
        {
            // The amount is truncated toward zero, so 2.7 adds 2 and -1.5 adds -1.
            this.Friendship += (int)nums;
            if (OnAvatarInstUpdate != null)
            {
                OnAvatarInstUpdate(this);
            }
            if (OnAvatarInstUpdate != null)
            {
                OnAvatarInstUpdate(this);
            }
        }

        /// <summary>
        /// Exp needed for the next growth point is 30 * (points + 1)^2: 30 at 0 points, 120 at 1
        /// and 270 at 2.
        /// </summary>
        float CalcNextExp(float cur_grade)
        {
            return 30.0f * (float)Math.Pow(cur_grade + 1.0f, 2.0f);
        }

        public void SetHouse(int inst_id)
        {
            // The event fires only when the id actually changes.
            if (this.HouseInstID != inst_id)
            {
                this.HouseInstID = inst_id;
                if (OnAvatarInstUpdate != null)
                {
                    OnAvatarInstUpdate(this);
                }
            }
        }

        public void SetCurBuilding(int inst_id)
        {
            // The event fires only when the id actually changes.
            if (this.CurBuildingInstID != inst_id)
            {
                this.CurBuildingInstID = inst_id;
                if (OnAvatarInstUpdate != null)
                {
                    OnAvatarInstUpdate(this);
                }
            }
        }

        public void AddProducedCount()
        {
            // Raises no event.
            ProducedCount += 1;
        }

        public bool ChangeTirbe(int tribe_inst_id)
        {
            bool value = false;
            // Returns false without firing events when the avatar is already in that tribe.
            if (this.TribeInstID != tribe_inst_id)
            {
                //unregister from the old Tribe
                if (this.MyTribeInst != null && this.MyTribeInst.AvatarInstList.Contains(this))
                {
                    // The removal runs while TribeInstID still holds the old id, before it is
                    // overwritten below.
                    this.MyTribeInst.AvatarInstList.Remove(this);
                }

                //register to the new Tribe
                this.TribeInstID = tribe_inst_id;

                // Registration with the new tribe is passed to TribeInfo.
                TribeInfo.Instance.UpdateTribeRoleInsts(tribe_inst_id, this);
                if (OnAvatarInstUpdate != null)
                {
                    OnAvatarInstUpdate(this);
                }
                value = true;
            }
            return value;
        }

        public bool ChangeHorse(int horse_id)
        {
            bool value = false;
            // The horse must exist in the avatar's tribe, and MyTribeInst has to be non-null for
            // this check.
            if (this.HorseInstID != horse_id && this.MyTribeInst.ExistsHorse(horse_id))
            {
                this.HorseInstID = horse_id;
                value = true;

                if (AvatarInfo.OnAvatarInstChangeHorse != null)
                {
                    AvatarInfo.OnAvatarInstChangeHorse(this);
                }
                if (OnAvatarInstUpdate != null)
                {
                    OnAvatarInstUpdate(this);
                }
            }
            return value;
        }

        /// <summary>
        /// Backing fields of Count and Index.
        /// </summary>
        private int m_count;
        private int m_index;

        /// <summary>
        /// Bonuses written only by Convert1stTo2ndAttribs. As private fields they are not written
        /// by XmlSerializer, so they read 0 after loading until that conversion runs again.
        /// </summary>
        private float m_ex_food;
        private float m_ex_foodrecover;
        private float m_ex_hp;
        private float m_ex_hprecover;
        private float m_ex_mp;
        private float m_ex_mprecover;
        private float m_ex_movespeed;
        private float m_ex_attspeed;
        private float m_ex_att;
        private float m_ex_def;
    }
}
