using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.OLE.Interop;

// Stand-in for the managed package framework's connection point of one event interface: sinks advise by cookie.
namespace Microsoft.VisualStudio.Project
{
    internal class ConnectionPoint<SinkType> : IConnectionPoint where SinkType : class
    {
        private readonly Dictionary<uint, SinkType> sinks = new Dictionary<uint, SinkType>();
        private readonly ConnectionPointContainer container;
        private readonly IEventSource<SinkType> source;
        private uint nextCookie = 1;

        internal ConnectionPoint(ConnectionPointContainer container, IEventSource<SinkType> source)
        {
            this.container = container;
            this.source = source;
        }

        public void Advise(object pUnkSink, out uint pdwCookie)
        {
            SinkType sink = pUnkSink as SinkType;
            if (sink == null)
                throw new ArgumentException("The sink does not implement " + typeof(SinkType).Name + ".", "pUnkSink");
            pdwCookie = nextCookie++;
            sinks.Add(pdwCookie, sink);
            source.OnSinkAdded(sink);
        }

        public void Unadvise(uint dwCookie)
        {
            // This stub ignores a cookie that no sink holds, unlike the framework's connection
            // point, which looks the cookie up directly and throws for an unknown one.
            if (sinks.TryGetValue(dwCookie, out SinkType sink))
            {
                sinks.Remove(dwCookie);
                source.OnSinkRemoved(sink);
            }
        }

        public void GetConnectionInterface(out Guid pIID)
        {
            pIID = typeof(SinkType).GUID;
        }

        public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC)
        {
            ppCPC = container;
        }

        public void EnumConnections(out IEnumConnections ppEnum)
        {
            throw new NotImplementedException();
        }
    }
}
