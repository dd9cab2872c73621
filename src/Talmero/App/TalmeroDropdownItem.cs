/*
 * One selectable row of a TalmeroDropdown: a toggle button bound to the item's selected model,
 * plus an optional label. Binding the item model also sets that model's click command function to
 * Clicked, which asks the dropdown's select function for a command for this item. Unbinding
 * reverses both steps. The parent model is accepted but needs no extra binding.
 */
using TMPro;
using UnityEngine;

namespace Talmero.App
{
    public class TalmeroDropdownItem : TalmeroDropdownItemBase<TalmeroDropdownVM, TalmeroDropdownItemVM>
    {
        [SerializeField] TalmeroToggleButton _selectBtn;
        [SerializeField] private TalmeroToggleText _labelText;
        internal TalmeroToggleText LabelText => _labelText;

        protected override void BindItem()
        {
            _selectBtn.Bind(_vm.selected);
            _vm.selected.clickCommandFunc = Clicked;
            if (_vm.textVM != null)
            {
                _labelText.Bind(_vm.textVM);
            }
        }

        /// <summary>
        /// Returns null when no select function has been set, so a click then produces no command.
        /// </summary>
        ICommand Clicked()
        {
            if (_selectCommandFunc == null)
            {
                return null;
            }
            return _selectCommandFunc(_vm);
        }

        protected override void BindParent()
        {
        }

        protected override void UnbindItem()
        {
            _selectBtn.Unbind(_vm.selected);
            // Cleared so the detached model no longer calls back into this view.
            _vm.selected.clickCommandFunc = null;
            if (_vm.textVM != null)
            {
                _labelText.Unbind(_vm.textVM);
            }
        }

        protected override void UnbindParent()
        {
        }
    }
}
