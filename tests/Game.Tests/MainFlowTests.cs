/*
 * Plays the game end to end through a scripted Game harness. Each test starts a Game and sends it
 * text commands such as "click Play", "drag 0:0:0 0:1:0" or "swipe Pager -600" through Do, then
 * searches the text view that "look" returns. Later tests check scoring, best results, resume
 * position and every shipped pack, partly by playing stored solutions straight on level objects.
 * Private helpers turn solutions into tile names and parse cells, shown faces and the character
 * grid out of a view. Tests that reopen a game pass the first Game's data and cloud directories to
 * a second one to see what was saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GarleVia.Libraries.Flow3D;
using PelnoNor.Utils;
using StandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Start, pack list, level browser, play a level, back, through the start's scene; then the
    /// rules they rest on (stars, best result, last opened level) and the pack data.
    /// </summary>
    public class MainFlowTests
    {
        [Fact]
        public void StartShowsTheMainMenuAndGrowsTheBackgroundPipes()
        {
            using (var game = new Game())
            {
                var look = game.Look();
                // The start screen must list seven buttons, each rendered as `Button <name>
                // "<label>"` with name and label equal, and no Back button.
                foreach (var label in new[] { "Play", "Daily Puzzles", "Time Trial", "Store", "About", "Leaderboards", "Achievements" })
                    Assert.Contains($"Button {label} \"{label}\"", look);
                Assert.DoesNotContain("Button Back", look);

                // the pools' pipe and corner copies, taken and shown under the growing pipes
                int Active(Transform t) => Enumerable.Range(0, t.childCount).Select(t.GetChild)
                    .Sum(c => (c.gameObject.activeSelf && c.GetComponent<MeshRenderer>() != null ? 1 : 0) + Active(c));
                // The count is taken before the wait so that two seconds of growth must add
                // visible pipe pieces.
                int before = Active(App.current.animatedPipes.transform);
                game.Do("wait 2");
                Assert.True(Active(App.current.animatedPipes.transform) > before);
                // faintly transparent and bright
                MeshRenderer Shown(Transform t) => Enumerable.Range(0, t.childCount).Select(t.GetChild)
                    .Select(c => c.gameObject.activeSelf ? c.GetComponent<MeshRenderer>() ?? Shown(c) : null).FirstOrDefault(r => r != null);
                // Shown searches depth-first, skips inactive subtrees and returns the first
                // MeshRenderer found, so the colour comes from a piece on screen. Its alpha must
                // lie in 0.1 to 0.2, and its brightest channel must equal 1 to three decimals.
                var pipe = Shown(App.current.animatedPipes.transform).sharedMaterial.color;
                Assert.InRange(pipe.a, 0.1f, 0.2f);
                Assert.Equal(1f, Mathf.Max(pipe.r, Mathf.Max(pipe.g, pipe.b)), 3);
            }
        }

        [Fact]
        public void PlayListsTheOwnedPacksOfEachTab()
        {
            using (var game = new Game())
            {
                var look = game.Do("click Play", "look");
                // Only Classic packs are checked on the first tab. Each card is four lines whose
                // star total allows three per level, so a 60-level pack shows "0 / 180".
                foreach (var pack in LevelPacks.Packs.Where(p => p.Category == PackCategory.Classic))
                {
                    var item = $"Text Title: {pack.Title}\nText Description: {pack.Description}\nText Stars: 0 / {pack.LevelCount * 3}\nText Percent: 0 %";
                    // Carriage returns are dropped so the multi-line item matches either line
                    // ending. A pack flagged Additional must be absent, and every other pack must
                    // be present.
                    Assert.Equal(!pack.Additional, look.Replace("\r", "").Contains(item));
                }
                // No six-sided size text such as "2x2x2" may appear on the Classic tab.
                Assert.DoesNotContain("2x2x2", look);

                look = game.Do("click 6 Sides", "look");
                // On the 6 Sides tab, descriptions shaped like "NxNxN" must number exactly the
                // six-sided packs not flagged Additional, and the Classic Starter pack is gone.
                Assert.Equal(LevelPacks.Packs.Count(p => p.Category == PackCategory.SixSides && !p.Additional), Regex.Matches(look, "Description: .x.x.").Count);
                Assert.DoesNotContain("Title: Starter", look);
            }
        }

        [Fact]
        public void ALockedPackShowsTheStarsStillNeeded()
        {
            // The pack object comes from LevelPacks rather than from this Game, so its threshold
            // is put back to 0 in finally even when the assertion throws. With 10 needed and none
            // earned, the card asks for 10 more.
            var pack = LevelPacks.GetBySku("simple");
            using (var game = new Game())
            {
                pack.StarsToUnlock = 10;
                try { Assert.Contains("Text Description: Get 10 more stars to unlock", game.Do("click Play", "look")); }
                finally { pack.StarsToUnlock = 0; }
            }
        }

        [Fact]
        public void APackShowsItsLevelsThirtyAPageAndASwipeTurnsThePage()
        {
            using (var game = new Game())
            {
                // The browser shows 30 cells per page. In a fresh game page one holds 1 to 30,
                // each with image text "0 stars", and a swipe of -600 shows 31 to 60.
                var look = game.Do("click Play", "click Starter", "look");
                Assert.Equal(Enumerable.Range(1, 30), Cells(look));
                Assert.Equal(Enumerable.Repeat("0 stars", 30), Regex.Matches(look, @"Image LevelBrowserCell\(Clone\): (.*)").Select(m => m.Groups[1].Value.Trim()));

                Assert.Equal(Enumerable.Range(31, 30), Cells(game.Do("swipe Pager -600", "look")));
            }
        }

        [Fact]
        public void ALevelIsPlayedToTheWonDialogAndItsResultKept()
        {
            // Solutions are ordered by colour, so paths[2] is the third colour's path and is drawn
            // with the letter 'c'.
            var paths = Solutions("starter", 0);
            string data, cloud;
            using (var game = new Game())
            {
                (data, cloud) = (game.DataDir, game.CloudDir);
                // Filled counts finished paths, four in Starter 1. The level opens on face 2 with
                // no pipes and no best.
                var look = game.Do("click Play", "click Starter", "click 1", "look");
                foreach (var text in new[] { "Title: Starter 1", "Moves: 0", "Filled: 0/4", "Best: -", "Face 2 (shown)" })
                    Assert.Contains(text, look);
                Assert.Equal(0, Pipes(look));

                // a free tile two steps away: the pipe is routed through the one between
                var third = paths[2];
                // The drag lists every tile of the third path except its second, so it jumps two
                // steps from the dot. The game must route through the skipped tile, which then
                // shows 'c', and the whole drag counts as one move.
                look = game.Do("drag " + string.Join(" ", third.Where((t, i) => i != 1)), "look");
                Assert.Contains("Moves: 1", look);
                Assert.Contains("Filled: 1/4", look);
                Assert.Equal('c', At(look, third[1]));

                // The other three paths are drawn whole, making 4 moves for 4 paths, which is
                // Puzzle Perfect with three stars.
                game.Do(paths.Where(p => p != third).Select(p => "drag " + string.Join(" ", p)).ToArray());
                look = game.Look();
                Assert.Contains("Text Title: Puzzle Perfect", look);
                Assert.Contains("Text Moves: 4 / 4", look);
                Assert.Equal(3, Regex.Matches(look, "Image Filled: star").Count);

                // Next opens Starter 2, which has no best yet. "<" returns to level 1, which keeps
                // best 4 and the Perfect label and opens with an empty board.
                look = game.Do("click Next", "look");
                Assert.Contains("Title: Starter 2", look);
                Assert.Contains("Best: -", look);
                look = game.Do("click <", "look");
                Assert.Contains("Best: 4", look);
                Assert.Contains("Text Perfect: Puzzle Perfect", look);
                Assert.Equal(0, Pipes(look));
                // A drawn path is cleared by Restart, and the move counter returns to 0.
                game.Do("drag " + string.Join(" ", paths[0]));
                look = game.Do("click Restart", "look");
                Assert.Contains("Moves: 0", look);
                Assert.Equal(0, Pipes(look));
            }
            // A second Game on the same directories sees the saved result. Cell 1's image line,
            // reading 3 stars, comes directly before its button, and the level again shows
            // Perfect.
            using (var game = new Game(data, cloud))
            {
                var look = game.Do("click Play", "click Starter", "look");
                Assert.Matches("Image LevelBrowserCell\\(Clone\\): 3 stars\\r?\\nButton LevelBrowserCell\\(Clone\\) \"1\"", look);
                Assert.Contains("Text Perfect: Puzzle Perfect", game.Do("click 1", "look"));
            }
        }

        [Fact]
        public void ASixSidedLevelTurnsWithTheDragsAndIsSolvedTheSameWay()
        {
            using (var game = new Game())
            {
                // The first Easy level of the 6 Sides tab opens showing faces 0, 1 and 2.
                var look = game.Do("click Play", "click 6 Sides", "click Easy", "click 1", "look");
                Assert.Contains("Title: Easy 1", look);
                Assert.Equal(new[] { 0, 1, 2 }, Shown(look));

                // A drag that starts on empty space at 100,150 turns the cube instead of drawing,
                // so the shown faces change while moves and pipes stay 0.
                look = game.Do("drag 100,150 400,150", "look");
                Assert.NotEqual(new[] { 0, 1, 2 }, Shown(look));
                Assert.Contains("Moves: 0", look);
                Assert.Equal(0, Pipes(look));

                // each step of a pipe, dragged once its two tiles show
                foreach (var path in LevelPacks.GetBySku("6s_2x2").GetLevel(0).Paths)
                {
                    // Each path is drawn one step at a time, and the cube is first turned until
                    // both tiles of the step face forward. The steps come from pack 6s_2x2's first
                    // level, played here in the Easy 1 level just opened.
                    var s = path.Solution;
                    for (int i = 1; i < s.Count; i++)
                    {
                        TurnTo(game, s[i - 1], s[i]);
                        game.Do($"drag {Name(s[i - 1])} {Name(s[i])}");
                    }
                }
                look = game.Look();
                Assert.Contains("Text Title: Puzzle Perfect", look);
            }
        }

        [Fact]
        public void BackClosesTheDialogThenLeavesEachScreenThenTheApp()
        {
            using (var game = new Game())
            {
                game.Do("click Play", "click Starter", "click 1");
                game.Do(Solutions("starter", 0).Select(p => "drag " + string.Join(" ", p)).ToArray());
                Assert.Contains("Text Title: Puzzle Perfect", game.Look());

                // Back first closes the won dialog and leaves the level on screen. It then steps
                // out to the browser, the pack list and the start screen, and one more Back ends
                // the app, seen through World.Ended.
                var look = game.Do("back", "look");
                Assert.DoesNotContain("Text Title: Puzzle Perfect", look);
                Assert.Contains("Title: Starter 1", look);
                Assert.Equal(Enumerable.Range(1, 30), Cells(game.Do("back", "look")));
                Assert.Contains("Button 6 Sides", game.Do("back", "look"));
                Assert.Contains("Button Play", game.Do("back", "look"));
                Assert.False(World.Ended);
                game.Do("back");
                Assert.True(World.Ended);
            }
        }

        // ---------------------------------------------------------------- rules

        [Fact]
        public void APressOverTheUiIsSkippedWhileHeldInLongClickMode()
        {
            using (var game = new Game())
            {
                game.Do("click Play", "click Starter", "click 1");
                var input = App.current.gameCube.inputController;
                // Long-click-only selection and the over-UI guard are switched on, and one press
                // and release with a one-second wait runs before the pointer is reported over the
                // UI.
                input.selectAfterLongClickOnly = input.noClickOverUI = true;
                game.Do("press 2:1:2", "release", "wait 1");

                Device.PointerOverUI = true;
                // With the pointer over the UI, a full press, move and release must draw no pipe
                // and count no move.
                var look = game.Do("press 2:1:2", "move 2:2:2", "release", "look");
                Assert.Equal(0, Pipes(look));
                Assert.Contains("Moves: 0", look);
            }
        }

        [Theory]
        [InlineData(2, 2)]
        [InlineData(3, 1)]
        public void MoreMovesThanPathsSolveWithFewerStars(int extraMoves, int stars)
        {
            using (var game = new Game())
            {
                game.Do("click Play", "click Starter", "click 1");
                // With extraMoves 2 the dialog shows 6 / 4 and two stars, and with 3 it shows 7 /
                // 4 and one star. The browser cell two screens back shows the same star count.
                var look = Solve(game, extraMoves);
                Assert.Contains("Text Title: Puzzle Solved", look);
                Assert.Contains($"Text Moves: {4 + extraMoves} / 4", look);
                Assert.Equal(stars, Regex.Matches(look, "Image Filled: star").Count);
                Assert.Contains($"Image LevelBrowserCell(Clone): {stars} stars", game.Do("back", "back", "look"));
            }
        }

        [Fact]
        public void AResultIsOnlyReplacedByABetterOne()
        {
            using (var game = new Game())
            {
                game.Do("click Play", "click Starter", "click 1");
                // A seven-move solve first gives Best 7, and a four-move solve lowers it to 4. A
                // later six-move solve leaves 4, and the cell keeps three stars.
                Assert.Contains("Best: 7", Solve(game, 3));
                game.Do("click Restart");
                Assert.Contains("Best: 4", Solve(game));
                game.Do("click Restart");
                Assert.Contains("Best: 4", Solve(game, 2));
                Assert.Contains("Image LevelBrowserCell(Clone): 3 stars", game.Do("back", "back", "look"));
            }
        }

        [Fact]
        public void EachPackResumesAtItsOwnLastOpenedLevel()
        {
            // The directories are made before the first Game so the second Game can reopen the
            // same saved state.
            string data = Game.Fresh(), cloud = Game.Fresh();
            using (var game = new Game(data, cloud))
            {
                // Level 45 sits on Starter's second page and level 70 on Easy's third. Reopening
                // each pack must start at 31 and 61, and after a restart Starter still starts at
                // 31.
                game.Do("click Play", "click Starter", "swipe Pager -600", "click 45", "back", "back");
                game.Do("click Easy", "swipe Pager -600", "swipe Pager -600", "click 70", "back", "back");
                Assert.Equal(31, Cells(game.Do("click Starter", "look")).First());
                Assert.Equal(61, Cells(game.Do("back", "click Easy", "look")).First());
            }
            using (var game = new Game(data, cloud))
                Assert.Equal(31, Cells(game.Do("click Play", "click Starter", "look")).First());
        }

        [Fact]
        public void EveryPackHoldsItsLevelCountOfLevelsThatTheirSolutionsWin()
        {
            using (var game = new Game())
            {
                // The smallest palette among all themes sets the limit for every level's highest
                // colour.
                int colours = PuzzleThemeManager.current.themes.Min(t => t.PathColors.Length);
                foreach (var pack in LevelPacks.AllPacks)
                {
                    // Reads the pack's resource "pk_<sku>" as bits. After the first 8 bits, the
                    // next 16-bit field must equal the pack's declared level count.
                    var reader = new BitReader(new MemoryStream(((TextAsset)Resources.Load("pk_" + pack.Sku)).bytes));
                    reader.Skip(8);
                    Assert.Equal(pack.LevelCount, (int)reader.Read(16));
                    for (int i = 0; i < pack.LevelCount; i++)
                    {
                        var level = pack.GetLevel(i);
                        bool won = false;
                        // The win is watched on the level model itself. Each solution is played as
                        // Select on its first tile, MoveTo over the rest, then Deselect, without
                        // the UI.
                        level.GameWon += () => won = true;
                        foreach (var path in level.Paths)
                        {
                            level.Select(path.Solution[0]);
                            foreach (var tile in path.Solution.Skip(1)) level.MoveTo(tile);
                            level.Deselect();
                        }
                        // The failure message names the pack and the 1-based level number.
                        var where = $"{pack.Sku} level {i + 1}";
                        Assert.True(won, where);
                        // Every tile that is not a block must be filled. Six-sided packs must have
                        // 6 faces and all others 3.
                        Assert.True(level.FilledSquares == level.AllTiles.Count(t => t.Type != TileType.Block), where);
                        Assert.True(level.ColorsUsed.Max() <= colours, where);
                        Assert.True(level.Faces == (pack.Category == PackCategory.SixSides ? 6 : 3), where);
                    }
                }
            }
        }

        // ---------------------------------------------------------------- helpers

        private static string Name(Tile tile) => $"{tile.Point.Face}:{tile.Point.X}:{tile.Point.Y}";

        /// <summary>Each path's stored solution as tile names, as the game's reader gives it.</summary>
        private static List<string[]> Solutions(string sku, int level)
        {
            // The list index follows colour order, which Solve and the level-play test rely on
            // when they pick paths by position.
            return LevelPacks.GetBySku(sku).GetLevel(level).Paths.OrderBy(p => p.Color)
                .Select(p => p.Solution.Select(Name).ToArray()).ToList();
        }

        /// <summary>
        /// Solves Starter 1 after `extra` moves (each a drag on colour 3 or 4 from its dot, the colour changing each
        /// time), then draws every path from its dot; returns the look.
        /// </summary>
        private static string Solve(Game game, int extra = 0)
        {
            var p = Solutions("starter", 0);
            // Take(extra) keeps that many of the three extra drags. With extra 2, the third and
            // fourth colours each move one step from their dots. With 3, a lone drag on the third
            // colour's dot follows, and the full solution is drawn after them.
            game.Do(new[] { $"drag {p[2][0]} {p[2][1]}", $"drag {p[3][0]} {p[3][1]}", $"drag {p[2][0]}" }.Take(extra).ToArray());
            game.Do(p.Select(t => "drag " + string.Join(" ", t)).ToArray());
            return game.Look();
        }

        /// <summary>
        /// Cell numbers come from the browser's cell buttons, in view order.
        /// </summary>
        private static IEnumerable<int> Cells(string look) =>
            Regex.Matches(look, "Button LevelBrowserCell\\(Clone\\) \"(\\d+)\"").Select(m => int.Parse(m.Groups[1].Value));

        /// <summary>
        /// Shown faces are returned in the order the view lists them.
        /// </summary>
        private static int[] Shown(string look) =>
            Regex.Matches(look, @"Face (\d) \(shown\)").Select(m => int.Parse(m.Groups[1].Value)).ToArray();

        /// <summary>
        /// Keeps only lines made entirely of '#', '+', '.' and letters, which is how the cube view
        /// prints its rows.
        /// </summary>
        private static string[] Grid(string look) => look.Replace("\r", "").Split('\n').Where(l => Regex.IsMatch(l, "^[#+.A-Za-z]+$")).ToArray();

        /// <summary>
        /// Each lowercase letter in the grid is a pipe segment, so a board with only dots gives 0.
        /// </summary>
        private static int Pipes(string look) => Grid(look).Sum(l => l.Count(char.IsLower));

        /// <summary>The cube view's character for a tile `f:x:y` (rows are y).</summary>
        private static char At(string look, string tile)
        {
            var p = tile.Split(':').Select(int.Parse).ToArray();
            var grid = Grid(look);
            // The faces' rows are stacked, so face f begins at row f*size. For size 3, "1:2:0"
            // reads row 3, column 2.
            int size = grid[0].Length;
            return grid[p[0] * size + p[2]][p[1]];
        }

        /// <summary>
        /// Turns the cube by drags on empty space until both tiles' faces show: each drag goes the way the tiles lie
        /// from the cube's centre on the screen (the midpoint of the opposite tiles 0:0:0 and 4:0:0), which brings
        /// them forward.
        /// </summary>
        private static void TurnTo(Game game, Tile a, Tile b)
        {
            // At most ten turning drags are made, stopping early once both faces show.
            for (int k = 0; k < 10; k++)
            {
                var shown = Shown(game.Look());
                if (shown.Contains(a.Point.Face) && shown.Contains(b.Point.Face)) return;
                // The midpoint of tiles 0:0:0 and 4:0:0 gives the cube's centre on screen.
                var centre = (Scene.TilePoint("0:0:0").Value + Scene.TilePoint("4:0:0").Value) * 0.5f;
                var d = (Scene.TilePoint(Name(a)).Value + Scene.TilePoint(Name(b)).Value) * 0.5f - centre;
                // The drag is always 200 pixels long. For d = (30,40), which has length 50, it
                // scales by 4 to (120,160), a drag from 100,150 to 220,310. A d shorter than 1
                // falls back to a plain rightward drag.
                d = d.magnitude < 1 ? new Vector2(200, 0) : d * (200 / d.magnitude);
                game.Do(FormattableString.Invariant($"drag 100,150 {100 + d.x:0},{150 + d.y:0}"));
            }
        }
    }
}
