/*
 * Shows a simulation playback bar with one item per treatment step and arranges the render cameras
 * for the model's screen mode. BindImpl connects the SimulationViewModel's buttons, speed
 * dropdown, loop toggle and texts to widgets, and subscribes to StepsChanged. That event adds,
 * rebuilds or clears step items, and spacing is then recomputed at the end of the frame from the
 * container width. A Visible change toggles the game object. Two other property names re-run
 * SetSimulationViewMode, which places cameras in windows, rewrites the screen and jaw bits of each
 * culling mask and joins or leaves camera group 0. While a step is pressed, Update jumps to the
 * step under the pointer.
 */
namespace Talmero.App.View
{
    using System;
    using System.Collections.Generic;

    using UnityEngine;
    using UnityEngine.UI;
    using Talmero.Core;
    using Talmero.App.Logic;
    using Cysharp.Threading.Tasks;

    public class SimulationView : TalmeroView
    {
        /// <summary>
        /// Set true on pointer down over any step toggle and false on pointer up or unbind; Update
        /// scans the items only while it is true.
        /// </summary>
        public bool isDragging { get; set; }
        /// <summary>
        /// Set by ResizeItemSpacing: true when the items at their minimum width plus spacing are
        /// wider than the container.
        /// </summary>
        public bool isOriginalMode { get; set; }
        /// <summary>
        /// True while this view is the only one shown, so it has the whole width; the group tells
        /// each view the number shown through SetCameraZoomViewMode.
        /// </summary>
        public bool IsMaxView => _cameraZoomViewMode == 1;
        /// <summary>
        /// The view mode the group set through SetCameraZoomViewMode: the number of views shown.
        /// </summary>
        public int ViewMode => _cameraZoomViewMode;
        /// <summary>
        /// True while a plan is being edited, which the plan list marks with ButtonType.Edit.
        /// </summary>
        public bool IsEdit
        {
            // Looks the plan list up on every read; returns false when no plan list view model is
            // registered.
            get
            {
                var planList = ViewModelManager.Instance.GetViewModel<TreatmentPlanListViewModel>();
                return planList != null && planList.ActiveButton == ButtonType.Edit;
            }
        }

        [SerializeField]
        private TalmeroButton _initial;
        [SerializeField]
        private TalmeroButton _backward;
        [SerializeField]
        private TalmeroToggleButton _play;
        [SerializeField]
        private TalmeroButton _forward;
        [SerializeField]
        private TalmeroButton _final;
        [SerializeField]
        private TalmeroDropdown _speedDropdown;
        [SerializeField]
        private TalmeroText _setupName;

        [SerializeField]
        private GameObject _stepContainer;
        [SerializeField]
        private SimulationStepItemView _baseItem;
        [SerializeField]
        private TalmeroToggleUI _barOnOff;
        [SerializeField]
        private float _itemSpacing = 4f;
        [SerializeField]
        private int _itemMinWidth;
        [SerializeField]
        private TalmeroText _afterText;
        [SerializeField]
        private TalmeroToggleUI _before;
        [SerializeField]
        private TalmeroToggleUI _after;
        [SerializeField]
        private TalmeroButton _original;

        [SerializeField]
        private RectTransform _fullWindow;

        [SerializeField]
        private GameObject _halfWindow;
        [SerializeField]
        private RectTransform _halfLeftWindow;
        [SerializeField]
        private RectTransform _halfRightWindow;

        [SerializeField]
        private GameObject _topWindow;
        [SerializeField]
        private GameObject _bottomWindow;
        [SerializeField]
        private RectTransform _topLeftWindow;
        [SerializeField]
        private RectTransform _topFrontWindow;
        [SerializeField]
        private RectTransform _topRightWindow;
        [SerializeField]
        private RectTransform _bottomUpperWindow;
        [SerializeField]
        private RectTransform _bottomLowerWindow;


