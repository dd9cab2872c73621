/*
 * Routes key, mouse-button, wheel and mouse-move events from one linked ITalmeroInput to named
 * InputHandler objects. A handler is first registered with RegisterInputHandler, receives nothing
 * until ActivateInputHandler is called, and while the whitelist is non-empty only active handlers
 * that are also whitelisted receive events. For each incoming event, a name list for that event
 * kind is rebuilt, each name is looked up again, and the handler is called inside a try/catch, so
 * a failing callback is logged and the remaining handlers still run. Key and button codes pass
 * through the handler's KeyMapper to an int function key. Most public members do nothing (or
 * return false or empty) while UseInputSystem is false.
 */
using System;
using System.Collections.Generic;

namespace Talmero.Core
{
    /// <summary>
    /// Mediのインプットシステム
    /// </summary>
    public static class TalmeroInput
    {
        #region 変数
        
        /// <summary>使用するかのフラグ</summary>
        private static bool _useInputSystem = true;
        
        /// <summary>リンクしてるインプットシステム</summary>
        private static ITalmeroInput _inputSystem = null;
        
        /// <summary>全InputHandler</summary>
        private static Dictionary<string, InputHandler> _inputHandlers = new Dictionary<string, InputHandler>();
        
        /// <summary>アクティブなInputHandler</summary>
        private static Dictionary<string, InputHandler> _activateInputHandler = new Dictionary<string, InputHandler>();
        
        /// <summary>ホワイトリスト</summary>
        private static HashSet<string> _inputWhiteList = new HashSet<string>();

        /// <summary>一時的なハンドラリスト</summary>
        private static List<string> _tempMouseButtonHandlerList = new List<string>(20);

        /// <summary>一時的なハンドラリスト</summary>
        private static List<string> _tempKeyHandlerList = new List<string>(20);
        
        /// <summary>一時的なハンドラリスト</summary>
        private static List<string> _tempWheelHandlerList = new List<string>(20);
        
        /// <summary>一時的なハンドラリスト</summary>
        private static List<string> _tempMouseMoveHandlerList = new List<string>(20);
        
        #endregion

        #region インターフェース
        
        /// <summary>
        /// インプットシステムにリンクする
        /// </summary>
        /// <param name="input">インプットシステム</param>
        public static void LinkToInputSystem(ITalmeroInput input)
        {
            // Detaching first means relinking to a new system releases the old one; passing null
            // therefore just leaves the class unlinked.
            Unlink();

            if (input == null)
                return;
            
            _inputSystem = input;
            
            // Removing before adding leaves exactly one subscription of each callback even if this
            // object already had them attached, because removing a delegate that is not subscribed
            // does nothing.
            _inputSystem.keyEvents -= OnKeyEvent;
            _inputSystem.keyEvents += OnKeyEvent;
            
            _inputSystem.mouseButtonEvents -= OnMouseEvent;
            _inputSystem.mouseButtonEvents += OnMouseEvent;
            
            _inputSystem.mouseWheelEvents -= OnMouseWheelEvent;
            _inputSystem.mouseWheelEvents += OnMouseWheelEvent;
            
            _inputSystem.mouseMoveEvents -= OnMouseMoveEvent;
            _inputSystem.mouseMoveEvents += OnMouseMoveEvent;
        }

        /// <summary>
        /// リンクを解除する
        /// </summary>
        public static void Unlink()
        {
            // Calling Unlink while nothing is linked is a no-op.
            if (_inputSystem == null)
                return;
            
            _inputSystem.keyEvents -= OnKeyEvent;
            _inputSystem.mouseButtonEvents -= OnMouseEvent;
            _inputSystem.mouseWheelEvents -= OnMouseWheelEvent;
            _inputSystem.mouseMoveEvents -= OnMouseMoveEvent;

            // After this, IsLinked and IsMouseOverUI report false until LinkToInputSystem is
            // called with a non-null system.
            _inputSystem = null;
        }

        /// <summary>
        /// リンクしてるかどうか
        /// </summary>
        public static bool IsLinked => _inputSystem != null;
        
