/*
 * Checks CubePuzzle's editing mode directly on small puzzles built from row strings, with tiles
 * named like "0aa" and Draw playing a sequence of tiles. The path tool's dots and solutions, the
 * Block and Bridge toggles and route-finding over a removed bridge are read back through tiles,
 * TotalPaths, GetPath and the text form.
 */
using System;
using System.Linq;
using GarleVia.Libraries.Flow3D;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The level editor's rules of CubePuzzle (EditingMode): dots, blocks, bridges and drawn
    /// solutions.
    /// </summary>
    public class PuzzleEditingTests
    {
        private static CubePuzzle Editor(EditingTool tool = EditingTool.Path)
        {
            // Every caller starts from an empty board of three rows of three, in editing mode,
            // drawing colour 1 with the chosen tool.
            var puzzle = Puzzles.Cube(".../.../...");
            puzzle.EditingMode = true;
            puzzle.EditingTool = tool;
            puzzle.EditingColor = 1;
            return puzzle;
        }

        private static string Dots(CubePuzzle puzzle)
        {
            // Returns the dot tiles' names as one space-separated string.
            return puzzle.AllTiles.Where(t => t.Type == TileType.Dot).Names();
        }

        [Fact]
        public void ADrawnPathBecomesTheSolutionWithDotsAtItsEnds()
        {
            var puzzle = Editor();

            puzzle.Draw("0aa", "0ba", "0ca", "0cb");

            Assert.Equal("0aa 0ba 0ca 0cb", puzzle.GetPath(1).Solution.Names());
            Assert.Equal("0aa 0cb", Dots(puzzle));
            // Colour 1 is written as A in the text form, followed by its solution's tile names run
            // together.
            Assert.Contains(" A(0aa0ba0ca0cb) ", PuzzleParser.ConvertSingleText(puzzle));
        }

        [Fact]
        public void ANewStartDotReplacesTheOldDotsOfItsColour()
        {
            var puzzle = Editor();
            puzzle.Draw("0aa", "0ba");

            // Selecting another tile in colour 1 starts a new path, so the two earlier dots go and
            // only 0cc remains, coloured 1.
            puzzle.Select(puzzle.At("0cc"));

            Assert.Equal("0cc", Dots(puzzle));
            Assert.Equal(1, puzzle.At("0cc").DotColor);
        }

        [Fact]
        public void ADotLetGoAloneIsRemovedWithItsColourAndSolution()
        {
            var puzzle = Puzzles.Cube("A../.../..A", "A(0aa0ba0ca0cb0cc)");
            puzzle.EditingMode = true;
            puzzle.EditingColor = 2;

            // A single-tile draw in unused colour 2 adds no path and leaves the tile empty. The
            // same draw on colour 1's dot removes that path, leaving none.
            puzzle.Draw("0bb");
            Assert.Equal(1, puzzle.TotalPaths);
            Assert.Equal(TileType.Empty, puzzle.At("0bb").Type);

            puzzle.EditingColor = 1;
            puzzle.Draw("0aa");
            Assert.Equal(0, puzzle.TotalPaths);
        }

        [Theory]
        [InlineData(EditingTool.Block)]
        [InlineData(EditingTool.Bridge)]
        public void TheBlockAndBridgeToolsToggle(EditingTool tool)
        {
            var puzzle = Editor(tool);
            var tile = puzzle.At("0bb");
            Func<bool> isSet = () => tool == EditingTool.Block ? tile.Type == TileType.Block : tile.IsBridge;

            // With these tools Select returns false, sets the tile, starts no path, and a second
            // Select clears the tile again.
            Assert.False(puzzle.Select(tile));
            Assert.True(isSet());
            Assert.Equal(0, puzzle.TotalPaths);
            puzzle.Select(tile);
            Assert.False(isSet());
        }

        [Fact]
        public void ARouteRunsOverATileWhoseBridgeWasRemoved()
        {
            var puzzle = Puzzles.Cube(".../.+./...");
            puzzle.EditingMode = true;
            puzzle.EditingTool = EditingTool.Bridge;
            puzzle.EditingColor = 1;
            puzzle.MaxPathfindingPathLength = 2;
            // The bridge at 0bb is toggled off before switching to the path tool, and a route
            // limited to length 2 must then reach it from 0aa.
            puzzle.Select(puzzle.At("0bb"));
            puzzle.EditingTool = EditingTool.Path;

            Assert.True(puzzle.Draw("0aa", "0bb"));
        }
    }
}
