/*
 * Holds a file value for a smart property: a file name plus content marked as Base64. It converts
 * that value among four forms: definition XML (ToXml and LoadDefinition), runtime value XML rooted
 * at file (SerializeValue and GetRuntimeData), archive strings (SetRuntimeData) and the Value
 * string. The FileName, Content and Value setters call UpdateValue, which writes the freshly
 * serialized XML into the owning collection's result table, so field changes reach a bound result
 * row. In the archive an empty name or content travels as the marker "scnull", and it is turned
 * back into an empty string when runtime XML is read.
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
    /// Object defining SourceCode.SmartObjects.Client.SmartProperty for SourceCode.SmartObjects.Client.SmartPropertyTypes.File
    /// </summary>
    public class SmartFileProperty : SmartProperty
    {
        /// <summary>
        /// Written by SetRuntimeData in place of an empty file name or content; GetRuntimeData maps
        /// it back to an empty string.
        /// </summary>
        private const string SCNULL = "scnull";
        /// <summary>
        /// Both fields start empty rather than null, so Value returns the inherited _value until
        /// one of them is given text.
        /// </summary>
        private string _fileName = String.Empty;
        private string _content = String.Empty;

        /// <summary>
        /// Internal constructor; Clone uses it to get a blank target before LoadInstance fills it.
        /// </summary>
        internal SmartFileProperty() { }

        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            // The field is stored before UpdateValue runs, so the result table receives XML that
            // already holds the new name.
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
                if (string.IsNullOrEmpty(_fileName) && string.IsNullOrEmpty(_content))
                {
                    return _value;
                }
                return SerializeValue();
            }

            set
            {
                // Null or empty clears both fields and keeps the assigned value itself, so the
                // getter hands back exactly what was set.
                if (string.IsNullOrEmpty(value))
                {
                    _fileName = string.Empty;
                    _content = string.Empty;
                    _value = value;
                }
                else
                {
                    // Other input must be runtime XML; a parse error escapes as FormatException,
                    // and then UpdateValue is not reached.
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
            // Copies by round trip: SaveInstance writes this instance, a second ArchiveX wraps the
            // same buffer, and LoadInstance fills the new object from it.
            SmartFileProperty theClonedSmartPropertyType = new SmartFileProperty();
            ArchiveX ax = new ArchiveX();
            this.SaveInstance(ax);
            ArchiveX cloneAX = new ArchiveX(ax.Buffer);
            theClonedSmartPropertyType.LoadInstance(cloneAX);
            return theClonedSmartPropertyType;
        }

        /// <summary>
        /// Converts SourceCode.SmartObjects.Client.SmartFileProperty to an XML string.
        /// </summary>
        /// <returns></returns>
        public override string ToXml()
        {
            XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
            // With no XML declaration, the fragment can sit inside larger definition XML and still
            // be parsed back by LoadDefinition.
            settings.OmitXmlDeclaration = true;

           
            StringBuilder sb = new StringBuilder();
            XmlWriter xw = XmlWriter.Create(sb, settings);
            // Layout: root with name, type, unique and system attributes, then the metadata
            // element, then filename and filecontent; LoadDefinition selects these same names.
            xw.WriteStartElement("smartfileproperty");
            xw.WriteAttributeString("name", _name);
            xw.WriteAttributeString("type", _type.ToString());
			xw.WriteAttributeString("unique", _isUnique.ToString());
			xw.WriteAttributeString("system", IsSystem.ToString());
            // WriteRaw writes the metadata XML as an element, so LoadDefinition can select it and
            // read it back through OuterXml.
            xw.WriteRaw(_metaData.ToXml());

            xw.WriteStartElement("filename");
            xw.WriteString(_fileName);
            xw.WriteEndElement();
            xw.WriteStartElement("filecontent");
            xw.WriteString(_content);
            xw.WriteEndElement();

            xw.WriteEndElement();
            // Flush moves buffered output into the StringBuilder before it is read.
            xw.Flush();
            return sb.ToString();
        }
        /// <summary>
        /// Builds the runtime value XML; XmlTextWriter escapes characters such as '&amp;', and no
        /// declaration is written because WriteStartDocument is never called.
        /// </summary>
        internal string SerializeValue()
        {
            StringBuilder propertyOut = new StringBuilder();
            using (StringWriter propertyValue = new StringWriter(propertyOut))
            {
                using (XmlTextWriter innerXmlWriter = new XmlTextWriter(propertyValue))
                {
                    innerXmlWriter.WriteStartElement("file");
                    innerXmlWriter.WriteStartElement("name");
                    // A null field still gets its element, left empty, so both name and content
                    // exist for GetRuntimeData to select.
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
            // The root must be smartfileproperty; its attributes carry what ToXml wrote.
            XPathNavigator nav = doc.CreateNavigator().SelectSingleNode("smartfileproperty");
            _name = nav.GetAttribute("name", string.Empty);
            // Type names parse ignoring case; unique and system must parse as Boolean, which the
            // "True" or "False" written by bool.ToString does.
            _type = (PropertyType)Enum.Parse(typeof(PropertyType), nav.GetAttribute("type", string.Empty), true);
			_isUnique = Boolean.Parse(nav.GetAttribute("unique", string.Empty));
			_isSystem = Boolean.Parse(nav.GetAttribute("system", string.Empty));

            // A new MetaData object built from the metadata element's outer XML replaces the
            // current one.
            MetaData md = new MetaData();
            md.LoadDefinition(nav.SelectSingleNode("metadata").OuterXml);
            _metaData = md;

            // Value returns the unescaped text, so characters such as '&' come back as written.
            _fileName = nav.SelectSingleNode("filename").Value;
            _content = nav.SelectSingleNode("filecontent").Value;
        }
        /// <summary>
        /// Appends this property's runtime data to the archive sent when a method runs.
        /// </summary>
        protected internal override void SetRuntimeData(ArchiveX ax, SmartMethodBase methodToExec)
        {
            // The method's default-value step runs whether or not anything is appended below.
            SmartProperty.AddDefaultValue(methodToExec);

            // Nothing is appended when both fields are null or empty and ValueBehaviour is None.
            // Any other case appends six strings: class name, property name, type, name slot,
            // content slot and behaviour.
            if (!(string.IsNullOrEmpty(_fileName) && string.IsNullOrEmpty(_content) && ValueBehaviour == ValueBehaviour.None))
            {
                ax.AddString(this.GetType().ToString());
                ax.AddString(this._name);
                ax.AddString(this._type.ToString());

                // The name slot is always written: "" becomes "scnull", null becomes "", and any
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

                // Like the name, a null content becomes an empty string, keeping the content slot
                // always present.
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

                // Behaviour name in lower case, e.g. None is written as "none".
                ax.AddString(ValueBehaviour.ToString().ToLowerInvariant());
            }
        }
        /// <summary>
        /// Parses runtime value XML into the two fields; null or empty input clears both.
        /// </summary>
        protected internal override void GetRuntimeData(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    XPathDocument doc = XmlHelper.CreateXPathDocument(value);
                    XPathNavigator nav = doc.CreateNavigator();

                    // Accepted shapes are a file root, or a files root that has children. Any
                    // other well-formed XML clears both fields.
                    if ((nav.SelectSingleNode("files") != null && nav.SelectSingleNode("files").HasChildren) || nav.SelectSingleNode("file") != null)
                    {
                        String fileName = nav.SelectSingleNode("file/name") != null ? nav.SelectSingleNode("file/name").Value : nav.SelectSingleNode("files/file/name").Value;
                        String content = nav.SelectSingleNode("file/content") != null ? nav.SelectSingleNode("file/content").Value : nav.SelectSingleNode("files/file/content").Value;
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
                    else
                    {
                        _fileName = String.Empty;
                        _content = String.Empty;
                    }
                }
                catch (XmlException ex)
                {
                    // Malformed XML is rethrown as FormatException naming the property, with the
                    // parser error kept as the inner exception.
                    throw new FormatException(String.Format(Properties.Resources.ErrorSmartFilePropIncorrectFormat, Name), ex);
                }
            }
            else
            {
                _content = String.Empty;
                _fileName = String.Empty;
            }
        }

        /// <summary>
        /// Does nothing unless the property sits in a SmartPropertyCollection that has a result
        /// table and an Index of 0 or more.
        /// </summary>
        private void UpdateValue()
        {
            if (ContainedList != null && ContainedList is SmartPropertyCollection)
            {
                SmartPropertyCollection containingCollection = ContainedList as SmartPropertyCollection;
                if (containingCollection.ResultTable != null && containingCollection.Index > -1)
                {
                    // Sends SerializeValue rather than Value, so the row gets XML with empty
                    // elements even when both fields are empty.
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
            // base.DeepClone makes the copy; name and content then go through the public setters,
            // so UpdateValue runs against the clone's own container.
            SmartFileProperty cloned = (SmartFileProperty)base.DeepClone();

            cloned.FileName = this.FileName;
            cloned.Content = this.Content;

            return cloned;
        }
    }
}
