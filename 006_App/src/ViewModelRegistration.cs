using Talmero.App;
using Talmero.Core;

/// <summary>
/// Unity ViewModel 初始化器
/// 负责注册具体的 ViewModel 类型
/// </summary>
public static class ViewModelRegistration
{
    /// <summary>
    /// 初始化所有 ViewModel
    /// 注册具体的 ViewModel 类型
    /// </summary>
    public static void RegisterAllViewModelsAgain()
    {
        // 注册主要视图模型
        SingletonBase<ViewModelManager>.Instance.RegisterViewModel<CameraViewModel>();
        // Every registration goes through the same ViewModelManager singleton. These types must be
        // registered before any canvas binds a view to them.
        SingletonBase<ViewModelManager>.Instance.RegisterViewModel<ChartViewModel>();
        SingletonBase<ViewModelManager>.Instance.RegisterViewModel<ImageViewModel>();
        SingletonBase<ViewModelManager>.Instance.RegisterViewModel<ScheduleViewModel>();
        SingletonBase<ViewModelManager>.Instance.RegisterViewModel<SettingsViewModel>();
        // SettingModel and AppInfoModel are registered alongside the view models, so the manager
        // can resolve them in the same way.
        SingletonBase<ViewModelManager>.Instance.RegisterViewModel<SettingModel>();
        SingletonBase<ViewModelManager>.Instance.RegisterViewModel<AppInfoModel>();
        SingletonBase<ViewModelManager>.Instance.RegisterViewModel<ToothGizmoViewModel>();
        SingletonBase<ViewModelManager>.Instance.RegisterViewModel<AttachGizmoViewModel>();
        SingletonBase<ViewModelManager>.Instance.RegisterViewModel<IPRGroupViewModel>();
        SingletonBase<ViewModelManager>.Instance.RegisterViewModel<EditIPRViewModel>();
        SingletonBase<ViewModelManager>.Instance.RegisterViewModel<MessageBoxVM>();
        SingletonBase<ViewModelManager>.Instance.RegisterViewModel<ProgressViewModel>();
        SingletonBase<ViewModelManager>.Instance.RegisterViewModel<RightClickMenuViewModel>();

        // This hook runs only after every type above is registered. It is currently empty.
        OnViewModelsRegistered();
    }

    private static void OnViewModelsRegistered()
    {
    }
}
