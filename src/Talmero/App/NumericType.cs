using Talmero.Core;

namespace Talmero.App
{
    /// <summary>
    /// MessageBoxListViewModel에 제네릭한 숫자특성 정보 전송을 위한 타입
    /// </summary>
    public enum NumericType
    {
        /// <summary>
        /// Tells the message box list whether a numeric value is whole or fractional.
        /// </summary>
        Integer,
        Float
    }
}
