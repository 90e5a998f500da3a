using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace GarleVia.Libraries.Flow3D
{
	/// <summary>
	/// Path within a puzzle with a color and tiles the user must click to solve the puzzle.
	/// </summary>
	public class Path : IEnumerable<Tile>
	{
		public readonly List<Tile> Tiles = new List<Tile>();
		public int Color;

		public Path(int color)
		{
			this.Color = color;
		}
		
		#region Properties

		/// <summary>
		/// The actual correct solution. All solutions can be solved with a single path per color.
		/// </summary>
		public IList<Tile> Solution { get; set; }
		
		/// <summary>
		/// Number of tiles in the path.
		/// </summary>
		public int Length
		{
			get { return Tiles.Count; }
		}
		
		/// <summary>
		/// Indexer for tiles.
		/// </summary>
		public Tile this[int index]
		{
			get { return this.Tiles[index]; }
		}

		/// <summary>
		/// First tile in the path.
		/// </summary>
		public Tile FirstTile
		{
			// Returns null when the path is empty.
			get { return (this.Tiles.Count > 0) ? this.Tiles[0] : null; }
		}
		
		/// <summary>
		/// Last tile in the path, null if path is empty.
		/// </summary>
		public Tile LastTile
		{
			get { return (this.Tiles.Count > 0) ? this.Tiles[this.Tiles.Count - 1] : null; }
		}

		/// <summary>
		/// Is the path's last tile a dot.
		/// </summary>
		public bool IsConnected
		{
			// Checks only the last tile's type, not its color or whether the first tile is a dot.
			get { return Tiles.Count >= 2 && this.Tiles[this.Tiles.Count - 1].Type == TileType.Dot; }
		}

		#endregion
		
		#region Public Methods

		/// <summary>
		/// Add a tile to this path.
		/// </summary>
		/// <param name="tile">Tile to add.</param>
		public void AddTile(Tile tile)
		{
			this.Tiles.Add(tile);
			// AddColor ignores duplicates, so a tile added twice keeps one entry for this color.
			tile.AddColor(this.Color);
		}
		
		/// <summary>
		/// Insert a tile into the path at the specified index.
		/// </summary>
		/// <param name="index">Index to insert the tile at.</param>
		/// <param name="tile">Tile to add.</param>
		public void AddTileBefore(int index, Tile tile)
		{
			this.Tiles.Insert(index, tile);
			tile.AddColor(this.Color);
		}

		/// <summary>
		/// Insert a tile not at the end, N tiles from the end.
		/// </summary>
		/// <param name="offsetFromEnd">Offset from end. 0 to put as last tile.</param>
		/// <param name="tile">Tile to add.</param>
		public void InsertTileFromEnd(int offsetFromEnd, Tile tile)
		{
			// With offsetFromEnd 0 the tile is appended at the end; with 1 it goes just before the
			// last tile.
			this.Tiles.Insert(this.Tiles.Count - offsetFromEnd, tile);
			tile.AddColor(this.Color);
		}
		
		/// <summary>
		/// Does the path have the specified tile.
		/// </summary>
		public bool Contains(Tile tileToFind)
		{
			return this.Tiles.Contains(tileToFind);
		}

		/// <summary>
		/// Replace the path with the solution, filling in any empty tiles.
		/// </summary>
		public bool RevealSolution()
		{
			if (this.Solution == null || this.Solution.Count == 0) return false;

			// Clear removes this color from the old tiles before the solution tiles get it back.
			Clear();

			foreach (Tile tile in this.Solution)
			{
				AddTile(tile);
			}

			return true;
		}
		
		/// <summary>
		/// Clear the path's tiles.
		/// </summary>
		public void Clear()
		{
			if (this.Tiles.Count > 0)
			{
				// Clearing from the first tile removes every tile through the last.
				ClearFromTile(this.Tiles[0]);
			}
		}
		
		/// <summary>
		/// Clear the path's solution.
		/// </summary>
		public void ClearSolution()
		{
			if (this.Solution != null) this.Solution.Clear();
		}
		
		/// <summary>
		/// Clear the path's tiles from the tile specified.
		/// </summary>
		/// <param name="startTile">Tile to start clearing from.</param>
		public void ClearFromTile(Tile startTile)
		{
			int startIndex = this.Tiles.IndexOf(startTile);
			// If the tile is absent, IndexOf returns -1 and ClearRange does nothing.
			ClearRange(startIndex, this.Tiles.Count - 1);
		}
		
		/// <summary>
		/// Clear the path's tiles up to the tile specified.
		/// </summary>
		/// <param name="toTile">Tile to stop clearing at.</param>
		public void ClearToTile(Tile toTile)
		{
			// Clears inclusive of toTile; does nothing if it is absent.
			ClearRange(0, this.Tiles.IndexOf(toTile));
		}
		
		/// <summary>
		/// Clear swatch of tiles on end of path.
		/// </summary>
		/// <param name="offsetFromEnd">Offset of tiles from end of path where 0 is last tile.</param>
		/// <param name="count">Number of tiles to clear.</param>
		public void ClearTilesFromEnd(int offsetFromEnd, int count)
		{
			// For example, with Count 10, offset 0 and count 3, indices 7..9 are cleared. A
			// negative start does nothing.
			int rangeStart = this.Tiles.Count - offsetFromEnd - count;
			ClearRange(rangeStart, rangeStart + count - 1);
		}

		private void ClearRange(int from, int to)
		{
			// A negative bound means "not found" and is ignored instead of throwing.
			if (from < 0 || to < 0) return;

			if (from > to)
			{
				throw new ArgumentException("from > to");
			}

			// Clear color from all these
			for (int i = from; i <= to; i++)
			{
				// The color is removed once per tile, matching AddColor's one-entry-per-color
				// rule.
				Tiles[i].Colors.Remove(Color);
			}

			Tiles.RemoveRange(from, to - from + 1);
		}

		/// <summary>
		/// Get a list of tiles from a given tile up to, but not including, the last tile of the path.
		/// </summary>
		/// <param name="tileToFind">Tile to find to start list at.</param>
		/// <returns>List of tiles.</returns>
		public List<Tile> GetTilesFrom(Tile tileToFind)
		{
			var foundTiles = new List<Tile>();
			bool found = false;

			// The last tile is excluded even when it is the found tile.
			for (int i = 0; i < this.Tiles.Count - 1; i++)
			{
				Tile tile = this.Tiles[i];
				if (!found && tile == tileToFind)
				{
					found = true;
				}

				if (found)
				{
					foundTiles.Add(tile);
				}
			}

			return foundTiles;
		}

		/// <summary>
		/// Find a tile in the path and return the tile after it.
		/// </summary>
		/// <param name="tileToFind">Tile that must exist in the path.</param>
		/// <returns>Tile after given tile, null if not found or last tile.</returns>
		public Tile GetTileAfter(Tile tileToFind)
		{
			for (int i = 0; i < Tiles.Count - 1; i++)
			{
				Tile tile = Tiles[i];
				if (tile == tileToFind)
				{
					return Tiles[i + 1];
				}
			}

			return null;
		}

		/// <summary>
		/// Reverse the order of the tiles in the path.
		/// </summary>
		public void ReversePath()
		{
			// Tile colors are unaffected, since membership doesn't depend on order.
			this.Tiles.Reverse();
		}
		
		#endregion
		
		#region IEnumerable Implementations
		
		public IEnumerator<Tile> GetEnumerator()
		{
			return this.Tiles.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion
		
		#region Object Overrides
		
		public override string ToString()
		{
			return this.Tiles.Count > 0 ? this.Tiles.Select(s => s.ToString()).Aggregate((i, j) => i + " " + j) : "[Empty]";
		}
		
		#endregion
	}
}
