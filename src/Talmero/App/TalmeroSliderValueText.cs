/*
 * Extends the slider so every value written through SetSliderValue is also shown in a TextMeshPro
 * label, with an optional prefix and postfix.
 */
using System;
using TMPro;
using UnityEngine;

namespace Talmero.App
{
    public class TalmeroSliderValueText : TalmeroSlider
    {
        [SerializeField] private TextMeshProUGUI _text;
        [SerializeField] private int _decimalPlaces = 0;
        [SerializeField] private string _prefix = "";
        [SerializeField] private string _postfix = "";

        private void RefreshText(float value)
        {
            if(_text == null) return;

            // Uses N-format with _decimalPlaces digits after Math.Round, which rounds halves to
            // even. With 0 places, 2.5 shows as "2"; with 2 places, 3.14159 shows as "3.14". N
            // also adds the culture's group separators.
            var decimalstr = string.Format("N{0}", _decimalPlaces);
            _text.text = _prefix + Math.Round((double)value, _decimalPlaces).ToString(decimalstr) + _postfix;
        }
        
        private void RefreshText(int value)
        {
            if (_text == null) return;

            _text.text = $"{_prefix}{value}{_postfix}";
        }

        protected override void OnValidate()
        {
            base.OnValidate();
            
            if(_text == null || _slider == null) return;

            if(_valueFormat == NumericType.Integer) 
                RefreshText((int)_slider.value);
            else 
                RefreshText(_slider.value);
        }

        /// <summary>
        /// The label refresh rides on the base write, so view-model Value and format updates and
        /// unbound drags all keep the text current.
        /// </summary>
        internal override void SetSliderValue(float value)
        {
            base.SetSliderValue(value);
            RefreshText(value);
        }

        protected override void InitializeViewImpl()
        {
            base.InitializeViewImpl();
            RefreshText(_slider.value);
        }
    }
}
