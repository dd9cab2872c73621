/*
 * Generic dropdown view: a toggle button opens a scroll box that holds one item view for each
 * entry in the view model's DropdownItems. Binding stores the view model, binds the button to its
 * expandDropdown toggle and subscribes to item collection changes; it then lets the subclass bind
 * extra parts through BindDropdown. InitializeViewImpl rebuilds all item views from the list, and
 * collection change events then add, remove or rebuild them. After each change the box height is
 * recomputed to fit between the minimum and maximum item counts. While the box is open, a click
 * outside both the box and the button closes it.
 */
using Talmero.Core;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Talmero.App
{
    public abstract class TalmeroDropdownBase<TViewModel, TItemVM, TItem>
        : TalmeroView
        where TViewModel : TalmeroDropdownBaseVM<TItemVM>
        where TItemVM : TalmeroDropdownItemBaseVM
        where TItem : TalmeroDropdownItemBase<TViewModel, TItemVM>
    {
        // 최소 항목수
        [SerializeField] protected int _minDropboxItemCount = 1;

        // 최대 항목수
        [SerializeField] protected int _maxDropboxItemCount = 5;

        // 버튼
        [SerializeField] protected TalmeroToggleButton _button;

        // 드롭박스 스크롤뷰
        [SerializeField] protected ScrollRect _dropbox;

        /// <summary>
        /// Its spacing and padding feed the height computed in ResizeContents.
        /// </summary>
        [SerializeField] protected VerticalLayoutGroup _contents;

        // 아이템 템플릿
        [SerializeField] protected TItem _templateItem;

        // 현재 테이블에 추가된 항목들
        [SerializeField] protected List<TItem> _items = new List<TItem>();

        // 드롭다운 목록 안의 항목은 VM에서 리스트로 가져옴

        // 뷰모델
        protected TViewModel _vm;

        // 드롭다운 시 해야 할 바인딩 (힌트)
        protected abstract void BindDropdown();

        // 드롭다운 시 해야 할 언바인딩 (힌트)
        protected abstract void UnbindDropdown();


        /// <summary>
        /// 에디터 유틸. 컨텐츠 오브젝트의 크기를 최소~최대 항목수로 제한함.
        /// </summary>
        protected override void OnValidate()
        {
            base.OnValidate();
            ResizeContents();
        }

        /// <summary>
        /// Runs every frame but acts only on a frame where the left mouse button goes down while
        /// the dropdown is open.
        /// </summary>
        void Update()
        {
            // 드롭다운 상태가 아니면 처리하지 않음
            if (!_button.IsOn)
            {
                return;
            }

            if (Input.GetMouseButtonDown(0))
            {
                Vector2 mousePos = Input.mousePosition;
                bool isOutside = !RectTransformUtility.RectangleContainsScreenPoint(_dropbox.GetComponent<RectTransform>(), Input.mousePosition);
                // A click on the button itself is excluded, so the button's own toggle handles it
                // and this code does not close the box.
                bool isOvered = RectTransformUtility.RectangleContainsScreenPoint(_button.GetComponent<RectTransform>(), Input.mousePosition);
                if (isOutside && isOvered == false)
                {
                    // Without a view model the button is switched off directly. With one, the
                    // state goes through the model's expandDropdown toggle, which the button is
                    // bound to.
                    if (_vm == null)
                    {
                        _button.IsOn = false;
                    }
                    else
                    {
                        _vm.expandDropdown.IsOn = false;
                    }
                }
            }
        }


        /// <summary>
        /// 컴포넌트 초기화. 바인딩 후 한 번만 수행되는 코드
        /// </summary>
        protected override void InitializeComponentImpl()
        {
            // The template stays hidden; AddItem clones it and activates each clone.
            _templateItem.gameObject.SetActive(false);

            // The handler awaits the expand command. Only if the button is on afterwards does it
            // call InitializeView(true) on every current item view.
            _button.onBtnClicked += async (btn) =>
            {
                if (_vm == null)
                {
                    return;
                }
                await CommandInvoker.InvokeCommand(_vm.ExpandToggleCommand());

                if (btn.IsOn)
                {
                    for (int i = 0; i < _items.Count; i++)
                    {
                        _items[i].InitializeView(true);
                    }
                }
            };
        }

        protected override void InitializeViewImpl()
        {
            // Clearing first means a repeated initialize leaves exactly one view for each model
            // item.
            ClearItems();
            BuildItems();
            ResizeContents();
        }

        /// <summary>
        /// 바인딩 구현
        /// </summary>
        /// <param name="viewModel"></param>
        /// <returns></returns>
        protected override bool BindImpl(IViewModel viewModel)
        {
            if (viewModel is TViewModel vm)
            {
                _vm = vm;
                // Unsubscribing first keeps a repeated bind from adding a second handler.
                _vm.DropdownItemsChanged -= OnDropdownItemsChanged;
                _vm.DropdownItemsChanged += OnDropdownItemsChanged;

                _button.Bind(_vm.expandDropdown);
                BindDropdown();

                return true;
            }
            return false;
        }

        void OnDropdownItemsChanged(object s, CollectionChangedEventArgs<TItemVM> e)
        {
            switch (e.Action)
            {
                case CollectionChangeType.Add:
                    // NewItems and Indices are read by the same position, so they must have the
                    // same count; the base AddItem appends to the end of _items and does not use
                    // the index.
                    for (int i = 0; i < e.NewItems.Count; ++i)
                    {
                        AddItem(e.NewItems[i], e.Indices[i]);
                    }
                    break;
                case CollectionChangeType.Remove:
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        RemoveItem(e.OldItems[i]);
                    }
                    break;
                case CollectionChangeType.Replace:
                    ClearItems();
                    BuildItems();

                    break;

                case CollectionChangeType.Clear:
                    ClearItems();

                    break;

                default:
                    TalmeroDebug.LogWarning($"Not supported CollectionChangeType : {e.Action}");
                    break;
            }

            // Runs after every change type, including unsupported ones that were only logged.
            ResizeContents();
        }



        /// <summary>
        /// 템플릿 항목을 인스턴스해서 깊은 복사하여 추가하고 뷰모델을 바인딩한 뒤 리스트에 넣음
        /// </summary>
        /// <param name="itemVM"></param>
        protected virtual TItem AddItem(TItemVM itemVM, int index)
        {
            // Clones share the template's parent and are appended to _items in the order they are
            // added.
            TItem item = GameObject.Instantiate(_templateItem, _templateItem.transform.parent);
            item.gameObject.SetActive(true);
            item.Bind(itemVM);
            // The item also receives the dropdown's model and the select function, which
            // TalmeroDropdownItem calls with its own model when clicked.
            item.Bind(_vm);
            item.SetSelectCommand(_vm.SelectCommand);

            _items.Add(item);

            return item;
        }

        /// <summary>
        /// 리스트에서 찾아 제거하고 바인딩을 끊고 인스턴스를 파괴
        /// </summary>
        /// <param name="itemVM"></param>
        protected virtual void RemoveItem(TItemVM itemVM)
        {
            // Matches by reference against each item's bound model; a model with no view is
            // ignored.
            int foundIndex = _items.FindIndex((item) => item.GetViewModel<TItemVM>() == itemVM);
            if (foundIndex >= 0)
            {
                TItem removeItem = _items[foundIndex];
                // Unbinding before Destroy detaches the view from its models at once, since Unity
                // defers the destruction to the end of the frame.
                removeItem.UnbindAll();
                _items.Remove(removeItem);
                GameObject.Destroy(removeItem.gameObject);
            }
        }

        /// <summary>
        /// 리스트 순회하여 바인드 끊고 파괴, 리스트 초기화
        /// </summary>
        protected virtual void ClearItems()
        {
            for (int i = 0; i < _items.Count; i++)
            {
                TItem removeItem = _items[i];
                removeItem.UnbindAll();
                GameObject.Destroy(removeItem.gameObject);
            }

            _items.Clear();
        }

        protected virtual void BuildItems()
        {
            // Reads DropdownItems without a null check, so a view model must be bound; the index
            // passed is the item's position in that list.
            for (int i = 0; i < _vm.DropdownItems.Count; i++)
            {
                AddItem(_vm.DropdownItems[i], i);
            }
        }

        /// <summary>
        /// 언바인딩 구현
        /// </summary>
        /// <param name="viewModel"></param>
        protected override void UnbindImpl(IViewModel viewModel)
        {
            // Only the stored dropdown model is released; a call with any other model has no
            // effect here.
            if (_vm == viewModel)
            {
                _vm.DropdownItemsChanged -= OnDropdownItemsChanged;
                _button.Unbind(_vm.expandDropdown);

                UnbindDropdown();

                _vm = null;
            }
        }

        /// <summary>
        /// 드롭박스의 크기를 최소~최대 항목수로 제한함
        /// </summary>
        void ResizeContents()
        {
            if (_contents == null || _dropbox == null || _templateItem == null)
            {
                return;
            }

            // Both limits are raised to at least 1, so the box is always sized for at least one
            // row; if the minimum is still above the maximum, Math.Clamp throws an
            // ArgumentException.
            int itemCountMin = Math.Max(1, _minDropboxItemCount);
            int itemCountMax = Math.Max(1, _maxDropboxItemCount);
            int itemCountInScrollRange = Math.Clamp(_items.Count, itemCountMin, itemCountMax);    // m <= itemCount <= maxItemCount

            // 스크롤뷰의 높이를 조정(항목 높이 + 간격 + 패딩)
            float itemHeight = _templateItem.GetComponent<RectTransform>().rect.height;
            float spacing = _contents.spacing;

            float paddingTop = _contents.padding.top;
            float paddingBottom = _contents.padding.bottom;

            // Example: 3 items of height 40 with spacing 5 and padding 10 at top and bottom give
            // 3*40 + 2*5 + 20 = 150. With limits 1 to 5 and 8 items, 5 rows are sized and the rest
            // must scroll; with 0 items, one row's height is still used.
            float contentHeight = itemCountInScrollRange * itemHeight + (itemCountInScrollRange - 1) * spacing;
            contentHeight += paddingTop + paddingBottom;

            // 드롭박스 rect의 높이 변경. 폭은 변경하지 않음.
            _dropbox.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, contentHeight);
        }
    }
}