        private SimulationViewModel _viewModel;
        /// <summary>
        /// Step item views in creation order, one per step added; RemoveAll destroys them and
        /// empties the list.
        /// </summary>
        private List<SimulationStepItemView> _items = new List<SimulationStepItemView>();
        /// <summary>
        /// Zoom mode used for the slide view: 2 picks the two-plan compare zoom, 3 the three-plan
        /// one, anything else the single zoom.
        /// </summary>
        private int _cameraZoomViewMode = 1;
        /// <summary>
        /// Camera shown by the single-compare branch, or -1 when none. HideSlideView turns it off
        /// before each layout change so it does not stay active in the next mode.
        /// </summary>
        private int _slideIndex = -1;

        /// <summary>
        /// Camera indices as the display commands use them (DisplayStateCommandHandler): camera 0
        /// alone in the single view, cameras 0 and 1 in the dual view and cameras 0 to 4 in the
        /// multi view, whose top row is left, front and right and whose bottom row is the upper and
        /// lower jaw. A compared plan shows on the camera of its slot, so 2 to 4 are the others the
        /// compare and multi views leave on.
        /// </summary>
        private const int Left1Camera = 0;
        private const int Right2Camera = 1;
        private const int SlideTopCamera = 2;
        private const int SlideLowerCamera = 3;
        private const int SlideUpperCamera = 4;
        /// <summary>
        /// The Planning names reuse indices 0 to 4. The multi-view branch puts 0 top-left, 1
        /// top-front, 2 top-right, 3 in the bottom upper window and 4 in the bottom lower window.
        /// </summary>
        private const int PlanningTopCamera = 0;
        private const int PlanningFrontCamera = 1;
        private const int PlanningLeftCamera = 2;
        private const int PlanningUpperCamera = 3;
        private const int PlanningLowerCamera = 4;

        /// <summary>
        /// The culling mask without the layers the layouts switch per camera: the six screen layers
        /// (one per viewport slot, TreatmentViewManager) and the upper and lower jaw layers of the
        /// multi view.
        /// </summary>
        private static int GetCullingMask()
        {
            // Relies on the enum values from Screen1 through Lower being consecutive. For example,
            // if they map to Unity layers 8 to 15, mask is 0xFF00 and the complement keeps every
            // other bit when ANDed.
            int mask = 0;
            for (var layer = TalmeroLayer.Screen1; layer <= TalmeroLayer.Lower; layer++)
            {
                mask |= 1 << LayerUtility.GetLayer(layer);
            }
            return ~mask;
        }

        /// <summary>
        /// The screen layer of a viewport slot, 0 to 5.
        /// </summary>
        private static int GetViewModeCullingMask(int viewport)
        {
            // Relies on the screen enum values being consecutive; viewport 2 yields the bit of the
            // layer two past Screen1.
            return 1 << LayerUtility.GetLayer(TalmeroLayer.Screen1 + viewport);
        }

        /// <summary>
        /// The jaw layers of the given jaws.
        /// </summary>
        private static int GetViewModeCullingMask(ModelType jaws)
        {
            // A value with both flags set yields both jaw bits; a value with neither yields 0,
            // which adds nothing to the mask.
            int mask = 0;
            if (jaws.HasFlag(ModelType.Upper))
            {
                mask |= 1 << LayerUtility.GetLayer(TalmeroLayer.Upper);
            }
            if (jaws.HasFlag(ModelType.Lower))
            {
                mask |= 1 << LayerUtility.GetLayer(TalmeroLayer.Lower);
            }
            return mask;
        }

        private void SetToggleOnOff(bool onOff)
        {
            // Only the dual view turns the before/after toggles on; every other layout turns them
            // off.
            _before.IsOn = onOff;
            _after.IsOn = onOff;
        }

        // 비활성화
        private void HideCameraSetting(int cameraNum)
        {
            // Uses the Unity camera manager. A missing camera is skipped. Otherwise the camera is
            // deactivated and its screen and jaw bits are cleared, while all other layers stay as
            // they were.
            var camera = TalmeroUnityCameraManager.Instance.GetCamera(cameraNum);
            if (camera == null) return;
            camera.Activated = false;
            int currentCullingMask = camera.CullingMask;
            int mask = GetCullingMask();
            camera.CullingMask = currentCullingMask & mask;
        }

