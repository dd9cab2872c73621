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
        TalmeroInputInitializer.AddInputHandler<HeaderFunctionKeyMapper>(StringTables.StringTable.GetString408());
        // Each key mapper is registered under the handler name its users activate, and all of them
        // are added before Initialize runs.
        TalmeroInputInitializer.AddInputHandler<TreatmentToothEditKeyMapper>(StringTables.StringTable.GetString69());
        TalmeroInputInitializer.AddInputHandler<TreatmentToothGizmoKeyMapper>(StringTables.StringTable.GetString349());
        TalmeroInputInitializer.AddInputHandler<TreatmentAttachGizmoKeyMapper>(TalmeroInputHandlers.TreatmentAttachGizmo);
        TalmeroInputInitializer.AddInputHandler<TreatmentAttachEditKeyMapper>(StringTables.StringTable.GetString28());
        TalmeroInputInitializer.AddInputHandler<ModelSelectFunctionKeyMapper>(Localization.EncodedStrings.GetString80());
        // While a message box or the busy overlay is open, only the handler they name gets input:
        // MessageBoxVM names "Empty", ProgressOverlay its own entry. Both are the empty mapper.
        TalmeroInputInitializer.AddInputHandler<EmptyFunctionKeyMapper>("Empty");
        TalmeroInputInitializer.AddInputHandler<EmptyFunctionKeyMapper>(StringTables.StringTable.GetString388());
        // Registration order follows the listing here. Any code that depends on handler order
        // relies on this sequence.
        TalmeroInputInitializer.AddInputHandler<ExampleFunctionKeyMapper>(StringTables.LazyStringTable.GetLiteral44());
        // This is the last handler registration. Linking to the Unity input system happens only
        // after Initialize has completed with the key settings.
        TalmeroInputInitializer.AddInputHandler<TestFunctionKeyMapper>(StringTables.LazyStringTable.GetLiteral45());

        // 执行基础输入系统初始化
        TalmeroInputInitializer.Initialize(inputKeySetting);

        // 将 Unity 输入系统链接到输入管理器
        TalmeroInput.LinkToInputSystem(inputSys);
    }
}
