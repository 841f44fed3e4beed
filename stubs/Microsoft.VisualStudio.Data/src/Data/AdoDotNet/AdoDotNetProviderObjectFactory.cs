// Stand-in for the data tools' AdoDotNetProviderObjectFactory: the provider's factory overrides
// the types it makes; the rest have no ADO.NET default here.
using System;

namespace Microsoft.VisualStudio.Data.AdoDotNet
{
    public class AdoDotNetProviderObjectFactory : DataProviderObjectFactory
    {
        public override object CreateObject(Type objType)
        {
            return null;
        }
    }
}
