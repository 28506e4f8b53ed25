/*
 * Checks that HeapPriorityQueue keeps its order through updates and removal, and that
 * UndirectedGraph keeps what is added less a removed node.
 */
using System.Linq;
using Xunit;

namespace Bridelia.Tests
{
    public class StructureTests
    {
        [Fact]
        public void HeapPriorityQueueKeepsLowestFirst()
        {
            IPriorityQueue<PriorityQueueNode> queue = new HeapPriorityQueue<PriorityQueueNode>(8);
            PriorityQueueNode[] nodes = Enumerable.Range(0, 6).Select(i => new PriorityQueueNode()).ToArray();
            double[] priorities = { 5, 3, 8, 1, 9, 4 };
            for (int i = 0; i < nodes.Length; i++)
                queue.Enqueue(nodes[i], priorities[i]);

            Assert.Same(nodes[3], queue.First);
            // After the next three steps the priorities are node 4 at 0, node 5 at 4, node 0 at 5,
            // node 3 at 7 and node 2 at 8, which is the dequeue order checked below.
            queue.UpdatePriority(nodes[4], 0);
            queue.UpdatePriority(nodes[3], 7);
            queue.Remove(nodes[1]);
            Assert.False(queue.Contains(nodes[1]));
            Assert.True(queue.Contains(nodes[5]));
            // The LINQ Count() walks the enumerator, so this checks that it yields the five
            // remaining nodes.
            Assert.Equal(5, queue.Count());
            // Skip(1) only fixes the count at five; each Dequeue runs as Assert.Equal enumerates.
            Assert.Equal(new[] { 4, 5, 0, 3, 2 }.Select(i => nodes[i]), nodes.Skip(1).Select(n => queue.Dequeue()));

            queue.Enqueue(nodes[0], 1);
            queue.Clear();
            Assert.Equal(0, queue.Count);
            Assert.Null(queue.First);
        }

        private class Node : INode { }

        private class Edge : IEdge { }

        [Fact]
        public void UndirectedGraphHoldsWhatIsAdded()
        {
            IGraph graph = new UndirectedGraph();
            INode a = new Node(), b = new Node();
            IEdge edge = new Edge();
            graph.AddNode(a);
            graph.AddNode(b);
            graph.AddEdge(edge);
            graph.RemoveNode(a);

            Assert.Equal(new[] { b }, graph.Nodes);
            Assert.Equal(new[] { edge }, graph.Edges);
        }
    }
}
