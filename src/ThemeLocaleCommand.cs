using Talmero.App;

//----------------------------------------------------------
//  ThemeLocaleCommand
//----------------------------------------------------------

/// <summary>
/// 言語切り替えコマンド
/// </summary>
public class ThemeLocaleCommand : ICommand
{
    /// <summary>
    /// ロギングするかどうか
    /// </summary>
    public bool Logging => true;

    /// <summary>
    /// ログ文字列
    /// </summary>
    public string Log =>
        $"SwitchLocale={Locale},Theme={Theme}";

    /// <summary>
    /// 表示中のロケール
    /// </summary>
    public string Locale { get; }

    /// <summary>
    /// 表示中のテーマ
    /// </summary>
    public TalmeroTheme Theme { get; }

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="locale">ロケール</param>
    /// <param name="theme">テーマ</param>
    public ThemeLocaleCommand(string locale, TalmeroTheme theme)
    {
        // Locale and Theme are fixed at construction; the handler compares them with the stored
        // config to decide what to reapply.
        Locale = locale;
        Theme = theme;
    }
}
