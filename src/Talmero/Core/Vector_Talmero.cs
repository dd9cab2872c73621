using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Talmero.Core
{
    /// <summary>
    /// Dense array wrapper. Length counts the live elements, while Capacity is the backing array
    /// size and can be larger.
    /// </summary>
    public class TalmeroVector<I, T> where I : unmanaged, IIndexable
    {
        // 과대평가 된 뷰지만, 빽빽한 배열 어레이 컨테이너방식이 C#이 최적화에 좋다고 판단
        private T[] _array;
        private int _size;

        public TalmeroVector() 
        {
            _array = new T[0];
            _size = 0;
        }

        public TalmeroVector(int capacity)
        {
            _array = new T[capacity];
            _size = 0;
        }

        public TalmeroVector(int size, T fillValue) 
        {
            _array = new T[size];
            _size = size;
            // Every slot is filled, so Length equals Capacity.
            System.Array.Fill(_array, fillValue);
        }

        // T[] array의 Wrapping으로 어레이 타입 z.Length
        public TalmeroVector(T[] array)
        {
            // The array is wrapped, not copied, so changes show in both places.
            _array = array ?? throw new ArgumentNullException(nameof(array));
            _size = array.Length;
        }

        // 벡터로 wrapping된 array 인덱싱 접근(C++ OPERATOR)
        public ref T this[I idx] 
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {   
                int i = idx.ToIndex32();
                // Checks against Length, not Capacity, so reserved slots past the end cannot be
                // reached.
                if (i < 0 || i >= _size)
                { 
                    throw new IndexOutOfRangeException($"Index {i} out of range [0-{_size - 1}]");
                }
                return ref _array[i];
            }
        }

        public int Length => _size;  // 실제 요소 개수
        public int Capacity => _array.Length; // 내부 배열 세팅 사이즈
        /// <summary>
        /// Exposes the whole backing array, including slots past Length.
        /// </summary>
        public T[] Array => _array; 

        // 모자라는 사이즈는 capacity 일 때 리사이즈    
        public void Resize(int newSize, T value)
        {
            EnsureCapacity(newSize);
            if (newSize > _size)
            {   // 초기값 세팅(오버헤드 확인 필요)
                System.Array.Fill(_array, value, _size, newSize - _size);
                _size = newSize;
            }
            else
            {   // 마지막 인덱스 백업
                // Shrinking only lowers Length; the old elements stay in the array.
                _size = newSize;
            }
        }

        // 할당할 메모리 공간이 예약된 capacity 보다 클 때 리사이즈
        public void Reserve(int newCapacity)  
        {
            if (newCapacity > _array.Length)
            {
                T[] newArray = new T[newCapacity];
                // Only the first _size elements are copied into the new array.
                System.Array.Copy(_array, newArray, _size);
                _array = newArray;
            }
        }

        // 벡터 인덱싱 초기화(할당된 배열 힙 메모리 유지)
        public void Clear() 
        {
            _size = 0; 
        }

        // 할당된 capacity 보다 최소 사이즈 min이 크다면 확장, 1~3은 의미가 없어서 4부터 
        private void EnsureCapacity(int min) 
        {
            if (_array.Length < min) 
            {   // 늘리지 않을 시 사이즈가 0일 경우 4로 세팅하고, 그렇지 아니할 경우 2배씩 늘림.
                // Grows from 0 to 4 and then doubles, or jumps straight to min if that is larger,
                // e.g. capacity 4 with min 20 gives 20.
                int newCapacity = _array.Length == 0 ? 4 : _array.Length * 2;

                if (newCapacity < min) 
                    newCapacity = min;

                Reserve(newCapacity); // 정확한 capacity로 재할당
            }
        }
    }
    // 메모리 참조를 위한 벡터
    public class TalmeroVectorRef<I> where I : unmanaged, IIndexable
    {
        private I _invalid;
        private TalmeroVector<I, short> rawReference;
        private Queue<I> invalidReference;

        private TalmeroVectorRef() 
        {
            // Blocks construction without an invalid index value.
            throw new Exception("TalmeroVector must set invalid index");
        }

        public TalmeroVectorRef(I invalidId) 
        {
            _invalid = invalidId;
            rawReference = new();
            invalidReference = new();
        }
    }
}
