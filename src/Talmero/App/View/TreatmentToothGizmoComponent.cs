/*
 * Drives one tooth-gizmo handle from a bound ToothGizmoViewModel. BindImpl stores the model,
 * InitializeViewImpl applies the active state and material once, and OnPropertyChangedImpl
 * reapplies them when a matching property name arrives. UnbindImpl clears the reference only if it
 * is the same model.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Talmero.App.View
{
    /// <summary>
    /// One handle of the tooth gizmo; like the attachment handle but without position tracking.
    /// </summary>
    public class TreatmentToothGizmoComponent : TalmeroView
    {
        [SerializeField]
        List<MeshRenderer> _visibleRenderers;
        [SerializeField]
        Material _normal;
        [SerializeField]
        Material _hover;
        [SerializeField]
        Material _selected;

        /// <summary>
        /// Null until BindImpl accepts a ToothGizmoViewModel and again after UnbindImpl; the update
        /// methods do nothing while it is null.
        /// </summary>
        ToothGizmoViewModel vm;

        void UpdateMeshRenderers()
        {
            if (vm == null) return;
            // Every listed renderer gets the same material, so an empty list leaves the handle's
            // look unchanged.
            foreach (var renderer in _visibleRenderers)
            {
                // A state outside the three cases keeps the current material.
                switch (vm.MeshSelect)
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
            // Shown only when Visible is true and the view model's visible condition also holds.
            gameObject.SetActive(vm.Visible && vm.IsEnabled);
        }

        protected override bool BindImpl(IViewModel viewModel)
        {
            // Any other view model type returns false and leaves the current vm unchanged.
            if (viewModel is ToothGizmoViewModel vm)
            {
                this.vm = vm;
                return true;
            }
            return false;
        }
        protected override void InitializeViewImpl()
        {
            UpdateActiveState();
            UpdateMeshRenderers();
        }
        protected override void OnPropertyChangedImpl(IViewModel vm, string name)
        {
            // This also drops every notification after unbind, since vm is then null.
            if (this.vm != vm)
            {
                return;
            }
            // The name is compared with a string from the string table; a match refreshes the
            // materials.
            if (name == StringTables.StringTable.GetString334())
            {
                UpdateMeshRenderers();
            }
            else if (name == nameof(ToothGizmoViewModel.Visible))
            {
                UpdateActiveState();
            }
            else if (name == StringTables.StringTable.GetString343())
            {
                // This table name also recomputes the active state, because that state depends on
                // more than Visible alone.
                UpdateActiveState();
            }
        }
        protected override void UnbindImpl(IViewModel viewModel)
        {
            if (this.vm == viewModel)
            {
                this.vm = null;
            }
        }
    }
}
