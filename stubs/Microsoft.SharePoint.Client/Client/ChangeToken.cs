// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    /// <summary>A position in the change log, as the server writes it.</summary>
    public class ChangeToken : ClientValue
    {
        public string StringValue { get; set; }
    }
}
