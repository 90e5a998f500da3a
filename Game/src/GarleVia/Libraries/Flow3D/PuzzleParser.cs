using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PelnoNor.Utils;

namespace GarleVia.Libraries.Flow3D
{
	/// <summary>
	/// Convert puzzle files to and from text and binary format.
	/// </summary>
	/// <remarks>
	/// PackLevelsBinary() and ParseLevelBinary() are used together for the binary format.
	/// PackLevelsText(), ConvertSingleText(), ParseLevelText() and ParseSingleTextWithSpecificVersion()
	/// are for the text format.
	/// 
	/// ==================
	/// Binary v1 format
	/// ==================
	/// 
	/// The pack file starts with the index, (8-bits = 1) (16-bits = puzzle count)
	/// Then 24-bits for each puzzle to define where it starts, in bytes from the start of the puzzle data.
	///
	/// The puzzle data comes right after, at a position defined by the index. For each puzzle:
	/// (8-bits = size) (8-bits = block count) { (8-bits = X) (8-bits = Y) } x blockCount
	/// (8-bits = num paths) { (8-bits = color) (8-bits = length) { (8-bits = X) (8-bits = Y) } x length } x num paths
	/// Points are converted with CubePoint.FromOld2DPoint(). Puzzles always have 3 faces.
	///
	///
	/// ==================
	/// Binary v2 format
	/// ==================
	/// 
	/// This format supports different dimensions and different sized puzzles. There are also blocks, and bridges.
	///
	/// The pack file starts with the index, (8-bits = 2) (16-bits = puzzle count (BE))
	/// Then 24-bits for each puzzle to define where it starts (BE)
	/// 
	/// The puzzle data comes right after, at a position defined by the index. For each puzzle:
	/// (6-bits = size) (4-bits = faces) (8-bits = block count) { (4-bits = face) (6-bits = X) (6-bits = Y) } x blockCount
	/// (8-bits = bridge count) { (4-bits = face) (6-bits = X) (6-bits = Y) } x bridgeCount
	/// (8-bits = num paths) { (8-bits = color) (8-bits = length) { (4-bits = face) (6-bits = X) (6-bits = Y) } x length } x num paths 
	/// This is followed by padded 0-bits until we reach a byte boundary 
	/// </remarks>
	public class PuzzleParser
	{
		// File Format Versions
		private const int ParserVersion = 2;
		
		// Binary data bit counts
		private const int OffsetBits = 24;
		/// <summary>
		/// The count field is 16 bits, so a pack holds at most 65535 puzzles and each offset must
		/// fit in 24 bits.
		/// </summary>
		private const int PuzzleCountBits = 16;
		private const int VersionBits = 8;
		private const int ColorBits = 8;
		private const int PointFaceBits = 4;
		/// <summary>
		/// Six bits cap X, Y and size at 63, and four bits cap faces and face indices at 15.
		/// </summary>
		private const int PointBits = 6;
		private const int TileCountBits = 8;
		private const int PathLenBits = 8;

		// Text data characters
		private const int ParserTextVersion = 3;
		/// <summary>
		/// Index 0 is the empty tile, so color N is written as the letter at position N and colors
		/// above 26 cannot be written.
		/// </summary>
		private const string ColorChars = ".ABCDEFGHIJKLMNOPQRSTUVWXYZ";
		/// <summary>
		/// Coordinates index this string, so text coordinates are limited to 0..25.
		/// </summary>
		private const string CoordChars = "abcdefghijklmnopqrstuvwxyz";
		private const char BridgeChar = '+';
		private const char BlockChar = '#';

		#region Binary Format

		/// <summary>
		/// Convert puzzles to binary pack file format.
		/// </summary>
		public static void PackLevelsBinary(List<CubePuzzle> puzzles, Stream packStream)
		{
			BitWriter writer = new BitWriter(packStream);

			writer.Write(ParserVersion, VersionBits);
			writer.Write(puzzles.Count, PuzzleCountBits);

			// Write index for puzzle start locations.
			int currentOffset = 0;
			foreach (CubePuzzle puzzle in puzzles)
			{
				writer.Write(currentOffset, OffsetBits);
				// Each puzzle is encoded once to measure it and again to write it, because the
				// index must precede the data. Offsets count bytes from the start of the puzzle
				// data, since each puzzle is padded to a byte boundary.
				currentOffset += ConvertSingleBinary(puzzle).Length;
			}

			// Write each puzzle.
			foreach (CubePuzzle puzzle in puzzles)
			{
				ConvertSingleBinary(puzzle, writer);
			}
		}

