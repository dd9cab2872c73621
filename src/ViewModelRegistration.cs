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
        SingletonBase<ViewModelManager>.Instance.RegisterViewModel<TreatmentViewModel>();
        // Every registration goes through the same ViewModelManager singleton. These types must be
        // registered before any canvas binds a view to them.
        SingletonBase<ViewModelManager>.Instance.RegisterViewModel<TreatmentPlanListViewModel>();
        SingletonBase<ViewModelManager>.Instance.RegisterViewModel<ToothChartViewModel>();
        SingletonBase<ViewModelManager>.Instance.RegisterViewModel<ViewOptionsViewModel>();
        SingletonBase<ViewModelManager>.Instance.RegisterViewModel<ReleaseNotesViewModel>();
        // ThemePanelViewModel and MessageDialogVM are registered alongside the view models, so the manager
        // can resolve them in the same way.
        SingletonBase<ViewModelManager>.Instance.RegisterViewModel<ThemePanelViewModel>();
        SingletonBase<ViewModelManager>.Instance.RegisterViewModel<MessageDialogVM>();
        SingletonBase<ViewModelManager>.Instance.RegisterViewModel<ToothGizmoViewModel2>();
        SingletonBase<ViewModelManager>.Instance.RegisterViewModel<AttachGizmo>();
        SingletonBase<ViewModelManager>.Instance.RegisterViewModel<ScreenLayerViewModel>();
        SingletonBase<ViewModelManager>.Instance.RegisterViewModel<InterproximalGapViewModel>();
        SingletonBase<ViewModelManager>.Instance.RegisterViewModel<MessageBoxVM>();
        SingletonBase<ViewModelManager>.Instance.RegisterViewModel<ProgressOverlay>();
        SingletonBase<ViewModelManager>.Instance.RegisterViewModel<OptionListVM>();

        // This hook runs only after every type above is registered. It is currently empty.
        OnViewModelsRegistered();
    }

    private static void OnViewModelsRegistered()
    {
    }
}
