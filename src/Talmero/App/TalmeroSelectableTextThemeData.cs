/*
 * Theme asset giving a text a font and color token for each of four states: normal, hover, pressed
 * and disabled.
 */
using System;
using UnityEngine;


namespace Talmero.App
{
    [Serializable]
    [CreateAssetMenu(menuName = "Talmero/UI/SelectableText")]
    public class TalmeroSelectableTextThemeData : TalmeroThemeDatabase
    {
        public TalmeroTextStateToken normal;
        public TalmeroTextStateToken hover;
        public TalmeroTextStateToken pressed;
        public TalmeroTextStateToken disabled;        
    }
}