        /// <summary>
        /// インプットシステムを使用するか
        /// </summary>
        public static bool UseInputSystem
        {
            // The flag is read on each public call, so setting it to false keeps existing
            // registrations. The event callbacks below do not read it, so a linked system keeps
            // delivering to handlers that are already active.
            get => _useInputSystem;
            set => _useInputSystem = value;
        }
        
        #endregion
        
        #region ユーティリティ

        /// <summary>
        /// 一時的なハンドラリストを作成する
        /// </summary>
        /// <param name="tempHandlerList">一時的なハンドラリスト</param>
        private static void InitTempHandlerList(List<string> tempHandlerList)
        {
            // The list is cleared and refilled on every event instead of being reallocated. With
            // active {A, B} and whitelist {B, C}, the result is [B]: C is skipped because it is
            // not active. With an empty whitelist, the result is [A, B]. Order follows set or
            // dictionary enumeration.
            tempHandlerList.Clear();
            if (_inputWhiteList.Count > 0)
            {
                foreach (var handlerName in _inputWhiteList)
                {
                    // ホワイトリストに登録されているものだけ処理する
                    if (_activateInputHandler.ContainsKey(handlerName))
                    {
                        tempHandlerList.Add(handlerName);
                    }
                }
            }
            else
            {
                foreach (var kvp in _activateInputHandler)
                {
                    tempHandlerList.Add(kvp.Key);
                }
            }
        }
        
        #endregion

        #region インプットのコールバック

        /// <summary>
        /// キーイベントの処理
        /// </summary>
        /// <param name="keyCode">キーコード</param>
        /// <param name="status">ON/OFF</param>
        /// <param name="name">ハンドラ名</param>
        /// <param name="handler">ハンドラ</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void KeyEventImpl(TalmeroKeyCode keyCode, TalmeroInputStatus status, string name, InputHandler handler)
        {
            try
            {
                // The mapper turns the raw key into this handler's own function-key number; -1
                // means the key is not mapped for this handler, so its callback is not called.
                // Exceptions from the mapper or the callback both land in the catch.
                var originalKeyType = handler.KeyMapper.GetFunctionKey(keyCode);
            
                if (originalKeyType == -1)
                    return;
            
                // A handler whose key action was never set, or was cleared, has a null delegate
                // and is silently skipped.
                handler.keyInputEvent?.Invoke(originalKeyType, status);
            }
            catch (Exception e)
            {
                TalmeroDebug.LogError($"InputHandler '{name}' keyInputEvent error: {e}");
            }
        }
        
        /// <summary>
        /// キーイベント
        /// </summary>
        /// <param name="keyCode">キーコード</param>
        /// <param name="status">ボタンの状態</param>
        private static void OnKeyEvent(TalmeroKeyCode keyCode, TalmeroInputStatus status)
        {
            // Dispatch walks a copied name list rather than the active dictionary, so a callback
            // may activate or deactivate handlers without invalidating the enumeration. Each event
            // kind has its own list, so dispatching one kind does not overwrite another kind's
            // list.
            InitTempHandlerList(_tempKeyHandlerList);
            foreach (var handlerName in _tempKeyHandlerList)
            {
                // Looking the name up again skips a handler that an earlier callback in this same
                // dispatch deactivated.
                if (_activateInputHandler.TryGetValue(handlerName, out var handler))
                {
                    KeyEventImpl(keyCode, status, handlerName, handler);
                }
            }
        }
        
        /// <summary>
        /// ボタンイベントの処理
        /// </summary>
        /// <param name="mouseButton">マウスボタン</param>
        /// <param name="status">ON/OFF</param>
        /// <param name="mousePos">マウス座標</param>
        /// <param name="name">ハンドラ名</param>
        /// <param name="handler">ハンドラ</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void MouseEventImpl(TalmeroMouseButton mouseButton, TalmeroInputStatus status, Vector2i mousePos, string name, InputHandler handler)
        {
            try
            {
                // Mouse buttons use the same mapper as keys, through the overload for button
                // values; -1 again means unmapped.
                var originalKeyType = handler.KeyMapper.GetFunctionKey(mouseButton);
            
                if (originalKeyType == -1)
                    return;
            
                handler.mouseInputEvent?.Invoke(originalKeyType, status, mousePos);
            }
            catch (Exception e)
            {
                TalmeroDebug.LogError($"InputHandler '{name}' mouseInputEvent error: {e}");
            }
        }
        
