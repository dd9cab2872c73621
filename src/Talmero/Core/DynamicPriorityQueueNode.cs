namespace Talmero.Core {
    /// <summary>
    /// Priority can be set only by derived types or by this assembly, and index only within this
    /// assembly.
    /// </summary>
    public abstract class DynamicPriorityQueueNode {
        /// <summary>
        /// Gets the current priority of this item.
        /// </summary>
        public float priority { get; protected internal set; }

        /// <summary>
        /// The current index of this node in the queue.
        /// </summary>
        internal int index { get; set; }

        protected DynamicPriorityQueueNode() {
            priority = 0;
            index = 0;
        }
    }
}
