/*
 * Stores nodes in a hash set and edges in a list, and exposes both as enumerations.
 */
using System.Collections.Generic;


namespace Bridelia
{
  public class UndirectedGraph : IGraph
  {
    private readonly HashSet<INode> _nodes = new HashSet<INode>();
    /// <summary>
    /// Unlike nodes, edges sit in a list, so adding the same edge twice stores it twice.
    /// </summary>
    private readonly List<IEdge> _edges = new List<IEdge>();

    public IEnumerable<INode> Nodes => _nodes;

    public IEnumerable<IEdge> Edges => _edges;

    public void AddNode(INode node)
    {
      // A node already present is ignored.
      _nodes.Add(node);
    }

    public void RemoveNode(INode node)
    {
      _nodes.Remove(node);
    }

    public void AddEdge(IEdge edge)
    {
      _edges.Add(edge);
    }
  }
}
