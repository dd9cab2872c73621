/*
 * Connects a panel of one text and eight numeric up-down inputs to a MovementSettingsViewModel.
 * BindImpl attaches each control to one member of that view model and returns false for any other
 * type, and UnbindImpl detaches the same pairs, so both methods must list the same controls with
 * the same members.
 */
using Talmero.Core;

using UnityEngine;

namespace Talmero.App.View
{
    /// <summary>
    /// Panel of movement inputs for one tooth; each field is bound to the matching input of the
    /// tooth-movement edit view model.
    /// </summary>
    public class TeethEditView : TalmeroView
    {
        // 정보
        [SerializeField]
        private TalmeroText _toothNumber;

        // 간격 입력
        [SerializeField]
        private TalmeroNumericUpDownView _moveIntervalInput;
        [SerializeField]
        private TalmeroNumericUpDownView _degreeIntervalInput;

        // 이동량 입력
        [SerializeField]
        private TalmeroNumericUpDownView _mdInput;       // mesial/distal
        [SerializeField]
        private TalmeroNumericUpDownView _rotInput;
        [SerializeField]
        private TalmeroNumericUpDownView _blInput;       // buccal/lingual
        [SerializeField]
        private TalmeroNumericUpDownView _torInput;
        [SerializeField]
        private TalmeroNumericUpDownView _intextInput;   // int/ext
        [SerializeField]
        private TalmeroNumericUpDownView _tipInput;


        protected override bool BindImpl(IViewModel viewModel)
        {
            if (viewModel is MovementSettingsViewModel vm)
            {
                _toothNumber.Bind(vm.DescriptionText);
                // The two interval inputs take the Scale and Ratio numerics of the view model, not
                // any translation or rotation value.
                _moveIntervalInput.Bind(vm.ScaleNumeric);
                _degreeIntervalInput.Bind(vm.RatioNumeric);
                // Each axis pairs one translation with one rotation: X feeds the md and rot
                // inputs, Y the bl and tor inputs, Z the intext and tip inputs.
                _mdInput.Bind(vm.TranslationXNumeric);
                _rotInput.Bind(vm.RotationXNumeric);
                _blInput.Bind(vm.TranslationYNumeric);
                _torInput.Bind(vm.RotationYNumeric);
                _intextInput.Bind(vm.TranslationZNumeric);
                _tipInput.Bind(vm.RotationZNumeric);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unbinding is skipped for any other view-model type, mirroring BindImpl.
        /// </summary>
        protected override void UnbindImpl(IViewModel viewModel)
        {
            if (viewModel is MovementSettingsViewModel vm)
            {
                // Each line releases exactly the pair bound in BindImpl, so a control added to or
                // removed from the panel must be changed in both lists.
                _toothNumber.Unbind(vm.DescriptionText);
                _moveIntervalInput.Unbind(vm.ScaleNumeric);
                _degreeIntervalInput.Unbind(vm.RatioNumeric);
                _mdInput.Unbind(vm.TranslationXNumeric);
                _rotInput.Unbind(vm.RotationXNumeric);
                _blInput.Unbind(vm.TranslationYNumeric);
                _torInput.Unbind(vm.RotationYNumeric);
                _intextInput.Unbind(vm.TranslationZNumeric);
                _tipInput.Unbind(vm.RotationZNumeric);
            }
        }
    }
}
