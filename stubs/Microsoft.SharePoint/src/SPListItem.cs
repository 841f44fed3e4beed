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
    public class SPListItem : SPItem
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        internal SPListItem(SPList list)
        {
            ParentList = list;
            Properties = new System.Collections.Hashtable();
            UniqueId = Guid.NewGuid();
        }

        public Guid UniqueId { get; private set; }

        /// <summary>
        /// The content type of the item; null when it has none.
        /// </summary>
        public SPContentType ContentType { get; set; }

        /// <summary>
        /// The value of the field at the index in the list's fields.
        /// </summary>
        public object this[int index]
        {
            get
            {
                int i = 0;
                foreach (SPField field in Fields)
                    if (i++ == index)
                        return this[field.InternalName];
                throw new ArgumentOutOfRangeException("index");
            }
        }

        public SPWeb Web
        {
            get { return ParentList.ParentWeb; }
        }

        internal override SPSecurableObject ParentSecurable
        {
            get { return ParentList; }
        }

        public SPFileSystemObjectType FileSystemObjectType
        {
            get { return SPFileSystemObjectType.File; }
        }

        /// <summary>
        /// The file name of a document, else the title.
        /// </summary>
        public string Name
        {
            get { return File != null ? File.Name : Title; }
        }

        /// <summary>
        /// The server-relative URL of the document, else of the item in its list's folder.
        /// </summary>
        public string Url
        {
            get { return File != null ? File.Url : ParentList.RootFolder.Url + "/" + ID + "_.000"; }
        }

        public SPList ParentList { get; private set; }

        public System.Collections.Hashtable Properties { get; private set; }

        /// <summary>
        /// The document of an item of a library; null for other items.
        /// </summary>
        public SPFile File { get; internal set; }

        public int ID { get; internal set; }

        public override SPFieldCollection Fields
        {
            get { return ParentList.Fields; }
        }

        public string Title
        {
            get { return this["Title"] as string; }
        }

        public override object this[string fieldName]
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

        /// <summary>
        /// The value of the field with the given id.
        /// </summary>
        public object this[Guid fieldId]
        {
            get { return this[FieldById(fieldId).InternalName]; }
            set { this[FieldById(fieldId).InternalName] = value; }
        }

        private SPField FieldById(Guid fieldId)
        {
            foreach (SPField field in Fields)
                if (field.Id == fieldId)
                    return field;
            throw new ArgumentException("Value does not fall within the expected range: no field " + fieldId + ".");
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
