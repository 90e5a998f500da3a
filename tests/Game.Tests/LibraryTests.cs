/*
 * Checks puzzle library helpers: that old flat 2D coordinates map to adjacent cube tiles, that the
 * Dijkstra graph picks routes by cost with bridged edges, closed nodes and a length limit, and
 * that the bit writer and reader keep the most significant bit first.
 */
using System.Collections.Generic;
using System.IO;
using GarleVia.Libraries.Flow3D;
using GarleVia.Libraries.Utils;
using PelnoNor.Utils;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The helpers the puzzle library rests on.
    /// </summary>
    public class LibraryTests
    {
        /// <summary>
        /// The smallest IDijkstraNode. It is passable by default, and one test closes it.
        /// </summary>
        private sealed class Node : IDijkstraNode
        {
            public readonly string Name;
            public bool DijkstraNode_CanPass { get; set; }

            public Node(string name)
            {
                Name = name;
                DijkstraNode_CanPass = true;
            }
        }

        [Theory]
        [InlineData(4)]
        public void OldFlatNeighboursAreCubeNeighbours(int size)
        {
            var puzzle = new CubePuzzle(size, 3);
            // Walks a 2size by 2size grid, skipping the quarter where x < size and y >= size. Each
            // cell is checked against its right neighbour and the one below whenever that
            // neighbour is also in the layout.
            for (int x = 0; x < 2 * size; x++)
            {
                for (int y = 0; y < 2 * size; y++)
                {
                    if (x < size && y >= size)
                        continue;
                    var tile = puzzle.GetTile(CubePoint.FromOld2DPoint(x, y, size));
                    if (x + 1 < 2 * size)
                        Assert.True(tile.IsAdjacentTo(puzzle.GetTile(CubePoint.FromOld2DPoint(x + 1, y, size))));
                    if (y + 1 < 2 * size && (x >= size || y + 1 < size))
                        Assert.True(tile.IsAdjacentTo(puzzle.GetTile(CubePoint.FromOld2DPoint(x, y + 1, size))));
                }
            }
        }

        [Theory]
        [InlineData(null, 9, "c d")]
        [InlineData(null, 2, null)]
        [InlineData("c", 9, "b d")]
        public void TheShortestRouteIsTheLeastTotalLengthWithinTheLimitOverOpenNodes(string closed, int maxLength, string expected)
        {
            // a-b-d costs 1 + 5; a-c-d costs 2 (an edge over a bridge x) + 1.
            Node a = new Node("a"), b = new Node("b"), c = new Node("c"), d = new Node("d"), x = new Node("x");
            // The edge from a to c costs 2 and passes through x.
            var bridgeEdge = new DijkstraGraph<Node>.Edge(2, new List<Node> { x });
            var graph = new DijkstraGraph<Node>();
            graph.AddNode(a, new Dictionary<Node, DijkstraGraph<Node>.Edge> { { b, new DijkstraGraph<Node>.Edge(1, new List<Node>()) }, { c, bridgeEdge } });
            graph.AddNode(b, new Dictionary<Node, DijkstraGraph<Node>.Edge> { { d, new DijkstraGraph<Node>.Edge(5, new List<Node>()) } });
            graph.AddNode(c, new Dictionary<Node, DijkstraGraph<Node>.Edge> { { d, new DijkstraGraph<Node>.Edge(1, new List<Node>()) } });
            graph.AddNode(d, new Dictionary<Node, DijkstraGraph<Node>.Edge>());
            if (closed == "c")
                c.DijkstraNode_CanPass = false;

            // Trace: when open, a-c-d costs 3 and a-b-d costs 6, so the route is "c d", without
            // the start. A limit of 2 allows neither route, giving null. With c closed, only a-b-d
            // (6) is left, giving "b d".
            var route = graph.FindShortestPath(a, d, maxLength);

            Assert.Equal(expected, route == null ? null : string.Join(" ", route.ConvertAll(n => n.Name)));
            // GetEdge returns the same Edge object that was added.
            Assert.Same(bridgeEdge, graph.GetEdge(a, c));
        }

        [Fact]
        public void BitWriterWritesMostSignificantBitFirstAndFlushPadsToAByte()
        {
            var stream = new MemoryStream();
            var writer = new BitWriter(stream);

            writer.Write(1, 1);
            writer.Write(5, 3);
            // 1 in one bit and 5 in three bits make 1101. Flush pads with zeros to 0xD0.
            writer.Flush();
            writer.Write(0xABC, 12);
            // The 12 bits of 0xABC fill 0xAB, and the last nibble is padded to 0xC0.
            writer.Flush();

            Assert.Equal(new byte[] { 0xD0, 0xAB, 0xC0 }, stream.ToArray());
        }

        [Fact]
        public void BitReaderReadsMostSignificantBitFirstAlsoAcrossBytes()
        {
            var reader = new BitReader(new MemoryStream(new byte[] { 0xD0, 0xAB, 0xC0 }));

            Assert.Equal(1UL, reader.Read(1));
            Assert.Equal(5UL, reader.Read(3));
            reader.Skip(4);
            // The skip passes the padding. The high nibble of 0xAB reads as 0xA.
            Assert.Equal(0xAUL, reader.Read(4));
            // ReadBytes works from the current bit, not the byte boundary, so it joins the low
            // nibble B with the C.
            Assert.Equal(new byte[] { 0xBC }, reader.ReadBytes(1));
        }
    }
}
