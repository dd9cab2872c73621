/*
 * Names the color and sprite theme entries for one button state; each entry counts as set only
 * when both its group and key are non-empty.
 */
using System;
using UnityEngine;

namespace Talmero.App
{
    [Serializable]
    public struct TalmeroButtonStateToken
    {
        public string colorGroup;
        public string colorKey;

        public string spriteGroup;
        public string spriteKey;

        public bool HasColor => !string.IsNullOrEmpty(colorGroup) && !string.IsNullOrEmpty(colorKey);
        public bool HasSprite => !string.IsNullOrEmpty(spriteGroup) && !string.IsNullOrEmpty(spriteKey);
    }
}
