/*
 * Keeps a list in one contiguous array whose length is the capacity and whose first size slots are
 * the contents. Capacity grows in IncreaseCapacity, either by doubling or by a fixed step, up to
 * MAX_CAPACITY. Add and Resize both depend on that growth and return quietly when it can go no
 * further. Shrinking and PopBack only lower size, leaving the values in the array.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talmero.Core {
    public class IndexedList<T> : IDynamicArray<T> {
        private const int BASE_CAPACITY = 100000;
        private const int MIN_CAPACITY = 5000;
        private const int MAX_CAPACITY = 2147483591;

        private T[] array;
        private int capacity;
        private int size;

        public int Length {
            get {
                return size;
            }
        }

        public bool Empty {
            get {
                return size == 0;
            }
        }

        /// <summary>
        /// Step added on each growth; a value of 0 selects doubling instead.
        /// </summary>
        private int capacityBlock = MIN_CAPACITY;

        /// <summary>
        /// Both arguments pass through TalmeroMath.Clamp, capacity with MIN_CAPACITY and
        /// MAX_CAPACITY, the growth step with 0 and MIN_CAPACITY.
        /// </summary>
        public IndexedList(int capacity = BASE_CAPACITY, int increaseCapacity = 0) {
            this.capacity = TalmeroMath.Clamp(capacity, MIN_CAPACITY, MAX_CAPACITY);
            this.capacityBlock = TalmeroMath.Clamp(increaseCapacity, 0, MIN_CAPACITY);
            this.array = new T[this.capacity];
            this.size = 0;
        }

        /// <summary>
        /// Copies the whole backing array, spare slots included, so the copy has the same capacity.
        /// </summary>
        public IndexedList(IndexedList<T> copy) {
            this.capacity = copy.capacity;
            this.capacityBlock = copy.capacityBlock;
            this.array = copy.array.ToArray();
            this.size = copy.size;
        }

        public T this[int index] {
            get {
                return array[index];
            }
            set {
                array[index] = value;
            }
        }

        public ref T GetRef(int idx) {
            return ref array[idx];
        }

        public T Last {
            get {
                return this[Length - 1];
            }
            set {
                this[Length - 1] = value;
            }
        }

        public T First { get => this[0]; set => this[0] = value; }

        /// <summary>
        /// When the array is full and cannot grow, the value is dropped after a log message and
        /// size stays the same.
        /// </summary>
        public void Add(ref T value) {
            if (size == capacity && IncreaseCapacity() == false) {
                TalmeroDebug.Log("capacity to maxIndex");
                return;
            }
            array[size] = value;
            size += 1;
        }

        public void Add(T value) {
            if (this.size == capacity && IncreaseCapacity() == false) {
                TalmeroDebug.Log("capacity to maxIndex");
                return;
            }
            array[size] = value;
            size += 1;
        }

        public void AddRange(IEnumerable<T> values) {
            foreach (var item in values) {
                Add(item);
            }
        }

        public void PushBack(T value) {
            Add(value);
        }

        public void PushBack(ref T value) {
            Add(ref value);
        }

        /// <summary>
        /// Returns the removed value, which stays in the array; on an empty list size stays 0 and
        /// slot 0 is returned.
        /// </summary>
        public T PopBack() {
            if (size > 0) {
                size -= 1;
            }
            return array[size];
        }

        /// <summary>
        /// Past the end, Resize(index) extends the list so the appended value lands exactly at
        /// index. The gap keeps whatever the array held there, default values after growth or
        /// Clear.
        /// </summary>
        public void SetOrAdd(int index, ref T value) {
            var size = Length;
            if (index == size) {
                Add(ref value);
            } else if (index > size) {
                Resize(index);
                PushBack(ref value);
            } else {
                this[index] = value;
            }
        }

        public void SetOrAdd(int index, T value) {
            SetOrAdd(index, ref value);
        }


        /// <summary>
        /// Growing calls IncreaseCapacity until capacity covers newSize; if growth fails at
        /// MAX_CAPACITY first, size is left unchanged. An equal size does nothing.
        /// </summary>
        public void Resize(int newSize) {
            // 増やす場合は更新対象アイテムから要求される分のサイズを更新する
            if (this.size < newSize) {
                while (newSize > capacity) {
                    if (IncreaseCapacity() == false) {
                        return;
                    }
                }
                size = newSize;
            } else if (this.size > newSize) {
                // 減らす場合はサイズを減らすだけ
                this.size = newSize;
            }
            return;

        }

        // 固定数増やすと下振れするので注意
        private bool IncreaseCapacity() {
            // Returns false only once capacity is already MAX_CAPACITY. With step 0 the capacity
            // doubles, 100000 becoming 200000; a capacity above 1073741795 jumps straight to
            // MAX_CAPACITY, since doubling 1073741795 gives 2147483590, still below it. A fixed
            // step that would overshoot also lands on MAX_CAPACITY.
            if (capacity == MAX_CAPACITY) {
                return false;
            }
            if (capacityBlock == 0) {
                if (capacity > 1073741795) {
                    capacity = MAX_CAPACITY;
                } else {
                    capacity *= 2;
                }
            } else {
                if (MAX_CAPACITY - capacityBlock < capacity) {
                    capacity = MAX_CAPACITY;
                } else {
                    capacity += capacityBlock;
                }
            }

            // Only the first size elements move to the new array, so the slots after them start at
            // default values.
            var old = array;
            array = new T[capacity];
            Array.Copy(old, array, size);
            return true;
        }

        /// <summary>
        /// Zeroes the whole backing array, not just the used part, and keeps the capacity.
        /// </summary>
        public void Clear() {
            Array.Clear(array, 0, array.Length);
            size = 0;
        }

        /// <summary>
        /// Resize runs first so that size becomes the source length and capacity grows to hold it.
        /// </summary>
        public void CopyFrom(IndexedList<T> rawData) {
            Resize(rawData.Length);
            Array.Copy(rawData.array, array, rawData.Length);
        }

        public void CopyFrom(T[] rawData) {
            Resize(rawData.Length);
            Array.Copy(rawData, array, rawData.Length);
        }


        public T[] ToArray() {
            var result = new T[Length];
            Array.Copy(array, result, Length);
            return result;
        }

        /// <summary>
        /// Fills every slot up to capacity, not only the first Length.
        /// </summary>
        public void Fill(T value) {
            Array.Fill(array, value);
        }

        // Data を割り当てたメモリ数から算出する メモリ使用量[Byte]
        public int MemoryUsageBytes {
            // Uses the capacity, not Length, times the unmanaged size of T.
            get {
                if (array.Length > 0) {
                    return array.Length * System.Runtime.InteropServices.Marshal.SizeOf<T>();
                } else {
                    return 0;
                }
            }
        }

        public IEnumerator<T> GetEnumerator() {
            for (int i = 0; i < size; i++) {
                yield return array[i];
            }
        }
    }
}
