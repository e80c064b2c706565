// Description:
// 將 xml 文件读取到 dictionary 中備用。

using System;
using System.Xml;
using System.Security;
using System.Collections.Generic;
using System.IO;

using Mono.Xml;
using UnityEngine;

namespace CroodsLibs
{
    /// <summary>
    /// LocalData holds the game's configuration tables as public dictionaries and lists, together
    /// with the nested record classes those tables hold. Load fills every table by calling one
    /// Parse method per record type. Each Parse method first tries a packed binary resource named
    /// "Binary" plus the type name and falls back to XML read through LoadXmlNode. Many getters
    /// further down build lazy caches from these tables on first use and never rebuild them, so
    /// call them only after Load has finished.
    /// </summary>
    public class LocalData
    {
        /// <summary>
        /// HeroType is never read from data. AvatarData.MyHeroType derives it: Kid when Age is
        /// under 10, otherwise Man or Woman depending on Sex.
        /// </summary>
        public enum HeroType : int
        {
            Man = 1,
            Woman = 2,
            Kid = 3,
        }

        /// <summary>
        /// AvatarData.MySex casts its integer Sex column to this enum. MyHeroType treats any value
        /// other than Male, including 0, as Woman.
        /// </summary>
        public enum SexType : int
        {
            Male = 1,
            Female = 2,
        }

        /// <summary>
        /// TribeData.MyType and TaskData.MyEnemyTribeType cast integer columns to this enum.
        /// GetTribesByType groups TribeDB by it.
        /// </summary>
        public enum TribeType : int
        {
            None = 0,
            Child = 1,
            Pirate = 2,
            Boss = 3,
            NPC = 4,
        }

        /// <summary>
        /// The non-zero values are single bits (1, 2, 4, 8). AvatarData.MyType casts Type to this
        /// enum, and InitialAvatarList compares the result only against Warrior and Boss.
        /// </summary>
        public enum AvatarType : int
        {
            None = 0,
            Hero = 1,
            Warrior = 2,
            Boss = 4,
            Building = 8,
        }

        /// <summary>
        /// BuildingData.MyType casts its Type column to this enum. GetValidProductsByHomeGrade
        /// treats only Farm, Production and Factory as producing buildings. An integer from data
        /// that has no member here still casts without error; it just matches no case.
        /// </summary>
        public enum BuildingType : int
        {
            None = 0,
            Home = 1,
            Passable = 2,
            BuildSlot = 3,
            Mine = 4,
            Pool = 5,
            Gate = 9,
            Warehouse = 101,
            Warrior = 102,
            House = 103,
            Farm = 104,
            Production = 105,
            Factory = 106,
            Defense = 1000,
            Boss = 1001,
            Spawn = 1002,
            BossIdol = 1003,
        }

        /// <summary>
        /// The non-zero values are single bits, as in AvatarType. Both BuildingData and AvatarData
        /// expose MyBuildingTarget, which casts their integer BuildingTarget column to this enum.
        /// </summary>
        public enum BuildingTargetType : int
        {
            None = 0,
            Home = 1,
            Money = 2,
            Woods = 4,
            Warehouse = 8,
            Produce = 16,
            Battle = 32,
        }

        /// <summary>
        /// MakeupData.MyType casts to this enum. FlagMakeupsByGrade looks only at Flag, while
        /// GetMakeupListByType groups makeups under every value that occurs in MakeupDB.
        /// </summary>
        public enum MakeupType : int
        {
            Flag = 1,
            Idol = 2,
            Fire = 3,
            Bell = 4,
            Roof = 5,
            Product = 6,
            Photo = 7,
            Upgrade = 9,
            Boss = 10,
            Warrior = 11,
            Weapon = 12,
        }

        /// <summary>
        /// DialogData.MyType reads and writes its Type column through this enum.
        /// </summary>
        public enum DialogType : int
        {
            None = 0,
            Mission = 1,
            Task = 2,
            Pirate = 3,
        }

        /// <summary>
        /// BoardCastItemInfo.MyType casts its Type field to this enum.
        /// </summary>
        public enum BoardCastType : int
        {
            None = 0,
            Normal = 1,
            Offline = 9,
        }

        /// <summary>
        /// ProductData.MyType and BuildingData.MyProductType cast to this enum. Money products are
        /// left out of GetValidProductsByHomeGrade. DNA products feed GetDNAProducts and decide how
        /// TaskData splits rewards. Woods products absorb destroyed-building woods in
        /// GetBaseRewards.
        /// </summary>
        public enum ProductType : int
        {
            None = 0,
            Diamond = 1, // 钻石
            Product = 2, // 通用道具
            Item = 3, // 组件
            Money = 4, // 金钱
            Woods = 5, // 木材
            Soul = 6, // 灵魂
            TribeExp = 7, // 部落经验
            Star = 8, // 星
            DNA = 9, // 碎片
            Friendship = 10, // 友谊值
            Warrior = 11, // 门客
            Obsidian = 12, // 黑曜石
            Spirit = 13, // 英魂
            
            Bread = 14, // 面包
            BBQ = 15, // 肉
            Soup = 16, // 蘑菇汤
            Tool = 17, // 工具
            HeroExp = 18, // 英雄经验

            Crops = 21, // 农作物
            Fish = 22, // 鱼类
            Animal = 23, // 动物

            Stock = 31, // 财物
            Horse = 35, // 船
            
            Makeup = 98, // 装饰
            Building = 99, // 建筑
            RMB = 100, // RMB
        }

        /// <summary>
        /// The values 21 to 24 do not overlap the ProductType values used above.
        /// </summary>
        public enum DNA : int
        {
            Earth = 21,
            Wind = 22,
            Water = 23,
            Fire = 24,
        }

        /// <summary>
        /// None = -1 matches the -1 default of ProductData.GrowthAttribType; GetAttribProducts
        /// indexes only products whose value is above -1. GetAttribValueByType answers only the
        /// four primary attributes, Physx to Agile, and returns 0 for every other member.
        /// </summary>
        public enum AttribType : int
        {
            None = -1,
            Physx = 0,
            Stength = 1,
            Intel = 2,
            Agile = 3,
            HP = 4,
            HPRecover = 5,
            MP = 6,
            MPRecover = 7,
            Food = 8,
            FoodRecover = 9,
            ATK = 10,
            DEF = 11,
            AttSpeed = 12,
            MoveSpeed = 13,
        }

        /// <summary>
        /// BuffData.MyType casts its Type column to this enum. The value 1 has no member, so a row
        /// with Type 1 casts to an unnamed value.
        /// </summary>
        public enum BuffType : int
        {
            Normal = 0,         // 正常
            Dizzy = 2,          // 眩晕
            Shake = 3,          // 晃动
            Ghost = 4,          // 鬼魂
            SkillBoost = 5,     // 强化技能
            Back = 6,           // 后退
            SetColor = 7,       // 持续变色
            Hard = 8,           // 强化
            Stone = 9,          // 石化
        }
        
        /// <summary>
        /// SkillData.MyType casts its Type column to this enum.
        /// </summary>
        public enum SkillType : int
        {
            Internal = 0, // 内功
            NormalAttack = 1, // 平a
            External = 2, // 外功
            Evolution = 3, // 进化
            Passive = 4,
        }

        /// <summary>
        /// EquipData.MyType, and HorseData through inheritance, cast Type to this enum.
        /// </summary>
        public enum EquipType : int
        {
            None = 0,
            Body = 1, // 服装
            Hair = 2, // 发型
            Weapon = 3, // 兵器
            Ring = 4, // 配饰
            Necklase = 5, // 项链
            Watch = 6, // 表
            WorkTool = 98,
            CarryGoods = 99,
        }

        /// <summary>
        /// GoodsData.MyType casts its Type column to this enum. GoodsDB is also keyed by the same
        /// Type column, so each list in GoodsDB holds one store type.
        /// </summary>
        public enum StoreType : int
        {
            None = 0,
            Treasure = 1, // 宝箱，道具
            Building = 2, // 建筑
            Makeup = 3, // 建筑装饰
            Defense = 4, // 防御设施
            Boss = 5,
        }

        /// <summary>
        /// TaskData.MyTaskType casts to this enum. MainTaskList collects every type except None and
        /// Elite. GetBaseRewards adds a star only for ChildTribe, Battle and Boss. ChildTribe also
        /// decides whether DNA rewards come out of GetBaseRewards or out of GetRandomRewards.
        /// </summary>
        public enum TaskType : int
        {
            None = 0,
            ChildTribe = 1,
            Battle = 2,
            Port = 3,
            Island = 4,
            Boss = 5,
            Elite = 6,
            Empty = 9,
        }

        /// <summary>
        /// MissionData.MyType casts its Type column to this enum.
        /// </summary>
        public enum MissionType : int
        {
            Main = 0,
            Battle = 1,
            Order = 2,
        }
        #region Tribe
        /// <summary>
        /// TribeExpEventDB is keyed by the Type attribute, so only one row per event value is kept.
        /// TribeExpEventData.MyType casts that key back to this enum.
        /// </summary>
        public enum TribeExpEvent : int
        {
            CreateBuilding = 1, // 建造建筑
            UpgradeBuilding = 2, // 升级建筑
            BuildMakeup = 3, // 部落装饰
            CreateFarm = 4, // 建造农场
            SeedFarm = 5, // 播种农场
            GatherGoods = 6, // 收获资源
            InviteMember = 7, // 招募门客
            GatherProducts = 8, // 生产建筑收获
            Task = 100, // 完成任务
        }
        #endregion
        #region Helper
        /// <summary>
        /// HelperData.MyStage reads and writes its Stage column through this enum.
        /// </summary>
        public enum HelperStage : int
        {
            None = 0,
            Start = 1,
            InDialog = 2,
            EndDialog = 3,
            PreFinish = 4,
            Finished = 5,
        }

        /// <summary>
        /// HelperData.MyTriggerType and MyFinishTriggerType cast their integer columns to this
        /// enum. The values are grouped in bands of ten by the kind of object that raises them,
        /// with Manual set apart at 99.
        /// </summary>
        public enum HelperTriggerType : int
        {
            None = 0,

            // TribeInfo
            TribeUpgrade = 1,

            // 建築物
            BuildingCreated = 11,
            BuildingUpgrade = 12,
            BuildingMove = 13,
            BuildingDestroy = 14,
            BuildingCheckIn = 15,
            BuildingCheckOut = 16,
            BuildingSetWorker = 17,
            BuildingFinishBuild = 18,
            BuildingUIOpen = 19,
            BuildingUIClose = 20,

            // Avatar
            AvatarInvited = 21,
            AvatarUpgrade = 22,
            AvatarInstUpdated = 23,
            AvatarStudySkill = 24,
            AvatarForgetSkill = 25,
            AvatarEquipStrength = 26,
            AvatarEquipMake = 27,

            // 農場
            FarmSeed = 31,
            FarmGrowup = 32,
            FarmGather = 33,

            // 庫存
            BuildingStorageGather = 35,

            // 建築物主人
            BuildingSetOwner = 36,

            // 建築物裝飾
            BuildingChangeMakeup = 37,

            // 工廠
            FactoryAddProduce = 41,
            FactoryFinishProduce = 42,

            // UIFunc
            FuncUIOpen = 51,
            FuncUIClose = 52,
            FuncUISelectEquip = 53,
            FuncUISelectMakeup = 54,
            FuncUISelectSkill = 55,
            Manual = 99,
        }

        /// <summary>
        /// HelperData.MyIndicatorTargetType casts its IndicatorTargetType column to this enum.
        /// </summary>
        public enum HelperTargetType : int
        {
            None = 0,

            // 建築物主人
            Farm = 1, // 目標為哪個農場人物
            Building = 2,
            Avatar = 3,
            Makeup = 4,
        }

        /// <summary>
        /// The values are grouped by the screen named in the comment above each group.
        /// </summary>
        public enum UIFuncType : int
        {
            None = 0,

            // Home - FuncBtns - Direction0
            HomeProperty = 1,
            HomeSkillList = 2,
            HomeOverview = 3,

            // Home - FuncBtns - Direction1
            EquipStrength = 4,
            EquipMake = 5,

            // Home - FuncBtns - Direction3
            StructureHouse = 10,
            StructureProducion = 11,
            StructureFactory = 12,

            // Farm
            FarmGather = 21,
            FarmSeed = 22,

            // HarvestPopup
            ProductList = 31,

            // Role List
            AvatarList = 31,

