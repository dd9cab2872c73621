using Cysharp.Threading.Tasks;
using Talmero.App.Logic;
using Talmero.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Talmero.App.View
{
    /// <summary>
    /// One step on the timeline; it shows the step bar, the step numbers and the upper and lower
    /// jaw images for its parent simulation view.
    /// </summary>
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

        [SerializeField]
        private int minWidth;        
        
        [SerializeField]
        private int originMinWidth;

        private SimulationStepItemVM _stepVM;

        public SimulationStepItemVM StepViewModel => _stepVM;

        public TalmeroToggleButton StepTog => _stepTog;

        #region Overrides of TalmeroView

        protected override bool BindImpl(IViewModel viewModel)
        {
            if (viewModel is SimulationStepItemVM simulationStepItemVM)
            {
                this._stepVM = simulationStepItemVM!;
                _stepTog.Bind(simulationStepItemVM.ItemSelect);
                _topStepNum.Bind(simulationStepItemVM.StepIndex);
                _bottomStepNum.Bind(simulationStepItemVM.StepIndex);

                simulationStepItemVM.ItemSelect.PropertyChanged -= ItemSelectOnPropertyChanged;
                simulationStepItemVM.ItemSelect.PropertyChanged += ItemSelectOnPropertyChanged;

                return true;
            }

            return false;
        }

        protected override void InitializeComponentImpl()
        {
            // Removing before adding keeps repeated initialization from stacking pointer handlers.
            _stepTog.onPointerEnter -= StepTog_onPointerEnter;
            _stepTog.onPointerEnter += StepTog_onPointerEnter;
            _stepTog.onPointerExit -= StepTog_onPointerExit;
            _stepTog.onPointerExit += StepTog_onPointerExit;
        }

        protected override void InitializeViewImpl()
        {
            InitializeStepOriginView(_simulationView.IsMaxView);
            UpdateStepRect();
            UpdateStepNumber();
        }

        protected override void OnPropertyChangedImpl(IViewModel vm, string name)
        {
            // Events from any view model other than the bound step are ignored.
            if (vm != _stepVM)
                return;
            
            if (name == nameof(_simulationView.IsMaxView) ||
                name == nameof(_stepVM.IsTreatmentFinishView) ||
                name == nameof(_stepVM.IsUpperDiffExist) ||
                name == nameof(_stepVM.IsLowerDiffExist))
            {
                InitializeStepOriginView(_simulationView.IsMaxView);
                UpdateStepRect();
                UpdateStepNumber();
            }
            else if (name == nameof(_simulationView.ViewMode))
            {
                UpdateStepNumber();
            }
        }

        protected override void UnbindImpl(IViewModel viewModel)
        {
            if (viewModel is SimulationStepItemVM simulationStepItemVM)
            {
                this._stepVM = null;
                _stepTog.Unbind(simulationStepItemVM.ItemSelect);
                _topStepNum.Unbind(simulationStepItemVM.StepIndex);
                _bottomStepNum.Unbind(simulationStepItemVM.StepIndex);

                simulationStepItemVM.ItemSelect.PropertyChanged -= ItemSelectOnPropertyChanged;
            }
        }

        /// <summary>
        /// Selection changes resize the bar and update the numbers; the arrow follows the selection
        /// only in the maxilla view, and only for a non-finish step.
        /// </summary>
        private void ItemSelectOnPropertyChanged(object sender, string name)
        {
            if (name == nameof(_stepVM.ItemSelect))
            {
                UpdateStepRect();
                UpdateStepNumber();

                if (_simulationView.IsMaxView && !_stepVM.IsTreatmentFinishView)
                {
                    _arrowImg.gameObject.SetActive(_stepVM.ItemSelect.IsOn);
                }
            }
        }

        internal void RefreshAllMatrix(bool isMaxView)
        {
            InitializeStepOriginView(isMaxView);
            UpdateStepRect();
            UpdateStepNumber();
        }

        /// <summary>
        /// A finish step shows only the origin image; otherwise each jaw shows either its active or
        /// its passive image, depending on the upper and lower flags in the matrix view of the
        /// current jaw.
        /// </summary>
        private void InitializeStepOriginView(bool isMaxView)
        {
            if (_stepVM.IsTreatmentFinishView)
            {
                _originImage.gameObject.SetActive(true);
            }
            else
            {
                _originImage.gameObject.SetActive(false);

                var unitModelViewType = isMaxView ? _stepVM.MaxMatrixView : _stepVM.ManMatrixView;
                _topActiveImage.gameObject.SetActive(unitModelViewType.HasFlag(ModelType.Upper));
                _topPassiveImage.gameObject.SetActive(!unitModelViewType.HasFlag(ModelType.Upper));
                _bottomActiveImage.gameObject.SetActive(unitModelViewType.HasFlag(ModelType.Lower));
                _bottomPassiveImage.gameObject.SetActive(!unitModelViewType.HasFlag(ModelType.Lower));

                _topActiveImage.SetBorderType(isMaxView ? BorderType.Maxilla : BorderType.Mandible);
                _topPassiveImage.SetBorderType(isMaxView ? BorderType.Maxilla : BorderType.Mandible);
                _bottomActiveImage.SetBorderType(isMaxView ? BorderType.Maxilla : BorderType.Mandible);
                _bottomPassiveImage.SetBorderType(isMaxView ? BorderType.Maxilla : BorderType.Mandible);
            }
        }

        /// <summary>
        /// A finish step and a selected step in the maxilla view get fixed widths; other steps
        /// reset minWidth to -1, which means no minimum in Unity's layout.
        /// </summary>
        private void UpdateStepRect()
        {
            RectTransform rect = _stepBarImg.GetComponent<RectTransform>();

            var isActive = _stepVM.ItemSelect.IsOn;
            if (_stepVM.IsTreatmentFinishView)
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
                    _layout.flexibleWidth = 1;
                }
            }

            // The bar is inset 4 units on each side for finish steps and outside the maxilla view.
            float padding = _stepVM.IsTreatmentFinishView || _simulationView.IsMaxView == false ? 4 : 0;
            rect.offsetMin = new Vector2(padding, rect.offsetMin.y);
            rect.offsetMax = new Vector2(-padding, rect.offsetMax.y);
        }

        /// <summary>
        /// The top number shows only while the step is selected; the bottom number shows only when
        /// it is not.
        /// </summary>
        private void UpdateStepNumber()
        {
            var stepNum = _stepVM.StepNumber;
            var hasBottomStep = false;
            if (_stepVM.ItemSelect.IsOn == true)
            {
                hasBottomStep = false;
            }
            else
            {
                // For an unselected step the bottom number shows if there is an upper difference
                // or the step is 1; otherwise step 0 and steps in the maxilla view hide it, and in
                // other views only every fifth step shows it, for example 5, 10 and 15.
                if (_stepVM.IsUpperDiffExist == true ||  stepNum == 1)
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

            _topStepNum.gameObject.SetActive(_stepVM.ItemSelect.IsOn);

            _bottomStepNum.gameObject.SetActive(hasBottomStep);
        }


        /// <summary>
        /// Hovering shows the top number, except in edit mode.
        /// </summary>
        private void StepTog_onPointerEnter(TalmeroSelectableView enterView)
        {
            if (_stepVM.IsTreatmentFinishView == false && _simulationView.IsMaxView == true)
            {
                _arrowImg.gameObject.SetActive(true);
            }

            if (_simulationView.IsEdit == false)
            {
                _topStepNum.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// On exit the top number is hidden only when the toggle is off; the arrow is hidden only
        /// in the maxilla view and only for an unselected step.
        /// </summary>
        private void StepTog_onPointerExit(TalmeroSelectableView exitView)
        {
            if (_stepTog.IsOn == false)
            {
                _topStepNum.gameObject.SetActive(false);
            }

            if (_stepVM.ItemSelect.IsOn == false && _simulationView.IsMaxView == true)
            {
                _arrowImg.gameObject.SetActive(false);
            }
        }

        #endregion Overrides of TalmeroView
    }
}
