/*
 * Theme asset for text that holds a font size, 14 by default, and a font chosen from FontTypes.
 */
using TMPro;
using UnityEngine;

namespace Talmero.App
{
    [System.Serializable]
    [CreateAssetMenu(menuName = "Talmero/UI/TextFont")]
    public class TalmeroTextFontThemeData : TalmeroThemeDatabase
    {
        public float fontSize = 14;
        public FontTypes font = FontTypes.FOT_M;
    }
}
