/*
 * Tracks a short reference count per integer id: -1 marks a freed slot, 0 a slot allocated but not
 * yet counted, and a positive value a live one. Allocate hands out ids, reusing the most recently
 * freed one before appending a new slot. Decrease frees a slot whose count drops below one and
 * pushes its id onto invalidReference, which the next Allocate pops. All count changes go through
 * rawReference, and only SetInvalid feeds the free list.
 */
using System;
using System.Collections.Generic;

namespace Talmero.Core
{
    //invalid = -1 (new = 0, valid > 0)
    public class ArrayReference
    {
        const int INVALID_ID = -1;

        /// <summary>
        /// manage user ref
        ///  -1   : invalid
        ///   0   : new
        ///   > 0 : valid
        /// </summary>
        IndexedList<short> rawReference;

        /// <summary>
        /// index of invalid ref
        /// used for allocation
        /// </summary>
        IndexedList<int> invalidReference;


        public ArrayReference()
        {
            rawReference = new IndexedList<short>(100000, 0); //0 = new
            invalidReference = new IndexedList<int>(100000, 0); //0 = new
        }
        /// <summary>
        /// Only rawReference takes the given capacity; the free list still starts with 100000.
        /// </summary>
        public ArrayReference(int capacity)
        {
            rawReference = new IndexedList<short>(capacity, 0);
            invalidReference = new IndexedList<int>(100000, 0);
        }

        public ArrayReference(ArrayReference copy)
        {
            rawReference = new IndexedList<short>(100000, 0);
            invalidReference = new IndexedList<int>(100000, 0);
            CopyFrom(copy);
        }


        public void CopyFrom(ArrayReference copy)
        {
            rawReference.CopyFrom(copy.rawReference);
            invalidReference.CopyFrom(copy.invalidReference);
        }


        public short this[int idx]
        {
            get => rawReference[idx];
        }

        /// <summary>
        /// Length counts every slot, freed ones included; ValidLength below subtracts the free-list
        /// size, so slots still at 0 count as valid: 5 slots with 2 freed gives 3.
        /// </summary>
        public int Length => rawReference.Length;

        //valid한 인덱스 개수
        public int ValidLength => Length - invalidReference.Length;



        //전체 데이터 삭제, 새롭게 레퍼런스 할당
        public void BuildRefernce(int length, short fillValue = 0)
        {
            // Clear also empties the free list, so ids freed before the rebuild are never handed
            // out again by Allocate.
            Clear();
            rawReference.Resize(length);
            // Fill runs only for a nonzero fillValue; with 0 the slots are left as Resize produces
            // them.
            if (fillValue != 0)
            {
                rawReference.Fill(fillValue);
            }
        }
        public void Clear()
        {
            rawReference.Clear();
            invalidReference.Clear();
        }



        //new로 추가 
        public int Allocate(short n = 1)
        {
            // A negative count is clamped to 0, so Allocate(-3) yields a new slot rather than one
            // that reads as freed.
            n = n < 0 ? (short)0 : n;

            if (invalidReference.Length == 0)
            {
                rawReference.Add(n);
                return rawReference.Length - 1;
            }

            // Reuses the most recently freed id first: after freeing 4 and then 7, the next
            // Allocate returns 7, and the one after that returns 4.
            int allocated = invalidReference.PopBack();
            rawReference[allocated] = n;

            return allocated;
        }
        public void SetInvalid(int id)
        {
            // SetInvalid does not check the slot's current state, so each id must be passed only
            // once per free; Decrease keeps to this by leaving slots already at -1 untouched.
            rawReference[id] = INVALID_ID;
            invalidReference.Add(id);
        }

        public void IncreaseUnsafe(int id, short increament = 1)
        {
            // No state check at all; short arithmetic wraps in an unchecked context, so 32767 + 1
            // gives -32768.
            rawReference[id] += increament;
        }

        //레퍼런스 증가. new를 0으로 보지않음
        public void Increase(int id, short increament = 1)
        {
            if (IsValid(id))
            {
                rawReference[id] += increament;
                return;
            }
            // A new slot at 0 becomes positive and live; a freed slot at -1 increased by 1 ends at
            // 0, so the check below throws, with the slot already written.
            rawReference[id] += increament;
            //new인 경우 증가
            if (rawReference[id] <= 0)
            {
                throw new System.ArgumentException("씨이바아아아아아알");
            }
        }


        public void DecreaseUnsafe(int id, short decrement = 1)
        {
            // Reaching 0 here leaves the slot as new and does not free it; only a result below 0
            // throws, and it throws after the value is stored.
            rawReference[id] -= decrement;
            if (rawReference[id] < 0)
            {
                throw new System.ArgumentException("ArrayRef: worng ref decrease;");
            }
        }

        public void Decrease(int id, short decrement = 1)
        {
            //감소시킨 후 레퍼런스 === 0 이면 invalid + 인덱스 저장
            if (IsValid(id))
            {
                // A count of 2 decreased by 2 gives 0, which is below 1, so the slot is freed.
                rawReference[id] -= decrement;
                if (rawReference[id] < 1)
                {
                    SetInvalid(id);
                }
            }
            else if (rawReference[id] == 0)
            {
                // A new slot is freed whatever the decrement is; a slot already at -1 matches
                // neither branch, so its id is not pushed onto the free list again.
                SetInvalid(id);
            }
        }

        public bool IsValid(int id)
        {
            // Bounds are tested before the read, so a negative or out-of-range id returns false
            // instead of throwing.
            return id >= 0 && rawReference.Length > id && rawReference[id] > 0;
        }
        public bool IsNewOrValid(int id)
        {
            return id >= 0 && rawReference.Length > id && rawReference[id] != INVALID_ID;
        }

        /// <summary>
        /// True whenever the free list is empty, either because nothing was freed or because
        /// Allocate has reused every freed id.
        /// </summary>
        public bool isDense => invalidReference.Length == 0;


        public IEnumerable<int> ValidOrNewIndexIter()
        {
            // Length is read once, so slots appended during iteration are not visited.
            int len = rawReference.Length;
            for (int i = 0; i < len; i++)
            {
                if (rawReference[i] >= 0)
                {
                    yield return i;
                }
            }
        }

        public IEnumerable<int> ValidIndexIter()
        {
            int len = rawReference.Length;
            for (int i = 0; i < len; i++)
            {
                if (rawReference[i] > 0)
                {
                    yield return i;
                }
            }
        }
    }
}
