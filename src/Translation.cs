/// <summary>
/// Keys of the Translation locale table; callers use them through nameof as table and entry keys.
/// </summary>
public static class Translation
{
    public const string button_all = nameof(button_all);
    public const string button_coarse = nameof(button_coarse);
    public const string button_lower = nameof(button_lower);
    public const string button_upper = nameof(button_upper);
    public const string button_hide = nameof(button_hide);
}
