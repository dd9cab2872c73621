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
            if (viewModel is ToothMovementEditViewModel vm)
            {
                _toothNumber.Bind(vm.ToothInfo);
                _moveIntervalInput.Bind(vm.MoveIntervalInput);
                _degreeIntervalInput.Bind(vm.DegreeIntervalInput);
                _mdInput.Bind(vm.MdInput);
                _rotInput.Bind(vm.RotInput);
                _blInput.Bind(vm.BlInput);
                _torInput.Bind(vm.TorInput);
                _intextInput.Bind(vm.IntExtInput);
                _tipInput.Bind(vm.TipInput);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unbinding is skipped for any other view-model type, mirroring BindImpl.
        /// </summary>
        protected override void UnbindImpl(IViewModel viewModel)
        {
            if (viewModel is ToothMovementEditViewModel vm)
            {
                _toothNumber.Unbind(vm.ToothInfo);
                _moveIntervalInput.Unbind(vm.MoveIntervalInput);
                _degreeIntervalInput.Unbind(vm.DegreeIntervalInput);
                _mdInput.Unbind(vm.MdInput);
                _rotInput.Unbind(vm.RotInput);
                _blInput.Unbind(vm.BlInput);
                _torInput.Unbind(vm.TorInput);
                _intextInput.Unbind(vm.IntExtInput);
                _tipInput.Unbind(vm.TipInput);
            }
        }
    }
}
