namespace Talmero.Core
{
    //Vertex flag that only stores an VertId
    public class VertMap : TalmeroVector<VertId, VertId>
    {
        /// <summary>
        /// Maps each vertex id to another vertex id, such as an old-to-new renumbering.
        /// </summary>
        public VertMap()
        {
        }

        /// <summary>
        /// Capacity only reserves room; no mapping is present yet.
        /// </summary>
        public VertMap(int capacity) : base(capacity)
        {
        }

        /// <summary>
        /// Filling with an invalid id marks every vertex as not yet mapped.
        /// </summary>
        public VertMap(int size, VertId fillValue) : base(size, fillValue)
        {
        }
    }
} 