		/// <summary>
		/// Convert puzzle to binary.
		/// </summary>
		private static byte[] ConvertSingleBinary(CubePuzzle puzzle)
		{
			MemoryStream stream = new MemoryStream(128);
			BitWriter writer = new BitWriter(stream);
			ConvertSingleBinary(puzzle, writer);
			return stream.ToArray();
		}

		/// <summary>
		/// Convert puzzle to binary using the PackStream writer.
		/// </summary>
		private static void ConvertSingleBinary(CubePuzzle puzzle, BitWriter writer)
		{
			// Remap color indicies so there are no gaps.
			// For example if we are missing 2.
			var colorIndexMap = new Dictionary<int, int>(); // key: output index,  value: actual index (must match assets)
			// Max() below throws on a puzzle with no colors, so the puzzle must use at least one.
			foreach (int oldColor in puzzle.ColorsUsed)
			{
				colorIndexMap[oldColor] = oldColor;
			}

			int max = colorIndexMap.Max(kvp => kvp.Key);

			// Remove a gap if we have one.
			for (int c = max; c >= 2; c--)
			{
				if (!colorIndexMap.ContainsKey(c - 1))
				{
					colorIndexMap[c - 1] = colorIndexMap[c];
					colorIndexMap.Remove(c);
				}
			}

			writer.Write(puzzle.Size, PointBits);
			writer.Write(puzzle.Faces, PointFaceBits);

			// Bridges are written separately from blocks, so a tile that is both a block and a
			// bridge would appear in both lists.
			List<CubePoint> blocks = puzzle.AllTiles.Where(t => t.Type == TileType.Block).Select(t => t.Point).ToList();
			List<CubePoint> bridges = puzzle.AllTiles.Where(t => t.IsBridge).Select(t => t.Point).ToList();

			WritePointListBinary(writer, blocks);
			WritePointListBinary(writer, bridges);

			// Number of paths.
			writer.Write(puzzle.TotalPaths, TileCountBits);

			foreach (Path path in puzzle.Paths.OrderBy(p => p.Color))
			{
				// This replaces the path's tiles with the stored solution, so packing changes the
				// puzzle's current paths. A path with no solution keeps its current tiles.
				path.RevealSolution();

				// Path color, then the path length in tiles.
				writer.Write(colorIndexMap.First(c => c.Value == path.Color).Key, TileCountBits);
				writer.Write(path.Length, TileCountBits);


				foreach (Tile tile in path)
				{
					WritePointBinary(writer, tile.Point);
				}
			}

			// Flush pads the bit stream to a byte boundary, which is what keeps the byte offsets
			// in the index valid.
			writer.Flush();
		}

