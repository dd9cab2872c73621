using Talmero.Core;
using System;

/*
    사용 데이터 타입 별 Min/Max 값

    int 32비트 : -2147483648 ~ +2147483647
    int 64비트 : -9223372036854775808 ~ +9223372036854775807

    float : ±3.4028235E+38
    double : ±1.7976931348623157E+308

    byte : 0 ~ 255
    short : -32768 ~ +32767
 */
namespace Talmero.App
{
    /// <summary>
    /// 슬라이더 ViewModel
    /// </summary>
    public class TalmeroSliderVM : TalmeroViewModel
    {
        #region Value

        /// <summary>
        /// 슬라이더 값
        /// </summary>
        private float _value;

        /// <summary>
        /// 슬라이더 최소 값
        /// </summary>
        private float _minValue = 0;

        /// <summary>
        /// 슬라이더 값 변경 명령 생성 함수
        /// </summary>
        public Func<TalmeroSliderVM, float, float, ICommand> valueChangedCommand = null;


        /// <summary>
        /// 슬라이더 값 콜백
        /// </summary>
        public float Value
        {
            get => _value;

            set
            {
                SetProperty(ref _value, value, nameof(Value));
            }
        }

        /// <summary>
        /// 슬라이더 최소 값 콜백
        /// </summary>
        public float MinValue
        {
            get => _minValue;

            set
            {
                SetProperty(ref _minValue, value, nameof(MinValue));
            }
        }

        /// <summary>
        /// 슬라이더 최대 값 콜백
        /// </summary>
        public float MaxValue
        {
            get => _maxValue;

            set
            {
                SetProperty(ref _maxValue, value, nameof(MaxValue));
            }
        }


        /// <summary>
        /// 값 표기 기준
        /// </summary>
        public NumericType ValueFormat
        {
            get => _valueFormat;

            set
            {
                SetProperty(ref _valueFormat, value, nameof(ValueFormat));
            }
        }
        /// <summary>
        /// 값 표기 기준
        /// </summary>
        private NumericType _valueFormat = NumericType.Float;


        /// <summary>
        /// 슬라이더 최대값
        /// </summary>
        private float _maxValue = 100;
        #endregion


        /// <summary>
        /// 생성자
        /// </summary>
        public TalmeroSliderVM() { }

        /// <summary>
        /// 슬라이더 ViewModel 생성
        /// </summary>
        /// <param name="value">슬라이더 값</param>
        /// <param name="maxValue">슬라이더 최대값</param>
        public TalmeroSliderVM(float value, float maxValue)
        {
            // The constructor only caps the value at maxValue and does not check MinValue, so a
            // negative value passes through unchanged, e.g. (-5, 100) keeps -5.
            if (value > maxValue)
                value = maxValue;
            // Fields are set directly, so no PropertyChanged fires during construction.
            _value = value;
            _maxValue = maxValue;
        }


        /// <summary>
        /// 값 변경 명령 생성
        /// </summary>
        /// <param name="newValue">새 값</param>
        /// <returns>값 변경 명령</returns>
        public ICommand ValueChangedCommand(float newValue)
        {
            if (valueChangedCommand != null)
            {
                // A custom command gets the current Value and the requested one; returning null
                // falls back to the default clamp-and-set command below.
                ICommand command = valueChangedCommand(this, Value, newValue);

                if (command != null)
                {
                    return command;
                }
            }


            return new ActionCommand(() =>
            {
                // The clamp runs when the command executes, not when it is created, so it uses the
                // bounds in force at that moment.
                newValue = TalmeroMath.Clamp(newValue, MinValue, MaxValue);

                // In Int format the value is rounded after clamping, e.g. 42.6 becomes 43.
                // Math.Round uses banker's rounding, so 2.5 becomes 2.
                if (_valueFormat == NumericType.Integer)
                    newValue = (float)Math.Round(newValue);

                Value = newValue;
            });
        }

        /// <summary>
        /// 안전한 값 설정
        /// </summary>
        /// <param name="value">안전한 값</param>
        public void SetSafeValue(float value)
        {
            // Same clamp-then-round order as the default command, but applied at once with no
            // command.
            value = TalmeroMath.Clamp(value, MinValue, MaxValue);


            if (_valueFormat == NumericType.Integer)
                value = (float)Math.Round(value);

            Value = value;
        }
    }
}
