using System;
using System.Collections.Generic;
using System.Linq;
using GarleVia.Libraries.Utils;

namespace GarleVia.Libraries.Flow3D
{
	/// <summary>
	/// Tile in a puzzle. Can be a dot, block, or empty tile.
	/// </summary>
	public class Tile : IDijkstraNode
	{
		#region Public Fields
		
		/// <summary>
		/// Position of this tile in the puzzle.
		/// </summary>
		public CubePoint Point;

		/// <summary>
		/// What type of tile this is.
		/// </summary>
		public TileType Type;

		/// <summary>
		/// If this tile is a dot, what color it is.
		/// </summary>
		public int DotColor;

		/// <summary>
		/// Links through this tile when it is a bridge, null if there are none.
		/// </summary>
		public List<Link> Links;

		/// <summary>
		/// Tiles neighboring this one in no particular order.
		/// </summary>
		public readonly List<Tile> Neighbors = new List<Tile>(4);

		#endregion
		
		#region Private Fields

		/// <summary>
		/// Internal array for fast lookup by direction.
		/// </summary>
		readonly Tile[] NeighborsByDirection = new Tile[4];
		
		private const int NeighborIndex_Left = 0;
		private const int NeighborIndex_Top = 1;
		private const int NeighborIndex_Right = 2;
		private const int NeighborIndex_Bottom = 3;

		#endregion

		#region Constructor

		public Tile(CubePoint point)
		{
			Point = point;
		}

		#endregion
		
		#region Public Methods

		public bool DijkstraNode_CanPass
		{
			get;
			internal set;
		}

		public bool IsBridge
		{
			// A tile counts as a bridge only once it has at least one link.
			get { return Links != null && Links.Count > 0; }
		}
		
		/// <summary>
		/// All the colors using this tile.
		/// </summary>
		public List<int> Colors = new List<int>(1);

		public int ColorCount
		{
			get { return Colors.Count; }
		}

		/// <summary>
		/// Adds a color to this tile.
		/// </summary>
		public void AddColor(int color)
		{
			if (!this.Colors.Contains(color))
			{
				this.Colors.Add(color);
			}
		}

		/// <summary>
		/// Return whether the given tile is adjacent to this one.
		/// </summary>
		public bool IsAdjacentTo(Tile otherTile)
		{
			return Neighbors.Contains(otherTile);
		}

		/// <summary>
		/// Add a neighbor.
		/// </summary>
		/// <param name="tile">Tile new neighbor.</param>
		/// <param name="direction">Direction of the neighbor tile. Must be Left, Top, Right, Bottom.</param>
		public void SetNeighbor(Tile tile, Direction direction)
		{
			int index = DirectionAsIndex(direction);
			// Each direction can be set only once; a second assignment throws rather than
			// duplicating an entry in Neighbors.
			if (this.NeighborsByDirection[index] != null)
			{
				throw new Exception("Tile " + this.Point + ": A neighbor for " + direction + " is already defined (" + this.NeighborsByDirection[index].Point + ")");
			}

			this.NeighborsByDirection[index] = tile;
			this.Neighbors.Add(tile);
		}

		public Tile GetNeighbor(Direction direction)
		{
			return this.NeighborsByDirection[DirectionAsIndex(direction)];
		}
		
		/// <summary>
		/// Rotate neighbors and bridge links clockwise. 
		/// </summary>
		public void RotateNeighborsClockwise()
		{
			// Each slot takes the neighbor previously one step counter-clockwise. Neighbors keeps
			// its unordered contents.
			Tile firstNeighborLeftStored = NeighborsByDirection[NeighborIndex_Left];
			NeighborsByDirection[NeighborIndex_Left] = NeighborsByDirection[NeighborIndex_Bottom];
			NeighborsByDirection[NeighborIndex_Bottom] = NeighborsByDirection[NeighborIndex_Right];
			NeighborsByDirection[NeighborIndex_Right] = NeighborsByDirection[NeighborIndex_Top];
			NeighborsByDirection[NeighborIndex_Top] = firstNeighborLeftStored;

			if (Links != null)
			{
				foreach (Link link in Links)
				{
					link.fromDirection = link.fromDirection.GetDirectionClockwise();
					link.toDirection = link.toDirection.GetDirectionClockwise();
				}
			}
		}
		
