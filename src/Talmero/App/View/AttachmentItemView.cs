/*
 * Binds one attachment item's toggle to an AttachmentViewModel, but only when the view model's
 * AttachType equals the type serialized on this view. On a mismatch it logs an error and the bind
 * fails. Unbinding releases the same toggle.
 */
#region

using UnityEngine;

#endregion

namespace Talmero.App.View
{
    public class AttachmentItemView : TalmeroView
    {
        [SerializeField] private TalmeroToggleButton _itemTog;
        [SerializeField] private TalmeroImage _iconImage;
        [SerializeField] private AttachType _attachType;

        public AttachType AttachType => _attachType;
        protected override bool BindImpl(IViewModel viewModel)
        {
            var vm = viewModel as AttachmentViewModel;
            if (vm != null)
            {
                // AttachmentView picks an item view by this same AttachType, so refusing a
                // mismatch keeps each toggle tied to its own attachment.
                if (vm.AttachType != _attachType)
                {
                    Talmero.Core.TalmeroDebug.LogError($"AttachType of View({_attachType}) is different with ViewModel({vm.AttachType})");
                    return false;
                }
                
                _itemTog.Bind(vm.SelectToggle);
                return true;
            }

            return false;
        }

        protected override void UnbindImpl(IViewModel viewModel)
        {
            var vm = viewModel as AttachmentViewModel;
            if (vm != null)
            {
                _itemTog.Unbind(vm.SelectToggle);
            }
        }
    }
}
