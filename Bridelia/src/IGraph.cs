using System.Collections.Generic;
using System.Linq;

namespace Bridelia
{
  /// <summary>
  /// Nodes can be added and removed, while edges can only be added.
  /// </summary>
  public interface IGraph
  {
    /// <summary>
    /// A list of nodes that are in this graph object.
    /// </summary>
    IEnumerable<INode> Nodes { get; }

    /// <summary>
    /// A list of edges that are in this graph object.
    /// </summary>
    IEnumerable<IEdge> Edges { get; }

    /// <summary>
    /// Method to add a node to the graph.
    /// </summary>
    /// <param name="node">The node to add</param>
    void AddNode(INode node);

    /// <summary>
    /// Method to remove a node from the graph.
    /// </summary>
    /// <param name="node">The node to remove</param>
    void RemoveNode(INode node);

    /// <summary>
    /// Method to add an edge to the graph
    /// </summary>
    /// <param name="edge">The edge to add</param>
    void AddEdge(IEdge edge);
  }
}
