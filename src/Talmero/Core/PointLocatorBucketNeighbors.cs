using System;
using System.Diagnostics.CodeAnalysis;

namespace Talmero.Core
{
    internal class PointLocatorBucketNeighbors
    {
        private const int INITIAL_SIZE = 1000;

        /// <summary>
        /// Flat storage holding three ints per entry; entry n occupies slots 3n through 3n+2.
        /// </summary>
        private int[] _buffer;
        private int currentID;
        /// <summary>
        /// The 3000 here is always overwritten by the constructor.
        /// </summary>
        private int maxSize = 3000;

        /// <summary>
        /// Initializes a new instance of the <see cref="PointLocatorBucketNeighbors"/> class.
        /// </summary>
        public PointLocatorBucketNeighbors()
        {
            maxSize = INITIAL_SIZE;
            _buffer = new int[maxSize * 3];
            currentID = 0;
        }

        /// <summary>
        /// Inserts the next ids.
        /// </summary>
        /// <param name="neighbor">Next ids.</param>
        public void InsertNextIds(int[] neighbor)
        {
            // Reads only the first three elements; a shorter array throws.
            InsertNextIds(neighbor[0], neighbor[1], neighbor[2]);
        }
        /// <summary>
        /// Inserts the next ids.
        /// </summary>
        /// <param name="i">The origin index.</param>
        /// <param name="j">The neighbor 1 index.</param>
        /// <param name="k">The neighbor 2 index.</param>
        public void InsertNextIds(int i, int j, int k)
        {
            // Doubling keeps appends amortized constant time. Example: entry 1000 grows the buffer
            // from 3000 to 6000 ints.
            if (currentID == maxSize)
            {
                maxSize *= 2;
                var newBuffer = new int[maxSize * 3];
                // Only entries that are in use are copied.
                Array.Copy(_buffer, newBuffer, currentID * 3);
                _buffer = newBuffer;
            }

            var pos = currentID * 3;
            _buffer[pos] = i;
            _buffer[pos + 1] = j;
            _buffer[pos + 2] = k;
            currentID++;
        }

        /// <summary>
        /// Gets the number of neighbors.
        /// </summary>
        /// <returns>The number of neighbors.</returns>
        public int GetNumberOfNeighbors()
        {
            return currentID;
        }

        /// <summary>
        /// Reset this instance.
        /// </summary>
        public void Reset()
        {
            // Keeps the capacity and the old data, so reuse does not allocate; stale values are
            // hidden only by currentID.
            currentID = 0;
        }

        /// <summary>
        /// Fills the point info into this array.
        /// </summary>
        /// <returns>The point.</returns>
        /// <param name="i">The origin index.</param>
        /// <param name="array">Array.</param>
        public void FillPoint(int i, int[] array)
        {
            // An index at or past the count, or a negative one, leaves the array untouched and
            // gives no sign of it.
            if (currentID > i)
            {
                var pos = i * 3;
                array[0] = _buffer[pos];
                array[1] = _buffer[pos + 1];
                array[2] = _buffer[pos + 2];
            }
        }
    }
}
