/*
 * Drives one gizmo handle from an AttachGizmoViewModel. It swaps the material on every listed
 * renderer to match the model's selection state, shows or hides its game object by Visible, and
 * offsets its local position from where it started. Binding stores the model, and component
 * initialization records the starting local position. View initialization applies visibility and
 * materials, and each property notice from the bound model runs only the matching update. Once
 * unbound, every update returns without doing anything.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Talmero.App.View
{
    public class TreatmentAttachGizmoComponent : TalmeroView
    {
        [SerializeField]
        List<MeshRenderer> _visibleRenderers;
        [SerializeField]
        Material _normal;
        [SerializeField]
        Material _hover;
        [SerializeField]
        Material _selected;
        
        AttachGizmoViewModel vm;
        /// <summary>
        /// This is the local position captured in InitializeComponentImpl, and the model's Position
        /// is added to it rather than replacing it. For example, a start of (0,1,0) and a Position
        /// of (0.5,0,0) place the handle at (0.5,1,0).
        /// </summary>
        Vector3 originalPosition;
        
        void UpdateMeshRenderers()
        {
            if (vm == null) return;
            foreach (var renderer in _visibleRenderers)
            {
                // Any state other than these three leaves the renderer's current material
                // unchanged.
                switch (vm.SelectedMeshState)
                {
                    case MeshSelectState.Normal:
                        renderer.material = _normal;
                        break;
                    case MeshSelectState.Hover:
                        renderer.material = _hover;
                        break;
                    case MeshSelectState.Selected:
                        renderer.material = _selected;
                        break;
                }
            }
        }
        void UpdateActiveState()
        {
            if (vm == null) return;
            gameObject.SetActive(vm.Visible);
        }
        void UpdatePosition()
        {
            if (vm == null) return;
            var p = vm.Position;
            // Each component of the model's position is cast to float before it is added.
            transform.localPosition = originalPosition + new Vector3((float)p.x, (float)p.y, (float)p.z);
        }
        
        protected override bool BindImpl(IViewModel viewModel)
        {
            // A model of any other type is rejected by returning false, and any model stored
            // earlier stays in place.
            if (viewModel is AttachGizmoViewModel vm)
            {
                this.vm = vm;
                return true;
            }
            return false;
        }
        protected override void InitializeComponentImpl()
        {
            originalPosition = this.transform.localPosition;
        }
        protected override void InitializeViewImpl()
        {
            UpdateActiveState();
            UpdateMeshRenderers();
        }
        protected override void OnPropertyChangedImpl(IViewModel vm, string name)
        {
            // Notices raised by a model other than the bound one are ignored.
            if (this.vm != vm)
            {
                return;
            }
            // AttachGizmoViewModel raises its two values under their field names, which are
            // private, so they are compared as strings.
            if (name == "transform_state")
            {
                UpdateMeshRenderers();
            }
            else if (name == nameof(AttachGizmoViewModel.Visible))
            {
                UpdateActiveState();
            }
            else if (name == "transform_Pos")
            {
                UpdatePosition();
            }
        }
        protected override void UnbindImpl(IViewModel viewModel)
        {
            // Unbinding a model that is not the bound one leaves the current binding untouched.
            if (this.vm == viewModel)
            {
                this.vm = null;
            }
        }
    }
}