		/// <summary>
		/// Parse a level from a binary stream.
		/// </summary>
		public static CubePuzzle ParseLevelBinary(Stream packStream, int level)
		{
			var reader = new BitReader(packStream);

			// check version by reading the first 8 bits
			ulong packVersion = reader.Read(VersionBits);
			// The version byte is the only signal that selects the v1 layout, which uses different
			// field widths.
			if (packVersion == 1)
			{
				return ParseLevelBinary_V1(reader, level);
			}
			
			if (packVersion != ParserVersion)
			{
				throw new Exception("Parser version not supported");
			}

			int puzzleCount = (int)reader.Read(PuzzleCountBits);

			// Skip index to this level information.
			reader.Skip(level * OffsetBits);
			int puzzleStart = (int)reader.Read(OffsetBits);

			// Skip rest of index.
			reader.Skip((puzzleCount - level - 1) * OffsetBits);

			// Skip to puzzle data starting point. In bytes.
			reader.Skip(puzzleStart * 8);

			int size = (int)reader.Read(PointBits);
			int faces = (int)reader.Read(PointFaceBits);
			// Block and bridge lists are read in the same order the writer emits them: blocks
			// first, then bridges.
			var puzzle = new CubePuzzle(size, faces);

			// Block tiles
			List<CubePoint> blocks = ReadPointListBinary(reader);
			foreach (CubePoint point in blocks)
			{
				Tile tile = puzzle.GetTile(point);
				tile.Type = TileType.Block;
			}
			
			List<CubePoint> bridges = ReadPointListBinary(reader);
			foreach (CubePoint point in bridges)
			{
				Tile tile = puzzle.GetTile(point);
				tile.SetupCrossingBridge();
			}

			// read paths
			int pathCount = (int)reader.Read(TileCountBits);

			// Read a path.
			for (int p = 0; p < pathCount; p++)
			{
				int color = (int)reader.Read(TileCountBits);
				int tileCount = (int)reader.Read(TileCountBits);
				var solution = new List<Tile>(tileCount);

				for (int t = 0; t < tileCount; t++)
				{
					CubePoint point = ReadPointBinary(reader);
					solution.Add(puzzle.GetTile(point));
				}

				puzzle.SetPath(color, solution);
			}

			// Initialize runs after paths are set here, whereas the text parsers initialize before
			// setting paths.
			puzzle.Initialize();

			TestPuzzleValid(puzzle, level);

			return puzzle;
		}

		private static void WritePointListBinary(BitWriter writer, IList<CubePoint> points)
		{
			writer.Write(points.Count, TileCountBits);

			foreach (CubePoint point in points)
			{
				WritePointBinary(writer, point);
			}
		}

		private static List<CubePoint> ReadPointListBinary(BitReader reader)
		{
			// Eight bits matches TileCountBits in the writer, so a list holds at most 255 points.
			// The same reader is used for blocks as well as bridges.
			int pointCount = (int)reader.Read(TileCountBits);
			var points = new List<CubePoint>(pointCount);
			for (int i = 0; i < pointCount; i++)
			{
				points.Add(ReadPointBinary(reader));
			}

			return points;
		}

		private static void WritePointBinary(BitWriter writer, CubePoint point)
		{
			writer.Write(point.Face, PointFaceBits);
			writer.Write(point.X, PointBits);
			writer.Write(point.Y, PointBits);
		}

		private static CubePoint ReadPointBinary(BitReader reader)
		{
			int face = (int)reader.Read(PointFaceBits);
			int x = (int)reader.Read(PointBits);
			int y = (int)reader.Read(PointBits);
			return new CubePoint(face, x, y);
		}

		/// <summary>
		/// This is compiled out of player builds, so calls cost nothing outside the editor.
		/// </summary>
		[System.Diagnostics.Conditional("UNITY_EDITOR")]
		private static void TestPuzzleValid(CubePuzzle puzzle, int level)
		{
		}
		
		#endregion

		#region Text Format

