// Stand-in for the data tools' DataConnection: Visual Studio creates it around a provider's
// connection support. It hands the provider object out under a lock, one user at a time.
using System;
using System.Threading;

namespace Microsoft.VisualStudio.Data
{
    public class DataConnection
    {
        private readonly object _lock = new object();

        public DataConnection(DataConnectionSupport connectionSupport)
        {
            ConnectionSupport = connectionSupport;
            connectionSupport.Site = this;
        }

        public DataConnectionSupport ConnectionSupport { get; }

        public object GetLockedProviderObject()
        {
            Monitor.Enter(_lock);
            return ConnectionSupport.ProviderObject;
        }

        public void UnlockProviderObject()
        {
            Monitor.Exit(_lock);
        }

        public object GetService(Type serviceType)
        {
            return ConnectionSupport.GetService(serviceType);
        }
    }
}
