using System.Collections.Generic;
using Microsoft.VisualStudio.OLE.Interop;

// Stand-in for the managed package framework's enumerator over a container's connection points.
namespace Microsoft.VisualStudio.Project
{
    internal class ConnectionPointEnumerator : IEnumConnectionPoints
    {
        private const int S_OK = 0;
        private const int S_FALSE = 1;
        private readonly List<IConnectionPoint> points;
        private int position;

        internal ConnectionPointEnumerator(IEnumerable<IConnectionPoint> points)
        {
            this.points = new List<IConnectionPoint>(points);
        }

        public int Next(uint cConnections, IConnectionPoint[] ppCP, out uint pcFetched)
        {
            pcFetched = 0;
            while (pcFetched < cConnections && position < points.Count)
                ppCP[pcFetched++] = points[position++];
            return pcFetched == cConnections ? S_OK : S_FALSE;
        }

        public int Skip(uint cConnections)
        {
            position += (int)cConnections;
            return position <= points.Count ? S_OK : S_FALSE;
        }

        public int Reset()
        {
            position = 0;
            return S_OK;
        }

        public void Clone(out IEnumConnectionPoints ppEnum)
        {
            ppEnum = new ConnectionPointEnumerator(points) { position = position };
        }
    }
}
