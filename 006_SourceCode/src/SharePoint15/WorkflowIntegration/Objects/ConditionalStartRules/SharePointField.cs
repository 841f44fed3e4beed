/*
 * Describes one SharePoint field used in a start-rule condition and converts it to and from a
 * SharePointField XML element. ToXElement writes it, static Parse reads it back and Clone copies
 * it. Resolver reads FieldInternalName, FieldTypeAsString, FieldSmartObjectPropertyType and
 * BeforeProperty from instances to fetch and compare list item values.
 */
using System.Xml.Linq;

namespace SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules
{
    /// <summary>
    /// the persistence of SharePointField.
    /// This object will be saved to the persistence layer
    /// </summary>
    public class SharePointField : IXmlParseable
    {        
        public string Title { get; set; }
        public string FieldTitle { get; set; }
        /// <summary>
        /// Resolver checks this against "Lookup", which makes it use the "&lt;internal
        /// name&gt;_Value" entry first, and against "DateTime".
        /// </summary>
        public string FieldTypeAsString { get; set; }
        /// <summary>
        /// Key under which Resolver looks up this field's BeforeAfterProperty in its source values.
        /// </summary>
        public string FieldInternalName { get; set; }
        public string SourceId { get; set; }
        /// <summary>
        /// Resolver passes this to Type.GetType, so it must be a type name that resolves, such as
        /// "System.Double". Resolver compares System.Double, System.Decimal, System.Boolean,
        /// System.DateTime and System.String.
        /// </summary>
        public string FieldSmartObjectPropertyType { get; set; }
        /// <summary>
        /// When true, Resolver compares the field's value from before the change instead of the
        /// value after it.
        /// </summary>
        public bool BeforeProperty { get; set; }
        public bool IsReadOnly { get; set; }
        
        #region Methods
        public SharePointField()
        {
        }

        /// <summary>
        /// SourceId and IsReadOnly are not set here, so they stay null and false.
        /// </summary>
        public SharePointField(string title, string fieldTitle, string fieldTypeAsString, string fieldInternalName, string entityPropertyName, string fieldSmartObjectPropertyType, bool beforeProperty)
        {
            this.Title = title;
            this.FieldTitle = fieldTitle;
            this.FieldTypeAsString = fieldTypeAsString;
            this.FieldInternalName = fieldInternalName;
            this.FieldSmartObjectPropertyType = fieldSmartObjectPropertyType;
            this.BeforeProperty = beforeProperty;
        }

        /// <summary>
        /// Creates a SharePointField from an XElement
        /// </summary>
        /// <param name="element"></param>
        /// <returns>SharePointField</returns>
        public static SharePointField Parse(XElement element)
        {
            SharePointField spField = new SharePointField();
            // The Title attribute and the FieldTitle, FieldTypeAsString and FieldInternalName
            // elements are required; if one is missing, .Value throws NullReferenceException.
            spField.Title = element.Attribute("Title").Value;
            spField.FieldTitle = element.Element("FieldTitle").Value;
            spField.FieldTypeAsString = element.Element("FieldTypeAsString").Value;
            spField.FieldInternalName = element.Element("FieldInternalName").Value;
            if(element.Element("FieldSmartObjectPropertyType") != null)
            {
                spField.FieldSmartObjectPropertyType = element.Element("FieldSmartObjectPropertyType").Value;
            }
           
            if (element.Element("SourceId") != null)
            {
                spField.SourceId = element.Element("SourceId").Value;
            }
            // bool.Parse accepts only "true" or "false", ignoring case, which is what ToXElement
            // writes; any other text throws FormatException.
            if (element.Attribute("IsReadOnly") != null)
            {
                spField.IsReadOnly = bool.Parse(element.Attribute("IsReadOnly").Value);
            }
            if (element.Attribute("BeforeProperty") != null)
            {
                spField.BeforeProperty = bool.Parse(element.Attribute("BeforeProperty").Value);
            }
            else
            {
                // A missing BeforeProperty attribute means the after value is compared.
                spField.BeforeProperty = false;
            }

            return spField;
        }

        /// <summary>
        /// returns an XElement of itself
        /// </summary>
        /// <returns>XElement</returns>
        public XElement ToXElement()
        {
           
            XElement sharePointfield = new XElement("SharePointField");
            // XAttribute rejects a null value, so Title must be set before serializing.
            XAttribute title = new XAttribute("Title", Title);
            XElement fieldtitle = new XElement("FieldTitle", FieldTitle);
            XElement fieldtypeAsString = new XElement("FieldTypeAsString", FieldTypeAsString);
            XElement fieldInternalname = new XElement("FieldInternalName", FieldInternalName);
            // A null FieldSmartObjectPropertyType gives an empty element, which Parse reads back
            // as an empty string, not null.
            XElement fieldSmartObjectpropertyType = new XElement("FieldSmartObjectPropertyType", FieldSmartObjectPropertyType);
            XAttribute beforeProperty = new XAttribute("BeforeProperty", BeforeProperty);
            XAttribute isReadOnly = new XAttribute("IsReadOnly", IsReadOnly);
            sharePointfield.Add(title);
            sharePointfield.Add(fieldtitle);
            sharePointfield.Add(fieldtypeAsString);
            sharePointfield.Add(fieldInternalname);
            sharePointfield.Add(fieldSmartObjectpropertyType);
            sharePointfield.Add(beforeProperty);
            sharePointfield.Add(isReadOnly);
            
            // SourceId is written only when set, which matches Parse leaving it null when the
            // element is absent.
            if(this.SourceId != null)
            {
                XElement sourceIdElement = new XElement("SourceId", this.SourceId);
                sharePointfield.Add(sourceIdElement);
            }
            

            return sharePointfield;
            
        }

        /// <summary>
        /// Returns a Xml string of itself
        /// </summary>
        /// <returns>string(xml)</returns>
        public string ToXml()
        {
            return ToXElement().ToString();
        }

        /// <summary>
        /// Member-wise copy; every member is a string or a bool, so changing the copy does not
        /// affect the original.
        /// </summary>
        public SharePointField Clone()
        {
            var _s = new SharePointField
            {
                Title = this.Title,
                FieldTitle = this.FieldTitle,
                FieldTypeAsString = this.FieldTypeAsString,
                FieldInternalName = this.FieldInternalName,
                SourceId = this.SourceId,
                FieldSmartObjectPropertyType = this.FieldSmartObjectPropertyType,
                IsReadOnly = this.IsReadOnly,
                BeforeProperty = this.BeforeProperty
            };
            return _s;
        }

        /// <summary>
        /// Returns null when Title is unset.
        /// </summary>
        public override string ToString()
        {
            return this.Title;
        }
        #endregion
    }
}
