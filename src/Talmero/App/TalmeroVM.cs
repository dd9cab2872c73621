using Talmero.Core;

namespace Talmero.App
{
    /// <summary>
    /// ViewModel 기본 클래스
    /// </summary>
    public class TalmeroVM : TalmeroViewModel
    {
        /// <summary>
        /// 생성자
        /// </summary>
        public TalmeroVM() : base()
        {

        }
    }
}
