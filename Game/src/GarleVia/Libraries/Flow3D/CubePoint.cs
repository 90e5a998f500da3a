namespace GarleVia.Libraries.Flow3D
{
	/// <summary>
	/// Position of a tile: face, then column X and row Y on that face.
	/// </summary>
	public struct CubePoint
	{
		public readonly int Face;
		public readonly int X;
		public readonly int Y;

		public CubePoint(int face, int x, int y)
		{
			Face = face;
			X = x;
			Y = y;
		}

		/// <summary>
		/// Converts a point of the old flat layout of the three faces: face 0 is the top-left
		/// size x size square, face 1 lies to its right and face 2 below face 1, so neighbours in
		/// the flat layout are neighbours on the cube.
		/// </summary>
		public static CubePoint FromOld2DPoint(int x, int y, int size)
		{
			return new CubePoint(y >= size ? 2 : (x >= size ? 1 : 0), x % size, y % size);
		}

		public override string ToString()
		{
			return "(" + Face + ":" + X + "," + Y + ")";
		}
	}
}
