using System;
using System.Collections.Generic;

namespace Talmero.Core
{
    /// <summary>
    /// Device-independent key codes. Int-backed and dense: InputHelper sizes its arrays by the
    /// largest value.
    /// </summary>
    public enum TalmeroKeyCode
    {
        None = 0,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Escape, Tab, CapsLock, LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
        Space, Backspace, Return, Delete, Insert, Home, End, PageUp, PageDown,
        UpArrow, DownArrow, LeftArrow, RightArrow,
        Keypad0, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        Mouse0, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }

    public enum TalmeroMouseButton
    {
        None = 0,
        Left,
        Right,
        Middle,
        Button3,
        Button4,
        Button5,
        Button6,
    }

    /// <summary>
    /// Down on the frame a key or button goes down, Held on each frame after while it stays down,
    /// Up on the frame it is released.
    /// </summary>
    public enum TalmeroInputStatus
    {
        Down,
        Held,
        Up,
    }

    /// <summary>
    /// The device layer that TalmeroInput links to.
    /// </summary>
    public interface ITalmeroInput
    {
        event Action<TalmeroKeyCode, TalmeroInputStatus> keyEvents;
        event Action<TalmeroMouseButton, TalmeroInputStatus, Vector2i> mouseButtonEvents;
        event Action<Vector2i, Vector2i> mouseMoveEvents;
        event Action<Vector2f, Vector2i> mouseWheelEvents;
        bool MouseOverUI { get; }
        Vector2i MousePosition { get; }
    }

    /// <summary>
    /// Maps keys and mouse buttons to a handler's function keys, and to and from its saved form.
    /// </summary>
    public interface IKeyMapper
    {
        int GetFunctionKey(TalmeroKeyCode keyCode);
        int GetFunctionKey(TalmeroMouseButton mouseButton);
        Dictionary<string, string> GetStringMapper();
        bool LoadFromStringMapper(Dictionary<string, string> mapper);
    }
}