		public List<Direction> GetAllowedDirections(Direction fromDirection)
		{
			if (IsBridge)
			{
				return Links.Where(link => link.fromDirection == fromDirection || link.isTwoWay && link.toDirection == fromDirection)
					.Select(link => link.fromDirection == fromDirection ? link.toDirection : link.fromDirection).ToList();
			}

			// The shared static list is returned, so callers must not modify it.
			return AllDirectionsList;
		}

		public Link GetLink(Tile fromTile, Tile toTile)
		{
			// A non-neighbor yields Unknown, which as the destination matches any link from that
			// direction.
			Direction fromDirection = GetDirectionTo(fromTile);
			Direction toDirection = GetDirectionTo(toTile);
			return GetLink(fromDirection, toDirection);
		}

		public Link GetLink(Direction fromDirection, Direction toDirection)
		{
			// Throws if Links is null, so call this only on bridge tiles. Two-way links also match
			// when traversed in reverse.
			return Links.FirstOrDefault(l => (l.fromDirection == fromDirection && (l.toDirection == toDirection || toDirection == Direction.Unknown)) ||
			                                 (l.isTwoWay && (l.fromDirection == toDirection || toDirection == Direction.Unknown) && l.toDirection == fromDirection));
		}
		
		public void AddLink(Link link)
		{
			if (Links == null)
			{
				Links = new List<Link>(2);
			}

			Links.Add(link);
		}

		public void RemoveLinks()
		{
			Links = null;
		}

		public void SetupCrossingBridge()
		{
			// This adds two straight two-way crossings; calling it twice duplicates the links.
			AddLink(new Link { fromDirection = Direction.Left, toDirection = Direction.Right, isTwoWay = true });
			AddLink(new Link { fromDirection = Direction.Top, toDirection = Direction.Bottom, isTwoWay = true });
		}
		
		/// <summary>
		/// Return the direction to the other tile, Unknown if it is not a neighbor.
		/// </summary>
		public Direction GetDirectionTo(Tile otherTile)
		{
			for (int i = 0; i < NeighborsByDirection.Length; i++)
			{
				if (otherTile == NeighborsByDirection[i])
				{
					// Comparison is by reference, and a null argument matches the first empty
					// slot.
					return IndexAsDirection(i);
				}
			}

			return Direction.Unknown;
		}
		
		#endregion
		
		#region Private Methods

		private static int DirectionAsIndex(Direction direction)
		{
			switch (direction)
			{
				case Direction.Left:
					return NeighborIndex_Left;
				case Direction.Top:
					return NeighborIndex_Top;
				case Direction.Right:
					return NeighborIndex_Right;
				case Direction.Bottom:
					return NeighborIndex_Bottom;
				default:
					throw new ArgumentException("Unexpected direction: " + direction, "direction");
			}
		}

		private static Direction IndexAsDirection(int directionIndex)
		{
			switch (directionIndex)
			{
				case NeighborIndex_Left:
					return Direction.Left;
				case NeighborIndex_Top:
					return Direction.Top;
				case NeighborIndex_Right:
					return Direction.Right;
				case NeighborIndex_Bottom:
					return Direction.Bottom;
				default:
					return Direction.Unknown;
			}
		}

		#endregion
		
		private static readonly List<Direction> AllDirectionsList = new List<Direction>
		{
			Direction.Left,
			Direction.Top,
			Direction.Right,
			Direction.Bottom,
		};

		public sealed class Link
		{
			public Direction fromDirection;
			public Direction toDirection;
			public bool isTwoWay;
		}
	}
}
