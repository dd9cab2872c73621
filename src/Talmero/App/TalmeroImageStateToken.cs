/*
 * Names the color, outline and sprite theme entries for one image state. Each entry counts as set
 * only when both its group and key are non-empty. HasAny is true when at least one is set, for
 * example when only the color pair is filled.
 */
using System;
using UnityEngine;

namespace Talmero.App
{
    [Serializable]
    public struct TalmeroImageStateToken
    {
        public string colorGroup;
        public string colorKey;

        public string outlineGroup;
        public string outlineKey;

        public string spriteGroup;
        public string spriteKey;

        public bool HasColor => !string.IsNullOrEmpty(colorGroup) && !string.IsNullOrEmpty(colorKey);
        public bool HasOutline => !string.IsNullOrEmpty(outlineGroup) && !string.IsNullOrEmpty(outlineKey);
        public bool HasSprite => !string.IsNullOrEmpty(spriteGroup) && !string.IsNullOrEmpty(spriteKey);
        public bool HasAny => HasColor || HasOutline || HasSprite;
    }
}
