using System;
using System.ComponentModel;

namespace Talmero.App
{
    /// <summary>
    /// 바인딩만을 위한 데이터를 가진 클래스, 바인딩 데이터 타입의 최상위 인터페이스
    /// 별도의 코드는 포함되지않고 데이터만 가진 클래스로서 `보여지기만` 하는 데이터는 IViewModel, '다루고', 관련 갱신/로직이 추가되면 IModel
    /// </summary>
    public interface IViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// The argument is typed TalmeroViewModel, not IViewModel.
        /// </summary>
        event Action<TalmeroViewModel> DisposedEvent;
    }
}
