using Cysharp.Threading.Tasks;
using Talmero.App.View;
using Talmero.Core;

namespace Talmero.App.Canvas
{
    /// <summary>
    /// This canvas binds the IPR editing view to its view model when it initializes. Start and stop
    /// do no work.
    /// </summary>
    public class EditIPRCanvas : ExtraCanvas<CanvasName>
    {
        [UnityEngine.SerializeField] private EditIPRView _editIprView;

        public override CanvasName CanvasName => CanvasName.EditIPRCanvas;

        protected override UniTask CanvasInitializeImpl()
        {
            // The serialized view must be assigned in the scene. If it is missing, initialization
            // fails at this call.
            _editIprView.Bind<EditIPRViewModel>();
            return UniTask.CompletedTask;
        }

        protected override UniTask<int> CanvasStartImpl()
        {
            // Returns 0 immediately. Starting this canvas needs no asynchronous work.
            return UniTask.FromResult(0);
        }

        protected override UniTask<int> CanvasStopImpl()
        {
            return UniTask.FromResult(0);
        }
    }

    public class GizmoCanavs : ExtraCanvas<CanvasName>
    {
        [UnityEngine.SerializeField] private TreatmentToothGizmoView _toothGizmoView;
        [UnityEngine.SerializeField] private TreatmentAttachGizmoView _attachGizmoView;

        public override CanvasName CanvasName => CanvasName.GizmoCanvas;

        protected override UniTask CanvasInitializeImpl()
        {
            // Both gizmo views are bound in sequence, and each requires its serialized reference
            // to be set.
            _toothGizmoView.Bind<ToothGizmoViewModel>();
            _attachGizmoView.Bind<AttachGizmoViewModel>();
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

    public class IPRCanvas : ExtraCanvas<CanvasName>
    {
        [UnityEngine.SerializeField] private IPRGroupView _iprView;

        public override CanvasName CanvasName => CanvasName.IPRCanvas;

        protected override UniTask CanvasInitializeImpl()
        {
            // This binds to IPRGroupViewModel, which must already be registered with
            // ViewModelManager.
            _iprView.Bind<IPRGroupViewModel>();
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

    public class MessageBoxCanvas : ExtraCanvas<CanvasName>
    {
        [UnityEngine.SerializeField] private MessageBoxView _messageBox;

        public override CanvasName CanvasName => CanvasName.MessageBoxCanvas;

        protected override UniTask CanvasInitializeImpl()
        {
            // This canvas keeps the base start and stop behavior and overrides only
            // initialization.
            _messageBox.Bind<MessageBoxVM>();
            return UniTask.CompletedTask;
        }
    }

    public class ProgressCanvas : ExtraCanvas<CanvasName>
    {
        [UnityEngine.SerializeField] private ProgressView _progressView;
        
        /// <summary>
        /// This canvas reports DisplayBoardTop as its name. Any lookup by canvas name finds it
        /// under that value.
        /// </summary>
        public override CanvasName CanvasName => CanvasName.DisplayBoardTop;

        protected override UniTask CanvasInitializeImpl()
        {
            // Progress updates reach this view only through ProgressViewModel after this bind.
            _progressView.Bind<ProgressViewModel>();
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

    public class RightClickMenuCanvas : ExtraCanvas<CanvasName>
    {
        [UnityEngine.SerializeField] private RightClickMenuView _rightClickMenu;

        public override CanvasName CanvasName => CanvasName.RightClickMenuCanvas;

        protected override UniTask CanvasInitializeImpl()
        {
            // Like the message box, this canvas overrides only initialization and keeps the base
            // start and stop behavior.
            _rightClickMenu.Bind<RightClickMenuViewModel>();
            return UniTask.CompletedTask;
        }
    }

    /// <summary>
    /// This canvas binds no view. It only provides the TooltipCanvas name and completes
    /// initialization immediately.
    /// </summary>
    public class TooltipCanvas : ExtraCanvas<CanvasName>
    {
        public override CanvasName CanvasName => CanvasName.TooltipCanvas;

        protected override UniTask CanvasInitializeImpl()
        {
            return UniTask.CompletedTask;
        }
    }
}
