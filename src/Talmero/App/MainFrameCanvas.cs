using Cysharp.Threading.Tasks;
using Talmero.App.View;
using Talmero.Core;
using UnityEngine.UI;

namespace Talmero.App
{
    public class MainFrameCanvas : MainCanvas<CanvasName>
    {
        // Inspector
        [UnityEngine.SerializeField] private HeaderView              _header;
        [UnityEngine.SerializeField] private TreatmentPlanHistoryView _treatmentPlanHistory; // 치료 계획 기록 뷰
        [UnityEngine.SerializeField] private TreatmentFuncView        _treatmentFunctions;    // 치료별 기능 뷰
        [UnityEngine.SerializeField] private TeethMovementView        _teethMovementView;
        [UnityEngine.SerializeField] private UpdateView               _updateView;
        [UnityEngine.SerializeField] private SettingView              _settingView;
        [UnityEngine.SerializeField] private AppInfoView              _appInfoView;

        public override CanvasName CanvasName => CanvasName.MainFrame;
        
        /// <summary>
        /// Binding runs at initialization, before start, so each view is linked to its data before
        /// the layer is shown.
        /// </summary>
        protected override UniTask CanvasInitializeImpl()
        {
            _header.Bind<TreatmentViewModel>();
            // Shares TreatmentPlanListViewModel with the movement view below.
            _treatmentPlanHistory.Bind<TreatmentPlanListViewModel>();
            // The movement view is bound twice, to the tooth chart and the plan list; removing either binding
            // cuts it off from that source.
            _teethMovementView.Bind<ToothChartViewModel>();
            _teethMovementView.Bind<TreatmentPlanListViewModel>();
            _treatmentFunctions.Bind<ViewOptionsViewModel>();  
            _updateView.Bind<ReleaseNotesViewModel>();
            _settingView.Bind<ThemePanelViewModel>();
            _appInfoView.Bind<MessageDialogVM>();

            return UniTask.CompletedTask;
        }

        /// <summary>
        /// Start and stop do no work and report 0, so any showing or hiding of the views happens
        /// outside this class.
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
}
