/*
 * Keeps process-wide allocate, deallocate and copy delegates, and the native array types get all
 * their unmanaged memory through them. Nothing native can be allocated until SetAllocateFunction
 * has been called. Each delegate can be set once and cleared by passing null, after which another
 * can be set. Allocate, Deallocate and Memcpy check their arguments, throw when their delegate is
 * missing, and turn a zero address from the allocator into OutOfMemoryException. The reflection
 * helpers pull the backing array out of List<T> and TalmeroObservableList<T>, so pinned arrays can
 * use list storage without copying.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Talmero.Core
{
    public static class TalmeroNativeArrayHelper
    {
        internal class ListPrivateFieldAccess<T>
        {
            internal T[] _items;
            internal int _size;
            internal int _version;
        }

        internal class ObservableListPrivateFieldAccess<T>
        {
            internal T[] _items;
        }

        /// <summary>
        /// The allocator receives the element count and the element size as separate values, not a
        /// byte total.
        /// </summary>
        static Func<int, int, nint> _allocateFunc;
        static Action<nint> _deallocateFunc;
        static Action<nint, nint, int, int> _memcpyAction;


        public static bool IsAllocateFunctionSet => _allocateFunc != null;

        public static bool IsDeallocateFunctionSet => _deallocateFunc != null;

        public static bool IsMemcpyFunctionSet => _memcpyAction != null;

        public static void SetAllocateFunction(Func<int, int, nint> func)
        {
            // Set once, because memory from one allocator must be freed by the matching
            // deallocator. Null clears it, so that another may be set.
            if (_allocateFunc != null && func != null)
            {
                throw new InvalidOperationException("Allocate function is already set. It cannot be changed after the first assignment.");
            }
            _allocateFunc = func;
        }
        public static void SetDeallocateFunction(Action<nint> func)
        {
            // The same once-only rule as the allocator applies: a second non-null function throws,
            // and null clears.
            if (_deallocateFunc != null && func != null)
            {
                throw new InvalidOperationException("Deallocate function is already set. It cannot be changed after the first assignment.");
            }
            _deallocateFunc = func;
        }
        public static void SetMemcpyFunction(Action<nint, nint, int, int> func)
        {
            if (_memcpyAction != null && func != null)
            {
                throw new InvalidOperationException("Memcpy function is already set. It cannot be changed after the first assignment.");
            }
            _memcpyAction = func;
        }


        unsafe public static nint Allocate<T>(int length) where T : unmanaged
        {
            if (length <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(length), "Length must be greater than zero.");
            }
            if (_allocateFunc == null)
            {
                throw new InvalidOperationException("Allocate function is not set.");
            }

            // sizeof(T) is passed as the element size, so Allocate<int>(10) asks for 10 elements
            // of 4 bytes.
            nint ptr = _allocateFunc(length, sizeof(T));
            if (ptr == nint.Zero)
            {
                throw new OutOfMemoryException("Failed to allocate memory.");
            }
            return ptr;
        }
        public static nint Allocate(int length, int sizeOf)
        {
            if (length <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(length), "Length must be greater than zero.");
            }
            if (sizeOf <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(sizeOf), "Size of type must be greater than zero.");
            }
            if (_allocateFunc == null)
            {
                throw new InvalidOperationException("Allocate function is not set.");
            }

            // The native array types call this with sizeof of either the element or a row header.
            nint ptr = _allocateFunc(length, sizeOf);
            if (ptr == nint.Zero)
            {
                throw new OutOfMemoryException("Failed to allocate memory.");
            }
            return ptr;
        }

        public static void Deallocate(nint ptr)
        {
            // A zero pointer is refused here, so the delegate only ever receives nonzero pointers.
            if (ptr == nint.Zero)
            {
                throw new ArgumentNullException(nameof(ptr), "Pointer cannot be null.");
            }
            if (_deallocateFunc == null)
            {
                throw new InvalidOperationException("Deallocate function is not set.");
            }
            _deallocateFunc(ptr);
        }

        unsafe public static void Deallocate<T>(T* ptr) where T : unmanaged
        {
            if (ptr == null)
            {
                throw new ArgumentNullException("Pointer cannot be null.");
            }
            if (_deallocateFunc == null)
            {
                throw new InvalidOperationException("Deallocate function is not set.");
            }

            _deallocateFunc((nint)ptr);
        }

        /// <summary>
        /// Arguments run source, destination, element count, element size. This overload checks
        /// only the two counts; the generic one below also checks both pointers.
        /// </summary>
        public static void Memcpy(nint src, nint dst, int length, int sizeOf)
        {
            if (length <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(length), "Length must be greater than zero.");
            }
            if (sizeOf <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(sizeOf), "Size of type must be greater than zero.");
            }
            if (_memcpyAction == null)
            {
                throw new InvalidOperationException("Memcpy function is not set.");
            }
            _memcpyAction(src, dst, length, sizeOf);
        }
        unsafe public static void Memcpy<T>(T* src, T* dest, int length) where T : unmanaged
        {
            if (dest == null)
            {
                throw new ArgumentNullException(nameof(dest), "Destination pointer cannot be null.");
            }
            if (src == null)
            {
                throw new ArgumentNullException(nameof(src), "Source pointer cannot be null.");
            }
            if (length <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(length), "Length must be greater than zero.");
            }
            if (_memcpyAction == null)
            {
                throw new InvalidOperationException("Memcpy function is not set.");
            }
            // The element size comes from sizeof(T), so length counts elements, not bytes.
            _memcpyAction((nint)src, (nint)dest, length, sizeof(T));
        }

        #region extract array
        // List<T>와 TalmeroObservableList<T>에서 원형 배열 _items을 추출해냄.

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static T[] ExtractArrayFromList<T>(List<T> list) //<- AggressiveInlining
        {
            if (list == null)
            {
                return null;
            }

            // Reads List<T>'s private _items field, which is the list's own storage and not a
            // copy. Its length is the capacity, which can exceed Count: for example, 5 items in an
            // array of 8. Once the list grows past its capacity it moves to a new array, and the
            // array returned here stops following it.
            var fieldInfo = list.GetType().GetField("_items", BindingFlags.NonPublic | BindingFlags.Instance);
            return (T[])fieldInfo.GetValue(list);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static T[] ExtractArrayFromList<T>(TalmeroObservableList<T> list) //<- AggressiveInlining
        {
            if (list == null)
            {
                return null;
            }

            // Takes two steps: the observable list's private _items field is read as a List<T>,
            // and that list's array is then extracted by the overload above.
            var fieldInfo = list.GetType().GetField("_items", BindingFlags.NonPublic | BindingFlags.Instance);
            return ExtractArrayFromList((List<T>)fieldInfo.GetValue(list));
        }

        #endregion


        #region list as

        internal static T As<T>(object from) where T : class
        {
            // A null argument passes through as null; any other object that is not a T throws
            // InvalidCastException.
            return (T)from;
        }

        internal static int SafeLength<T>(IList<T> list)
        {
            // A null list counts as empty instead of throwing.
            if (list == null)
            {
                return 0;
            }
            return list.Count;
        }
        #endregion
    }
}
