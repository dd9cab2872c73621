/*
 * Stores a growable sequence as a list of equal-sized arrays, so growth adds blocks instead of
 * copying existing elements. Each index is split by shift and mask into a block number and an
 * offset, which needs a power-of-two block size; the constructors check it and derive shift and
 * mask from it. Length is kept as the index of the last block in use plus the count used in it,
 * and Add, PopBack, Resize and the copy methods move those two values. Blocks past the last one
 * can stay allocated and are reused by Add. Bulk copies handle full blocks in parallel, then the
 * partial last block.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Talmero.Core {
    public class BlockArray<T> : IDynamicArray<T> {
        /// <summary>
        /// Every block has exactly _blockSize slots, and the list can hold more blocks than Length
        /// needs, for example after PopBack.
        /// </summary>
        private List<T[]> _blockList;

        public List<T[]> BlockList {
            get {
                return _blockList;
            }
        }

        private const int MIN_BLOCK_SIZE = 4;
        /// <summary>
        /// Both constructors overwrite this value and the shift and mask below, so these initial
        /// values are never what a constructed instance uses.
        /// </summary>
        private int _blockSize = 2048;

        public int BlockSize {
            get {
                return _blockSize;
            }
        }

        private int _blockBitShift = 11;

        public int BlockBitShift {
            get {
                return _blockBitShift;
            }
        }

        private int _blockIndexMask = 2047;

        public int BlockIndexMask {
            get {
                return _blockIndexMask;
            }
        }

        /// <summary>
        /// Together with _lastBlockItemSize this defines Length; _lastBlockItemSize runs from 0 up
        /// to _blockSize and reaches _blockSize only after Add fills a block.
        /// </summary>
        private int _lastBlockIndex = 0;

        public int LastBlockIndex {
            get {
                return _lastBlockIndex;
            }
        }

        private int _lastBlockItemSize = 0;

        public int LastBlockItemSize {
            get {
                return _lastBlockItemSize;
            }
        }

        /// <summary>
        /// Accepts values of at least MIN_BLOCK_SIZE that halve down to 1 without meeting an odd
        /// value: 8 goes 4, 2, 1 and passes, while 12 goes 6, 3 and fails.
        /// </summary>
        private bool checkBlockSize(int blockSize) {
            if (blockSize < MIN_BLOCK_SIZE) {
                return false;
            }
            while (blockSize > 0) {
                if (blockSize % 2 == 1) {
                    return false;
                }
                blockSize /= 2;
                if (blockSize == 1) {
                    break;
                }
            }
            return true;
        }

        /// <summary>
        /// Counts halvings down to 1, which is log2 for a power of two: 4096 gives 12.
        /// </summary>
        private int getShiftBit(int blockSize) {
            int i = 0;
            while (blockSize > 1) {
                blockSize /= 2;
                i++;
            }
            return i;
        }

        public BlockArray(int blockSize = 4096) {
            if (checkBlockSize(blockSize) == false) {
                throw new Exception("Block size must be power of 2");
            }

            this._blockSize = blockSize;
            this._blockBitShift = getShiftBit(blockSize);
            this._blockIndexMask = blockSize - 1;
            Resize(0);
        }

        public BlockArray(BlockArray<T> copy) {
            this._blockSize = copy._blockSize;
            this._blockBitShift = copy._blockBitShift;
            this._blockIndexMask = copy._blockIndexMask;
            CopyFrom(copy);
        }

        /// <summary>
        /// With block size 4096 (shift 12, mask 4095), index 5000 reads block 1 at offset 904.
        /// Nothing compares the index with Length, so slots past it in allocated blocks are
        /// reachable.
        /// </summary>
        public T this[int index] {
            get {
                return _blockList[index >> _blockBitShift][index & _blockIndexMask];
            }
            set {
                _blockList[index >> _blockBitShift][index & _blockIndexMask] = value;
            }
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

        public ref T GetRef(int idx) {
            return ref _blockList[idx >> _blockBitShift][idx & _blockIndexMask];
        }

        /// <summary>
        /// When the current block is full, moves on to the next one and allocates it only if the
        /// list does not already hold it, so blocks kept from earlier growth are reused.
        /// </summary>
        public void Add(ref T value) {
            if (_lastBlockItemSize == _blockSize) {
                if (_lastBlockIndex + 1 >= _blockList.Count) {
                    _blockList.Add(new T[_blockSize]);
                }
                _lastBlockIndex++;
                _lastBlockItemSize = 0;
            }

            _blockList[_lastBlockIndex][_lastBlockItemSize] = value;
            _lastBlockItemSize++;
        }

        public void Add(T value) {
            Add(ref value);
        }

        public void AddRange(IEnumerable<T> values) {
            foreach (var item in values) {
                Add(item);
            }
        }

        public void PushBack(T value) {
            Add(ref value);
        }

        public void PushBack(ref T value) {
            Add(ref value);
        }

        /// <summary>
        /// Returns the removed element, which stays in its slot. Stepping back from an empty last
        /// block moves to slot _blockSize - 1 of the previous block; on an empty array nothing
        /// changes and slot 0 of block 0 is returned.
        /// </summary>
        public T PopBack() {
            if (_lastBlockItemSize > 0) {
                _lastBlockItemSize--;
            } else if (_lastBlockItemSize == 0 && _lastBlockIndex > 0) {
                _lastBlockIndex--;
                _lastBlockItemSize = _blockSize - 1;
            }
            return _blockList[_lastBlockIndex][_lastBlockItemSize];
        }

        /// <summary>
        /// Overwrites inside the length and appends at the length. Past it, Resize(index) runs
        /// first so the appended value lands exactly at index, and the gap keeps whatever those
        /// slots held, default values in newly allocated blocks.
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
        /// Resize sets _lastBlockIndex, so the parallel loop copies only the full blocks below it,
        /// and the used part of the last block is copied separately.
        /// </summary>
        public void CopyFrom(BlockArray<T> rawData) {
            Resize(rawData.Length);
            Parallel.For(0, _lastBlockIndex, (i) => {
                Array.Copy(rawData._blockList[i], 0, _blockList[i], 0, _blockSize);
            });
            if (_lastBlockItemSize != 0) {
                Array.Copy(rawData._blockList[_lastBlockIndex], 0, _blockList[_lastBlockIndex], 0, _lastBlockItemSize);
            }
        }

        public void CopyFrom(T[] rawData) {
            Resize(rawData.Length);
            Parallel.For(0, _lastBlockIndex, (i) => {
                Array.Copy(rawData, _blockSize * i, _blockList[i], 0, _blockSize);
            });
            if (_lastBlockItemSize != 0) {
                Array.Copy(rawData, _blockSize * _lastBlockIndex, _blockList[_lastBlockIndex], 0, _lastBlockItemSize);
            }
        }

        public T[] ToArray() {
            var array = new T[Length];
            Parallel.For(0, _lastBlockIndex, (i) => {
                Array.Copy(_blockList[i], 0, array, _blockSize * i, _blockSize);
            });
            if (_lastBlockItemSize != 0) {
                Array.Copy(_blockList[_lastBlockIndex], 0, array, _blockSize * _lastBlockIndex, _lastBlockItemSize);
            }
            return array;
        }

        /// <summary>
        /// Writes every slot of every allocated block, including slots beyond Length.
        /// </summary>
        public void Fill(T value) {
            Parallel.ForEach(_blockList, block => {
                int j = block.Length;
                for (int i = 0; i < j; i++) {
                    block[i] = value;
                }
            });
        }

        /// <summary>
        /// Negative sizes are ignored. A size of 0 is never skipped, so the constructor always
        /// allocates a first block. blockCount includes the block that takes the next Add: with
        /// block size 4096, size 4096 gives two blocks, last index 1 and 0 items in it.
        /// </summary>
        public void Resize(int newSize) {
            if (_blockList == null) {
                _blockList = new List<T[]>();
            }

            if (newSize < 0) {
                return;
            }

            if (newSize == Length && newSize != 0) {
                return;
            }

            int blockCount = 1 + newSize / _blockSize;
            int lastBlockItemCount = newSize % _blockSize;


            // Growing only raises Capacity before adding new blocks, and shrinking drops the
            // trailing blocks; elements in the blocks that remain are not cleared.
            if (blockCount >= _blockList.Count) {
                _blockList.Capacity = blockCount;
            } else {
                _blockList.RemoveRange(blockCount, _blockList.Count - blockCount);
            }

            for (int i = _blockList.Count; i < blockCount; i++) {
                _blockList.Add(new T[_blockSize]);
            }

            _lastBlockIndex = blockCount - 1;
            _lastBlockItemSize = lastBlockItemCount;
        }

        /// <summary>
        /// Zeroes all allocated blocks but leaves Length unchanged.
        /// </summary>
        public void Clear() {
            foreach (var item in _blockList) {
                Array.Clear(item, 0, item.Length);
            }
        }

        public int Length { get { return (_lastBlockIndex * _blockSize) + _lastBlockItemSize; } }

        // Data を割り当てたメモリ数から算出する メモリ使用量[Byte]
        public int MemoryUsageBytes {
            get {
                // Counts every allocated block at full size, using the unmanaged size of the first
                // element's value.
                if (_blockList.Count > 0) {
                    return _blockList.Count * _blockSize * Marshal.SizeOf(_blockList[0][0]);
                } else {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Walks the full blocks below _lastBlockIndex, then only the used part of the last block.
        /// </summary>
        public IEnumerator<T> GetEnumerator() {
            for (int bi = 0; bi < _lastBlockIndex; bi++) {
                T[] block = _blockList[bi];
                for (int i = 0; i < _blockSize; i++) {
                    yield return block[i];
                }
            }
            var lastblock = _blockList[_lastBlockIndex];
            for (int i = 0; i < _lastBlockItemSize; i++) {
                yield return lastblock[i];
            }
        }
    }
}
