using System;
using Talmero.Core;

namespace Talmero.App
{
    /// <summary>
    /// 드롭다운 컨트롤을 위한 기본 ViewModel 클래스
    /// </summary>
    /// <typeparam name="TItem">드롭다운 항목 타입</typeparam>
    public abstract class TalmeroDropdownBaseVM<TItem> : TalmeroViewModel where TItem : TalmeroDropdownItemBaseVM
    {
        /// <summary>
        /// 선택 명령 구현
        /// </summary>
        /// <param name="item">선택된 항목</param>
        /// <returns>실행할 명령</returns>
        protected abstract ICommand SelectCommandImpl(TItem item);


        /// <summary>
        /// 항목 리스트
        /// </summary>
        protected readonly TalmeroObservableList<TItem> dropdownItems = new TalmeroObservableList<TItem>();

        /// <summary>
        /// 선택된 인덱스
        /// </summary>
        protected int _selectedIndex = -1;


        /// <summary>
        /// 드롭다운 확장 토글
        /// </summary>
        public readonly TalmeroToggleVM expandDropdown = new TalmeroToggleVM() { IsOn = false };


        /// <summary>
        /// Get dropdown items
        /// </summary>
        public System.Collections.Generic.IReadOnlyList<TItem> DropdownItems => dropdownItems;

        /// <summary>
        /// Dropdown items changed event
        /// </summary>
        public event EventHandler<CollectionChangedEventArgs<TItem>> DropdownItemsChanged { add{ dropdownItems.CollectionChanged+=value;} remove{ dropdownItems.CollectionChanged-=value;} }

        /// <summary>
        /// Selected index
        /// </summary>
        public int SelectedIndex => _selectedIndex;

        /// <summary>
        /// Selected item
        /// </summary>
        public TItem SelectedItem
        {
            get
            {
                if (SelectedIndex < 0 || SelectedIndex >= dropdownItems.Count)
                {
                    return default;
                }

                return dropdownItems[SelectedIndex];
            }
        }

        /// <summary>
        /// Item selected events
        /// </summary>
        public event Action<TalmeroDropdownItemBaseVM, int> ItemSelectedEvent = null;


        /// <summary>
        /// 선택 인덱스 후처리
        /// </summary>
        /// <param name="changed">선택 인덱스 변경 여부</param>
        protected virtual void AfterSetSelected(bool changed)
        {
        }

        protected override void OnAfterPropertyChanged(string propertyName)
        {
            if (propertyName == nameof(Interactable))
            {
                // Keeps the expand toggle's Interactable in step with the dropdown's, so a locked
                // dropdown cannot be opened.
                expandDropdown.Interactable = Interactable;
            }
        }

        /// <summary>
        /// 선택 인덱스 설정
        /// </summary>
        /// <param name="index">인덱스</param>
        protected void SetSelectedIndex(int index)
        {
            // The previous item is read before _selectedIndex changes; after the SetProperty call
            // below, SelectedItem would already return the new one.
            TItem prevItem = SelectedItem;
            TItem nextItem = GetItem(index);

            // Item highlight toggles are updated even when the index is unchanged, so reselecting
            // the same index leaves it on.
            if (prevItem != null)
            {
                prevItem.selected.IsOn = false;
            }
            if (nextItem != null)
            {
                nextItem.selected.IsOn = true;
            }

            // An out-of-range index such as 99 is stored as is, while SelectedItem then returns
            // null.
            bool changed = SetProperty(ref _selectedIndex, index, nameof(SelectedIndex));

            if (changed)
            {
                // Raised only on an actual change, with the new item, which may be null, e.g. when
                // index is -1.
                ItemSelectedEvent?.Invoke(SelectedItem, index);
            }

            // Called whether or not the index changed, so subclasses can refresh derived state
            // every time.
            AfterSetSelected(changed);
        }

        /// <summary>
        /// Set selected item
        /// </summary>
        /// <param name="index">Item index</param>
        public void SetSelectedItem(int index)
        {
            SetSelectedIndex(index);
        }

        /// <summary>
        /// Set selected item
        /// </summary>
        /// <param name="item">Item</param>
        public void SetSelectedItem(TItem item)
        {
            // An item that is null or absent maps to -1, which clears the selection.
            SetSelectedIndex(GetItemIndex(item));
        }

        /// <summary>
        /// Get item index from the list
        /// </summary>
        /// <param name="item">item</param>
        /// <returns>item index</returns>
        public int GetItemIndex(TItem item)
        {
            if (item == null)
            {
                return -1;
            }

            return dropdownItems.IndexOf(item);
        }

        /// <summary>
        /// Get item
        /// </summary>
        /// <param name="index">Item index</param>
        /// <returns>item instance</returns>
        public TItem GetItem(int index)
        {
            if (index < 0 || index >= dropdownItems.Count)
            {
                return default;
            }

            return dropdownItems[index];
        }


        /// <summary>
        /// 선택 항목
        /// </summary>
        /// <param name="item">선택할 항목</param>
        /// <returns>선택 명령</returns>
        public ICommand SelectCommand(TItem item)
        {
            ICommand selectCommand = SelectCommandImpl(item);
            ICommand shrinkCommand = ExpandCommand(false);

            if (selectCommand != null)
            {
                // The item's own command runs first, then the dropdown collapses; with no item
                // command it only collapses.
                return new CommandSequence(selectCommand, shrinkCommand);
            }

            return shrinkCommand;
        }

        /// <summary>
        /// 드롭다운 펼치기/접기
        /// </summary>
        /// <param name="expand">펼치기 여부</param>
        /// <returns>명령</returns>
        private ICommand ExpandCommand(bool expand)
        {
            return new ActionCommand(() =>
            {
                // The target state is captured when the command is built, not when it runs.
                expandDropdown.IsOn = expand;
            });
        }

        /// <summary>
        /// 드롭다운 토글
        /// </summary>
        public ICommand ExpandToggleCommand()
        {
            return new ActionCommand(() =>
            {
                expandDropdown.IsOn = !expandDropdown.IsOn;
            });
        }
    }
}
