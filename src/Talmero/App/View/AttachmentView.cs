/*
 * Drives an attachment editor from an AttachmentListViewModel: a camera-fed preview image, one
 * prebuilt toggle item per attachment type, four numeric inputs and three buttons. Item views are
 * collected from the container's children, in the editor and again at component initialization.
 * Each incoming AttachmentViewModel goes to the item whose AttachType matches. Collection events
 * from the view model add bindings, unbind all items, or rebuild them. Enabling or disabling the
 * view turns the preview camera on or off and points it at the preview image.
 */
#region

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace Talmero.App.View
{
    public class AttachmentView : TalmeroView
    {
        [SerializeField] private RawImage _previewImage;
        
        [SerializeField] private Transform _attachmentItemContainer;
        /// <summary>
        /// Filled from the container's children, inactive ones included. AddAttachItem searches it
        /// by AttachType, so only the first view of each type is ever bound.
        /// </summary>
        [SerializeField] private List<AttachmentItemView> _attachList = new List<AttachmentItemView>();
        
        [SerializeField] private TalmeroNumericUpDownView _widthInput;
        [SerializeField] private TalmeroNumericUpDownView _heightInput;
        [SerializeField] private TalmeroNumericUpDownView _depthInput;
        [SerializeField] private TalmeroNumericUpDownView _shiftInput;
        [SerializeField] private TalmeroButton _undoButton;
        [SerializeField] private TalmeroButton _redoButton;
        [SerializeField] private TalmeroButton _deleteButton;
        
        private AttachmentListViewModel _attachmentViewModel;

        /// <summary>
        /// The camera AttachController renders the attachment preview with.
        /// </summary>
        private const int AttachViewCamera = 6;

        protected override void OnValidate()
        {
            base.OnValidate();
            
            // Only in edit mode; at play time InitializeComponentImpl rebuilds the list instead.
            if (Application.isPlaying) { return; }

            UpdateAttachItemViewList_EditorOnly();
        }

        private void UpdateAttachItemViewList_EditorOnly()
        {
            // Cleared first so that, with no container, the list ends up empty rather than holding
            // stale entries, and every later AddAttachItem logs an error.
            _attachList.Clear();
            if (_attachmentItemContainer == null) return;
            _attachmentItemContainer.GetComponentsInChildren(true, _attachList);
        }
        #region MVVM Handling

        protected override void InitializeComponentImpl()
        {
            // Runs at play time too, so the list matches the live hierarchy before any bind.
            UpdateAttachItemViewList_EditorOnly();
        }
        
        protected override bool BindImpl(IViewModel viewModel)
        {
            if (viewModel is AttachmentListViewModel vm)
            {
                // Kept so UnbindImpl can detach the same instance and the Reset path can read
                // AttachmentItems from it.
                _attachmentViewModel = vm;
                // AttachmentsChanged carries the Reset too, so there is no separate reset event to
                // subscribe.
                _attachmentViewModel.AttachmentsChanged += OnAttachItemsChanged;
                
                _widthInput.Bind(vm.FirstRangeNumeric);
                _heightInput.Bind(vm.SecondRangeNumeric);
                _depthInput.Bind(vm.ThirdRangeNumeric);
                _shiftInput.Bind(vm.OffsetNumeric);
                
                _undoButton.Bind(vm.UndoButton);
                _redoButton.Bind(vm.RedoButton);
                // The delete button is driven by the view model's ApplyButton.
                _deleteButton.Bind(vm.ApplyButton);
                return true;
            }

            return false;
        }

        protected override void InitializeViewImpl()
        {
            // Unbinds every item, then binds one per current attachment, so the items show the
            // view model's state before any change event. It needs BindImpl to have stored
            // _attachmentViewModel first.
            InitializeAttachItems();
        }

        protected override void OnEnableImpl()
        {
            // Looks up camera number AttachViewCamera each time. If the manager returns none, no
            // preview is shown and nothing else changes.
            var previewCamera = Talmero.Core.SingletonBase<TalmeroUnityCameraManager>.Instance.GetCamera(AttachViewCamera);
            if (previewCamera == null) return;
            
            previewCamera.Controller.SetUITarget(_previewImage.GetComponent<RectTransform>());
            previewCamera.Activated = true;
        }
        
        protected override void OnDisableImpl()
        {
            var previewCamera = Talmero.Core.SingletonBase<TalmeroUnityCameraManager>.Instance.GetCamera(AttachViewCamera);
            if (previewCamera == null) return;
            
            // Mirrors OnEnableImpl, so the camera stops rendering into the image while the view is
            // hidden.
            previewCamera.Controller.SetUITarget(null);
            previewCamera.Activated = false;
        }

        protected override void UnbindImpl(IViewModel viewModel)
        {
            // Only the view model stored by BindImpl is released; any other argument is ignored.
            if (viewModel == _attachmentViewModel)
            {
                _attachmentViewModel.AttachmentsChanged -= OnAttachItemsChanged;
                
                _widthInput.Unbind(_attachmentViewModel.FirstRangeNumeric);
                _heightInput.Unbind(_attachmentViewModel.SecondRangeNumeric);
                _depthInput.Unbind(_attachmentViewModel.ThirdRangeNumeric);
                _shiftInput.Unbind(_attachmentViewModel.OffsetNumeric);
                
                _undoButton.Unbind(_attachmentViewModel.UndoButton);
                _redoButton.Unbind(_attachmentViewModel.RedoButton);
                _deleteButton.Unbind(_attachmentViewModel.ApplyButton);

                // Cleared so a later Reset or initialization can't act on a released view model.
                _attachmentViewModel = null;
            }
        }
        
        private void OnAttachItemsChanged(object sender, Talmero.Core.CollectionChangedEventArgs<AttachmentViewModel> args)
        {
            switch (args.Action)
            {
                case Talmero.Core.CollectionChangeType.Add:
                    // Each new item binds to the matching prebuilt view; nothing is created.
                    foreach (AttachmentViewModel item in args.NewItems)
                    {
                        AddAttachItem(item);
                    }
                    break;
                
                // Clear only unbinds the item views. They stay in the scene for later binds.
                case Talmero.Core.CollectionChangeType.Clear:
                    ResetAllAttachItemViews();
                    break;
                
                case Talmero.Core.CollectionChangeType.Reset:
                    InitializeAttachItems();
                    break;
            }
        }
        #endregion
        
        private void InitializeAttachItems(IReadOnlyList<AttachmentViewModel> models)
        {
            foreach (var item in models)
            {
                AddAttachItem(item);
            }
        }

        private void AddAttachItem(AttachmentViewModel model)
        {
            // Find returns the first view with the same AttachType, or null when there is none.
            var itemView = _attachList.Find(view => view.AttachType == model.AttachType);
            if (itemView != null)
            {
                itemView.Bind(model);
                return;
            }
            
            Talmero.Core.TalmeroDebug.LogError($"There is no AttachitemView. {model.AttachType}");
        }

        private void ResetAllAttachItemViews()
        {
            foreach (var itemView in _attachList)
            {
                // Leaves the item views in the scene so they can be bound again.
                itemView.UnbindAll();
            }
        }

        private void InitializeAttachItems()
        {
            ResetAllAttachItemViews();
            // Reads _attachmentViewModel without a null check, so this must only run while a view
            // model is bound.
            InitializeAttachItems(_attachmentViewModel.AttachmentItems);
        }
    }
}
