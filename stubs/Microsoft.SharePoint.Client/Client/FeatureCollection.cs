// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System;

namespace Microsoft.SharePoint.Client
{
    public class FeatureCollection : ClientObjectCollection<Feature>
    {
        public FeatureCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public Feature GetById(Guid featureId) => Method<Feature>("GetById", featureId);
    }
}
