/*
 * Theme asset for a toggle text, with a font and color token for each of four states, given once
 * for the on position and again for the off position under inspector headers.
 */
using System;
using UnityEngine;

namespace Talmero.App
{
    [Serializable]
    [CreateAssetMenu(menuName = "Talmero/UI/ToggleText")]

    public class TalmeroToggleTextThemeData : TalmeroThemeDatabase
    {
        [Header("On")]
        public TalmeroTextStateToken onNormal;
        public TalmeroTextStateToken onHover;
        public TalmeroTextStateToken onPressed;
        public TalmeroTextStateToken onDisabled;

        [Header("Off")]
        public TalmeroTextStateToken offNormal;
        public TalmeroTextStateToken offHover;
        public TalmeroTextStateToken offPressed;
        public TalmeroTextStateToken offDisabled;
    }
}
