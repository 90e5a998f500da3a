/*
 * Models a path-drawing puzzle on one to six square faces of tiles joined edge to edge like a
 * cube, where each color's path is drawn between dots of that color. The constructor builds each
 * face and links neighbors within and across faces. Initialize then creates a Path for each dot
 * color and builds a DijkstraGraph in which runs of bridge tiles collapse into single longer
 * edges. Input flows through Select, then MoveTo, then Deselect: Select picks a color and trims
 * its path, MoveTo extends it, and Deselect counts a move, cuts other paths it crossed and raises
 * GameWon when every path is connected. In EditingMode the same calls place dots, blocks and
 * bridges and record each path's Solution.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using UnityEngine;

using GarleVia.Utils.Extensions;

using GarleVia.Libraries.Utils;

namespace GarleVia.Libraries.Flow3D
{
	public class CubePuzzle
	{
		/// <summary>
		/// Starts as an empty delegate, so TestGameWon can invoke it without a null check.
		/// </summary>
		public event Action GameWon = () => { };

		/// <summary>
		/// Colors listed here can no longer be selected in play mode; RevealLastSelectedPath adds
		/// to it when asked to lock.
		/// </summary>
		public readonly List<int> LockedColors = new List<int>();

		/// <summary>
		/// Switches Select, MoveTo and Deselect to their editing variants.
		/// </summary>
		public bool EditingMode;
		/// <summary>
		/// With Block or Bridge, Select_Editing toggles the clicked tile and selects nothing; any
		/// other value places an EditingColor dot.
		/// </summary>
		public EditingTool EditingTool;

		public int EditingColor;
		/// <summary>
		/// When false, MoveTo rejects non-bridge tiles already holding another color unless they
		/// also hold the selected color.
		/// </summary>
		public bool AllowMoveOverPipes;

		/// <summary>
		/// If true, a path can only be selected when you click on the end of the path
		/// </summary>
		public bool CanSelectPathsFromEndingOnly;

		/// <summary>
		/// Indicates max length of a autopath. 0 disables auto pathfinding. 1 is useful to allow just diagonal paths (only on the same face).
		/// 2 allows passing through an intermediate square
		/// </summary>
		public int MaxPathfindingPathLength;

		public int Size { get; private set; }
		public int Faces { get; private set; }

		/// <summary>
		/// Recomputed by UpdateGameData as the number of tiles carrying at least one color.
		/// </summary>
		public int FilledSquares { get; private set; }
		public int FilledPaths { get; private set; }
		/// <summary>
		/// Set by UpdatePuzzleData to the count of tiles that are not blocks.
		/// </summary>
		public int TotalTiles { get; private set; }
		public int TotalPaths { get { return _paths.Count; } }

		/// <summary>
		/// Incremented by Deselect when a newly chosen path changed length, and by each successful
		/// reveal.
		/// </summary>
		public int Moves { get; private set; }

		/// <summary>
		/// Zero means nothing is selected, so real colors start at 1.
		/// </summary>
		public int SelectedColor { get; private set; }
		public bool HasSelection { get { return SelectedColor > 0; } }

		public ICollection<Path> Paths { get { return _paths.Values; } }
		public IEnumerable<int> ColorsUsed { get { return _paths.Keys; } }
		public Path SelectedPath { get { return _paths.GetOrDefault(SelectedColor); } }
		public IEnumerable<Tile> AllTiles { get { return _allTiles; } }

		/// <summary>
		/// Maps each color to its path; RandomizeColors rewrites these keys and Unselect_Editing
		/// removes them.
		/// </summary>
		public readonly Dictionary<int, Path> _paths = new Dictionary<int, Path>();

		private readonly List<Tile> _allTiles = new List<Tile>();
		/// <summary>
		/// Most recently selected color first; GetLastSelectedColor uses this order to choose among
		/// colors sharing a tile.
		/// </summary>
		private readonly LinkedList<int> _lastSelectedColors = new LinkedList<int>();

		/// <summary>
		/// Indexed [face][x][y]; the outer face array holds columns, so x selects a column.
		/// </summary>
		private readonly Tile[][][] _grid;
		/// <summary>
		/// Null until Initialize runs; rebuilt whenever a bridge is added or removed in editing.
		/// </summary>
		private DijkstraGraph<Tile> _dijkstraGraph;

		/// <summary>
		/// Last color picked in play mode; RevealLastSelectedPath tries it first.
		/// </summary>
		private int _lastSelectedColor;
		/// <summary>
		/// Path length when play selection began, never below 1; Deselect compares it with the
		/// final length to decide whether a move happened.
		/// </summary>
		private int _basePathLength;
		/// <summary>
		/// Set when play selection switches to a different color; cleared only when Deselect counts
		/// a move.
		/// </summary>
		private bool _hasSelectedNewPath;

		/// <summary>
		/// Paths and the pathfinding graph only exist after Initialize, or after paths are created
		/// in editing.
		/// </summary>
		public CubePuzzle(int size, int faces)
		{
			Size = size;
			Faces = faces;

			_grid = CreateTiles(size, faces);
		}

		/// <summary>
		/// Builds a face column by column and appends its tiles to _allTiles, so that list runs
		/// face, then x, then y. Left and Right change x, Top and Bottom change y; links here stay
		/// inside the face, and ConnectFaces adds the cross-face ones.
		/// </summary>
		private Tile[][] CreateFace(int faceNumber, int width, int height)
		{
			var grid = new Tile[width][];
			for (var i = 0; i < width; i++)
			{
				grid[i] = new Tile[height];
				for (var j = 0; j < height; j++)
				{
					var tile = new Tile(new CubePoint(faceNumber, i, j));
					grid[i][j] = tile;
					_allTiles.Add(tile);
				}
			}

			for (var i = 0; i < width; i++)
			{
				for (var j = 0; j < height; j++)
				{
					var tile = grid[i][j];

					if (i > 0)
						tile.SetNeighbor(grid[i - 1][j], Direction.Left);

					if (j > 0)
						tile.SetNeighbor(grid[i][j - 1], Direction.Top);

					if (i < width - 1)
						tile.SetNeighbor(grid[i + 1][j], Direction.Right);

					if (j < height - 1)
						tile.SetNeighbor(grid[i][j + 1], Direction.Bottom);
				}
			}

			return grid;
		}

		/// <summary>
		/// Pairs the two edges tile by tile; each tile gets the other as its neighbor in the
		/// direction of its own edge, so leaving face1 through edgeOnFace1 enters face2 through
		/// edgeOnFace2. Reversing flips face1's order: with size 3, face1 tiles 0,1,2 meet face2
		/// tiles 2,1,0.
		/// </summary>
		private static void ConnectFaces(Tile[][] face1, Direction edgeOnFace1, Tile[][] face2, Direction edgeOnFace2, bool reversedConnection = false)
		{
			var connection1 = GetEdgeTiles(face1, edgeOnFace1);
			var connection2 = GetEdgeTiles(face2, edgeOnFace2);

			if (connection1.Count != connection2.Count)
				throw new Exception("Can't connect faces on the specified edge: they do not have the same size");

			if (reversedConnection)
				connection1 = connection1.Reverse().ToList();

			for (var i = 0; i < connection1.Count; i++)
			{
				var tile1 = connection1[i];
				var tile2 = connection2[i];

				tile1.SetNeighbor(tile2, edgeOnFace1);
				tile2.SetNeighbor(tile1, edgeOnFace2);
			}
		}

		/// <summary>
		/// Left and Right return a whole column, ordered by y; Top and Bottom take one tile from
		/// each column, ordered by x.
		/// </summary>
		private static IList<Tile> GetEdgeTiles(Tile[][] face, Direction edge)
		{
			switch (edge)
			{
				case Direction.Left:
					return face[0];

				case Direction.Right:
					return face[face.Length - 1];

				case Direction.Top:
					return face.Select(col => col[0]).ToList();

				case Direction.Bottom:
					return face.Select(col => col[col.Length - 1]).ToList();
			}

			throw new Exception("Unexpected edge: " + edge);
		}

		/// <summary>
		/// Each added face joins the faces built before it: 1, 2, 2, 3 and 4 edge pairs as the face
		/// count rises. With six faces that makes twelve joined edges, one per cube edge. Face
		/// edges with no partner keep a null neighbor.
		/// </summary>
		private Tile[][][] CreateTiles(int size, int faceCount)
		{
			if (faceCount < 1 || faceCount > 6)
				throw new ArgumentException("Invalid number of faces", "faceCount");

			var grid = new Tile[faceCount][][];
			for (var setFace = 0; setFace < faceCount; setFace++)
				grid[setFace] = CreateFace(setFace, size, size);

			if (faceCount >= 2)
			{
				ConnectFaces(grid[0], Direction.Right, grid[1], Direction.Left);
			}
			if (faceCount >= 3)
			{
				ConnectFaces(grid[0], Direction.Bottom, grid[2], Direction.Left, reversedConnection: true);
				ConnectFaces(grid[1], Direction.Bottom, grid[2], Direction.Top);
			}
			if (faceCount >= 4)
			{
				ConnectFaces(grid[0], Direction.Left, grid[3], Direction.Left, reversedConnection: true);
				ConnectFaces(grid[2], Direction.Bottom, grid[3], Direction.Top);
			}
			if (faceCount >= 5)
			{
				ConnectFaces(grid[1], Direction.Right, grid[4], Direction.Top, reversedConnection: true);
				ConnectFaces(grid[2], Direction.Right, grid[4], Direction.Left);
				ConnectFaces(grid[3], Direction.Right, grid[4], Direction.Bottom);
			}
			if (faceCount == 6)
			{
				ConnectFaces(grid[0], Direction.Top, grid[5], Direction.Right, reversedConnection: true);
				ConnectFaces(grid[1], Direction.Top, grid[5], Direction.Top, reversedConnection: true);

				ConnectFaces(grid[3], Direction.Bottom, grid[5], Direction.Bottom, reversedConnection: true);
				ConnectFaces(grid[4], Direction.Right, grid[5], Direction.Left);
			}

			return grid;
		}

		/// <summary>
		/// Resets SelectedColor directly rather than through Deselect, so no move is counted and no
		/// win test runs. GetOrCreatePath skips tiles with DotColor 0, so only dot colors get
		/// paths.
		/// </summary>
		public void Initialize()
		{
			foreach (var path in _paths.Values)
				path.Clear();
			SelectedColor = 0;

			foreach (var tile in _allTiles)
				GetOrCreatePath(tile.DotColor);

			UpdatePuzzleData();
			UpdateDijkstraGraph();
		}

		private void UpdatePuzzleData()
		{
			TotalTiles = _allTiles.Count(tile => tile.Type != TileType.Block);
		}

		/// <summary>
		/// Bridge tiles are never nodes; AddDijkstraNodeEdge routes each non-bridge tile's edges
		/// through any bridges beside it.
		/// </summary>
		private void UpdateDijkstraGraph()
		{
			_dijkstraGraph = new DijkstraGraph<Tile>();

			foreach (var tile in _allTiles)
			{
				if (tile.IsBridge)
					continue;

				var edges = new Dictionary<Tile, DijkstraGraph<Tile>.Edge>();

				AddDijkstraNodeEdge(edges, tile, Direction.Top);
				AddDijkstraNodeEdge(edges, tile, Direction.Right);
				AddDijkstraNodeEdge(edges, tile, Direction.Bottom);
				AddDijkstraNodeEdge(edges, tile, Direction.Left);

				_dijkstraGraph.AddNode(tile, edges);
			}
		}

		/// <summary>
		/// Steps from the tile, following bridges until it reaches a non-bridge tile, and records
		/// the bridges as intermediate nodes. For example, A, then bridge B, then C gives an edge A
		/// to C with length 2 and intermediates [B]. A null neighbor ends the walk with no edge.
		/// Block tiles still become nodes; FindPathTo controls passability through
		/// DijkstraNode_CanPass.
		/// </summary>
		private static void AddDijkstraNodeEdge(Dictionary<Tile, DijkstraGraph<Tile>.Edge> edges, Tile fromTile, Direction toDirection)
		{
			var length = 0;

			var nextSquare = fromTile;

			var intermediateNodes = new List<Tile>();

			var nextDirection = toDirection;

			do
			{
				if (length > 0)
					intermediateNodes.Add(nextSquare);
				length++;

				var prevSquare = nextSquare;

				nextSquare = nextSquare.GetNeighbor(nextDirection);
				if (nextSquare == null)
					return;

				if (nextSquare.IsBridge)
				{
					var dirToPrev = nextSquare.GetDirectionTo(prevSquare);
					var link = nextSquare.GetLink(dirToPrev, Direction.Unknown);

					// Takes the bridge link touching the side just entered and leaves by its other
					// end.
					nextDirection = (link.fromDirection == dirToPrev ? link.toDirection : link.fromDirection);
				}
			}
			while (nextSquare.IsBridge);

			edges.Add(nextSquare, new DijkstraGraph<Tile>.Edge(length, intermediateNodes));
		}

		public Tile GetTile(CubePoint pt)
		{
			return _grid[pt.Face][pt.X][pt.Y];
		}

		public Tile GetTile(int face, int x, int y)
		{
			return _grid[face][x][y];
		}

		/// <summary>
		/// Shuffles the existing colors and maps 1, 2, 3 and so on onto them. For example, colors
		/// {1,2,3} shuffled to [3,1,2] give 1→3, 2→1, 3→2, so a dot of color 1 becomes 3 and path 1
		/// is stored under 3.
		/// </summary>
		public void RandomizeColors(System.Random random = null)
		{
			var colors = _paths.Keys.ToList();
			var map = new Dictionary<int, int>();

			var nextColor = 1;

			colors.Shuffle(random);
			foreach (var color in colors)
				map[nextColor++] = color;

			foreach (var tile in _allTiles)
			{
				if (tile.DotColor > 0)
					tile.DotColor = map[tile.DotColor];
			}

			// Snapshot needed because the loop below overwrites _paths entries that later
			// iterations still read.
			var clonePaths = _paths.ToDictionary(p => p.Key, p => p.Value);
			foreach (var color in colors)
			{
				var newColor = map[color];
				_paths[newColor] = clonePaths[color];
				_paths[newColor].Color = newColor;
			}

			// Rebuilds every tile's color list from the renamed paths.
			RefreshCubeColors();
		}

		/// <summary>
		/// Moves each face's tiles to the next face index (0→1, 1→2, 2→0) and turns them a quarter
		/// clockwise, or twice for the face landing on 0. Each tile's neighbor directions are then
		/// turned to match. Tile.Point is already updated when Face is tested, so the test sees the
		/// new face.
		/// </summary>
		public void RotateClockwise()
		{
			if (Faces != 3)
				throw new NotImplementedException("Rotation is currently supported only for cubes with 3 faces");

			var newGrid = new Tile[Faces][][];
			for (var face = 0; face < Faces; face++)
			{
				var newFace = (face + 1) % Faces;

				newGrid[newFace] = CreateFaceRotatedClockwise(newFace, _grid[face]);
				if (newFace == 0)
					newGrid[newFace] = CreateFaceRotatedClockwise(newFace, newGrid[newFace]);
			}

			for (var face = 0; face < Faces; face++)
				_grid[face] = newGrid[face];

			foreach (var tile in _allTiles)
			{
				tile.RotateNeighborsClockwise();
				if (tile.Point.Face == 0)
					tile.RotateNeighborsClockwise();
			}
		}

		/// <summary>
		/// Moves the tile at (fx, fy) to (height−1−fy, fx); on a 3×3 face (0,0) goes to (2,0) and
		/// (2,0) goes to (2,2). It rewrites each Tile.Point in place, and width and height swap.
		/// </summary>
		private static Tile[][] CreateFaceRotatedClockwise(int newFaceNumber, Tile[][] face)
		{
			var faceWidth = face.Length;
			var faceHeight = face[0].Length;

			var newWidth = faceHeight;
			var newHeight = faceWidth;

			var newFace = new Tile[newWidth][];
			for (var col = 0; col < newWidth; col++)
				newFace[col] = new Tile[newHeight];

			for (var fx = 0; fx < faceWidth; fx++)
			{
				for (var fy = 0; fy < faceHeight; fy++)
				{
					var tile = face[fx][fy];

					var newPoint = new CubePoint(newFaceNumber, faceHeight - 1 - fy, fx);
					tile.Point = newPoint;
					newFace[newPoint.X][newPoint.Y] = tile;
				}
			}

			return newFace;
		}

		/// <summary>
		/// Deselect first commits the previous selection. A negative result from the mode-specific
		/// select means nothing was selected.
		/// </summary>
		public bool Select(Tile tile)
		{
			Deselect();
			var color = (EditingMode ? Select_Editing(tile) : Select_Playing(tile));

			if (color < 0)
				return false;

			SelectedColor = color;

			_lastSelectedColors.Remove(color);
			_lastSelectedColors.AddFirst(color);

			UpdateGameData();

			return true;
		}

		/// <summary>
		/// Prefers the most recently selected of the colors on the tile, then its dot color. It
		/// returns -1 for a blank tile, a locked color, or, when selection from the end only is
		/// enabled, a non-dot tile other than the path's last tile.
		/// </summary>
		public int FindColorToSelect_Playing(Tile tile)
		{
			var color = GetLastSelectedColor(tile.Colors);
			if (color == 0)
			{
				color = tile.DotColor;
				if (color == 0)
					return -1;
			}

			if (LockedColors.Contains(color))
				return -1;

			var path = _paths[color];
			if (CanSelectPathsFromEndingOnly && tile.Type != TileType.Dot && path.Length > 0 && tile != path.LastTile)
				return -1;

			return color;
		}

		/// <summary>
		/// Clicking a dot restarts the path. Any other tile cuts the path there, and AddTile puts
		/// the clicked tile back. Example: an untouched path of length 0 gives a base of 1; after
		/// the click its length is 1, so deselecting without moving counts no move.
		/// </summary>
		private int Select_Playing(Tile tile)
		{
			var color = FindColorToSelect_Playing(tile);
			if (color <= 0)
				return -1;

			var path = _paths[color];

			_basePathLength = Mathf.Max(1, path.Length);

			if (tile.Type == TileType.Dot)
				path.Clear();
			else
				path.ClearFromTile(tile);

			path.AddTile(tile);

			_hasSelectedNewPath = _hasSelectedNewPath || (color != _lastSelectedColor);
			_lastSelectedColor = color;

			return color;
		}

		/// <summary>
		/// Clicking the first tile of a path of length two or more reverses the path so it can be
		/// extended from there; clicking its last tile just selects it. Any other tile that holds a
		/// color is refused. Otherwise the tool acts, or a new EditingColor dot replaces the old
		/// endpoints.
		/// </summary>
		private int Select_Editing(Tile tile)
		{
			var color = GetLastSelectedColor(tile.Colors);
			if (color <= 0)
				color = EditingColor;

			var path = GetPath(color);
			if (path != null)
			{
				if (path.Length >= 2 && path.FirstTile == tile)
				{
					// start tile, reverse path
					path.ReversePath();
					return color;
				}
				else if (path.Length >= 1 && path.LastTile == tile)
				{
					return color;
				}
			}

			if (tile.ColorCount > 0)
				return -1;

			if (EditingTool == EditingTool.Block)
			{
				if (!tile.IsBridge)
					tile.Type = (tile.Type == TileType.Block ? TileType.Empty : TileType.Block);

				return -1;
			}
			else if (EditingTool == EditingTool.Bridge)
			{
				if (tile.Type == TileType.Empty && tile.ColorCount == 0)
				{
					if (tile.IsBridge)
						tile.RemoveLinks();
					else
						tile.SetupCrossingBridge();

					UpdateDijkstraGraph();
				}

				return -1;
			}

			// Returns null only when EditingColor is zero or negative.
			path = GetOrCreatePath(color);
			if (path == null)
				throw new Exception("path is null. Should not happen");

			// Only when the length is greater than 1, so a single-tile path is reset just once,
			// through path[0].
			if (path.Length > 1)
			{
				path[path.Length - 1].Type = TileType.Empty;
				path[path.Length - 1].DotColor = 0;
			}

			if (path.Length > 0)
			{
				path[0].Type = TileType.Empty;
				path[0].DotColor = 0;

				path.Clear();
			}

			tile.Type = TileType.Dot;
			tile.DotColor = EditingColor;

			path.AddTile(tile);

			return color;
		}

		/// <summary>
		/// Requires a selection and a non-block target; clicking the current last tile does
		/// nothing.
		/// </summary>
		public bool MoveTo(Tile toTile, bool usePathfinding = true)
		{
			if (!HasSelection ||
				toTile.Type == TileType.Block ||
				!AllowMoveOverPipes && !toTile.IsBridge && toTile.ColorCount > 0 && !toTile.Colors.Contains(SelectedColor))
				return false;

			var path = _paths[SelectedColor];
			if (path.LastTile == toTile)
				return false;

			return (EditingMode ? MoveTo_Editing(path, toTile) : MoveTo_Playing(path, toTile));
		}

		/// <summary>
		/// Moving onto a tile already in this path cuts the path back to it. Otherwise a connected
		/// path cannot grow, and the pathfinder's tiles are appended.
		/// </summary>
		private bool MoveTo_Playing(Path path, Tile toTile)
		{
			if (toTile.Colors.Contains(path.Color))
			{
				path.ClearFromTile(toTile);
				path.AddTile(toTile);

				RefreshCubeColors();
				UpdateGameData();
			}
			else
			{
				if (path.IsConnected)
					return false;

				var pathFromPathfinder = FindPathTo(path, toTile);
				if (pathFromPathfinder == null || pathFromPathfinder.Count == 0)
					return false;

				foreach (var colorToSquare in pathFromPathfinder)
					path.AddTile(colorToSquare);

				UpdateGameData();
			}

			return true;
		}

		/// <summary>
		/// Stepping onto the second-to-last tile cuts the path back one step. Otherwise the path is
		/// cut at the first found tile that is already colored or a dot. The old moving end stops
		/// being a dot, the tiles are stored as the Solution, and toTile becomes the new end dot.
		/// </summary>
		private bool MoveTo_Editing(Path path, Tile toTile)
		{
			Tile tileToClear = null;
			List<Tile> pathFromPathfinder;

			if (path.Length >= 2 && path.Tiles[path.Length - 2] == toTile)
			{
				tileToClear = toTile;
				pathFromPathfinder = new List<Tile> { toTile };

				RefreshCubeColors();
			}
			else
			{
				pathFromPathfinder = FindPathTo(path, toTile);
				if (pathFromPathfinder == null)
					return false;

				tileToClear = pathFromPathfinder.FirstOrDefault(t => t.ColorCount > 0 || t.Type == TileType.Dot && t.DotColor > 0);
			}

			if (path.Length >= 2)
			{
				path.LastTile.Type = TileType.Empty;
				path.LastTile.DotColor = 0;
			}

			if (tileToClear != null)
				path.ClearFromTile(tileToClear);

			foreach (var square in pathFromPathfinder)
				path.AddTile(square);

			path.Solution = path.Tiles.ToList();

			toTile.Type = TileType.Dot;
			toTile.DotColor = SelectedColor;

			UpdateGameData();

			return true;
		}

		/// <summary>
		/// Cutting crossed paths happens before editing cleanup and the win test, so FilledPaths
		/// reflects the final layout.
		/// </summary>
		public void Deselect()
		{
			if (SelectedColor == 0)
				return;

			if (_hasSelectedNewPath && _basePathLength != _paths[SelectedColor].Length)
			{
				_hasSelectedNewPath = false;
				Moves++;
			}

			ClearPathsOverriddenBy(SelectedColor);

			if (EditingMode)
				Unselect_Editing();

			SelectedColor = 0;
			UpdateGameData();

			TestGameWon();
		}

		/// <summary>
		/// A path left with a single tile is only a dot, so the dot and the color's entry are
		/// removed.
		/// </summary>
		private void Unselect_Editing()
		{
			var path = _paths[SelectedColor];
			if (path.Length == 1)
			{
				path[0].DotColor = 0;
				path[0].Type = TileType.Empty;

				path.Clear();
				path.ClearSolution();
				_paths.Remove(SelectedColor);
			}

			UpdatePuzzleData();
		}

		/// <summary>
		/// Cuts every other path at each non-bridge tile of this color's path, so two pipes can
		/// only share bridge tiles.
		/// </summary>
		private void ClearPathsOverriddenBy(int color)
		{
			foreach (var tile in _paths[color])
			{
				// We don't override pipes that pass through a bridge
				if (tile.IsBridge)
					continue;

				foreach (var pair in _paths)
				{
					if (pair.Key == color)
						continue;

					pair.Value.ClearFromTile(tile);
				}
			}
		}

		/// <summary>
		/// Resets dots, tile colors, paths and locks; Moves and the Dijkstra graph are left as they
		/// are.
		/// </summary>
		public void DeleteAllPaths()
		{
			foreach (var tile in AllTiles)
			{
				if (tile.Type == TileType.Dot)
				{
					tile.Type = TileType.Empty;
					tile.DotColor = 0;
				}

				tile.Colors.Clear();
			}

			_paths.Clear();
			LockedColors.Clear();
		}

		private void RefreshCubeColors()
		{
			foreach (var tile in _allTiles)
				tile.Colors.Clear();

			foreach (var path in _paths.Values)
			{
				foreach (var tile in path)
					tile.AddColor(path.Color);
			}
		}

		/// <summary>
		/// Returns whichever given color appears earliest in the recency list; the inner loop stops
		/// at the best index found so far. Example: recency [5,2,7] and colors [7,2] return 2. If
		/// none appears, it returns colors[0], or 0 for an empty list.
		/// </summary>
		private int GetLastSelectedColor(IList<int> colors)
		{
			var lastIndex = int.MaxValue;
			var lastColor = 0;
			foreach (var color in colors)
			{
				var index = 0;
				foreach (var col in _lastSelectedColors)
				{
					if (index >= lastIndex)
						break;

					if (col == color)
					{
						lastIndex = index;
						lastColor = color;

						break;
					}

					index++;
				}
			}

			return (lastColor > 0 || colors.Count == 0 ? lastColor : colors[0]);
		}

		private void UpdateGameData()
		{
			FilledSquares = 0;
			foreach (var tile in _allTiles)
			{
				if (tile.ColorCount > 0)
					FilledSquares++;
			}

			FilledPaths = _paths.Values.Count(path => path.IsConnected);
		}

		private void TestGameWon()
		{
			if (FilledPaths == TotalPaths)
			{
				GameWon();
			}
		}

		/// <summary>
		/// Returns the tiles to append after the path's last tile, or null. A single direct step is
		/// used when pathfinding length is below 2, when the tiles are adjacent, or when either end
		/// is a bridge. A bridge only passes if a link joins the entry and exit tiles.
		/// </summary>
		private List<Tile> FindPathTo(Path path, Tile toTile)
		{
			var lastColorTile = path.LastTile;

			if (lastColorTile == toTile)
				return null;

			var selectedColor = SelectedColor;
			var isAdjacent = lastColorTile.IsAdjacentTo(toTile);

			if (MaxPathfindingPathLength < 2 || isAdjacent || lastColorTile.IsBridge || toTile.IsBridge)
			{
				if (!isAdjacent || (toTile.Type == TileType.Dot && toTile.DotColor != selectedColor))
					return null;

				if (lastColorTile.IsBridge && path.Length >= 2 && lastColorTile.GetLink(path[path.Length - 2], toTile) == null)
					return null;

				if (toTile.IsBridge && toTile.GetLink(lastColorTile, toTile) == null)
					return null;

				return new List<Tile>() { toTile };
			}

			// Pathfinding needs an uncolored target that is not another color's dot. Passable
			// tiles are the start plus empty, non-block tiles and dots of this color.
			if (toTile.ColorCount > 0 || (toTile.Type == TileType.Dot && toTile.DotColor != selectedColor))
				return null;

			foreach (var tile in _allTiles)
				tile.DijkstraNode_CanPass = (tile == lastColorTile || (tile.ColorCount == 0 && tile.Type != TileType.Block && (tile.Type != TileType.Dot || tile.DotColor == selectedColor)));

			var shortestPath = _dijkstraGraph.FindShortestPath(lastColorTile, toTile, MaxPathfindingPathLength);
			if (shortestPath == null || shortestPath.Count == 0)
				return null;

			// Truncates after the first dot of this color, since the path would end there.
			for (var i = 0; i < shortestPath.Count - 1; i++)
			{
				var _tile = shortestPath[i];
				if (_tile.Type == TileType.Dot && _tile.DotColor == selectedColor)
				{
					shortestPath.RemoveRange(i + 1, shortestPath.Count - (i + 1));
					break;
				}
			}

			// The start is put in front only so the first gap can be expanded, and it is removed
			// again afterward.
			shortestPath.Insert(0, lastColorTile);

			for (var i = 0; i < shortestPath.Count - 1; i++)
			{
				var _tile0 = shortestPath[i];
				var _tile1 = shortestPath[i + 1];

				// Non-adjacent neighbors mean a collapsed bridge edge, so its bridge tiles are
				// spliced in and skipped.
				if (!_tile0.IsAdjacentTo(_tile1))
				{
					var edge = _dijkstraGraph.GetEdge(_tile0, _tile1);

					shortestPath.InsertRange(i + 1, edge.IntermediateNodes);
					i += edge.IntermediateNodes.Count;
				}
			}

			shortestPath.RemoveAt(0);

			var allTiles = path.Tiles.Concat(shortestPath).ToList();
			// Rejects a route that would revisit a tile already in the path.
			if (allTiles.Distinct().Count() != allTiles.Count)
				return null;

			return shortestPath;
		}

		/// <summary>
		/// Targets the last selected color unless it is missing or already connected. Otherwise it
		/// targets the lowest-numbered unconnected color in 1..TotalPaths and throws if a number in
		/// that range has no path.
		/// </summary>
		public bool RevealLastSelectedPath(bool lockColor = false)
		{
			var colorToReveal = _lastSelectedColor;
			if (colorToReveal <= 0 || _paths[colorToReveal].IsConnected)
			{
				colorToReveal = 0;
				for (var col = 1; col <= TotalPaths; col++)
				{
					if (!_paths.ContainsKey(col))
						throw new Exception("No path with color " + col);

					var path = _paths[col];
					if (!path.IsConnected)
					{
						colorToReveal = col;
						break;
					}
				}
			}

			if (colorToReveal <= 0)
				return false;

			if (!_paths[colorToReveal].RevealSolution())
				return false;

			ClearPathsOverriddenBy(colorToReveal);
			Moves++;

			UpdateGameData();
			TestGameWon();

			if (lockColor)
				LockedColors.Add(colorToReveal);

			return true;
		}

		/// <summary>
		/// Marks both ends as dots of the color and stores a copy as the Solution; the path itself
		/// stays empty. The loop only logs when neighboring entries are not adjacent.
		/// </summary>
		public void SetPath(int color, IList<Tile> path)
		{
			var firstTile = path[0];
			var lastTile = path[path.Count - 1];

			firstTile.Type = TileType.Dot;
			lastTile.Type = TileType.Dot;

			firstTile.DotColor = color;
			lastTile.DotColor = color;

			GetOrCreatePath(color).Solution = path.ToList();

			for (var i = 0; i < path.Count - 1; i++)
			{
				if (!path[i].IsAdjacentTo(path[i + 1]))
					Debug.Log("Test");
			}
		}

		/// <summary>
		/// Returns null for colors of zero or below, so blank tiles never create a path.
		/// </summary>
		private Path GetOrCreatePath(int color)
		{
			if (color <= 0)
				return null;

			Path path;
			if (_paths.ContainsKey(color))
			{
				path = _paths[color];
			}
			else
			{
				path = _paths[color] = new Path(color);
			}

			return path;
		}

		public Path GetPath(int color)
		{
			return _paths.ContainsKey(color) ? _paths[color] : null;
		}

		/// <summary>
		/// Writes each face row by row, y outer and x inner, using each tile's string form.
		/// </summary>
		public string Debug_GetTextGrid()
		{
			var sb = new StringBuilder();

			for (var face = 0; face < _grid.Length; face++)
			{
				var grid = _grid[face];

				sb.Append("Face " + face + ":\n");

				for (var y = 0; y < grid[0].Length; y++)
				{
					for (var x = 0; x < grid.Length; x++)
						sb.Append(grid[x][y]);

					sb.Append("\n");
				}
			}

			return sb.ToString();
		}
	}

	public static class EnumExtensions
	{
		/// <summary>
		/// Unknown is never opposite to anything.
		/// </summary>
		public static bool IsOpposite(this Direction direction, Direction other)
		{
			return		direction == Direction.Bottom && other == Direction.Top ||
						direction == Direction.Top && other == Direction.Bottom ||
						direction == Direction.Left && other == Direction.Right ||
						direction == Direction.Right && other == Direction.Left;
		}

		/// <summary>
		/// Cycles Left→Top→Right→Bottom→Left; Unknown and other values give Unknown.
		/// </summary>
		public static Direction GetDirectionClockwise(this Direction direction)
		{
			switch (direction)
			{
				case Direction.Left: return Direction.Top;
				case Direction.Top: return Direction.Right;
				case Direction.Right: return Direction.Bottom;
				case Direction.Bottom: return Direction.Left;
			}

			return Direction.Unknown;
		}

		/// <summary>
		/// Top maps to up even though Top decreases y in the grid, so grid y grows downward
		/// relative to world space.
		/// </summary>
		public static Vector3 AsVector3(this Direction direction)
		{
			switch (direction)
			{
				case Direction.Left: return Vector3.left;
				case Direction.Top: return Vector3.up;
				case Direction.Right: return Vector3.right;
				case Direction.Bottom: return Vector3.down;
			}
			return Vector3.zero;
		}
	}
}
