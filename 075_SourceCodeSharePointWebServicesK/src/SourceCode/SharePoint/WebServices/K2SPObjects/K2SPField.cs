using System;

namespace SourceCode.SharePoint.WebServices.K2SPObjects
{
    /// <summary>
    /// A field of a list item with its value, as the web services take and hand it back.
    /// </summary>
    [Serializable]
    public class K2SPField
    {
        public string InternalName { get; set; }
        public string Title { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }
    }
}
