/*
 * Stores an image as a file name and content string pair and exposes them through Value as an XML
 * document. That document has a root element named by ServiceLookupResource.Image, with a Name
 * child followed by a Content child. It has the same shape as the file property but a different
 * root element, so the two formats are not interchangeable. The getter builds the XML from the
 * fields, and the setter parses it back and normalizes the value stored in the base. Constructors
 * chain to one that declares a string-typed SoType.Image property.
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
    public class ImageProperty : Property
    {
        private string _filename;
        private string _content;

        /// <summary>
        /// These paths require the image root element, so XML built for a file property will not
        /// match them.
        /// </summary>
        string FILENAMEXPATH = String.Format("{0}/{1}", ServiceLookupResource.Image, ServiceLookupResource.Name);
        string CONTENTXPATH = String.Format("{0}/{1}", ServiceLookupResource.Image, ServiceLookupResource.Content);

        /// <summary>
        /// Ends with a null file name and empty content, which makes Value null until data is set.
        /// </summary>
        public ImageProperty() : this(String.Empty)
        { }

        public ImageProperty(string name)
            : this(name, new MetaData())
        { }

        public ImageProperty(string name, MetaData metadata)
            : this(name, metadata, null)
        { }

        public ImageProperty(string name, MetaData metadata, string filename)
            : this(name, metadata, filename, String.Empty)
        { }

        /// <summary>
        /// The CLR type given to the base is always string, because image data is carried as text
        /// inside the XML.
        /// </summary>
        public ImageProperty(string name, MetaData metadata, string filename, string content)
            : base(name, typeof(string).FullName, SoType.Image, metadata)
        {
            FileName = filename;
            Content = content;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="progenitor">The object</param>
        /// <param name="parent">The parent</param>
        protected ImageProperty(ImageProperty progenitor, Properties parent) : base(progenitor, parent)
        {
            if (progenitor == null)
                throw new ArgumentNullException("progenitor");

            // Immutable strings make these reference copies sufficient for an independent clone.
            _filename = progenitor._filename;
            _content = progenitor._content;
        }

        #region Properties

        /// <summary>
        /// Gets or sets the content
        /// </summary>
        public string Content
        {
            get { return _content; }
            set { _content = value; }
        }

        /// <summary>
        /// Gets or sets the filename
        /// </summary>
        public string FileName
        {
            get { return _filename; }
            set { _filename = value; }
        }

        /// <summary>
        /// Gets or sets the value
        /// </summary>
        public override object Value
        {
            get
            {
                // Null is returned only if both the name and the content are null or empty. Either
                // part alone still produces a full two-element document.
                if (string.IsNullOrEmpty(FileName) && string.IsNullOrEmpty(Content))
                    return null;

                XmlDocument _doc = new XmlDocument();
                XmlElement _file = _doc.CreateElement(ServiceLookupResource.Image);
                XmlElement _name = _doc.CreateElement(ServiceLookupResource.Name);
                // InnerText escaping keeps special characters in the name intact through the
                // getter and setter round trip.
                _name.InnerText = FileName;
                XmlElement _content = _doc.CreateElement(ServiceLookupResource.Content);
                _content.InnerText = Content;
                _file.AppendChild(_name);
                _file.AppendChild(_content);
                _doc.AppendChild(_file);
                return _doc.InnerXml;
            }
            set
            {
                // A null or empty assignment changes nothing, so existing image data is kept.
                if (value != null && value.ToString() != string.Empty)
                {
                    XmlDocument doc = XmlExtensions.CreateXmlDocument(value.ToString(), false);
                    // The input must contain both child elements under the image root, or the null
                    // node returned by SelectSingleNode causes an exception on InnerText.
                    FileName = doc.SelectSingleNode(FILENAMEXPATH).InnerText;
                    Content = doc.SelectSingleNode(CONTENTXPATH).InnerText;
                    // Stores the getter's rebuilt XML in the base, so the kept value reflects
                    // exactly the parsed name and content.
                    base.Value = Value;
                }
            }
        }

        #endregion

        /// <summary>
        /// Overrides the cloning hook so the copy carries the same name and content under the new
        /// parent.
        /// </summary>
        internal override Property DeepClone(Properties parent)
        {
            return new ImageProperty(this, parent);
        }
    }
}
