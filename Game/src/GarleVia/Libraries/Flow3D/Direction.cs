namespace GarleVia.Libraries.Flow3D
{
	/// <summary>
	/// A side of a tile. The game spells some sides several ways; each spelling is an alias of
	/// the same value.
	/// </summary>
	public enum Direction
	{
		Unknown = 0,
		None = Unknown,
		NONE = Unknown,
		N = Unknown,

		Left = 1,
		WEST = Left,

		Top = 2,
		Up = Top,
		NORTH = Top,

		Right = 3,
		EAST = Right,

		Bottom = 4,
		Down = Bottom,
		SOUTH = Bottom,
	}
}
