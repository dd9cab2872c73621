/*
 * Drives an orbiting camera around a focal transform. Input-system callbacks record mouse and key
 * state into fields, and LateUpdate reads that state to rotate, pan or re-center the focal
 * transform and to zoom, then places the camera a fixed distance behind it. Changes to focal
 * position, rotation and zoom pass through three internal setters that check a function bitmask
 * and raise change events. Public setters either apply at once or start an eased UniTask loop per
 * channel, each owning a CancellationTokenSource field that a newer request or a direct input
 * change cancels. Static lock and skip-frame flags are shared by every instance, alongside
 * per-instance ones.
 */
using System;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.Universal;

using Cysharp.Threading.Tasks;

using CancellationTokenSource = System.Threading.CancellationTokenSource;
using Talmero.Core;

namespace Talmero.App
{
    /// <summary>
    /// Camera component that orbits, pans and zooms around _target. It needs a Camera on the same
    /// GameObject, and _inputSystem must be assigned for any mouse or keyboard control, since
    /// InitInput returns early without it.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Camera))]
    [AddComponentMenu("Camera-Control/OrbitZoomController")]
    public class CameraOrbitZoom : MonoBehaviour
    {
        /// <summary>
        /// Static, so one SetGlobalLock call freezes input handling in every instance; _lock covers
        /// only this instance.
        /// </summary>
        private static bool _lockGlobal;
        /// <summary>
        /// Static one-frame skip. Whichever instance's ShouldSkipUpdate runs first clears it, so it
        /// is used up once, not once per instance.
        /// </summary>
        private static bool _skipOneFrameGlobal;
        private bool _lock;
        private bool _skipOneFrame;
        #region 暴露參數
        [Header("Target Settings")]
        [SerializeField] private Transform _target;
        [SerializeField] private Camera _targetCamera;
        /// <summary>
        /// Source of all pointer and key callbacks; without it the controller never reacts to
        /// input.
        /// </summary>
        [SerializeField] private TalmeroUnityInputSystem _inputSystem;
        /// <summary>
        /// Extra cameras whose projection mode, orthographic size and field of view are set to
        /// match _targetCamera in InitStack and on every zoom change.
        /// </summary>
        [SerializeField] private System.Collections.Generic.List<Camera> _childCamera;
        /// <summary>
        /// When set, pointer control is limited to this rect: a mouse position outside its world
        /// corners counts as being over UI.
        /// </summary>
        [SerializeField] private RectTransform _targetRect;

        [Header("Mouse Options")] 
        [Space(4)]
        [SerializeField] private float _distance = 5f;

        /// <summary>
        /// Zoom bounds applied by SetCameraZoomInternal. They are orthographic size in orthographic
        /// mode and field-of-view degrees in perspective mode; the max also scales pan speed.
        /// </summary>
        [SerializeField]  private float _maxSize = 100f;
        [SerializeField]  private float _minSize = 6f;
        /// <summary>
        /// Multiplied by the per-frame mouse delta scaled by 0.025, so a 10-pixel move at 16 turns
        /// the focal target 4 degrees.
        /// </summary>
        [SerializeField]  private float _horizontalRotSpeed = 16f;
        [SerializeField]  private float _verticalRotSpeed = 16f;
        /// <summary>
        /// Wheel zoom factor is 1 - wheelY * _zoomSpeed * 0.4; see CameraZoomUpdate.
        /// </summary>
        [SerializeField][Range(0f, 1f)] private float _zoomSpeed = 0.5f;
        [SerializeField][Range(0f, 1f)] private float _dragSpeed = 0.1f;
        [SerializeField] private float _rotationDampingTime = 80f;
        /// <summary>
        /// Each eased rotation step lerps by elapsed real seconds times this speed, snapping to the
        /// end once that product exceeds DAMPING_THRESHOLD.
        /// </summary>
        [SerializeField] private float _rotationDampingSpeed = 80f;
        [SerializeField] private float _positionDampingTime = 80f;
        /// <summary>
        /// Paces both focal-point easing and eased zoom.
        /// </summary>
        [SerializeField] private float _positionDampingSpeed = 80f;


        [Header("input system data")]
        [SerializeField][ReadOnly] private Vector3 _mousePosition = Vector3.zero;
        /// <summary>
        /// Pixel movement reported since the last UpdatePrevInput; drives both rotation and
        /// panning.
        /// </summary>
        [SerializeField][ReadOnly] private Vector3 _mousePositionDelta = Vector3.zero;
        [SerializeField]
        private CameraFunction _usableFunction = CameraFunction.All;

        [Header("Mouse Lerp Options")][Space(4)]
        [SerializeField] private DampingStyle _rotationDampingStyle;
        [SerializeField] private DampingStyle _positionDampingStyle;

