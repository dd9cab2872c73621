// Stand-in for the Unity Localization package (see README.md): the settings hold their locales and
// databases; no tables or assets are shipped, so lookups find nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.SmartFormat;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization
{
    public struct LocaleIdentifier : IEquatable<LocaleIdentifier>
    {
        public string Code { get; }

        public LocaleIdentifier(string code)
        {
            Code = code;
        }

        /// <summary>
        /// The culture of the code, or null when .NET knows none by that name.
        /// </summary>
        public CultureInfo CultureInfo
        {
            get
            {
                if (string.IsNullOrEmpty(Code)) return null;
                try
                {
                    return CultureInfo.GetCultureInfo(Code);
                }
                catch (CultureNotFoundException)
                {
                    return null;
                }
            }
        }

        public static implicit operator LocaleIdentifier(string code) => new LocaleIdentifier(code);

        public bool Equals(LocaleIdentifier other) => string.Equals(Code, other.Code, StringComparison.Ordinal);
        public override bool Equals(object obj) => obj is LocaleIdentifier other && Equals(other);
        public override int GetHashCode() => Code?.GetHashCode() ?? 0;
        public override string ToString() => Code;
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
        internal StringTableEntry(string value)
        {
            LocalizedValue = value;
        }

        /// <summary>
        /// The value is a format string whose {0}, {1}, ... take arguments.
        /// </summary>
        public bool IsSmart { get; set; }
        public string LocalizedValue { get; }
    }

    /// <summary>
    /// Strings by key for one locale. No tables ship with the stand-in: a table has no entries.
    /// </summary>
    public class StringTable : ScriptableObject
    {
        public StringTableEntry GetEntry(string key) => null;
    }
}

namespace UnityEngine.Localization.SmartFormat
{
    /// <summary>
    /// Fills {0}, {1:format}, ... with the arguments; other braces are left as they are.
    /// </summary>
    public class SmartFormatter
    {
        private static readonly Regex _placeholder = new Regex(@"\{(\d+)(?::([^{}]*))?\}", RegexOptions.Compiled);

        public string Format(IFormatProvider provider, IList<object> args, string format)
        {
            if (format == null) throw new ArgumentNullException(nameof(format));
            return _placeholder.Replace(format, m =>
            {
                int index = int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
                if (args == null || index >= args.Count)
                    throw new FormatException($"The format item {m.Value} has no argument.");
                object arg = args[index];
                string itemFormat = m.Groups[2].Success ? m.Groups[2].Value : null;
                return arg is IFormattable f ? f.ToString(itemFormat, provider) : arg?.ToString() ?? string.Empty;
            });
        }

        public string Format(IList<object> args, string format) => Format(CultureInfo.CurrentCulture, args, format);
    }
}

namespace UnityEngine.Localization.Settings
{
    public class LocalesProvider
    {
        public List<Locale> Locales { get; } = new List<Locale>();

        public Locale GetLocale(LocaleIdentifier id)
        {
            foreach (var locale in Locales)
                if (locale != null && locale.Identifier.Equals(id)) return locale;
            return null;
        }
    }

    public interface ITableProvider { }

    public interface ITablePostprocessor { }

    public enum AsynchronousBehaviour
    {
        Default,
        ForceSynchronous,
    }

    /// <summary>
    /// The string tables. None are shipped: GetTable finds nothing.
    /// </summary>
    public class LocalizedStringDatabase
    {
        public SmartFormatter SmartFormatter { get; } = new SmartFormatter();

        public virtual StringTable GetTable(string tableReference, Locale locale = null) => null;
    }

    /// <summary>
    /// The asset tables. The stand-in ships no assets, so every lookup finds none.
    /// </summary>
    public class LocalizedAssetDatabase
    {
        public string DefaultTable { get; set; }
        public ITableProvider TableProvider { get; set; }
        public ITablePostprocessor TablePostprocessor { get; set; }
        public AsynchronousBehaviour AsynchronousBehaviour { get; set; }
        public bool UseFallback { get; set; } = true;

        public virtual T GetLocalizedAsset<T>(string tableReference, string entry, Locale locale = null) where T : Object => null;

        /// <summary>
        /// Called when the selected locale changes (the package releases the assets it loaded).
        /// </summary>
        public virtual void OnLocaleChanged(Locale locale) { }
    }

    public class LocalizationSettings : ScriptableObject
    {
        private static Locale _selected;
        private static LocalizedAssetDatabase _assetDatabase = new LocalizedAssetDatabase();

        public static LocalesProvider AvailableLocales { get; } = new LocalesProvider();

        public static LocalizedAssetDatabase AssetDatabase
        {
            get => _assetDatabase;
            set => _assetDatabase = value;
        }

        public static LocalizedStringDatabase StringDatabase { get; } = new LocalizedStringDatabase();

        /// <summary>
        /// Nothing is loaded, so initialization is complete from the start.
        /// </summary>
        public static AsyncOperationHandle<LocalizationSettings> InitializationOperation
            => new AsyncOperationHandle<LocalizationSettings>(null);

        /// <summary>
        /// The locale set, or else the first available one.
        /// </summary>
        public static Locale SelectedLocale
        {
            get => _selected ?? (AvailableLocales.Locales.Count > 0 ? AvailableLocales.Locales[0] : null);
            set
            {
                if (ReferenceEquals(_selected, value)) return;
                _selected = value;
                _assetDatabase?.OnLocaleChanged(value);
            }
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    /// <summary>
    /// A loading operation. The stand-in's are complete from the start.
    /// </summary>
    public readonly struct AsyncOperationHandle<TObject>
    {
        public AsyncOperationHandle(TObject result)
        {
            Result = result;
        }

        public TObject Result { get; }
    }
}
