using Talmero.Core;
using System;
using TMPro;
using UnityEngine;

namespace Talmero.App
{
    [Serializable]
    public class FontEntry
    {
        public FontTypes fontType;
        public TMP_FontAsset fontAsset;
    }

    [CreateAssetMenu(fileName = "FontDatabase", menuName = "Talmero/Font Database")]
    public class FontDatabase : ScriptableObject
    {
        public string localeCode; // ex. "en-US", "ko-KR"
        public FontEntry[] fontEntries;

        /// <summary>
        /// Returns the first entry with the given type, or null if none matches.
        /// </summary>
        public TMP_FontAsset GetFontAsset(FontTypes fontType)
        {
            for (int i = 0; i < fontEntries.Length; i++)
            {
                if (fontEntries[i].fontType == fontType)
                    return fontEntries[i].fontAsset;
            }
            return null;
        }

        /// <summary>
        /// Reverse lookup; an unlisted asset logs an error and yields None, and a null asset
        /// throws while building the message.
        /// </summary>
        public FontTypes FindFontTypes(TMP_FontAsset fontAsset)
        {
            foreach (var entry in fontEntries)
            {
                if (entry.fontAsset == fontAsset)
                    return entry.fontType;
            }

            TalmeroDebug.LogError($"{fontAsset.name} fontType for the given TMP_FontAsset not supported");
            return FontTypes.None;
        }
    }
}