        /// <summary>
        /// マウスボタンイベント
        /// </summary>
        /// <param name="mouseButton">マウスボタン</param>
        /// <param name="status">ボタンの状態</param>
        /// <param name="mousePos">マウス座標</param>
        private static void OnMouseEvent(TalmeroMouseButton mouseButton, TalmeroInputStatus status, Vector2i mousePos)
        {
            InitTempHandlerList(_tempMouseButtonHandlerList);
            foreach (var handlerName in _tempMouseButtonHandlerList)
            {
                if (_activateInputHandler.TryGetValue(handlerName, out var handler))
                {
                    MouseEventImpl(mouseButton, status, mousePos, handlerName, handler);
                }
            }
        }

        /// <summary>
        /// マウスホイールイベントの処理
        /// </summary>
        /// <param name="wheelDelta">ホイールの移動量</param>
        /// <param name="mousePos">マウス座標</param>
        /// <param name="name">ハンドラ名</param>
        /// <param name="handler">ハンドラ</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void MouseWheelEventImpl(Vector2f wheelDelta, Vector2i mousePos, string name, InputHandler handler)
        {
            try
            {
                // Wheel and move events bypass the key mapper, so every receiving handler gets the
                // raw delta and positions.
                handler.wheelInputEvent?.Invoke(wheelDelta, mousePos);
            }
            catch (Exception e)
            {
                TalmeroDebug.LogError($"InputHandler '{name}' wheelInputEvent error: {e}");
            }
        }
        
        /// <summary>
        /// マウスホイールイベント
        /// </summary>
        /// <param name="wheelDelta">ホイールの移動量</param>
        /// <param name="mousePos">マウス座標</param>
        private static void OnMouseWheelEvent(Vector2f wheelDelta, Vector2i mousePos)
        {
            InitTempHandlerList(_tempWheelHandlerList);
            foreach (var handlerName in _tempWheelHandlerList)
            {
                if (_activateInputHandler.TryGetValue(handlerName, out var handler))
                {
                    MouseWheelEventImpl(wheelDelta, mousePos, handlerName, handler);
                }
            }
        }
        
        /// <summary>
        /// マウス移動イベントの処理
        /// </summary>
        /// <param name="prevPos">前のマウス座標</param>
        /// <param name="currPos">現在のマウス座標</param>
        /// <param name="name">ハンドラ名</param>
        /// <param name="handler">ハンドラ</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void MouseMoveEventImpl(Vector2i prevPos, Vector2i currPos, string name, InputHandler handler)
        {
            try
            {
                handler.mouseMoveEvent?.Invoke(prevPos, currPos);
            }
            catch (Exception e)
            {
                TalmeroDebug.LogError($"InputHandler '{name}' mouseMoveEvent error: {e}");
            }
        }
        
        /// <summary>
        /// マウス移動イベント
        /// </summary>
        /// <param name="prevPos">前のマウス座標</param>
        /// <param name="currPos">現在のマウス座標</param>
        private static void OnMouseMoveEvent(Vector2i prevPos, Vector2i currPos)
        {
            InitTempHandlerList(_tempMouseMoveHandlerList);
            foreach (var handlerName in _tempMouseMoveHandlerList)
            {
                if (_activateInputHandler.TryGetValue(handlerName, out var handler))
                {
                    MouseMoveEventImpl(prevPos, currPos, handlerName, handler);
                }
            }
        }

        #endregion

        #region ホワイトリスト
        
        /// <summary>
        /// ホワイトリストを全クリアする
        /// </summary>
        public static void ClearWhiteList()
        {
            // Whitelist edits are ignored while the input system is disabled.
            if (!UseInputSystem)
                return;
            
            _inputWhiteList.Clear();
        }

