// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
using System;

namespace Microsoft.Graph
{
    public class ResponseStatus
    {
        public ResponseType? Response { get; set; }

        public DateTimeOffset? Time { get; set; }
    }
}
