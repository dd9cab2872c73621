/*
 * Resolves themed assets through Unity Localization by treating each theme as a locale. At
 * runtime, InitThemeLocale must run first to cache the locales whose codes are "td" and "tl".
 * GetThemeData then loads from the cached locale and retries with DefaultTheme. The editor variant
 * skips the cache and scans the available locales on every call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization.Tables;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

namespace Talmero.App
{
    public static class ThemeHelper
    {
        /// <summary>
        /// Used only by the editor path. Any theme other than Dark or Light throws.
        /// </summary>
        private static string GetLocaleCodeForTheme(TalmeroTheme theme)
        {
            return theme switch
            {
                TalmeroTheme.Dark => "td",
                TalmeroTheme.Light => "tl",
                _ => throw new ArgumentException($"Unsupported theme: {theme}"),
            };
        }

        /// <summary>
        /// Filled only by InitThemeLocale. While it is empty, every runtime lookup returns null.
        /// </summary>
        private static Dictionary<TalmeroTheme, Locale> _localeDictionary = new();
        public static TalmeroTheme DefaultTheme = TalmeroTheme.Dark;

        /// <summary>
        /// Finding a single matching locale already counts as initialized, even if the other
        /// theme's locale is absent.
        /// </summary>
        public static bool Initialized()
        {
            return _localeDictionary.Count > 0;
        }

        public static void InitThemeLocale()
        {
            // Runs only once, after at least one theme locale has been found. If none was found, a
            // later call scans again.
            if (_localeDictionary.Count > 0) return;

            foreach (var locale in LocalizationSettings.AvailableLocales.Locales)
            {
                if (locale.Identifier.Code == "td")
                    _localeDictionary[TalmeroTheme.Dark] = locale;
                else if (locale.Identifier.Code == "tl")
                    _localeDictionary[TalmeroTheme.Light] = locale;
            }
        }

        /// <summary>
        /// 지정된 테마에서 테마 데이터(색상, 폰트, 재질 등)를 가져옵니다.
        /// 테마에 키가 없으면 기본 테마(DefaultTheme)로 폴백합니다.
        /// </summary>
        public static T GetThemeData<T>(TalmeroTheme theme, string group, string key) where T : TalmeroThemeDatabase
        {
            // A missing key in both the requested and the default theme returns null. Callers
            // supply their own fallback, such as white or no sprite.
            T result = LoadLocalizedAsset<T>(theme, group, key);

            // 폴백: 지정한 테마에서 찾지 못하면 기본 테마에서 다시 가져옵니다.
            if (result == null && theme != DefaultTheme)
                result = LoadLocalizedAsset<T>(DefaultTheme, group, key);

            return result;
        }

        // asset 가져오는 함수
        private static T LoadLocalizedAsset<T>(TalmeroTheme theme, string group, string key) where T : TalmeroThemeDatabase
        {
            // A theme whose locale was not cached yields null here, and the default-theme retry
            // may still find it.
            if (_localeDictionary.TryGetValue(theme, out var locale))
            {
                return LocalizationSettings.AssetDatabase.GetLocalizedAsset<T>(group, key, locale);
            }

            return null;
        }

        /// <summary>
        /// Editor 전용
        /// 로케일 캐시 없이 테마에 해당하는 로케일을 직접 찾아 로딩
        /// </summary>
        public static T GetThemeDataForEditor<T>(TalmeroTheme theme, string group, string key) where T : TalmeroThemeDatabase
        {
            // Empty group or key returns null before any locale scan.
            if (string.IsNullOrEmpty(group) || string.IsNullOrEmpty(key))
                return null;

            // An empty locale list returns null without calling GetLocaleCodeForTheme, so an
            // unsupported theme only throws when at least one locale exists.
            foreach (var locale in LocalizationSettings.AvailableLocales.Locales)
            {
                // 해당 테마의 로케일을 찾았으면
                if (locale.Identifier.Code == GetLocaleCodeForTheme(theme))
                {
                    return LocalizationSettings.AssetDatabase.GetLocalizedAsset<T>(group, key, locale);
                }
            }

            return null;
        }
    }
}
