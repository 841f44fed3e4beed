// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client.WebParts
{
    public class LimitedWebPartManager : ClientObject
    {
        public LimitedWebPartManager(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public WebPartDefinition ImportWebPart(string webPartXml) => Method<WebPartDefinition>("ImportWebPart", webPartXml);
        public WebPartDefinition AddWebPart(WebPart webPart, string zoneId, int zoneIndex) => Method<WebPartDefinition>("AddWebPart", webPart, zoneId, zoneIndex);
    }
}
