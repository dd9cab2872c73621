/*
 * Shows one tooth's row by binding a selection toggle and seven text fields to a ToothViewModel,
 * and releases the same pairs on unbind; any other view-model type is refused.
 */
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
            if(viewModel is ToothViewModel vm)
            {
                _select.Bind(vm.SelectionToggle);
                _toothNum.Bind(vm.ToothIdText);
                // The value texts are wired by number, not by field order: 1 feeds md, 2 int/ext,
                // 3 bl, 4 torque, 5 rotation and 6 tip.
                _torqueValue.Bind(vm.ValueText4);
                _tipValue.Bind(vm.ValueText6);
                _rotationValue.Bind(vm.ValueText5);
                _blValue.Bind(vm.ValueText3);
                _mdValue.Bind(vm.ValueText1);
                _intExtValue.Bind(vm.ValueText2);

                return true;
            }

            return false;
        }

        protected override void UnbindImpl(IViewModel viewModel)
        {
            if (viewModel is ToothViewModel vm)
            {
                // Unbinding repeats the pairing of BindImpl line for line, so a column rewired
                // there must be rewired here too.
                _select.Unbind(vm.SelectionToggle);
                _toothNum.Unbind(vm.ToothIdText);
                _torqueValue.Unbind(vm.ValueText4);
                _tipValue.Unbind(vm.ValueText6);
                _rotationValue.Unbind(vm.ValueText5);
                _blValue.Unbind(vm.ValueText3);
                _mdValue.Unbind(vm.ValueText1);
                _intExtValue.Unbind(vm.ValueText2);
            }
        }
    }
}
