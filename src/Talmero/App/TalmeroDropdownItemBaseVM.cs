namespace Talmero.App
{
    /// <summary>
    /// 드롭다운 항목 기본 클래스
    /// </summary>
    public abstract class TalmeroDropdownItemBaseVM : TalmeroViewModel
    {
        /// <summary>
        /// 항목 선택 여부 토글
        /// </summary>
        public readonly TalmeroToggleVM selected = new TalmeroToggleVM() { IsOn = false };

        /// <summary>
        /// 항목 선택 여부
        /// </summary>
        private bool _selected = false;


        /// <summary>
        /// 선택 여부 콜백
        /// </summary>
        public bool Selected
        {
            get => _selected;

            set
            {
                SetProperty(ref _selected, value, nameof(Selected));
            }
        }

    }
}
