using UnityEngine;

namespace Talmero.App.View
{
    /// <summary>
    /// One row of the movement table: selection state, tooth number and the six movement values of
    /// one tooth.
    /// </summary>
    public class ToothMovementView : TalmeroView
    {

        [SerializeField]
        private TalmeroToggleUI _select;

        [SerializeField]
        private TalmeroText _toothNum;

        [SerializeField]
        private TalmeroText _mdValue;
        [SerializeField]
        private TalmeroText _blValue;
        [SerializeField]
        private TalmeroText _intExtValue;

        [SerializeField]
        private TalmeroText _rotationValue;
        [SerializeField]
        private TalmeroText _torqueValue;
        [SerializeField]
        private TalmeroText _tipValue;

        protected override bool BindImpl(IViewModel viewModel)
        {
            if(viewModel is ToothMovementViewModel vm)
            {
                _select.Bind(vm.ToothSelect);
                _toothNum.Bind(vm.ToothNum);
                _torqueValue.Bind(vm.TorqueValue);
                _tipValue.Bind(vm.TipValue);
                _rotationValue.Bind(vm.RotationValue);
                _blValue.Bind(vm.BlValue);
                _mdValue.Bind(vm.MdValue);
                _intExtValue.Bind(vm.IntExtValue);

                return true;
            }

            return false;
        }

        protected override void UnbindImpl(IViewModel viewModel)
        {
            if (viewModel is ToothMovementViewModel vm)
            {
                _select.Unbind(vm.ToothSelect);
                _toothNum.Unbind(vm.ToothNum);
                _torqueValue.Unbind(vm.TorqueValue);
                _tipValue.Unbind(vm.TipValue);
                _rotationValue.Unbind(vm.RotationValue);
                _blValue.Unbind(vm.BlValue);
                _mdValue.Unbind(vm.MdValue);
                _intExtValue.Unbind(vm.IntExtValue);
            }
        }
    }
}
