/*
 * Builds the request body for a SharePoint change query. It carries the __metadata type marker, a
 * starting change token, a fetch limit and flags choosing which kinds of change to return.
 */
using System;
using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.RestModel
{
    public class ChangeQuery
    {
        /// <summary>
        /// A null requested type turns on both Add and Update, and AddedOrUpdated does the same.
        /// Add or Updated alone turns on only that flag, and any other value leaves both off. Item
        /// and File are always on, the fetch limit is the text 1000, and DeleteObject stays false
        /// unless set later.
        /// </summary>
        public ChangeQuery(ClientRequestedChangeType? requestedChangeType = null)
        {
            Metadata = new ChangeQueryType();
            Add = (requestedChangeType == null) || (requestedChangeType == ClientRequestedChangeType.Add) || (requestedChangeType == ClientRequestedChangeType.AddedOrUpdated);
            Update = (requestedChangeType == null) || (requestedChangeType == ClientRequestedChangeType.Updated) || (requestedChangeType == ClientRequestedChangeType.AddedOrUpdated);

            Item = true;
            File = true;
            FetchLimit = 1000.ToString();
        }

        [JsonProperty(PropertyName = "__metadata")]
        public ChangeQueryType Metadata { set; get; }

        public ChangeToken ChangeTokenStart { set; get; }

        public string FetchLimit { set; get; }

        public bool Item { set; get; }

        public bool File { set; get; }

        public bool Add { set; get; }

        public bool Update { set; get; }

        public bool DeleteObject { set; get; }
    }

    public class ChangeQueryType
    {
        /// <summary>
        /// The property is get-only, so it always serializes as SP.ChangeQuery under the JSON name
        /// type.
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public string Type => "SP.ChangeQuery";
    }
}
