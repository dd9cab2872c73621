/*
 * Turns up/down clicks, scroll input, slider drags and typed text into an int or float value, and
 * shows that value in the input field and slider. Each input path does one of two things. It
 * either invokes a view-model command and redraws when the matching property notification arrives,
 * or it writes the serialized value through SetIntValue/SetFloatValue, which clamp it and refresh
 * the text and slider together. The TalmeroView base calls InitializeComponentImpl once to
 * subscribe to child events and BindImpl/UnbindImpl to attach the view model. It calls
 * InitializeViewImpl and OnEnableImpl to redraw text, slider range and interactable state from
 * whichever source is active.
 */
using System;
using Cysharp.Threading.Tasks;
using Talmero.Core;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Talmero.App
{
    /// <summary>
    /// Numeric entry view with two modes. When bound to a TalmeroNumericVM, every change goes
    /// through the view model's commands and the display follows its property notifications. When
    /// unbound, the serialized int or float fields hold the state directly.
    /// </summary>
    public class TalmeroNumericUpDownView : TalmeroView, IScrollHandler
    {
        [SerializeField]
        private string _postFix = "";
        [SerializeField]
        private TalmeroButton _upButton;
        [SerializeField]
        private TalmeroButton _downButton;
        [SerializeField]
        private TalmeroTextInput _inputField;

        [SerializeField]
        private TalmeroText _postFixText;

        [SerializeField]
        private TalmeroSlider _slider;

        [SerializeField]
        private NumericType _numericType;

        [SerializeField]
        private int _intValue;

        [SerializeField]
        private int _intUpTick;

        [SerializeField]
        private int _intDownTick;

        [SerializeField]
        private int _intMinValue;

        [SerializeField]
        private int _intMaxValue = 100;

        [SerializeField]
        private float _floatValue;

        [SerializeField]
        private float _floatUpTick = 0.1f;

        [SerializeField]
        private float _floatDownTick = 0.1f;

        [SerializeField]
        private float _floatMinValue;

        [SerializeField]
        private float _floatMaxValue = 100.0f;

        [SerializeField]
        private int _floatDecimalPlaces = 2;

        private TalmeroNumericVM _vm;

        /// <summary>
        /// Redraws text and slider whenever serialized fields change in the inspector, so edits to
        /// value, range or postfix show at once.
        /// </summary>
        protected override void OnValidate()
        {
            base.OnValidate();
            SetText();
            SetSlider();
        }

        /// <summary>
        /// Unbound path only: stores the value bounded by the float min/max, then pushes it to both
        /// the text and the slider.
        /// </summary>
        private void SetFloatValue(float value)
        {
            _floatValue = TalmeroMath.Clamp(value, _floatMinValue, _floatMaxValue);
            SetText(); 
            SetSliderValue();
        }

        private void SetIntValue(int value)
        {
            // Mathf.Clamp keeps the value inside [min, max]; with min 0 and max 100, an input of
            // 105 becomes 100 and -3 becomes 0.
            _intValue = Mathf.Clamp(value, _intMinValue, _intMaxValue);
            SetText();
            SetSliderValue();
        }

        /// <summary>
        /// Sets slider type, range and value together, reading from the view model when bound and
        /// from serialized fields otherwise. Only the Integer and Float branches exist, so any
        /// other NumericType leaves the slider untouched. SetSliderValue below only moves the
        /// handle.
        /// </summary>
        private void SetSlider()
        {
            if (_slider == null)
                return;
            NumericType numericType = _vm != null ? _vm.NumericType : _numericType;
            _slider.SetSliderType(numericType);
            if(numericType == NumericType.Integer)
            {
                var min = _vm != null ? _vm.MinValueInt : _intMinValue;
                var max = _vm != null ? _vm.MaxValueInt : _intMaxValue;
                var value = _vm != null ? _vm.ValueInt : _intValue;
                _slider.SetMinMaxValue(min, max);
                _slider.SetSliderValue(value);
            }
            if (numericType == NumericType.Float)
            {
                var min = _vm != null ? _vm.MinValueFloat : _floatMinValue;
                var max = _vm != null ? _vm.MaxValueFloat : _floatMaxValue;
                var value = _vm != null ? _vm.ValueFloat : _floatValue;
                _slider.SetMinMaxValue(min, max);
                _slider.SetSliderValue(value);
            }
        }

        private void SetSliderValue()
        {
            if (_slider == null)
                return;
            NumericType numericType = _vm != null ? _vm.NumericType : _numericType;
            if (numericType == NumericType.Integer)
            {
                var value = _vm != null ? _vm.ValueInt : _intValue;
                _slider.SetSliderValue(value);
            }
            if (numericType == NumericType.Float)
            {
                var value = _vm != null ? _vm.ValueFloat : _floatValue;
                _slider.SetSliderValue(value);
            }
        }

        /// <summary>
        /// Handler for the field's deselect and end-edit events. It strips the postfix before
        /// parsing; with postfix "%", the text "42%" parses as 42. Unparsable text such as "abc"
        /// falls back to the current value, so the old value is resubmitted.
        /// </summary>
        private void SetText(TalmeroTextInput sender, string str)
        {
            NumericType numericType = _vm != null ? _vm.NumericType : _numericType;
            string postFix = _vm != null ? _vm.PostFix : _postFix;

            if (!string.IsNullOrEmpty(postFix))
            {
                str = str.Replace(postFix, "");
            }

            if (numericType == NumericType.Integer)
            {
                if (!int.TryParse(str, out var val)) val = _vm != null ? _vm.ValueInt : _intValue;

                // When bound, clamping and storage are left to the view model; the field is
                // redrawn by the ValueInt notification, not here.
                if (_vm != null)
                    _vm.ValueChangeCommand(val).InvokeCommand().Forget();
                else
                    SetIntValue(val);
            }
            else if (numericType == NumericType.Float)
            {
                if (!float.TryParse(str, out var val)) val = _vm != null ? _vm.ValueFloat : _floatValue;

                if (_vm != null)
                    _vm.ValueChangeCommand(val).InvokeCommand().Forget();
                else
                    SetFloatValue(val);
            }
        }

        /// <summary>
        /// Rebuilds the field text from the active value. Integers use ToString. Floats use the "N"
        /// format with the decimal count, so 3.14159 with 2 places shows "3.14", with culture group
        /// separators for large numbers. The content type is reset on each call so entry rules
        /// follow NumericType changes.
        /// </summary>
        private void SetText()
        {
            NumericType numericType = _vm != null ? _vm.NumericType : _numericType;
            float floatValue = _vm != null ? _vm.ValueFloat : _floatValue;
            int intValue = _vm != null ? _vm.ValueInt : _intValue;
            int decimalPlaces = _vm != null ? _vm.DecimalPlaces : _floatDecimalPlaces;
            TMPro.TMP_InputField.ContentType contentType = numericType == NumericType.Integer ? TMPro.TMP_InputField.ContentType.IntegerNumber : TMPro.TMP_InputField.ContentType.DecimalNumber;
            string postFix = _vm != null ? _vm.PostFix : _postFix;
            string value_str = numericType == NumericType.Integer ? intValue.ToString() : floatValue.ToString("N" + decimalPlaces.ToString());
            _inputField.SetContentType(contentType);

            string final = value_str;
            // The postfix goes into the field text only when there is no separate postfix label.
            // This is why the parsing handler strips it before parsing.
            if (_postFixText == null)
            {
                final = string.IsNullOrEmpty(postFix) ? final : final + postFix;
            }
            else
            {
                _postFixText.UnityText.text = postFix;
            }


            _inputField.SetText(final);
        }

        /// <summary>
        /// Unbound: the up button adds its tick and the down button subtracts its tick, then the
        /// result is clamped. With an int value of 98, an up tick of 5 and a max of 100, the result
        /// is 100. Bound: the matching view-model command runs without being awaited, and the
        /// redraw comes from its notifications.
        /// </summary>
        private void BtnClicked(TalmeroButton btn)
        {
            if (_vm == null)
            {
                if (btn == _upButton)
                {
                    if (_numericType == NumericType.Integer)
                        SetIntValue(_intValue + _intUpTick);
                    else if (_numericType == NumericType.Float)
                        SetFloatValue(_floatValue + _floatUpTick);
                }
                else if (btn == _downButton)
                {
                    if (_numericType == NumericType.Integer)
                        SetIntValue(_intValue - _intDownTick);
                    else if (_numericType == NumericType.Float)
                        SetFloatValue(_floatValue - _floatDownTick);
                }
                SetText();
                return;
            }

            ICommand cmd = null;
            if (btn == _upButton)
                cmd = _vm.UpTickCommand();
            else if (btn == _downButton)
                cmd = _vm.DownTickCommand();

            // A button that is neither the up nor the down button leaves cmd null, so nothing is
            // invoked.
            if (cmd != null)
                cmd.InvokeCommand().Forget();
        }

        // EventSystems.IScrollHandler 구현 — 입력필드/슬라이더와 무관하게 항상 호출된다
        public void OnScroll(PointerEventData eventData)
        {
            // Both this EventSystem callback and the field's own scroll event feed the same
            // ApplyScroll step.
            ApplyScroll(eventData.scrollDelta.y);
        }

        // 입력필드 스크롤 → TalmeroNumericUpDownView에서 가로채서 처리
        private void OnFieldScroll(TalmeroTextInput input, float delta)
        {
            ApplyScroll(delta);
        }

        private void ApplyScroll(float dy)
        {
            // Each scroll event is one tick whatever its size; a delta of 3 or 0.1 moves the value
            // by one up tick, and a zero delta does nothing.
            if (dy == 0f) return;

            TalmeroButton btn = dy > 0f ? _upButton : _downButton;
            // If the matching button is unassigned or disabled, that direction cannot be scrolled,
            // so scrolling follows the state applied by SetInteractable.
            if (btn == null || !btn.Interactable) return;

            // 기존 클릭 처리 재사용 (버튼 활성 여부도 같이 체크됨)
            BtnClicked(btn);
        }

        /// <summary>
        /// Integer mode casts the slider value, which truncates toward zero: 7.9 becomes 7 and -2.5
        /// becomes -2. Unbound values are clamped and redrawn directly; bound values are sent as a
        /// command typed by the view model's NumericType.
        /// </summary>
        private void SliderValueChanged(TalmeroSlider slider, float value)
        {
            if (_vm == null)
            {
                if(_numericType == NumericType.Integer)
                    SetIntValue((int)value);
                else if(_numericType == NumericType.Float)
                    SetFloatValue(value);
                SetText();
                return;
            }

            if (_vm.NumericType == NumericType.Float)
            {
                _vm.ValueChangeCommand(value).InvokeCommand().Forget();
            }
            if (_vm.NumericType == NumericType.Integer)
            {
                _vm.ValueChangeCommand((int)value).InvokeCommand().Forget();
            }
        }


        /// <summary>
        /// Maps view-model property names to redraws and uses the stored _vm rather than the vm
        /// argument. Min/max changes are not listed, so the slider range is reread only by
        /// SetSlider during InitializeViewImpl or OnEnableImpl.
        /// </summary>
        protected override void OnPropertyChangedImpl(IViewModel vm, string name)
        {
            switch (name)
            {
                case nameof(TalmeroNumericVM.NumericType):
                    SetText();
                    break;
                case nameof(TalmeroNumericVM.ValueInt):
                    SetText();
                    SetSliderValue();
                    break;
                case nameof(TalmeroNumericVM.ValueFloat):
                    SetText();
                    SetSliderValue();
                    break;
                case nameof(TalmeroNumericVM.DecimalPlaces):
                    SetText();
                    break;
                case nameof(TalmeroNumericVM.InputFieldInteractable):
                case nameof(TalmeroNumericVM.DownButtonInteractable):
                case nameof(TalmeroNumericVM.UpButtonInteractable):
                case nameof(TalmeroNumericVM.SliderInteractable):
                case nameof(TalmeroViewModel.Interactable):
                    SetInteractable(_vm);
                    break;
                case nameof(TalmeroViewModel.Visible):
                    // Reactivating the object runs OnEnableImpl, which redraws text, slider and
                    // interactable state with the latest values.
                    base.gameObject.SetActive(_vm.Visible);
                    break;
            }
        }

        /// <summary>
        /// Each control is enabled only when both the overall Interactable flag and its own flag
        /// are true. When unbound, the controls keep whatever state they already have.
        /// </summary>
        private void SetInteractable(TalmeroNumericVM vm)
        {
            if (vm == null)
                return;

            if (_inputField != null)
            {
                _inputField.SetInteractable(vm.Interactable && vm.InputFieldInteractable);
            }
            if (_downButton != null)
            {
                _downButton.SetInteractable(vm.Interactable && vm.DownButtonInteractable);
            }
            if (_upButton != null)
            {
                _upButton.SetInteractable(vm.Interactable && vm.UpButtonInteractable);
            }
            if (_slider != null)
            {
                _slider.SetInteractable(vm.Interactable && vm.SliderInteractable);
            }
        }

        /// <summary>
        /// Accepts only a TalmeroNumericVM; returning false makes the base class log the type as
        /// unsupported.
        /// </summary>
        protected override bool BindImpl(IViewModel viewModel)
        {
            if (viewModel is TalmeroNumericVM vm)
            {
                _vm = vm;
                return true;
            }
            return false;
        }

        protected override void UnbindImpl(IViewModel viewModel)
        {
            // Clears the reference only for the same instance. Nothing is redrawn here; later
            // redraws read the serialized fields.
            if (viewModel == _vm)
            {
                _vm = null;
            }
        }

        protected override void InitializeComponentImpl()
        {
            // Each subscription removes the handler before adding it, so repeated calls never
            // attach the same handler twice.
            if (_upButton != null)
            {
                _upButton.onBtnClickedPost -= BtnClicked;
                _upButton.onBtnClickedPost += BtnClicked;
            }
            if (_downButton != null)
            {
                _downButton.onBtnClickedPost -= BtnClicked;
                _downButton.onBtnClickedPost += BtnClicked;
            }
            if (_inputField != null)
            {
                _inputField.onDeselect -= SetText;
                _inputField.onDeselect += SetText;

                _inputField.onEndEdit -= SetText;
                _inputField.onEndEdit += SetText;

                _inputField.onScroll  -= OnFieldScroll;
                _inputField.onScroll  += OnFieldScroll;
            }

            if (_slider != null)
            {
                _slider.sliderValueChangedEvent -= SliderValueChanged;
                _slider.sliderValueChangedEvent += SliderValueChanged;
            }
        }

        /// <summary>
        /// Runs after each successful Bind, so a newly attached view model immediately sets the
        /// text, slider range and interactable state.
        /// </summary>
        protected override void InitializeViewImpl()
        {
            SetText();
            SetSlider();
            SetInteractable(_vm);
        }

        /// <summary>
        /// Repeats the full redraw on enable, because notifications that arrive while the view is
        /// inactive may have changed values it has not shown.
        /// </summary>
        protected override void OnEnableImpl()
        {
            SetText();
            SetSlider();
            SetInteractable(_vm);

        }


    }
}
