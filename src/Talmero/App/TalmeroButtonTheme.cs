/*
 * Converts semantic button state tokens into the Unity UI structures a Selectable needs: a
 * ColorBlock, a SpriteState, a single normal sprite and a transition mode. Every color and sprite
 * is fetched through ThemeHelper.GetThemeData for the given theme, which already falls back to the
 * default theme. Anything still missing becomes white for colors and null for sprites. Callers
 * choose between two overload pairs: one reuses other tokens for the selected state, the other
 * takes an explicit selected token.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Talmero.App
{
    /// <summary>
    /// Button 전용 테마 어댑터.
    /// 역할은 "semantic Button token → ColorBlock / SpriteState" 변환뿐이다.
    /// </summary>
    public static class TalmeroButtonTheme
    {
        /// <summary>
        /// Explicit mode means Unity does no automatic neighbor search, so up/down/left/right
        /// targets must be assigned by whoever builds the button.
        /// </summary>
        public static Navigation.Mode BaseNavigation => Navigation.Mode.Explicit;

        /// <summary>
        /// Any value other than Color or Sprite, including None or an undefined enum value, falls
        /// through to Selectable.Transition.None.
        /// </summary>
        public static Selectable.Transition ToUnity(TalmeroTransition transition)
        {
            return transition switch
            {
                TalmeroTransition.Color => Selectable.Transition.ColorTint,
                TalmeroTransition.Sprite => Selectable.Transition.SpriteSwap,
                _ => Selectable.Transition.None,
            };
        }

        /// <summary>
        /// In this overload the selected color reuses the normal token, so a selected but not
        /// hovered button looks like a normal one. A multiplier of zero or below is replaced by 1
        /// (0 becomes 1, 2.5 stays 2.5). The fade duration is passed through unchanged.
        /// </summary>
        public static ColorBlock BuildColorBlock(TalmeroTheme theme, TalmeroButtonStateToken normal, TalmeroButtonStateToken highlighted,
            TalmeroButtonStateToken pressed, TalmeroButtonStateToken disabled, float colorMultiplier, float fadeDuration)
        {
            return new ColorBlock
            {
                normalColor = ResolveColor(theme, normal, Color.white),
                highlightedColor = ResolveColor(theme, highlighted, Color.white),
                pressedColor = ResolveColor(theme, pressed, Color.white),
                selectedColor = ResolveColor(theme, normal, Color.white),
                disabledColor = ResolveColor(theme, disabled, Color.white),
                colorMultiplier = colorMultiplier <= 0f ? 1f : colorMultiplier,
                fadeDuration = fadeDuration,
            };
        }

        /// <summary>
        /// SpriteState has no normal slot, so the normal sprite is resolved separately through
        /// ResolveNormalSprite and assigned to the Image. In this overload the selected sprite
        /// reuses the highlighted token.
        /// </summary>
        public static SpriteState BuildSpriteState(TalmeroTheme theme, TalmeroButtonStateToken highlighted,
            TalmeroButtonStateToken pressed, TalmeroButtonStateToken disabled)
        {
            return new SpriteState
            {
                highlightedSprite = ResolveSprite(theme, highlighted),
                pressedSprite = ResolveSprite(theme, pressed),
                selectedSprite = ResolveSprite(theme, highlighted),
                disabledSprite = ResolveSprite(theme, disabled),
            };
        }

        public static Sprite ResolveNormalSprite(TalmeroTheme theme, TalmeroButtonStateToken normal)
        {
            return ResolveSprite(theme, normal);
        }

        /// <summary>
        /// Same as the four-token overload, except that the selected color comes from its own token
        /// and does not reuse normal.
        /// </summary>
        public static ColorBlock BuildColorBlock(TalmeroTheme theme, TalmeroButtonStateToken normal, TalmeroButtonStateToken highlighted,
            TalmeroButtonStateToken pressed, TalmeroButtonStateToken selected, TalmeroButtonStateToken disabled, float colorMultiplier, float fadeDuration)
        {
            return new ColorBlock
            {
                normalColor = ResolveColor(theme, normal, Color.white),
                highlightedColor = ResolveColor(theme, highlighted, Color.white),
                pressedColor = ResolveColor(theme, pressed, Color.white),
                selectedColor = ResolveColor(theme, selected, Color.white),
                disabledColor = ResolveColor(theme, disabled, Color.white),
                colorMultiplier = colorMultiplier <= 0f ? 1f : colorMultiplier,
                fadeDuration = fadeDuration,
            };
        }

        /// <summary>
        /// Same as the three-token overload, except that the selected sprite comes from its own
        /// token and does not reuse highlighted.
        /// </summary>
        public static SpriteState BuildSpriteState(TalmeroTheme theme, TalmeroButtonStateToken highlighted,
            TalmeroButtonStateToken pressed, TalmeroButtonStateToken selected, TalmeroButtonStateToken disabled)
        {
            return new SpriteState
            {
                highlightedSprite = ResolveSprite(theme, highlighted),
                pressedSprite = ResolveSprite(theme, pressed),
                selectedSprite = ResolveSprite(theme, selected),
                disabledSprite = ResolveSprite(theme, disabled),
            };
        }

        /// <summary>
        /// A token without a color returns the fallback with no theme lookup. A token whose asset
        /// is missing in both the requested and the default theme also returns the fallback.
        /// </summary>
        private static Color ResolveColor(TalmeroTheme theme, TalmeroButtonStateToken st, Color fallback)
        {
            if (!st.HasColor) return fallback;
            var data = ThemeHelper.GetThemeData<TalmeroColorThemeData>(theme, st.colorGroup, st.colorKey);
            return data != null ? data.color : fallback;
        }

        /// <summary>
        /// Empty or null group or key short-circuits to null, so unset sprite tokens never trigger
        /// a localization lookup.
        /// </summary>
        public static Sprite ResolveSprite(TalmeroTheme theme, string group, string key)
        {
            if (string.IsNullOrEmpty(group) || string.IsNullOrEmpty(key)) return null;
            var data = ThemeHelper.GetThemeData<TalmeroImageSpriteThemeData>(theme, group, key);
            return data != null ? data.sprite : null;
        }

        private static Sprite ResolveSprite(TalmeroTheme theme, TalmeroButtonStateToken st)
        {
            return ResolveSprite(theme, st.spriteGroup, st.spriteKey);
        }
    }
}
