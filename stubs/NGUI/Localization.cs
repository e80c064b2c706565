// Stand-in for NGUI's Localization: key -> text of the current language, the key itself when no table has it.
using System.Collections.Generic;
using UnityEngine;

public static class Localization
{
    static string mLanguage;
    static Dictionary<string, string> mTable = new Dictionary<string, string>();

    // Setting the language loads its table, the text asset Resources/Localization/<language>
    // with one "key = value" line per entry. No asset leaves the table empty.
    public static string language
    {
        get { return mLanguage; }
        set
        {
            mLanguage = value;
            TextAsset asset = string.IsNullOrEmpty(value) ? null : Resources.Load("Localization/" + value) as TextAsset;
            Load(asset != null ? asset.text : null);
        }
    }

    public static void Load(string text)
    {
        mTable = new Dictionary<string, string>();
        if (text == null) return;
        foreach (string line in text.Split('\n'))
        {
            int eq = line.IndexOf('=');
            if (eq <= 0 || line.StartsWith("//")) continue;
            mTable[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim().Replace("\\n", "\n");
        }
    }

    public static string Get(string key)
    {
        string text;
        return key != null && mTable.TryGetValue(key, out text) ? text : key;
    }
}
