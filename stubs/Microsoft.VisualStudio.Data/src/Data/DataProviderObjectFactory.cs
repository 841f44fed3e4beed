// Stand-in for the data tools' DataProviderObjectFactory: creates the provider's objects by type.
using System;

namespace Microsoft.VisualStudio.Data
{
    public abstract class DataProviderObjectFactory
    {
        public abstract object CreateObject(Type objType);
    }
}
