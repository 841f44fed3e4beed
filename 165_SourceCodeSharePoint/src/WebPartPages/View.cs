using System;
using System.Collections;

namespace SourceCode.SharePoint.WebPartPages
{
    /// <summary>
    /// A named list view of an owner's view settings: its columns, whether it is the default and
    /// whether it shows the filter panel. Stored with the settings through the SOAP formatter.
    /// </summary>
    [Serializable]
    public class View
    {
        private ArrayList _columns = new ArrayList();

        public string Name { get; set; }

        public bool IsDefault { get; set; }

        public bool ShowFilterPanel { get; set; }

        public ArrayList Columns
        {
            get { return _columns; }
        }
    }
}
