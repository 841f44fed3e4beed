/*
 * Holds an image value for a smart property: a file name plus content marked as Base64. It
 * converts that value among definition XML (ToXml and LoadDefinition), runtime value XML rooted at
 * image (SerializeValue and GetRuntimeData), archive strings (SetRuntimeData) and the Value
 * string. The FileName, Content and Value setters call UpdateValue, which pushes the serialized
 * XML into the owning collection's result table when the property has one. Empty parts are sent
 * through the archive as "scnull" and restored to empty strings when runtime XML is read.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Web;
using System.IO;
using SourceCode.Serialization;
using SourceCode.SmartObjects.Client.BaseClasses;
using SourceCode.SmartObjects.Client.HelperClasses;
using SourceCode.SmartObjects.Client.Filters;
using SourceCode.SmartObjects.Client.Attributes;

namespace SourceCode.SmartObjects.Client
{
    /// <summary>
    /// Object defining SourceCode.SmartObjects.Client.SmartProperty for SourceCode.SmartObjects.Client.SmartPropertyTypes.Image
    /// </summary>
    public class SmartImageProperty : SmartProperty
    {
        /// <summary>
        /// Stands for an empty file name or content in the archive; GetRuntimeData maps it back to
        /// an empty string.
        /// </summary>
        private const string SCNULL = "scnull";
        /// <summary>
        /// Starting empty rather than null lets Value return the inherited _value until a part is
        /// set.
        /// </summary>
        private string _fileName = String.Empty;
        private string _content = String.Empty;

        internal SmartImageProperty() { }

        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            // The value is stored before UpdateValue, so the result table gets XML with the new
            // name.
            set { _fileName = value; UpdateValue(); }
        }

        /// <summary>
        /// Gets or sets the content of the file.
        /// </summary>
        [Content(ContentType.Base64String)]
        public string Content
        {
            get
            {
                return _content;
            }
            set
            {
                _content = value;
                UpdateValue();
            }
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public override string Value
        {
            get
            {
                // With both parts empty, the raw assigned value is returned. Otherwise the XML is
                // rebuilt on each read, e.g. name "p.png" and content "QUJD" give
                // <image><name>p.png</name><content>QUJD</content></image>.
                if (String.IsNullOrEmpty(_fileName) && String.IsNullOrEmpty(_content))
                {
                    return _value;
                }
                return SerializeValue();
            }

            set
            {
                // Null or empty clears both parts and keeps the assigned value for the getter.
                if (String.IsNullOrEmpty(value))
                {
                    _fileName = String.Empty;
                    _content = String.Empty;
                    _value = value;
                }
                else
                {
                    // Non-empty input must be image runtime XML; a parse error surfaces as
                    // FormatException before UpdateValue.
                    GetRuntimeData(value);
                }
                UpdateValue();
            }
        }

        /// <summary>
        /// Creates a non recursive deep clone.
        /// </summary>
        /// <remarks>
        /// This is the definition instance - will not clone inherited props.
        /// </remarks>
        /// <returns></returns>
        public override SmartProperty Clone()
        {
            // This instance is written to an archive whose buffer then seeds a second ArchiveX,
            // which is loaded into a new blank instance.
            ArchiveX ax = new ArchiveX();
            this.SaveInstance(ax);
            ArchiveX cloneAX = new ArchiveX(ax.Buffer);
            SmartImageProperty theClonedSmartPropertyType = new SmartImageProperty();
            theClonedSmartPropertyType.LoadInstance(cloneAX);
            return theClonedSmartPropertyType;
        }

        /// <summary>
        /// Converts SourceCode.SmartObjects.Client.SmartImageProperty to an XML string.
        /// </summary>
        /// <returns></returns>
        public override string ToXml()
        {
            XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
            // With no declaration, the definition fragment can be embedded elsewhere and parsed
            // back by LoadDefinition.
            settings.OmitXmlDeclaration = true;


            StringBuilder sb = new StringBuilder();
            XmlWriter xw = System.Xml.XmlWriter.Create(sb, settings);
            // Layout: root attributes, raw metadata, then filename and filecontent elements,
            // matching the names LoadDefinition selects.
            xw.WriteStartElement("smartimageproperty");
            xw.WriteAttributeString("name", _name);
            xw.WriteAttributeString("type", _type.ToString());
            xw.WriteAttributeString("unique", _isUnique.ToString());
            xw.WriteAttributeString("system", IsSystem.ToString());
            // Metadata XML is written raw and read back through OuterXml in LoadDefinition.
            xw.WriteRaw(_metaData.ToXml());

            xw.WriteStartElement("filename");
            xw.WriteString(_fileName);
            xw.WriteEndElement();
            xw.WriteStartElement("filecontent");
            xw.WriteString(_content);
            xw.WriteEndElement();

            xw.WriteEndElement();
            // Flush pushes the buffered output into the StringBuilder before ToString reads it.
            xw.Flush();
            return sb.ToString();
        }
        /// <summary>
        /// Builds &lt;image&gt; with name then content; text is escaped by XmlTextWriter, and no
        /// declaration is written.
        /// </summary>
        internal string SerializeValue()
        {
            StringBuilder propertyOut = new StringBuilder();
            using (StringWriter propertyValue = new StringWriter(propertyOut))
            {
                using (XmlTextWriter innerXmlWriter = new XmlTextWriter(propertyValue))
                {
                    innerXmlWriter.WriteStartElement("image");
                    innerXmlWriter.WriteStartElement("name");
                    // A null part still gets an empty element, so image/name and image/content
                    // both exist for GetRuntimeData.
                    if (_fileName != null)
                        innerXmlWriter.WriteValue(_fileName);
                    innerXmlWriter.WriteEndElement();
                    innerXmlWriter.WriteStartElement("content");
                    if (_content != null)
                        innerXmlWriter.WriteValue(_content);
                    innerXmlWriter.WriteEndElement();
                    innerXmlWriter.WriteEndElement();
                }
            }
            return propertyOut.ToString();
        }
        internal override void LoadDefinition(string xmlDefinition)
        {
            XPathDocument doc = new XPathDocument(new StringReader(xmlDefinition));
            // The root must be smartimageproperty; the attributes come back as written by ToXml.
            XPathNavigator nav = doc.CreateNavigator().SelectSingleNode("smartimageproperty");
            _name = nav.GetAttribute("name", string.Empty);
            // Type names parse ignoring case; unique and system must be valid Boolean text.
            _type = (PropertyType)Enum.Parse(typeof(PropertyType), nav.GetAttribute("type", string.Empty), true);
            _isUnique = Boolean.Parse(nav.GetAttribute("unique", string.Empty));
            _isSystem = Boolean.Parse(nav.GetAttribute("system", string.Empty));

            // The metadata element's outer XML builds a new MetaData that replaces the current
            // one.
            MetaData md = new MetaData();
            md.LoadDefinition(nav.SelectSingleNode("metadata").OuterXml);
            _metaData = md;

            // Value returns the unescaped element text.
            _fileName = nav.SelectSingleNode("filename").Value;
            _content = nav.SelectSingleNode("filecontent").Value;
        }
        /// <summary>
        /// Appends the image's runtime data to the method archive, or normalises both parts when
        /// nothing is sent.
        /// </summary>
        protected internal override void SetRuntimeData(ArchiveX ax, SmartMethodBase methodToExec)
        {
            // The method's default-value step runs before the decision below.
            SmartProperty.AddDefaultValue(methodToExec);

            // Skipped only when both parts are null or empty and ValueBehaviour is None; otherwise
            // six strings are appended: class name, property name, type, name slot, content slot
            // and behaviour.
            if (!(string.IsNullOrEmpty(_fileName) && String.IsNullOrEmpty(_content) && ValueBehaviour == ValueBehaviour.None))
            {
                ax.AddString(this.GetType().ToString());
                ax.AddString(this._name);
                ax.AddString(this._type.ToString());

                // The name slot is always filled: "" becomes "scnull", null becomes "", and any
                // other name goes in unchanged.
                if (_fileName == String.Empty)
                {
                    ax.AddString(SCNULL);
                }
                else if (_fileName != null)
                {
                    ax.AddString(_fileName);
                }
                else
                {
                    ax.AddString(string.Empty);
                }

                // Empty content maps to the marker, null to an empty string, so the content slot
                // is always written.
                if (_content == String.Empty)
                {
                    ax.AddString(SCNULL);
                }
                else if (_content != null)
                {
                    ax.AddString(_content);
                }
                else
                {
                    ax.AddString(string.Empty);
                }

                // Behaviour name in lower case, e.g. None gives "none".
                ax.AddString(ValueBehaviour.ToString().ToLowerInvariant());
            }
            else
            {
                // In the skipped case, null parts become empty strings.
                _fileName = string.Empty;
                _content = string.Empty;
            }

        }
        /// <summary>
        /// Parses runtime value XML into name and content; null or empty input clears both.
        /// </summary>
        protected internal override void GetRuntimeData(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    // The value is parsed as given, with no URL decoding.
                    XPathDocument doc = XmlHelper.CreateXPathDocument(value);
                    XPathNavigator nav = doc.CreateNavigator();

                    // Both image/name and image/content are read from an image root.
                    String fileName = nav.SelectSingleNode("image/name").Value;
                    String content = nav.SelectSingleNode("image/content").Value;
                    // Reverses the archive marker: "scnull" becomes an empty string.
                    if (fileName == SCNULL)
                    {
                        _fileName = String.Empty;
                    }
                    else
                    {
                        _fileName = fileName;
                    }
                    if (content == SCNULL)
                    {
                        _content = String.Empty;
                    }
                    else
                    {
                        _content = content;
                    }
                }
                catch (XmlException ex)
                {
                    // Malformed XML is rethrown as FormatException naming the property, with the
                    // parser error as inner exception.
                    throw new FormatException(String.Format(Properties.Resources.ErrorSmartImagePropIncorrectFormat, Name), ex);
                }
            }
            else
            {
                _content = String.Empty;
                _fileName = String.Empty;
            }
        }

        /// <summary>
        /// Writes the serialized XML into the result table row at the collection's Index; nothing
        /// happens without a SmartPropertyCollection, a result table and an Index of 0 or more.
        /// </summary>
        private void UpdateValue()
        {
            if (ContainedList != null && ContainedList is SmartPropertyCollection)
            {
                SmartPropertyCollection containingCollection = ContainedList as SmartPropertyCollection;
                if (containingCollection.ResultTable != null && containingCollection.Index > -1)
                {
                    containingCollection.ResultTable.SetPropertyValue(containingCollection.Index, this, this.SerializeValue());
                }
            }
        }

        /// <summary>
        /// Implement ICloneable.
        /// </summary>
        /// <returns></returns>
        public override Object DeepClone()
        {
            // base.DeepClone makes the copy; name and content are then set through the setters, so
            // UpdateValue runs on the clone.
            SmartImageProperty cloned = (SmartImageProperty)base.DeepClone();

            cloned.FileName = this.FileName;
            cloned.Content = this.Content;

            return cloned;
        }
    }
}
