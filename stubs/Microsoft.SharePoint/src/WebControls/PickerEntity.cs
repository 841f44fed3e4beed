// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System.Collections;

namespace Microsoft.SharePoint.WebControls
{
    /// <summary>
    /// One entry of a people picker: the key typed or chosen, and what it resolved to.
    /// </summary>
    public class PickerEntity
    {
        public string Key { get; set; }

        public string DisplayText { get; set; }

        public string Description { get; set; }

        public bool IsResolved { get; set; }

        public string EntityType { get; set; }

        public Microsoft.SharePoint.Administration.Claims.SPClaim Claim { get; set; }

        public Hashtable EntityData { get; } = new Hashtable();
    }
}
