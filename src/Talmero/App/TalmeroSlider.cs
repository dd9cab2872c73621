/*
 * Wraps a Unity Slider so it either mirrors a bound TalmeroSliderVM or is set up through its own
 * setters. User drags arrive in OnSliderValueChanged. When bound, that handler sends the value to
 * the view model's command; when unbound, it applies the value and broadcasts it. View-model
 * changes come back through OnPropertyChangedImpl. Every value write goes through SetSliderValue,
 * which uses SetValueWithoutNotify so a write never re-enters the change handler. SetSliderType
 * keeps the slider's wholeNumbers flag in step with the chosen numeric format.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Talmero.App
{
    /// <summary>
    /// Slider view that either follows a bound TalmeroSliderVM or, when unbound, is driven directly
    /// through its public setters and raises sliderValueChangedEvent.
    /// </summary>
    public class TalmeroSlider : TalmeroSelectableView
    {
        [SerializeField] protected Slider _slider;
        [SerializeField] protected NumericType _valueFormat = NumericType.Float;

        public Slider UnitySlider => _slider;

        public event System.Action<TalmeroSlider, float> sliderValueChangedEvent;

        private TalmeroSliderVM _vm;

        /// <summary>
        /// Like SetMaxValue, this is ignored while a view model is bound, so the view model stays
        /// the only source of the range. It also does nothing when no Slider is assigned.
        /// </summary>
        public void SetMinValue(float value)
        {
            if (_vm != null) return;
            if (_slider == null) return;

            _slider.minValue = value;
        }

        public void SetMaxValue(float value)
        {
            if (_vm != null) return;
            if (_slider == null) return;

            _slider.maxValue = value;
        }

        public void SetMinMaxValue(float min, float max)
        {
            SetMinValue(min);
            SetMaxValue(max);
        }

        public void SetInteractable(bool set)
        {
            if (_vm != null) return;
            _interactable = set;
            _slider.interactable = _interactable;
            SetChilds();
        }

        protected override void OnValidate()
        {
            base.OnValidate();

            if (_slider == null)
            {
                _slider = GetComponent<Slider>();
            }
            
            SetSliderType(_valueFormat);
            SetChilds();
        }

        /// <summary>
        /// Writes the value without raising onValueChanged. Integer format rounds first, so 2.6
        /// becomes 3 and 2.4 becomes 2. Any format other than Integer or Float leaves the slider
        /// unchanged.
        /// </summary>
        internal virtual void SetSliderValue(float value)
        {
            if (_valueFormat == NumericType.Integer)
                _slider.SetValueWithoutNotify(Mathf.RoundToInt(value));
            else if(_valueFormat == NumericType.Float)
                _slider.SetValueWithoutNotify(value);
        }
        
        /// <summary>
        /// Integer format turns on wholeNumbers. The current value is then written again so it
        /// matches the new format: the slider's own value when unbound, the view model's when
        /// bound.
        /// </summary>
        internal virtual void SetSliderType(NumericType valueType)
        {
            _valueFormat = valueType;
            _slider.wholeNumbers = _valueFormat == NumericType.Integer;
            
            if(_vm == null)
                SetSliderValue(_slider.value);
            else
                SetSliderValue(_vm.Value);
        }

        /// <summary>
        /// When bound, the value goes only to the view model's ValueChangedCommand and
        /// sliderValueChangedEvent is not raised. When unbound, the value is applied again through
        /// SetSliderValue, then the event fires with the raw value.
        /// </summary>
        protected async void OnSliderValueChanged(float value)
        {
            if (_vm != null)
            {
                await CommandInvoker.InvokeCommand(_vm.ValueChangedCommand(value));
            }
            else
            {
                SetSliderValue(value);
                sliderValueChangedEvent?.Invoke(this, value);
            }
        }

        protected override void InitializeComponentImpl()
        {
            if (_slider == null)
            {
                _slider = GetComponent<Slider>();
            }

            if (_slider == null)
            {
                Debug.LogError("TalmeroSlider requires a Slider component.");
            }

            _slider.onValueChanged.AddListener(OnSliderValueChanged);
        }

        protected override void OnPropertyChangedImpl(IViewModel vm, string name)
        {
            var sliderVm = vm as TalmeroSliderVM;
            if (sliderVm == null) return;

            // Property names are matched as strings, and any other name is ignored. Visible
            // toggles the slider's own GameObject rather than this component's.
            switch (name)
            {
                case "Value":
                    SetSliderValue(sliderVm.Value);
                    break;
                
                case "ValueFormat":
                    SetSliderType(sliderVm.ValueFormat);
                    break;

                case "MinValue":
                    _slider.minValue = sliderVm.MinValue;
                    break;

                case "MaxValue":
                    _slider.maxValue = sliderVm.MaxValue;
                    break;

                case "Interactable":
                    _slider.interactable = sliderVm.Interactable;
                    _interactable = sliderVm.Interactable;
                    SetChilds();
                    break;

                case "Visible":
                    _slider.gameObject.SetActive(sliderVm.Visible);
                    break;
            }
        }

        protected override bool BindImplChild(IViewModel viewModel)
        {
            if (viewModel is TalmeroSliderVM sliderVm)
            {
                _vm = sliderVm;
                return true;
            }
            return false;
        }

        protected override void UnbindImplChild(IViewModel viewModel)
        {
            if (viewModel == _vm)
                _vm = null;
        }

        /// <summary>
        /// Reads _vm without a null check, so it relies on BindImplChild having stored a view
        /// model. The range is set before SetSliderType, so Unity clamps the value it writes into
        /// the view model's min and max.
        /// </summary>
        protected override void InitializeViewImpl()
        {
            var sliderVm = _vm;
            _slider.minValue = sliderVm.MinValue;
            _slider.maxValue = sliderVm.MaxValue;
            _slider.interactable = sliderVm.Interactable;
            _slider.gameObject.SetActive(sliderVm.Visible);
            SetSliderType(sliderVm.ValueFormat);
        }
    }
}
