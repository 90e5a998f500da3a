namespace GarleVia.Libraries.Utils
{
	public interface IDijkstraNode
	{
		/// <summary>
		/// Whether a route may enter this node.
		/// </summary>
		bool DijkstraNode_CanPass { get; }
	}
}
