/*
 * Keeps one MessageBoxItemView for each entry in a MessageBoxVM's item collection. Each view is
 * cloned from the _baseItem template under the template's parent, bound to its item model and
 * recorded in _boxList. InitializeViewImpl builds the full list. After that, the BoxItemsChanged
 * event adds, removes or rebuilds entries. Binding subscribes to that event and unbinding removes
 * the subscription.
 */
using System.Collections.Generic;
using UnityEngine;
using Talmero.Core;

namespace Talmero.App
{
    public class MessageBoxView : TalmeroView
    {
        [SerializeField] private MessageBoxItemView _baseItem;

        [SerializeField] private List<MessageBoxItemView> _boxList = new();

        /// <summary>
        /// Unity's Destroy takes effect at the end of the frame, but the list is emptied at once,
        /// so later lookups no longer find these views.
        /// </summary>
        private void ClearItems()
        {
            foreach (var box in _boxList)
            {
                Destroy(box.gameObject);
            }

            _boxList.Clear();
        }

        private void RefreshItem()
        {
            ClearItems();

            var vm = GetViewModel<MessageBoxVM>();

            foreach (var item in vm.BoxItems)
            {
                // Clones share the template's parent; the template itself is not bound or
                // activated.
                var box = Instantiate(_baseItem, _baseItem.transform.parent);
                box.Bind(item);
                box.gameObject.SetActive(true);
                _boxList.Add(box);
            }
        }

        private void AddBox(MessageBoxItemVM item)
        {
            // A model that already has a view is skipped, so a repeated Add notification does not
            // create a second box.
            if (_boxList.Find(x => x.HasViewModel(item)) != null)
            {
                return;
            }

            var box = Instantiate(_baseItem, _baseItem.transform.parent);
            box.Bind(item);
            box.gameObject.SetActive(true);
            _boxList.Add(box);
        }

        private void RemoveBox(MessageBoxItemVM item)
        {
            // A model with no matching view is ignored.
            var removeItem = _boxList.Find(x => x.HasViewModel(item));
            if (removeItem == null)
            {
                return;
            }

            _boxList.Remove(removeItem);
            Destroy(removeItem.gameObject);
        }

        private void OnItemListChanged(object s, CollectionChangedEventArgs<MessageBoxItemVM> e)
        {
            switch (e.Action)
            {
                case CollectionChangeType.Add:
                    foreach (var item in e.NewItems)
                    {
                        AddBox(item);
                    }
                    break;

                case CollectionChangeType.Remove:
                    foreach (var item in e.OldItems)
                    {
                        RemoveBox(item);
                    }
                    break;

                case CollectionChangeType.Replace:
                    // A replace rebuilds the whole list from the view model instead of swapping
                    // single entries.
                    RefreshItem();
                    break;

                case CollectionChangeType.Clear:
                    ClearItems();
                    break;

                default:
                    // Other change types are only logged and leave the existing views unchanged.
                    TalmeroDebug.LogError($"[MessageBoxView] Unsupported collection change type: {e.Action}");
                    break;
            }
        }

        protected override bool BindImpl(IViewModel viewModel)
        {
            if (viewModel is MessageBoxVM vm)
            {
                // Removing before adding keeps a repeated bind from subscribing the handler twice.
                vm.BoxItemsChanged -= OnItemListChanged;
                vm.BoxItemsChanged += OnItemListChanged;

                return true;
            }
            return false;
        }

        protected override void InitializeViewImpl()
        {
            RefreshItem();
        }

        protected override void UnbindImpl(IViewModel viewModel)
        {
            if (viewModel is MessageBoxVM vm)
            {
                vm.BoxItemsChanged -= OnItemListChanged;
            }
        }
    }
}