        private void ShowCameraSettingForView(int cameraNum, int cullingMaskMode, RectTransform window)
        {
            // The int argument is a viewport slot, so the camera ends with exactly one screen
            // layer and no jaw layers on top of its other layers.
            var camera = TalmeroUnityCameraManager.Instance.GetCamera(cameraNum);
            if (camera == null)
            {
                return;
            }
            camera.SetRenderWindow(window);
            camera.Activated = true;

            int currentCullingMask = camera.CullingMask;
            int mask = GetCullingMask();
            currentCullingMask &= mask;
            currentCullingMask |= GetViewModeCullingMask(cullingMaskMode);
            camera.CullingMask = currentCullingMask;
        }

        private void ShowCameraSettingForTop(
            int cameraNum,
            ModelType attCullingMaskMode,
            RectTransform window)
        {
            // Adds the jaw layers and also the screen layer whose slot equals the camera index.
            // For example, camera 3 with ModelType.Upper gets the upper jaw bit plus the bit of
            // the layer three past Screen1.
            var camera = TalmeroUnityCameraManager.Instance.GetCamera(cameraNum);

            if (camera == null) return;
            camera.SetRenderWindow(window);
            camera.Activated = true;
            int currentCullingMask = camera.CullingMask;
            int defaultMask = GetCullingMask();
            currentCullingMask &= defaultMask;
            currentCullingMask |= GetViewModeCullingMask(attCullingMaskMode);
            currentCullingMask |= GetViewModeCullingMask(cameraNum);
            camera.CullingMask = currentCullingMask;
        }

        private void ShowCameraSetting(int cameraNum, CameraRotation rotation, float size)
        {
            // Uses TalmeroCameraManager rather than the Unity camera manager to set orthographic
            // size and rotation. Only the single-compare branch calls it.
            var camera = TalmeroCameraManager.Instance.GetCamera(cameraNum);
            if (camera == null)
            {
                return;
            }
            camera.OrthographicSize = size;
            camera.SetCameraRotation(rotation);
        }

        private void EnrollMainCameraGroup()
        {
            // Group 0 holds cameras 0 and 1 only in the dual view; every other branch removes
            // them.
            TalmeroUnityCameraManager.Instance.EnrollCameraGroup(0, Left1Camera);
            TalmeroUnityCameraManager.Instance.EnrollCameraGroup(0, Right2Camera);
        }

        private void RemoveMainCameraGroup()
        {
            TalmeroUnityCameraManager.Instance.RemoveCameraFromGroup(0, Left1Camera);
            TalmeroUnityCameraManager.Instance.RemoveCameraFromGroup(0, Right2Camera);
        }

        private void HideSlideView()
        {
            if (_slideIndex < 0)
            {
                return;
            }
            HideCameraSetting(_slideIndex);
            _slideIndex = -1;
        }

