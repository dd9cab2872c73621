/*
 * Declares the transition and selection-state enums, plus a plain struct that packs one UI
 * effect's shape, outline, gradient and shadow settings into nine Vector4 values.
 */
using UnityEngine;

namespace Talmero.App
{
    public enum TalmeroTransition { None, Color, Sprite }
    public enum SelectionState { Normal, Highlighted, Pressed, Disabled }

    public struct UIEffectData
    {
        public Vector4 shape;
        public Vector4 outlineColor;
        public Vector4 flags;
        public Vector4 gradientColorA;
        public Vector4 gradientColorB;
        public Vector4 dropShadowColor;
        public Vector4 dropShadowParams;
        public Vector4 innerShadowColor;
        public Vector4 innerShadowParams;

        /// <summary>
        /// Nine Vector4 fields of four 4-byte floats give 9 × 16 = 144 bytes, so adding or removing
        /// a field requires updating this value.
        /// </summary>
        public const int Stride = 144;
    }
}