        /// <summary>
        /// ホワイトリストに入力ハンドラ名を追加する
        /// </summary>
        /// <param name="handlerName">ハンドラ名</param>
        public static void AddWhiteList(string handlerName)
        {
            if (!UseInputSystem)
                return;
            
            // Null or empty names are ignored rather than rejected.
            if (string.IsNullOrEmpty(handlerName))
                return;

            // Only registered names can be whitelisted, but activation is not required. A
            // whitelisted handler that is inactive still receives nothing until it is activated.
            if (!_inputHandlers.ContainsKey(handlerName))
            {
                throw new ArgumentException("There is no InputHandler with name '" + handlerName + "'");
            }

            _inputWhiteList.Add(handlerName);
        }
        /// <summary>
        /// ホワイトリストから入力ハンドラ名を削除する
        /// </summary>
        /// <param name="handlerName">ハンドラ名</param>
        public static void RemoveWhiteList(string handlerName)
        {
            if (!UseInputSystem)
                return;
            
            if (string.IsNullOrEmpty(handlerName))
                return;
            
            // Removing an absent name does nothing. Removing the last name empties the whitelist,
            // which restores delivery to every active handler.
            _inputWhiteList.Remove(handlerName);
        }
        
       
        /// <summary>
        /// 入力ハンドラ名がホワイトリストに登録されているかどうか
        /// </summary>
        /// <param name="handlerName">ハンドラ名</param>
        /// <returns>trueでホワイトリストに登録されている</returns>
        public static bool IsInWhiteList(string handlerName)
        {
            if (!UseInputSystem)
                return false;
            
            if (string.IsNullOrEmpty(handlerName))
                return false;
            
            return _inputWhiteList.Contains(handlerName);
        }
        
        #endregion

        #region 入力ハンドラを登録

        /// <summary>
        /// 入力ハンドラを登録する
        /// </summary>
        /// <param name="name">ハンドラ名</param>
        /// <param name="keyMapper">キーマッパー</param>
        internal static void RegisterInputHandler(string name, IKeyMapper keyMapper)
        {
            // While disabled, registration is skipped silently. A handler skipped this way stays
            // unregistered, so after enabling, Activate and SetInputActions throw
            // ArgumentException for its name.
            if (!UseInputSystem)
                return;
            
            if (string.IsNullOrEmpty(name))
            {
                // An empty name is also reported as ArgumentNullException.
                throw new ArgumentNullException(nameof(name));
            }

            if (keyMapper == null)
            {
                throw new ArgumentNullException(nameof(keyMapper));
            }

            // Names are unique; a second registration under the same name throws instead of
            // replacing the first handler.
            if (_inputHandlers.ContainsKey(name))
            {
                throw new ArgumentException("There is already InputHandler with name '" + name + "'");
            }

            var newHandler = new InputHandler(name, keyMapper);

            _inputHandlers.Add(name, newHandler);
        }

        /// <summary>
        /// 入力を受け付ける
        /// </summary>
        /// <param name="name">ハンドラ名</param>
        public static void ActivateInputHandler(string name)
        {
            if (!UseInputSystem)
                return;
            
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            // Activation requires prior registration. An unknown name throws, while an already
            // active name returns quietly at the next check.
            if (!_inputHandlers.TryGetValue(name, out var handler))
            {
                throw new ArgumentException("There is no InputHandler with name '" + name + "'");
            }
            
            if (_activateInputHandler.ContainsKey(name))
                return;

            _activateInputHandler.Add(name, handler);
        }
        
        /// <summary>
        /// 入力を受け付けないようにする
        /// </summary>
        /// <param name="name">ハンドラ名</param>
        public static void DeactivateInputHandler(string name)
        {
            if (!UseInputSystem)
                return;
            
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            // Unlike activation, no registration check is made here; removing an unknown or
            // inactive name is a no-op.
            _activateInputHandler.Remove(name);
        }
        
        /// <summary>
        /// 入力ハンドラがアクティブかどうか
        /// </summary>
        /// <param name="name">ハンドラ名</param>
        /// <returns>trueでアクティブになっている</returns>
        public static bool IsInputHandlerActivated(string name)
        {
            if (!UseInputSystem)
                return false;
            
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            return _activateInputHandler.ContainsKey(name);
        }
        
        #endregion

        #region 入力ハンドラにデリゲートを設定する

