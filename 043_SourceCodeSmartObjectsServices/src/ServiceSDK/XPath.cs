using System;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
{

    /// <summary>
    /// XPath class contains the definition of an xpath.
    /// </summary>
    [XmlRoot("xpath")]
    public class XPath : MarshalByRefObject, IXmlSerializable
    {
        #region data members

        private string _path;
        private string _data;

        #endregion

        #region constructors

        /// <summary>
        /// Initializes a new XPath class.
        /// </summary>
        public XPath()
            : this((string)null)
        {
        }

        /// <summary>
        /// Initializes a new XPath class.
        /// </summary>
        /// <param name="data"></param>
        public XPath(string data)
            : this(data, string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new XPath class.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="path"></param>
        public XPath(string data, string path)
        {
            this.Path = path;
            this.Data = data;
        }
        /// <summary>
        /// Copies both fields as is; nulls are kept and are not replaced by the default empty path.
        /// </summary>
        protected XPath(XPath progenitor)
            : this()
        {
            if (progenitor == null)
                throw new ArgumentNullException("progenitor");


            this._path = progenitor._path;
            this._data = progenitor._data;

        }

        #endregion

        #region properties

        /// <summary>
        /// Gets or sets the xpath data.
        /// </summary>
        public string Data
        {
            get
            {
                return this._data;
            }
            set
            {
                this._data = value;
            }
        }

        /// <summary>
        /// Gets or sets the xpath path.
        /// </summary>
        public string Path
        {
            get
            {
                return this._path;
            }
            set
            {
                this._path = value;
            }
        }

        #endregion

        #region overridden methods

        /// <summary>
        /// Serves as a hash function for a particular type, suitable for use in hashing algorithms and data structures like a hash table.
        /// </summary>
        /// <returns>A hash code for the current <see cref="Object"/>.</returns>
        public override int GetHashCode()
        {
            if (this.Data == null && this.Path == null)
            {
                return string.Empty.GetHashCode();
            }

            // Hashes Data when it is set and otherwise Path, so equal Data with different Paths
            // share a hash code.
            return (this.Data != null) ? this.Data.GetHashCode() : this.Path.GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified <see cref="Object"/> is equal to the current <see cref="Object"/>.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>true if the specified <see cref="Object"/> is equal to the current
        /// <see cref="Object"/>; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (obj is XPath)
            {
                XPath comparer = obj as XPath;

                // The comparison depends on which fields the argument has set: both set compares
                // both, Data only compares Data, and Path only compares Path.
                if (comparer.Data != null && comparer.Path != null && comparer.Path != string.Empty)
                {
                    return comparer.Data == this.Data && comparer.Path == this.Path;
                }

                if (comparer.Data == null)
                {
                    // A null Data on the argument with a Path set returns a Path comparison here.
                    if (comparer.Path != null && comparer.Path != string.Empty)
                        return comparer.Path == this.Path;
                }

                if (comparer.Data != null)
                {
                    if (comparer.Path == null || comparer.Path == string.Empty)
                        return comparer.Data == this.Data;
                }
                else
                    return this.Data == null && (this.Path == null || this.Path == string.Empty);
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Merge this XPath object with the given source.
        /// </summary>
        /// <param name="source">The source xpath object to merge.</param>
        public void Merge(XPath source)
        {
            if (source == null)
            {
                return;
            }

            // Null or empty source values never overwrite the current ones.
            if (!string.IsNullOrEmpty(source._path))
            {
                this._path = source._path;
            }

            if (!string.IsNullOrEmpty(source._data))
            {
                this._data = source._data;
            }
        }

        /// <summary>
        /// Virtual so derived xpath types can clone themselves; the parent argument is not used
        /// here.
        /// </summary>
        internal virtual XPath DeepClone(XPaths parent)
        {
            return new XPath(this);
        }

        #region IXmlSerializable interface methods

        public XmlSchema GetSchema()
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        public void ReadXml(XmlReader reader)
        {
            if (reader.IsStartElement(ServiceLookupResource.XPath))
            {
                // The path is read from the attribute before the element is entered, because
                // attributes are unavailable after ReadStartElement.
                this.Path = reader.GetAttribute(ServiceLookupResource.Path);

                if (reader.IsEmptyElement == false)
                {
                    reader.ReadStartElement(ServiceLookupResource.XPath);
                    // A child element is kept as its outer XML string, while plain text is read as
                    // a string.
                    this.Data = (!reader.IsStartElement()) ? reader.ReadString() : reader.ReadOuterXml();
                    reader.ReadEndElement();
                }
                else
                {
                    // An empty element sets Data to null and keeps the Path from the attribute.
                    this.Data = null;
                    reader.Skip();
                }
            }
            else
            {
                // When the reader is not on an xpath element, nothing is consumed and only Data is
                // cleared.
                this.Data = null;
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // The path attribute has to be written before any text, which is why it comes first.
            if (!String.IsNullOrEmpty(this.Path))
            {
                writer.WriteAttributeString(ServiceLookupResource.Path, this.Path);
            }

            if (this.Data != null)
            {
                // WriteString escapes markup, so Data that was read as outer XML comes back as
                // text and not as elements.
                writer.WriteString(this.Data.ToString());
            }

        }

        #endregion 
    }
}
