using UnityEngine;

namespace Talmero.App {

    /// <summary>
    /// ColorをColorCode(文字列)に変換する。
    /// </summary>
    public static class ColorExtension {
        /// <summary>
        /// 色をColorCode(文字列)に変換する
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public static string GetColorCode(this Color target) {
            // Always gives eight hex digits RRGGBBAA without a leading '#'. For example, opaque
            // red becomes "FF0000FF".
            return ColorUtility.ToHtmlStringRGBA(target);
        }

        /// <summary>
        /// ColorCodeから色を設定する
        /// </summary>
        /// <param name="target"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        public static bool SetColorFromCode(ref this Color target, string code) {
            // TryParseHtmlString accepts a leading '#' and also named colours, and returns false
            // for anything else. The result tells the caller whether the code parsed.
            if(ColorUtility.TryParseHtmlString(code, out Color color)) {
                target = color;
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Color32をColorCode(文字列)に変換する。
    /// </summary>
    public static class Color32Extension{
        /// <summary>
        /// 色をColorCode(文字列)に変換する
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public static string GetColorCode(this Color32 target) {
            // Color32 converts implicitly to Color, so the same eight-digit RRGGBBAA form comes
            // out.
            return ColorUtility.ToHtmlStringRGBA(target);
        }

        /// <summary>
        /// ColorCodeから色を設定する
        /// </summary>
        /// <param name="target"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        public static bool SetColor32FromCode(ref this Color32 target, string code) {
            // The parsed Color is narrowed to Color32 on assignment, so each channel ends up as a
            // byte from 0 to 255.
            if(ColorUtility.TryParseHtmlString(code, out Color color)) {
                target = color;
                return true;
            }
            return false;
        }

    }
}
