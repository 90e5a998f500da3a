namespace GarleVia.Libraries.Flow3D
{
	/// <summary>
	/// Empty is the default, so a new tile is empty.
	/// </summary>
	public enum TileType
	{
		Empty = 0,
		None = Empty,
		Dot,
		Block,
	}
}