        private void SetSimulationViewMode(SimulationViewModel.ScreenType screenType, int camNum)
        {
            // The previous slide camera is hidden first, so the single-compare branch can replace
            // it cleanly.
            HideSlideView();
            // camNum is the selected step index. A negative value stops here after hiding the
            // slide camera and leaves windows and other cameras as they were.
            if (camNum < 0)
            {
                return;
            }
            if (screenType == SimulationViewModel.ScreenType.SingleView)
            {
                _halfWindow.SetActive(false);
                _topWindow.SetActive(false);
                _bottomWindow.SetActive(false);
                // Camera 0 fills the full window on screen slot 0, and cameras 1 to 4 are turned
                // off.
                ShowCameraSettingForView(Left1Camera, Left1Camera,
                    _fullWindow);

                HideCameraSetting(Right2Camera);
                HideCameraSetting(SlideTopCamera);
                HideCameraSetting(SlideLowerCamera);
                HideCameraSetting(SlideUpperCamera);

                RemoveMainCameraGroup();
                SetToggleOnOff(false);
                return;
            }
            else if (screenType == SimulationViewModel.ScreenType.SingleCompareView)
            {
                _halfWindow.SetActive(false);
                _topWindow.SetActive(false);
                _bottomWindow.SetActive(false);
                // The camera with index camNum gets screen slot camNum in the full window. Cameras
                // other than camNum keep whatever state they had.
                ShowCameraSettingForView(camNum, camNum, _fullWindow);
                RemoveMainCameraGroup();

                // Example: a zoom view mode of 3 selects Compare3. A mode of 1, or any value other
                // than 2 or 3, selects the single zoom.
                CameraZoomView viewType = _cameraZoomViewMode switch
                {
                    2 => CameraZoomView.Compare2,
                    3 => CameraZoomView.Compare3,
                    _ => CameraZoomView.Single,
                };

                ShowCameraSetting(camNum, CameraRotation.Front, CameraZoomController.Instance.ResolveZoomForView(viewType));

                // Stored so HideSlideView can turn this camera off at the next layout change or on
                // unbind.
                _slideIndex = camNum;
                SetToggleOnOff(false);
                return;
            }
            else if (screenType == SimulationViewModel.ScreenType.DualView)
            {
                _halfWindow.SetActive(true);
                _topWindow.SetActive(false);
                _bottomWindow.SetActive(false);
                // Camera 0 renders in the right half and camera 1 in the left half, each on its
                // own screen slot.
                ShowCameraSettingForView(Left1Camera,
                    Left1Camera, _halfRightWindow);

                ShowCameraSettingForView(Right2Camera,
                    Right2Camera, _halfLeftWindow);

                HideCameraSetting(SlideTopCamera);
                HideCameraSetting(SlideLowerCamera);
                HideCameraSetting(SlideUpperCamera);

                EnrollMainCameraGroup();
                SetToggleOnOff(true);
                return;
            }
            else if (screenType == SimulationViewModel.ScreenType.MultiView)
            {
                _halfWindow.SetActive(false);
                _topWindow.SetActive(true);
                _bottomWindow.SetActive(true);
                // All five cameras are on. The top row sees both jaws, and the bottom cameras see
                // one jaw each, plus each camera's own screen slot.
                ShowCameraSettingForTop(PlanningTopCamera,
                    ModelType.Both, _topLeftWindow);
                ShowCameraSettingForTop(PlanningFrontCamera,
                    ModelType.Both, _topFrontWindow);
                ShowCameraSettingForTop(PlanningLeftCamera,
                    ModelType.Both, _topRightWindow);
                ShowCameraSettingForTop(PlanningUpperCamera,
                    ModelType.Upper, _bottomUpperWindow);
                ShowCameraSettingForTop(PlanningLowerCamera,
                    ModelType.Lower, _bottomLowerWindow);

                RemoveMainCameraGroup();
                SetToggleOnOff(false);
                return;
            }
            else
            {
                // Any other screen type only hides the split windows and leaves every camera's
                // state untouched.
                _halfWindow.SetActive(false);
                _topWindow.SetActive(false);
                _bottomWindow.SetActive(false);
                RemoveMainCameraGroup();
                SetToggleOnOff(false);
            }
        }

        public void SetCameraZoomViewMode(int mode)
        {
            // Mode 1 gives spacing 4 and modes above 1 give spacing 0. Zero or negative modes
            // leave spacing alone but are still stored. The next ResizeItemSpacing call overwrites
            // this spacing.
            HorizontalLayoutGroup stepLayout = _stepContainer.GetComponent<HorizontalLayoutGroup>();
            if (mode == 1)
            {
                stepLayout.spacing = 4;
            }
            else if (mode > 1)
            {
                stepLayout.spacing = 0;
            }
            _cameraZoomViewMode = mode;
        }

