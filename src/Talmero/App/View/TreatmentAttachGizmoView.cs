/*
 * Presents the full attach gizmo for an AttachGizmo model. Binding stores the model and binds the
 * toggle gauge and twelve handle components (three translate, six scale, three rotate) to the
 * model's matching handle view models. Unbinding releases the same pairs. The view places itself
 * from the model's GizmoTransform matrix, and it shows or hides itself on Visible. Every frame
 * while bound, it asks the model to update its measured scale.
 */
using Talmero.Core;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Talmero.App.View
{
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


        /// <summary>
        /// Null while unbound, so UpdateTransform and the per-frame update skip their work.
        /// InitializeViewImpl reads this field without a check, so the view must be bound before it
        /// is initialized.
        /// </summary>
        AttachGizmo vm;

        void UpdateTransform()
        {
            if (vm == null) return;

            var m = vm.GizmoTransform;
            // Only position and rotation are taken from the matrix, so any scale it carries is not
            // applied to this transform. Both are passed through MathExtension.Convert with the
            // flag set to true.
            var pos = m.ExtractPosition();
            var rot = m.ExtractRotation();
            this.transform.localPosition = MathExtension.Convert(pos, true);
            this.transform.localRotation = MathExtension.Convert(rot, true);
        }

        void Update()
        {
            // This runs once per frame, and the null-conditional call makes it do nothing while no
            // model is bound.
            vm?.UpdateMesuredScale();
        }

        protected override bool BindImpl(IViewModel viewModel)
        {
            if (viewModel is AttachGizmo vm)
            {
                this.vm = vm;

                // Each child receives its own handle model, and each child then filters property
                // notices against that handle alone, not against the parent model.
                this._gizmoGuage.Bind(vm.ToggleViewModel);
                this._transX.Bind(vm.TrsXHandle);
                this._transY.Bind(vm.TrsYHandle);
                this._transZ.Bind(vm.TrsZHandle);
                this._scaleX_Left.Bind(vm.SclXLeftHandle);
                this._scaleX_Right.Bind(vm.SclXRightHandle);
                this._scaleY_Top.Bind(vm.SclYTopHandle);
                this._scaleY_Bottom.Bind(vm.SclYBottomHandle);
                this._scaleZ_Front.Bind(vm.SclZFrontHandle);
                this._scaleZ_Back.Bind(vm.SclZBackHandle);
                this._rotX.Bind(vm.RotXHandle);
                this._rotY.Bind(vm.RotYHandle);
                this._rotZ.Bind(vm.RotZHandle);
                return true;
            }
            return false;
        }
        protected override void UnbindImpl(IViewModel viewModel)
        {
            // Each child clears its binding only when it is handed the model it holds, so the same
            // handle properties used in BindImpl are passed back here.
            if (this.vm == viewModel)
            {
                this._gizmoGuage.Unbind(vm.ToggleViewModel);

                this._transX.Unbind(vm.TrsXHandle);
                this._transY.Unbind(vm.TrsYHandle);
                this._transZ.Unbind(vm.TrsZHandle);
                this._scaleX_Left.Unbind(vm.SclXLeftHandle);
                this._scaleX_Right.Unbind(vm.SclXRightHandle);
                this._scaleY_Top.Unbind(vm.SclYTopHandle);
                this._scaleY_Bottom.Unbind(vm.SclYBottomHandle);
                this._scaleZ_Front.Unbind(vm.SclZFrontHandle);
                this._scaleZ_Back.Unbind(vm.SclZBackHandle);
                this._rotX.Unbind(vm.RotXHandle);
                this._rotY.Unbind(vm.RotYHandle);
                this._rotZ.Unbind(vm.RotZHandle);

                // The field is cleared last because the Unbind calls above read the handles
                // through it.
                this.vm = null;
            }
        }

        protected override void InitializeViewImpl()
        {

            // This sets only visibility and placement. Each handle's materials and visibility are
            // set by that handle's own view initialization.
            gameObject.SetActive(vm.Visible);
            UpdateTransform();
        }

        protected override void OnPropertyChangedImpl(IViewModel vm, string name)
        {
            if (this.vm != vm)
            {
                return;
            }
            // Visible and GizmoTransform are the only notices acted on, and all other property
            // names are ignored.
            if (name == nameof(AttachGizmo.Visible))
            {
                gameObject.SetActive(this.vm.Visible);
            }
            else if (name == nameof(AttachGizmo.GizmoTransform))
            {
                UpdateTransform();
            }
        }
    }
}
