using System;

namespace SourceCode.SharePoint.WebPartPages
{
    /// <summary>
    /// A column of a list view, bound to a data field.
    /// </summary>
    [Serializable]
    public class Column
    {
        public string DataField { get; set; }
    }
}