        [Header("Mouse Status")] 
        [SerializeField][ReadOnly] private bool _mousePick;
        /// <summary>
        /// Down flags persist from press until release. Pressed and Up flags are cleared on every
        /// UpdatePrevInput and set again by Held or Up events.
        /// </summary>
        [SerializeField][ReadOnly] private bool _mouseRotationDown;
        [SerializeField][ReadOnly] private bool _mouseRotationPressed;
        [SerializeField][ReadOnly] private bool _mouseRotationUp;
        [SerializeField][ReadOnly] private bool _mousePanDown;
        [SerializeField][ReadOnly] private bool _mousePanPressed;
        [SerializeField][ReadOnly] private bool _mousePanUp;
        [SerializeField][ReadOnly] private bool _mouseOnUi;
        [SerializeField][ReadOnly] private bool _mouseOnScreen;
        [SerializeField][ReadOnly] private bool _mouseOnCamera;
        /// <summary>
        /// While true, rotate drags roll the focal target about its forward axis instead of yawing
        /// and pitching.
        /// </summary>
        [SerializeField][ReadOnly] private bool _rotateYawingCamera;
        [SerializeField][ReadOnly] private Vector2 _mouseWheelDelta;



        [Header("camera key setting")]
        [SerializeField] private TalmeroKeyCode _cameraYawingKeyCode = TalmeroKeyCode.LeftAlt;
        /// <summary>
        /// Pan and pick default to the same middle button, so a middle click that moves less than
        /// CLICK_THRESHOLD pixels also re-centers the focal point.
        /// </summary>
        [SerializeField] private TalmeroMouseButton _cameraPanButton = TalmeroMouseButton.Middle;

        [SerializeField] private TalmeroMouseButton _cameraRotateButton = TalmeroMouseButton.Right;

        [SerializeField] private TalmeroMouseButton _cameraPickButton = TalmeroMouseButton.Middle;

        #endregion
        #region 阻尼
        private enum DampingStyle
        {
            Linear,
            Acceleration,
            Exponential
        }

        /// <summary>
        /// One token source per eased channel. A non-null value marks a running loop, and replacing
        /// it cancels that loop.
        /// </summary>
        private CancellationTokenSource _dampingRotationCts;
        private CancellationTokenSource _dampingPositionCts;
        private CancellationTokenSource _dampingZoomCts;



        /// <summary>
        /// Raised by the internal setters only when a change is applied and withEvent is true;
        /// eased changes raise them on every step.
        /// </summary>
        public event Action<CameraOrbitZoom> onCameraFocalRotationModified;
        public event Action<CameraOrbitZoom> onCameraFocalPositionModified;
        public event Action<CameraOrbitZoom> onCameraZoomModified;


        /// <summary>
        /// Assigning null from inside the class drops every subscriber at once.
        /// </summary>
        public void RemoveAllListenerRotation()
        {
            onCameraFocalRotationModified =  null;
        }


        public void RemoveAllListenerPoint()
        {
            onCameraFocalPositionModified =  null;
        }


        public void RemoveAllListenerZoom()
        {
            onCameraZoomModified =  null;
        }
        #endregion

        private const float MAX_SIZE = 500f;
        private const float MIN_SIZE = 0.1f;
        private const float MAX_RAYCAST_DISTANCE = 1000f;

        /// <summary>
        /// Pixel distance between pick press and release below which the release counts as a click
        /// and triggers a raycast.
        /// </summary>
        private const float CLICK_THRESHOLD = 5f;
        private const float MIN_VERTICAL_ANGLE = -80f;
        private const float MAX_VERTICAL_ANGLE = 80f;
        /// <summary>
        /// Per-frame lerp fraction above which easing jumps straight to the end value.
        /// </summary>
        private const float DAMPING_THRESHOLD = 0.99f;
        /// <summary>
        /// Together with the 0.1 factor in CameraZoomUpdate, one wheel unit at _zoomSpeed 0.5
        /// shrinks zoom by 20 percent.
        /// </summary>
        private const float ZOOM_MULTIPLIER = 4f;
        private const float YAW_SENSITIVITY = 0.1f;

        #region 坐标变换下的點擊位置監測
        /// <summary>
        /// Screen positions recorded on button Down. The pick start is compared with the release
        /// point; the rotate start anchors roll angles and advances each frame.
        /// </summary>
        private Vector3 _pickMouseStart;
        private Vector3 _rotateMouseStart;
        private Vector3 _panMouseStart;
        #endregion

        #region [靜態] 開關
        public static bool IsGlobalLocked => _lockGlobal;

        public static void SetGlobalLock(bool set)
        {
            _lockGlobal = set;
        }

        /// <summary>
        /// Skips the next LateUpdate of the first instance that checks it.
        /// </summary>
        public static void PassFrameGlobal()
        {
            _skipOneFrameGlobal = true;
        }

        #endregion

        #region  [實例方法][推薦使用]
        public void SetLock(bool set)
        {
            _lock = set;
        }

        /// <summary>
        /// True if either this instance or all instances are locked.
        /// </summary>
        public bool GetLock()
        {
            return _lock || _lockGlobal;
        }

        public void PassFrame()
        {
            _skipOneFrame = true;
        }

        /// <summary>
        /// Reports a pending skip without consuming it; ShouldSkipUpdate is what clears it.
        /// </summary>
        public bool GetPassFrame()
        {
            return _skipOneFrame || _skipOneFrameGlobal;
        }
        #endregion

