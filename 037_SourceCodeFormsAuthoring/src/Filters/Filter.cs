using System;
using System.IO;
using System.Text;
using System.Xml;


namespace SourceCode.Forms.Authoring.Filters
{
    /// <summary>
    /// Provides definition of filter to be applied to a view.
    /// </summary>
    /// <remarks>Filter may contain any expression.</remarks>
    public class Filter : BaseObject
    {
        #region Fields

        /// <summary>
        /// Attribute name shared by ReadXml and WriteXml. Renaming it breaks loading of filters
        /// saved earlier.
        /// </summary>
        const string IS_SIMPLE_ATTRIBUTE = "isSimple";

        bool _isSimple = false;

        Expression _expression;

        #endregion Fields

        #region Construction

        /// <summary>
        /// Internal, so filters come only from FromXml or from code in this assembly.
        /// </summary>
        internal Filter()
        {
        }

        #endregion Construction

        #region Properties

        /// <summary>
        /// Gets or sets value indicating whether the filter is simple (shown in the UI) or a complex one (shown as the filter expression).
        /// </summary>
        /// <value><c>true</c> if the filter is simple; otherwise, <c>false</c>.</value>
        public bool IsSimple
        {
            get { return _isSimple; }
            set { OnNotifyPropertyChanged("IsSimple", ref _isSimple, value); }
        }

        /// <summary>
        /// Gets the expression.
        /// </summary>
        /// <value>The expression.</value>
        public Expression Expression
        {
            get { return _expression; }
            // The setter is internal, so only deserialization and cloning replace the tree.
            internal set { _expression = value; }
        }

        #endregion Properties

        #region BaseObject Members

        /// <summary>
        /// Releases all resources used.
        /// </summary>
        /// <param name="disposing">Indicates are there any managed resources to dispose.</param>
        /// <remarks>Not all managed and unmanaged resources are disposed in this method.</remarks>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Gets the logical children of this object.
        /// </summary>
        /// <value>The logical children of this object.</value>
        /// <remarks>This property returns the list that reflects the logical tree.</remarks>
        protected override System.Collections.IEnumerable ContainedList
        {
            // The expression is not reported as a logical child here.
            get { return null; }
        }

        #endregion BaseObject Members

        #region Methods

        /// <summary>
        /// Creates a new <see cref="Filter"/> from its XML representation.
        /// </summary>
        /// <param name="xml">The XML to load <see cref="Expression"/> from.</param>
        /// <returns><see cref="Filter"/> represented by the XML.</returns>
        /// <remarks>The Filter's XML may be archtained from Filter.ToXml() method.</remarks>
        /// <exception cref="FilterException">The XML does not contain valid filter representation.</exception>
        public static Filter FromXml(string xml)
        {
            // Stays null when the string has no nodes or its root is not a Filter element.
            Filter filter = null;

            using (StringReader stringReader = new StringReader(xml))
            using (XmlReader xmlReader = XmlHelper.CreateXmlReader(stringReader))
            {
                // Read positions the reader on the first node. An empty document returns null.
                if (xmlReader.Read())
                    filter = FromXml(xmlReader);
            }

            return filter;
        }

        /// <summary>
        /// Expects the reader positioned on or before the root. Any root name other than Filter
        /// yields null without an exception.
        /// </summary>
        static Filter FromXml(XmlReader reader)
        {
            if (null == reader)
                throw new ArgumentNullException("reader");

            //read first non whitespace non comment node
            while (XmlNodeType.Whitespace == reader.NodeType ||
                    XmlNodeType.Comment == reader.NodeType)
                reader.Skip();

            Filter filter = null;

            switch (reader.Name)
            {
                case "Filter":
                    filter = new Filter();
                    filter.ReadXml(reader);
                    break;
            }

            // Trailing whitespace and comments are skipped so the reader ends on meaningful
            // content.
            while (XmlNodeType.Whitespace == reader.NodeType ||
                    XmlNodeType.Comment == reader.NodeType)
                reader.Skip();

            return filter;
        }

        /// <summary>
        /// Returns the XML representation of this <see cref="Filter"/>.
        /// </summary>
        public string ToXml()
        {
            StringBuilder sb = new StringBuilder();

            using (XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(sb))
            {
                ToXml(xmlWriter);
            }

            return sb.ToString();
        }

        private void ToXml(XmlWriter writer)
        {
            writer.WriteStartElement("Filter");

            // Attributes are written before the expression child, as XML requires attributes to
            // precede content.
            WriteXml(writer);

            writer.WriteEndElement();
        }

        internal void ReadXml(XmlReader reader)
        {
            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    switch (reader.Name)
                    {
                        case IS_SIMPLE_ATTRIBUTE:
                            bool isSimple;
                            // A value that fails to parse leaves isSimple false, so a malformed
                            // attribute reads as a complex filter.
                            bool.TryParse(reader.Value, out isSimple);
                            // Assigned through the property so change notification fires during
                            // loading.
                            IsSimple = isSimple;
                            break;

                        default:
                            // Unknown attributes go to the base, which handles shared attributes
                            // such as the id.
                            base.ReadXmlAttribute(reader);
                            break;
                    }
                }
                while (reader.MoveToNextAttribute());
                // Returns to the element so the emptiness test and ReadStartElement apply to
                // Filter and not to the last attribute.
                reader.MoveToElement();
            }

            // The name is kept before ReadStartElement moves off the element. The loop uses it to
            // find the matching end tag.
            string name = reader.Name;
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
                return;

            // Each child element replaces the expression, so with several child elements only the
            // last one is kept.
            while (XmlNodeType.EndElement != reader.NodeType || reader.Name != name)
            {
                if (XmlNodeType.Element == reader.NodeType)
                {
                    _expression = Expression.FromXml(reader);
                }
                else
                {
                    reader.Skip();
                }
            }
            reader.ReadEndElement();//Filter
        }

        internal void WriteXml(XmlWriter writer)
        {
            // False is the default and is omitted, so it reads back as false.
            if (_isSimple)
                writer.WriteAttributeString(IS_SIMPLE_ATTRIBUTE, _isSimple.ToString());

            base.WriteXmlAttributes(writer);

            if (null != _expression)
                _expression.ToXml(writer);
        }

        internal override void UpdateClonedGuids()
        {
            if (null != _expression)
                _expression.UpdateClonedGuids();
        }

        /// <summary>
        /// Creates a copy of the current <see cref="Filter"/>.
        /// </summary>
        /// <typeparam name="T"><see cref="Filter"/> or a descedant type</typeparam>
        /// <returns>A copy of the current <see cref="Filter"/>.</returns>
        public override T Clone<T>()
        {
            Filter filter = base.Clone<Filter>();

            filter._isSimple = this.IsSimple;
            // The expression is deep-cloned so the copy and the original do not share nodes.
            filter._expression = (null != this._expression) ? this._expression.Clone<Expression>() : null;

            return filter as T;
        }

        #endregion Methods
    }
}