        protected override bool BindImpl(IViewModel viewModel)
        {
            if (viewModel is SimulationViewModel vm)
            {
                _viewModel = vm;
                // Removing before adding keeps a single subscription when the same model is bound
                // again.
                _viewModel.StepsChanged -= SimulationUpdated;
                _viewModel.StepsChanged += SimulationUpdated;

                _initial.Bind(_viewModel.ResetButton);
                _backward.Bind(_viewModel.StepBackButton);
                _play.Bind(_viewModel.PlayButton);
                _forward.Bind(_viewModel.StepForwardButton);
                _final.Bind(_viewModel.LastButton);
                _speedDropdown.Bind(_viewModel.SpeedDropdown);
                _barOnOff.Bind(_viewModel.LoopToggle);
                _setupName.Bind(_viewModel.PlanNameText);
                _afterText.Bind(_viewModel.TimeText);

                return true;
            }

            return false;
        }

        protected override void InitializeViewImpl()
        {
            // BindAll reads the model through GetViewModel, and the next lines read _viewModel, so
            // BindImpl must have stored a model before this runs.
            BindAll();
            gameObject.SetActive(_viewModel.Visible);
            SetSimulationViewMode(_viewModel.ScreenMode, _viewModel.SelectedStepIndex);
        }

        protected override void OnPropertyChangedImpl(IViewModel vm, string name)
        {
            // Notifications from any other bound view model are ignored.
            if (vm != _viewModel)
            {
                return;
            }

            // Visible이 바꼈으면 가시성 갱신
            if (name == nameof(_viewModel.Visible))
            {
                gameObject.SetActive(_viewModel.Visible);
                return;
            }

            // 어떤 이유로든 뷰 모드가 바뀔 때는 화면을 다시 그림
            if (name == StringTables.StringTable.GetString430()
                || name == StringTables.StringTable.GetString362())
            {
                // Both layout inputs are re-read, so a change to either one redraws the whole
                // arrangement.
                SetSimulationViewMode(_viewModel.ScreenMode, _viewModel.SelectedStepIndex);
            }
        }

        protected override void UnbindImpl(IViewModel viewModel)
        {
            if (viewModel is SimulationViewModel vm)
            {
                // Detaches everything through _viewModel, the model stored at bind time. It also
                // hides the slide camera and clears the drag flag so Update stops scanning.
                _viewModel.StepsChanged -= SimulationUpdated;

                _initial.Unbind(_viewModel.ResetButton);
                _backward.Unbind(_viewModel.StepBackButton);
                _play.Unbind(_viewModel.PlayButton);
                _forward.Unbind(_viewModel.StepForwardButton);
                _final.Unbind(_viewModel.LastButton);
                _speedDropdown.Unbind(_viewModel.SpeedDropdown);
                _barOnOff.Unbind(_viewModel.LoopToggle);
                _setupName.Unbind(_viewModel.PlanNameText);
                _afterText.Unbind(_viewModel.TimeText);
                HideSlideView();
                isDragging = false;
                _viewModel = null;
            }
        }

        public async UniTask ResizeItemSpacing()
        {
            // Resumes at the end of the player loop, so the width is read there rather than inside
            // the caller's call stack.
            await UniTask.Yield(PlayerLoopTiming.LastPostLateUpdate);

            RectTransform containerRect = _stepContainer.GetComponent<RectTransform>();
            float containerWidth = containerRect.rect.width;

            HorizontalLayoutGroup layoutGroup = _stepContainer.GetComponent<HorizontalLayoutGroup>();

            int itemCount = _items.Count;

            // Example: minimum width 20, 10 items and spacing 4 give 200 + 36 = 236, so a 230-wide
            // container turns on original mode with spacing -0.5. With no items the sum is
            // negative and the mode stays off.
            float contentWidth = _itemMinWidth * itemCount + _itemSpacing * (itemCount - 1);
            isOriginalMode = containerWidth < contentWidth;

            if (isOriginalMode)
            {
                layoutGroup.spacing = -0.5f;
            }
            else
            {
                layoutGroup.spacing = _itemSpacing;
            }

            foreach (var item in _items)
            {
                // Every item gets the same background choice, matching the computed mode.
                item.SetGradientBG(isOriginalMode);
            }
        }