        #region [實例屬性&實例方法] 控制參數

        public float Distance
        {
            get => _distance;
            // Only this setter clamps; serialized values are used as they are.
            set => _distance = Mathf.Clamp(value, 0f, 100f);
        }

        public float MaxSize
        {
            get => _maxSize;
            // Clamped against the current _minSize, so MaxSize can never go below MinSize. When
            // lowering both bounds, set MinSize first.
            set => _maxSize = Mathf.Clamp(value, _minSize, MAX_SIZE);
        }

        public float MinSize
        {
            get => _minSize;
            // Lower bound 0.1, upper bound the current _maxSize.
            set => _minSize = Mathf.Clamp(value, MIN_SIZE, _maxSize);
        }

        public float HorizontalRotSpeed
        {
            get => _horizontalRotSpeed;
            set => _horizontalRotSpeed = Mathf.Clamp(value, 0f, 100f);
        }

        public float VerticalRotSpeed
        {
            get => _verticalRotSpeed;
            set => _verticalRotSpeed = Mathf.Clamp(value, 0f, 100f);
        }

        public float ZoomSpeed
        {
            get => _zoomSpeed;
            // The setter clamps to 0..100, while the inspector range is 0..1.
            set => _zoomSpeed = Mathf.Clamp(value, 0f, 100f);
        }

        public float DragSpeed
        {
            get => _dragSpeed;
            set => _dragSpeed = Mathf.Clamp(value, 0f, 1f);
        }

        public bool IsMouseOnUI => _mouseOnUi;

        public bool IsMouseOnScreen => _mouseOnScreen;

        public bool IsMouseOnCamera => _mouseOnCamera;

        public Camera Camera => _targetCamera;

        /// <summary>
        /// Reads _target directly, so it needs Init to have run or a target to be assigned.
        /// </summary>
        public Vector3 FocalPoint => _target.position;

        public Quaternion FocalRotation => _target.rotation;

        /// <summary>
        /// Replaces the rect that bounds pointer control; null restores the EventSystem check.
        /// </summary>
        public void SetUITarget(RectTransform rect)
        {
            _targetRect = rect;
        }

        #endregion

        #region 初始化
        private void Start()
        {
            Init();
        }

        /// <summary>
        /// Unsubscribes the same five handlers InitInput added, and cancels and disposes any easing
        /// token sources so running loops stop.
        /// </summary>
        private void OnDestroy() {
            if(_inputSystem != null) {
                _inputSystem.prevEvents -= UpdatePrevInput;
                _inputSystem.keyEvents -= OnKeyboardEvent;
                _inputSystem.mouseButtonEvents -= OnMouseButtonEvent;
                _inputSystem.mouseWheelEvents -= OnWheelDelta;
                _inputSystem.mouseMoveEvents -= OnMouseDelta;
            }
            _dampingRotationCts?.Cancel();
            _dampingRotationCts?.Dispose();
            _dampingPositionCts?.Cancel();
            _dampingPositionCts?.Dispose();
            _dampingZoomCts?.Cancel();
            _dampingZoomCts?.Dispose();
        }
        #endregion

