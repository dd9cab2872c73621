/*
 * Static helpers that fill a TextMeshProUGUI from a view model or from locale keys, and resize its
 * RectTransform to the text's preferred size.
 */
using TMPro;
using UnityEngine;

namespace Talmero.App
{
    public static class TalmeroTextViewUtils
    {
        // 문자열 설정 - PlainTextMode면 VM.Text 직접, 아니면 로캘 조회(VM의 LocaleOverride면 VM 로캘 우선)
        public static void SetText(TextMeshProUGUI text, TalmeroTextVM vm, string baseLocaleGroup, string baseLocaleKey, TalmeroView where)
        {
            if (vm.PlainTextMode)
            {
                text.text = vm.Text;
                return;
            }
            // With LocaleOverride false, the caller's base group and key are used even if the view
            // model holds its own.
            bool useVmLocale = vm.LocaleOverride;
            string group = useVmLocale ? vm.LocaleGroup : baseLocaleGroup;
            string key = useVmLocale ? vm.LocaleKey : baseLocaleKey;
            text.text = LocaleHelper.GetText(group, key, where, vm.SmartStrings);
        }

        // 문자열 설정 - 로캘 그룹/키로 조회 (둘 중 하나라도 비어 있으면 무시)
        public static void SetText(TextMeshProUGUI text, string localeGroup, string localeKey, TalmeroView where)
        {
            // Leaves the current text untouched instead of clearing it.
            if (string.IsNullOrEmpty(localeGroup) || string.IsNullOrEmpty(localeKey))
            {
                return;
            }
            // Passes null where the view-model overload passes SmartStrings.
            text.text = LocaleHelper.GetText(localeGroup, localeKey, where, null);
        }

        // 가로/세로 자동 크기 조정
        public static void AutoSize(TextMeshProUGUI text, bool autoSizeWidth, bool autoSizeHeight)
        {
            if (text == null)
            {
                return;
            }
            if (!autoSizeWidth && !autoSizeHeight)
            {
                return;
            }

            // Forces a mesh rebuild so preferredWidth and preferredHeight reflect the current text
            // and font before they are read.
            text.ForceMeshUpdate(true);

            RectTransform rt = text.rectTransform;
            // Only the enabled axes change; width-only keeps the existing sizeDelta.y. sizeDelta
            // equals the visible size only on axes whose anchors are not stretched.
            Vector2 size = rt.sizeDelta;

            if (autoSizeWidth)
            {
                size.x = text.preferredWidth;
            }
            if (autoSizeHeight)
            {
                size.y = text.preferredHeight;
            }

            rt.sizeDelta = size;
        }
    }
}
