using System.Collections.Generic;
using System.Linq;
using GarleVia.Libraries.Flow3D;

namespace Game.Tests
{
    /// <summary>
    /// Builds puzzles from text, as the game's parser reads them, and names tiles the way the
    /// text format does: "0ab" is face 0, X = a (column), Y = b (row).
    /// </summary>
    public static class Puzzles
    {
        /// <summary>
        /// A 3-face cube whose face 0 is given row by row ("A.B/.../A.B": top row first); the
        /// other faces are empty. Paths are text-format solutions such as "A(0aa0ab0ac)".
        /// </summary>
        public static CubePuzzle Cube(string face0, string paths = "")
        {
            var rows = face0.Replace("/", "");
            int size = face0.IndexOf('/');
            var text = size + " " + rows + new string('.', 2 * rows.Length) + " " + paths;
            return PuzzleParser.ParseSingleTextWithSpecificVersion(text, 3);
        }

        public static Tile At(this CubePuzzle puzzle, string point)
        {
            return puzzle.GetTile(point[0] - '0', point[1] - 'a', point[2] - 'a');
        }

        public static string Name(this CubePoint point)
        {
            return point.Face + "" + (char)('a' + point.X) + (char)('a' + point.Y);
        }

        public static string Names(this IEnumerable<Tile> tiles)
        {
            return string.Join(" ", tiles.Select(t => t.Point.Name()));
        }

        /// <summary>
        /// Selects the first tile and moves through the others, one MoveTo each, then lets go.
        /// Returns whether every move was taken.
        /// </summary>
        public static bool Draw(this CubePuzzle puzzle, params string[] points)
        {
            bool taken = puzzle.Select(puzzle.At(points[0]));
            foreach (var point in points.Skip(1))
                taken &= puzzle.MoveTo(puzzle.At(point));
            puzzle.Deselect();
            return taken;
        }
    }
}
