// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using Newtonsoft.Json.Linq;

namespace Microsoft.SharePoint.Client
{
    /// <summary>The value of a server method, set when the answer comes.</summary>
    public class ClientResult<T> : IFromJson
    {
        public T Value { get; private set; }

        void IFromJson.FromJson(JToken json)
        {
            Value = (T)ClientJson.Convert(json, typeof(T));
        }
    }
}
