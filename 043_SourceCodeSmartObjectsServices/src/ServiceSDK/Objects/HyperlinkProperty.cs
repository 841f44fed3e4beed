/*
 * Stores a hyperlink as two strings, a link and its display text, and exposes them through Value
 * as an XML document. That document has a root element named by ServiceLookupResource.HyperLink,
 * holding a Link child and then a Display child. The getter serializes the two strings into that
 * shape, and the setter parses the same shape back into them. All public constructors funnel into
 * one that registers a string-typed SoType.HyperLink property with the base. DeepClone relies on
 * the copy constructor to attach the clone to a new parent.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

using SourceCode.Xml;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
{
    [XmlRoot("property")]
    public class HyperlinkProperty : Property
    {
        private string _link;
        private string _display;

        /// <summary>
        /// Root/child paths are evaluated against the parsed document in the Value setter to pick
        /// out each part.
        /// </summary>
        string LINKPATH = String.Format("{0}/{1}", ServiceLookupResource.HyperLink, ServiceLookupResource.Link);
        string DISPLAYPATH = String.Format("{0}/{1}", ServiceLookupResource.HyperLink, ServiceLookupResource.Display);
        
        /// <summary>
        /// Defaults give a null link and empty display text, so Value starts out null.
        /// </summary>
        public HyperlinkProperty() : this(String.Empty)
        { }

        public HyperlinkProperty(string name)
            : this(name, new MetaData())
        { }

        public HyperlinkProperty(string name, MetaData metadata)
            : this(name, metadata, null)
        { }

        public HyperlinkProperty(string name, MetaData metadata, string link)
            : this(name, metadata, link, String.Empty)
        { }

        /// <summary>
        /// The CLR type passed to the base is always string, because the hyperlink is carried as
        /// XML text.
        /// </summary>
        public HyperlinkProperty(string name, MetaData metadata, string link, string display)
            : base(name, typeof(string).FullName, SoType.HyperLink, metadata)
        {
            Link = link;
            Display = display;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="progenitor">The object</param>
        /// <param name="parent">The parent</param>
        protected HyperlinkProperty(HyperlinkProperty progenitor, Properties parent) : base(progenitor, parent)
        {
            if (progenitor == null)
                throw new ArgumentNullException("progenitor");

            // Reference copies are enough here because strings cannot be changed in place.
            _link = progenitor._link;
            _display = progenitor._display;
        }

        #region Properties

        /// <summary>
        /// Gets or sets the display
        /// </summary>
        public string Display
        {
            get { return _display; }
            set { _display = value; }
        }

        /// <summary>
        /// Gets or sets the link
        /// </summary>
        public string Link
        {
            get { return _link; }
            set { _link = value; }
        }

        /// <summary>
        /// Gets or sets the value
        /// </summary>
        public override object Value
        {
            get
            {
                // Only when both parts are null or empty is there no value. A link with no display
                // text still produces XML with an empty display element.
                if (string.IsNullOrEmpty(Link) && string.IsNullOrEmpty(Display))
                    return null;

                XmlDocument _doc = new XmlDocument();
                XmlElement _hyperlink = _doc.CreateElement(ServiceLookupResource.HyperLink);
                XmlElement _link = _doc.CreateElement(ServiceLookupResource.Link);
                // Assigning InnerText escapes characters such as '&' in a link, and parsing in the
                // setter restores them.
                _link.InnerText = Link;
                XmlElement _display = _doc.CreateElement(ServiceLookupResource.Display);
                _display.InnerText = Display;
                _hyperlink.AppendChild(_link);
                _hyperlink.AppendChild(_display);
                _doc.AppendChild(_hyperlink);
                return _doc.InnerXml;
            }
            set
            {
                // An empty or null assignment is ignored, so the previous link and display
                // survive.
                if (value != null && value.ToString() != string.Empty)
                {
                    XmlDocument doc = XmlExtensions.CreateXmlDocument(value.ToString(), false);
                    // Both the link and the display elements must be present. A missing node makes
                    // SelectSingleNode return null and the InnerText read throws.
                    Link = doc.SelectSingleNode(LINKPATH).InnerText;
                    Display = doc.SelectSingleNode(DISPLAYPATH).InnerText;
                    // Re-reading Value hands the base XML rebuilt from the parsed parts, not the
                    // caller's original string.
                    base.Value = Value;
                }
            }
        }

        #endregion

        /// <summary>
        /// Produces the copy used when the owning collection is cloned.
        /// </summary>
        internal override Property DeepClone(Properties parent)
        {
            return new HyperlinkProperty(this, parent);
        }
    }
}
