/*
 * List item view that binds a TalmeroScrollItemVM's text and toggle to its child views and
 * forwards toggle clicks to the item's ClickedCmd. It also accepts a TalmeroScrollVM, which it
 * only stores as a parent reference. Subclasses add their own binding through BindChildImpl and
 * UnbindChildImpl.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Talmero.App
{
    public class TalmeroScrollItemView : TalmeroView
    {
        [SerializeField] protected TalmeroText _text;
        [SerializeField] protected TalmeroToggleButton _toggle;

        protected TalmeroScrollVM _vmParent;
        protected TalmeroScrollItemVM _vm;

        protected override void InitializeComponentImpl()
        {
            if (_toggle != null)
            {
                // Subscribed once. The handler reads _vm at click time, so it follows whichever
                // item the view is currently bound to. It does nothing while unbound or when the
                // command is null. The command runs without being awaited.
                _toggle.onBtnClicked += (btn) =>
                {
                    if (_vm == null) return;
                    var cmd = _vm.ClickedCmd;
                    if (cmd == null) return;
                    CommandInvoker.InvokeCommand(cmd).Forget();
                };
            }
        }

        protected override bool BindImpl(IViewModel viewModel)
        {
            if (viewModel is TalmeroScrollItemVM vmChild)
            {
                // A subclass can reject the item here before any field or child view is touched.
                if (!BindChildImpl(vmChild)) return false;

                _vm = vmChild;

                if (_text != null)
                {
                    _text.Bind(vmChild.text);
                }
                
                if(_toggle != null)
                {
                    _toggle.Bind(vmChild.toggle);
                }
                
                return true;
            }

            if (viewModel is TalmeroScrollVM vmParent)
            {
                _vmParent = vmParent;
                return true;
            }

            return false;
        }
        
        protected virtual bool BindChildImpl(TalmeroScrollItemVM viewModel)
        {
            return true;
        }

        protected override void UnbindImpl(IViewModel viewModel)
        {
            if (_vm == viewModel)
            {
                // The hook runs while _vm and its child bindings are still in place.
                UnbindChildImpl(_vm);

                if (_text != null)
                {
                    _text.Unbind(_vm.text);
                }
                
                if(_toggle != null)
                {
                    _toggle.Unbind(_vm.toggle);
                }
                
                _vm = null;
            }

            // Both checks run, so a view model that matches neither is ignored.
            if (_vmParent == viewModel)
            {
                _vmParent = null;
            }
        }

        protected virtual void UnbindChildImpl(TalmeroScrollItemVM viewModel)
        { }
    }
}
