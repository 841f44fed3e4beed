using System;

namespace SourceCode.SharePoint.WebServices.K2SPObjects
{
    /// <summary>
    /// A member of a site, user or group, by its id.
    /// </summary>
    [Serializable]
    public class K2SPMember
    {
        public int ID { get; set; }
    }
}
