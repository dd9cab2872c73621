namespace Talmero.App
{
    /// <summary>
    /// 텍스트 ViewModel
    /// </summary>
    public class TalmeroTextVM : TalmeroViewModel
    {
        #region 속성

        /// <summary>
        /// 표시 텍스트
        /// </summary>
        public string Text
        {
            get => _text;
            set
            {
                SetProperty(ref _text, value, nameof(Text));
            }
        }

        /// <summary>
        /// 스마트 스트링
        /// </summary>
        public object[] SmartStrings
        {
            get => _smartStrings;
            set
            {
                SetProperty(ref _smartStrings, value, nameof(SmartStrings));
            }
        }


        /// <summary>
        /// 직접 텍스트 표시 모드
        /// </summary>
        public bool PlainTextMode
        {
            get => _plainTextMode;
            set
            {
                SetProperty(ref _plainTextMode, value, nameof(PlainTextMode));
            }
        }

        /// <summary>
        /// 임시 로컬 변경 활성화 여부
        /// </summary>
        public bool LocaleOverride
        {
            get => _localeOverride;
            set
            {
                SetProperty(ref _localeOverride, value, nameof(LocaleOverride));
            }
        }

        /// <summary>
        /// 로컬 그룹 설정
        /// </summary>
        public string LocaleGroup
        {
            get => _localeGroup;
            set
            {
                SetProperty(ref _localeGroup, value, nameof(LocaleGroup));
            }
        }

        /// <summary>
        /// 로컬 키 설정
        /// </summary>
        public string LocaleKey
        {
            get => _localeKey;
            set
            {
                SetProperty(ref _localeKey, value, nameof(LocaleKey));
            }
        }


        /// <summary>
        /// 에러 상태
        /// </summary>
        public bool IsError
        {
            get => _isError;
            set
            {
                SetProperty(ref _isError, value, nameof(IsError));
            }
        }


        /// <summary>
        /// 표시 텍스트
        /// </summary>
        private string _text = string.Empty;


        /// <summary>
        /// 스마트 스트링
        /// </summary>
        private object[] _smartStrings = default;


        /// <summary>
        /// 직접 텍스트 표시 모드
        /// </summary>
        private bool _plainTextMode = true;

        /// <summary>
        /// 임시 로컬 변경 활성화 여부
        /// </summary>
        private bool _localeOverride = false;


        /// <summary>
        /// 로컬 그룹
        /// </summary>
        private string _localeGroup = string.Empty;

        /// <summary>
        /// 로컬 키
        /// </summary>
        private string _localeKey = string.Empty;


        /// <summary>
        /// 에러 상태
        /// </summary>
        private bool _isError = false;
        #endregion


        /// <summary>
        /// 로컬 그룹과 로컬 키 설정
        /// </summary>
        /// <param name="group">그룹</param>
        /// <param name="key">키</param>
        public void SetLocale(string group, string key)
        {
            _localeGroup = group;
            _localeKey = key;

            // Both fields are written directly, and a single event is raised under the name
            // "SetLocale" instead of LocaleGroup and LocaleKey, so listeners must watch for that
            // name.
            InvokePropertyEvent(nameof(SetLocale));
        }

        /// <summary>
        /// 다른 TalmeroTextVM 인스턴스 값 복사
        /// </summary>
        /// <param name="other">다른 TalmeroTextVM 인스턴스</param>
        public void CopyFrom(TalmeroTextVM other)
        {
            // Copies field by field without per-property events; the SmartStrings array reference
            // is shared, not copied.
            _text = other.Text;
            _smartStrings = other.SmartStrings;
            _plainTextMode = other.PlainTextMode;
            _localeOverride = other.LocaleOverride;
            _localeGroup = other.LocaleGroup;
            _localeKey = other.LocaleKey;
            _isError = other.IsError;

            // A single "CopyFrom" event stands in for every property changed above.
            InvokePropertyEvent(nameof(CopyFrom));
        }
    }
}
