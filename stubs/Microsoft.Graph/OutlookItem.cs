// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
using System;
using System.Collections.Generic;

namespace Microsoft.Graph
{
    public class OutlookItem : Entity
    {
        public IEnumerable<string> Categories { get; set; }

        public string ChangeKey { get; set; }

        public DateTimeOffset? CreatedDateTime { get; set; }

        public DateTimeOffset? LastModifiedDateTime { get; set; }
    }
}
