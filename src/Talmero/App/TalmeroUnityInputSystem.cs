/*
 * Turns Unity's polled keyboard and mouse state into events. Key codes are translated through an
 * array indexed by the integer value of Unity's KeyCode. A parallel bool array records which keys
 * were down last frame, so GetKey can be turned into Down, Held and Up. Key events are suppressed
 * while a text field is focused; mouse buttons rely on Unity's own per-frame down, held and up
 * queries. StopInput only raises a flag that the loop checks after dispatching a frame, and the
 * _input flag keeps a second loop from starting.
 */
using Talmero.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Talmero.App
{
    /// <summary>
    /// Polls keyboard and mouse once per frame from an async loop started in Start and raises
    /// ITalmeroInput events in a fixed order: prevEvents, keys, mouse buttons, move, wheel,
    /// postEvents.
    /// </summary>
    public class TalmeroUnityInputSystem : MonoBehaviour, ITalmeroInput
    {
        [SerializeField][ReadOnly] bool _initialized;
        [SerializeField][ReadOnly] bool _input;         // is input activated          
        [SerializeField][ReadOnly] bool _inputExit;     // request input exit using StopInput()
        /// <summary>
        /// When true, each dispatched frame is timed with the SnapShotTime timer and the result is
        /// printed.
        /// </summary>
        [SerializeField] bool _printConsumeTime;
        /// <summary>
        /// Applied to the timer at the start of every timed frame, so a change in the Inspector
        /// takes effect on the next frame.
        /// </summary>
        [SerializeField] SnapShotTime.TimeUnit _timeUnit = SnapShotTime.TimeUnit.MilliSeconds;

        /// <summary>
        /// Sampled just before waiting for the next frame, while _currMousePosition is sampled
        /// right after; the two differ when the mouse moved across that frame.
        /// </summary>
        Vector2i _prevMousePosition;
        Vector2i _currMousePosition;
        /// <summary>
        /// Only these keys are polled; each one needs a matching slot in _keyMap.
        /// </summary>
        List<KeyCode> _unityKeyCodes;
        /// <summary>
        /// Values 0 to 6 serve both as Unity mouse button indices and as indices into _mouseMap.
        /// </summary>
        List<int> _unityMouseButtons;
        /// <summary>
        /// Indexed by (int)KeyCode; slots that were never assigned hold the default TalmeroKeyCode.
        /// </summary>
        TalmeroKeyCode[] _keyMap;
        TalmeroMouseButton[] _mouseMap;
        /// <summary>
        /// Indexed by (int)KeyCode; true while the key was seen held on the previous dispatched
        /// frame.
        /// </summary>
        bool[] _keyStatus;

        /// <summary>
        /// Set by OnApplicationFocus(true) and cleared by the loop, which then skips dispatch for
        /// one frame.
        /// </summary>
        bool _applicationFocusActiveFrame;

        public bool InputActivated => _input;

        public bool MouseOverUI => EventSystem.current.IsPointerOverGameObject();

        #region ITalmeroInput
        /// <summary>
        /// Raised with the translated key and Down, Held or Up.
        /// </summary>
        public event System.Action<TalmeroKeyCode, TalmeroInputStatus> keyEvents;
        /// <summary>
        /// Carries the mouse position sampled in the same frame.
        /// </summary>
        public event System.Action<TalmeroMouseButton, TalmeroInputStatus, Vector2i> mouseButtonEvents;
        /// <summary>
        /// Arguments are the previous position, then the current one.
        /// </summary>
        public event System.Action<Vector2i, Vector2i> mouseMoveEvents;
        /// <summary>
        /// Carries the scroll delta converted to Vector2f and the current mouse position.
        /// </summary>
        public event System.Action<Vector2f, Vector2i> mouseWheelEvents;
        /// <summary>
        /// Both events receive this instance: prevEvents before any other event in a dispatched
        /// frame, and postEvents after all of them.
        /// </summary>
        public event System.Action<ITalmeroInput> prevEvents;
        public event System.Action<ITalmeroInput> postEvents;

        public Vector2i MousePosition => _currMousePosition;
        #endregion

        #region MonoBehaviour
        void Start()
        {
            // The loop indexes the key arrays from its first frame, so they must be built before
            // StartInput runs.
            InitInputData();
            StartInput();
        }

        /// <summary>
        /// Empty; all polling happens in the StartInput loop instead.
        /// </summary>
        void Update()
        {
        }
        #endregion

        #region Private Functions        
        void InitInputData()
        {
            if(_initialized)
                return;

            InitUnityKeyCode();
            // Position i here and in _mouseMap must line up, because the loop uses the Unity
            // button number directly as the _mouseMap index.
            _unityMouseButtons = new List<int>
            {
                0,
                1,
                2,
                3,
                4,
                5,
                6
            };

            _mouseMap = new TalmeroMouseButton[]
            {
                TalmeroMouseButton.Left,
                TalmeroMouseButton.Right,
                TalmeroMouseButton.Middle,
                TalmeroMouseButton.Button3,
                TalmeroMouseButton.Button4,
                TalmeroMouseButton.Button5,
                TalmeroMouseButton.Button6,
            };

            // keystatus
            int size = InitKeyMapper();
            // It has the same length as _keyMap, so both can be indexed by (int)KeyCode.
            _keyStatus = new bool[size];
        }

        /// <summary>
        /// Only the keys in this list are polled each frame; a key added here also needs an entry
        /// in InitKeyMapper, or it reports the default TalmeroKeyCode.
        /// </summary>
        void InitUnityKeyCode()
        {
            // 하나의 키에 대해, unity keycode, Talmero KeyCode + 외부에 enum값 제공 
            _unityKeyCodes = new List<KeyCode>
            {
                KeyCode.A, KeyCode.B, KeyCode.C, KeyCode.D, KeyCode.E,
                KeyCode.F, KeyCode.G, KeyCode.H, KeyCode.I, KeyCode.J,
                KeyCode.K, KeyCode.L, KeyCode.M, KeyCode.N, KeyCode.O,
                KeyCode.P, KeyCode.Q, KeyCode.R, KeyCode.S, KeyCode.T,
                KeyCode.U, KeyCode.V, KeyCode.W, KeyCode.X, KeyCode.Y,
                KeyCode.Z, KeyCode.Alpha0, KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3,
                KeyCode.Alpha4, KeyCode.Alpha5, KeyCode.Alpha6, KeyCode.Alpha7, KeyCode.Alpha8,
                KeyCode.Alpha9, KeyCode.F1, KeyCode.F2, KeyCode.F3, KeyCode.F4,
                KeyCode.F5, KeyCode.F6, KeyCode.F7, KeyCode.F8, KeyCode.F9,
                KeyCode.F10, KeyCode.F11, KeyCode.F12, KeyCode.Escape, KeyCode.Tab,
                KeyCode.CapsLock, KeyCode.LeftShift, KeyCode.RightShift, KeyCode.LeftControl, KeyCode.RightControl,
                KeyCode.LeftAlt, KeyCode.RightAlt, KeyCode.Space, KeyCode.Backspace, KeyCode.Return,
                KeyCode.Delete, KeyCode.Insert, KeyCode.Home, KeyCode.End, KeyCode.PageUp,
                KeyCode.PageDown, KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.RightArrow,
                KeyCode.Keypad0, KeyCode.Keypad1, KeyCode.Keypad2, KeyCode.Keypad3, KeyCode.Keypad4,
                KeyCode.Keypad5, KeyCode.Keypad6, KeyCode.Keypad7, KeyCode.Keypad8, KeyCode.Keypad9,
                KeyCode.KeypadPeriod, KeyCode.KeypadDivide, KeyCode.KeypadMultiply, KeyCode.KeypadMinus, KeyCode.KeypadPlus,
                KeyCode.KeypadEnter, KeyCode.KeypadEquals
            };
        }

        int InitKeyMapper()
        {
            // Size is the largest KeyCode integer plus one, so any KeyCode cast to int is a valid
            // index. For example, if the largest value were 509, Size would be 510 and indices 0
            // to 509 would exist.
            int Size = Enum.GetValues(typeof(KeyCode)).Cast<int>().Max() + 1;
            _keyMap = new TalmeroKeyCode[Size];

            //  FromUnity: KeyCode → TalmeroKeyCode,
            _keyMap[(int)KeyCode.A] = TalmeroKeyCode.A; _keyMap[(int)KeyCode.B] = TalmeroKeyCode.B; _keyMap[(int)KeyCode.C] = TalmeroKeyCode.C;
            _keyMap[(int)KeyCode.D] = TalmeroKeyCode.D; _keyMap[(int)KeyCode.E] = TalmeroKeyCode.E; _keyMap[(int)KeyCode.F] = TalmeroKeyCode.F;
            _keyMap[(int)KeyCode.G] = TalmeroKeyCode.G; _keyMap[(int)KeyCode.H] = TalmeroKeyCode.H; _keyMap[(int)KeyCode.I] = TalmeroKeyCode.I;
            _keyMap[(int)KeyCode.J] = TalmeroKeyCode.J; _keyMap[(int)KeyCode.K] = TalmeroKeyCode.K; _keyMap[(int)KeyCode.L] = TalmeroKeyCode.L;
            _keyMap[(int)KeyCode.M] = TalmeroKeyCode.M; _keyMap[(int)KeyCode.N] = TalmeroKeyCode.N; _keyMap[(int)KeyCode.O] = TalmeroKeyCode.O;
            _keyMap[(int)KeyCode.P] = TalmeroKeyCode.P; _keyMap[(int)KeyCode.Q] = TalmeroKeyCode.Q; _keyMap[(int)KeyCode.R] = TalmeroKeyCode.R;
            _keyMap[(int)KeyCode.S] = TalmeroKeyCode.S; _keyMap[(int)KeyCode.T] = TalmeroKeyCode.T; _keyMap[(int)KeyCode.U] = TalmeroKeyCode.U;
            _keyMap[(int)KeyCode.V] = TalmeroKeyCode.V; _keyMap[(int)KeyCode.W] = TalmeroKeyCode.W; _keyMap[(int)KeyCode.X] = TalmeroKeyCode.X;
            _keyMap[(int)KeyCode.Y] = TalmeroKeyCode.Y; _keyMap[(int)KeyCode.Z] = TalmeroKeyCode.Z; _keyMap[(int)KeyCode.Alpha0] = TalmeroKeyCode.Alpha0;
            _keyMap[(int)KeyCode.Alpha1] = TalmeroKeyCode.Alpha1; _keyMap[(int)KeyCode.Alpha2] = TalmeroKeyCode.Alpha2;
            _keyMap[(int)KeyCode.Alpha3] = TalmeroKeyCode.Alpha3; _keyMap[(int)KeyCode.Alpha4] = TalmeroKeyCode.Alpha4;
            _keyMap[(int)KeyCode.Alpha5] = TalmeroKeyCode.Alpha5; _keyMap[(int)KeyCode.Alpha6] = TalmeroKeyCode.Alpha6;
            _keyMap[(int)KeyCode.Alpha7] = TalmeroKeyCode.Alpha7; _keyMap[(int)KeyCode.Alpha8] = TalmeroKeyCode.Alpha8;
            _keyMap[(int)KeyCode.Alpha9] = TalmeroKeyCode.Alpha9; _keyMap[(int)KeyCode.UpArrow] = TalmeroKeyCode.UpArrow;
            _keyMap[(int)KeyCode.LeftArrow] = TalmeroKeyCode.LeftArrow; _keyMap[(int)KeyCode.RightArrow] = TalmeroKeyCode.RightArrow;
            _keyMap[(int)KeyCode.DownArrow] = TalmeroKeyCode.DownArrow; _keyMap[(int)KeyCode.Space] = TalmeroKeyCode.Space;
            _keyMap[(int)KeyCode.Return] = TalmeroKeyCode.Return; _keyMap[(int)KeyCode.Backspace] = TalmeroKeyCode.Backspace;
            _keyMap[(int)KeyCode.Tab] = TalmeroKeyCode.Tab; _keyMap[(int)KeyCode.Escape] = TalmeroKeyCode.Escape;
            _keyMap[(int)KeyCode.Delete] = TalmeroKeyCode.Delete; _keyMap[(int)KeyCode.Insert] = TalmeroKeyCode.Insert;
            _keyMap[(int)KeyCode.Home] = TalmeroKeyCode.Home; _keyMap[(int)KeyCode.End] = TalmeroKeyCode.End;
            _keyMap[(int)KeyCode.PageUp] = TalmeroKeyCode.PageUp; _keyMap[(int)KeyCode.PageDown] = TalmeroKeyCode.PageDown;
            _keyMap[(int)KeyCode.CapsLock] = TalmeroKeyCode.CapsLock; _keyMap[(int)KeyCode.Keypad0] = TalmeroKeyCode.Keypad0;
            _keyMap[(int)KeyCode.Keypad1] = TalmeroKeyCode.Keypad1; _keyMap[(int)KeyCode.Keypad2] = TalmeroKeyCode.Keypad2;
            _keyMap[(int)KeyCode.Keypad3] = TalmeroKeyCode.Keypad3; _keyMap[(int)KeyCode.Keypad4] = TalmeroKeyCode.Keypad4;
            _keyMap[(int)KeyCode.Keypad5] = TalmeroKeyCode.Keypad5; _keyMap[(int)KeyCode.Keypad6] = TalmeroKeyCode.Keypad6;
            _keyMap[(int)KeyCode.Keypad7] = TalmeroKeyCode.Keypad7; _keyMap[(int)KeyCode.Keypad8] = TalmeroKeyCode.Keypad8;
            _keyMap[(int)KeyCode.Keypad9] = TalmeroKeyCode.Keypad9; _keyMap[(int)KeyCode.KeypadPeriod] = TalmeroKeyCode.KeypadPeriod;
            _keyMap[(int)KeyCode.KeypadDivide] = TalmeroKeyCode.KeypadDivide; _keyMap[(int)KeyCode.KeypadMultiply] = TalmeroKeyCode.KeypadMultiply;
            _keyMap[(int)KeyCode.KeypadMinus] = TalmeroKeyCode.KeypadMinus; _keyMap[(int)KeyCode.KeypadPlus] = TalmeroKeyCode.KeypadPlus;
            _keyMap[(int)KeyCode.KeypadEnter] = TalmeroKeyCode.KeypadEnter; _keyMap[(int)KeyCode.KeypadEquals] = TalmeroKeyCode.KeypadEquals;
            _keyMap[(int)KeyCode.F1] = TalmeroKeyCode.F1;
            _keyMap[(int)KeyCode.F2] = TalmeroKeyCode.F2; _keyMap[(int)KeyCode.F3] = TalmeroKeyCode.F3; _keyMap[(int)KeyCode.F4] = TalmeroKeyCode.F4;
            _keyMap[(int)KeyCode.F5] = TalmeroKeyCode.F5; _keyMap[(int)KeyCode.F6] = TalmeroKeyCode.F6; _keyMap[(int)KeyCode.F7] = TalmeroKeyCode.F7;
            _keyMap[(int)KeyCode.F8] = TalmeroKeyCode.F8; _keyMap[(int)KeyCode.F9] = TalmeroKeyCode.F9; _keyMap[(int)KeyCode.F10] = TalmeroKeyCode.F10;
            _keyMap[(int)KeyCode.F11] = TalmeroKeyCode.F11; _keyMap[(int)KeyCode.F12] = TalmeroKeyCode.F12; _keyMap[(int)KeyCode.LeftShift] = TalmeroKeyCode.LeftShift;
            _keyMap[(int)KeyCode.RightShift] = TalmeroKeyCode.RightShift; _keyMap[(int)KeyCode.LeftControl] = TalmeroKeyCode.LeftControl;
            _keyMap[(int)KeyCode.RightControl] = TalmeroKeyCode.RightControl; _keyMap[(int)KeyCode.LeftAlt] = TalmeroKeyCode.LeftAlt;
            _keyMap[(int)KeyCode.RightAlt] = TalmeroKeyCode.RightAlt;

            return Size;
        }

        /// <summary>
        /// Returns true only when the selected object has a focused, editable TMP or legacy
        /// InputField; TMP is checked first, and a missing EventSystem or selection counts as not
        /// typing.
        /// </summary>
        bool IsTypingInInputField()
        {
            var es = EventSystem.current;
            if (es == null)
                return false;

            var selected = es.currentSelectedGameObject;
            if (selected == null)
                return false;

            // TMP InputField (TextMeshPro)
            if (selected.TryGetComponent(out TMPro.TMP_InputField tmpInput))
            {
                return tmpInput.isFocused && !tmpInput.readOnly;
            }

            // Legacy UI InputField
            if (selected.TryGetComponent(out UnityEngine.UI.InputField uiInput))
            {
                return uiInput.isFocused && !uiInput.readOnly;
            }

            return false;
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Has no effect when no loop is running. Otherwise the loop finishes its current frame,
        /// including postEvents, before it exits.
        /// </summary>
        public void StopInput()
        {
            if (!_input) return;
            _inputExit = true;
        }

        /// <summary>
        /// async void: the loop runs detached until StopInput, application lifetime cancellation or
        /// the component's destruction, and exceptions thrown by handlers are not returned to the
        /// caller.
        /// </summary>
        public async void StartInput()
        {
            // This guard stops a second loop from polling the same state. _inputExit is cleared so
            // that a stale request from a previous run cannot end this one at once.
            if (_input) return;
            _input = true;
            _inputExit = false;

            // Created once and reused for every frame the loop dispatches.
            var timer = new SnapShotTime("consume input time");

            while (true)
            {
                // For example, if the mouse is at (100,200) here and at (105,200) after the wait,
                // this frame raises a move event from (100,200) to (105,200).
                _prevMousePosition = new Vector2i(Input.mousePosition.x, Input.mousePosition.y);

                // Resumes at the Initialization phase of the next frame, which comes before any
                // Update in that frame.
                await Cysharp.Threading.Tasks.UniTask.NextFrame(Cysharp.Threading.Tasks.PlayerLoopTiming.Initialization);
                // this == null uses Unity's overloaded equality and becomes true once the
                // component is destroyed. Either condition ends the loop and clears _input.
                if (TalmeroApplication.LifetimeToken.IsCancellationRequested || this == null)
                    break;

                _currMousePosition = new Vector2i(Input.mousePosition.x, Input.mousePosition.y);

                // Skip the first frame after the App regains focus to avoid any phantom mouse movement
                if (_applicationFocusActiveFrame == true)
                {
                    _applicationFocusActiveFrame = false;
                    // Skipping also bypasses the exit check, so a pending StopInput takes effect
                    // on the next frame. The position jump is not reported later, because
                    // _prevMousePosition is sampled again at the top of the loop.
                    continue;
                }

                if (_printConsumeTime)
                {
                    timer.Start();
                    timer.TimeUnitType = _timeUnit;
                }

                // pre event
                EventDispatcher.InvokeAction(prevEvents, this);

                // input activate check
                bool inputBlocked = IsTypingInInputField();

                // keyboard input
                foreach (var keyCode in _unityKeyCodes)
                {
                    // While blocked, GetKey is not consulted, so a held key falls through to the
                    // release branch. For example, holding W and then focusing a field raises W Up
                    // on the next frame, and no Down is raised until the field loses focus.
                    if (!inputBlocked && Input.GetKey(keyCode))
                    {
                        // The first frame a key is seen raises Down; each later frame while it
                        // stays held raises Held.
                        if (_keyStatus[(int)keyCode] == false)
                        {
                            _keyStatus[(int)keyCode] = true;
                            EventDispatcher.InvokeAction(keyEvents, _keyMap[(int)keyCode], TalmeroInputStatus.Down); continue;
                        }
                        EventDispatcher.InvokeAction(keyEvents, _keyMap[(int)keyCode], TalmeroInputStatus.Held); continue;
                    }


                    // Up fires once, on the first frame the key is not held or input is blocked;
                    // after that the status is false and the key stays silent.
                    if (_keyStatus[(int)keyCode] == true)
                    {
                        _keyStatus[(int)keyCode] = false;
                        EventDispatcher.InvokeAction(keyEvents, _keyMap[(int)keyCode], TalmeroInputStatus.Up); continue;
                    }
                }

                // mouse button
                foreach (var mousebutton in _unityMouseButtons)
                {
                    // Mouse buttons ignore inputBlocked. The three queries are independent, so the
                    // same button can raise both Down and Held in one frame.
                    if (Input.GetMouseButtonDown(mousebutton))
                    {
                        EventDispatcher.InvokeAction(mouseButtonEvents, _mouseMap[mousebutton], TalmeroInputStatus.Down, _currMousePosition);
                    }

                    if (Input.GetMouseButton(mousebutton))
                    {
                        EventDispatcher.InvokeAction(mouseButtonEvents, _mouseMap[mousebutton], TalmeroInputStatus.Held, _currMousePosition);
                    }

                    if (Input.GetMouseButtonUp(mousebutton))
                    {
                        EventDispatcher.InvokeAction(mouseButtonEvents, _mouseMap[mousebutton], TalmeroInputStatus.Up, _currMousePosition);
                    }
                }

                // move
                if (_currMousePosition != _prevMousePosition)
                {
                    // Fires only when the two samples differ, so a stationary mouse raises no
                    // event.
                    EventDispatcher.InvokeAction(mouseMoveEvents, _prevMousePosition, _currMousePosition);
                }

                // wheel
                if (Input.mouseScrollDelta.x != 0 || Input.mouseScrollDelta.y != 0)
                {
                    // Fires when either axis of the scroll delta is non-zero, and it is not
                    // blocked by text field focus.
                    EventDispatcher.InvokeAction(mouseWheelEvents, Input.mouseScrollDelta.Convert2f(), _currMousePosition);
                }

                // post event
                EventDispatcher.InvokeAction(postEvents, this);

                // exit input when requested
                if (_input && _inputExit)
                {
                    // The exit is checked after postEvents, so the stopping frame still raises all
                    // its events. The timer print for that frame is skipped.
                    _inputExit = false;
                    break;
                }

                if (_printConsumeTime)
                {
                    // The timer is printed and then stopped on every timed frame, so each
                    // measurement covers one frame's dispatch.
                    timer.Print();
                    timer.Stop();
                }
            }

            // This point is reached after StopInput, lifetime cancellation or destruction;
            // clearing _input lets StartInput start a new loop.
            _input = false;
        }
        #endregion

        void OnApplicationFocus(bool focus)
        {
            if (focus == true)
            {
                // Only regaining focus sets the flag, and the flag covers just the next loop
                // iteration.
                _applicationFocusActiveFrame = true;
            }
        }
    }
}