		/// <summary>
		/// Convert puzzle to text.
		/// </summary>
		public static string ConvertSingleText(CubePuzzle puzzle)
		{
			// Remap color indicies so there are no gaps.
			// For example if we are missing 2.

			var colorIndexMap = new Dictionary<int, int>(); // key: output index,  value: actual index (must match assets)
			foreach (int oldColor in puzzle.ColorsUsed)
			{
				colorIndexMap[oldColor] = oldColor;
			}

			int max = colorIndexMap.Max(kvp => kvp.Key);

			// Remove a gap if we have one.
			for (int c = max; c >= 2; c--)
			{
				if (!colorIndexMap.ContainsKey(c - 1))
				{
					colorIndexMap[c - 1] = colorIndexMap[c];
					colorIndexMap.Remove(c);
				}
			}

			var builder = new StringBuilder();

			// Puzzle size
			builder.Append(puzzle.Size).Append(' ');

			// Puzzle tiles
			for (int f = 0; f < puzzle.Faces; f++)
			{
				for (int x = 0; x < puzzle.Size; x++)
				{
					for (int y = 0; y < puzzle.Size; y++)
					{
						// The grid is emitted face by face, with x outer and y inner, passing (f,
						// y, x). The V2 and V3 parsers read it in the same order and must stay in
						// step with this loop.
						Tile tile = puzzle.GetTile(f, y, x);

						// A bridge takes priority, so a bridge tile's type and dot color are not
						// written.
						if (tile.IsBridge)
						{
							builder.Append(BridgeChar);
						}
						else if (tile.Type == TileType.Block)
						{
							builder.Append(BlockChar);
						}
						else if (tile.Type == TileType.Dot)
						{
							int finalColorIndex = colorIndexMap.First(kvp => kvp.Value == tile.DotColor).Key;
							builder.Append(ColorChars[finalColorIndex]);
						}
						else
						{
							builder.Append(ColorChars[0]);
						}
					}
				}
			}

			builder.Append(' ');

			// Puzzle solution
			foreach (Path path in puzzle.Paths.OrderBy(p => p.Color))
			{
				// Paths without a solution are skipped, so the output can hold fewer path groups
				// than there are paths.
				if (path.Solution == null || path.Solution.Count == 0) continue;

				builder.Append(ColorChars[colorIndexMap.First(kvp => kvp.Value == path.Color).Key]).Append('(');

				foreach (Tile tile in path.Solution)
				{
					// The face is written as a single digit, which the parser reads back as one
					// character, so faces must stay below 10.
					builder.Append(tile.Point.Face).Append(CoordChars[tile.Point.X]).Append(CoordChars[tile.Point.Y]);
				}

				builder.Append(") ");
			}

			builder.Append("\n");

			return builder.ToString();
		}

		/// <summary>
		/// Pack puzzles to text.
		/// </summary>
		public static string PackLevelsText(IEnumerable<CubePuzzle> puzzles)
		{
			var builder = new StringBuilder();
			builder.Append("@FormatVersion=" + ParserTextVersion + "\n");

			foreach (CubePuzzle puzzle in puzzles)
			{
				builder.Append(ConvertSingleText(puzzle));
			}

			return builder.ToString();
		}

		public static CubePuzzle ParseLevelText(TextReader reader, int level)
		{
			// Check version from file.
			int version = ParserTextVersion;
			// Files without a header line are treated as the current text version.
			if (reader.Peek() == '@')
			{
				string[] header = reader.ReadLine().Split('=');
				if (header[0] != "@FormatVersion")
				{
					throw new Exception("Unexpected header: " + header[0]);
				}

				version = int.Parse(header[1]);
			}

			// Skip to the level.
			for (int i = 0; i < (version < 3 ? 2 : 1) * level; i++)
			{
				// Each level occupies exactly one line in v3; a v1 or v2 puzzle spans two lines
				// (the grid, then the paths).
				reader.ReadLine();
			}

			CubePuzzle puzzle = ParseSingleTextWithSpecificVersion(reader, version);
			TestPuzzleValid(puzzle, level);
			return puzzle;
		}

		public static CubePuzzle ParseSingleTextWithSpecificVersion(TextReader reader, int version)
		{
			switch (version)
			{
				case 1:
					return ParseSingleText_V1(reader);
				case 2:
					return ParseSingleText_V2(reader);
				case 3:
					return ParseSingleText_V3(reader);
				default:
					throw new Exception("Unsupported text parser version: " + version);
			}
		}

		public static CubePuzzle ParseSingleTextWithSpecificVersion(string text, int version)
		{
			using (var memoryReader = new StringReader(text))
			{
				return ParseSingleTextWithSpecificVersion(memoryReader, version);
			}
		}