        #region 更新流程
        private void LateUpdate()
        {
            // A locked or skipped frame returns before UpdateTransform, so the camera transform is
            // not refreshed that frame either.
            if (ShouldSkipUpdate())
            {
                return;
            }

            // Set by either rotation or pan. When true, easing on all channels is cancelled and
            // wheel zoom is skipped this frame.
            var isSetByRotation = false;
            // Both flags are needed: Down shows the press began over this camera, and Pressed
            // shows a Held event arrived since the last input reset.
            if(_mouseRotationPressed && _mouseRotationDown) {
                if(_rotateYawingCamera) {
                    var prev = _target.rotation;
                    // Roll mode measures the angle the mouse sweeps around the focal point's
                    // screen position, from the last recorded point to now.
                    var camPos = Camera.WorldToScreenPoint(_target.position);
                    var mousePos = _mousePosition;
                    if(_rotateMouseStart != mousePos) {
                        var currDir = mousePos - camPos;
                        var startDir = _rotateMouseStart - camPos;
                        // Multiplying by the z component of the normalized cross product gives the
                        // turn direction and also scales the angle.
                        var axis = Vector3.Cross(startDir, currDir);
                        var crossSign = axis.normalized;
                        var angle = -Vector3.Angle(startDir, currDir) * crossSign.z;

                        // Rotates the real target, reads the result and restores it. The new
                        // rotation then goes through SetCameraRotationInternal and obeys the
                        // Rotate function flag.
                        _target.Rotate(Vector3.forward, angle * _verticalRotSpeed * 0.1f);
                        var res = _target.rotation;
                        _target.rotation = prev;
                        isSetByRotation = SetCameraRotationInternal(in res);
                        // Moves the anchor, so each frame turns only by the angle swept since the
                        // previous frame.
                        _rotateMouseStart = mousePos;
                    }
                }
                else {
                    var prev = _target.rotation;
                    // Scaled by 0.025 per pixel before speed. Transform.Rotate works in local
                    // space here, so yaw is about the target's own up axis and pitch about its own
                    // right axis.
                    var horizontalDelta = _mousePositionDelta.x * 0.025f;
                    var verticalDelta = _mousePositionDelta.y * 0.025f;

                    _target.Rotate(Vector3.up, horizontalDelta * _horizontalRotSpeed);
                    _target.Rotate(Vector3.right, verticalDelta * -_verticalRotSpeed);
                    var res = _target.rotation;
                    _target.rotation = prev;

                    isSetByRotation = SetCameraRotationInternal(in res);
                }
            }
            else if(_mousePanPressed && _mousePanDown) {
                // 拖拽, 要按照相機視口比例來算
                var camRect = _targetCamera.rect;
                // camRect is the normalized viewport rect, so a viewport whose larger side is 0.5
                // doubles the world delta per pixel.
                var width = Math.Max(camRect.width, camRect.height);

                // Scales with orthographicSize / _maxSize, so panning covers more world space when
                // zoomed out. Example: dragSpeed 0.1, a 10-pixel move, size 50, max 100 and a full
                // viewport give 0.5 units.
                var delta = _dragSpeed * _mousePositionDelta * (_targetCamera.orthographicSize / _maxSize) / width;
                // Subtracting moves the focal point opposite to the drag along the camera's right
                // and up axes.
                var res = _target.position - transform.right * delta.x - transform.up * delta.y;
                isSetByRotation = SetCameraFocalPointInternal(in res);
            }


            // A pick is a short click: the button went up off UI this frame, less than
            // CLICK_THRESHOLD pixels from where it went down.
            if(_mousePick && _mouseOnCamera) {
                if(Vector3.Distance(_pickMouseStart, _mousePosition) < CLICK_THRESHOLD) {
                    // Passes the camera's culling mask as the raycast mask.
                    if(TalmeroPhysics.Raycast(_targetCamera.ScreenPointToRay(_mousePosition).Convert3f(true), out var hitInfo, float.MaxValue, _targetCamera.cullingMask)) {
                        // The default non-immediate call eases the focal point to the hit point.
                        SetCameraFocalPoint(hitInfo.worldHit.Convert(true));
                    }
                }

                
            }

            // Runs every unskipped frame, so direct changes to _target, including eased ones,
            // reach the camera transform.
            UpdateTransform();
            if(isSetByRotation) {
                _dampingRotationCts?.Cancel();
                _dampingPositionCts?.Cancel();
                _dampingZoomCts?.Cancel();
            }
            else {
                // Wheel zoom only runs when no rotation or pan was applied this frame.
                CameraZoomUpdate();
            }
        }
        #endregion

        #region 局部方法
        private void Init()
        {
            // Without a target, one is created _distance ahead of the camera; with one, the camera
            // is moved to sit _distance behind it.
            if (_target == null)
            {
                var targetObj = new GameObject("Cam Target");
                targetObj.transform.position = transform.position + transform.forward * _distance;
                _target = targetObj.transform;
            }
            else
            {
                transform.position = _target.position - transform.forward * _distance;
            }

            _targetCamera = GetComponent<Camera>();
            if (_targetCamera == null)
            {
                Destroy(this);
            }

            // Stack and child cameras are synced before input is hooked up, so they match from the
            // first frame.
            InitStack();
            InitInput();
        }

        private void InitStack() {
            // URP cameras in this camera's stack get the base camera's projection mode,
            // orthographic size and field of view.
            var cameraData = _targetCamera.GetUniversalAdditionalCameraData();
            if(cameraData != null) {
                foreach(var cameraStackItem in cameraData.cameraStack) {
                    if(cameraStackItem != null) {
                        cameraStackItem.orthographic = _targetCamera.orthographic;
                        cameraStackItem.orthographicSize = _targetCamera.orthographicSize;
                        cameraStackItem.fieldOfView  = _targetCamera.fieldOfView;
                    }
                }
            }
            
            foreach(var camera in _childCamera) {
                if(camera != null) {
                    camera.orthographic = _targetCamera.orthographic;
                    camera.orthographicSize = _targetCamera.orthographicSize;
                    camera.fieldOfView  = _targetCamera.fieldOfView;
                }
            }
        }

        private void InitInput()
        {
            if(_inputSystem == null) {
                return;
            }

            // Removing before adding keeps a handler from being subscribed twice if InitInput runs
            // again.
            _inputSystem.prevEvents -= UpdatePrevInput;
            _inputSystem.prevEvents += UpdatePrevInput;
            _inputSystem.keyEvents -= OnKeyboardEvent;
            _inputSystem.keyEvents += OnKeyboardEvent;
            _inputSystem.mouseButtonEvents -= OnMouseButtonEvent;
            _inputSystem.mouseButtonEvents += OnMouseButtonEvent;
            _inputSystem.mouseWheelEvents -= OnWheelDelta;
            _inputSystem.mouseWheelEvents += OnWheelDelta;
            _inputSystem.mouseMoveEvents -= OnMouseDelta;
            _inputSystem.mouseMoveEvents += OnMouseDelta;
        }

