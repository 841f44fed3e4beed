// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System;

namespace Microsoft.SharePoint.Client.WebParts
{
    public class WebPartDefinition : ClientObject
    {
        public WebPartDefinition(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public Guid Id => GetProperty<Guid>(nameof(Id));
        public WebPart WebPart => GetChild<WebPart>(nameof(WebPart));
    }
}
