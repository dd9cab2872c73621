namespace Talmero.App
{
    /// <summary>
    /// 드롭다운 항목 ViewModel 구현
    /// </summary>
    public class TalmeroDropdownItemVM : TalmeroDropdownItemBaseVM
    {
        /// <summary>
        /// This member is a text view model.
        /// </summary>
        public readonly TalmeroTextVM textVM = new TalmeroTextVM();
    }
}
