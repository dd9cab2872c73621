// Stand-in for the Unity Localization package (see README.md): the settings hold their locales and
// nothing is loaded from disk.
using System.Collections.Generic;

namespace UnityEngine.Localization
{
    public struct LocaleIdentifier
    {
        public string Code { get; }

        public LocaleIdentifier(string code)
        {
            Code = code;
        }
    }

    public class Locale : ScriptableObject
    {
        public LocaleIdentifier Identifier { get; set; }
    }
}

namespace UnityEngine.Localization.Tables
{
    public class StringTableEntry
    {
    }
}

namespace UnityEngine.Localization.Settings
{
    public class LocalesProvider
    {
        public List<Locale> Locales { get; } = new List<Locale>();
    }

    /// <summary>
    /// The asset tables. The stand-in ships no assets, so every lookup finds none.
    /// </summary>
    public class LocalizedAssetDatabase
    {
        public T GetLocalizedAsset<T>(string table, string entry, Locale locale) where T : Object => null;
    }

    public static class LocalizationSettings
    {
        public static LocalesProvider AvailableLocales { get; } = new LocalesProvider();
        public static LocalizedAssetDatabase AssetDatabase { get; } = new LocalizedAssetDatabase();
    }
}
