using Talmero.Core;
using System;

namespace Talmero.App
{
    /// <summary>
    /// 드롭다운 컨트롤 ViewModel 구현
    /// </summary>
    public class TalmeroDropdownVM : TalmeroDropdownBaseVM<TalmeroDropdownItemVM>
    {
        /// <summary>
        /// 항목 클릭 명령 생성 함수
        /// </summary>
        public Func<TalmeroDropdownVM, TalmeroDropdownItemVM, ICommand> itemClickedCommand = null;

        /// <summary>
        /// 타이틀 텍스트 ViewModel
        /// </summary>
        public readonly TalmeroTextVM titleTextVM = new TalmeroTextVM();

        /// <summary>
        /// 선택 항목 명령 구현
        /// </summary>
        /// <param name="item">선택된 항목</param>
        /// <returns>실행할 명령</returns>
        protected override ICommand SelectCommandImpl(TalmeroDropdownItemVM item)
        {
            if (itemClickedCommand != null)
            {
                // A custom command replaces the default selection entirely, and it may return
                // null, which then only collapses.
                return itemClickedCommand(this, item);
            }

            return new ActionCommand(() =>
            {
                SetSelectedItem(item);
            });
        }


        /// <summary>
        /// 항목 추가
        /// </summary>
        /// <returns>항목</returns>
        public TalmeroDropdownItemVM AddItem()
        {
            var itemVM = new TalmeroDropdownItemVM();
            dropdownItems.Add(itemVM);

            return itemVM;
        }

        /// <summary>
        /// 항목 제거
        /// </summary>
        public void ClearItems()
        {
            // The selection is cleared before the list so the old item's toggle is still reachable
            // and turned off.
            SetSelectedIndex(-1);

            // Cleared items are not disposed here.
            dropdownItems.Clear();
        }


        /// <summary>
        /// 선택 인덱스 변경 후 호출
        /// </summary>
        /// <param name="changed">선택 인덱스 변경 여부</param>
        protected override void AfterSetSelected(bool changed)
        {
            TalmeroDropdownItemVM item = SelectedItem;
            if (item == null)
            {
                // Empty selection falls back to blank plain text.
                titleTextVM.PlainTextMode = true;
                titleTextVM.LocaleOverride = false;
                titleTextVM.Text = string.Empty;
            }
            else
            {
                if (item.textVM.PlainTextMode)
                {
                    titleTextVM.PlainTextMode = true;
                    titleTextVM.LocaleOverride = false;
                    titleTextVM.Text = item.textVM.Text;
                }
                else
                {
                    titleTextVM.PlainTextMode = false;
                    titleTextVM.LocaleOverride = item.textVM.LocaleOverride;
                    // SetLocale raises a single event, so the title updates once for both group
                    // and key.
                    titleTextVM.SetLocale(item.textVM.LocaleGroup, item.textVM.LocaleKey);
                }
            }
        }
    }
}
