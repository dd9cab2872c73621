/*
 * Translates between TalmeroMouseButton and the Mouse0..Mouse6 key codes in both directions, with
 * anything lacking a counterpart converting to None. It also allocates int arrays with one slot
 * per TalmeroKeyCode value, so that a key code can index them directly.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Talmero.Core
{
    public static class InputHelper
    {
        /// <summary>
        /// Largest TalmeroKeyCode value plus one, so every defined code is a valid index; e.g. a
        /// maximum value of 9 gives length 10. Cast&lt;int&gt; unboxes each value, which relies on
        /// the enum being int-backed.
        /// </summary>
        private static int _talmeroKeyCodeLength = Enum.GetValues(typeof(TalmeroKeyCode)).Cast<int>().Max() + 1;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static TalmeroMouseButton Convert(TalmeroKeyCode keyCode)
        {
            switch (keyCode)
            {
                case TalmeroKeyCode.Mouse0:
                    return TalmeroMouseButton.Left;
                case TalmeroKeyCode.Mouse1:
                    return TalmeroMouseButton.Right;
                case TalmeroKeyCode.Mouse2:
                    return TalmeroMouseButton.Middle;
                case TalmeroKeyCode.Mouse3:
                    return TalmeroMouseButton.Button3;
                case TalmeroKeyCode.Mouse4:
                    return TalmeroMouseButton.Button4;
                case TalmeroKeyCode.Mouse5:
                    return TalmeroMouseButton.Button5;
                case TalmeroKeyCode.Mouse6:
                    return TalmeroMouseButton.Button6;
                // Keyboard keys and None all map to TalmeroMouseButton.None.
                default:
                    return TalmeroMouseButton.None;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static TalmeroKeyCode Convert(TalmeroMouseButton mouseButton)
        {
            switch (mouseButton)
            {
                case TalmeroMouseButton.Left:
                    return TalmeroKeyCode.Mouse0;
                case TalmeroMouseButton.Right:
                    return TalmeroKeyCode.Mouse1;
                case TalmeroMouseButton.Middle:
                    return TalmeroKeyCode.Mouse2;
                case TalmeroMouseButton.Button3:
                    return TalmeroKeyCode.Mouse3;
                case TalmeroMouseButton.Button4:
                    return TalmeroKeyCode.Mouse4;
                case TalmeroMouseButton.Button5:
                    return TalmeroKeyCode.Mouse5;
                case TalmeroMouseButton.Button6:
                    return TalmeroKeyCode.Mouse6;
                default:
                    return TalmeroKeyCode.None;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int[] GetTalmeroKeyArray(int initValue = 0)
        {
            int[] array = new int[_talmeroKeyCodeLength];
            Array.Fill(array, initValue);
            return array;
        }
    }
}
