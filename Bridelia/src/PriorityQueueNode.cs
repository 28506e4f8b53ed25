namespace Bridelia
{
    /// <summary>
    /// An entry of a HeapPriorityQueue.
    /// </summary>
    public class PriorityQueueNode
    {
        /// <summary>
        /// Lower values leave the queue first.
        /// </summary>
        public double Priority { get; set; }

        /// <summary>
        /// Where the node stands in the queue's heap.
        /// </summary>
        internal int QueueIndex;
    }
}
