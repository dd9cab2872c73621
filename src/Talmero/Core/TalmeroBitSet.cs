using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
/*
 *  @brief: 비트셋 구현
 *  @comment: 고정 사이즈(초기화시 할당된 크기 만큼혹은 리사이즈 만큼 할당됨), 64비트(long) 단위 컨테이너를 통해 최적화
 */
namespace Talmero.Core
{
    /// <summary>
    /// Bit set over a long array, 64 bits per block, indexed through IIndexable.ToIndex32. Bits at
    /// or past Size are kept zero by SetZeroUnusedBits so block-wide checks like Any and None stay
    /// correct.
    /// </summary>
    public class TalmeroBitSet<I> : IEnumerable<I> where I : unmanaged, IIndexable
    {   // 메모리와 속도 최적화를 위한 MemoryBlock 비트 셋에서 컨테이너로 사용하는 데이터 타입 상시 64비트
        // data contanier(= long array)
        private long[] _bits;
        private int _size;

        public int Size => _size;
        public int Capacity => _bits.Length * bitsPerBlock;

        public TalmeroBitSet( int size)
        {
            _size = size;
            // Rounds up to whole blocks, e.g. size 65 gives 2 longs and size 0 gives 0.
            _bits = new long[ComputeArrayCapacity(size)];
        }
        public TalmeroBitSet(int size, bool value)
        {
            _size = size;
            int arraySize = ComputeArrayCapacity(size);
            _bits = new long[arraySize];

            if (value)
            {
                for (int i = 0; i < arraySize; ++i)
                {
                    _bits[i] = ~0L;
                }
                // Filling whole blocks also sets bits past Size, so they are cleared again here;
                // for size 70 the second block keeps only its low 6 bits.
                SetZeroUnusedBits();
            }
        }
        public TalmeroBitSet(TalmeroBitSet<I> other)
        {
            _size = other._size;
            _bits = new long[other._bits.Length];
            Array.Copy(other._bits, _bits, other._bits.Length);
        }
        /// <summary>
        /// The array is stored as given, not copied, so later writes through either reference are
        /// shared. Its length must equal the rounded-up block count for size.
        /// </summary>
        public TalmeroBitSet(long[] bits, int size)
        {
            _size = size;
            int arraySize = ComputeArrayCapacity(size);
            if (bits.Length != arraySize)
            {
                throw new ArgumentException("Bits array size does not match the specified size");
            }
            _bits = bits;
        }

