/*
 * Holds a hyperlink value for a smart property: a link plus display text. It converts that value
 * among definition XML (ToXml and LoadDefinition), runtime value XML rooted at hyperlink
 * (SerializeValue and GetRuntimeData), archive strings (SetRuntimeData) and the Value string. The
 * Link, Display and Value setters call UpdateValue, which copies the serialized XML into the
 * owning collection's result table when there is one. Runtime input is URL-decoded before parsing,
 * and empty parts travel through the archive as the marker "scnull".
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
    /// Object defining SourceCode.SmartObjects.Client.SmartProperty for SourceCode.SmartObjects.Client.SmartPropertyTypes.Hyperlink
    /// </summary>
    public class SmartHyperlinkProperty : SmartProperty
    {
        /// <summary>
        /// Written for an empty link or display in the archive; GetRuntimeData turns it back into
        /// an empty string.
        /// </summary>
        private const string SCNULL = "scnull";
        /// <summary>
        /// Both parts start empty, so Value returns the inherited _value until Link or Display is
        /// given text.
        /// </summary>
        private string _link = String.Empty;
        private string _display = String.Empty;

        internal SmartHyperlinkProperty() { }


        /// <summary>
        /// Gets or sets the a string representation of an smart driven website URI
        /// </summary>
        /// <example>ie : https://servername:443</example>
        public string Link
        {
            get { return _link; }
            // The field is stored before UpdateValue runs, so the result table row sees the new
            // link.
            set { _link = value; UpdateValue(); }
        }

        /// <summary>
        /// Gets or sets the display value.
        /// </summary>
        public string Display
        {
            get { return _display; }
            set { _display = value; UpdateValue(); }
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public override string Value
        {
            get
            {
                if (String.IsNullOrEmpty(_display) && String.IsNullOrEmpty(_link))
                {
                    return _value;
                }
                return SerializeValue();
            }

            set
            {
                // Null or empty clears both parts and keeps the assigned value itself for the
                // getter.
                if (String.IsNullOrEmpty(value))
                {
                    _display = String.Empty;
                    _link = String.Empty;
                    _value = value;
                }
                else
                {
                    // Other input is parsed as URL-encoded runtime XML; a parse error escapes as
                    // FormatException and skips UpdateValue.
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
            // Copies through an archive: save this instance, wrap the same buffer in a new
            // ArchiveX, then load it into a blank instance.
            SmartHyperlinkProperty theClonedSmartPropertyType = new SmartHyperlinkProperty();
            ArchiveX ax = new ArchiveX();
            this.SaveInstance(ax);
            ArchiveX cloneAX = new ArchiveX(ax.Buffer);
            theClonedSmartPropertyType.LoadInstance(cloneAX);
            return theClonedSmartPropertyType;
        }

        /// <summary>
        /// Converts SourceCode.SmartObjects.Client.SmartHyperlinkProperty to an XML string.
        /// </summary>
        /// <returns></returns>
        public override string ToXml()
        {
            XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
            // With no declaration, the output is a fragment that LoadDefinition can read back
            // directly.
            settings.OmitXmlDeclaration = true;


            StringBuilder sb = new StringBuilder();
            XmlWriter xw = System.Xml.XmlWriter.Create(sb, settings);
            // Attributes and raw metadata come first, then display and link; LoadDefinition
            // selects the elements by name.
            xw.WriteStartElement("smarthyperlinkproperty");
            xw.WriteAttributeString("name", _name);
            xw.WriteAttributeString("type", _type.ToString());
            xw.WriteAttributeString("unique", _isUnique.ToString());
            xw.WriteAttributeString("system", _isSystem.ToString());
            // Metadata XML is written raw and read back through OuterXml.
            xw.WriteRaw(_metaData.ToXml());

            xw.WriteStartElement("display");
            xw.WriteString(_display);
            xw.WriteEndElement();
            xw.WriteStartElement("link");
            xw.WriteString(_link);
            xw.WriteEndElement();

            xw.WriteEndElement();
            xw.Flush();
            // The writer is flushed just above, so the StringBuilder holds the complete element.
            return sb.ToString();
        }
        /// <summary>
        /// Builds &lt;hyperlink&gt; with link first and display second; a null part leaves its
        /// element empty, so both paths exist for GetRuntimeData.
        /// </summary>
        internal string SerializeValue()
        {
            StringBuilder propertyOut = new StringBuilder();
            using (StringWriter propertyValue = new StringWriter(propertyOut))
            {
                using (XmlTextWriter innerXmlWriter = new XmlTextWriter(propertyValue))
                {
                    innerXmlWriter.WriteStartElement("hyperlink");
                    innerXmlWriter.WriteStartElement("link");
                    if (_link != null)
                        innerXmlWriter.WriteValue(_link);
                    innerXmlWriter.WriteEndElement();
                    innerXmlWriter.WriteStartElement("display");
                    if (_display != null)
                        innerXmlWriter.WriteValue(_display);
                    innerXmlWriter.WriteEndElement();
                    innerXmlWriter.WriteEndElement();
                }
            }
            return propertyOut.ToString();
        }
        internal override void LoadDefinition(string xmlDefinition)
        {
            XPathDocument doc = new XPathDocument(new StringReader(xmlDefinition));
            // The root must be smarthyperlinkproperty. Type must name a PropertyType in any case,
            // and unique and system must parse as Boolean.
            XPathNavigator nav = doc.CreateNavigator().SelectSingleNode("smarthyperlinkproperty");
            _name = nav.GetAttribute("name", string.Empty);
            _type = (PropertyType)Enum.Parse(typeof(PropertyType), nav.GetAttribute("type", string.Empty), true);
            _isUnique = Boolean.Parse(nav.GetAttribute("unique", string.Empty));
            _isSystem = Boolean.Parse(nav.GetAttribute("system", string.Empty));

            // A new MetaData built from the metadata element's outer XML replaces the current one.
            MetaData md = new MetaData();
            md.LoadDefinition(nav.SelectSingleNode("metadata").OuterXml);
            _metaData = md;

            // Value yields each element's unescaped text.
            _link = nav.SelectSingleNode("link").Value;
            _display = nav.SelectSingleNode("display").Value;
        }
        /// <summary>
        /// Appends this hyperlink's runtime data to the method archive, or normalises both parts to
        /// empty when there is nothing to send.
        /// </summary>
        protected internal override void SetRuntimeData(ArchiveX ax, SmartMethodBase methodToExec)
        {
            // The method's default-value step runs before the decision below.
            SmartProperty.AddDefaultValue(methodToExec);

            // The write is skipped only when both parts are null or empty and ValueBehaviour is
            // None. Otherwise six strings go in: class name, property name, type, link slot,
            // display slot and lower-case behaviour.
            if (!(String.IsNullOrEmpty(_display) && String.IsNullOrEmpty(_link) && ValueBehaviour == ValueBehaviour.None))
            {
                ax.AddString(this.GetType().ToString());
                ax.AddString(this._name);
                ax.AddString(this._type.ToString());

                // Null and empty both become "scnull", so the link slot is always filled and a
                // null link never reaches the next branch.
                if (String.IsNullOrEmpty(_link))
                {
                    ax.AddString(SCNULL);
                }
                else if (_link != null)
                {
                    ax.AddString(_link);
                }

                if (String.IsNullOrEmpty(_display))
                {
                    ax.AddString(SCNULL);
                }
                else if (_display != null)
                {
                    ax.AddString(_display);
                }

                ax.AddString(base.ValueBehaviour.ToString().ToLowerInvariant());
            }
            else
            {
                // In the skipped case, a null link or display is turned into an empty string.
                _link = String.Empty;
                _display = String.Empty;
            }

        }

        /// <summary>
        /// Parses runtime value XML into link and display; null or empty input clears both.
        /// </summary>
        protected internal override void GetRuntimeData(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    // The value is URL-decoded first, e.g. "%3Chyperlink%3E" becomes
                    // "<hyperlink>"; UrlDecode also turns '+' into a space.
                    XPathDocument doc = XmlHelper.CreateXPathDocument(HttpUtility.UrlDecode(value));
                    XPathNavigator nav = doc.CreateNavigator();

                    // Reads link and display under a hyperlink root.
                    String link = nav.SelectSingleNode("hyperlink/link").Value;
                    String display = nav.SelectSingleNode("hyperlink/display").Value;
                    // Reverses the archive marker: "scnull" becomes an empty string.
                    if (link == SCNULL)
                    {
                        _link = String.Empty;
                    }
                    else
                    {
                        _link = link;
                    }

                    if (display == SCNULL)
                    {
                        _display = String.Empty;
                    }
                    else
                    {
                        _display = display;
                    }
                }
                catch (XmlException ex)
                {
                    // Malformed XML becomes a FormatException naming the property, with the parser
                    // error kept inside.
                    throw new FormatException(String.Format(Properties.Resources.ErrorSmartHyperPropIncorrectFormat, _name), ex);
                }
            }
            else
            {
                _display = String.Empty;
                _link = String.Empty;
            }
        }

        /// <summary>
        /// Copies the serialized XML into the result table row at the collection's Index. It is
        /// skipped when the property is outside a SmartPropertyCollection, when there is no result
        /// table, or when Index is below 0.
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
            // base.DeepClone makes the copy; Link and Display then go through their setters, so
            // UpdateValue also runs on the clone.
            SmartHyperlinkProperty cloned = (SmartHyperlinkProperty)base.DeepClone();

            cloned.Link = this.Link;
            cloned.Display = this.Display;

            return cloned;
        }
    }
}
