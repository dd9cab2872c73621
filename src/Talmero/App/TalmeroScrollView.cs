/*
 * Non-recycling list view. For a bound TalmeroScrollVM it instantiates one clone of a hidden
 * template per item under the content root and keeps them in _items. InitializeViewImpl builds the
 * full list. After that, the item list's change events patch it: Add creates views, Remove
 * destroys the matching views, Clear empties the list, and Reset and Replace rebuild it. Views are
 * unbound before they are destroyed.
 */
using System.Collections.Generic;
using Talmero.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Talmero.App
{
    public class TalmeroScrollView : TalmeroView
    {
        [SerializeField] protected ScrollRect _scroll;
        [SerializeField] protected TalmeroScrollItemView _baseItem;
        /// <summary>
        /// Views in the order they were created.
        /// </summary>
        private List<TalmeroScrollItemView> _items = new List<TalmeroScrollItemView>();
        [SerializeField] protected GameObject _contentRoot;

        protected TalmeroScrollVM _vm;

        public ScrollRect UnityScrollRect => _scroll;

        protected override void OnValidate()
        {
            base.OnValidate();
            
            // Both references are filled only when _scroll is unset.
            if (_scroll == null)
            {
                _scroll = GetComponentInChildren<ScrollRect>();
                _contentRoot = _scroll?.content?.gameObject; 
            }
        }

        protected override void InitializeComponentImpl()
        {
            // The template stays hidden. Each clone is activated after it is instantiated.
            _baseItem.gameObject.SetActive(false);
        }

        #region Local Methods
        
        private void ClearItems()
        {
            foreach (var item in _items)
            {
                item.UnbindAll();
                Destroy(item.gameObject);
            }
            _items.Clear();
        }
        
        private void BuildItemList()
        {
            ClearItems();
            
            // With no view model, the list stays empty after clearing.
            if (_vm == null) return;

            foreach (var item in _vm.itemList)
            {
                var view = Instantiate(_baseItem, _contentRoot.transform);
                view.gameObject.SetActive(true);
                view.Bind(item);
                _items.Add(view);
            }
        }

        private void RemoveItem(TalmeroScrollItemVM itemVM)
        {
            // Every view bound to the removed item is unbound and destroyed. An item with no view
            // changes nothing.
            _items.RemoveAll((item) =>
            {
                if(item.GetViewModel<TalmeroScrollItemVM>() == itemVM)
                {
                    item.UnbindAll();
                    Destroy(item.gameObject);
                    return true;
                }

                return false;
            });
        }
        
        private void RemoveItems(IEnumerable<TalmeroScrollItemVM> itemVMs)
        {
            foreach (var item in itemVMs)
            {
                RemoveItem(item);
            }
        }

        private void AddItem(TalmeroScrollItemVM itemVM)
        {
            var view = Instantiate(_baseItem, _contentRoot.transform);
            view.gameObject.SetActive(true);
            view.Bind(itemVM);
            _items.Add(view);
        }
        
        private void AddItems(IEnumerable<TalmeroScrollItemVM> itemVMs)
        {
            foreach (var item in itemVMs)
            {
                AddItem(item);
            }
        }

        /// <summary>
        /// Actions not matched below, such as ItemChanged, leave the views unchanged.
        /// </summary>
        private void ItemListCollectionChanged(object sender, CollectionChangedEventArgs<TalmeroScrollItemVM> e)
        {
            if (e.Action == CollectionChangeType.Add)
            {
                // Views for added items are appended after the existing ones.
                AddItems(e.NewItems);
                return;
            }

            if(e.Action == CollectionChangeType.Clear)
            {
                ClearItems();
                return;
            }

            if(e.Action == CollectionChangeType.Remove)
            {
                RemoveItems(e.OldItems);
                return;
            }
            
            // A reorder (Reset) or a replaced item cannot be applied one by one, so the whole list is rebuilt.
            if (e.Action == CollectionChangeType.Reset)
            {
                BuildItemList();
                return;
            }

            if(e.Action == CollectionChangeType.Replace)
            {
                BuildItemList();
                return;
            }
        }
        
        #endregion

        #region Bind & Unbind

        protected override bool BindImpl(IViewModel viewModel)
        {
            if (viewModel is TalmeroScrollVM vmMark)
            {
                _vm = vmMark;
                // Removing before adding keeps one subscription when the same view model is bound
                // again. No views are built until InitializeViewImpl runs.
                _vm.itemList.CollectionChanged -= ItemListCollectionChanged;
                _vm.itemList.CollectionChanged += ItemListCollectionChanged;
                return true;
            }

            return false;
        }

        protected override void UnbindImpl(IViewModel viewModel)
        {
            if (_vm == viewModel)
            {
                // Existing item views stay in place when unbinding.
                _vm.itemList.CollectionChanged -= ItemListCollectionChanged;
                _vm = null;
            }
        }

        #endregion
        
        #region Initialize
        
        protected override void InitializeViewImpl()
        {
            BuildItemList();
        }
        
        #endregion
    }
}
