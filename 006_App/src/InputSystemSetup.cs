using Talmero.App;
using Talmero.Core;

/// <summary>
/// Unity 输入系统初始化器
/// 负责注册输入处理器
/// </summary>
public static class InputSystemSetup
{
    /// <summary>
    /// 初始化 Unity 输入系统
    /// </summary>
    /// <param name="inputSys">Unity 输入系统实例</param>
    /// <param name="inputKeySetting">输入键设置</param>
    public static void InitializeInputHandlers(TalmeroUnityInputSystem inputSys, InputKeySetting inputKeySetting)
    {
        // 注册额外的输入处理器
        TalmeroInputInitializer.AddInputHandler<MouseInputHandler>(StringTables.LazyStringTable.GetLiteral38());
        // Each handler type is registered under its own key from the string table, and all of them
        // are added before Initialize runs.
        TalmeroInputInitializer.AddInputHandler<KeyboardInputHandler>(StringTables.LazyStringTable.GetLiteral39());
        TalmeroInputInitializer.AddInputHandler<TouchInputHandler>(StringTables.LazyStringTable.GetLiteral40());
        TalmeroInputInitializer.AddInputHandler<PenInputHandler>(StringTables.LazyStringTable.GetLiteral41());
        TalmeroInputInitializer.AddInputHandler<GestureInputHandler>(StringTables.LazyStringTable.GetLiteral42());
        TalmeroInputInitializer.AddInputHandler<VoiceInputHandler>(StringTables.LazyStringTable.GetLiteral43());
        // Registration order follows the listing here. Any code that depends on handler order
        // relies on this sequence.
        TalmeroInputInitializer.AddInputHandler<ScrollInputHandler>(StringTables.LazyStringTable.GetLiteral44());
        // This is the last handler registration. Linking to the Unity input system happens only
        // after Initialize has completed with the key settings.
        TalmeroInputInitializer.AddInputHandler<ShortcutInputHandler>(StringTables.LazyStringTable.GetLiteral45());

        // 执行基础输入系统初始化
        TalmeroInputInitializer.Initialize(inputKeySetting);

        // 将 Unity 输入系统链接到输入管理器
        TalmeroInput.LinkToInputSystem(inputSys);
    }
}