        /// <summary>
        /// 入力ハンドラにデリゲートを設定する
        /// </summary>
        /// <param name="name">ハンドラ名</param>
        /// <param name="keyInputAction">キー入力</param>
        /// <param name="mouseInputAction">マウス押下</param>
        /// <param name="wheelInputAction">ホイール入力</param>
        /// <param name="mouseMoveAction">マウス移動</param>
        public static void SetInputActions(string name
            , Action<int, TalmeroInputStatus> keyInputAction
            , Action<int, TalmeroInputStatus, Vector2i> mouseInputAction
            , Action<Vector2f, Vector2i> wheelInputAction
            , Action<Vector2i, Vector2i> mouseMoveAction)
        {
            if (!UseInputSystem)
                return;
            
            // A null name reaches Dictionary.TryGetValue, which throws ArgumentNullException; an
            // unknown name throws ArgumentException.
            if (!_inputHandlers.TryGetValue(name, out var handler))
            {
                throw new ArgumentException("There is no InputHandler with name '" + name + "'");
            }

            // All four delegates are replaced together, so passing null for one of them clears
            // that callback. Dispatch invokes with ?., so a null callback is skipped.
            handler.keyInputEvent = keyInputAction;
            handler.mouseInputEvent = mouseInputAction;
            handler.wheelInputEvent = wheelInputAction;
            handler.mouseMoveEvent = mouseMoveAction;
        }

        /// <summary>
        /// 登録しているデリゲートを全削除する
        /// </summary>
        /// <param name="name">ハンドラ名</param>
        public static void ClearInputActions(string name)
        {
            if (!UseInputSystem)
                return;
            
            if (!_inputHandlers.TryGetValue(name, out var handler))
            {
                throw new ArgumentException("There is no InputHandler with name '" + name + "'");
            }

            handler.ClearAction();
        }
        #endregion
        
        #region 入力ハンドラの情報を取得する

        /// <summary>
        /// 登録している入力ハンドラ名を取得する
        /// </summary>
        /// <returns>登録している入力ハンドラのイテレータ</returns>
        public static IEnumerable<string> GetAllInputHandlerNames()
        {
            // Because this is an iterator, the flag is checked when enumeration starts, not when
            // the method is called. It enumerates the live key collection, so registering a
            // handler during enumeration throws InvalidOperationException.
            if (!UseInputSystem)
                yield break;
            
            foreach (var keyName in _inputHandlers.Keys)
            {
                yield return keyName;
            }
        }
        
        /// <summary>
        /// アクティブな入力ハンドラを取得する
        /// </summary>
        /// <returns>アクティブな入力ハンドラのイテレータ</returns>
        public static IEnumerable<string> GetActivatedInputHandlerNames()
        {
            if (!UseInputSystem)
                yield break;
            
            foreach (var keyName in _activateInputHandler.Keys)
            {
                yield return keyName;
            }
        }
        
        
        /// <summary>
        /// 非アクティブな入力ハンドラを取得する
        /// </summary>
        /// <returns>非アクティブな入力ハンドラのイテレータ</returns>
        public static IEnumerable<string> GetDeactivatedInputHandlerNames()
        {
            if (!UseInputSystem)
                yield break;
            
            // Yields registered names that are not active, using the same live-collection
            // enumeration as the methods above.
            foreach (var keyName in _inputHandlers.Keys)
            {
                if (!_activateInputHandler.ContainsKey(keyName))
                {
                    yield return keyName;
                }
            }
        }
        
        /// <summary>
        /// ホワイトリストにある入力ハンドラを取得する
        /// </summary>
        /// <returns>ホワイトリストにある入力ハンドラのイテレータ</returns>
        public static IEnumerable<string> GetWhiteList()
        {
            if (!UseInputSystem)
                yield break;
            
            foreach (var keyName in _inputWhiteList)
            {
                yield return keyName;
            }
        }
        #endregion
        
        /// <summary>
        /// マウスカーソルがUI上にあるかどうか
        /// </summary>
        /// <returns>trueでマウスカーソルがUI上にある</returns>
        public static bool IsMouseOverUI()
        {
            // Returns false while unlinked instead of throwing.
            return _inputSystem != null && _inputSystem.MouseOverUI;
        }
    }
}
