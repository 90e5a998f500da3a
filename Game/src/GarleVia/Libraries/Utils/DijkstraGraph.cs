using System.Collections.Generic;

namespace GarleVia.Libraries.Utils
{
	/// <summary>
	/// Directed graph of nodes joined by weighted edges, searched for the route of least total
	/// edge length.
	/// </summary>
	public class DijkstraGraph<T> where T : IDijkstraNode
	{
		public class Edge
		{
			public readonly int Length;

			/// <summary>
			/// Nodes the edge passes through, in order from its start to its end.
			/// </summary>
			public List<T> IntermediateNodes { get; private set; }

			public Edge(int length, List<T> intermediateNodes)
			{
				Length = length;
				IntermediateNodes = intermediateNodes;
			}
		}

		private readonly Dictionary<T, Dictionary<T, Edge>> _edges = new Dictionary<T, Dictionary<T, Edge>>();

		/// <summary>
		/// Adds a node with its outgoing edges, keyed by the node each edge leads to.
		/// </summary>
		public void AddNode(T node, Dictionary<T, Edge> edges)
		{
			_edges[node] = edges;
		}

		public Edge GetEdge(T from, T to)
		{
			return _edges[from][to];
		}

		/// <summary>
		/// Returns the nodes after from up to and including to on a route of least total length,
		/// at most maxLength, entering only nodes that can pass; null when there is none.
		/// </summary>
		public List<T> FindShortestPath(T from, T to, int maxLength)
		{
			var distances = new Dictionary<T, int> { { from, 0 } };
			var previous = new Dictionary<T, T>();
			var open = new List<T> { from };

			while (open.Count > 0)
			{
				var node = open[0];
				foreach (var candidate in open)
				{
					if (distances[candidate] < distances[node])
						node = candidate;
				}
				open.Remove(node);

				if (Equals(node, to))
				{
					var path = new List<T>();
					for (var n = to; !Equals(n, from); n = previous[n])
						path.Insert(0, n);
					return path;
				}

				Dictionary<T, Edge> edges;
				if (!_edges.TryGetValue(node, out edges))
					continue;

				foreach (var pair in edges)
				{
					var distance = distances[node] + pair.Value.Length;
					int known;
					if (!pair.Key.DijkstraNode_CanPass || distance > maxLength || distances.TryGetValue(pair.Key, out known) && known <= distance)
						continue;

					if (!distances.ContainsKey(pair.Key))
						open.Add(pair.Key);
					distances[pair.Key] = distance;
					previous[pair.Key] = node;
				}
			}

			return null;
		}
	}
}
