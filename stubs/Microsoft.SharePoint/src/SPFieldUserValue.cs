// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// The value of a user field, written "id;#name".
    /// </summary>
    public class SPFieldUserValue
    {
        public SPFieldUserValue(SPWeb web, string fieldValue)
        {
            string[] parts = fieldValue.Split(new string[] { ";#" }, StringSplitOptions.None);
            LookupId = int.Parse(parts[0]);
            LookupValue = parts.Length > 1 ? parts[1] : string.Empty;
            User = web.SiteUsers.GetByID(LookupId);
        }

        public int LookupId { get; private set; }

        public string LookupValue { get; private set; }

        public SPUser User { get; private set; }

        public override string ToString()
        {
            return LookupId + ";#" + LookupValue;
        }
    }
}
