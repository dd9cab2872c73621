using UnityEngine.Localization.Settings;

namespace Talmero.App
{
    /// <summary>
    /// Unity의 UnityEngine.Localization 의 Locale 변경 시 LoadAsset이 자동으로 전부 Release하는데,
    /// 그때 Addressable Resource Manager도 정리 대상에 넣어 Resource Manager가 Unload되고 있었다.
    /// 따라서, LocalizedAssetDatabase 를 상속받은 클래스를 만들어 Resource Manager를 해제하지 않는 클래스로 변경
    /// </summary>
    public class ThemePreservingAssetDatabase : LocalizedAssetDatabase
    {
        /// <summary>
        /// The base implementation releases loaded assets on a locale change. Leaving this empty
        /// keeps them loaded across theme switches.
        /// </summary>
        public override void OnLocaleChanged(UnityEngine.Localization.Locale locale)
        {
            // 로케일이 바뀌어도 이미 로드한 에셋을 해제하지 않는다.
        }

        /// <summary>
        /// System Localization의 AssetDatabase에 대체
        /// </summary>
        public static void Install()
        {
            // Repeated calls are no-ops, so the copied settings are only taken from the original
            // database.
            if (LocalizationSettings.AssetDatabase is ThemePreservingAssetDatabase)
                return;

            var source = LocalizationSettings.AssetDatabase;

            // The settings are copied so that swapping the database does not change which tables
            // are used, how they are processed, or the fallback behaviour.
            var database = new ThemePreservingAssetDatabase
            {
                DefaultTable = source.DefaultTable,
                TableProvider = source.TableProvider,
                TablePostprocessor = source.TablePostprocessor,
                AsynchronousBehaviour = source.AsynchronousBehaviour,
                UseFallback = source.UseFallback,
            };

            LocalizationSettings.AssetDatabase = database;
        }
    }
}
