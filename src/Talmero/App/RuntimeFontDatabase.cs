/*
 * Keeps one FontDatabase asset per locale and tracks which one is current. SetLocale picks the
 * first list entry whose localeCode matches. While playing, GetFontAsset reads only that current
 * entry. Outside play mode it searches the list by the locale code it is given.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Talmero.App
{
    public class RuntimeFontDatabase : MonoBehaviour
    {
        [SerializeField] string _localeCode;
        [SerializeField] List<FontDatabase> _fontDatabase;
        [SerializeField] FontDatabase _currentDatabase;

        public FontDatabase CurrentDatabase => _currentDatabase;
        public string LocaleCode => _localeCode;

        /// <summary>
        /// The first match wins, so a duplicated locale code makes later entries unreachable. On no
        /// match, both the current database and the locale code keep their old values.
        /// </summary>
        public void SetLocale(string localeCode)
        {
            foreach (var db in _fontDatabase)
            {
                if (db.localeCode == localeCode)
                {
                    _currentDatabase = db;
                    _localeCode = localeCode;
                    return;
                }
            }
            Debug.LogError($"FontDatabase for locale '{localeCode}' not found.");
        }

        public FontTypes FindFontType(string localeCode, TMP_FontAsset fontAsset)
        {
            // Even though the search below uses only localeCode, it is refused until SetLocale has
            // succeeded once.
            if (_currentDatabase == null)
            {
                Debug.LogError("Current FontDatabase is not set. Please set the locale first.");
                return default(FontTypes);
            }

            foreach (var db in _fontDatabase)
            {
                if (db.localeCode == localeCode)
                {
                    return db.FindFontTypes(fontAsset);
                }
            }

            return default(FontTypes);
        }

        public TMP_FontAsset GetFontAsset(string localeCode, FontTypes fontType)
        {
            // At runtime the localeCode argument is ignored; the font always comes from whatever
            // SetLocale last selected.
            if (Application.isPlaying)
            {
                if (_currentDatabase == null)
                {
                    Debug.LogError("Current FontDatabase is not set. Please set the locale first.");
                    return null;
                }

                return _currentDatabase.GetFontAsset(fontType);
            }

            foreach (var db in _fontDatabase)
            {
                if (db.localeCode == localeCode)
                {
                    return db.GetFontAsset(fontType);
                }
            }

            Debug.LogError($"FontDatabase for locale '{localeCode}' not found.");
            return null;
        }
    }

}