        // 해당 data 컨테이너(long)에 index 인덱스는 64비트 단위로 표현된 배열이 있을 때 생성된 데이터 bool 데이터 설정 가능
        public bool this[I index]
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                // Only the array length limits the index, so an index between Size and Capacity
                // reads or writes a spare bit without an exception.
                int idx = index.ToIndex32();
                // data container type(idx, = this long type) / sizeof long, idx % sizeof long
                return (_bits[idx >> 6] & (1L << (idx & 0x3F))) != 0;
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                int idx = index.ToIndex32();
                if (value)
                    _bits[idx >> 6] |= (1L << (idx & 0x3F));
                else
                    _bits[idx >> 6] &= ~(1L << (idx & 0x3F));
            }
        }

        // 해당 data 컨테이너(long)에 index 인덱스는 64비트 단위로 표현된 배열이 있을 때 생성된 데이터 bool 데이터 설정 가능
        private bool this[int index]
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                // data container type(idx, = this long type) / sizeof long, idx % sizeof long
                return (_bits[index >> 6] & (1L << (index & 0x3F))) != 0;
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                // data container type(idx, = this long type) / sizeof long, idx % sizeof long
                if (value) 
                    _bits[index >> 6] |= (1L << (index & 0x3F));
                else 
                    _bits[index >> 6] &= ~(1L << (index & 0x3F));
            }
        }

        /// <summary>
        /// Ceiling division; with 64 bits per block, size 1 to 64 needs 1 block and 65 needs 2.
        /// </summary>
        private int ComputeArrayCapacity(int size) 
        {
            return (size + bitsPerBlock - 1) / bitsPerBlock;
        }

        // 2배씩 리사이즈 예약하는 있으나 Resize 함수에서는 필요한 만큼만 리사이즈 하여 추가 예약 사이즈를 제외하고 리사이즈 진행시킴.
        private void ReserveInternalArray(int capacity)
        {   // 리사이즈 크기가 현재 용량보다 작다면 return 
            // _arrayı 를 capacity 만큼 리사이즈 시킴.
            if (capacity < _bits.Length) return;

            // Array.Resize keeps the existing blocks, and new blocks start at zero.
            Array.Resize(ref _bits, capacity);
        }

        // 사이즈를 유동적으로 1,2배씩 사이즈를 증가시킴(예약 컨테이너 할당)
        public void Resize(int newSize, bool value = false)
        {
            // 사이즈가 음수이면 예외 처리
            if (newSize < 0) throw new ArgumentException("Size cannot be negative");

            // 리사이즈 시작 위치 예약
            int start_resize_idx = _size;
            // 리사이즈 크기 할당
            _size = newSize;

            // 현재 할당된 메모리 블록 수
            int cur_block_num = _bits.Length;
            // 사용할 메모리 블록 수
            int use_block_num = ComputeArrayCapacity(newSize);

            // 블록보다 많은 수를 사용한 겨웅 리사이즈 해줌.
            if (use_block_num > cur_block_num)
            {
                // Doubles the block count until it covers what is needed, starting from 1 when
                // empty, e.g. 3 blocks needing 7 grow to 12. The spare blocks above the size are
                // zeroed by SetZeroUnusedBits.
                for(; cur_block_num < use_block_num; cur_block_num = Math.Max(cur_block_num * 2, 1));
                ReserveInternalArray(cur_block_num);
            }

            // 확장 된 상태가 true 라면 초기 세팅을 value(true,false)로 세팅
            // 확장 되지 않았다면 불 필요한 사이즈는 제거
            if (newSize > start_resize_idx)
            {
                // Only the newly added range is written. On shrink nothing is written here and the
                // trailing bits are cleared below instead.
                for (int i = start_resize_idx; i < newSize; ++i)
                {
                    this[i] = value;
                }
            }
            // Runs for both grow and shrink, so bits dropped by a shrink read as zero if the set
            // grows again later.
            SetZeroUnusedBits();
        }
        public void AutoResizeSet(I index, bool value)
        {
            int set_idx = index.ToIndex32();
            // Grows to exactly index + 1 bits; the block array itself grows by doubling inside
            // Resize.
            if (set_idx >= _size)
            {
                // 2배 확장
                Resize(set_idx + 1);
            }

            this[set_idx] = value;
        }

        public TalmeroBitSet<I> Set(I index, bool value = true) 
        {
            this[index] = value;
            return this;
        }
        public TalmeroBitSet<I> Reset(I index) 
        {
            this[index] = false;
            return this;
        }
        public TalmeroBitSet<I> Flip(I index) 
        {
            int idx = index.ToIndex32();
            // Like the indexer this has no Size check, so flipping an index past Size can leave a
            // stray bit that Any and None would count.
            _bits[idx >> 6] ^= (1L << (idx & 0x3F));
            return this;
        }

        public TalmeroBitSet<I> Set()
        {
            for (int i = 0; i < _bits.Length; ++i)
            {
                _bits[i] = ~0L;
            }
            SetZeroUnusedBits();
            return this;
        }
        /// <summary>
        /// Clearing every block, spare ones included, keeps the zero invariant.
        /// </summary>
        public TalmeroBitSet<I> Reset() 
        {
            for (int i = 0; i < _bits.Length; ++i) 
            {
                _bits[i] = 0;
            }
            return this;
        }
        public TalmeroBitSet<I> Flip()
        {
            for (int i = 0; i < _bits.Length; ++i) 
            {
                _bits[i] = ~_bits[i];
            }
            // Negating every block turns the padding bits on, so they must be cleared straight
            // after.
            SetZeroUnusedBits();
            return this;
        }

        public int Count() 
        {
            int count = 0;
            //  컨테이너에서 마지막 비트셋이 아닌 경우 모든 비트셋이 다 찬 상태 이므로 연산에 비트 수 만큼 더해줌.
            for (int i = 0; i < _bits.Length - 1; ++i)
            {
                count += BitCount(_bits[i]);
            }

            // MemoryBlock == Unit
            // 마지막 MemoryBlock 중 채워지지 않는 Unit이 있을 수 있으므로 
            if (_bits.Length > 0)
            {
                // 현재 Data 중 비트셋에 찬 유효비트 수를 계산하여 채워진 만큼만 연산 소비
                int bitsInLastBlock = _size % bitsPerBlock; // 마지막 블록에서 사용 중인 비트 수
                // A remainder of 0 means the last block is full (size 128 uses all 64 bits of
                // block 1); with size 0 and no blocks this branch is skipped.
                if (bitsInLastBlock == 0) 
                    bitsInLastBlock = bitsPerBlock; // 마지막 블록이 정확히 할당 수와 맞을 때 애매함 진단 명시

                // 유효한 비트만을 세기 위해 마지막 블록에 유효 비트를 검출할 마스크 생성
                long lastBlockMask = bitsInLastBlock == bitsPerBlock ? ~0L : (1L << bitsInLastBlock) - 1;

                // 검출해야 할 영역 외에 덮어씌워져 있는 1을 찾기 위해 마스크를 통해 할당된 영역 이외의 비트는 0으로 리셋시킴(사용되지 않는 유효비트는 설정 될 수 있기 때문에...)
                // 비트 카운트를 통해 유효한 비트 수를 연산
                count += BitCount(_bits[_bits.Length - 1] & lastBlockMask);
            }
            return count;
        }

        private static int BitCount(long value) {
            int count = 0;
            // Each pass clears the lowest set bit, e.g. 0b1011 becomes 0b1010, so the loop runs
            // once per set bit.
            while (value != 0) {
              value &= value - 1;  // 가장 낮은 1 비트 하나를 제거
              ++count;
            }
            return count;
        }

        // any: 하나라도 비트셋에서 1이 있는지 체크
        public bool Any() 
        {
            // 비트셋에 하나라도 1 임이 체크되기만 하면 됨.
            for (int i = 0; i < _bits.Length; ++i) 
            {
                // Correct only while the bits past Size stay zero.
                if (_bits[i] != 0) 
                {
                    return true;
                }
            }
            return false;
        }

        // none: 비트셋에 1이 하나도 없는지 체크
        public bool None() 
        {
            // 비트셋에 하나라도 1이 있으면 None이 아님
            for (int i = 0; i < _bits.Length; ++i) 
            {
                if (_bits[i] != 0) 
                {
                    return false;
                }
            }
            return true;
        }

        public bool All()
        {
            // An empty set (size 0) counts as All.
            return Count() == _size;
        }

        // 미사용 영역은 초기화
        private void SetZeroUnusedBits() 
        {
            int usedBlocks = ComputeArrayCapacity(_size);
            // Clears whole blocks past the used ones, which Resize's doubling can leave behind.
            for (int i = Math.Max(usedBlocks, 0); i < _bits.Length; ++i)
            {
                _bits[i] = 0;
            }
            int bitsInLastBlock = _size % bitsPerBlock;
            if (bitsInLastBlock > 0) 
            {
                // With a remainder of 5 the mask is 0b11111 and only the low 5 bits of the last
                // used block survive.
                _bits[usedBlocks - 1] &= (1L << bitsInLastBlock) - 1;
            }
        }

        public TalmeroBitSet<I> And(TalmeroBitSet<I> other) 
        {
            // Equal sizes give equal block counts only if both arrays were never grown past that
            // count; the loop walks only the blocks the size uses.
            if (other._size != _size)
            {
                throw new ArgumentException("BitSet sizes must match");
            }
            for (int i = 0; i < ComputeArrayCapacity(_size); ++i) 
            {
                _bits[i] &= other._bits[i];
            }
            return this;
        }

        public TalmeroBitSet<I> Or(TalmeroBitSet<I> other) 
        {
            if (other._size != _size) 
            {
                throw new ArgumentException("BitSet sizes must match");
            }
            for (int i = 0; i < ComputeArrayCapacity(_size); ++i) 
            {
                _bits[i] |= other._bits[i];
            }
            return this;
        }

        public TalmeroBitSet<I> Xor(TalmeroBitSet<I> other) 
        {
            if (other._size != _size) 
            {
                throw new ArgumentException("BitSet sizes must match");
            }
            for (int i = 0; i < ComputeArrayCapacity(_size); ++i) 
            {
                _bits[i] ^= other._bits[i];
            }
            return this;
        }

        public static TalmeroBitSet<I> operator &(TalmeroBitSet<I> left, TalmeroBitSet<I> right)
        {
            // Copies the left operand so neither input is changed.
            return new TalmeroBitSet<I>(left).And(right);
        }

        public static TalmeroBitSet<I> operator |(TalmeroBitSet<I> left, TalmeroBitSet<I> right)
        {
            return new TalmeroBitSet<I>(left).Or(right);
        }

        public static TalmeroBitSet<I> operator ^(TalmeroBitSet<I> left, TalmeroBitSet<I> right)
        {
            return new TalmeroBitSet<I>(left).Xor(right);
        }

        public static TalmeroBitSet<I> operator ~(TalmeroBitSet<I> bitset)
        {
            return new TalmeroBitSet<I>(bitset).Flip();
        }

        public override string ToString() 
        {
            return $"Size: {_size}, Capacirty: {_bits.Length}, Count: {Count()}";
        }

        public IEnumerator<I> GetEnumerator() {
            for (int i = 0; i < _size; ++i) {
                if (this[i]) {
                    // Builds a fresh index value from the bit position, using
                    // IIndexable.CreateFromIndex32.
                    yield return (I)new I().CreateFromIndex32(i); // 순회
                }
            }
        }

         IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        // 메모리 블록 확장시 오버헤드 증가를 막는 용량 산출을 위해 시프트 연산으로 나누기 연산을 대신함.
        // 시프트 연산은 long 타입 기준 64비트 단위 메모리 블록의 데이터 타입이 변화 될 수 있을 경우 비트 단위 조정을 위해설정되었음.
        //  >> 6 == /64, & 0x3F == mod 64
        private static readonly int bitsPerBlock = 64;
    }  
}
