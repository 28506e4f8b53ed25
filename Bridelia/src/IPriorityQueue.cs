using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace Bridelia
{
    /// <summary>
    ///  A priority queue.
    /// </summary>
    public interface IPriorityQueue<T> : IEnumerable<T> where T : PriorityQueueNode
    {
        /// <summary>
        ///  Removes the node from the queue given the location.  Used for updating.
        /// </summary>
        /// <param name="node"></param>
        void Remove(T node);

        /// <summary>
        /// Updates the given node's priority.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="priority"></param>
        void UpdatePriority(T node, double priority);

        /// <summary>
        /// Add a new to the queue.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="priority"></param>
        void Enqueue(T node, double priority);

        /// <summary>
        /// Get the next item from the queue.
        /// </summary>
        /// <returns></returns>
        T Dequeue();

        /// <summary>
        /// Get the first item in the queue, without the removal. 
        /// </summary>
        T First { get; }

        /// <summary>
        /// Get the number of items in the Queue.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// For debugging only
        /// </summary>
        int MaxSize { get; }

        /// <summary>
        /// Clears Queue
        /// </summary>
        void Clear();

        /// <summary>
        /// Check if the Queue contains the node.
        /// </summary>
        bool Contains(T node);
    }
}
