// Stand-in for the data tools' DataConnectionSupport: the provider's connection, and the services
// that it offers to the data tools.
using System;

namespace Microsoft.VisualStudio.Data
{
    public abstract class DataConnectionSupport
    {
        public DataConnection Site { get; set; }

        public abstract object ProviderObject { get; }

        public abstract void Initialize(object providerObj);

        public abstract string ConnectionString { get; set; }

        public abstract bool Open(bool doPromptCheck);

        public abstract void Close();

        public object GetService(Type serviceType)
        {
            return GetServiceImpl(serviceType);
        }

        protected virtual object GetServiceImpl(Type serviceType)
        {
            return null;
        }
    }
}
