using Talmero.Core;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;

namespace Talmero.App
{
    /// <summary>
    /// 데이터 가공, 저장을 위한 모델, 화면에 출력되지 않는 데이터를 위한 뷰 모델류 클래스는 IModel을 최상위로 한다
    /// </summary>
    public interface IModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Raised on dispose with the model itself, so owners can drop their references.
        /// </summary>
        event Action<IModel> DisposedEvent;
    }
}
