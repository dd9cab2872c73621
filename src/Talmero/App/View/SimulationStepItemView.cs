/*
 * Draws one step of a treatment timeline inside a SimulationView. Each step has a toggle, top and
 * bottom step numbers, an arrow, and origin or jaw images on a step bar. Binding stores the
 * TreatmentStepViewModel and listens to its EnableToggle, and pointer enter and exit on the toggle
 * show the number and arrow while hovering. The three refresh methods read the stored view model
 * and the parent SimulationView, so they need a bound step. They rerun on initialization, on
 * relevant property changes and through RefreshAllMatrix.
 */
using Cysharp.Threading.Tasks;
using Talmero.App.Logic;
using Talmero.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Talmero.App.View
{
    public class SimulationStepItemView : TalmeroView
    {
        [SerializeField]
        private SimulationView _simulationView;

        [SerializeField]
        private TalmeroToggleButton _stepTog;

        [SerializeField]
        private TalmeroToggleText _topStepNum;

        [SerializeField]
        private TalmeroToggleText _bottomStepNum;

        [SerializeField]
        private TalmeroImage _arrowImg;

        [SerializeField]
        private LayoutElement _layout;

        [SerializeField]
        private GameObject _stepBarImg;

        [SerializeField]
        private TalmeroToggleImage _originImage;

        [SerializeField]
        private TalmeroToggleImage _topActiveImage;

        [SerializeField]
        private TalmeroToggleImage _bottomActiveImage;

        [SerializeField]
        private TalmeroToggleImage _topPassiveImage;

        [SerializeField]
        private TalmeroToggleImage _bottomPassiveImage;

        /// <summary>
        /// Used as both the minimum and the preferred width of a selected step that is not first,
        /// while the parent is in the max view.
        /// </summary>
        [SerializeField]
        private int minWidth;        
        
        /// <summary>
        /// Applied the same way to the first step, whatever its toggle state.
        /// </summary>
        [SerializeField]
        private int originMinWidth;

        /// <summary>
        /// Null until bound, yet the refresh methods and pointer handlers dereference it.
        /// </summary>
        private TreatmentStepViewModel _stepVM;

        public TreatmentStepViewModel StepViewModel => _stepVM;

        public TalmeroToggleButton StepTog => _stepTog;

        /// <summary>
        /// Turns the gradient of the step bar's image on or off; the simulation view turns it on
        /// while the items are packed so tightly that they overlap.
        /// </summary>
        public void SetGradientBG(bool isOn)
        {
            // Does nothing when the step bar has no TalmeroImage.
            if (_stepBarImg.GetComponent<TalmeroImage>() is { } background)
            {
                background.Effect.gradientEnabled = isOn;
                background.ApplyEffectChanges();
            }
        }

        #region Overrides of TalmeroView

        protected override bool BindImpl(IViewModel viewModel)
        {
            if (viewModel is TreatmentStepViewModel simulationStepItemVM)
            {
                this._stepVM = simulationStepItemVM!;
                _stepTog.Bind(simulationStepItemVM.EnableToggle);
                _topStepNum.Bind(simulationStepItemVM.LabelText);
                _bottomStepNum.Bind(simulationStepItemVM.LabelText);

                // Removing before adding keeps a repeated bind from subscribing twice.
                simulationStepItemVM.EnableToggle.PropertyChanged -= ItemSelectOnPropertyChanged;
                simulationStepItemVM.EnableToggle.PropertyChanged += ItemSelectOnPropertyChanged;

                return true;
            }

            return false;
        }

        protected override void InitializeComponentImpl()
        {
            // Hooked at component setup rather than in BindImpl. Removing first avoids a double
            // hook if setup runs again.
            _stepTog.onPointerEnter -= StepTog_onPointerEnter;
            _stepTog.onPointerEnter += StepTog_onPointerEnter;
            _stepTog.onPointerExit -= StepTog_onPointerExit;
            _stepTog.onPointerExit += StepTog_onPointerExit;
        }

        protected override void InitializeViewImpl()
        {
            // Takes IsMaxView from the parent SimulationView, whereas RefreshAllMatrix takes it
            // from its caller.
            InitializeStepOriginView(_simulationView.IsMaxView);
            UpdateStepRect();
            UpdateStepNumber();
        }

        protected override void OnPropertyChangedImpl(IViewModel vm, string name)
        {
            // Notifications about any other view model are ignored.
            if (vm != _stepVM)
                return;
            
            // The upper and lower differences both come from ChangedJaws, and the jaw images from
            // DisplayJaws.
            if (name == nameof(_simulationView.IsMaxView) ||
                name == StringTables.StringTable.GetString424() ||
                name == StringTables.StringTable.GetString425() ||
                name == StringTables.StringTable.GetString427())
            {
                InitializeStepOriginView(_simulationView.IsMaxView);
                UpdateStepRect();
                UpdateStepNumber();
            }
            else if (name == nameof(_simulationView.ViewMode))
            {
                // A view mode change affects only which step numbers are shown.
                UpdateStepNumber();
            }
        }

        protected override void UnbindImpl(IViewModel viewModel)
        {
            if (viewModel is TreatmentStepViewModel simulationStepItemVM)
            {
                this._stepVM = null;
                _stepTog.Unbind(simulationStepItemVM.EnableToggle);
                _topStepNum.Unbind(simulationStepItemVM.LabelText);
                _bottomStepNum.Unbind(simulationStepItemVM.LabelText);

                simulationStepItemVM.EnableToggle.PropertyChanged -= ItemSelectOnPropertyChanged;
            }
        }

        private void ItemSelectOnPropertyChanged(object sender, string name)
        {
            // Only IsOn changes matter here. The arrow follows the new state only for non-first
            // steps in the max view; elsewhere it keeps its current visibility.
            if (name == nameof(TalmeroToggleVM.IsOn))
            {
                UpdateStepRect();
                UpdateStepNumber();

                if (_simulationView.IsMaxView && !_stepVM.IsFirst)
                {
                    _arrowImg.gameObject.SetActive(_stepVM.EnableToggle.IsOn);
                }
            }
        }

        /// <summary>
        /// Lets the parent refresh with an explicit max-view flag, though UpdateStepRect and
        /// UpdateStepNumber still read IsMaxView from the parent.
        /// </summary>
        internal void RefreshAllMatrix(bool isMaxView)
        {
            InitializeStepOriginView(isMaxView);
            UpdateStepRect();
            UpdateStepNumber();
        }

        private void InitializeStepOriginView(bool isMaxView)
        {
            // The first step shows only the origin image and leaves the four jaw images as they
            // were.
            if (_stepVM.IsFirst)
            {
                _originImage.gameObject.SetActive(true);
            }
            else
            {
                _originImage.gameObject.SetActive(false);

                // TreatmentStepViewModel keeps one DisplayJaws for both views, so the maxilla and
                // mandible matrices are the same here.
                var unitModelViewType = _stepVM.DisplayJaws;
                // Each jaw shows exactly one of its active or passive images. For example,
                // DisplayJaws with only Upper set shows the top active and bottom passive images.
                _topActiveImage.gameObject.SetActive(unitModelViewType.HasFlag(ModelType.Upper));
                _topPassiveImage.gameObject.SetActive(!unitModelViewType.HasFlag(ModelType.Upper));
                _bottomActiveImage.gameObject.SetActive(unitModelViewType.HasFlag(ModelType.Lower));
                _bottomPassiveImage.gameObject.SetActive(!unitModelViewType.HasFlag(ModelType.Lower));

                // All four images take the maxilla border in the max view and the mandible border
                // otherwise.
                _topActiveImage.SetBorderType(isMaxView ? BorderType.Maxilla : BorderType.Mandible);
                _topPassiveImage.SetBorderType(isMaxView ? BorderType.Maxilla : BorderType.Mandible);
                _bottomActiveImage.SetBorderType(isMaxView ? BorderType.Maxilla : BorderType.Mandible);
                _bottomPassiveImage.SetBorderType(isMaxView ? BorderType.Maxilla : BorderType.Mandible);
            }
        }

        /// <summary>
        /// A finish step and a selected step in the maxilla view get fixed widths; other steps
        /// reset minWidth and preferredWidth to -1, which means unset in Unity's layout.
        /// </summary>
        private void UpdateStepRect()
        {
            RectTransform rect = _stepBarImg.GetComponent<RectTransform>();

            var isActive = _stepVM.EnableToggle.IsOn;
            if (_stepVM.IsFirst)
            {
                _layout.minWidth = originMinWidth;
                _layout.preferredWidth = originMinWidth;
                _layout.flexibleWidth = 1;
            }
            else
            {
                if (isActive == true && _simulationView.IsMaxView == true)
                {
                    _layout.minWidth = minWidth;
                    _layout.preferredWidth = minWidth;
                    _layout.flexibleWidth = 1;
                }
                else
                {
                    _layout.minWidth = -1;
                    _layout.preferredWidth = -1;
                    _layout.flexibleWidth = 1;
                }
            }

            // Insets the bar by 4 on each side for the first step or outside the max view, and by
            // nothing otherwise. offsetMin moves the left edge right and offsetMax moves the right
            // edge left.
            float padding = _stepVM.IsFirst || _simulationView.IsMaxView == false ? 4 : 0;
            rect.offsetMin = new Vector2(padding, rect.offsetMin.y);
            rect.offsetMax = new Vector2(-padding, rect.offsetMax.y);
        }

        private void UpdateStepNumber()
        {
            // The top number shows exactly when the step is selected, and the bottom number
            // appears only on unselected steps.
            var stepNum = _stepVM.Index;
            var hasBottomStep = false;
            if (_stepVM.EnableToggle.IsOn == true)
            {
                hasBottomStep = false;
            }
            else
            {
                // The checks run in order. An Upper change in ChangedJaws, or index 1, shows the
                // bottom number, even at index 0. Otherwise index 0 and the max view hide it, and
                // every fifth index shows it. For example, outside the max view an unselected step
                // at index 10 with no Upper change shows it, but index 12 does not.
                if (_stepVM.ChangedJaws.HasFlag(ModelType.Upper) ||  stepNum == 1)
                {
                    hasBottomStep = true;
                }
                else if (stepNum == 0)
                {
                    hasBottomStep = false;
                }
                else if (_simulationView.IsMaxView == true)
                {
                    hasBottomStep = false;
                }
                else
                {
                    hasBottomStep = (stepNum % 5) == 0;
                }
            }

            _topStepNum.gameObject.SetActive(_stepVM.EnableToggle.IsOn);

            _bottomStepNum.gameObject.SetActive(hasBottomStep);
        }


        /// <summary>
        /// Hovering shows the arrow for non-first steps in the max view, and shows the top number
        /// unless the parent is in edit mode.
        /// </summary>
        private void StepTog_onPointerEnter(TalmeroSelectableView enterView)
        {
            if (_stepVM.IsFirst == false && _simulationView.IsMaxView == true)
            {
                _arrowImg.gameObject.SetActive(true);
            }

            if (_simulationView.IsEdit == false)
            {
                _topStepNum.gameObject.SetActive(true);
            }
        }

        private void StepTog_onPointerExit(TalmeroSelectableView exitView)
        {
            // Reads the control's own IsOn, so a selected step keeps its top number after the
            // pointer leaves.
            if (_stepTog.IsOn == false)
            {
                _topStepNum.gameObject.SetActive(false);
            }

            // The arrow stays up for a selected step and is hidden only in the max view, where
            // hovering showed it.
            if (_stepVM.EnableToggle.IsOn == false && _simulationView.IsMaxView == true)
            {
                _arrowImg.gameObject.SetActive(false);
            }
        }

        #endregion Overrides of TalmeroView
    }
}
