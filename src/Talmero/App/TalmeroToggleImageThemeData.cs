/*
 * Theme asset for a toggle image, with one image token each for normal, hover, pressed and
 * disabled, given once for the on position and again for the off position under inspector headers.
 */
using System;
using UnityEngine;

namespace Talmero.App
{
    [Serializable]
    [CreateAssetMenu(menuName = "Talmero/UI/ToggleImage")]

    public class TalmeroToggleImageThemeData : TalmeroThemeDatabase
    {
        [Header("On")]
        public TalmeroImageStateToken onNormal;
        public TalmeroImageStateToken onHover;
        public TalmeroImageStateToken onPressed;
        public TalmeroImageStateToken onDisabled;

        [Header("Off")]
        public TalmeroImageStateToken offNormal;
        public TalmeroImageStateToken offHover;
        public TalmeroImageStateToken offPressed;
        public TalmeroImageStateToken offDisabled;
    }
}