        private void SimulationUpdated(object self, CollectionChangedEventArgs<TreatmentStepViewModel> e)
        {
            // Add appends only the new items and then resizes. Reset rebuilds everything from the
            // model. Remove clears every item, whichever ones were removed. Any other action is
            // only logged.
            switch (e.Action)
            {
                case CollectionChangeType.Add:
                    foreach (TreatmentStepViewModel item in e.NewItems)
                    {
                        AddItem(item);
                    }
                    ResizeItemSpacing().Forget();
                    break;
                case CollectionChangeType.Reset:
                    BindAll();
                    break;
                case CollectionChangeType.Remove:
                    RemoveAll();
                    break;
                default:
                    TalmeroDebug.LogError("Not Supported Operation : " + e.Action.ToString());
                    break;
            }
        }

        private void AddItem(TreatmentStepViewModel vm)
        {
            // Each item is a copy of the template, created under the template's parent and
            // activated explicitly; the template itself is never added to _items.
            var item = Instantiate(_baseItem, _baseItem.transform.parent);
            item.gameObject.SetActive(true);
            item.Bind(vm);

            // Removing before adding leaves exactly one handler per event on each toggle.
            item.StepTog.onPointerDown -= OnPointerDown;
            item.StepTog.onPointerDown += OnPointerDown;
            item.StepTog.onPointerUp -= OnPointerUp;
            item.StepTog.onPointerUp += OnPointerUp;

            _items.Add(item);
        }

        private void RemoveAll()
        {
            foreach (var item in _items)
            {
                // Unity destroys these objects later in the frame, but the list is emptied at
                // once, so later code sees no items.
                Destroy(item.gameObject);
            }
            _items.Clear();
        }

        private void BindAll()
        {
            RemoveAll();

            // With no simulation model bound, the bar is left empty.
            var vm = GetViewModel<SimulationViewModel>();
            if (vm == null)
            {
                return;
            }

            foreach (var step in vm.Steps)
            {
                AddItem(step);
            }
            ResizeItemSpacing().Forget();
        }

        private void OnPointerDown(TalmeroSelectableView obj)
        {
            isDragging = true;
        }

        private void OnPointerUp(TalmeroSelectableView obj)
        {
            isDragging = false;
        }

        private async void OnJumpStep(SimulationStepItemView view)
        {
            // Null when the view has no step model or the model creates no command; nothing runs
            // then.
            var command = view.StepViewModel?.CreateStepCommand();
            if (command == null)
            {
                return;
            }

            // Update does not wait for this call; the command runs through the shared invoker.
            await CommandInvoker.InvokeCommand(command);
        }

        private void Update()
        {
            if (!isDragging)
            {
                return;
            }

            // 시뮬레이션 아이템 드래그앤드랍
            float mousePosX = TalmeroPhysics.GetMouseScreenPos().x;
            // Only the horizontal position matters: the first item whose span contains the
            // pointer's x is chosen, and the vertical position is ignored.
            foreach (var item in _items)
            {
                RectTransform itemRect = item.GetComponent<RectTransform>();
                Vector3[] corners = new Vector3[4];
                // GetWorldCorners fills bottom-left, top-left, top-right and bottom-right, so
                // corners 0 and 2 give the left and right edges.
                itemRect.GetWorldCorners(corners);

                float itemLeft = corners[0].x;
                float itemRight = corners[2].x;
                if (mousePosX >= itemLeft && mousePosX <= itemRight)
                {
                    var vm = item.GetViewModel<TreatmentStepViewModel>();
                    if (vm == null)
                    {
                        return;
                    }
                    // The jump happens only while the item's EnableToggle is off. In either case
                    // the scan stops at the first item hit, and this repeats every frame while
                    // dragging.
                    if (!vm.EnableToggle.IsOn)
                    {
                        OnJumpStep(item);
                    }
                    break;
                }
            }
        }

    }
}
