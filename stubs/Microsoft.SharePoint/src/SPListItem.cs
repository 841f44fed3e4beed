// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// An item of a list: its field values by field name. Update saves a new item into its list;
    /// Delete removes it.
    /// </summary>
    public class SPListItem
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        internal SPListItem(SPList list)
        {
            ParentList = list;
            Properties = new System.Collections.Hashtable();
        }

        public SPList ParentList { get; private set; }

        public System.Collections.Hashtable Properties { get; private set; }

        /// <summary>
        /// The document of an item of a library; null for other items.
        /// </summary>
        public SPFile File { get; internal set; }

        public int ID { get; internal set; }

        public SPFieldCollection Fields
        {
            get { return ParentList.Fields; }
        }

        public string Title
        {
            get { return this["Title"] as string; }
        }

        public object this[string fieldName]
        {
            get
            {
                object value;
                if (!_values.TryGetValue(fieldName, out value) && !Fields.ContainsField(fieldName))
                    throw new ArgumentException("Value does not fall within the expected range: no field " + fieldName + ".");
                return value;
            }
            set
            {
                if (!Fields.ContainsField(fieldName))
                    throw new ArgumentException("Value does not fall within the expected range: no field " + fieldName + ".");
                _values[fieldName] = value;
            }
        }

        public void Update()
        {
            ParentList.Save(this);
        }

        public void Delete()
        {
            ParentList.Remove(this);
        }
    }
}
