/*
 * Round-trips puzzles through PuzzleParser's binary and text pack formats, reads two old format
 * versions and refuses unknown ones. It also checks that turning a three-face CubePuzzle keeps
 * every tile's neighbours as in an unturned one. Puzzles are built from row strings plus paths
 * written as a letter and its tiles, and ConvertSingleText gives one comparable line per puzzle.
 */
using System;
using System.IO;
using System.Linq;
using GarleVia.Libraries.Flow3D;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// PuzzleParser's formats and CubePuzzle's turn.
    /// </summary>
    public class PuzzleFormatTests
    {
        /// <summary>
        /// Colours 1 and 3 (no 2), a block and a bridge that C crosses.
        /// </summary>
        private static CubePuzzle GapPuzzle()
        {
            // C's path runs over 0bb, the '+' tile, so the bridge is crossed, and no path uses
            // letter B.
            return Puzzles.Cube("A.C/.+#/A.C", "A(0aa0ab0ac) C(0ca0ba0bb0bc0cc)");
        }

        private static CubePuzzle PlainPuzzle()
        {
            return Puzzles.Cube("AB./.../AB.", "A(0aa0ab0ac) B(0ba0bb0bc)");
        }

        private static byte[] PackBinary(params CubePuzzle[] puzzles)
        {
            var stream = new MemoryStream();
            // All given levels go into one stream, whose bytes are returned.
            PuzzleParser.PackLevelsBinary(puzzles.ToList(), stream);
            return stream.ToArray();
        }

        private static CubePuzzle ReadBinary(byte[] pack, int level)
        {
            return PuzzleParser.ParseLevelBinary(new MemoryStream(pack), level);
        }

        [Fact]
        public void BinaryV2RoundTripsEveryLevelOfAPack()
        {
            var pack = PackBinary(PlainPuzzle(), GapPuzzle());

            // Each level is read back and packed again, and the bytes must be identical. The gap
            // puzzle's colours come back renumbered as 1 and 2.
            var again = PackBinary(ReadBinary(pack, 0), ReadBinary(pack, 1));

            Assert.Equal(pack, again);
            Assert.Equal(new[] { 1, 2 }, ReadBinary(pack, 1).ColorsUsed.OrderBy(c => c));
        }

        [Fact]
        public void TextV3RoundTripsAPuzzleWhoseColoursHaveAGap()
        {
            var text = PuzzleParser.PackLevelsText(new[] { PlainPuzzle(), GapPuzzle() });

            // Reads level 1, the gap puzzle, out of the two-level text.
            var back = PuzzleParser.ParseLevelText(new StringReader(text), 1);

            Assert.Equal(PuzzleParser.ConvertSingleText(GapPuzzle()), PuzzleParser.ConvertSingleText(back));
            // Each read path's stored solution must be revealable and must connect its dots.
            Assert.All(back.Paths, path => Assert.True(path.RevealSolution() && path.IsConnected));
            Assert.Equal(new[] { 1, 2 }, back.ColorsUsed.OrderBy(c => c));
        }

        [Fact]
        public void OldFormatsReadAsTheSamePuzzle()
        {
            // A 2-size puzzle: a block on face 0, one path from face 0 over face 1 to face 2.
            const string expected = "2 #..A....A... A(0bb1ab2aa) \n";
            byte[] binaryV1 = { 1, 0, 1, 0, 0, 0, 2, 1, 0, 0, 1, 1, 3, 1, 1, 2, 1, 2, 2 };

            var puzzles = new[]
            {
                ReadBinary(binaryV1, 0),
                PuzzleParser.ParseLevelText(new StringReader("@FormatVersion=1\n2 #..A....A...\nA(bbcbcc)\n"), 0),
                PuzzleParser.ParseLevelText(new StringReader("@FormatVersion=2\n2 #..A....A...\nA(0bb1ab2aa)\n"), 0),
                PuzzleParser.ParseLevelText(new StringReader("@FormatVersion=1\n2 ............\n\n2 #..A....A...\nA(bbcbcc)\n"), 1),
                PuzzleParser.ParseLevelText(new StringReader("@FormatVersion=2\n2 ............\n\n2 #..A....A...\nA(0bb1ab2aa)\n"), 1),
            };

            Assert.All(puzzles, puzzle => Assert.Equal(expected, PuzzleParser.ConvertSingleText(puzzle)));
        }

        [Fact]
        public void AnUnknownVersionIsRefused()
        {
            // Assert.Throws matches the exact type, so both readers must throw Exception itself,
            // not a subclass.
            Assert.Throws<Exception>(() => ReadBinary(new byte[] { 3, 0, 0 }, 0));
            Assert.Throws<Exception>(() => PuzzleParser.ParseLevelText(new StringReader("@FormatVersion=4\n2 ....\n"), 0));
        }

        [Theory]
        [InlineData(3)]
        public void TurningAThreeFaceCubeKeepsItJoinedAsAFreshOne(int size)
        {
            // A puzzle turned once is compared with an untouched one. For every tile and each of
            // four sides, the neighbour's name, or null at an edge, must match.
            var turned = new CubePuzzle(size, 3);
            turned.RotateClockwise();
            var fresh = new CubePuzzle(size, 3);

            foreach (var tile in fresh.AllTiles)
            {
                foreach (var side in new[] { Direction.Left, Direction.Top, Direction.Right, Direction.Bottom })
                {
                    var expected = tile.GetNeighbor(side);
                    var actual = turned.GetTile(tile.Point).GetNeighbor(side);
                    Assert.Equal(expected == null ? null : expected.Point.Name(), actual == null ? null : actual.Point.Name());
                }
            }
        }
    }
}