        /// <summary>
        /// Decides whether the pointer counts as over UI, which blocks starting drags and wheel
        /// zoom.
        /// </summary>
        private void UpdateMouseOnUI(ITalmeroInput input)
        {
            RectTransform collider = _targetRect;
            
            // When the focal target's GameObject is inactive in the hierarchy, the rect is ignored
            // and the EventSystem check is used instead.
            if(collider != null && !_target.gameObject.activeInHierarchy) {
                collider = null;
            }

            if(collider == null) {
                _mouseOnUi = EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
                return;
            }

            var corners = new Vector3[4];
            collider.GetWorldCorners(corners);

            // World corners 0 and 2 are bottom-left and top-right, giving the rect that the screen
            // mouse position is tested against.
            var min = (Vector2)corners[0];
            var max = (Vector2)corners[2];
            var r = new Rect(min, max - min);

            var mousePos = input.MousePosition;

            // Outside the rect counts as on UI, so drags and zoom only start inside it.
            _mouseOnUi = !r.Contains(new Vector2(mousePos.x,mousePos.y));
        }

        /// <summary>
        /// Clears per-frame input state. The event handlers set these values again, so after a call
        /// they hold only what was reported since.
        /// </summary>
        private void UpdatePrevInput(ITalmeroInput input) {
            UpdateMouseOnUI(input);
            _mousePosition = new Vector3(input.MousePosition.x, input.MousePosition.y);
            // Valid pixels run from 0 to Screen.width-1 and from 0 to Screen.height-1; anything
            // outside marks the mouse as off screen.
            var borderX = _mousePosition.x < 0 || _mousePosition.x > Screen.width - 1;
            var borderY = _mousePosition.y < 0 || _mousePosition.y > Screen.height - 1;
            _mouseOnScreen = !(borderX || borderY);
            _mouseOnCamera = CameraUtils.IsMouseOnCameraArea(_targetCamera, input.MousePosition);
            _mouseRotationUp = false;
            _mousePanUp = false;
            _mouseRotationPressed = false;
            _mousePanPressed = false;
            _mouseWheelDelta.x = 0f;
            _mouseWheelDelta.y = 0f;
            _mousePositionDelta.x = 0f;
            _mousePositionDelta.y = 0f;
            _mousePick = false;
        }

        private void OnKeyboardEvent(TalmeroKeyCode code, TalmeroInputStatus status) {
            if(code ==  _cameraYawingKeyCode) {
                // Both Down and Held keep yaw mode on; only Up turns it off.
                _rotateYawingCamera = status != TalmeroInputStatus.Up;
            }
        }

        private void OnMouseButtonEvent(TalmeroMouseButton button, TalmeroInputStatus status, Vector2i mousePos)
        {
            // Drags only start when the press lands on this camera, on screen and off UI; start
            // positions are recorded wherever the press lands.
            if(status == TalmeroInputStatus.Down) {
                if(!_mouseOnUi && _mouseOnScreen && _mouseOnCamera) {
                    if(button == _cameraRotateButton) {
                        _mouseRotationDown = true;
                    }

                    if(button == _cameraPanButton) {
                        _mousePanDown = true;
                    }
                }

                if(button == _cameraPickButton) {
                    _pickMouseStart = new Vector3(mousePos.x, mousePos.y);
                }
                
                if(button == _cameraRotateButton) {
                    _rotateMouseStart = new Vector3(mousePos.x, mousePos.y);
                }

                if(button == _cameraPanButton) {
                    _panMouseStart = new Vector3(mousePos.x, mousePos.y);
                }
            }
            else if(status == TalmeroInputStatus.Up) {
                // Release ends a drag wherever the mouse is.
                if(button == _cameraRotateButton) {
                    _mouseRotationDown = false;
                    _mouseRotationUp = true;
                }

                if(button == _cameraPanButton) {
                    _mousePanDown = false;
                    _mousePanUp = true;
                }

                // Pick is flagged on release off UI; LateUpdate then checks the click distance.
                if(button == _cameraPickButton && !_mouseOnUi) {
                    _mousePick = true;
                }
            }
            else if(status == TalmeroInputStatus.Held) {
                if(button == _cameraRotateButton) {
                    _mouseRotationPressed = true;
                }

                if(button == _cameraPanButton) {
                    _mousePanPressed = true;
                }
            }
        }

        private void OnMouseDelta(Vector2i prevPos, Vector2i currPos) {
            // Pixel difference since the previous position; stays zero in frames with no move
            // event.
            _mousePositionDelta.x = currPos.x - prevPos.x;
            _mousePositionDelta.y = currPos.y - prevPos.y;
        }

        private void OnWheelDelta(Vector2f delta, Vector2i mousePos)
        {
            _mouseWheelDelta.x = delta.x;
            _mouseWheelDelta.y = delta.y;
        }


