using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.OLE.Interop;

// Stand-in for the managed package framework's connection point container: one connection point per event interface,
// each advising its sinks to the event source.
namespace Microsoft.VisualStudio.Project
{
    public class ConnectionPointContainer : IConnectionPointContainer
    {
        private readonly Dictionary<Guid, IConnectionPoint> connectionPoints = new Dictionary<Guid, IConnectionPoint>();

        public void AddEventSource<SinkType>(IEventSource<SinkType> source) where SinkType : class
        {
            if (source == null)
                throw new ArgumentNullException("source");
            connectionPoints[typeof(SinkType).GUID] = new ConnectionPoint<SinkType>(this, source);
        }

        void IConnectionPointContainer.EnumConnectionPoints(out IEnumConnectionPoints ppEnum)
        {
            ppEnum = new ConnectionPointEnumerator(connectionPoints.Values);
        }

        void IConnectionPointContainer.FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            connectionPoints.TryGetValue(riid, out ppCP);
        }
    }
}
