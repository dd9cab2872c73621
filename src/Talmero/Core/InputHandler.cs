/*
 * Pairs a named handler with its key mapper and four callbacks for key, mouse button, wheel and
 * pointer movement input; the constructor rejects an empty name or a null mapper.
 */
using System;

namespace Talmero.Core
{
    class InputHandler
    {
        public Action<int, TalmeroInputStatus> keyInputEvent;
        public Action<int, TalmeroInputStatus, Vector2i> mouseInputEvent;
        public Action<Vector2f, Vector2i> wheelInputEvent;
        public Action<Vector2i, Vector2i> mouseMoveEvent;

        public InputHandler(string handlerName, IKeyMapper keyMapper)
        {
            if (string.IsNullOrEmpty(handlerName))
            {
                throw new ArgumentNullException(nameof(handlerName));
            }

            if (keyMapper == null)
            {
                throw new ArgumentNullException(nameof(keyMapper));
            }

            HandlerName = handlerName;
            KeyMapper = keyMapper;
        }

        public string HandlerName { get; private set; }

        public IKeyMapper KeyMapper { get; private set; }

        /// <summary>
        /// Drops every subscriber at once, leaving all four callbacks null.
        /// </summary>
        public void ClearAction()
        {
            keyInputEvent = null;
            mouseInputEvent = null;
            wheelInputEvent = null;
            mouseMoveEvent = null;
        }
    }
}