		public static CubePuzzle ParseSingleText_V3(TextReader reader)
		{
			string[] parts = reader.ReadLine().Split(' ');

			int size = int.Parse(parts[0]);
			string tileCode = parts[1];

			// The face count is inferred from the grid length, and any trailing characters short
			// of a full face are ignored.
			int faces = tileCode.Length / (size * size);
			var puzzle = new CubePuzzle(size, faces);

			// Parse puzzle grid.
			int i = 0;
			for (int f = 0; f < puzzle.Faces; f++)
			{
				for (int x = 0; x < puzzle.Size; x++)
				{
					for (int y = 0; y < puzzle.Size; y++)
					{
						// Tiles are fetched as (f, y, x) to match ConvertSingleText.
						Tile tile = puzzle.GetTile(f, y, x);
						char tileCh = tileCode[i++];

						switch (tileCh)
						{
							case BlockChar:
								tile.Type = TileType.Block;
								break;
							case BridgeChar:
								tile.Type = TileType.Empty;
								tile.SetupCrossingBridge();
								break;
							default:
								// Unknown characters clamp to 0 and become empty tiles, so the
								// Block branch of the ternary is never taken here.
								int color = Math.Max(0, ColorChars.IndexOf(tileCh));
								tile.Type = color > 0 ? TileType.Dot : (color == 0) ? TileType.Empty : TileType.Block;
								if (tile.Type == TileType.Dot)
								{
									tile.DotColor = color;
								}
								break;
						}
					}
				}
			}

			// Now we know where the dot tiles are, we can initialize.
			puzzle.Initialize();

			// Parse paths
			for (int p = 2; p < parts.Length; p++)
			{
				string pathData = parts[p];
				// An empty token, such as one left by the trailing space before the newline, ends
				// path parsing.
				if (pathData.Length == 0) break;

				int color = ColorChars.IndexOf(pathData[0]);
				var solutionTiles = new List<Tile>();
				// Each step is one face digit plus two coordinate letters. The loop stops before
				// the closing parenthesis.
				for (int i2 = pathData.IndexOf('(') + 1; i2 < pathData.Length - 1; i2 += 3)
				{
					int face = int.Parse(string.Empty + pathData[i2]);
					int x = CoordChars.IndexOf(pathData[i2 + 1]);
					int y = CoordChars.IndexOf(pathData[i2 + 2]);
					// Unlike the grid, path points are fetched as (face, x, y).
					solutionTiles.Add(puzzle.GetTile(face, x, y));
				}

				puzzle.SetPath(color, solutionTiles);

			}

			return puzzle;
		}

		private static int ParseColor(char ch)
		{
			if (ch == BlockChar)
			{
				// Only the V1 text parser uses this; unknown characters become 0, meaning empty.
				return -1; // Block
			}
			
			return Math.Max(0, ColorChars.IndexOf(ch));
		}

		#endregion
		
		#region Original V1 Format

		private static CubePuzzle ParseLevelBinary_V1(BitReader reader, int level)
		{
			// Format is: LevelCount, Index, ...
			int totalLevels = (int)reader.Read(PuzzleCountBits);

			// Skip to this level index.
			reader.Skip(level * OffsetBits);
			int puzzleStart = (int)reader.Read(OffsetBits);

			// Skip rest of index.
			reader.Skip((totalLevels - level - 1) * OffsetBits);

			// Skip to puzzle data starting point. In bytes.
			reader.Skip(puzzleStart * 8);

			int size = (int)reader.Read(8);
			// V1 puzzles are always three faces, with 2D coordinates mapped onto the cube.
			var puzzle = new CubePuzzle(size, 3);

			// Fill blocks
			int blockCount = (int)reader.Read(8);
			for (int b = 0; b < blockCount; b++)
			{
				int x = (int)reader.Read(8);
				int y = (int)reader.Read(8);

				Tile tile = puzzle.GetTile(CubePoint.FromOld2DPoint(x, y, size));
				tile.Type = TileType.Block;
			}

			// read paths
			int pathCount = (int)reader.Read(8);

			// Read a path.
			for (int p = 0; p < pathCount; p++)
			{
				int color = (int)reader.Read(8);
				int tileCount = (int)reader.Read(8);
				var solution = new List<Tile>(tileCount);

				for (int t = 0; t < tileCount; t++)
				{
					int x = (int)reader.Read(8);
					int y = (int)reader.Read(8);
					solution.Add(puzzle.GetTile(CubePoint.FromOld2DPoint(x, y, size)));
				}

				puzzle.SetPath(color, solution);
			}

			puzzle.Initialize();

			TestPuzzleValid(puzzle, level);

			return puzzle;
		}

