/*
 * Holds an optional root Expression plus an IsSimple flag and converts them to and from a "Filter"
 * XML element. FromXml(string) opens an XmlReader over the text, reads the first node and hands it
 * to the private overload, which skips whitespace and comments and builds a Filter only for an
 * element named Filter, returning null otherwise. ReadXml reads the isSimple attribute and passes
 * each child element to Expression.FromXml; ToXml wraps WriteXml, which emits the attribute and
 * the expression, in a Filter element.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;

namespace SourceCode.Forms.Runtime.Filters
{
    internal class Filter
    {
        const string IS_SIMPLE_ATTRIBUTE = "isSimple";

        #region Data Members

        bool _isSimple;
        Expression _expression;

        #endregion

        #region Constructors

        internal Filter() { }

        #endregion Constructors

        #region Properties
        public bool IsSimple
        {
            get => _isSimple;
            set => _isSimple = value;
        }

        public Expression Expression
        {
            get => _expression;
            internal set => _expression = value;
        }
        #endregion Properties

        #region Public methods
        public static Filter FromXml(string xml)
        {
            // Null and empty input both throw ArgumentOutOfRangeException.
            if (string.IsNullOrEmpty(xml))
                throw new ArgumentOutOfRangeException(nameof(xml));

            Filter filter = null;
            using (var reader = new StringReader(xml))
            using (XmlReader xmlReader = XmlHelper.CreateXmlReader(reader))
                if (xmlReader.Read())
                    filter = FromXml(xmlReader);
            return filter;
        }

        static Filter FromXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));
            while (reader.NodeType == XmlNodeType.Whitespace || reader.NodeType == XmlNodeType.Comment) reader.Skip();
            Filter filter = null;
            // Any other root name returns null without reading the element.
            switch (reader.Name)
            {
                case "Filter":
                    filter = new Filter();
                    filter.ReadXml(reader);
                    break;
                default:
                    break;
            }
            while (reader.NodeType == XmlNodeType.Whitespace || reader.NodeType == XmlNodeType.Comment) reader.Skip();
            return filter;
        }

        public string ToXml()
        {
            var xmlStringBuilder = new StringBuilder();
            // Disposing the writer before reading the builder flushes buffered output into it.
            using (XmlWriter writer = XmlHelper.CreateXmlWriter(xmlStringBuilder))
                ToXml(writer);
            return xmlStringBuilder.ToString();
        }

        // Converts the element into its XML representation.
        void ToXml(XmlWriter writer)
        {

            // Writes the start tag.
            writer.WriteStartElement("Filter");

            // Writes the element's attributes.
            WriteXml(writer);

            // Writes the end tag.
            writer.WriteEndElement();
        }
        #endregion Public methods

        internal void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));

            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    switch (reader.Name)
                    {
                        case IS_SIMPLE_ATTRIBUTE:
                            // An unparsable value leaves isSimple false; bool.TryParse ignores
                            // case, so the "True" written by WriteXml reads back as true.
                            bool.TryParse(reader.Value, out bool isSimple);
                            IsSimple = isSimple;
                            break;
                        default:
                            break;
                    }
                } while (reader.MoveToNextAttribute());
                // Returns from the attributes to the element so Name and IsEmptyElement below
                // describe the element itself.
                reader.MoveToElement();
            }

            var endElement = reader.Name;
            // A self-closing Filter has no children, so _expression keeps its previous value.
            if (reader.IsEmptyElement)
            {
                reader.ReadStartElement();
                return;
            }
            reader.ReadStartElement();
            // Expression.FromXml must advance past each child element or this loop never ends;
            // with several child elements the last one wins.
            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != endElement)
            {
                if (reader.NodeType == XmlNodeType.Element)
                    _expression = Expression.FromXml(reader);
                else
                    reader.Skip();
            }
            reader.ReadEndElement();
        }

        // Writes the element's attribute values and its expression.
        internal void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException(nameof(writer));
            // False is not written; reading back falls to the default false, so the round trip
            // still holds.
            if (_isSimple)
                writer.WriteAttributeString(IS_SIMPLE_ATTRIBUTE, _isSimple.ToString());

            if (_expression != null)
                _expression.ToXml(writer);
        }
    }
}
