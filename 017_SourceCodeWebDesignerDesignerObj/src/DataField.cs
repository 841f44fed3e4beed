/*
 * Represents one data field as a set of named string properties kept in the base object, and
 * converts it between XML forms. A field can be built empty or read from a DataField element.
 * GetXml writes the same attribute and child names that the element constructor reads, so a field
 * written by GetXml can be read back. GetXmlForContextBrowser emits a different Field element
 * shape.
 */
using System.Xml.Linq;
using System.Text;
using System.Security;

namespace SourceCode.WebDesigner.Designer.ObjectModel
{
    public class DataField : MVCBaseObject
    {
        /// <summary>
        /// Seeds every property with an empty string so the getters have a value before anything is
        /// assigned.
        /// </summary>
        public DataField()
            : base()
        {
            SetProperty("Name", string.Empty);
            SetProperty("Description", string.Empty);
            SetProperty("Type", string.Empty);
            SetProperty("DisplayType", string.Empty);
            SetProperty("DefaultValue", string.Empty);
            SetProperty("UIType", string.Empty);
        }

        /// <summary>
        /// Runs the default constructor first, then overwrites from the element. The name and type
        /// attributes must be present, while the description, value, displaytype and uitype parts
        /// fall back when missing.
        /// </summary>
        public DataField(XElement element)
            : this()
        {
            Name = element.Attribute("name").Value;
            Description = element.Element("Description") != null ? element.Element("Description").Value : string.Empty;
            Type = element.Attribute("type").Value;
            DisplayType = element.Attribute("displaytype") != null ? element.Attribute("displaytype").Value : string.Empty;
            DefaultValue = element.Element("Value") != null ? element.Element("Value").Value : string.Empty;
            // Reads DisplayType, so it must stay after the displaytype assignment; an element with
            // displaytype="grid" and no uitype gets UIType "grid".
            UIType = (element.Attribute("uitype") != null )? element.Attribute("uitype").Value : DisplayType;
        }

        #region Public properties
        public string Name
        {
            set
            {
                // Trims surrounding spaces, so "  Qty " is stored as "Qty"; a null value cannot be
                // trimmed and throws.
                SetProperty("Name", value.Trim());
            }
            get
            {
                return GetPropertyAsString("Name");
            }
        }

        public string Description
        {
            set
            {
                SetProperty("Description", value);
            }
            get
            {
                return GetPropertyAsString("Description");
            }
        }

        public string Type
        {
            set
            {
                SetProperty("Type", value);
            }
            get
            {
                return GetPropertyAsString("Type");
            }
        }

        public string DisplayType
        {
            set
            {
                SetProperty("DisplayType", value);
            }
            get
            {
                return GetPropertyAsString("DisplayType");
            }
        }

        public string DefaultValue
        {
            set
            {
                SetProperty("DefaultValue", value);
            }
            get
            {
                return GetPropertyAsString("DefaultValue");
            }
        }


        public string UIType
        {
            set
            {
                SetProperty("UIType", value);
            }
            get
            {
                return GetPropertyAsString("UIType");
            }
        }
        #endregion

        #region Helper function
        /// <summary>
        /// Gets the xml.
        /// </summary>
        /// <returns></returns>
        public string GetXml()
        {
            StringBuilder strBuilder = new StringBuilder();
            // The audit, hidden and other fixed attributes are always written with the same
            // literal values; only name, displaytype, uitype and type come from the field.
            strBuilder.Append("<DataField name=\"" + Name + "\" text=\"\" audit=\"true\" metadata=\"\" hidden=\"false\" ondemand=\"false\" displaytype=\"" + DisplayType + "\" uitype=\"" + UIType + "\" type=\"" + Type + "\">");
            // Description and DefaultValue go inside CDATA sections, so markup characters in them
            // stay literal text.
            strBuilder.Append("<Description><![CDATA[" + Description + "]]></Description>");
            strBuilder.Append("<Value><![CDATA[" + DefaultValue + "]]></Value>");
            strBuilder.Append("</DataField>");

            return strBuilder.ToString();
        }

        /// <summary>
        /// Gets the XML for context browser.
        /// </summary>
        /// <returns></returns>
        public string GetXmlForContextBrowser()
        {
            // Name fills both the Name and Title elements, and ExtraData is always empty.
            StringBuilder strBuilder = new StringBuilder();
            // Type and DisplayType are written without CDATA or escaping, unlike Name; DefaultValue
            // is escaped.
            strBuilder.Append("<Field drag=\"true\"><Name><![CDATA[" + Name + "]]></Name><Title><![CDATA[" + Name + "]]></Title><Type>" + Type + "</Type><ExtraData/><DesignTime>" + SecurityElement.Escape(DefaultValue) + "</DesignTime><DisplayType>" + DisplayType + "</DisplayType></Field>");

            return strBuilder.ToString();
        }
        #endregion
    }
}