		private static CubePuzzle ParseSingleText_V1(TextReader reader)
		{
			string part1 = reader.ReadLine();

			int indexOfSpace = part1.IndexOf(' ');
			int size = int.Parse(part1.Substring(0, indexOfSpace));

			var puzzle = new CubePuzzle(size, 3);

			// Add tiles from first part of the file.
			var v = 0;
			var h = 0;
			var f = 0;

			// Tiles are filled through GetTile(v, h, f): h runs fastest, then f, then v, each
			// wrapping at size.
			for (int i = indexOfSpace + 1; i < part1.Length; i++) // Skip size and space
			{
				char tileCh = part1[i];
				int color = ParseColor(tileCh); // Blocks are -1
				var tile = puzzle.GetTile(v, h, f);
				tile.Type = (color > 0) ? TileType.Dot : (color == 0) ? TileType.Empty : TileType.Block;
				if (tile.Type == TileType.Dot) tile.DotColor = color;
				h++;
				if (h == size)
				{
					f++;
					h = 0;

					if (f == size)
					{
						h = 0;
						f = 0;
						v++;
					}
				}
			}

			// Now we know where the dot tiles are, we can initialize.
			puzzle.Initialize();

			// Parse paths.
			// Example:
			// A(abacbc) B(caca)
			part1 = reader.ReadLine();
			string[] paths = part1.Split(' ');
			foreach (string vpath in paths)
			{
				if (vpath.Length == 0) break;

				int color = ColorChars.IndexOf(vpath[0]);
				var solutionTiles = new List<Tile>();
				// V1 path steps are two letters each, with no face digit.
				for (int i = vpath.IndexOf('(') + 1; i < vpath.Length - 1; i += 2)
				{
					h = CoordChars.IndexOf(vpath[i]);
					v = CoordChars.IndexOf(vpath[i + 1]);
					solutionTiles.Add(puzzle.GetTile(CubePoint.FromOld2DPoint(h, v, size)));
				}

				puzzle.SetPath(color, solutionTiles);
			}

			return puzzle;
		}

		#endregion
		
		#region Version 2

		public static CubePuzzle ParseSingleText_V2(TextReader reader)
		{
			string part1 = reader.ReadLine();

			int indexOfSpace = part1.IndexOf(' ');
			int size = int.Parse(part1.Substring(0, indexOfSpace));
			// The grid length divided by size squared gives the face count; for example, a 3-size
			// grid of 27 characters gives 3 faces.
			int faces = (part1.Length - (indexOfSpace + 1)) /  (size * size);

			var puzzle = new CubePuzzle(size, faces);

			// Add tiles from first part of the file.
			int startOfDots = indexOfSpace + 1; // Skip size and space
			int index = startOfDots;

			for (int f = 0; f < puzzle.Faces; f++)
			{
				for (int x = 0; x < puzzle.Size; x++)
				{
					for (int y = 0; y < puzzle.Size; y++)
					{
						Tile tile = puzzle.GetTile(f, y, x);
						char tileCh = part1[index++];

						switch (tileCh)
						{
							case BlockChar:
								tile.Type = TileType.Block;
								break;
							case BridgeChar:
								tile.Type = TileType.Empty;
								tile.SetupCrossingBridge();
								break;
							default:
								int color = Math.Max(0, ColorChars.IndexOf(tileCh));
								tile.Type = color > 0 ? TileType.Dot : (color == 0) ? TileType.Empty : TileType.Block;
								if (tile.Type == TileType.Dot)
								{
									tile.DotColor = color;
								}
								break;
						}
					}
				}
			}

			// Now we know where the dot tiles are, we can initialize.
			puzzle.Initialize();

			// Parse paths.
			// Example:
			// A(0ab0ac1bc) B(2ca2cb)
			part1 = reader.ReadLine();
			string[] paths = part1.Split(' ');

			foreach (string vpath in paths)
			{
				if (vpath.Length == 0) break;	

				int color = ColorChars.IndexOf(vpath[0]);
				var solutionTiles = new List<Tile>();
				for (int i = vpath.IndexOf('(') + 1; i < vpath.Length - 1; i += 3)
				{
					int face = int.Parse(string.Empty + vpath[i]);
					int x = CoordChars.IndexOf(vpath[i + 1]);
					int y = CoordChars.IndexOf(vpath[i + 2]);
					solutionTiles.Add(puzzle.GetTile(face, x, y));
				}

				puzzle.SetPath(color, solutionTiles);
			}

			return puzzle;
		}

		#endregion
	}
}
