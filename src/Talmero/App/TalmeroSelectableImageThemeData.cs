/*
 * Theme asset giving an image its own state token for each of four states: normal, hover, pressed
 * and disabled.
 */
using System;
using UnityEngine;


namespace Talmero.App
{
    [Serializable]
    [CreateAssetMenu(menuName = "Talmero/UI/SelectableImage")]
    public class TalmeroSelectableImageThemeData : TalmeroThemeDatabase
    {
        public TalmeroImageStateToken normal;
        public TalmeroImageStateToken hover;
        public TalmeroImageStateToken pressed;
        public TalmeroImageStateToken disabled;        
    }
}
