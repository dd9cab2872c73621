/*
 * Builds a context menu from an OptionListVM by cloning a sample item view into a container, one
 * clone per OptionRowVM. Binding only subscribes to the options-changed event. Clones are then
 * added, removed, rebuilt or destroyed as that event reports. _itemViewList holds every clone, and
 * each removal destroys the clone's GameObject.
 */
#region

using System.Collections.Generic;
using UnityEngine;

#endregion

namespace Talmero.App.View
{
    public class RightClickMenuView : TalmeroView
    {
        [SerializeField] private Transform _menuItemContainer;
        /// <summary>
        /// Each clone is activated after it is bound, so the sample itself can stay inactive in the
        /// scene.
        /// </summary>
        [SerializeField] private RightClickItemView _menuItemSample;
        
        #region Collections Handler

        private List<RightClickItemView> _itemViewList = new List<RightClickItemView>();
        
        private void ClearItems()
        {
            foreach (var item in _itemViewList)
            {
                // Destroy takes effect later in the frame, but the list is cleared right away, so
                // later lookups no longer find these views.
                Destroy(item.gameObject);
            }
            _itemViewList.Clear();
        }

        private void InitializeItems()
        {
            ClearItems();

            // Reads the bound OptionListVM without a null check; this path is reached only through
            // the event of a bound list.
            var vm = GetViewModel<OptionListVM>();
            foreach (var item in vm.Options)
            {
                var itemView = Instantiate(_menuItemSample, _menuItemContainer);
                itemView.Bind(item);
                itemView.gameObject.SetActive(true);
                _itemViewList.Add(itemView);
            }
        }
        
        private void AddItem(OptionRowVM vm)
        {
            var itemView = Instantiate(_menuItemSample, _menuItemContainer);
            itemView.Bind(vm);
            itemView.gameObject.SetActive(true);
            _itemViewList.Add(itemView);
        }
        
        private void RemoveItem(OptionRowVM vm)
        {
            // Takes the first clone bound to vm; an option with no clone is ignored.
            var itemView = _itemViewList.Find(view => { return view.HasViewModel(vm); });
            if (itemView == null) return;
            
            _itemViewList.Remove(itemView);
            Destroy(itemView.gameObject);
        }
        
        private void OnCollectionChanged(object sender, Talmero.Core.CollectionChangedEventArgs<OptionRowVM> args)
        {
            switch (args.Action)
            {
                case Talmero.Core.CollectionChangeType.Add:
                    foreach (OptionRowVM item in args.NewItems)
                    {
                        AddItem(item);
                    }
                    break;
                case Talmero.Core.CollectionChangeType.Remove:
                    foreach (OptionRowVM item in args.OldItems)
                    {
                        RemoveItem(item);
                    }
                    break;
                case Talmero.Core.CollectionChangeType.Reset:
                    InitializeItems();
                    break;
                case Talmero.Core.CollectionChangeType.Clear:
                    ClearItems();
                    break;
                default:
                    // Any other action is only logged, and the menu stays unchanged.
                    Talmero.Core.TalmeroDebug.LogError($"Not Support CollectionChangeType: {args.Action}");
                    break;
            }
        }

        #endregion

        #region MVVM handling

        /// <summary>
        /// Binding creates no clones; items appear only when the event reports Add or Reset.
        /// </summary>
        protected override bool BindImpl(IViewModel viewModel)
        {
            var vm = viewModel as OptionListVM;
            if (vm != null)
            {
                // One event carries every change, Reset included; the handler tells them apart by
                // args.Action.
                vm.OptionsChanged += OnCollectionChanged;
                return true;
            }

            return false;
        }

        protected override void UnbindImpl(IViewModel viewModel)
        {
            var vm = viewModel as OptionListVM;
            if (vm != null)
            {
                // Existing clones stay in place after unbinding; only the subscription is dropped.
                vm.OptionsChanged -= OnCollectionChanged;
            }
        }

        #endregion
    }
}
