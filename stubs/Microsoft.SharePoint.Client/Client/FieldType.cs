// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    public enum FieldType
    {
        Text,
        Choice,
        MultiChoice,
        Attachments,
        OutcomeChoice,
    }
}
