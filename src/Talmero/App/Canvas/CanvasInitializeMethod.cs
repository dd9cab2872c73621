/*
 * Defines the extra canvases. Each one is a Unity component that reports a fixed CanvasName and
 * binds its serialized views to view model types when it initializes. All binding happens in
 * CanvasInitializeImpl, which then returns an already completed task. Start and stop do no work in
 * any of these classes and return a completed result of 0. TooltipCanvas has no view and binds
 * nothing. Every view model type bound here is also one that RegisterAllViewModelsAgain registers.
 */
using Cysharp.Threading.Tasks;
using Talmero.App.View;
using Talmero.Core;

namespace Talmero.App.Canvas
{
    /// <summary>
    /// Shows the interproximal gap view on the EditIPR canvas.
    /// </summary>
    public class EditIPRCanvas : ExtraCanvas<CanvasName>
    {
        /// <summary>
        /// Filled in through Unity serialization rather than in code, and used only by the bind
        /// during initialization.
        /// </summary>
        [UnityEngine.SerializeField] private EditIPRView _editIprView;

        /// <summary>
        /// Each class returns one constant name, so every canvas type corresponds to a single
        /// CanvasName value.
        /// </summary>
        public override CanvasName CanvasName => CanvasName.EditIPR;

        protected override UniTask CanvasInitializeImpl()
        {
            _editIprView.Bind<InterproximalGapViewModel>();
            return UniTask.CompletedTask;
        }

        /// <summary>
        /// Completes at once with 0, with no awaiting and no change of state.
        /// </summary>
        protected override UniTask<int> CanvasStartImpl()
        {
            return UniTask.FromResult(0);
        }

        protected override UniTask<int> CanvasStopImpl()
        {
            return UniTask.FromResult(0);
        }
    }

    /// <summary>
    /// Hosts two gizmo views on a single canvas under CanvasName.Gizmo.
    /// </summary>
    public class GizmoCanavs : ExtraCanvas<CanvasName>
    {
        [UnityEngine.SerializeField] private TreatmentToothGizmoView _toothGizmoView;
        [UnityEngine.SerializeField] private TreatmentAttachGizmoView _attachGizmoView;

        public override CanvasName CanvasName => CanvasName.Gizmo;

        protected override UniTask CanvasInitializeImpl()
        {
            // The tooth gizmo view is bound first and the attach gizmo view second. Both binds
            // finish synchronously before the completed task is returned.
            _toothGizmoView.Bind<ToothGizmoViewModel2>();
            _attachGizmoView.Bind<AttachGizmo>();
            return UniTask.CompletedTask;
        }

        protected override UniTask<int> CanvasStartImpl()
        {
            return UniTask.FromResult(0);
        }

        protected override UniTask<int> CanvasStopImpl()
        {
            return UniTask.FromResult(0);
        }
    }

    /// <summary>
    /// Hosts the IPR group view. It binds to the screen layer view model rather than to an
    /// IPR-specific one.
    /// </summary>
    public class IPRCanvas : ExtraCanvas<CanvasName>
    {
        [UnityEngine.SerializeField] private IPRGroupView _iprView;

        public override CanvasName CanvasName => CanvasName.IPR;

        protected override UniTask CanvasInitializeImpl()
        {
            // This binds to ScreenLayerViewModel, which must already be registered with
            // ViewModelManager.
            _iprView.Bind<ScreenLayerViewModel>();
            return UniTask.CompletedTask;
        }

        protected override UniTask<int> CanvasStartImpl()
        {
            return UniTask.FromResult(0);
        }

        protected override UniTask<int> CanvasStopImpl()
        {
            return UniTask.FromResult(0);
        }
    }

    /// <summary>
    /// Hosts the message box view, bound to MessageBoxVM.
    /// </summary>
    public class MessageBoxCanvas : ExtraCanvas<CanvasName>
    {
        [UnityEngine.SerializeField] private MessageBoxView _messageBox;

        public override CanvasName CanvasName => CanvasName.MessageBox;

        protected override UniTask CanvasInitializeImpl()
        {
            // Start and stop do no work, as for the other extra canvases.
            _messageBox.Bind<MessageBoxVM>();
            return UniTask.CompletedTask;
        }
        protected override UniTask<int> CanvasStartImpl()
        {
            return UniTask.FromResult(0);
        }

        protected override UniTask<int> CanvasStopImpl()
        {
            return UniTask.FromResult(0);
        }
    }

    /// <summary>
    /// Hosts the progress view.
    /// </summary>
    public class ProgressCanvas : ExtraCanvas<CanvasName>
    {
        [UnityEngine.SerializeField] private ProgressView _progressView;
        
        /// <summary>
        /// This canvas reports Progress as its name. Any lookup by canvas name finds it under that
        /// value.
        /// </summary>
        public override CanvasName CanvasName => CanvasName.Progress;

        protected override UniTask CanvasInitializeImpl()
        {
            // Progress updates reach this view only through ProgressOverlay after this bind.
            _progressView.Bind<ProgressOverlay>();
            return UniTask.CompletedTask;
        }

        protected override UniTask<int> CanvasStartImpl()
        {
            return UniTask.FromResult(0);
        }

        protected override UniTask<int> CanvasStopImpl()
        {
            return UniTask.FromResult(0);
        }
    }

    /// <summary>
    /// Hosts the right-click menu view, bound to OptionListVM.
    /// </summary>
    public class RightClickMenuCanvas : ExtraCanvas<CanvasName>
    {
        [UnityEngine.SerializeField] private RightClickMenuView _rightClickMenu;

        public override CanvasName CanvasName => CanvasName.RightClickMenu;

        protected override UniTask CanvasInitializeImpl()
        {
            // Like the message box, start and stop do no work.
            _rightClickMenu.Bind<OptionListVM>();
            return UniTask.CompletedTask;
        }
        protected override UniTask<int> CanvasStartImpl()
        {
            return UniTask.FromResult(0);
        }

        protected override UniTask<int> CanvasStopImpl()
        {
            return UniTask.FromResult(0);
        }
    }

    /// <summary>
    /// Has no serialized view, so initialization only completes and nothing is bound.
    /// </summary>
    public class TooltipCanvas : ExtraCanvas<CanvasName>
    {
        public override CanvasName CanvasName => CanvasName.Tooltip;

        protected override UniTask CanvasInitializeImpl()
        {
            return UniTask.CompletedTask;
        }
        protected override UniTask<int> CanvasStartImpl()
        {
            return UniTask.FromResult(0);
        }

        protected override UniTask<int> CanvasStopImpl()
        {
            return UniTask.FromResult(0);
        }
    }
}
