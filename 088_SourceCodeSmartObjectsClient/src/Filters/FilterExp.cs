using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.IO;
using System.Text;

namespace SourceCode.SmartObjects.Client.Filters
{
    /// <summary>
    /// Represents the filter expression for a method.
    /// </summary>
    [XmlRoot("filterexp")]
    public class FilterExp : Filter, IXmlSerializable
    {
        private Filter _filter;


        /// <overloads>
        /// Initializes a new instance of the <see cref="FilterExp"/> class.
        /// </overloads>
        /// <summary>
        /// Initializes a new instance of the <see cref="FilterExp"/> class.
        /// </summary>
        public FilterExp()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FilterExp"/> class.
        /// </summary>
        /// <param name="filter">The filter.</param>
        public FilterExp(Filter filter)
        {
            _filter = filter;
        }

        /// <summary>
        /// Gets and sets the filter expression.
        /// </summary>
        public Filter Filter
        {
            get { return _filter; }
            set
            {
                _filter = value;
            }

        }

        /// <summary>
        /// Returns an XmlSchema that describes the XML representation of the object that is produced by the WriteXml method and consumed by the ReadXml method.
        /// </summary>
        /// <returns></returns>
        public XmlSchema GetSchema()
        {
            // Any caller that asks for a schema gets an exception.
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Generates an object from its XML representation.
        /// </summary>
        /// <param name="reader">The <see cref="System.Xml.XmlReader"/> stream from which the object is deserialized.</param>
        public void ReadXml(XmlReader reader)
        {
            // Expects a filter wrapper element. An empty wrapper is skipped and leaves _filter
            // unchanged. If the current element is not the wrapper, nothing is read at all.
            if (reader.IsStartElement(FilterResource.Filter))
            {
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement(FilterResource.Filter);

                    // The concrete filter class is resolved from the child element's name, which
                    // is mapped to a class name within the filter namespace. Type.GetType is
                    // called with throwOnError and ignoreCase set to true, so an unknown element
                    // name throws TypeLoadException.
                    XmlSerializer serializer = new XmlSerializer(Type.GetType(string.Format("{0}.{1}", FilterResource.NameSpace, FilterHelper.ConvertClassTypeName(reader.Name)), true, true));

                    _filter = (Filter)serializer.Deserialize(reader);

                    reader.ReadEndElement();
                }
                else
                {
                    reader.Skip();
                }

            }
        }

        /// <summary>
        /// Converts an object into its XML representation.
        /// </summary>
        /// <param name="writer">The <see cref="System.Xml.XmlWriter"/> stream to which the object is serialized.</param>
        public void WriteXml(XmlWriter writer)
        {
            // A null filter writes nothing, not even an empty element.
            if (this.Filter != null)
            {
                XmlSerializer serializer = new XmlSerializer(this.Filter.GetType());
                serializer.Serialize(writer, this.Filter);
            }
        }

        /// <summary>
        /// Retrieve the filter as <see cref="System.Xml.XmlDocument"/>.
        /// </summary>
        /// <example>
        /// The following example creates a .NET filter and then retrieves the filtered property and filter value using the GetFilterXml method.
        /// <code>
        /// EqualTo equalTo1 = new EqualTo();
        /// equalTo1.FilterProperty = "OrderID";
        /// equalTo1.Value = "20005";
        /// equalTo1.ValueType = FilterValueType.Constant;
        /// if (_obj.Methods["Get_Order"].FilterExp == null)
        /// {
        ///     _obj.Methods["Get_Order"].FilterExp = new FilterExp(equalTo1);
        /// }
        /// else
        /// {
        ///     _obj.Methods["Get_Order"].FilterExp.Filter = equalTo1;
        /// }
        /// string prop = _obj.Methods["Get_Order"].FilterExp.GetFilterXml().SelectSingleNode(@”//equalto/filterproperty”).InnerXml;
        /// string value = _obj.Methods["Get_Order"].FilterExp.GetFilterXml().SelectSingleNode(@”//equalto/value/text()”).InnerText;
        /// </code>
        /// </example>
        /// <returns></returns>
        public XmlDocument GetFilterXml()
        {
            XmlDocument doc = new XmlDocument();
            if (this.Filter != null)
            {
                StringBuilder sb = new StringBuilder();
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.OmitXmlDeclaration = true;
                using (XmlWriter writer = XmlTextWriter.Create(sb, settings))
                {
                    XmlSerializer serializer = new XmlSerializer(this.Filter.GetType());
                    serializer.Serialize(writer, this.Filter);
                    // The serialized filter is wrapped in a filterexp root so that XPath such as
                    // //equalto finds it. When the filter is null, an empty XmlDocument with no
                    // root is returned.
                    sb.Insert(0, "<filterexp>");
                    sb.Append("</filterexp>");
                    doc.LoadXml(sb.ToString());
                }
            }
            return doc;
        }

        /// <summary>
        /// Releases all resources used by the <see cref="FilterExp"/> object.
        /// </summary>
        public override void Dispose()
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