            // TribeUpgrade
            TribeUpgrade = 90,
        }
#endregion region

/// <summary>
/// Chooses where LoadXmlNode reads XML from.
/// </summary>
enum LoadType
{
    /// <summary>
    /// FromPath is chosen by the string constructor. LoadXmlNode then reads
    /// "&lt;m_xml_path&gt;\Local&lt;name&gt;.xml" from disk.
    /// </summary>
    FromPath = 0,
    /// <summary>
    /// FromBytes reads the table text from the MemoryStream stored under the table name in
    /// m_stream_db.
    /// </summary>
    FromBytes = 1,
    /// <summary>
    /// FromString takes the table text as-is from m_xmltext_db under the table name.
    /// </summary>
    FromString = 2,
    /// <summary>
    /// FromResource is what the parameterless constructor selects. It loads the text asset
    /// "Bundles/XmlDB/Local&lt;name&gt;" through Resources.Load.
    /// </summary>
    FromResource = 3,
}

/// <summary>
/// The folder holding the Local*.xml files. Only the path constructor sets it; in every other mode
/// it stays empty and is not read.
/// </summary>
string m_xml_path = string.Empty;
/// <summary>
/// Set only for the length of the stream constructor. It is cleared and set to null right after
/// Load, so a later LoadXmlNode call in FromBytes mode throws inside its try block, logs the
/// message and returns null.
/// </summary>
Dictionary<string, MemoryStream> m_stream_db;
/// <summary>
/// Has the same lifetime as m_stream_db but is used for FromString mode.
/// </summary>
Dictionary<string, string> m_xmltext_db;
/// <summary>
/// The prefix joined with "/Local" and the table name for Resources.Load. For example, table
/// SkillData becomes "Bundles/XmlDB/LocalSkillData".
/// </summary>
string m_in_resource_path = "Bundles/XmlDB";
/// <summary>
/// Fixed by whichever constructor ran. LoadXmlNode branches on it for every table.
/// </summary>
LoadType m_load_type;
/// <summary>
/// The table name most recently passed to LoadXmlNode. CurLoadingDB exposes it, so after a failure
/// it still names the table that was being read.
/// </summary>
string m_cur_loading_db;
int m_run_platform;
bool m_generate_bin;

/// <summary>
/// Selects Resources loading but does not load anything. The caller must call Load before using any
/// table. Until then BuildingDB and TribeBuildingCountGrowthDB are null, and the lookups that read
/// them throw.
/// </summary>
public LocalData()
{
    m_load_type = LoadType.FromResource;
}

/// <summary>
/// Loads straight away, but only when the folder exists. Otherwise it logs and returns, and every
/// table keeps its initializer, so BuildingDB and TribeBuildingCountGrowthDB remain null.
/// </summary>
public LocalData(string xml_path)
{
    m_xml_path = xml_path;
    m_load_type = LoadType.FromPath;
    if (!Directory.Exists(m_xml_path))
        CommonManager.Instance.DebugLog("Xml Path NOT Exists! " + m_xml_path);
    else
        Load(false, 0);
}

/// <summary>
/// The streams are read once during Load and then dropped. Each stream is read from its current
/// position to the end, so it must be positioned at the start, or that table comes back empty or
/// fails to parse.
/// </summary>
public LocalData(Dictionary<string, MemoryStream> mstreams)
{
    m_stream_db = mstreams;
    m_load_type = LoadType.FromBytes;
    Load(false, 0);
    // The dictionary reference was stored, not copied, so Clear also empties the dictionary the
    // caller passed in.
    m_stream_db.Clear();
    m_stream_db = null;
}

/// <summary>
/// Works like the stream constructor, but with text already decoded. The null check means a null
/// argument only affects the Load step, not the cleanup.
/// </summary>
public LocalData(Dictionary<string, string> mxmltext)
{
    m_xmltext_db = mxmltext;
    m_load_type = LoadType.FromString;
    Load(false, 0);
    if (m_xmltext_db != null)
        m_xmltext_db.Clear();
    m_xmltext_db = null;
}
//! 获取需要的节点信息
/*!
  \param db_name 加载XML文件名
  \return 节点信息
*/
public SecurityElement LoadXmlNode(string db_name)
{
    // LoadXmlNode turns one table into the parsed "Datas" element, or null. It reads the text from
    // the source chosen by m_load_type and parses it with SecurityParser. The name is recorded
    // first so CurLoadingDB still reports this table if parsing throws.
    m_cur_loading_db = db_name;
    //
    SecurityParser xml_reader = new SecurityParser();
    SecurityElement child_node = null;
    try
    {
        //! 転換成 SecurityParser
        if (m_load_type == LoadType.FromPath)
        {
            // Example: with m_xml_path "Data" and db_name "SkillData" the file read is
            // "Data\LocalSkillData.xml". The separator is a literal backslash, not Path.Combine.
            string xml_name = m_xml_path + "\\Local" + db_name + ".xml";
            string xml_text_string = File.ReadAllText(xml_name);
            xml_reader.LoadXml(xml_text_string);
        #region resource
        }
        else if (m_load_type == LoadType.FromString)
        {
            // The texts passed to the constructor are keyed by table name.
            xml_reader.LoadXml(m_xmltext_db[db_name]);
        }
        else if (m_load_type == LoadType.FromBytes)
        {
            // A key missing from m_stream_db throws KeyNotFoundException. The catch below turns
            // that into a logged message and a null result.
            xml_reader.LoadXml(new StreamReader(m_stream_db[db_name]).ReadToEnd());
        }
        else if (m_load_type == LoadType.FromResource)
        {
            // Resources.Load returns null for a missing asset. The ToString call on the next line
            // then throws, and that too ends in the catch with a null result.
            UnityEngine.Object xml_text_object = Resources.Load(m_in_resource_path + "/Local" + db_name);
            string xml_text_string = xml_text_object.ToString();
            xml_text_object = null;
            xml_reader.LoadXml(xml_text_string);
        }
        #endregion
        if (xml_reader != null)
        {
            SecurityElement db_node = xml_reader.ToXml();
            if (db_node != null)
            {
                // Only the root's child tagged "Datas" is returned. A "Datas" element with no
                // children is treated the same as a missing one, so callers only ever see null or
                // an element that has rows.
                SecurityElement datas_node = db_node.SearchForChildByTag("Datas");
                if (datas_node != null && datas_node.Children != null)
                    child_node = datas_node;
            }
        }
    }
    catch (Exception ex)
    {
        // Every failure ends here: read errors, parse errors and missing keys alike. The caller
        // gets null and skips the table, so a broken file shows up only as this log line and an
        // empty table.
        CommonManager.Instance.DebugLog(ex.Message);
    }
    return child_node;
}
#region common functions
/// <summary>
/// GenerateTData builds one record from one XML row. It creates T with its parameterless
/// constructor, then sets each public field whose name matches an attribute. Only fields are set,
/// never properties, so aliases such as GoodsID or BuildingID get their values through the ID
/// field. A missing or blank attribute leaves the field initializer in place; for example
/// TribeData.Grade stays 1.
/// </summary>
private T GenerateTData<T>(SecurityElement child_node)
{
    // Using generic to pase !
    Type type = typeof(T);
    System.Reflection.FieldInfo[] vPropertyInfos = type.GetFields();
    // 所有在 xml 中的欄位
    T data = (T)Activator.CreateInstance(type);
    foreach (System.Reflection.FieldInfo property_info in vPropertyInfos)
    {
        if (property_info.IsPublic && child_node.Attributes[property_info.Name] != null)
        {
            // Values are trimmed, so " 12 " parses as 12. A value that is only whitespace becomes
            // empty and is skipped like a missing attribute.
            string value = child_node.Attributes[property_info.Name].ToString().Trim();
            if (value != string.Empty)
            {
                try
                {
                    // Convert.ChangeType turns "12" into int 12 and "0.5" into a float. It also
                    // accepts "TRUE" or "false" for bool, case-insensitively. A value that fails
                    // to convert is logged with the field name and leaves that field at its
                    // initializer, and the remaining fields are still filled.
                    property_info.SetValue(data, Convert.ChangeType(value, property_info.FieldType));
                }
                catch(Exception e)
                {
                    CommonManager.Instance.DebugLog("GenerateTData Error: " + e.Message + "\n, " + property_info.Name + " = " + value);
                }
            }
        }
    }
    return data;
}

/// <summary>
/// WriteBinaryData writes one record's public fields in name-sorted order, matching ReadBinaryData.
/// Only int, float, double, bool and string fields produce bytes; fields of other types are skipped
/// on both sides, so the two stay aligned. A missing attribute is written as 0, false or an empty
/// string. Reading back therefore yields 0 where GenerateTData would have kept a field initializer,
/// such as Grade = 1 or GrowthAttribType = -1.
/// </summary>
private void WriteBinaryData<T>(SecurityElement child_node, ref BinaryWriter bw)
{
    Type type = typeof(T);
    var vPropertyInfos = type.GetFields();
    // Must sort property infos by Name //
    List<System.Reflection.FieldInfo> sort_infos = new List<System.Reflection.FieldInfo>(vPropertyInfos);
    // Sorting by name gives the writer and the reader a fixed order that does not depend on the
    // order reflection returns fields in. Adding, removing or renaming a public field on a record
    // class changes the layout, so the binary files must be written again for the reader to match.
    sort_infos.Sort(ComparePropertyInfos);
    for (int i = 0; i < sort_infos.Count; i++)
    {
        System.Reflection.FieldInfo property_info = sort_infos[i];
        if (property_info.IsPublic)
        {
            try
            {
                string value = string.Empty;
                if (child_node.Attributes[property_info.Name] != null)
                    value = child_node.Attributes[property_info.Name].ToString().Trim();
                if (property_info.FieldType == typeof(int))
                {
                    // Empty becomes "0" so ChangeType has something to parse. Each record then has
                    // the same byte size whatever its attributes hold.
                    if (string.IsNullOrEmpty(value)) value = "0";
                    bw.Write((int)System.Convert.ChangeType(value, property_info.FieldType));
                }
                else if (property_info.FieldType == typeof(float))
                {
                    if (string.IsNullOrEmpty(value)) value = "0";
                    bw.Write((float)System.Convert.ChangeType(value, property_info.FieldType));
                }
                else if (property_info.FieldType == typeof(double))
                {
                    if (string.IsNullOrEmpty(value)) value = "0";
                    bw.Write((double)System.Convert.ChangeType(value, property_info.FieldType));
                }
                else if (property_info.FieldType == typeof(bool))
                {
                    // "FALSE" converts through ChangeType because bool parsing ignores case.
                    if (string.IsNullOrEmpty(value)) value = "FALSE";
                    bw.Write((bool)System.Convert.ChangeType(value, property_info.FieldType));
                }
                else if (property_info.FieldType == typeof(string))
                {
                    // BinaryWriter writes a string with a length prefix, which ReadString on the
                    // reading side expects.
                    bw.Write((string)System.Convert.ChangeType(value, property_info.FieldType));
                }
            }
            catch (Exception)
            {
                CommonManager.Instance.DebugLog("WriteBinaryData Error = " + type.ToString() + ", vPropertyInfo = " + property_info.Name);
            }
        }
    }
}

/// <summary>
/// ReadBinaryData is the mirror of WriteBinaryData. It walks the same sorted field list and reads
/// one value per supported field type. It must be called with the reader at the first byte of a
/// record, and it leaves the reader at the first byte of the next one. A stream that ends early
/// throws EndOfStreamException.
/// </summary>
private T ReadBinaryData<T>(ref BinaryReader br)
{
    Type type = typeof(T);
    var vPropertyInfos = type.GetFields();
    T data = (T)Activator.CreateInstance(type);
    // Must sort property infos by Name //
    List<System.Reflection.FieldInfo> sort_infos = new List<System.Reflection.FieldInfo>(vPropertyInfos);
    sort_infos.Sort(ComparePropertyInfos);
    for (int i = 0; i < sort_infos.Count; i++)
    {
        System.Reflection.FieldInfo property_info = sort_infos[i];
        if (property_info.IsPublic)
        {
            object value = null;
            if (property_info.FieldType == typeof(int))
            {
                value = br.ReadInt32();
            }
            else if (property_info.FieldType == typeof(float))
            {
                value = br.ReadSingle();
            }
            else if (property_info.FieldType == typeof(double))
            {
                value = br.ReadDouble();
            }
            else if (property_info.FieldType == typeof(bool))
            {
                value = br.ReadBoolean();
            }
            else if (property_info.FieldType == typeof(string))
            {
                value = br.ReadString();
            }
            // value stays null only for unsupported field types. Those fields keep their
            // initializer because no bytes were consumed for them.
            if (value != null)
                property_info.SetValue(data, Convert.ChangeType(value, property_info.FieldType));
        }
    }
    return data;
}

/// <summary>
/// IsLoadFromBin always returns true, so every Parse method tries the binary resource first and
/// reads XML only when LoadResource returns null.
/// </summary>
bool IsLoadFromBin
{
    get
    {
        return true;
    }
}
#endregion

/// <summary>
/// Orders fields by name for both binary writing and reading. String.CompareTo is
/// culture-sensitive, so the file has to be read under a culture that orders these names the same
/// way as the one that wrote it.
/// </summary>
private int ComparePropertyInfos(System.Reflection.FieldInfo item0, System.Reflection.FieldInfo item1)
{
	return item0.Name.CompareTo(item1.Name);
}

#region parse functions
/// <summary>
/// ParseListObject returns rows in file order, with no index. key_name only filters: a row needs
/// that attribute and it must parse as an int, but duplicate keys are all kept. The binary layout
/// is an int count followed by that many records, with no key stored.
/// </summary>
private List<T> ParseListObject<T>(string key_name)
{
    List<T> ret = new List<T>();
    Type type = typeof(T);
    string bin_path = "Assets\\Resources\\Bundles\\BinDB\\Binary" + type.Name + ".bytes";
    bool load_from_xml = true;
    if (IsLoadFromBin)
    {
        // The resource name, for example "BinaryMissionData", matches the file name written in the
        // editor branch below.
        UnityEngine.Object bin_object = CommonNetwork.LoadResource(ResourceManager.ResourceType.XmlDB, "Binary" + type.Name);
        if (bin_object != null)
        {
            TextAsset bin_asset = bin_object as TextAsset;
            Stream bin_stream = new MemoryStream(bin_asset.bytes);
            BinaryReader br = new BinaryReader(bin_stream);
            bin_object = null;
            // The count read here comes from the first int the writer emits, so it must match the
            // number of records that follow.
            int count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                T data = ReadBinaryData<T>(ref br);
                ret.Add(data);
            }
            bin_stream.Close();
            br.Close();
            load_from_xml = false;
        }
    }
    if (load_from_xml)
    {
        SecurityElement datas_node = LoadXmlNode(type.Name);
        if (datas_node != null)
        {
            int data_count = 0;
            foreach (SecurityElement child_node in datas_node.Children)
            {
                // Rows with another tag, or without the key attribute, are skipped without a log
                // line.
                if (child_node.Tag == "Data" && child_node.Attributes[key_name] != null)
                {
                    int key_value = -1;
                    // The parsed key itself is discarded; parsing only decides whether the row is
                    // kept.
                    if (!int.TryParse(child_node.Attributes[key_name].ToString(), out key_value))
                    {
                        CommonManager.Instance.DebugLog(type.ToString() + ", " + key_name + " Can't Parse To INT!");
                    }
                    else
                    {
                        T data = GenerateTData<T>(child_node);
                        ret.Add(data);
                        data_count++;
                    }
                }
            }
            // 編輯器中重新產生二進位檔
            if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
            {
                // The file is deleted first because FileMode.OpenOrCreate does not truncate.
                // Without the delete, a shorter new file would keep trailing bytes from the old
                // one.
                if (File.Exists(bin_path))
                    File.Delete(bin_path);
                FileStream bin_file = new FileStream(bin_path, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                BinaryWriter bw = new BinaryWriter(bin_file);
                // data_count is the number of rows kept above. The second pass applies the same
                // filter, so exactly that many records follow.
                bw.Write(data_count);
                foreach (SecurityElement child_node in datas_node.Children)
                {
                    if (child_node.Tag == "Data" && child_node.Attributes[key_name] != null)
                    {
                        int key_value = -1;
                        if (!int.TryParse(child_node.Attributes[key_name].ToString(), out key_value))
                            CommonManager.Instance.DebugLog(type.ToString() + ", " + key_name + " Can't Parse To INT!");
                        else
                            WriteBinaryData<T>(child_node, ref bw);
                    }
                }
                bin_file.Close();
                bw.Close();
            }
        }
    }
    return ret;
}

/// <summary>
/// ParseXmlObject indexes rows by an integer key. The first row with a key wins; later rows with
/// the same key are logged and dropped. The binary layout is an int count, then for each row the
/// key as an int followed by its record.
/// </summary>
private Dictionary<int, T> ParseXmlObject<T>(string key_name)
{
    Dictionary<int, T> ret = new Dictionary<int, T>();
    Type type = typeof(T);
    string bin_path = "Assets\\Resources\\Bundles\\BinDB\\Binary" + type.Name + ".bytes";
    bool load_from_xml = true;
    if (IsLoadFromBin)
    {
        UnityEngine.Object bin_object = CommonNetwork.LoadResource(ResourceManager.ResourceType.XmlDB, "Binary" + type.Name);
        if (bin_object != null)
        {
            TextAsset bin_asset = bin_object as TextAsset;
            Stream bin_stream = new MemoryStream(bin_asset.bytes);
            BinaryReader br = new BinaryReader(bin_stream);
            bin_object = null;
            int count = br.ReadInt32();
            // If the binary read throws, for example on a truncated file, load_from_xml stays true
            // and XML is read next. Rows already added from the binary stay in ret. The XML pass
            // then logs their keys as already existing and keeps the binary versions.
            try
            {
                for (int i = 0; i < count; i++)
                {
                    int key_value = br.ReadInt32();
                    T data = ReadBinaryData<T>(ref br);
                    // A key repeated inside the binary keeps its first record. The later record is
                    // still read, so the stream stays aligned.
                    if (!ret.ContainsKey(key_value))
                        ret.Add(key_value, data);
                }
                bin_stream.Close();
                br.Close();
                load_from_xml = false;
            }
            catch (Exception)
            {
                CommonManager.Instance.DebugLog(type.Name);
            }
        }
    }
    if (load_from_xml)
    {
        SecurityElement datas_node = LoadXmlNode(type.Name);
        if (datas_node != null)
        {
            int data_count = 0;
            // Only kept rows go into accepted_nodes. The rewritten binary then has no duplicate
            // keys, and its count matches data_count.
            List<SecurityElement> accepted_nodes = new List<SecurityElement>();
            foreach (SecurityElement child_node in datas_node.Children)
            {
                if (child_node.Tag == "Data" && child_node.Attributes[key_name] != null)
                {
                    int key_value = -1;
                    if (!int.TryParse(child_node.Attributes[key_name].ToString(), out key_value))
                    {
                        CommonManager.Instance.DebugLog(type.ToString() + ", " + key_name + " Can't Parse To INT!");
                    }
                    else if (ret.ContainsKey(key_value))
                    {
                        CommonManager.Instance.DebugLog(type.ToString() + ", " + key_name + " = " + key_value + " already Exists!");
                    }
                    else
                    {
                        T data = GenerateTData<T>(child_node);
                        ret.Add(key_value, data);
                        accepted_nodes.Add(child_node);
                        data_count++;
                    }
                }
            }
            // 編輯器中重新產生二進位檔
            if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
            {
                if (File.Exists(bin_path))
                    File.Delete(bin_path);
                FileStream bin_file = new FileStream(bin_path, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                BinaryWriter bw = new BinaryWriter(bin_file);
                bw.Write(data_count);
                foreach (SecurityElement child_node in accepted_nodes)
                {
                    if (child_node.Tag == "Data" && child_node.Attributes[key_name] != null)
                    {
                        int key_value = -1;
                        if (!int.TryParse(child_node.Attributes[key_name].ToString(), out key_value))
                        {
                            CommonManager.Instance.DebugLog(type.ToString() + ", " + key_name + " Can't Parse To INT!");
                        }
                        else
                        {
                            // The key goes before each record because the reader above reads the
                            // key first.
                            bw.Write(key_value);
                            WriteBinaryData<T>(child_node, ref bw);
                        }
                    }
                }
                bin_file.Close();
                bw.Close();
            }
        }
    }
    return ret;
}

/// <summary>
/// ParseXmlListObject groups every row under its integer key, in file order, and does not reject
/// duplicates. For example, rows with keys 5, 5, 7 give {5: [a, b], 7: [c]}. The binary layout is a
/// count, then key and record pairs.
/// </summary>
private Dictionary<int, List<T>> ParseXmlListObject<T>(string key_name)
{
    Dictionary<int, List<T>> ret = new Dictionary<int, List<T>>();
    Type type = typeof(T);
    string bin_path = "Assets\\Resources\\Bundles\\BinDB\\Binary" + type.Name + ".bytes";
    bool load_from_xml = true;
    if (IsLoadFromBin)
    {
        UnityEngine.Object bin_object = CommonNetwork.LoadResource(ResourceManager.ResourceType.XmlDB, "Binary" + type.Name);
        if (bin_object != null)
        {
            TextAsset bin_asset = bin_object as TextAsset;
            Stream bin_stream = new MemoryStream(bin_asset.bytes);
            BinaryReader br = new BinaryReader(bin_stream);
            bin_object = null;
            // This binary path has no try block, unlike ParseXmlObject. A truncated resource
            // throws out of Load.
            int count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                int key_value = br.ReadInt32();
                T data = ReadBinaryData<T>(ref br);
                if (!ret.ContainsKey(key_value))
                    ret.Add(key_value, new List<T>());
                ret[key_value].Add(data);
            }
            bin_stream.Close();
            br.Close();
            load_from_xml = false;
        }
    }
    if (load_from_xml)
    {
        SecurityElement datas_node = LoadXmlNode(type.Name);
        if (datas_node != null)
        {
            int data_count = 0;
            foreach (SecurityElement child_node in datas_node.Children)
            {
                if (child_node.Tag == "Data" && child_node.Attributes[key_name] != null)
                {
                    int key_value = -1;
                    if (!int.TryParse(child_node.Attributes[key_name].ToString(), out key_value))
                    {
                        CommonManager.Instance.DebugLog(type.ToString() + ", " + key_name + " Can't Parse To INT!");
                    }
                    else
                    {
                        // The list for a key is created the first time that key appears. Later
                        // rows with the same key are appended in file order.
                        if (!ret.ContainsKey(key_value))
                            ret.Add(key_value, new List<T>());
                        List<T> data_list = ret[key_value];
                        T data = GenerateTData<T>(child_node);
                        data_list.Add(data);
                        data_count++;
                    }
                }
            }
            // 編輯器中重新產生二進位檔
            if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
            {
                if (File.Exists(bin_path))
                    File.Delete(bin_path);
                FileStream bin_file = new FileStream(bin_path, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                BinaryWriter bw = new BinaryWriter(bin_file);
                bw.Write(data_count);
                foreach (SecurityElement child_node in datas_node.Children)
                {
                    if (child_node.Tag == "Data" && child_node.Attributes[key_name] != null)
                    {
                        int key_value = -1;
                        if (!int.TryParse(child_node.Attributes[key_name].ToString(), out key_value))
                        {
                            CommonManager.Instance.DebugLog(type.ToString() + ", " + key_name + " Can't Parse To INT!");
                        }
                        else
                        {
                            bw.Write(key_value);
                            WriteBinaryData<T>(child_node, ref bw);
                        }
                    }
                }
                bin_file.Close();
                bw.Close();
            }
        }
    }
    return ret;
}

/// <summary>
/// ParseXmlDictObject builds a two-level index: the first key, then the second key, then the
/// record. A row needs both attributes. A repeated second key under the same first key is logged
/// and dropped. The binary layout is a count, then first key, second key and record for each row.
/// </summary>
private Dictionary<int, Dictionary<int, T>> ParseXmlDictObject<T>(string key1, string key2)
{
    Dictionary<int, Dictionary<int, T>> ret = new Dictionary<int, Dictionary<int, T>>();
    Type type = typeof(T);
    string bin_path = "Assets\\Resources\\Bundles\\BinDB\\Binary" + type.Name + ".bytes";
    bool load_from_xml = true;
    if (IsLoadFromBin)
    {
        UnityEngine.Object bin_object = CommonNetwork.LoadResource(ResourceManager.ResourceType.XmlDB, "Binary" + type.Name);
        if (bin_object != null)
        {
            TextAsset bin_asset = bin_object as TextAsset;
            Stream bin_stream = new MemoryStream(bin_asset.bytes);
            BinaryReader br = new BinaryReader(bin_stream);
            bin_object = null;
            int count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                int first_key = br.ReadInt32();
                int second_key = br.ReadInt32();
                T data = ReadBinaryData<T>(ref br);
                if (!ret.ContainsKey(first_key))
                    ret.Add(first_key, new Dictionary<int, T>());
                // Dictionary.Add throws on a repeated pair in the binary. Nothing here catches it,
                // so the exception leaves Load.
                ret[first_key].Add(second_key, data);
            }
            bin_stream.Close();
            br.Close();
            load_from_xml = false;
        }
    }
    if (load_from_xml)
    {
        SecurityElement datas_node = LoadXmlNode(type.Name);
        if (datas_node != null)
        {
            int data_count = 0;
            List<SecurityElement> accepted_nodes = new List<SecurityElement>();
            foreach (SecurityElement child_node in datas_node.Children)
            {
                if (child_node.Tag == "Data" && child_node.Attributes[key1] != null && child_node.Attributes[key2] != null)
                {
                    try
                    {
                        // The inner dictionary for the first key is created before the second key
                        // is parsed. A row whose second key fails to parse can therefore still
                        // leave an empty inner dictionary behind.
                        int first_key = int.Parse(child_node.Attributes[key1].ToString());
                        if (!ret.ContainsKey(first_key))
                            ret.Add(first_key, new Dictionary<int, T>());
                        Dictionary<int, T> data_map = ret[first_key];
                        int second_key = int.Parse(child_node.Attributes[key2].ToString());
                        if (data_map.ContainsKey(second_key))
                        {
                            CommonManager.Instance.DebugLog(type.ToString() + ", key already exists: " + second_key.ToString() + ", " + type.Name + ", " + first_key.ToString());
                        }
                        else
                        {
                            T data = GenerateTData<T>(child_node);
                            data_map.Add(second_key, data);
                            accepted_nodes.Add(child_node);
                            data_count++;
                        }
                    }
                    catch (Exception)
                    {
                        CommonManager.Instance.DebugLog(type.ToString() + ", " + key1 + ", " + child_node.ToString());
                    }
                }
            }
            // 編輯器中重新產生二進位檔
            if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
            {
                if (File.Exists(bin_path))
                    File.Delete(bin_path);
                FileStream bin_file = new FileStream(bin_path, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                BinaryWriter bw = new BinaryWriter(bin_file);
                bw.Write(data_count);
                foreach (SecurityElement child_node in accepted_nodes)
                {
                    if (child_node.Tag == "Data" && child_node.Attributes[key1] != null && child_node.Attributes[key2] != null)
                    {
                        int first_key = int.Parse(child_node.Attributes[key1].ToString());
                        int second_key = int.Parse(child_node.Attributes[key2].ToString());
                        Dictionary<int, T> data_map = ret[first_key];
                        // Only rows whose pair is present in ret are written. These are the rows
                        // accepted above, so the count written first matches.
                        if (data_map.ContainsKey(second_key))
                        {
                            bw.Write(first_key);
                            bw.Write(second_key);
                            WriteBinaryData<T>(child_node, ref bw);
                        }
                    }
                }
                bin_file.Close();
                bw.Close();
            }
        }
    }
    return ret;
}

/// <summary>
/// CurLoadingDB returns the last table name handed to LoadXmlNode, including one whose load failed.
/// </summary>
public string CurLoadingDB
{
    get
    {
        return m_cur_loading_db;
    }
}
#endregion

/// <summary>
/// Load fills every table one after another, in the order below. The tables do not depend on each
/// other during loading. Only the TalkDB setter does extra work, building the word index. The lazy
/// caches further down are not reset, so caches built before a second Load keep the old rows.
/// </summary>
public void Load(bool generate_bin, int platform)
{
    CommonManager.Instance.DebugLog("Start LocalData Load");
    m_run_platform = platform;
    m_generate_bin = generate_bin;

    #region Load Parallel Base Data
    // CommonDB is loaded as a plain list in file order.
    CommonDB = ParseListObject<CommonData>("ID");
    #endregion Load Parallel Base Data

    #region Load nested Base Data
    // TribeGradeExpDB is keyed by the NextGrade column, so each target grade has one row.
    TribeGradeExpDB = ParseXmlObject<TribeGradeExpData>("NextGrade");
    TribeExpEventDB = ParseXmlObject<TribeExpEventData>("Type");
    TribePopGrowthList = ParseListObject<TribePopGradeGrowthData>("ID");
    DiamondByTimeDB = ParseListObject<DiamondByTimeData>("ID");
    RewardsByRankDB = ParseListObject<RewardsByRankData>("ID");
    FishDB = ParseXmlObject<FishData>("ID");
    MakeupDB = ParseXmlObject<MakeupData>("ID");
    ProductDB = ParseXmlObject<ProductData>("ID");
    AvatarDB = ParseXmlObject<AvatarData>("ID");
    EquipDB = ParseXmlObject<EquipData>("ID");
    HorseDB = ParseXmlObject<HorseData>("ID");
    SkillDB = ParseXmlObject<SkillData>("ID");
    BuffDB = ParseXmlObject<BuffData>("ID");
    MissionList = ParseListObject<MissionData>("ID");
    // Outer key AvatarType, inner key AttribType. The record's own AvatarType property is not set
    // by this load.
    RoleAttribExchangeDB = ParseXmlDictObject<RoleAttribExchangeData>("AvatarType", "AttribType");
    RoleAttribPointDB = ParseXmlDictObject<RoleAttribPointData>("AttribType", "Grade");
    // Role grade rows are grouped by GradeExpID. GetRoleGradeExp and GetAvatarGradeByBuildingGrade
    // then search each group by NextGrade.
    RoleGradeExpDB = ParseXmlListObject<RoleGradeExpData>("GradeExpID");
    RoleGradeGrowthDB = ParseXmlObject<RoleGradeGrowthData>("GradeGrowthID");
    RoleEvolutionDB = ParseXmlObject<RoleEvolutionData>("ID");
    DialogDB = ParseXmlListObject<DialogData>("DialogID");
    HelperDB = ParseXmlObject<HelperData>("ID");
    EquipGradeExpDB = ParseXmlListObject<EquipGradeExpData>("GradeExpID");
    EquipGradeGrowthDB = ParseXmlObject<EquipGradeGrowthData>("GradeGrowthID");
    EquipEvolutionDB = ParseXmlObject<EquipEvolutionData>("ID");
    // Goods are grouped by their Type column, which GoodsData.MyType reads as a StoreType.
    GoodsDB = ParseXmlListObject<GoodsData>("Type");
    SkillEvolutionDB = ParseXmlListObject<SkillEvolutionData>("SkillID");
    SkillGradeGrowthDB = ParseXmlObject<SkillGradeGrowthData>("GradeGrowthID");
    // Outer key GradeExpID, inner key NextGrade. GetSkillGradeExpData looks a row up by this pair.
    SkillGradeExpDB = ParseXmlDictObject<SkillGradeExpData>("GradeExpID", "NextGrade");
    BuffGradeGrowthDB = ParseXmlDictObject<BuffGradeGrowthData>("ID", "Grade");
    HorseGradeGrowthDB = ParseXmlObject<HorseGradeGrowthData>("GradeGrowthID");
    // Outer key building ID, inner key CurGrade.
    BuildingGradeGrowthDB = ParseXmlDictObject<BuildingGradeGrowthData>("ID", "CurGrade");
    // BuildingID, which is the ID column, then HomeGrade. GetMaxBuildingCount and
    // GetBuildingByTribeGrade read this table.
    TribeBuildingCountGrowthDB = ParseXmlDictObject<TribeBuildingCountGrowthData>("ID", "HomeGrade");
    BuildingDB = ParseXmlObject<BuildingData>("ID");
    TribeDB = ParseXmlObject<TribeData>("ID");
    TribeBuildingDB = ParseXmlListObject<TribeBuildingData>("TribeID");
    TaskDB = ParseXmlObject<TaskData>("ID");
    // This goes through the TalkDB setter, which fills m_total_words. The setter acts only while
    // m_talk_db is null, so running Load a second time does not rebuild the words.
    TalkDB = ParseXmlObject<TalkData>("ID");
    GiftcardDB = ParseXmlObject<GiftcardData>("ID");
    #endregion Load nested Base Data
    CommonManager.Instance.DebugLog("Finish LocalData Load");
}

#region Currency
/// <summary>
/// CommonData holds global settings. The initializers apply only when an XML attribute is blank;
/// the binary path yields 0 for a blank attribute instead. The products 3600 * 4, 3600 * 8 and 3600
/// * 24 evaluate to 14400, 28800 and 86400.
/// </summary>
public class CommonData
{
    public int PKDefenseLose = 0;
    public float IntelToSkillChance = 0.002f;
    public float DeffenseRate = 100;
    public int InitialTribeDiamonds = 500; // 初始化部落擁有的鑽石
    public int MaxTribePower = 100;
    public int PerTribePower = 15;
    public int NoTribePower = 80;
    public float DefaultPowerTime = 3600 * 4.0f;
    public int MaxSoulPerBattle = 30;
    public int PortNextGoInterval = 3600 * 4; // 前往端口下次戰鬥間隔
    public int BoatCountMax = 1;
    public int BoatGiftDiamonds = 5;
    public int MaxPKCountPerIslandRoot = 3;
    public int FreeIslandRefreshTribeTime = 3600 * 4;
    public int PKIslandRefreshTribeTime = 3600 * 4;
    public float RandomRateByUpPKTribes = 0.6f;
    public int RefreshBattlesInteval = 300; // 刷新海賊時間間隔
    public int RefreshBossTaskInteval = 3600 * 8; // 刷新 Boss 時間間隔
    public int EliteTaskDuration = 3600 * 24; // 菁英任務持續時間
    public int PKAttackWin = 3; // PK 任務成功攻方金星：
    public int PKChildWin = 1; // PK 任務成功守方金星：
    public float PKLostResourceRate = 0.3f;
    public float TributePerHour = 62.5f; // 每小時翅膀數量
    public int RejectOrderDeleteTime = 3600; // 拒絕訂單時間
    public int FarmWeedsMoney = 100; // 清除農場雜草得到金幣
    
    public int MaxFriendship = 10000; // 友誼最大值
    public int FriendshipPerStar = 10; // 每一星得到友誼的數量
    public bool TaskRewardIncludeBuildingWoods = false;
}
public List<CommonData> CommonDB = new List<CommonData>();
#endregion
#region base construction building
/// <summary>
/// ObjectData is the base for most records. ID and Type are filled from attributes with those
/// names. Each subclass casts Type to its own enum through MyType.
/// </summary>
public class ObjectData
{
    public int ID;
    public int Type;
    public string Name = string.Empty;
    public string Icon = string.Empty;
    public string PrefabName = string.Empty;
    public string Info = string.Empty;
}

public class ObjectDataWith1stAttribs : ObjectData
{
    public float Physx;
    public float Stength;
    public float Intel;
    public float Agile;
}
//
public class ObjectDataWith2ndAttribs : ObjectData
{
    /// <summary>
    /// Cost is the sort key for WarriorDataList and BossDataList, lowest first.
    /// </summary>
    public float Cost;
    public float HP;
    public float HPRecover;
    public float MP;
    public float MPRecover;
    public float Att;
    public int AttType;
    public float AttSpeed;
    public float MoveSpeed;
    public float Food;
    public float FoodRecover;
    public float Def1;
    public float Def2;
    public float Def3;
    public float Def4;
    public float Def5;
    protected float[] m_def_list;

    /// <summary>
    /// Defs builds its array on first read from Def1 to Def5 and returns the same array afterwards.
    /// Later changes to the Def fields are not reflected, and callers that write into the array
    /// change it for every reader.
    /// </summary>
    public float[] Defs
    {
        get
        {
            if (m_def_list == null)
                m_def_list = new float[] { Def1, Def2, Def3, Def4, Def5 };
            return m_def_list;
        }
    }
}

/// <summary>
/// ObjectDataWithAllAttribs adds the four primary attributes to the secondary ones. It is the base
/// for AvatarData, EquipData, MakeupData and the growth records.
/// </summary>
public class ObjectDataWithAllAttribs : ObjectDataWith2ndAttribs
{
    public float Physx;
    public float Stength;
    public float Intel;
    public float Agile;

    /// <summary>
    /// Only Physx, Agile, Intel and Stength map to fields. Any other AttribType, None included,
    /// returns 0.
    /// </summary>
    public float GetAttribValueByType(AttribType atype)
    {
        float value = 0.0f;
        switch (atype)
        {
            case AttribType.Physx:
                value = Physx;
                break;
            case AttribType.Agile:
                value = Agile;
                break;
            case AttribType.Intel:
                value = Intel;
                break;
            case AttribType.Stength:
                value = Stength;
                break;
            default:
                break;
        }

        return value;
    }
}

/// <summary>
/// TribeBuildingCountGrowthData: BuildingID is an alias for ID, so it carries the ID column loaded
/// from XML. The records are stored by ID and then by HomeGrade.
/// </summary>
public class TribeBuildingCountGrowthData : ObjectData
{
    public int HomeGrade;
    public int BuildingCount;

    public int BuildingID
    {
        get
        {
            return ID;
        }
        set
        {
            ID = value;
        }
    }
}
// <TribeBuildingCountGrowthDB>
// <BuildingID, <HomeGrade, Data>>
Dictionary<int, Dictionary<int, TribeBuildingCountGrowthData>> TribeBuildingCountGrowthDB;
/// <summary>
/// 取得指定等級時的建築數量資料
/// </summary>
public List<TribeBuildingCountGrowthData> GetBuildingByTribeGrade(int home_grade)
{
    // Scans every building's table and collects the rows whose HomeGrade equals home_grade
    // exactly. Unlike GetMaxBuildingCount, it does not fall back to lower grades. It throws if
    // called before Load, because the table is null until then.
    List<TribeBuildingCountGrowthData> ret = new List<TribeBuildingCountGrowthData>();
    foreach (KeyValuePair<int, Dictionary<int, TribeBuildingCountGrowthData>> pair in TribeBuildingCountGrowthDB)
    {
        foreach (KeyValuePair<int, TribeBuildingCountGrowthData> grade_pair in pair.Value)
        {
            if (grade_pair.Value.HomeGrade == home_grade)
                ret.Add(grade_pair.Value);
        }
    }
    return ret;
}
/// <summary>
/// 取得相關建築於目標地區指定等級時的建築數量最大值
/// </summary>
public int GetMaxBuildingCount(int home_grade, int building_id)
{
    // Returns the count for the exact grade when it has a row. Otherwise it walks down to the
    // nearest lower grade that has one. With rows for grades 1 and 3, a query for 5 checks 4,
    // finds 3, and returns the grade-3 count. An unknown building, or no row at or below the
    // grade, gives 0.
    int ret = 0;
    if (TribeBuildingCountGrowthDB.ContainsKey(building_id))
    {
        var mapData = TribeBuildingCountGrowthDB[building_id];
        if (mapData.ContainsKey(home_grade))
        {
            ret = mapData[home_grade].BuildingCount;
        }
        else
        {
            // The pre-decrement stops the loop at 0, so a home_grade of 0 or below never indexes
            // the map.
            while (!mapData.ContainsKey(home_grade) && --home_grade > 0) {}

            if (home_grade > 0)
                ret = mapData[home_grade].BuildingCount;
        }
    }
    return ret;
}
#endregion
#region island
public class FishData : ObjectData
{
    public float MoveSpeed;
    public float PlayingTime;
    public float BitingTime;
}
public Dictionary<int, FishData> FishDB = new Dictionary<int, FishData>();
#endregion
#region tribe
/// <summary>
/// TribePopGradeGrowthData is loaded as a plain list in file order. Rewards packs its three
/// resource pairs into StorageInst entries.
/// </summary>
public class TribePopGradeGrowthData : ObjectData
{
    public int Grade;
    public int Friendship;

    private List<StorageInst> m_produceresources;
    public int ResourceID1;
    public int ResourceNum1;
    public int ResourceID2;
    public int ResourceNum2;
    public int ResourceID3;
    public int ResourceNum3;
    /// <summary>
    /// The list is built on first read from pairs where both the ID and the count are positive, and
    /// cached. Later changes to the ResourceID or ResourceNum fields are not reflected. Setting
    /// Rewards replaces the cache outright.
    /// </summary>
    public List<StorageInst> Rewards
    {
        get
        {
            if (m_produceresources == null)
            {
                m_produceresources = new List<StorageInst>();
                if (ResourceID1 > 0 && ResourceNum1 > 0)
                    m_produceresources.Add(new StorageInst(ResourceID1, ResourceNum1));
                if (ResourceID2 > 0 && ResourceNum2 > 0)
                    m_produceresources.Add(new StorageInst(ResourceID2, ResourceNum2));
                if (ResourceID3 > 0 && ResourceNum3 > 0)
                    m_produceresources.Add(new StorageInst(ResourceID3, ResourceNum3));
            }
            return m_produceresources;
        }
        set
        {
            m_produceresources = value;
        }
    }
}
public List<TribePopGradeGrowthData> TribePopGrowthList = new List<TribePopGradeGrowthData>();

/// <summary>
/// TribeGradeExpData records are stored in TribeGradeExpDB keyed by NextGrade, so NeedExp is the
/// experience for reaching that grade.
/// </summary>
public class TribeGradeExpData : ObjectData
{
    public int NextGrade;
    public int NeedExp;
}
// <GradeExpID, <NextGrade, Need>>
public Dictionary<int, TribeGradeExpData> TribeGradeExpDB = new Dictionary<int, TribeGradeExpData>();

public class TribeExpEventData : ObjectData
{
    public TribeExpEvent MyType
    {
        get
        {
            return (TribeExpEvent)Type;
        }
    }
    public int Exp;
}
public Dictionary<int, TribeExpEventData> TribeExpEventDB = new Dictionary<int, TribeExpEventData>();

/// <summary>
/// BuildingData: MyType, MyProductType and MyBuildingTarget cast the integer columns Type,
/// ProductType and BuildingTarget to their enums.
/// </summary>
public class BuildingData : ObjectData
{
    public BuildingType MyType
    {
        get
        {
            return (BuildingType)Type;
        }
    }
    public int BlockIndex;
    public float RangeMax; // 最遠攻擊距離
    public float RangeMin; // 最近攻擊距離
    public int SkillID;
    public int Team; // 攻擊所屬隊伍
    public int TribeGrade; // 部落等級
    public int HomeGrade;
    public int Money;
    public float HP;
    public float Att;
    public float WorkTime;
    public int ProduceCount;
    public int Storage;
    public int QueueNum;
    public int MaxQueueNum;
    public int BuildingRoleGrowthID;
    public float ProduceSpeedUp;
    public int WarehouseID; // 倉庫ID
    public int WarriorID;
    public int WorkerID;
    public int WorkerID2;
    public int MineBuildingID;
    public int ProductID;
    /// <summary>
    /// MyProductType is the product type GetValidProductsByHomeGrade uses to find the products a
    /// Farm, Production or Factory building makes.
    /// </summary>
    public ProductType MyProductType
    {
        get
        {
            return (ProductType)ProductType;
        }
    }
    public int ProductType;
    public bool RandomProduce;
    public int MakeupID1;
    public int MakeupID2;
    public int MakeupID3;
    public int MakeupID4;
    public int MakeupID5;
    private int[] m_makeup_list;
    /// <summary>
    /// The array is built on first read from MakeupID1 to MakeupID5, zeros included, and then
    /// reused. Later writes to those fields are not seen.
    /// </summary>
    public int[] MakeupIDs
    {
        get
        {
            if (m_makeup_list == null)
                m_makeup_list = new int[] { MakeupID1, MakeupID2, MakeupID3, MakeupID4, MakeupID5 };
            return m_makeup_list;
        }
    }
    public BuildingTargetType MyBuildingTarget
    {
        get
        {
            return (BuildingTargetType)BuildingTarget;
        }
    }
    public int BuildingTarget;
}
/// <summary>
/// BuildingDB has no initializer, so it is null until Load assigns it.
/// </summary>
public Dictionary<int, BuildingData> BuildingDB;
/// <summary>
/// Returns the first building in dictionary enumeration order whose PrefabName matches exactly, or
/// null. The comparison is case-sensitive.
/// </summary>
public BuildingData FindBuildingDataByPrefabName(string prefab_name)
{
    BuildingData ret = null;
    foreach (KeyValuePair<int, BuildingData> pair in BuildingDB)
    {
        if (pair.Value.PrefabName == prefab_name)
        {
            ret = pair.Value;
            break;
        }
    }
    return ret;
}

/// <summary>
/// BuildingGradeGrowthData rows are stored by building ID, then CurGrade. NeedResources lists the
/// cost of that grade.
/// </summary>
public class BuildingGradeGrowthData : ObjectData
{
    public int CurGrade;
    public int TribeGrade;
    public int HomeGrade;
    public float NeedTime;
    private List<StorageInst> m_produceresources;
    public int ResourceID1;
    public int ResourceNum1;
    public int ResourceID2;
    public int ResourceNum2;
    public int ResourceID3;
    public int ResourceNum3;
    /// <summary>
    /// Built on first read from the positive resource pairs and cached. A pair with a zero ID or a
    /// zero count is left out.
    /// </summary>
    public List<StorageInst> NeedResources
    {
        get
        {
            if (m_produceresources == null)
            {
                m_produceresources = new List<StorageInst>();
                if (ResourceID1 > 0 && ResourceNum1 > 0)
                    m_produceresources.Add(new StorageInst(ResourceID1, ResourceNum1));
                if (ResourceID2 > 0 && ResourceNum2 > 0)
                    m_produceresources.Add(new StorageInst(ResourceID2, ResourceNum2));
                if (ResourceID3 > 0 && ResourceNum3 > 0)
                    m_produceresources.Add(new StorageInst(ResourceID3, ResourceNum3));
            }
            return m_produceresources;
        }
        set
        {
            m_produceresources = value;
        }
    }
    public float HP;
    public float Att;
    public float WorkTime;
    public int ProduceCount;
    public int Storage;
    public int QueueNum;
    public int BuildingRoleGrowthID;
    public float ProduceSpeedUp;
    public float GrowthSpeedUp;
    public int UpgradeMeshIndex;
    public int MakeupID;
    public int TextureIndex;
}
// <BuildingID, <Grade, Data>>
public Dictionary<int, Dictionary<int, BuildingGradeGrowthData>> BuildingGradeGrowthDB = new Dictionary<int, Dictionary<int, BuildingGradeGrowthData>>();

public class BuildingRoleGrowthData : ObjectData
{
    public float PhysxExp;
    public float StengthExp;
    public float IntelExp;
    public float AgileExp;
    public float Friendship;
}
public Dictionary<int, BuildingRoleGrowthData> BuildingRoleGrowthDB = new Dictionary<int, BuildingRoleGrowthData>();

/// <summary>
/// MakeupData: MyType casts Type to MakeupType. BuildingID ties a makeup to the building it
/// decorates.
/// </summary>
public class MakeupData : ObjectDataWithAllAttribs
{
    public int BuildingID;

    public MakeupType MyType
    {
        get
        {
            return (MakeupType)Type;
        }
    }
    public int Grade;
    public int TribeGrade;
    public int HomeGrade;
    public int WarriorID;
    public int WorkerID;
    public int WorkerID2;
}
public Dictionary<int, MakeupData> MakeupDB = new Dictionary<int, MakeupData>();
/// <summary>
/// Built once by FlagMakeupsByGrade and never rebuilt, even if MakeupDB changes later.
/// </summary>
Dictionary<int, MakeupData> m_flag_makeups;
/// <summary>
/// Keeps the first Flag-type makeup found for each Grade. The cache is built once.
/// </summary>
public Dictionary<int, MakeupData> FlagMakeupsByGrade
{
    get
    {
        if (m_flag_makeups == null)
        {
            m_flag_makeups = new Dictionary<int, MakeupData>();
            foreach (KeyValuePair<int, MakeupData> pair in MakeupDB)
            {
                // When several Flag makeups share a Grade, the one met first in MakeupDB
                // enumeration order is kept.
                if (pair.Value.MyType == MakeupType.Flag && !m_flag_makeups.ContainsKey(pair.Value.Grade))
                    m_flag_makeups.Add(pair.Value.Grade, pair.Value);
            }
        }
        return m_flag_makeups;
    }
}
Dictionary<MakeupType, List<MakeupData>> m_makeup_by_type;
/// <summary>
/// The first call groups all of MakeupDB by MyType. A type with no makeups gets an empty list added
/// to the cache. The same list object is returned on every call, so changes a caller makes to it
/// show up for every later caller.
/// </summary>
public List<MakeupData> GetMakeupListByType(MakeupType mtype)
{
    if (m_makeup_by_type == null)
    {
        m_makeup_by_type = new Dictionary<MakeupType, List<MakeupData>>();
        foreach (KeyValuePair<int, MakeupData> pair in MakeupDB)
        {
            if (!m_makeup_by_type.ContainsKey(pair.Value.MyType))
                m_makeup_by_type.Add(pair.Value.MyType, new List<MakeupData>());
            m_makeup_by_type[pair.Value.MyType].Add(pair.Value);
        }
    }
    if (!m_makeup_by_type.ContainsKey(mtype))
        m_makeup_by_type.Add(mtype, new List<MakeupData>());
    return m_makeup_by_type[mtype];
}
/// <summary>
/// Returns the first makeup in enumeration order whose WarriorID matches, or null. WarriorID
/// defaults to 0, so asking for 0 returns the first makeup that has no warrior set.
/// </summary>
public MakeupData FindMakeupByWarriorID(int warrior_id)
{
    MakeupData ret = null;
    foreach (KeyValuePair<int, MakeupData> pair in MakeupDB)
    {
        if (pair.Value.WarriorID == warrior_id)
        {
            ret = pair.Value;
            break;
        }
    }
    return ret;
}

/// <summary>
/// GoodsData: GoodsID is an alias for ID. Code is the key GetGoodsDataByCode looks goods up by.
/// </summary>
public class GoodsData : ObjectData
{
    public StoreType MyType
    {
        get
        {
            return (StoreType)Type;
        }
    }
    public int GoodsID
    {
        get
        {
            return ID;
        }
        set
        {
            ID = value;
        }
    }
    public int TheID;
    public ProductType MyPriceType
    {
        get
        {
            return (ProductType)PriceType;
        }
    }
    public int PriceType;
    public int Price;
    public int Nums;
    public string Code = string.Empty;
}
// <Store Tab ID, List<Goods>>
public Dictionary<int, List<GoodsData>> GoodsDB = new Dictionary<int, List<GoodsData>>();
Dictionary<string, GoodsData> m_goods_by_code;
/// <summary>
/// The first call indexes every goods row across all store tabs by its non-empty Code. When a code
/// repeats, the first one met wins. An unknown code returns null. A null code throws, because
/// Dictionary.ContainsKey rejects null.
/// </summary>
public GoodsData GetGoodsDataByCode(string code)
{
    if (m_goods_by_code == null)
    {
        m_goods_by_code = new Dictionary<string, GoodsData>();
        foreach (KeyValuePair<int, List<GoodsData>> pair in GoodsDB)
        {
            List<GoodsData> goods_list = pair.Value;
            for (int i = 0; i < goods_list.Count; i++)
            {
                GoodsData gdata = goods_list[i];
                if (!string.IsNullOrEmpty(gdata.Code) && !m_goods_by_code.ContainsKey(gdata.Code))
                    m_goods_by_code.Add(gdata.Code, gdata);
            }
        }
    }
    if (m_goods_by_code != null && m_goods_by_code.ContainsKey(code))
        return m_goods_by_code[code];
    return null;
}

/// <summary>
/// ProductData: ProductID is an alias for ID. MyType, the product type, also decides which
/// buildings list the product in GetValidProductsByHomeGrade.
/// </summary>
public class ProductData : ObjectData
{
    public int ProductID
    {
        get
        {
            return ID;
        }
        set
        {
            ID = value;
        }
    }
    public ProductType MyType
    {
        get
        {
            return (ProductType)Type;
        }
    }
    public float ProduceTime;
    public bool AutoResources;
    private Dictionary<int, int> m_produceresources;
    /// <summary>
    /// Built on first read from the positive pairs and keyed by resource ID. Two pairs with the
    /// same ID make Dictionary.Add throw, so the three IDs must differ.
    /// </summary>
    public Dictionary<int, int> ProduceResources
    {
        get
        {
            if (m_produceresources == null)
            {
                m_produceresources = new Dictionary<int, int>();
                if (ResourceID1 > 0 && ResourceNum1 > 0)
                    m_produceresources.Add(ResourceID1, ResourceNum1);
                if (ResourceID2 > 0 && ResourceNum2 > 0)
                    m_produceresources.Add(ResourceID2, ResourceNum2);
                if (ResourceID3 > 0 && ResourceNum3 > 0)
                    m_produceresources.Add(ResourceID3, ResourceNum3);
            }
            return m_produceresources;
        }
        set
        {
            m_produceresources = value;
        }
    }
    public int ResourceID1;
    public int ResourceNum1;
    public int ResourceID2;
    public int ResourceNum2;
    public int ResourceID3;
    public int ResourceNum3;
    public int Money;
    public int BuildingGrade;
    public AttribType MyAttribType
    {
        get
        {
            return (AttribType)GrowthAttribType;
        }
    }
    /// <summary>
    /// The default -1 equals AttribType.None and marks a product with no attribute growth.
    /// GetAttribProducts skips it.
    /// </summary>
    public int GrowthAttribType = -1;
}
public Dictionary<int, ProductData> ProductDB = new Dictionary<int, ProductData>();
Dictionary<AttribType, List<ProductData>> m_product_attribs;
/// <summary>
/// The first call groups every product whose GrowthAttribType is above -1 by its AttribType. Unlike
/// most getters here, this returns null, not an empty list, for a type with no products.
/// </summary>
public List<ProductData> GetAttribProducts(AttribType attribe_type)
{
    if (m_product_attribs == null)
    {
        m_product_attribs = new Dictionary<AttribType, List<ProductData>>();
        foreach (KeyValuePair<int, ProductData> pair in ProductDB)
        {
            if (pair.Value.GrowthAttribType > -1)
            {
                if (!m_product_attribs.ContainsKey(pair.Value.MyAttribType))
                    m_product_attribs.Add(pair.Value.MyAttribType, new List<ProductData>());
                m_product_attribs[pair.Value.MyAttribType].Add(pair.Value);
            }
        }
    }
    if (m_product_attribs.ContainsKey(attribe_type))
        return m_product_attribs[attribe_type];
    return null;
}
// <Home Grade, List<ProductData>>
Dictionary<int, List<ProductData>> m_product_list_by_homegrade;
/// <summary>
/// The first call builds a grade index over every Farm, Production and Factory building. Each
/// product of the building's product type is filed under the higher of the building's HomeGrade and
/// the product's BuildingGrade. Products with an ID of 0 or below, and Money products, are skipped.
/// Each call then merges grades 1 to home_grade with duplicates removed.
/// </summary>
public List<ProductData> GetValidProductsByHomeGrade(int home_grade)
{
    if (m_product_list_by_homegrade == null)
    {
        m_product_list_by_homegrade = new Dictionary<int, List<ProductData>>();
        foreach (KeyValuePair<int, BuildingData> pair in BuildingDB)
        {
            if (pair.Value.MyType == BuildingType.Farm || pair.Value.MyType == BuildingType.Production || pair.Value.MyType == BuildingType.Factory)
            {
                List<ProductData> pdatas = GetProductsByType(pair.Value.MyProductType);
                for (int ip = 0; ip < pdatas.Count; ip++)
                {
                    ProductData pdata = pdatas[ip];
                    if (pdata.ProductID <= 0)
                        continue;
                    if (pdata.MyType == ProductType.Money)
                        continue;
                    // Example: a Farm with HomeGrade 2 files a product with BuildingGrade 1 under
                    // grade 2, and a product with BuildingGrade 5 under grade 5. A query for grade
                    // 3 returns only the first; a query for 5 returns both.
                    if (pdata.BuildingGrade <= pair.Value.HomeGrade)
                        AddToHomeGradeProductList(pair.Value.HomeGrade, pdata);
                    else
                        AddToHomeGradeProductList(pdata.BuildingGrade, pdata);
                }
            }
        }
    }
    List<ProductData> ret = new List<ProductData>();
    // Grades of 0 or below in the index are never returned, because the loop starts at 1. A
    // home_grade below 1 returns an empty list.
    for (int grade = 1; grade <= home_grade; grade++)
    {
        if (m_product_list_by_homegrade.ContainsKey(grade))
        {
            List<ProductData> pdatas = m_product_list_by_homegrade[grade];
            for (int ip = 0; ip < pdatas.Count; ip++)
            {
                if (!ret.Contains(pdatas[ip]))
                    ret.Add(pdatas[ip]);
            }
        }
    }
    return ret;
}
/// <summary>
/// Does nothing until the index exists, and skips a product already filed under that grade.
/// </summary>
void AddToHomeGradeProductList(int home_grade, ProductData pdata)
{
    if (m_product_list_by_homegrade != null)
    {
        if (!m_product_list_by_homegrade.ContainsKey(home_grade))
            m_product_list_by_homegrade.Add(home_grade, new List<ProductData>());
        List<ProductData> pdatas = m_product_list_by_homegrade[home_grade];
        if (!pdatas.Contains(pdata))
            pdatas.Add(pdata);
    }
}
/// <summary>
/// Creates an empty list for an unknown grade. Returns null when the index has not been built yet.
/// </summary>
List<ProductData> GetProductListByHomeGrade(int home_grade)
{
    if (m_product_list_by_homegrade != null)
    {
        if (!m_product_list_by_homegrade.ContainsKey(home_grade))
            m_product_list_by_homegrade.Add(home_grade, new List<ProductData>());
        return m_product_list_by_homegrade[home_grade];
    }
    return null;
}
ProductData[] m_dna_products;
/// <summary>
/// The first call snapshots the DNA products into an array, which every later call returns.
/// </summary>
public ProductData[] GetDNAProducts()
{
    if (m_dna_products == null)
    {
        m_dna_products = GetProductsByType(ProductType.DNA).ToArray();
    }
    return m_dna_products;
}
/// <summary>
/// Scans ProductDB on every call and returns a new list.
/// </summary>
public List<ProductData> GetProductsByType(ProductType ptype)
{
    List<ProductData> ret = new List<ProductData>();
    foreach (KeyValuePair<int, ProductData> pair in ProductDB)
    {
        if (pair.Value.MyType == ptype)
            ret.Add(pair.Value);
    }
    return ret;
}
/// <summary>
/// Like GetProductsByType, but also requires BuildingGrade to equal building_grade exactly.
/// </summary>
public List<ProductData> GetProductListByBuildingGrade(ProductType ptype, int building_grade)
{
    List<ProductData> ret = new List<ProductData>();
    foreach (KeyValuePair<int, ProductData> pair in ProductDB)
    {
        if (pair.Value.MyType == ptype && pair.Value.BuildingGrade == building_grade)
            ret.Add(pair.Value);
    }
    return ret;
}

/// <summary>
/// TribeData: MyType reads and writes Type through TribeType. Grade defaults to 1 when the column
/// is blank in XML.
/// </summary>
public class TribeData : ObjectData
{
    public TribeType MyType
    {
        get
        {
            return (TribeType)Type;
        }
        set
        {
            Type = (int)value;
        }
    }
    public int MasterID;
    public int Grade = 1;
    public int ProductID;
    public bool DefaultChild = false;
    public int Money;
    public int Woods;
    public int DialogID;
}
public Dictionary<int, TribeData> TribeDB = new Dictionary<int, TribeData>();
// <TribeType, List<TribeData>>
Dictionary<TribeType, List<TribeData>> m_tribes_by_type;
/// <summary>
/// The first call groups TribeDB by MyType and sorts each group by Grade, lowest first.
/// GetTribesByTypeAndPreferGrade relies on that order. An unknown type gets an empty list added.
/// The cached list itself is returned, not a copy.
/// </summary>
public List<TribeData> GetTribesByType(TribeType ttype)
{
    if (m_tribes_by_type == null)
    {
        m_tribes_by_type = new Dictionary<TribeType, List<TribeData>>();
        foreach (KeyValuePair<int, TribeData> pair in TribeDB)
        {
            if (!m_tribes_by_type.ContainsKey(pair.Value.MyType))
                m_tribes_by_type.Add(pair.Value.MyType, new List<TribeData>());
            m_tribes_by_type[pair.Value.MyType].Add(pair.Value);
        }
        foreach (KeyValuePair<TribeType, List<TribeData>> pair in m_tribes_by_type)
        {
            // List.Sort is not stable, so tribes with equal grades may come out in any order.
            pair.Value.Sort(CompareTribeDataByGrade);
        }
    }
    if (!m_tribes_by_type.ContainsKey(ttype))
        m_tribes_by_type.Add(ttype, new List<TribeData>());
    return m_tribes_by_type[ttype];
}
/// <summary>
/// 以類型和偏好等級取得選取的部落資料
/// </summary>
public TribeData[] GetTribesByTypeAndPreferGrade(TribeType ttype, int pre_grade)
{
    // Walks the grade-sorted list from the highest grade down. It skips tribes above pre_grade,
    // takes the first grade at or below pre_grade, and collects every tribe of that grade.
    // Example: grades 1, 2, 2, 4 with pre_grade 3 skip the 4, take both 2s, then stop at the 1. A
    // pre_grade below every grade returns an empty array.
    int min_grade = 0;
    List<TribeData> temp = new List<TribeData>();
    List<TribeData> tribelist = GetTribesByType(ttype);
    for (int i = 0; i < tribelist.Count; i++)
    {
        TribeData tdata = tribelist[tribelist.Count - 1 - i];
        // min_grade becomes positive only after the first match, so this check stops the walk once
        // it reaches a grade lower than the one already chosen.
        if (min_grade > 0 && tdata.Grade < min_grade)
            break;
        if (pre_grade >= tdata.Grade)
        {
            min_grade = tdata.Grade;
            temp.Add(tdata);
        }
    }
    return temp.ToArray();
}
int CompareTribeDataByGrade(TribeData tdata0, TribeData tdata1)
{
	return tdata0.Grade.CompareTo(tdata1.Grade);
}
List<TribeData> m_default_child_tribe_list;
/// <summary>
/// The first read collects the tribes marked DefaultChild. They come from the TribeDB of
/// LocalDataManager.Instance.DataBank, not from this instance's own field. Each read returns a new
/// array copied from the cached list.
/// </summary>
public TribeData[] DefaultChildTribes
{
    get
    {
        if (m_default_child_tribe_list == null)
        {
            m_default_child_tribe_list = new List<TribeData>();
            foreach (KeyValuePair<int, TribeData> tdata in LocalDataManager.Instance.DataBank.TribeDB)
            {
                if (tdata.Value.DefaultChild)
                    m_default_child_tribe_list.Add(tdata.Value);
            }
        }
        return m_default_child_tribe_list.ToArray();
    }
}

/// <summary>
/// TribeBuildingData rows are grouped by TribeID in file order. This class does not derive from
/// ObjectData.
/// </summary>
public class TribeBuildingData
{
    public int ID;
    public int TribeID;
    public int Position;
    public int BuildingID;
    public int WarriorID;
    public int ProduceCount;
    public float DelayTime;
}
// <TribleID, List<TribeBuildingData>>
public Dictionary<int, List<TribeBuildingData>> TribeBuildingDB = new Dictionary<int,List<TribeBuildingData>>();
#endregion
#region role
/// <summary>
/// AvatarData: MyType, MySex and MyBuildingTarget cast integer columns to their enums. CanLord,
/// MyType and Cost decide membership and order in WarriorDataList and BossDataList.
/// </summary>
public class AvatarData : ObjectDataWithAllAttribs
{
    public AvatarType MyType
    {
        get
        {
            return (AvatarType)Type;
        }
    }
    public SexType MySex
    {
        get
        {
            return (SexType)Sex;
        }
    }
    /// <summary>
    /// Age is checked first, so any avatar under 10 is Kid whatever its Sex. Example: Age 8 with
    /// Sex 1 gives Kid; Age 20 with Sex 1 gives Man; Age 20 with Sex 0 gives Woman.
    /// </summary>
    public HeroType MyHeroType
    {
        get
        {
            if (Age < 10)
                return HeroType.Kid;
            else if (MySex == SexType.Male)
                return HeroType.Man;
            else
                return HeroType.Woman;
        }
    }
    public int Grade = 1;
    public int Sex;
    public int Age;
    public bool CanLord;
    public int GradeGrowthID;
    public int GradeExpID;
    public int HomeBuildingID;
    public float ShootDistance;
    public float RangeMin;
    public int SkillID1;
    public int SkillID2;
    public int SkillID3;
    public int SkillID4;
    public int SkillID5;
    private int[] m_skill_list;

    /// <summary>
    /// Built on first read from SkillID1 to SkillID5, zeros included, and then reused.
    /// </summary>
    public int[] SkillIDs
    {
        get
        {
            if (m_skill_list == null)
                m_skill_list = new int[] { SkillID1, SkillID2, SkillID3, SkillID4, SkillID5 };
            return m_skill_list;
        }
    }
    public int EquipID1;
    public int EquipID2;
    public int EquipID3;
    public int EquipID4;
    public int EquipID5;
    public int EquipID6;
    private int[] m_equip_list;

    /// <summary>
    /// Built on first read from EquipID1 to EquipID6, zeros included, and then reused.
    /// </summary>
    public int[] EquipIDs
    {
        get
        {
            if (m_equip_list == null)
                m_equip_list = new int[] { EquipID1, EquipID2, EquipID3, EquipID4, EquipID5, EquipID6 };
            return m_equip_list;
        }
    }
    public int HorseID;
    public int Space;
    public float CooldownTime;
    public int BuildingTarget;
    public BuildingTargetType MyBuildingTarget
    {
        get
        {
            return (BuildingTargetType)BuildingTarget;
        }
    }
    public bool LongShot;
    public bool NoBack;
    public bool NoDizzy;
    public bool NoStone;
}
public Dictionary<int, AvatarData> AvatarDB = new Dictionary<int, AvatarData>();
List<AvatarData> m_warrior_list;
List<AvatarData> m_boss_list;
/// <summary>
/// Fills both lists in a single pass over AvatarDB. Only avatars with CanLord set and of type
/// Warrior or Boss are included, and each list is sorted by Cost, lowest first.
/// </summary>
void InitialAvatarList()
{
    m_warrior_list = new List<AvatarData>();
    m_boss_list = new List<AvatarData>();
    foreach (KeyValuePair<int, AvatarData> pair in AvatarDB)
    {
        if (pair.Value.CanLord)
        {
            if (pair.Value.MyType == AvatarType.Warrior)
                m_warrior_list.Add(pair.Value);
            else if (pair.Value.MyType == AvatarType.Boss)
                m_boss_list.Add(pair.Value);
        }
    }
    m_warrior_list.Sort(CompareAvatarByCost);
    m_boss_list.Sort(CompareAvatarByCost);
}
/// <summary>
/// Either property triggers InitialAvatarList, which fills both lists at once. The cached list is
/// returned itself.
/// </summary>
public List<AvatarData> WarriorDataList
{
    get
    {
        if (m_warrior_list == null)
            InitialAvatarList();
        return m_warrior_list;
    }
}
public List<AvatarData> BossDataList
{
    get
    {
        if (m_boss_list == null)
            InitialAvatarList();
        return m_boss_list;
    }
}
/// <summary>
/// 取得建築等級對應的角色等級 <AvatarID, Grade>
/// </summary>
public Dictionary<int, int> GetAvatarGradeByBuildingGrade(AvatarType atype, int building_grade)
{
    // For each lord-capable avatar of atype that has a grade table, takes the first row in file
    // order where NextGrade is above 1 and BuildingGrade equals building_grade, and maps the
    // avatar ID to that NextGrade. Avatars with no such row are left out.
    Dictionary<int, int> ret = new Dictionary<int, int>();
    foreach (KeyValuePair<int, AvatarData> pair in AvatarDB)
    {
        AvatarData adata = pair.Value;
        if (adata.CanLord && adata.MyType == atype && RoleGradeExpDB.ContainsKey(adata.GradeExpID))
        {
            List<RoleGradeExpData> exp_list = RoleGradeExpDB[adata.GradeExpID];
            for (int i = 0; i < exp_list.Count; i++)
            {
                RoleGradeExpData exp_data = exp_list[i];
                if (exp_data.NextGrade > 1 && exp_data.BuildingGrade == building_grade)
                {
                    ret.Add(adata.ID, exp_data.NextGrade);
                    break;
                }
            }
        }
    }
    return ret;
}
int CompareAvatarByCost(AvatarData avatar0, AvatarData avatar1)
{
	return avatar0.Cost.CompareTo(avatar1.Cost);
}

/// <summary>
/// RoleEvolutionData: NeedResources packs the positive resource pairs into StorageInst entries on
/// first read and caches them.
/// </summary>
public class RoleEvolutionData
{
    private List<StorageInst> m_produceresources;
    public int ID;
    public int NextRoleID;
    public int NeedGrade;
    public int AutoGrade;
    public float NeedTime;
    public int ResourceID1;
    public int ResourceNum1;
    public int ResourceID2;
    public int ResourceNum2;
    public int ResourceID3;
    public int ResourceNum3;
    public List<StorageInst> NeedResources
    {
        get
        {
            if (m_produceresources == null)
            {
                m_produceresources = new List<StorageInst>();
                if (ResourceID1 > 0 && ResourceNum1 > 0)
                    m_produceresources.Add(new StorageInst(ResourceID1, ResourceNum1));
                if (ResourceID2 > 0 && ResourceNum2 > 0)
                    m_produceresources.Add(new StorageInst(ResourceID2, ResourceNum2));
                if (ResourceID3 > 0 && ResourceNum3 > 0)
                    m_produceresources.Add(new StorageInst(ResourceID3, ResourceNum3));
            }
            return m_produceresources;
        }
        set
        {
            m_produceresources = value;
        }
    }
}
public Dictionary<int, RoleEvolutionData> RoleEvolutionDB = new Dictionary<int, RoleEvolutionData>();
#endregion
#region horse
/// <summary>
/// HorseData inherits every EquipData column and adds none, so horse rows are read with the
/// equipment layout.
/// </summary>
public class HorseData : EquipData
{
}
public Dictionary<int, HorseData> HorseDB = new Dictionary<int, HorseData>();
#endregion
#region Skill
/// <summary>
/// SkillData: Grade defaults to 1 in XML loading. ParentID and Classes together let
/// GetSkillDataByParentAndClasses find a skill's variant.
/// </summary>
public class SkillData : ObjectData
{
    public int Grade = 1;
    public SkillType MyType
    {
        get
        {
            return (SkillType)Type;
        }
    }
    public int Classes;
    public int TargetType;
    public int AvatarType;
    public float Duration;
    public float BulletSpeed;
    public float FlytDistanceMax;
    public float CooldownTime;
    public float Cost;
    public float ExploseRange;
    public float ActionChance;
    public bool Explosion;
    public bool RandomPos;
    public float Power;
    public float Damage;
    public int AffectNums;
    public int AttType;
    public int BulletCount;
    public float BulletInterval;
    public float BulletHitPauseTime;
    public float ShootDelay;
    public float BulletDelay;
    public float Gravity;
    public float ShootAngle;
    public int Buff1;
    public int Buff2;
    public int Buff3;
    public int Buff4;
    public int Buff5;
    private int[] m_buff_list;

    /// <summary>
    /// Built on first read from Buff1 to Buff5, zeros included, and then reused.
    /// </summary>
    public int[] BuffIDs
    {
        get
        {
            if (m_buff_list == null)
                m_buff_list = new int[] { Buff1, Buff2, Buff3, Buff4, Buff5 };
            return m_buff_list;
        }
    }
    public int GradeExpID;
    public int GradeGrowthID;
    public int ParentID;
    public int Soul;
    public int AvatarID;
    public bool NoDamage;
    public bool IsLightening;
    public bool SelectTarget;
    public bool IsTimer;
    public float Lifetime;
}
public Dictionary<int, SkillData> SkillDB = new Dictionary<int, SkillData>();

/// <summary>
/// Reads from LocalDataManager.Instance.DataBank, not from this instance. A skill_id missing from
/// SkillDB, or a positive GradeGrowthID with no row, throws KeyNotFoundException. A GradeGrowthID
/// of 0 or below returns null.
/// </summary>
public SkillGradeGrowthData GetSkillGradeGrowthData(int skill_id)
{
    SkillData sdata = LocalDataManager.Instance.DataBank.SkillDB[skill_id];
    SkillGradeGrowthData ret = null;
    if (sdata.GradeGrowthID > 0)
        ret = LocalDataManager.Instance.DataBank.SkillGradeGrowthDB[sdata.GradeGrowthID];
    return ret;
}
/// <summary>
/// A positive GradeExpID with no table throws KeyNotFoundException. A missing next_grade inside an
/// existing table returns null through TryGetValue.
/// </summary>
public SkillGradeExpData GetSkillGradeExpData(int skill_id, int next_grade)
{
    SkillData sdata = LocalDataManager.Instance.DataBank.SkillDB[skill_id];
    SkillGradeExpData ret = null;
    if (sdata.GradeExpID > 0)
    {
        Dictionary<int, SkillGradeExpData> exp_map = LocalDataManager.Instance.DataBank.SkillGradeExpDB[sdata.GradeExpID];
        exp_map.TryGetValue(next_grade, out ret);
    }
    return ret;
}
/// <summary>
/// Returns the first skill in enumeration order with both the same ParentID and the same Classes,
/// or null.
/// </summary>
public SkillData GetSkillDataByParentAndClasses(int parent_id, int classes)
{
    SkillData ret = null;
    foreach (KeyValuePair<int, SkillData> pair in SkillDB)
    {
        if (pair.Value.ParentID == parent_id && pair.Value.Classes == classes)
        {
            ret = pair.Value;
            break;
        }
    }
    return ret;
}
// <"AvatarID_ParentID", List<SkillData>>
Dictionary<string, List<SkillData>> m_skillsbystring;
/// <summary>
/// Built once and keyed by the text "AvatarID_ParentID". For example, AvatarID 12 with ParentID 3
/// gives "12_3". Every skill is included, even those whose AvatarID or ParentID is 0.
/// </summary>
public Dictionary<string, List<SkillData>> SkillParentByAvatar
{
    get
    {
        if (m_skillsbystring == null)
        {
            m_skillsbystring = new Dictionary<string, List<SkillData>>();
            foreach (KeyValuePair<int, SkillData> pair in SkillDB)
            {
                SkillData sdata = pair.Value;
                string key = sdata.AvatarID.ToString() + "_" + sdata.ParentID.ToString();
                if (!m_skillsbystring.ContainsKey(key))
                    m_skillsbystring.Add(key, new List<SkillData>());
                m_skillsbystring[key].Add(sdata);
            }
        }
        return m_skillsbystring;
    }
}

/// <summary>
/// SkillEvolutionData rows are grouped by SkillID. NeedResources is keyed by resource ID, so the
/// three IDs must differ.
/// </summary>
public class SkillEvolutionData
{
    public int SkillID;
    public int NextClasses;
    private Dictionary<int, int> m_produceresources;
    public Dictionary<int, int> NeedResources
    {
        get
        {
            if (m_produceresources == null)
            {
                m_produceresources = new Dictionary<int,int>();
                if (ResourceID1 > 0 && ResourceNum1 > 0)
                    m_produceresources.Add(ResourceID1, ResourceNum1);
                if (ResourceID2 > 0 && ResourceNum2 > 0)
                    m_produceresources.Add(ResourceID2, ResourceNum2);
                if (ResourceID3 > 0 && ResourceNum3 > 0)
                    m_produceresources.Add(ResourceID3, ResourceNum3);
            }
            return m_produceresources;
        }
        set
        {
            m_produceresources = value;
        }
    }
    public int ResourceID1;
    public int ResourceNum1;
    public int ResourceID2;
    public int ResourceNum2;
    public int ResourceID3;
    public int ResourceNum3;
}
// <SkillID, List<Data>>
public Dictionary<int, List<SkillEvolutionData>> SkillEvolutionDB = new Dictionary<int, List<SkillEvolutionData>>();

/// <summary>
/// SkillGradeExpData rows are stored by GradeExpID, then NextGrade.
/// </summary>
public class SkillGradeExpData
{
    public int GradeExpID;
    public int NextGrade;
    public int AvatarGrade;
    public int Soul;
}
// <GradeExpID, <NextGrade, Data>>
public Dictionary<int, Dictionary<int, SkillGradeExpData>> SkillGradeExpDB = new Dictionary<int, Dictionary<int, SkillGradeExpData>>();

/// <summary>
/// SkillGradeGrowthData inherits every SkillData column, so a growth row is read with the full
/// skill layout.
/// </summary>
public class SkillGradeGrowthData : SkillData
{
}
public Dictionary<int, SkillGradeGrowthData> SkillGradeGrowthDB = new Dictionary<int, SkillGradeGrowthData>();
#endregion
#region Buff
/// <summary>
/// BuffData: MyType casts Type to BuffType. The secondary attribute columns come from
/// ObjectDataWith2ndAttribs.
/// </summary>
public class BuffData : ObjectDataWith2ndAttribs
{
    public BuffType MyType
    {
        get
        {
            return (BuffType)Type;
        }
    }
    public int TargetType;
    public int AvatarType;
    public bool ShowTips;
    public float Duration;
    public float AffectTick;
    public int AffectNums;
    public float AffectValue;
    public int ActionID;
    public float Power;
    public float Damage;
    public float MaxHP;
    public float HPS;
}
public Dictionary<int, BuffData> BuffDB = new Dictionary<int, BuffData>();

/// <summary>
/// BuffGradeGrowthData has the full buff layout and is stored by ID, then Grade.
/// </summary>
public class BuffGradeGrowthData : BuffData
{
}
public Dictionary<int, Dictionary<int, BuffGradeGrowthData>> BuffGradeGrowthDB = new Dictionary<int, Dictionary<int, BuffGradeGrowthData>>();
#endregion
#region RoleExp
/// <summary>
/// RoleGradeExpData rows are grouped by GradeExpID in file order. NeedResources is keyed by
/// resource ID, so the three IDs must differ.
/// </summary>
public class RoleGradeExpData
{
    private Dictionary<int, int> m_produceresources;
    public int GradeExpID;
    public int NextGrade;
    public int NeedExp;
    public float NeedTime;
    public int BuildingGrade;
    public string Icon = string.Empty;
    public int TextureIndex;
    public int EquipID;
    public Dictionary<int, int> NeedResources
    {
        get
        {
            if (m_produceresources == null)
            {
                m_produceresources = new Dictionary<int,int>();
                if (ResourceID1 > 0 && ResourceNum1 > 0)
                    m_produceresources.Add(ResourceID1, ResourceNum1);
                if (ResourceID2 > 0 && ResourceNum2 > 0)
                    m_produceresources.Add(ResourceID2, ResourceNum2);
                if (ResourceID3 > 0 && ResourceNum3 > 0)
                    m_produceresources.Add(ResourceID3, ResourceNum3);
            }
            return m_produceresources;
        }
        set
        {
            m_produceresources = value;
        }
    }
    public int ResourceID1;
    public int ResourceNum1;
    public int ResourceID2;
    public int ResourceNum2;
    public int ResourceID3;
    public int ResourceNum3;
}
// <GradeExpID, List<Data>>
public Dictionary<int, List<RoleGradeExpData>> RoleGradeExpDB = new Dictionary<int, List<RoleGradeExpData>>();
/// <summary>
/// Scans the group in file order and returns the first row with a matching NextGrade. Returns null
/// for an ID of 0 or below, an unknown ID, or no match.
/// </summary>
public RoleGradeExpData GetRoleGradeExp(int gradeexp_id, int next_grade)
{
    if (gradeexp_id > 0 && RoleGradeExpDB.ContainsKey(gradeexp_id))
    {
        List<RoleGradeExpData> exp_list = RoleGradeExpDB[gradeexp_id];
        for (int i = 0; i < exp_list.Count; i++)
        {
            if (exp_list[i].NextGrade == next_grade)
                return exp_list[i];
        }
    }
    return null;
}

public class RoleGradeGrowthData : ObjectDataWithAllAttribs
{
    public int GradeGrowthID;
}
public Dictionary<int, RoleGradeGrowthData> RoleGradeGrowthDB = new Dictionary<int, RoleGradeGrowthData>();

public class RoleAttribExchangeData : ObjectDataWith2ndAttribs
{
    private int m_avatartype;
    /// <summary>
    /// AvatarType is a property over a private field, so the field-based loaders never set it and
    /// it stays 0. The XML column of the same name is used only as the outer key of
    /// RoleAttribExchangeDB.
    /// </summary>
    public int AvatarType
    {
        get
        {
            return m_avatartype;
        }
        set
        {
            m_avatartype = value;
        }
    }
    /// <summary>
    /// AttribType is an alias for the inherited Type field, which is filled from the Type column,
    /// not from an AttribType column.
    /// </summary>
    public int AttribType
    {
        get
        {
            return Type;
        }
        set
        {
            Type = value;
        }
    }
}
// <AvatarType, <AttribType, Data>>
public Dictionary<int, Dictionary<int, RoleAttribExchangeData>> RoleAttribExchangeDB = new Dictionary<int, Dictionary<int, RoleAttribExchangeData>>();
#endregion
#region DiamondByTime
public class DiamondByTimeData
{
    public int ID;
    public int TimeSecond;
    public int Diamond;
}
public List<DiamondByTimeData> DiamondByTimeDB = new List<DiamondByTimeData>();
#endregion
#region RewardByRank
/// <summary>
/// RewardsByRankData: StorageInstList is built on first read from the positive resource pairs and
/// cached.
/// </summary>
public class RewardsByRankData
{
    private List<StorageInst> m_produceresources;
    public int ID;
    public int Rank;
    public List<StorageInst> StorageInstList
    {
        get
        {
            if (m_produceresources == null)
            {
                m_produceresources = new List<StorageInst>();
                if (ResourceID1 > 0 && ResourceNum1 > 0)
                    m_produceresources.Add(new StorageInst(ResourceID1, ResourceNum1));
                if (ResourceID2 > 0 && ResourceNum2 > 0)
                    m_produceresources.Add(new StorageInst(ResourceID2, ResourceNum2));
                if (ResourceID3 > 0 && ResourceNum3 > 0)
                    m_produceresources.Add(new StorageInst(ResourceID3, ResourceNum3));
            }
            return m_produceresources;
        }
        set
        {
            m_produceresources = value;
        }
    }
    public int ResourceID1;
    public int ResourceNum1;
    public int ResourceID2;
    public int ResourceNum2;
    public int ResourceID3;
    public int ResourceNum3;
}
public List<RewardsByRankData> RewardsByRankDB = new List<RewardsByRankData>();
/// <summary>
/// 依排名取得獎勵，介於兩個排名之間時按比例計算
/// </summary>
public List<StorageInst> GetRewardsByRank(int rank)
{
    // Rows are expected in ascending Rank order, as the walk below assumes. An exact rank returns
    // that row's rewards. A rank between two rows interpolates each reward of the later row from
    // the previous row's count. A rank above the last row, or not above 0, returns an empty list.
    int last_rank = 0;
    Dictionary<int, int> last_rewards = new Dictionary<int, int>();
    List<StorageInst> ret = new List<StorageInst>();
    // Reads the list held by LocalDataManager.Instance.DataBank, not this instance's own field.
    List<RewardsByRankData> rank_list = LocalDataManager.Instance.DataBank.RewardsByRankDB;
    for (int i = 0; i < rank_list.Count; i++)
    {
        RewardsByRankData rdata = rank_list[i];
        if (rank == rdata.Rank)
        {
            // This returns the row's own cached list, so a caller that changes it changes the
            // table.
            ret = rdata.StorageInstList;
            break;
        }
        if (rank > last_rank && rank < rdata.Rank)
        {
            for (int ir = 0; ir < rdata.StorageInstList.Count; ir++)
            {
                StorageInst item = rdata.StorageInstList[ir];
                if (item.Count > 0)
                {
                    int last_count = 0;
                    if (last_rewards.ContainsKey(item.ProductID))
                        last_count = last_rewards[item.ProductID];
                    int diff = item.Count - last_count;
                    // Example: Rank 1 gives 100 of a product and Rank 10 gives 10. For rank 4,
                    // diff is -90, -90 / 9 * 3 = -30, floor gives -30, plus 100 makes 70. A
                    // product missing from the previous row starts from 0. A product only in the
                    // previous row is dropped.
                    int count = (int)Math.Floor(diff / ((float)rdata.Rank - (float)last_rank) * ((float)rank - (float)last_rank)) + last_count;
                    ret.Add(new StorageInst(item.ProductID, count));
                }
            }
            break;
        }
        last_rank = rdata.Rank;
        // The previous row's rewards become last_rewards, which the interpolation looks up by
        // product ID.
        last_rewards = CommonManager.Instance.ConvertStorageListToDict(rdata.StorageInstList);
    }
    return ret;
}
#endregion
#region RoleAttribPoint
/// <summary>
/// RoleAttribPointData rows are stored by AttribType, then Grade. MyAttribType casts the integer
/// column to the enum.
/// </summary>
public class RoleAttribPointData
{
    public int AttribType;
    public AttribType MyAttribType
    {
        get
        {
            return (AttribType)AttribType;
        }
    }
    public int Grade;
    public int NeedPoint;
}
// <AttribType, <Grade, Data>>
public Dictionary<int, Dictionary<int, RoleAttribPointData>> RoleAttribPointDB = new Dictionary<int, Dictionary<int, RoleAttribPointData>>();
#endregion
#region EquipLv
public class EquipGradeGrowthData : ObjectDataWithAllAttribs
{
    public int GradeGrowthID;
}
public Dictionary<int, EquipGradeGrowthData> EquipGradeGrowthDB = new Dictionary<int, EquipGradeGrowthData>();
#endregion
#region equip
/// <summary>
/// EquipData: AvatarID ties equipment to an avatar for GetEquipListByAvatar. Grade defaults to 1 in
/// XML loading.
/// </summary>
public class EquipData : ObjectDataWithAllAttribs
{
    public int AvatarID;
    public EquipType MyType
    {
        get
        {
            return (EquipType)Type;
        }
    }
    public int EvoGrade;
    public int Grade = 1;
    public int SkillID;
    public int GradeGrowthID;
    public int GradeExpID;
}
public Dictionary<int, EquipData> EquipDB = new Dictionary<int, EquipData>();

/// <summary>
/// NextEquipID and NeedGrade default to 1 when blank in XML. NeedResources is keyed by resource ID,
/// so the three IDs must differ.
/// </summary>
public class EquipEvolutionData
{
    public int EquipID;
    public int NextEquipID = 1;
    public int NeedGrade = 1;
    private Dictionary<int, int> m_produceresources;
    public Dictionary<int, int> NeedResources
    {
        get
        {
            if (m_produceresources == null)
            {
                m_produceresources = new Dictionary<int, int>();
                if (ResourceID1 > 0 && ResourceNum1 > 0)
                    m_produceresources.Add(ResourceID1, ResourceNum1);
                if (ResourceID2 > 0 && ResourceNum2 > 0)
                    m_produceresources.Add(ResourceID2, ResourceNum2);
                if (ResourceID3 > 0 && ResourceNum3 > 0)
                    m_produceresources.Add(ResourceID3, ResourceNum3);
            }
            return m_produceresources;
        }
        set
        {
            m_produceresources = value;
        }
    }
    public int ResourceID1;
    public int ResourceNum1;
    public int ResourceID2;
    public int ResourceNum2;
    public int ResourceID3;
    public int ResourceNum3;
}
public Dictionary<int, EquipEvolutionData> EquipEvolutionDB = new Dictionary<int, EquipEvolutionData>();

/// <summary>
/// EquipGradeExpData rows are grouped by GradeExpID in file order.
/// </summary>
public class EquipGradeExpData
{
    public int NextGrade;
    public int Money;
    public int GradeExpID;
}
public Dictionary<int, List<EquipGradeExpData>> EquipGradeExpDB = new Dictionary<int, List<EquipGradeExpData>>();

/// <summary>
/// HorseGradeGrowthData has the equipment growth layout unchanged.
/// </summary>
public class HorseGradeGrowthData : EquipGradeGrowthData
{
}
public Dictionary<int, HorseGradeGrowthData> HorseGradeGrowthDB = new Dictionary<int, HorseGradeGrowthData>();

private Dictionary<int, List<EquipData>> m_equips_by_avatar = new Dictionary<int, List<EquipData>>();
/// <summary>
/// Each avatar ID gets its own list, built on the first request and cached, empty if the avatar has
/// no equipment. The cache is never refreshed, so equipment added to EquipDB later is not seen for
/// an avatar already asked about.
/// </summary>
public List<EquipData> GetEquipListByAvatar(int avatar_id)
{
    if (!m_equips_by_avatar.ContainsKey(avatar_id))
    {
        List<EquipData> elist = new List<EquipData>();
        foreach (KeyValuePair<int, EquipData> pair in EquipDB)
        {
            if (pair.Value.AvatarID == avatar_id)
                elist.Add(pair.Value);
        }
        m_equips_by_avatar.Add(avatar_id, elist);
    }
    return m_equips_by_avatar[avatar_id];
}
#endregion
#region Island
public class IslandData : ObjectData
{
    public IslandType MyType
    {
        get
        {
            return (IslandType)Type;
        }
    }
    public int TaskID;
    public int RootID;
}
#region Task
/// <summary>
/// TaskData: MyTaskType drives reward rules and grouping. ParentID links a child task to its
/// parent; GetTasksByType with only_top keeps tasks with ParentID 0 or below.
/// </summary>
public class TaskData : ObjectData
{
    public int Chapter;
    public TaskType MyTaskType
    {
        get
        {
            return (TaskType)Type;
        }
    }
    public int ParentID;
    public int ParentID2;
    public int HomeGrade;
    public int HeroID;
    public int EnermyID;
    public int TribeID;
    public int BindTribeID;
    public int WeekDay;
    public int EnemyTribeType;
    public TribeType MyEnemyTribeType
    {
        get
        {
            return (TribeType)EnemyTribeType;
        }
        set
        {
            EnemyTribeType = (int)value;
        }
    }
    public int Grade;
    public int Exp;
    public int RootStep;
    private Dictionary<int, int> m_produceresources;
    /// <summary>
    /// Built on first read from the positive pairs and keyed by resource ID. Both reward methods
    /// below enumerate it.
    /// </summary>
    public Dictionary<int, int> ProductResources
    {
        get
        {
            if (m_produceresources == null)
            {
                m_produceresources = new Dictionary<int,int>();
                if (ResourceID1 > 0 && ResourceNum1 > 0)
                    m_produceresources.Add(ResourceID1, ResourceNum1);
                if (ResourceID2 > 0 && ResourceNum2 > 0)
                    m_produceresources.Add(ResourceID2, ResourceNum2);
                if (ResourceID3 > 0 && ResourceNum3 > 0)
                    m_produceresources.Add(ResourceID3, ResourceNum3);
            }
            return m_produceresources;
        }
        set
        {
            m_produceresources = value;
        }
    }
    public int ResourceID1;
    public int ResourceNum1;
    public int ResourceID2;
    public int ResourceNum2;
    public int ResourceID3;
    public int ResourceNum3;
    /// <summary>
    /// Returns nothing unless more_stars is above 0. Otherwise it adds hero experience, a star for
    /// ChildTribe, Battle and Boss tasks, and each listed resource. DNA resources are kept only for
    /// ChildTribe tasks; other task types hand them to GetRandomRewards.
    /// </summary>
    public List<StorageInst> GetBaseRewards(int more_stars, bool include_buildingwoods)
    {
        List<StorageInst> temp = new List<StorageInst>();
        if (more_stars > 0)
        {
            if (Exp > 0)
                temp.Add(new StorageInst(18, Exp)); // 增加英雄經驗
            if (MyTaskType == TaskType.ChildTribe || MyTaskType == TaskType.Battle || MyTaskType == TaskType.Boss)
                temp.Add(new StorageInst(8, 1)); // 增加星星
            int woods = 0;
            if (include_buildingwoods)
                woods = TribeInfo.Instance.GetTotalWoodsByBuidlingDestroy(TribeID, Grade); // 拆掉的建築物所屬木頭
            foreach(KeyValuePair<int, int> prpair in ProductResources)
            {
                if (prpair.Key > 0 && prpair.Value > 0 && LocalDataManager.Instance.DataBank.ProductDB.ContainsKey(prpair.Key))
                {
                    ProductData pdata = LocalDataManager.Instance.DataBank.ProductDB[prpair.Key];
                    if (pdata.MyType == ProductType.Woods)
                    {
                        // Example: a Woods resource worth 100 plus 40 destroyed-building woods
                        // gives one entry of 140. woods is then zeroed, so a second Woods resource
                        // gets no extra.
                        temp.Add(new StorageInst(prpair.Key, prpair.Value + woods));
                        woods = 0;
                    }
                    else if (pdata.MyType != ProductType.DNA || MyTaskType == TaskType.ChildTribe)
                    {
                        temp.Add(new StorageInst(prpair.Key, prpair.Value));
                    }
                }
            }
            // When no Woods-type resource took them, the woods are added as a separate entry with
            // product ID 5.
            if (woods > 0)
                temp.Add(new StorageInst(5, woods));
        }
        return temp;
    }
    public int AutoDialogID;
    public int OpenDialogID;
    public int WinDialogID;
    public int LoseDialogID;

    /// <summary>
    /// Complements GetBaseRewards: for every task type except ChildTribe, it returns only the
    /// DNA-type resources. A resource ID missing from ProductDB is skipped.
    /// </summary>
    public List<StorageInst> GetRandomRewards()
    {
        List<StorageInst> temp = new List<StorageInst>();
        if (MyTaskType != TaskType.ChildTribe)
        {
            foreach (KeyValuePair<int, int> prpair in ProductResources)
            {
                if (prpair.Key > 0 && prpair.Value > 0 && LocalDataManager.Instance.DataBank.ProductDB.ContainsKey(prpair.Key))
                {
                    ProductData pdata = LocalDataManager.Instance.DataBank.ProductDB[prpair.Key];
                    if (pdata.MyType == ProductType.DNA)
                    {
                        temp.Add(new StorageInst(prpair.Key, prpair.Value));
                    }
                }
            }
        }
        return temp;
    }
}
public Dictionary<int, TaskData> TaskDB = new Dictionary<int, TaskData>();
// <TaskType, List<TaskData>>
Dictionary<TaskType, List<TaskData>> m_task_by_type;
/// <summary>
/// The cache holds all tasks and is built on the first call. only_top drops child tasks on each
/// call. Returns an empty list when no task has the type.
/// </summary>
public List<TaskData> GetTasksByType(TaskType ttype, bool only_top)
{
    if (m_task_by_type == null)
    {
        m_task_by_type = new Dictionary<TaskType, List<TaskData>>();
        foreach (KeyValuePair<int, TaskData> pair in TaskDB)
        {
            if (!m_task_by_type.ContainsKey(pair.Value.MyTaskType))
                m_task_by_type.Add(pair.Value.MyTaskType, new List<TaskData>());
            m_task_by_type[pair.Value.MyTaskType].Add(pair.Value);
        }
    }
    List<TaskData> ret = new List<TaskData>();
    List<TaskData> cached;
    if (m_task_by_type.TryGetValue(ttype, out cached))
    {
        for (int i = 0; i < cached.Count; i++)
        {
            // When only_top is false every cached task is copied. When it is true, only tasks with
            // ParentID 0 or below are kept.
            if (!only_top || cached[i].ParentID <= 0)
                ret.Add(cached[i]);
        }
    }
    return ret;
}

private Dictionary<int, List<TaskData>> m_task_by_chapter;
/// <summary>
/// Built once, grouping every task by Chapter in TaskDB enumeration order. Tasks with no Chapter
/// column land under 0.
/// </summary>
public Dictionary<int, List<TaskData>> TasksByChapter
{
    get
    {
        if (m_task_by_chapter == null)
        {
            m_task_by_chapter = new Dictionary<int, List<TaskData>>();
            foreach (KeyValuePair<int, TaskData> pair in TaskDB)
            {
                if (!m_task_by_chapter.ContainsKey(pair.Value.Chapter))
                    m_task_by_chapter.Add(pair.Value.Chapter, new List<TaskData>());
                m_task_by_chapter[pair.Value.Chapter].Add(pair.Value);
            }
        }
        return m_task_by_chapter;
    }
}

/// <summary>
/// A fresh System.Random is created on each call. Next(1, n) returns 1 to n - 1, so with
/// ResourceNum3 = 5 the count is 1 to 4. With ResourceNum3 = 1 it is always 1. Returns null when
/// the product is unknown or has no positive third resource pair.
/// </summary>
public StorageInst GetRandomBossSpirit(int proto_id)
{
    StorageInst ret = null;
    // 隨機出現普通英魂
    if (LocalDataManager.Instance.DataBank.ProductDB.ContainsKey(proto_id))
    {
        ProductData pdata = LocalDataManager.Instance.DataBank.ProductDB[proto_id];
        if (pdata.ResourceID3 > 0 && pdata.ResourceNum3 > 0)
        {
            System.Random rand = new System.Random();
            int nValue = rand.Next(1, pdata.ResourceNum3);
            ret = new StorageInst(pdata.ResourceID3, nValue);
        }
    }
    return ret;
}

List<TaskData> m_main_task_list;
/// <summary>
/// Built once from every task type except None and Elite, and sorted by ID, lowest first. The
/// cached list itself is returned.
/// </summary>
public List<TaskData> MainTaskList
{
    get
    {
        if (m_main_task_list == null)
        {
            m_main_task_list = new List<TaskData>();
            foreach (KeyValuePair<int, TaskData> pair in TaskDB)
            {
                if (pair.Value.MyTaskType == TaskType.ChildTribe || pair.Value.MyTaskType == TaskType.Battle || pair.Value.MyTaskType == TaskType.Port || pair.Value.MyTaskType == TaskType.Island || pair.Value.MyTaskType == TaskType.Boss || pair.Value.MyTaskType == TaskType.Empty)
                    m_main_task_list.Add(pair.Value);
            }
            m_main_task_list.Sort(CompareTaskDataByID);
        }
        return m_main_task_list;
    }
}
int CompareTaskDataByID(TaskData task0, TaskData task1)
{
	return task0.ID.CompareTo(task1.ID);
}
/// <summary>
/// Scans TaskDB on every call and returns the tasks with exactly this ParentID in enumeration
/// order. A parentid of 0 matches every top-level task.
/// </summary>
public TaskData[] GetTasksByParent(int parentid)
{
    List<TaskData> ret = new List<TaskData>();
    foreach (KeyValuePair<int, TaskData> pair in TaskDB)
    {
        if (pair.Value.ParentID == parentid)
            ret.Add(pair.Value);
    }
    return ret.ToArray();
}
/// <summary>
/// The same scan, also requiring the task type to match.
/// </summary>
public TaskData[] GetTasksByParent(int parentid, TaskType task_type)
{
    List<TaskData> ret = new List<TaskData>();
    foreach (KeyValuePair<int, TaskData> pair in TaskDB)
    {
        if (pair.Value.ParentID == parentid && pair.Value.MyTaskType == task_type)
            ret.Add(pair.Value);
    }
    return ret.ToArray();
}
#endregion

#region Dialog
/// <summary>
/// DialogData rows are grouped by DialogID in file order, so the lines of one dialog keep their
/// order. MyType reads and writes Type through DialogType.
/// </summary>
public class DialogData : ObjectData
{
    public DialogType MyType
    {
        get
        {
            return (DialogType)Type;
        }
        set
        {
            Type = (int)value;
        }
    }
    public int DialogID;
    public int RoleID;
    public int TargetBuildingID;
    public bool FaceToLeft;
    public bool BindCamera;
    public bool AfterBattle;
    public string Words = string.Empty;
}
// <DialogID, List<DialogData>>
public Dictionary<int, List<DialogData>> DialogDB = new Dictionary<int, List<DialogData>>();
#endregion

#region Helper
/// <summary>
/// HelperData: the properties starting with My cast integer columns to the helper enums. Only
/// MyStage also writes back to its column.
/// </summary>
public class HelperData : ObjectData
{
    public HelperStage MyStage
    {
        get
        {
            return (HelperStage)Stage;
        }
        set
        {
            Stage = (int)value;
        }
    }
    public int Stage;
    public int SkipToID;
    public HelperTriggerType MyTriggerType
    {
        get
        {
            return (HelperTriggerType)TriggerType;
        }
    }
    public int TriggerType;
    public bool TriggerOnce;
    public HelperTriggerType MyFinishTriggerType
    {
        get
        {
            return (HelperTriggerType)FinishTriggerType;
        }
    }
    public int FinishTriggerType;
    public int TriggerObjID;
    public int TriggerObjValue;
    public int TargetID;
    public int TaskID;
    public HelperTargetType MyIndicatorTargetType
    {
        get
        {
            return (HelperTargetType)IndicatorTargetType;
        }
    }
    public int IndicatorTargetType;
    public bool FreeCamera;
    public int IndicatorTargetID;
    public int TaskHeroID;
    public int DialogID;
    public int ScreenPlayID;
    public string IndicatorPrefab = string.Empty;
}
public Dictionary<int, HelperData> HelperDB = new Dictionary<int, HelperData>();
#endregion

#region Mission
/// <summary>
/// MissionData records are loaded into MissionList in file order. RewardResources is keyed by
/// resource ID, so the three IDs must differ.
/// </summary>
public class MissionData : ObjectData
{
    public MissionType MyType
    {
        get
        {
            return (MissionType)Type;
        }
    }
    public int TribeGrade;
    public int HomeGrade;
    public bool ForceIndicator;
    public bool IndicateSkip;
    public int TargetID;
    public int TotalCount;
    public int Status;
    private Dictionary<int, int> m_produceresources;
    public Dictionary<int, int> RewardResources
    {
        get
        {
            if (m_produceresources == null)
            {
                m_produceresources = new Dictionary<int,int>();
                if (ResourceID1 > 0 && ResourceNum1 > 0)
                    m_produceresources.Add(ResourceID1, ResourceNum1);
                if (ResourceID2 > 0 && ResourceNum2 > 0)
                    m_produceresources.Add(ResourceID2, ResourceNum2);
                if (ResourceID3 > 0 && ResourceNum3 > 0)
                    m_produceresources.Add(ResourceID3, ResourceNum3);
            }
            return m_produceresources;
        }
        set
        {
            m_produceresources = value;
        }
    }
    public int ResourceID1;
    public int ResourceNum1;
    public int ResourceID2;
    public int ResourceNum2;
    public int ResourceID3;
    public int ResourceNum3;
    public bool DialogOnce;
    public int DialogID;
    public int FinishDialogID;
}
public List<MissionData> MissionList = new List<MissionData>();
Dictionary<int, MissionData> m_mission_db;
/// <summary>
/// The first call indexes MissionList by ID, keeping the first row for a repeated ID. An unknown ID
/// returns null.
/// </summary>
public MissionData GetMissionDataByID(int proto_id)
{
    if (m_mission_db == null)
    {
        m_mission_db = new Dictionary<int, MissionData>();
        for (int i = 0; i < MissionList.Count; i++)
        {
            MissionData m_data = MissionList[i];
            if (!m_mission_db.ContainsKey(m_data.ID))
                m_mission_db.Add(m_data.ID, m_data);
        }
    }
    if (m_mission_db.ContainsKey(proto_id))
        return m_mission_db[proto_id];
    return null;
}
#endregion
#endregion region
#region Avatar
/// <summary>
/// RoleID is a property over a private field, so the field-based loaders never set it. RoleNames
/// groups names by this value.
/// </summary>
public class RoleNameData : ObjectData
{
    private int m_roleid;
    public int RoleID
    {
        get
        {
            return m_roleid;
        }
        set
        {
            m_roleid = value;
        }
    }
}
public Dictionary<int, RoleNameData> RoleNameDB = new Dictionary<int, RoleNameData>();
Dictionary<int, List<string>> m_rolenames;
/// <summary>
/// Built once, mapping each RoleID to the Name of every RoleNameData with that ID, in enumeration
/// order.
/// </summary>
public Dictionary<int, List<string>> RoleNames
{
    get
    {
        if (m_rolenames == null)
        {
            m_rolenames = new Dictionary<int, List<string>>();
            foreach (KeyValuePair<int, RoleNameData> pair in RoleNameDB)
            {
                if (!m_rolenames.ContainsKey(pair.Value.RoleID))
                    m_rolenames.Add(pair.Value.RoleID, new List<string>());
                m_rolenames[pair.Value.RoleID].Add(pair.Value.Name);
            }
        }
        return m_rolenames;
    }
}
#endregion region
#region GiftCard
/// <summary>
/// GiftcardData exposes the same three resource pairs twice: as a StorageInst list that cannot be
/// replaced, and as a dictionary keyed by resource ID. Each view is cached separately on first
/// read.
/// </summary>
public class GiftcardData
{
    private List<StorageInst> m_product_list;
    private Dictionary<int, int> m_produceresources;
    public int ID;
    public int Type;
    public string Name = string.Empty;
    public List<StorageInst> StorageInstList
    {
        get
        {
            if (m_product_list == null)
            {
                m_product_list = new List<StorageInst>();
                if (ResourceID1 > 0 && ResourceNum1 > 0)
                    m_product_list.Add(new StorageInst(ResourceID1, ResourceNum1));
                if (ResourceID2 > 0 && ResourceNum2 > 0)
                    m_product_list.Add(new StorageInst(ResourceID2, ResourceNum2));
                if (ResourceID3 > 0 && ResourceNum3 > 0)
                    m_product_list.Add(new StorageInst(ResourceID3, ResourceNum3));
            }
            return m_product_list;
        }
    }
    public Dictionary<int, int> ProductResources
    {
        get
        {
            if (m_produceresources == null)
            {
                m_produceresources = new Dictionary<int, int>();
                if (ResourceID1 > 0 && ResourceNum1 > 0)
                    m_produceresources.Add(ResourceID1, ResourceNum1);
                if (ResourceID2 > 0 && ResourceNum2 > 0)
                    m_produceresources.Add(ResourceID2, ResourceNum2);
                if (ResourceID3 > 0 && ResourceNum3 > 0)
                    m_produceresources.Add(ResourceID3, ResourceNum3);
            }
            return m_produceresources;
        }
        set
        {
            m_produceresources = value;
        }
    }
    public int ResourceID1;
    public int ResourceNum1;
    public int ResourceID2;
    public int ResourceNum2;
    public int ResourceID3;
    public int ResourceNum3;
}
public Dictionary<int, GiftcardData> GiftcardDB = new Dictionary<int, GiftcardData>();
#endregion region
#region wordlist
/// <summary>
/// 隨機取得目標地區的英雄回答的話
/// </summary>
public List<string> GetWordsList(int avatar_id, int building_id)
{
    // Returns the stored word list itself when the avatar and building pair exists, so changes a
    // caller makes to it persist. Otherwise it returns a new empty list.
    List<string> ret = new List<string>();
    if (m_total_words.ContainsKey(avatar_id))
    {
        var word_building_map = m_total_words[avatar_id];
        if (word_building_map.ContainsKey(building_id))
        {
            ret = word_building_map[building_id];
        }
    }
    return ret;
}
private Dictionary<int, Dictionary<int, List<string>>> m_total_words = new Dictionary<int, Dictionary<int, List<string>>>();
/// <summary>
/// The setter acts only while m_talk_db is null; any later assignment is ignored. On the first
/// assignment it copies each talk row's words into m_total_words for every avatar and building pair
/// the row lists.
/// </summary>
public Dictionary<int, TalkData> TalkDB
{
    get
    {
        return m_talk_db;
    }
    set
    {
        if (m_talk_db == null)
        {
            m_talk_db = value;
            foreach (var child_pair in m_talk_db)
            {
                var avatar_list = child_pair.Value.AvatarIDList;
                var building_list = child_pair.Value.BuildingIDList;
                var words_list = child_pair.Value.WordsList;
                // Collection the words for Hero + Building
                for (int i = 0; i < avatar_list.Count; i++)
                {
                    int avatar_id = avatar_list[i];
                    if (!m_total_words.ContainsKey(avatar_id))
                    {
                        m_total_words.Add(avatar_id, new Dictionary<int, List<string>>());
                    }
                    var word_map = m_total_words[avatar_id];
                    for (int ib = 0; ib < building_list.Count; ib++)
                    {
                        int building_id = building_list[ib];
                        if (!word_map.ContainsKey(building_id))
                        {
                            word_map.Add(building_id, new List<string>());
                        }
                        // InsertRange at index 0 puts each later row's words in front of those
                        // added earlier. Example: rows A then B for the same pair give B's words,
                        // then A's.
                        word_map[building_id].InsertRange(0, words_list);
                    }
                }
            }
        }
    }
}
private Dictionary<int, TalkData> m_talk_db;
/// <summary>
/// TalkData keeps the avatar and building IDs as "|"-separated text. The list properties parse that
/// text once and cache the result.
/// </summary>
public class TalkData : ObjectData
{
    private List<int> m_avatar_id_list;
    private List<int> m_building_id_list;
    private List<string> m_words_list;

    public string AvatarIDs = string.Empty;
    public string WorkBuildingIDs = string.Empty;
    public string Words1 = string.Empty;
    public string Words2 = string.Empty;
    public string Words3 = string.Empty;
    public string Words4 = string.Empty;
    public string Words5 = string.Empty;

    public List<int> AvatarIDList
    {
        get
        {
            if (m_avatar_id_list == null)
            {
                m_avatar_id_list = new List<int>();
                // Empty pieces are skipped, so "3|5||7" gives 3, 5, 7. A non-numeric piece makes
                // int.Parse throw FormatException.
                var avatar_array = AvatarIDs.Split('|');
                for (int i = 0; i < avatar_array.Length; i++)
                {
                    if (avatar_array[i] != string.Empty)
                        m_avatar_id_list.Add(int.Parse(avatar_array[i]));
                }
            }
            return m_avatar_id_list;
        }
    }
    public List<int> BuildingIDList
    {
        get
        {
            if (m_building_id_list == null)
            {
                m_building_id_list = new List<int>();
                var building_array = WorkBuildingIDs.Split('|');
                for (int i = 0; i < building_array.Length; i++)
                {
                    if (building_array[i] != string.Empty)
                        m_building_id_list.Add(int.Parse(building_array[i]));
                }
            }
            return m_building_id_list;
        }
    }
    /// <summary>
    /// Keeps only the non-empty Words1 to Words5, in that order, and caches the result.
    /// </summary>
    public List<string> WordsList
    {
        get
        {
            if (m_words_list == null)
            {
                m_words_list = new List<string>();
                if (Words1 != string.Empty) m_words_list.Add(Words1);
                if (Words2 != string.Empty) m_words_list.Add(Words2);
                if (Words3 != string.Empty) m_words_list.Add(Words3);
                if (Words4 != string.Empty) m_words_list.Add(Words4);
                if (Words5 != string.Empty) m_words_list.Add(Words5);
            }
            return m_words_list;
        }
    }
}
#endregion
#region Boardcast
/// <summary>
/// BoardCastItemInfo is a value type, so copies do not share changes. MyType casts the integer Type
/// to BoardCastType.
/// </summary>
public struct BoardCastItemInfo
{
    public int Id;
    public int Type;
    public string Title;
    public string Content;
    public string Time;
    public BoardCastType MyType
    {
        get
        {
            return (BoardCastType)Type;
        }
    }
}
#endregion
    }
}
