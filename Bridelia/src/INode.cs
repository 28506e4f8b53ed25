namespace Bridelia
{
  /// <summary>
  /// A node of an IGraph.
  /// </summary>
  public interface INode
  {
  }
}
