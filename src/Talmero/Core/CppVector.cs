/*
 * Keeps a growable array whose first _size slots are the contents and whose remaining slots are
 * spare capacity. PushBack and the growing Resize overloads go through ReserveAdvanced, which
 * doubles capacity, while Reserve grows to the exact amount requested. Shrinking, Clear and
 * PopBack only lower _size and leave the stored values in place.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Talmero.Core {
    public class CppVector<T> : IEnumerable<T> {
        private T[] _data;
        private int _size;

        public CppVector() {
            _data = new T[0];
            _size = 0;
        }

        /// <summary>
        /// Takes the same capacity as other but copies only its first _size elements.
        /// </summary>
        public CppVector(CppVector<T> other) {
            _data = new T[other._data.Length];
            _size = other._size;
            Array.Copy(other._data, this._data, this._size);
        }

        public CppVector(int size) {
            _data = new T[size];
            _size = size;
        }

        public CppVector(int size, T initValue) {
            this._data = new T[size];
            this._size = size;
            Array.Fill(_data, initValue, 0, this._size);
        }

        /// <summary>
        /// Bounds are checked against capacity, not Size, so spare slots can be read and written.
        /// </summary>
        public T this[int idx] {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get {
                return _data[idx];
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set {
                _data[idx] = value;
            }

        }

        public ref T GetRef(int idx) {
            return ref _data[idx];
        }

        public T Front() {
            return _data[0];
        }

        public T Back() {
            return _data[_size - 1];
        }

        public int Size { get { return _size; } }

        public int Capacity { get { return _data.Length; } }

        public bool Empty { get { return _size == 0; } }

        /// <summary>
        /// Reallocates to exactly Size slots, dropping spare capacity; skipped when the array is
        /// already that size.
        /// </summary>
        public void ShrinkToFit() {
            if (_size == _data.Length) {
                return;
            } else {
                T[] newData = new T[_size];
                Array.Copy(_data, newData, _size);
                this._data = newData;
            }
        }

        public void Clear() {
            this._size = 0;
        }

        /// <summary>
        /// Grows to exactly reserve slots, unlike ReserveAdvanced; a request not above the current
        /// capacity leaves the array alone.
        /// </summary>
        public void Reserve(int reserve) {
            if (_data.Length > reserve) {
                return;
            }

            if (reserve > _data.Length) {
                T[] newData = new T[reserve];
                Array.Copy(_data, newData, _size);
                this._data = newData;
            }
        }

        /// <summary>
        /// Growing exposes the slots beyond the old size with whatever they held, such as values
        /// removed by PopBack or Clear, or default values in newly allocated storage.
        /// </summary>
        public void Resize(int size) {
            if (size < 0) {
                throw new Exception("size must be greater than 0");
            }
            if (size == _size) {
                return;
            }
            if (size > _size) {
                // 【增加】  
                // メモリサイズの判定      
                ReserveAdvanced(size);
                _size = size;
            } else {
                _size = size;
            }
        }

        public void Resize(int size, T init) {
            if (size < 0) {
                throw new Exception("size must be greater than 0");
            }
            if (size == _size) {
                return;
            }
            if (size > _size) {
                ReserveAdvanced(size);
                // Only the newly exposed range, from the old size up to the new size, is filled
                // with init.
                Array.Fill(_data, init, _size, size - _size);
                _size = size;
            } else {
                _size = size;
            }
        }

        public void PushBack(T value) {
            if (_size >= _data.Length) {
                ReserveAdvanced(_size + 1);
            }
            _data[_size] = value;
            _size++;
        }

        public void PopBack() {
            if (_size <= 0) {
                throw new IndexOutOfRangeException("container is empty");
            }
            _size--;
        }

        public IEnumerator<T> GetEnumerator() {
            for (int i = 0; i < _size; i++) {
                yield return _data[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        /// <summary>
        /// Doubles from the current capacity, or from 1 when it is 0, until reserve fits: capacity
        /// 5 and reserve 6 give 10, capacity 0 and reserve 1 give 1. Only the first _size elements
        /// move to the new array.
        /// </summary>
        private void ReserveAdvanced(int reserve) {
            int size = Math.Max(_data.Length, 1);
            while (reserve > size) {
                size *= 2;
            }
            if (_data.Length != size) {
                T[] newData = new T[size];
                Array.Copy(_data, newData, _size);
                this._data = newData;
            }
        }

        public T[] ToArray() {
            T[] other = new T[this._size];
            Array.Copy(this._data, other, this._size);
            return other;
        }
    }
}
