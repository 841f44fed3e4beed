// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// A column of a list.
    /// </summary>
    public class SPField
    {
        SPFieldType _type;
        SPFieldType _newType;

        public SPField(string title, SPFieldType type, bool required)
        {
            Title = title;
            InternalName = title;
            _type = _newType = type;
            Required = required;
            Id = Guid.NewGuid();
        }

        public Guid Id { get; private set; }

        public string TypeAsString
        {
            get { return Type.ToString(); }
        }

        /// <summary>
        /// The type of the field's values: a user value for a user field, else text.
        /// </summary>
        public Type FieldValueType
        {
            get { return Type == SPFieldType.User ? typeof(SPFieldUserValue) : typeof(string); }
        }

        public string SchemaXml
        {
            get { return new System.Xml.Linq.XElement("Field", new System.Xml.Linq.XAttribute("ID", Id.ToString("B")), new System.Xml.Linq.XAttribute("Name", InternalName), new System.Xml.Linq.XAttribute("DisplayName", Title), new System.Xml.Linq.XAttribute("Type", TypeAsString)).ToString(); }
        }

        public string Title { get; set; }

        public string InternalName { get; private set; }

        /// <summary>
        /// The type saved with the list. A type set here is held on the field until Update saves
        /// it.
        /// </summary>
        public SPFieldType Type
        {
            get { return _type; }
            set { _newType = value; }
        }

        public bool Required { get; set; }

        /// <summary>
        /// Saves the type set on the field into its list.
        /// </summary>
        public void Update()
        {
            _type = _newType;
        }
    }
}
