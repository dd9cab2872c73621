using Talmero.Core;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Talmero.App.View
{
    /// <summary>
    /// Root of the attachment gizmo; follows the view model's local matrix and forwards child view
    /// models to each handle and the gauge.
    /// </summary>
    public class TreatmentAttachGizmoView : TalmeroView
    {
        [SerializeField]
        TalmeroToggleUI _gizmoGuage;
        [SerializeField]
        Image _guageImage1;
        [SerializeField]
        Image _guageImage2;
        [SerializeField]
        TreatmentAttachGizmoComponent _rotX;
        [SerializeField]
        TreatmentAttachGizmoComponent _rotY;
        [SerializeField]
        TreatmentAttachGizmoComponent _rotZ;
        [SerializeField]
        TreatmentAttachGizmoComponent _transX;
        [SerializeField]
        TreatmentAttachGizmoComponent _transY;
        [SerializeField]
        TreatmentAttachGizmoComponent _transZ;
        [SerializeField]
        TreatmentAttachGizmoComponent _scaleX_Left;
        [SerializeField]
        TreatmentAttachGizmoComponent _scaleX_Right;
        [SerializeField]
        TreatmentAttachGizmoComponent _scaleY_Top;
        [SerializeField]
        TreatmentAttachGizmoComponent _scaleY_Bottom;
        [SerializeField]
        TreatmentAttachGizmoComponent _scaleZ_Front;
        [SerializeField]
        TreatmentAttachGizmoComponent _scaleZ_Back;


        TreatmentAttachGizmoViewModel vm;

        void UpdateTransform()
        {
            if (vm == null) return;

            // Only translation and rotation are taken from the matrix; any scale in it is ignored
            // here.
            var m = vm.UnityLocalMatrix;
            var pos = m.ExtractPosition();
            var rot = m.ExtractRotation();
            // The true flag is passed to both conversions so position and rotation go through the
            // same handedness mapping.
            this.transform.localPosition = MathExtension.Convert(pos, true);
            this.transform.localRotation = MathExtension.Convert(rot, true);
        }

        void Update()
        {
            // Called every frame while bound, so the measured scale is refreshed even without
            // property notifications.
            vm?.UpdateMesuredScale();
        }

        protected override bool BindImpl(IViewModel viewModel)
        {
            if (viewModel is TreatmentAttachGizmoViewModel vm)
            {
                this.vm = vm;

                // Each child is bound to the matching child view model; the same pairs must be
                // unbound in UnbindImpl or children keep stale references.
                this._gizmoGuage.Bind(vm.OnTick);
                this._transX.Bind(vm.OnTransX);
                this._transY.Bind(vm.OnTransY);
                this._transZ.Bind(vm.OnTransZ);
                this._scaleX_Left.Bind(vm.OnScaleX_Left);
                this._scaleX_Right.Bind(vm.OnScaleX_Right);
                this._scaleY_Top.Bind(vm.OnScaleY_Top);
                this._scaleY_Bottom.Bind(vm.OnScaleY_Bottom);
                this._scaleZ_Front.Bind(vm.OnScaleZ_Front);
                this._scaleZ_Back.Bind(vm.OnScaleZ_Back);
                this._rotX.Bind(vm.OnRotX);
                this._rotY.Bind(vm.OnRotY);
                this._rotZ.Bind(vm.OnRotZ);
                return true;
            }
            return false;
        }
        protected override void UnbindImpl(IViewModel viewModel)
        {
            if (this.vm == viewModel)
            {
                // Children are unbound with the same view models they were bound with, before the
                // reference is cleared.
                this._gizmoGuage.Unbind(vm.OnTick);

                this._transX.Unbind(vm.OnTransX);
                this._transY.Unbind(vm.OnTransY);
                this._transZ.Unbind(vm.OnTransZ);
                this._scaleX_Left.Unbind(vm.OnScaleX_Left);
                this._scaleX_Right.Unbind(vm.OnScaleX_Right);
                this._scaleY_Top.Unbind(vm.OnScaleY_Top);
                this._scaleY_Bottom.Unbind(vm.OnScaleY_Bottom);
                this._scaleZ_Front.Unbind(vm.OnScaleZ_Front);
                this._scaleZ_Back.Unbind(vm.OnScaleZ_Back);
                this._rotX.Unbind(vm.OnRotX);
                this._rotY.Unbind(vm.OnRotY);
                this._rotZ.Unbind(vm.OnRotZ);

                this.vm = null;
            }
        }

        protected override void InitializeViewImpl()
        {

            // Assumes a view model is already bound; vm is dereferenced without a null check.
            gameObject.SetActive(vm.Visible);
            UpdateTransform();
        }

        protected override void OnPropertyChangedImpl(IViewModel vm, string name)
        {
            if (this.vm != vm)
            {
                return;
            }
            if (name == nameof(TreatmentAttachGizmoViewModel.Visible))
            {
                // Hiding the root also hides all handles, whatever their own Visible values.
                gameObject.SetActive(this.vm.Visible);
            }
            else if (name == nameof(TreatmentAttachGizmoViewModel.UnityLocalMatrix))
            {
                UpdateTransform();
            }
        }
    }
}
