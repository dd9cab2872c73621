using System;

namespace Talmero.Core
{
    //Half-edge flag that only stores an HEdgeId
    public class HEdgeMap : TalmeroVector<HEdgeId, HEdgeId>
    {
        /// <summary>
        /// Maps each half-edge to another half-edge id.
        /// </summary>
        public HEdgeMap()
        {
        }

        /// <summary>
        /// Capacity only reserves room; no mapping is present yet.
        /// </summary>
        public HEdgeMap(int capacity) : base(capacity)
        {
        }

        /// <summary>
        /// Filling with HEdgeId.InvalidId marks every entry as unmapped.
        /// </summary>
        public HEdgeMap(int size, HEdgeId fillValue) : base(size, fillValue)
        {
        }
    }
} 