        /// <summary>
        /// Any lock or skip flag skips the frame. Both skip flags are cleared even when a lock
        /// caused the skip, so a skip requested while locked is used up.
        /// </summary>
        private bool ShouldSkipUpdate()
        {
            if(_lockGlobal || _skipOneFrameGlobal || _lock || _skipOneFrame)
            {
                _skipOneFrameGlobal = false;
                _skipOneFrame = false;
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Returns whether the position was applied. forced bypasses the FocalPoint bit; otherwise
        /// a locked function leaves the target unchanged and raises no event. It does not move the
        /// camera; UpdateTransform does.
        /// </summary>
        private bool SetCameraFocalPointInternal(in Vector3 pos, bool withEvent = true, bool forced = false)
        {
            if(forced || (_usableFunction & CameraFunction.FocalPoint) == CameraFunction.FocalPoint)
            {
                _target.position = pos;
                if(withEvent) {
                    onCameraFocalPositionModified?.Invoke(this);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same contract as SetCameraFocalPointInternal, gated by the Rotate bit.
        /// </summary>
        private bool SetCameraRotationInternal(in Quaternion rot, bool withEvent = true, bool forced = false)
        {
            if(forced || (_usableFunction & CameraFunction.Rotate) == CameraFunction.Rotate)
            {
                _target.rotation = rot;
                if(withEvent) {
                    onCameraFocalRotationModified?.Invoke(this);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes size or field of view according to the current projection, then copies the same
        /// value to URP stack cameras and _childCamera so they match.
        /// </summary>
        private void SetCameraZoomImpl(float zoom) {
            var isOrtho = _targetCamera.orthographic;
            if(isOrtho)  {
                _targetCamera.orthographicSize = zoom;
            }
            else {
                _targetCamera.fieldOfView = zoom;
            }

            var data = _targetCamera.GetUniversalAdditionalCameraData();
            foreach(var cameraStackItem in data.cameraStack) {
                if(cameraStackItem == null) {
                    continue;
                }

                if(isOrtho) {
                    cameraStackItem.orthographicSize = _targetCamera.orthographicSize;
                }
                else {
                    cameraStackItem.fieldOfView = _targetCamera.fieldOfView;
                }
            }

            foreach(var cameraStackItem in _childCamera) {
                if(cameraStackItem == null) {
                    continue;
                }

                if(isOrtho) {
                    cameraStackItem.orthographicSize = _targetCamera.orthographicSize;
                }
                else {
                    cameraStackItem.fieldOfView = _targetCamera.fieldOfView;
                }
            }
        }

        private bool SetCameraZoomInternal(float zoom, bool withEvent = true, bool forced = false)
        {
            // Clamping happens before the flag check, so even forced zoom stays within
            // _minSize.._maxSize.
            zoom = Mathf.Clamp(zoom, _minSize, _maxSize);
            if(forced || (_usableFunction & CameraFunction.Zoom) == CameraFunction.Zoom)
            {
                SetCameraZoomImpl(zoom);
               if(withEvent) {
                    onCameraZoomModified?.Invoke(this);
                }
                return true;
            }

            return false;
        }

        private void CameraZoomUpdate() {
            if(!_mouseOnUi && _mouseOnScreen && _mouseOnCamera && _mouseWheelDelta.y != 0f) {
                // Example: size 10, wheel y 1 and _zoomSpeed 0.5 give 10 * (1 - 0.2) = 8; a
                // negative wheel value enlarges instead.
                var zoom = GetCameraZoom() * (1f - _mouseWheelDelta.y * _zoomSpeed * ZOOM_MULTIPLIER * 0.1f);
                // This applies the zoom immediately and cancels any eased zoom still in progress.
                SetCameraZoom(zoom, true);
            }
        }

        private void UpdateTransform()
        {
            // The camera copies the target's rotation and sits _distance back along its forward
            // axis. Example: a target at the origin with identity rotation and distance 5 puts the
            // camera at (0,0,-5).
            transform.rotation = _target.rotation;
            transform.position = _target.position - transform.rotation * Vector3.forward * _distance;
        }
        #endregion
        
        #region 公開方法

        public void LockCameraFunction(CameraFunction lockFunction) {
            // Clears the given bits. Example: All (7) with Rotate (2) removed leaves 5, which is
            // Zoom and FocalPoint.
            _usableFunction &= ~lockFunction;
        }
        
        public void UnlockCameraFunction(CameraFunction unlockFunction) {
            _usableFunction |= unlockFunction;
        }

        /// <summary>
        /// Immediate mode cancels any easing and applies at once, moving the camera only if the
        /// Rotate function allowed it. Otherwise a new easing loop starts from the current target
        /// rotation and the previous loop is cancelled.
        /// </summary>
        public void SetCameraRotation(in Quaternion rotation, bool immediately = false, bool forced = false, bool withEvent = true) {
            if(immediately)
            {
                _dampingRotationCts?.Cancel();
                _dampingRotationCts?.Dispose();
                _dampingRotationCts = null;
                if(SetCameraRotationInternal(rotation, withEvent, forced)) {
                    UpdateTransform();
                }
            }
            else {
                // The old source is disposed here and the field replaced, so the old loop's
                // finally sees a different field and does not dispose it again.
                _dampingRotationCts?.Cancel();
                _dampingRotationCts?.Dispose();
                _dampingRotationCts = new CancellationTokenSource();
                DampingRotation(_target.rotation, rotation, _dampingRotationCts, forced, withEvent).Forget();
            }
        }

        public void SetCameraFocalPoint(Vector3 targetPos, bool immediately = false, bool forced = false, bool withEvent = true) {
            if(immediately)
            {
                _dampingPositionCts?.Cancel();
                _dampingPositionCts?.Dispose();
                _dampingPositionCts = null;
                if(SetCameraFocalPointInternal(targetPos, withEvent, forced)) {
                    UpdateTransform();
                }
            }
            else {
                _dampingPositionCts?.Cancel();
                _dampingPositionCts?.Dispose();
                _dampingPositionCts = new CancellationTokenSource();
                DampingPoint(_target.position, targetPos, _dampingPositionCts, forced, withEvent).Forget();
            }
        }

        /// <summary>
        /// Works like SetCameraRotation, but immediate zoom needs no UpdateTransform because it
        /// changes camera properties directly.
        /// </summary>
        public void SetCameraZoom(float zoom, bool immediately = false, bool forced = false, bool withEvent = true) {
            if(immediately)
            {
                _dampingZoomCts?.Cancel();
                _dampingZoomCts?.Dispose();
                _dampingZoomCts = null;
                SetCameraZoomInternal(zoom, withEvent, forced);
            }
            else {
                _dampingZoomCts?.Cancel();
                _dampingZoomCts?.Dispose();
                _dampingZoomCts = new CancellationTokenSource();
                var curr = GetCameraZoom();
                DampingZoom(curr, zoom, _dampingZoomCts, forced, withEvent).Forget();
            }
        }

        /// <summary>
        /// Each frame lerps from the current value toward end by real elapsed seconds times
        /// _rotationDampingSpeed. Example: 0.005 s at 80 gives 0.4 of the remaining angle, while a
        /// 60 fps frame gives about 1.33 and snaps to end. Real time makes easing ignore
        /// Time.timeScale.
        /// </summary>
        private async UniTaskVoid DampingRotation(Quaternion start, Quaternion end, CancellationTokenSource cts, bool forced = false, bool withEvent = true)
        {
            try
            {
                var prevTime = Time.realtimeSinceStartup;
                while(true) {
                    // On the first pass prevTime was just read, so the step is near zero; real
                    // movement starts after the first yield.
                    var delta = (Time.realtimeSinceStartup - prevTime) * _rotationDampingSpeed;
                    // 到底換成 end
                    if(delta > DAMPING_THRESHOLD){
                        start = end;
                    }
                    else {
                        start = Quaternion.Lerp(start, end, delta);
                    }

                    // If the Rotate function becomes locked mid-ease, the loop stops at the last
                    // applied value.
                    if(SetCameraRotationInternal(start, withEvent, forced))
                    {
                        UpdateTransform();
                    }
                    else {
                        break;
                    }


                    // 檢查是否結束
                    if(start == end) {
                        break;
                    }
                    prevTime = Time.realtimeSinceStartup;
                    // Cancelling cts throws OperationCanceledException here, which the catch
                    // swallows.
                    await UniTask.Yield(PlayerLoopTiming.Update, cts.Token);
                }
            }
            catch(OperationCanceledException) {
                // nop.
            }
            finally
            {
                // Clears and disposes the source only if no newer request replaced it; a replaced
                // source was already disposed by the caller.
                if (_dampingRotationCts == cts)
                {
                    _dampingRotationCts = null;
                    cts.Dispose();
                }
            }
        }

        /// <summary>
        /// Same easing as DampingRotation, applied to the focal point and paced by
        /// _positionDampingSpeed. Unity's approximate Vector3 equality is what lets the loop end.
        /// </summary>
        private async UniTaskVoid DampingPoint(Vector3 start, Vector3 end, CancellationTokenSource cts, bool forced = false, bool withEvent = true) {
            try
            {
                var prevTime = Time.realtimeSinceStartup;
                while(true) {
                    var delta = (Time.realtimeSinceStartup - prevTime) * _positionDampingSpeed;
                    if(delta > DAMPING_THRESHOLD){
                        start = end;
                    }
                    else {
                        start = Vector3.Lerp(start, end, delta);
                    }

                    if(SetCameraFocalPointInternal(start, withEvent, forced))
                    {
                        UpdateTransform();
                    }
                    else {
                        break;
                    }

                    if(start == end) {
                        break;
                    }

                    prevTime = Time.realtimeSinceStartup;
                    await UniTask.Yield(PlayerLoopTiming.Update, cts.Token);
                }

                return;
            }
            catch(OperationCanceledException) {
                // nop.
            }
            finally
            {
                if (_dampingPositionCts == cts)
                {
                    _dampingPositionCts = null;
                    cts.Dispose();
                }
            }
        }

        /// <summary>
        /// Eases zoom with _positionDampingSpeed. Each step is clamped by SetCameraZoomInternal but
        /// start is not, so a target outside the bounds is followed to the end while the camera
        /// stays at the limit.
        /// </summary>
        private async UniTaskVoid DampingZoom(float start, float end, CancellationTokenSource cts, bool forced = false, bool withEvent = true) {
            try
            {
                var prevTime = Time.realtimeSinceStartup;
                while(true) {
                    var delta = (Time.realtimeSinceStartup - prevTime) * _positionDampingSpeed;
                    if(delta > DAMPING_THRESHOLD){
                        start = end;
                    }
                    else {
                        start = Mathf.Lerp(start, end, delta);
                    }

                    if(!SetCameraZoomInternal(start, withEvent, forced)) {
                        break;
                    }

                    if(start == end) {
                        break;
                    }

                    prevTime = Time.realtimeSinceStartup;
                    await UniTask.Yield(PlayerLoopTiming.Update, cts.Token);
                }
            }
            catch(OperationCanceledException) {
                // nop.
            }
            finally
            {
                if (_dampingZoomCts == cts)
                {
                    _dampingZoomCts = null;
                    cts.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the value that the zoom setters change: orthographic size or field of view in
        /// degrees, depending on projection.
        /// </summary>
        public float GetCameraZoom() {
            if(_targetCamera.orthographic) {
                return _targetCamera.orthographicSize;
            }
            else {
                return _targetCamera.fieldOfView;
            }
        }

        #endregion

        #region 骨幹函數
        /// <summary>
        /// Bit flags; All equals Zoom | Rotate | FocalPoint.
        /// </summary>
        [Flags]
        public enum CameraFunction {
            None = 0,
            Zoom = 1,
            Rotate = 2,
            FocalPoint = 4,
            All = 7
        }

        /// <summary>
        /// Copies tuning values only; the target, cameras, key bindings, function mask and locks
        /// are left as they are.
        /// </summary>
        public void CopyParams(CameraOrbitZoom other) {
            #region 暴露參數
            _distance = other._distance;
            _maxSize = other._maxSize;
            _minSize = other._minSize;

            _horizontalRotSpeed = other._horizontalRotSpeed;
            _verticalRotSpeed = other._verticalRotSpeed;
            _zoomSpeed = other._zoomSpeed;
            _dragSpeed = other._dragSpeed;

            _rotationDampingStyle = other._rotationDampingStyle;
            _rotationDampingTime = other._rotationDampingTime;
            _rotationDampingSpeed = other._rotationDampingSpeed;
            _positionDampingStyle = other._positionDampingStyle;
            _positionDampingTime = other._positionDampingTime;
            _positionDampingSpeed = other._positionDampingSpeed;
            #endregion
        }

        /// <summary>
        /// Cancels all easing, then copies the other controller's focal position, rotation and zoom
        /// through the non-forced setters, so locked functions are skipped. The camera transform
        /// follows on the next LateUpdate that is not skipped.
        /// </summary>
        public void SyncOtherCameraController(CameraOrbitZoom other, bool withEvent = true) {
            _dampingRotationCts?.Cancel();
            _dampingRotationCts?.Dispose();
            _dampingRotationCts = null;
            _dampingPositionCts?.Cancel();
            _dampingPositionCts?.Dispose();
            _dampingPositionCts = null;
            _dampingZoomCts?.Cancel();
            _dampingZoomCts?.Dispose();
            _dampingZoomCts = null;
            {
                var pos = other._target.position;
                SetCameraFocalPointInternal(in pos, withEvent);
                var rot = other._target.rotation;
                SetCameraRotationInternal(in rot, withEvent);
                var zoom = other._targetCamera.orthographic ? other._targetCamera.orthographicSize : other._targetCamera.fieldOfView;
                SetCameraZoomInternal(zoom, withEvent);
            }
        }

        /// <summary>
        /// Position-only variant of SyncOtherCameraController; here too, the camera transform
        /// updates on the next LateUpdate.
        /// </summary>
        public void SyncFocalPosition(CameraOrbitZoom other, bool withEvent = true) {
            _dampingPositionCts?.Cancel();
            _dampingPositionCts?.Dispose();
            _dampingPositionCts = null;
            var pos = other._target.position;
            SetCameraFocalPointInternal(in pos, withEvent);
        }

        public void SyncFocalRotation(CameraOrbitZoom other, bool withEvent = true) {
            _dampingRotationCts?.Cancel();
            _dampingRotationCts?.Dispose();
            _dampingRotationCts = null;
            var rot = other._target.rotation;
            SetCameraRotationInternal(in rot, withEvent);
        }

        /// <summary>
        /// Reads whichever value matches the other camera's projection and applies it to this
        /// camera's own projection, clamped to this controller's bounds.
        /// </summary>
        public void SyncZoom(CameraOrbitZoom other, bool withEvent = true) {
            _dampingZoomCts?.Cancel();
            _dampingZoomCts?.Dispose();
            _dampingZoomCts = null;
            var zoom = other._targetCamera.orthographic ? other._targetCamera.orthographicSize : other._targetCamera.fieldOfView;
            SetCameraZoomInternal(zoom, withEvent);
        }
        #endregion
    }
}
