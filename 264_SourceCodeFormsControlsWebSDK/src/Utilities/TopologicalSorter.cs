using System;
using System.Collections.Generic;
using SourceCode.Forms.Controls.Web.SDK.Properties;

namespace SourceCode.Forms.Controls.Web.SDK.Utilities
{
	/// <summary>
	/// Orders the vertices of the bundle dependency graph: an edge from start to end says that start depends on end.
	/// Sort returns the vertex data with every vertex before the vertices it depends on, so a reader going from the
	/// last entry to the first meets each bundle after those it loads after.
	/// </summary>
	internal class TopologicalSorter
	{
		private readonly int[] _vertices;
		private readonly bool[,] _edges;
		private int _count;

		public TopologicalSorter(int size)
		{
			_vertices = new int[size];
			_edges = new bool[size, size];
		}

		public int AddVertex(int vertex)
		{
			_vertices[_count] = vertex;
			return _count++;
		}

		public void AddEdge(int start, int end)
		{
			_edges[start, end] = true;
		}

		/// <summary>
		/// Repeatedly places last a remaining vertex that depends on no remaining vertex; when none is left to place,
		/// the remaining vertices form a cycle.
		/// </summary>
		public int[] Sort()
		{
			var sorted = new int[_count];
			var remaining = new List<int>();
			for (int i = 0; i < _count; i++)
			{
				remaining.Add(i);
			}

			for (int slot = _count - 1; slot >= 0; slot--)
			{
				int free = remaining.FindIndex(v => !remaining.Exists(w => _edges[v, w]));
				if (free < 0)
				{
					throw new InvalidOperationException(Resources.ErrorCyclicDependancyFoundInBundleOrdering);
				}
				sorted[slot] = _vertices[remaining[free]];
				remaining.RemoveAt(free);
			}
			return sorted;
		}
	}
}
