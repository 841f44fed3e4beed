using System;

namespace SourceCode.SharePoint.WebServices.K2SPObjects
{
    /// <summary>
    /// A column of a list query: its internal name, title and the value to match.
    /// </summary>
    [Serializable]
    public class K2SPColumn
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public string Value { get; set; }
    }
}
