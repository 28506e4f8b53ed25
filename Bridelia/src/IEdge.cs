namespace Bridelia
{
  /// <summary>
  /// An edge of an IGraph.
  /// </summary>
  public interface IEdge
  {
  }
}
