/*
 * Stores the requested locale and theme in the app config and saves it. Each setting is pushed to
 * every canvas only when it changed.
 */
using Talmero.App;
using Talmero.App.Logic;
using Talmero.Core;

using Cysharp.Threading.Tasks;

//----------------------------------------------------------
//  ThemeLocaleCommandHandler
//----------------------------------------------------------

/// <summary>
/// 言語切り替えハンドラ
/// </summary>
public class ThemeLocaleCommandHandler :
    ICommandHandler<ThemeLocaleCommand>
{
    /// <summary>
    /// 言語切り替えコマンドハンドラ
    /// </summary>
    public UniTask Handle(ThemeLocaleCommand command)
    {
        var config = AppData.Instance.Config;
        // Both flags are taken before the config is overwritten; comparing afterwards would always
        // find no change.
        bool switchLocale = config.locale != command.Locale;
        bool switchTheme = config.theme != command.Theme;

        // 表示中のロケールを更新
        config.locale = command.Locale; 
        config.theme = command.Theme;
        // The config is written even when neither value changed.
        config.Write();

        if (switchLocale)
        {
            // ロケール更新を全Canvasに適用
            TalmeroCanvas<CanvasName>.ApplyLocale(command.Locale);
        }

        if (switchTheme)
        {
            // テーマ更新を全Canvasに適用
            TalmeroCanvas<CanvasName>.ApplyTheme(command.Theme);
        }

        return UniTask.CompletedTask;
    }
}
