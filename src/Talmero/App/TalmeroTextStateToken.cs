/*
 * Names the font and color theme entries for one text state. Each entry counts as set only when
 * both its group and key are non-empty, and HasAny is true when either one is set.
 */
using System;

namespace Talmero.App
{
    [Serializable]
    public struct TalmeroTextStateToken
    {
        public string fontGroup;
        public string fontKey;

        public string colorGroup;
        public string colorKey;

        public bool HasFont => !string.IsNullOrEmpty(fontGroup) && !string.IsNullOrEmpty(fontKey);
        public bool HasColor => !string.IsNullOrEmpty(colorGroup) && !string.IsNullOrEmpty(colorKey);
        public bool HasAny => HasFont || HasColor;
    }
}
