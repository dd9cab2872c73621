/*
 * Binds one menu row's toggle button and toggle label to an OptionRowVM's Toggle and Label, and
 * detaches both again on unbind.
 */
#region

using UnityEngine;

#endregion

namespace Talmero.App.View
{
    /// <summary>
    /// One row of the right-click menu: a toggle and its label, bound to one item view model.
    /// </summary>
    public class RightClickItemView : TalmeroView
    {
        [SerializeField] private TalmeroToggleButton _itemTog;
        [SerializeField] private TalmeroToggleText _itemTogTxt;
        [SerializeField] private GameObject _line;

        #region MVVM handling

        protected override bool BindImpl(IViewModel viewModel)
        {
            var vm = viewModel as OptionRowVM;
            if (vm != null)
            {
                _itemTog.Bind(vm.Toggle);
                _itemTogTxt.Bind(vm.Label);
                return true;
            }

            return false;
        }

        protected override void UnbindImpl(IViewModel viewModel)
        {
            // A view model of another type is ignored, just as BindImpl refuses it.
            var vm = viewModel as OptionRowVM;
            if (vm != null)
            {
                _itemTog.Unbind(vm.Toggle);
                _itemTogTxt.Unbind(vm.Label);
            }
        }

        #endregion
    }
}
