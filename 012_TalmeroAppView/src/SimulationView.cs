namespace Talmero.App.View
{
    using System;
    using System.Collections.Generic;

    using UnityEngine;
    using UnityEngine.UI;
    using Talmero.Core;
    using Talmero.App.Common;
    using Talmero.App.Logic;
    using Cysharp.Threading.Tasks;

    /// <summary>
    /// Playback bar for the simulation: builds one step item per simulation view model, lays out
    /// the camera windows for the chosen screen type, and jumps to the step under the pointer while
    /// an item is held down.
    /// </summary>
    public class SimulationView : TalmeroView
    {
        /// <summary>
        /// Set on pointer down over any step item and cleared on pointer up or unbind; Update only
        /// scrubs while it is true.
        /// </summary>
        public bool isDragging { get; set; }
        /// <summary>
        /// True when the step items at their minimum width plus spacing would not fit the
        /// container, so they are packed with slightly negative spacing.
        /// </summary>
        public bool isOriginalMode { get; set; }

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
        private List<SimulationStepItemView> _items = new List<SimulationStepItemView>();
        /// <summary>
        /// Zoom mode used for the slide view: 2 picks the upper zoom, 3 the lower, anything else
        /// the front zoom.
        /// </summary>
        private int _cameraZoomViewMode = 1;
        /// <summary>
        /// Camera currently shown as the slide view, or -1 when none, so the next mode change knows
        /// which camera to hide.
        /// </summary>
        private int _slideIndex = -1;

        private void SetToggleOnOff(bool onOff)
        {
            _before.IsOn = onOff;
            _after.IsOn = onOff;
        }

        // 비활성화
        private void HideCameraSetting(int cameraNum)
        {
            var camera = TalmeroUnityCameraManager.Instance.GetCamera(cameraNum);
            if (camera == null) return;
            camera.Activated = false;
            int currentCullingMask = camera.CullingMask;
            int mask = UnityCameraManager.GetCullingMask(false);
            camera.CullingMask = currentCullingMask & mask;
        }

        /// <summary>
        /// Shows a camera in the given window: the culling mask is first reduced to the shown-state
        /// mask, then the layers for cullingMaskMode are added.
        /// </summary>
        private void ShowCameraSettingForView(int cameraNum, int cullingMaskMode, RectTransform window)
        {
            var camera = TalmeroUnityCameraManager.Instance.GetCamera(cameraNum);
            if (camera == null)
            {
                return;
            }
            camera.SetRenderWindow(window);
            camera.Activated = true;

            int currentCullingMask = camera.CullingMask;
            int mask = UnityCameraManager.GetCullingMask(true);
            currentCullingMask &= mask;
            currentCullingMask |= UnityCameraManager.GetViewModeCullingMask(cullingMaskMode);
            camera.CullingMask = currentCullingMask;
        }

        /// <summary>
        /// Like ShowCameraSettingForView, but adds both the model-type layers and the layers for
        /// the camera's own index.
        /// </summary>
        private void ShowCameraSettingForTop(
            int cameraNum,
            ModelType attCullingMaskMode,
            RectTransform window)
        {
            var camera = TalmeroUnityCameraManager.Instance.GetCamera(cameraNum);

            if (camera == null) return;
            camera.SetRenderWindow(window);
            camera.Activated = true;
            int currentCullingMask = camera.CullingMask;
            int defaultMask = UnityCameraManager.GetCullingMask(true);
            currentCullingMask &= defaultMask;
            currentCullingMask |= UnityCameraManager.GetViewModeCullingMask(attCullingMaskMode, false);
            currentCullingMask |= UnityCameraManager.GetViewModeCullingMask(cameraNum);
            camera.CullingMask = currentCullingMask;
        }

        private void ShowCameraSetting(int cameraNum, CameraRotation rotation, float size)
        {
            var camera = TalmeroCameraManager.Instance.GetCamera(cameraNum);
            if (camera == null)
            {
                return;
            }
            camera.OrthographicSize = size;
            camera.SetCameraRotation(rotation);
        }

        /// <summary>
        /// Group 0 links the two main cameras; only the double view enrolls them, every other mode
        /// removes them.
        /// </summary>
        private void EnrollMainCameraGroup()
        {
            TalmeroUnityCameraManager.Instance.EnrollCameraGroup(0, (int)MainUnityScene.MainCameraIndex.Left1Camera);
            TalmeroUnityCameraManager.Instance.EnrollCameraGroup(0, (int)MainUnityScene.MainCameraIndex.Right2Camera);
        }

        private void RemoveMainCameraGroup()
        {
            TalmeroUnityCameraManager.Instance.RemoveCameraFromGroup(0, (int)MainUnityScene.MainCameraIndex.Left1Camera);
            TalmeroUnityCameraManager.Instance.RemoveCameraFromGroup(0, (int)MainUnityScene.MainCameraIndex.Right2Camera);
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
            // The previous slide camera is hidden before anything else, so switching from the
            // slide view to another mode never leaves it rendering.
            HideSlideView();
            // A negative camera number leaves every window as it was, after the slide camera is
            // hidden.
            if (camNum < 0)
            {
                return;
            }
            if (screenType == SimulationViewModel.ScreenType.Full)
            {
                _halfWindow.SetActive(false);
                _topWindow.SetActive(false);
                _bottomWindow.SetActive(false);
                ShowCameraSettingForView((int)MainUnityScene.MainCameraIndex.Left1Camera, (int)MainUnityScene.MainCameraIndex.Left1Camera,
                    _fullWindow);

                HideCameraSetting((int)MainUnityScene.MainCameraIndex.Right2Camera);
                HideCameraSetting((int)SlideUnityScene.SlideCameraIndex.SlideTopCamera);
                HideCameraSetting((int)SlideUnityScene.SlideCameraIndex.SlideLowerCamera);
                HideCameraSetting((int)SlideUnityScene.SlideCameraIndex.SlideUpperCamera);

                RemoveMainCameraGroup();
                // The before/after toggles are on only in the double view, where both main cameras
                // are shown side by side.
                SetToggleOnOff(false);
                return;
            }
            else if (screenType == SimulationViewModel.ScreenType.SlideView)
            {
                _halfWindow.SetActive(false);
                _topWindow.SetActive(false);
                _bottomWindow.SetActive(false);
                // In the slide view the zoom camera index doubles as its culling mode.
                ShowCameraSettingForView(camNum, camNum, _fullWindow);
                RemoveMainCameraGroup();

                CameraZoomView viewType = _cameraZoomViewMode switch
                {
                    2 => CameraZoomView.Upper,
                    3 => CameraZoomView.Lower,
                    _ => CameraZoomView.Front,
                };

                ShowCameraSetting(camNum, CameraRotation.View, CameraZoomManager.Instance.GetOrthographicSize(viewType));

                // Remembered so the next call to this method can hide this camera.
                _slideIndex = camNum;
                SetToggleOnOff(false);
                return;
            }
            else if (screenType == SimulationViewModel.ScreenType.DoubleView)
            {
                _halfWindow.SetActive(true);
                _topWindow.SetActive(false);
                _bottomWindow.SetActive(false);
                // The left camera renders into the right half and the right camera into the left
                // half.
                ShowCameraSettingForView((int)MainUnityScene.MainCameraIndex.Left1Camera,
                    (int)MainUnityScene.MainCameraIndex.Left1Camera, _halfRightWindow);

                ShowCameraSettingForView((int)MainUnityScene.MainCameraIndex.Right2Camera,
                    (int)MainUnityScene.MainCameraIndex.Right2Camera, _halfLeftWindow);

                HideCameraSetting((int)SlideUnityScene.SlideCameraIndex.SlideTopCamera);
                HideCameraSetting((int)SlideUnityScene.SlideCameraIndex.SlideLowerCamera);
                HideCameraSetting((int)SlideUnityScene.SlideCameraIndex.SlideUpperCamera);

                EnrollMainCameraGroup();
                SetToggleOnOff(true);
                return;
            }
            else if (screenType == SimulationViewModel.ScreenType.QuarterView)
            {
                _halfWindow.SetActive(false);
                _topWindow.SetActive(true);
                _bottomWindow.SetActive(true);
                ShowCameraSettingForTop((int)PlanningTopUnityScene.CameraIndex.PlanningTopCamera,
                    ModelType.Both, _topLeftWindow);
                ShowCameraSettingForTop((int)PlanningTopUnityScene.CameraIndex.PlanningFrontCamera,
                    ModelType.Both, _topFrontWindow);
                ShowCameraSettingForTop((int)PlanningTopUnityScene.CameraIndex.PlanningLeftCamera,
                    ModelType.Both, _topRightWindow);
                ShowCameraSettingForTop((int)PlanningTopUnityScene.CameraIndex.PlanningUpperCamera,
                    ModelType.Upper, _bottomUpperWindow);
                ShowCameraSettingForTop((int)PlanningTopUnityScene.CameraIndex.PlanningLowerCamera,
                    ModelType.Lower, _bottomLowerWindow);

                RemoveMainCameraGroup();
                SetToggleOnOff(false);
                return;
            }
            else
            {
                _halfWindow.SetActive(false);
                _topWindow.SetActive(false);
                _bottomWindow.SetActive(false);
                RemoveMainCameraGroup();
                SetToggleOnOff(false);
            }
        }

        /// <summary>
        /// A zoom mode above 1 packs the step items with no spacing; mode 1 restores a spacing of
        /// 4. Values below 1 leave the spacing unchanged.
        /// </summary>
        public void SetCameraZoomViewMode(int mode)
        {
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
                // Removing before adding keeps one subscription when the same view model is bound
                // again.
                _viewModel.simulationUpdated -= SimulationUpdated;
                _viewModel.simulationUpdated += SimulationUpdated;

                _initial.Bind(_viewModel.initialStepVM);
                _backward.Bind(_viewModel.backwardStepVM);
                _play.Bind(_viewModel.playStepVM);
                _forward.Bind(_viewModel.forwardStepVM);
                _final.Bind(_viewModel.finalStepVM);
                _speedDropdown.Bind(_viewModel.speedDropdownViewModel);
                _barOnOff.Bind(_viewModel.SimulationMenubarViewModel);
                _setupName.Bind(_viewModel.SetupName);
                _afterText.Bind(_viewModel.OrignalText);

                return true;
            }

            return false;
        }

        protected override void InitializeViewImpl()
        {
            // Rebuilds the step items from the view model before the first layout, so the timeline
            // matches it when shown.
            BindAll();
            gameObject.SetActive(_viewModel.Visible);
            SetSimulationViewMode(_viewModel.CurrentState, _viewModel.CameraZoomViewMode);
        }

        protected override void OnPropertyChangedImpl(IViewModel vm, string name)
        {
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
            if (name == nameof(_viewModel.CurrentState)
                || name == nameof(_viewModel.CameraZoomViewMode))
            {
                SetSimulationViewMode(_viewModel.CurrentState, _viewModel.CameraZoomViewMode);
            }
        }

        protected override void UnbindImpl(IViewModel viewModel)
        {
            if (viewModel is SimulationViewModel vm)
            {
                // _viewModel is used rather than vm; both refer to what was bound through BindImpl
                // when the same model is unbound.
                _viewModel.simulationUpdated -= SimulationUpdated;

                _initial.Unbind(_viewModel.initialStepVM);
                _backward.Unbind(_viewModel.backwardStepVM);
                _play.Unbind(_viewModel.playStepVM);
                _forward.Unbind(_viewModel.forwardStepVM);
                _final.Unbind(_viewModel.finalStepVM);
                _speedDropdown.Unbind(_viewModel.speedDropdownViewModel);
                _barOnOff.Unbind(_viewModel.SimulationMenubarViewModel);
                _setupName.Unbind(_viewModel.SetupName);
                _afterText.Unbind(_viewModel.OrignalText);
                // The slide camera stays active otherwise after the view model is gone.
                HideSlideView();
                isDragging = false;
                _viewModel = null;
            }
        }

        public async UniTask ResizeItemSpacing()
        {
            // Waits until the end of the frame so the container rect and newly added items have
            // been laid out before their widths are read.
            await UniTask.Yield(PlayerLoopTiming.LastPostLateUpdate);

            RectTransform containerRect = _stepContainer.GetComponent<RectTransform>();
            float containerWidth = containerRect.rect.width;

            HorizontalLayoutGroup layoutGroup = _stepContainer.GetComponent<HorizontalLayoutGroup>();

            int itemCount = _items.Count;

            // With minimum width 20, spacing 4 and 10 items this is 20 * 10 + 4 * 9 = 236. With no
            // items it is -spacing, which always fits.
            float contentWidth = _itemMinWidth * itemCount + _itemSpacing * (itemCount - 1);
            isOriginalMode = containerWidth < contentWidth;

            if (isOriginalMode)
            {
                // A slightly negative spacing makes neighbouring items overlap so no gap shows
                // between them.
                layoutGroup.spacing = -0.5f;
            }
            else
            {
                layoutGroup.spacing = _itemSpacing;
            }

            foreach (var item in _items)
            {
                item.SetGradientBG(isOriginalMode);
            }
        }

        private void SimulationUpdated(object self, CollectionChangedEventArgs<SimulationItemViewModel> e)
        {
            switch (e.Action)
            {
                case CollectionChangeType.Add:
                    foreach (SimulationItemViewModel item in e.NewItems)
                    {
                        AddItem(item);
                    }
                    // Each batch of added items can change whether the row still fits, so the
                    // spacing is recalculated.
                    ResizeItemSpacing().Forget();
                    break;
                case CollectionChangeType.Reset:
                    BindAll();
                    break;
                case CollectionChangeType.Remove:
                    // Any removal rebuilds nothing; all items are destroyed.
                    RemoveAll();
                    break;
                default:
                    TalmeroDebug.LogError("Not Supported Operation : " + e.Action.ToString());
                    break;
            }
        }

        private void AddItem(SimulationItemViewModel vm)
        {
            // Copies are placed beside the template item, which itself is kept and never added to
            // _items.
            var item = Instantiate(_baseItem, _baseItem.transform.parent);
            item.gameObject.SetActive(true);
            item.Bind(vm);

            // Removing first keeps one handler per event even if the same item is wired again.
            item.selectableView.onPointerDown -= OnPointerDown;
            item.selectableView.onPointerDown += OnPointerDown;
            item.selectableView.onPointerUp -= OnPointerUp;
            item.selectableView.onPointerUp += OnPointerUp;

            _items.Add(item);
        }

        private void RemoveAll()
        {
            foreach (var item in _items)
            {
                Destroy(item.gameObject);
            }
            _items.Clear();
        }

        private void BindAll()
        {
            RemoveAll();

            var vm = GetViewModel<SimulationViewModel>();
            if (vm == null)
            {
                return;
            }

            // The list includes the initial state as the first step.
            foreach (var step in vm.GetSimulationVmsWithInitialState())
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

        /// <summary>
        /// async void: the result of the command is not awaited by Update, so a jump may still be
        /// running on the next frame.
        /// </summary>
        private async void OnJumpStep(SimulationStepItemView view)
        {
            var command = view.jumpStepCommandView.CommandVM;
            if (command == null)
            {
                return;
            }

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
            foreach (var item in _items)
            {
                RectTransform itemRect = item.GetComponent<RectTransform>();
                Vector3[] corners = new Vector3[4];
                // Corner 0 is bottom-left and corner 2 is top-right, giving the item's left and
                // right edges.
                itemRect.GetWorldCorners(corners);

                float itemLeft = corners[0].x;
                float itemRight = corners[2].x;
                if (mousePosX >= itemLeft && mousePosX <= itemRight)
                {
                    var vm = item.GetViewModel<SimulationItemViewModel>();
                    if (vm == null)
                    {
                        // An item without a view model stops the scan for this frame.
                        return;
                    }
                    // Steps already applied are skipped so holding over the current step does not
                    // issue the same jump each frame.
                    if (!vm.isAppliedSimulation.IsOn)
                    {
                        OnJumpStep(item);
                    }
                    break;
                }
            }
        }

    }
}
