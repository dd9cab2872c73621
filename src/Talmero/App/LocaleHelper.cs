/*
 * Switches the active localization locale together with its font set, and looks up localized text
 * with a fixed fallback locale. A single RuntimeFontDatabase is loaded from Resources on first use
 * and cached in a static field that every method shares. SetLocale changes the Unity Localization
 * selected locale first and touches fonts only if that succeeds. GetText reads the currently
 * selected locale, retries once in the fallback locale, and formats smart entries with the culture
 * of whichever locale supplied the entry.
 */
using Cysharp.Threading.Tasks;
using Talmero.Core;
using System;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using Debug = UnityEngine.Debug;

namespace Talmero.App
{
    using StringTable = UnityEngine.Localization.Tables.StringTable;

    public static class LocaleHelper
    {
        /// <summary>
        /// GetText uses this as its only second lookup; when the selected locale already has this
        /// code, no retry happens.
        /// </summary>
        public const string FallbackLocaleCode = "en-US";
        /// <summary>
        /// Stays null until the first InitFontDatabase call; because the check is on null, a failed
        /// load is simply retried on the next call.
        /// </summary>
        static RuntimeFontDatabase _fontDatabase;

        static void InitFontDatabase()
        {
            if (_fontDatabase == null)
            {
                // The path is relative to a Resources folder.
                _fontDatabase = Resources.Load<RuntimeFontDatabase>("Fonts/FontDatabase");
            }
        }

        public static FontTypes GetFontTypesForEditor(string localeCode, TMP_FontAsset fontAsset)
        {
            // Outside the editor this always returns None (no match) without touching the
            // database.
            if (!Application.isEditor)
            {
                TalmeroDebug.LogError($"GetFontAsset with localeCode is only available in Editor mode.");
                return FontTypes.None;
            }

            InitFontDatabase();

            // The lookup uses the locale passed in, not the current one, but
            // RuntimeFontDatabase.FindFontType still returns the default value until some locale
            // has been set on it.
            return _fontDatabase.FindFontType(localeCode, fontAsset);
        }
        
        public static TMP_FontAsset GetFontAsset(string locale, FontTypes fontType)
        {
            InitFontDatabase();

            // In play mode RuntimeFontDatabase ignores this locale argument and answers from its
            // current database.
            return _fontDatabase.GetFontAsset(locale, fontType);
        }

        public static bool SetLocale(string localeCode)
        {
            // locale 변경
            if (SetLocalizationLocale(localeCode))
            {
                // font 데이터 변경
                InitFontDatabase();
                // A locale that Unity Localization knows but the font database lacks still returns
                // true; RuntimeFontDatabase only logs and keeps its previous fonts.
                _fontDatabase.SetLocale(localeCode);
                return true;
            }

            return false;
        }

        public static async UniTask InitializeLocalization()
        {
            // This runs synchronously, before the settings' initialization operation is awaited.
            ThemePreservingAssetDatabase.Install();
            await LocalizationSettings.InitializationOperation;
        }

        static bool SetLocalizationLocale(string localeCode)
        {
            // GetLocale returns null when the code is not among the available locales.
            Locale locale = LocalizationSettings.AvailableLocales.GetLocale(localeCode);
            if (locale != null)
            {
                LocalizationSettings.SelectedLocale = locale;
                return true;
            }
            else
            {
                // The selected locale is left unchanged, and the false result stops SetLocale from
                // switching fonts.
                Debug.LogWarning($"Locale '{localeCode}' not found. Falling back to default locale.");
                return false;
            }
        }

        static StringTableEntry FindEntry(
            LocalizedStringDatabase db,
            string group,
            string key,
            Locale locale)
        {
            StringTable table = db.GetTable(group, locale);
            // A missing table yields null here rather than throwing, so GetText handles it the
            // same way as a missing key.
            return table?.GetEntry(key);
        }

        // group-key를 통해 text 가져오기
        public static string GetText(string group, string key, TalmeroView where, object[] arguments = null)
        {
            // An empty group or key returns an empty string without logging or a lookup.
            if (string.IsNullOrEmpty(group) || string.IsNullOrEmpty(key))
            {
                return "";
            }

            LocalizedStringDatabase database = LocalizationSettings.StringDatabase;
            Locale requestedLocale = LocalizationSettings.SelectedLocale;

            // entry 불러오기
            StringTableEntry stringTableEntry = FindEntry(database, group, key, requestedLocale);

            Locale resultLocale = requestedLocale;
            // 실패시 fallback 시도
            if (stringTableEntry == null)
            {
                // For example, with ko-KR selected and the key missing there, the key is looked up
                // again in en-US; on success resultLocale becomes en-US, so the en-US culture is
                // used for formatting.
                if (requestedLocale.Identifier.Code != FallbackLocaleCode)
                {
                    var fallbackLocale = LocalizationSettings.AvailableLocales.GetLocale(FallbackLocaleCode);
                    if (fallbackLocale != null)
                    {
                        stringTableEntry = FindEntry(database, group, key, fallbackLocale);
                        if (stringTableEntry != null)
                        {
                            resultLocale = fallbackLocale;
                        }
                    }
                }
            }

            // fallback도 실패시
            if (stringTableEntry == null)
            {
                TalmeroDebug.LogWarning(
                    $"Locale Entry for key '{key}' in group '{group}' not found in locale '{requestedLocale.Identifier.Code}' nor fallback '{FallbackLocaleCode}'.", where);
                // The raw key is returned as the visible text, so missing entries show up in the
                // UI.
                return key;
            }

            // format 문자열일 시 매개변수 대체
            if (stringTableEntry.IsSmart)
            {
                // A smart entry with no arguments is returned unformatted, with its placeholders
                // intact.
                if (arguments == null || arguments.Length == 0)
                {
                    TalmeroDebug.LogWarning(
                        $"SmartFormat called for key '{key}' in group '{group}' but no arguments were provided.", where);
                    return stringTableEntry.LocalizedValue;
                }

                try
                {
                    // The culture comes from the locale that supplied the entry, which may be the
                    // fallback rather than the requested locale.
                    CultureInfo cultureInfo = resultLocale.Identifier.CultureInfo;

                    if (cultureInfo != null)
                    {
                        return database.SmartFormatter.Format(cultureInfo, arguments.ToList(), stringTableEntry.LocalizedValue);
                    }
                    else
                    {
                        return database.SmartFormatter.Format(arguments.ToList(), stringTableEntry.LocalizedValue);
                    }
                }
                catch (Exception e)
                {
                    // On a formatting exception the raw localized value is returned instead of an
                    // empty string.
                    TalmeroDebug.LogError($"SmartFormat failed for key '{key}' in group '{group}'. Error: {e.Message}", where);
                    return stringTableEntry.LocalizedValue;
                }
            }

            return stringTableEntry.LocalizedValue;
        }
    }

}
