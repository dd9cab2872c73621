/*
 * Concrete dropdown for the TalmeroDropdownVM item types, adding only an optional label bound to
 * the view model's title text.
 */
using TMPro;
using UnityEngine;

namespace Talmero.App
{
    public class TalmeroDropdown : TalmeroDropdownBase<TalmeroDropdownVM, TalmeroDropdownItemVM, TalmeroDropdownItem>
    {
        [SerializeField] private TalmeroToggleText _labelText;


        protected override void InitializeComponentImpl()
        {
            base.InitializeComponentImpl();
        }

        protected override void InitializeViewImpl()
        {
            base.InitializeViewImpl();
        }

        /// <summary>
        /// BindDropdown runs after the base class has stored _vm, so the title text model is
        /// available here.
        /// </summary>
        protected override void BindDropdown()
        {
            if (_labelText != null)
            {
                _labelText.Bind(_vm.titleTextVM);
            }
        }


        /// <summary>
        /// Called before the base class clears _vm, so the same title text model that was bound is
        /// unbound.
        /// </summary>
        protected override void UnbindDropdown()
        {
            if (_labelText != null)
            {
                _labelText.Unbind(_vm.titleTextVM);
            }
        }
    }
}
