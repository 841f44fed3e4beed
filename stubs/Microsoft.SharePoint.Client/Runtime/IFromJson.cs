// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using Newtonsoft.Json.Linq;

namespace Microsoft.SharePoint.Client
{
    /// <summary>What the answer to one action of a request is read into.</summary>
    internal interface IFromJson
    {
        void FromJson(JToken json);
    }
}
