/*
 * Serializable settings for gradient, drop shadow and inner shadow effects. Each color has a fixed
 * value plus an optional theme group/key pair. ResolveTheme overwrites the color fields in place,
 * so a resolved color also becomes the fallback for the next resolution, and a failed or
 * incomplete lookup keeps the current color. GetDropShadowPadding turns the drop-shadow blur,
 * spread, offset and side flags into per-side padding.
 */
using System;
using UnityEngine;

namespace Talmero.App
{
    [Serializable]
    public class TalmeroUIEffectSettings
    {
        #region Fields

        // 색상
        public Color gradientColorA = Color.white;
        public Color gradientColorB = Color.white;
        public Color dropShadowColor = new Color(0f, 0f, 0f, 0.25f);
        public Color innerShadowColor = new Color(0f, 0f, 0f, 0.25f);

        /// <summary>
        /// Hidden token pairs; a color is taken from the theme only when both the group and the key
        /// of its pair are non-empty.
        /// </summary>
        [HideInInspector] public string gradientColorAGroup = "";
        [HideInInspector] public string gradientColorAKey = "";
        [HideInInspector] public string gradientColorBGroup = "";
        [HideInInspector] public string gradientColorBKey = "";
        [HideInInspector] public string dropShadowColorGroup = "";
        [HideInInspector] public string dropShadowColorKey = "";
        [HideInInspector] public string innerShadowColorGroup = "";
        [HideInInspector] public string innerShadowColorKey = "";

        // 효과 사용 여부
        public bool gradientEnabled = false;
        public bool dropShadowEnabled = false;
        public bool innerShadowEnabled = false;

        // 그라디언트 - 각도
        [Range(0f, 360f)] public float gradientAngle = 0f;

        // 드롭 쉐도우
        public Vector2 dropShadowOffset = Vector2.zero;
        /// <summary>
        /// Blur plus any positive spread gives the padding radius in GetDropShadowPadding.
        /// </summary>
        [Min(0f)] public float dropShadowBlur = 9f;
        /// <summary>
        /// A negative spread does not shrink the padding, because it is clamped at zero there.
        /// </summary>
        public float dropShadowSpread = 0f;
        /// <summary>
        /// A side left false gets zero padding.
        /// </summary>
        public bool dropShadowLeft = true;
        public bool dropShadowRight = true;
        public bool dropShadowTop = true;
        public bool dropShadowBottom = true;

        // 이너 쉐도우
        public Vector2 innerShadowOffset = Vector2.zero;
        [Min(0f)] public float innerShadowBlur = 9f;
        public float innerShadowSpread = 0f;

        #endregion


        #region Properties

        // 하나라도 켜진 효과가 있는가
        public bool AnyEnabled => gradientEnabled || dropShadowEnabled || innerShadowEnabled;

        // 런타임에 테마 토큰(Group/Key)으로 갱신할 색상이 하나라도 있는가
        public bool HasAnyToken =>
            HasToken(gradientColorAGroup, gradientColorAKey) ||
            HasToken(gradientColorBGroup, gradientColorBKey) ||
            HasToken(dropShadowColorGroup, dropShadowColorKey) ||
            HasToken(innerShadowColorGroup, innerShadowColorKey);

        #endregion


        #region Theme

        public void ResolveTheme(TalmeroTheme theme)
        {
            // Each color falls back to its own current value.
            gradientColorA = Resolve(theme, gradientColorAGroup, gradientColorAKey, gradientColorA);
            gradientColorB = Resolve(theme, gradientColorBGroup, gradientColorBKey, gradientColorB);
            dropShadowColor = Resolve(theme, dropShadowColorGroup, dropShadowColorKey, dropShadowColor);
            innerShadowColor = Resolve(theme, innerShadowColorGroup, innerShadowColorKey, innerShadowColor);
        }

        private static Color Resolve(TalmeroTheme theme, string group, string key, Color fallback)
        {
            if (!HasToken(group, key))
            {
                return fallback;
            }
            var data = ThemeHelper.GetThemeData<TalmeroColorThemeData>(theme, group, key);
            // A missing entry keeps the fallback without logging.
            return data != null ? data.color : fallback;
        }

        private static bool HasToken(string group, string key)
        {
            return !string.IsNullOrEmpty(group) && !string.IsNullOrEmpty(key);
        }

        #endregion


        #region Compose Padding

        // 체크된 방향으로 블러 반경(blur + spread)만큼 팽창한 패딩 산출 - 오프셋 반영, 미체크 방향은 0
        // Vector4(Left, Bottom, Right, Top)
        public Vector4 GetDropShadowPadding()
        {
            if (!dropShadowEnabled)
            {
                return Vector4.zero;
            }
            // Example: blur 9, spread 2 and offset (4, 3) give radius 11 and oy -3, so left is 7,
            // right 15, top 8 and bottom 14. No side goes below zero.
            float radius = dropShadowBlur + Mathf.Max(dropShadowSpread, 0f);
            float ox = dropShadowOffset.x;
            float oy = -dropShadowOffset.y;   // 위 + -> 아래 + 좌표계 변환
            float left = dropShadowLeft ? Mathf.Max(0f, radius - ox) : 0f;
            float right = dropShadowRight ? Mathf.Max(0f, radius + ox) : 0f;
            float top = dropShadowTop ? Mathf.Max(0f, radius + oy) : 0f;
            float bottom = dropShadowBottom ? Mathf.Max(0f, radius - oy) : 0f;
            return new Vector4(left, bottom, right, top);
        }

        #endregion
    }
}
