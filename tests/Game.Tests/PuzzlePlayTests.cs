/*
 * Drives CubePuzzle through the same touch sequence the game cube uses, and checks path building,
 * route finding, bridges, crossings, move counting, winning and hints. Each test builds a one-face
 * puzzle with Puzzles.Cube. Its face string gives rows separated by '/', with letters as coloured
 * dots (A is colour 1, B is colour 2), '#' as a block and '+' as a bridge. Tiles are addressed by
 * names such as 0ba, which the tests read as face, column letter and row letter. Draw stands for a
 * touch on the first listed tile followed by moves to the rest.
 */
using GarleVia.Libraries.Flow3D;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The play rules of CubePuzzle, as the game cube drives them (select on touch, MoveTo
    /// while dragging, Deselect on release).
    /// </summary>
    public class PuzzlePlayTests
    {
        [Fact]
        public void SelectingADotStartsItsPathAndAStepGoesToANeighbour()
        {
            var puzzle = Puzzles.Cube("A../.../..A");

            // Touching a dot selects its colour and starts that colour's path at the dot.
            Assert.True(puzzle.Select(puzzle.At("0aa")));
            Assert.Equal(1, puzzle.SelectedColor);
            // 0bb is not next to 0aa, so this step is refused and the path stays as it is; 0ba is
            // a neighbour and is added.
            Assert.False(puzzle.MoveTo(puzzle.At("0bb")));
            Assert.True(puzzle.MoveTo(puzzle.At("0ba")));

            Assert.Equal("0aa 0ba", puzzle.SelectedPath.Names());
        }

        [Theory]
        [InlineData("0ca", 5, "0aa 0ba 0ca")]
        [InlineData("0cb", 2, "0aa")]
        public void AFreeTileFurtherAwayIsReachedByTheShortestRouteWithinTheLimit(string target, int maxLength, string expected)
        {
            // Worked cases: 0ca is two steps from 0aa by way of 0ba, within a limit of 5, so the
            // whole route is added. 0cb needs three steps, over the limit of 2, so nothing is
            // added and the path stays at the dot.
            var puzzle = Puzzles.Cube("A../.../..A");
            puzzle.MaxPathfindingPathLength = maxLength;

            puzzle.Select(puzzle.At("0aa"));
            puzzle.MoveTo(puzzle.At(target));

            Assert.Equal(expected, puzzle.SelectedPath.Names());
        }

        [Theory]
        [InlineData("A#./.../..A", false)]
        [InlineData("AB./.../.BA", false)]
        [InlineData("A../.B./.BA", true)]
        public void TheRouteNeverRunsThroughABlockAnotherDotOrAnotherColour(string face0, bool drawB)
        {
            // In each face the only route of at most two steps to 0ca runs over 0ba, which holds a
            // block, a B dot, or (after the Draw) a B pipe. With the limit at 2 no detour fits, so
            // MoveTo fails.
            var puzzle = Puzzles.Cube(face0);
            if (drawB)
                puzzle.Draw("0bb", "0ba");
            puzzle.MaxPathfindingPathLength = 2;

            puzzle.Select(puzzle.At("0aa"));

            Assert.False(puzzle.MoveTo(puzzle.At("0ca")));
            Assert.Equal("0aa", puzzle.SelectedPath.Names());
        }

        [Fact]
        public void RetouchingAPipeCutsItBack()
        {
            var puzzle = Puzzles.Cube("A../.../..A");
            puzzle.Select(puzzle.At("0aa"));
            puzzle.MoveTo(puzzle.At("0ba"));
            puzzle.MoveTo(puzzle.At("0ca"));

            // Moving back onto a tile already in the selected path cuts the path back to that tile
            // while dragging.
            puzzle.MoveTo(puzzle.At("0ba"));
            Assert.Equal("0aa 0ba", puzzle.SelectedPath.Names());

            puzzle.MoveTo(puzzle.At("0ca"));
            puzzle.Deselect();
            // After release, touching a pipe tile selects its colour again and drops the tiles
            // past the touched one, which clears 0ca.
            puzzle.Select(puzzle.At("0ba"));
            Assert.Equal("0aa 0ba", puzzle.SelectedPath.Names());
            Assert.Empty(puzzle.At("0ca").Colors);
        }

        [Fact]
        public void ABridgeIsCrossedStraightOnlyAndKeepsBothPipes()
        {
            // Rows B.., A+A and B.. put the A dots at 0ab and 0cb on either side of the bridge at
            // 0bb, and the B dots at 0aa and 0ac above and below it.
            var puzzle = Puzzles.Cube("B../A+A/B..");
            puzzle.MaxPathfindingPathLength = 2;
            puzzle.Select(puzzle.At("0ab"));
            Assert.True(puzzle.MoveTo(puzzle.At("0bb")));

            // Entered from the left, the bridge allows only the straight exit, so turning up to
            // 0ba or down to 0bc fails.
            Assert.False(puzzle.MoveTo(puzzle.At("0bc")));
            Assert.False(puzzle.MoveTo(puzzle.At("0ba")));
            Assert.True(puzzle.MoveTo(puzzle.At("0cb")));
            puzzle.Deselect();
            // From 0ba the route to 0bc runs over the bridge.
            Assert.True(puzzle.Draw("0aa", "0ba", "0bc", "0ac"));

            // The bridge tile belongs to both paths at once.
            Assert.Equal("0ab 0bb 0cb", puzzle.GetPath(1).Names());
            Assert.Equal("0aa 0ba 0bb 0bc 0ac", puzzle.GetPath(2).Names());
        }

        [Fact]
        public void ABridgeLetsEachPipeOnFromEitherSide()
        {
            var bridge = Puzzles.Cube(".../.+./...").At("0bb");

            // Whichever side a pipe comes from, only the opposite side is allowed, so each
            // direction pair crosses straight.
            Assert.Equal(new[] { Direction.Left }, bridge.GetAllowedDirections(Direction.Right));
            Assert.Equal(new[] { Direction.Top }, bridge.GetAllowedDirections(Direction.Bottom));
        }

        [Fact]
        public void AFinishedPipeCutsTheOtherColourWhereItCrossesIt()
        {
            var puzzle = Puzzles.Cube(".B./A.A/.B.");
            // Set so that A may be drawn over the B pipe that holds 0bb.
            puzzle.AllowMoveOverPipes = true;
            puzzle.Draw("0ba", "0bb", "0bc");

            // A crosses the finished B pipe at 0bb, and B is cut back to the tile before the
            // crossing, leaving only its dot 0ba.
            puzzle.Draw("0ab", "0bb", "0cb");

            Assert.Equal("0ab 0bb 0cb", puzzle.GetPath(1).Names());
            Assert.Equal("0ba", puzzle.GetPath(2).Names());
        }

        [Fact]
        public void AMoveCountsOnlyWhenAnotherColourIsTaken()
        {
            var puzzle = Puzzles.Cube("A.B/.../A.B");

            // The first stroke of A counts one move, continuing the same colour adds none, and
            // switching to B counts the second.
            puzzle.Draw("0aa", "0ab");
            Assert.Equal(1, puzzle.Moves);
            puzzle.Draw("0ab", "0ac");
            Assert.Equal(1, puzzle.Moves);
            puzzle.Draw("0ca", "0cb");
            Assert.Equal(2, puzzle.Moves);
        }

        [Fact]
        public void TheGameIsWonOnceEveryPathConnects()
        {
            var puzzle = Puzzles.Cube("A.B/.../A.B");
            int won = 0;
            puzzle.GameWon += () => won++;

            // GameWon fires once, only after both colours connect, and FilledPaths then reaches 2.
            puzzle.Draw("0aa", "0ab", "0ac");
            Assert.Equal(0, won);
            puzzle.Draw("0ca", "0cb", "0cc");

            Assert.Equal(1, won);
            Assert.Equal(2, puzzle.FilledPaths);
        }

        [Fact]
        public void AHintRevealsTheLastSelectedPathAndLocksIt()
        {
            // The second argument gives the stored solution for each colour as runs of tile names.
            var puzzle = Puzzles.Cube("A.B/.../A.B", "A(0aa0ab0ac) B(0ca0cb0cc)");
            puzzle.Draw("0aa", "0ab");
            puzzle.Draw("0ca");

            // B was selected last through Draw("0ca"), so its solution is laid down. A's partial
            // path is left unconnected, and colour 2 is locked so its tiles can no longer be
            // selected.
            Assert.True(puzzle.RevealLastSelectedPath(lockColor: true));

            Assert.Equal("0ca 0cb 0cc", puzzle.GetPath(2).Names());
            Assert.False(puzzle.GetPath(1).IsConnected);
            Assert.Equal(new[] { 2 }, puzzle.LockedColors);
            Assert.False(puzzle.Select(puzzle.At("0cb")));
        }
    }
}
