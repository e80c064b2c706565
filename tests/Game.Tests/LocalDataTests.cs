/*
 * Checks that the shipped XML tables load completely into LocalDataManager's data bank. Load
 * builds a new manager and runs Common.InitialLocalData. Table finds a loaded table by reflection,
 * and Rows counts its rows. The first test compares each file's row count with what loaded, then
 * checks one keyed row field by field. The second test loads an edited copy of the tables from a
 * temporary root, then restores AssetsRoot.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using CroodsLibs;
using GameStart;
using Xunit;

// Local data: the XML tables ship and load through Common.InitialLocalData and LocalDataManager, as the game loads them.
[Collection("Player")]
public class LocalDataTests : PlayerTest
{
    /// <summary>
    /// Computed once from AssetsRoot, so it keeps naming the shipped folder even while a test
    /// points AssetsRoot elsewhere.
    /// </summary>
    static readonly string Shipped = Path.Combine(UnityEngine.Player.AssetsRoot, "Assets", "Resources", "Bundles", "XmlDB");

    static LocalData Load()
    {
        // A new manager is installed before loading, so each call fills a bank of its own.
        LocalDataManager.Instance = new LocalDataManager();
        Common.InitialLocalData();
        return LocalDataManager.Instance.DataBank;
    }

    // The rows a table holds once loaded, whatever its shape (list, dictionary, grouped, dictionary of dictionaries).
    static int Rows(object db)
    {
        // Nested dictionaries are summed through their values, and anything that is neither a
        // dictionary nor a list counts as one row. For example, {101: {1: r, 2: r}, 102: [a, b,
        // c]} gives 2 + 3 = 5.
        if (db is IDictionary d) return d.Values.Cast<object>().Sum(Rows);
        if (db is IList l) return l.Count;
        return 1;
    }

    static object Table(LocalData bank, string type)
    {
        const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        // Fields are searched before "DB" properties. The match is on the runtime type name:
        // LocalBuildingData.xml gives "BuildingData", which matches a generic argument ending
        // "LocalData+BuildingData]", however deeply the dictionaries nest.
        return typeof(LocalData).GetFields(all).Select(f => f.GetValue(bank))
            .Concat(typeof(LocalData).GetProperties(all).Where(p => p.GetIndexParameters().Length == 0 && p.Name.EndsWith("DB")).Select(p => p.GetValue(bank)))
            .FirstOrDefault(v => v != null && v.GetType().ToString().Contains("+" + type + "]"));
    }

    [Fact]
    public void EveryShippedTableLoadsAllItsRowsAndKeyedLookupsGiveTheRowValues()
    {
        LocalData bank = Load();
        foreach (string file in Directory.GetFiles(Shipped, "Local*.xml"))
        {
            string type = Path.GetFileNameWithoutExtension(file).Substring("Local".Length);
            // Counts only the Data elements directly under the root's Datas element.
            int shipped = XDocument.Load(file).Root.Element("Datas").Elements("Data").Count();
            Assert.True(shipped == Rows(Table(bank, type)), type + ": " + shipped + " rows shipped");
        }
        XElement row = XDocument.Load(Path.Combine(Shipped, "LocalBuildingGradeGrowthData.xml")).Descendants("Data")
            .First(e => (string)e.Attribute("ID") == "101" && (string)e.Attribute("CurGrade") == "2");
        // The bank is keyed by ID and then by CurGrade, the same pair used to pick the XML row.
        LocalData.BuildingGradeGrowthData data = bank.BuildingGradeGrowthDB[101][2];
        // Each attribute needs a field of the same name. Invariant formatting keeps numbers such
        // as 1.5 from printing as "1,5".
        foreach (XAttribute a in row.Attributes())
            Assert.Equal(a.Value, Convert.ToString(typeof(LocalData.BuildingGradeGrowthData).GetField(a.Name.LocalName).GetValue(data), System.Globalization.CultureInfo.InvariantCulture));
    }

    [Fact]
    public void RowsWithoutAnIntegerKeyAreSkipped()
    {
        string root = Path.Combine(Path.GetTempPath(), "LocalDataTests-" + Guid.NewGuid().ToString("N"));
        string copy = Path.Combine(root, "Assets", "Resources", "Bundles", "XmlDB");
        string shippedRoot = UnityEngine.Player.AssetsRoot;
        Directory.CreateDirectory(copy);
        // Every shipped file is copied, so the building table is the only one that differs.
        foreach (string file in Directory.GetFiles(Shipped)) File.Copy(file, Path.Combine(copy, Path.GetFileName(file)));
        XDocument buildings = XDocument.Load(Path.Combine(copy, "LocalBuildingData.xml"));
        XElement[] rows = buildings.Descendants("Data").ToArray();
        rows.First(e => (string)e.Attribute("ID") == "141").Attribute("ID").Remove();
        // Row 141 loses its key entirely, while row 142 gets a key that is not an integer.
        rows.First(e => (string)e.Attribute("ID") == "142").SetAttributeValue("ID", "academy");
        buildings.Save(Path.Combine(copy, "LocalBuildingData.xml"));
        try
        {
            UnityEngine.Player.AssetsRoot = root;
            LocalData bank = Load();
            // Exactly the two broken rows are dropped, and every other row still loads.
            Assert.Equal(rows.Length - 2, bank.BuildingDB.Count);
            Assert.False(bank.BuildingDB.ContainsKey(141) || bank.BuildingDB.ContainsKey(142));
            Assert.Equal("Home", bank.BuildingDB[101].Name);
        }
        finally
        {
            // AssetsRoot is restored before the copy is deleted, so later loads read the shipped
            // tables again.
            UnityEngine.Player.AssetsRoot = shippedRoot;
            Directory.Delete(root, true);
        }
    }
}
