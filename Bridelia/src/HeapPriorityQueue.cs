/*
 * Keeps nodes in a binary min-heap stored in a fixed array, where the children of index i sit at
 * 2i+1 and 2i+2 and no child's priority is below its parent's. Every Place writes the node's
 * QueueIndex, so Contains, Remove and UpdatePriority find a node straight away without searching.
 * Enqueue, Remove and UpdatePriority end by sifting, which restores the heap order along one path.
 */
using System.Collections;
using System.Collections.Generic;

namespace Bridelia
{
    /// <summary>
    /// A binary min-heap over an array of fixed size: the lowest priority leaves first.
    /// </summary>
    public class HeapPriorityQueue<T> : IPriorityQueue<T> where T : PriorityQueueNode
    {
        private readonly T[] _nodes;
        private int _count;

        public HeapPriorityQueue(int maxNodes)
        {
            _nodes = new T[maxNodes];
        }

        public int Count => _count;

        public int MaxSize => _nodes.Length;

        public T First => _count > 0 ? _nodes[0] : null;

        /// <summary>
        /// A removed node keeps its old QueueIndex, so the identity check on that slot is what
        /// tells it apart from whichever node sits there now.
        /// </summary>
        public bool Contains(T node) => node.QueueIndex < _count && _nodes[node.QueueIndex] == node;

        public void Clear()
        {
            System.Array.Clear(_nodes, 0, _count);
            _count = 0;
        }

        /// <summary>
        /// Count must stay below MaxSize: the array never grows, and a write past its end throws.
        /// </summary>
        public void Enqueue(T node, double priority)
        {
            node.Priority = priority;
            Place(node, _count++);
            SiftUp(node.QueueIndex);
        }

        public T Dequeue()
        {
            T first = _nodes[0];
            Remove(first);
            return first;
        }

        public void Remove(T node)
        {
            int index = node.QueueIndex;
            _count--;
            if (index != _count)
            {
                // The last node fills the gap, then moves to where its priority belongs.
                Place(_nodes[_count], index);
                // The moved node came from the bottom, so it may belong above or below the gap;
                // UpdatePriority with its own priority runs both sifts.
                UpdatePriority(_nodes[index], _nodes[index].Priority);
            }
            // Clearing the now unused last slot drops the array's reference to it.
            _nodes[_count] = null;
        }

        public void UpdatePriority(T node, double priority)
        {
            node.Priority = priority;
            SiftUp(node.QueueIndex);
            SiftDown(node.QueueIndex);
        }

        private void Place(T node, int index)
        {
            _nodes[index] = node;
            node.QueueIndex = index;
        }

        private void Swap(int a, int b)
        {
            T node = _nodes[a];
            Place(_nodes[b], a);
            Place(node, b);
        }

        private void SiftUp(int index)
        {
            while (index > 0 && _nodes[index].Priority < _nodes[(index - 1) / 2].Priority)
            {
                Swap(index, (index - 1) / 2);
                index = (index - 1) / 2;
            }
        }

        private void SiftDown(int index)
        {
            while (true)
            {
                int smallest = index;
                // Only children below _count are compared, so a node with one child or none stops
                // here.
                for (int child = 2 * index + 1; child <= 2 * index + 2 && child < _count; child++)
                {
                    if (_nodes[child].Priority < _nodes[smallest].Priority)
                        smallest = child;
                }
                if (smallest == index)
                    return;
                Swap(index, smallest);
                index = smallest;
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < _count; i++)
                yield return _nodes[i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
