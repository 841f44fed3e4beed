/*
 * Models a named expression with display texts, wrapping an Expression from the filters namespace.
 * It moves the expression between a binary archive and an XML Expression element, and the
 * collection class reads and writes groups of them, including to and from a standalone XML string.
 * Translation hands a string-mapping function to the wrapped Expression, choosing the template
 * function when the wrapped value came from a template.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Xml;
using SourceCode.Serialization;
using SourceCode.Forms.Runtime.Filters;
using System.IO;

namespace SourceCode.Forms.Runtime
{
    internal sealed class ControlExpression
    {
        internal const String COLLECTION_NODE_NAME = "Expressions";
        internal const String ITEM_NODE_NAME = "Expression";

        /// <summary>
        /// Identity. It stays Guid.Empty unless an ID attribute is read.
        /// </summary>
        private Guid _guid = Guid.Empty;
        /// <summary>
        /// Set by ReadXml from any element it does not otherwise recognise. Translate requires it
        /// to be set.
        /// </summary>
        private Expression _expression;
        private String _name;
        private String _displayName;
        private String _displayValue;

        #region Constructors

		/// <summary>
		/// Construct an instance of the ControlExpression class
		/// </summary>
        internal ControlExpression() 
        {
        }

        #endregion

        /// <summary>
        /// Unlike Control.Save there is no presence flag. The expression is appended only when it
        /// is set, so the record's length depends on it.
        /// </summary>
        internal void Save(ArchiveX ax)
		{
			ax.AddGuid(_guid);
			ax.AddString(_name);
			ax.AddString(_displayName);
			ax.AddString(_displayValue);

			if (_expression != null)
				_expression.Save(ax);
		}

        internal void ReadXml(XmlReader reader) 
        {
            if (reader == null)
                throw new ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", "reader"));

            // Only the ID attribute is read; other attributes are ignored.
            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();

                do
                {
                    var name = reader.Name;
                    if (name == "ID")
                        this._guid = new Guid(reader.Value);
                }
                while (reader.MoveToNextAttribute());

                reader.MoveToElement();
            }

            // Process child nodes

            var parent = reader.Name;

            // Captured before ReadStartElement moves past the start tag. A self-closing element is
            // then fully consumed, and the method returns with only the ID set.
            var isEmpty = reader.IsEmptyElement;

            reader.ReadStartElement();

            if (isEmpty)
                return;
            
            // Runs to this element's own end tag. Each case consumes a whole node, so the loop
            // always advances.
            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != parent)
            {
                switch (reader.Name)
                {
                    case "Name":
                        this._name = reader.ReadElementString("Name");
                        break;
                    case "Display"://backwards compatibility
                        reader.Skip(); break;
                    case "DisplayName":
                        this._displayName = reader.ReadElementString("DisplayName");
                        break;
                    case "DisplayValue":
                        this._displayValue = reader.ReadElementString("DisplayValue");
                        break;
                    // Any other element is taken as the wrapped expression and parsed by
                    // Expression.FromXml; if several appear, the last one wins. Non-element nodes
                    // such as whitespace are skipped.
                    default:
                        if (reader.NodeType == XmlNodeType.Element)
                            this._expression = Expression.FromXml(reader);
						else
							reader.Skip();
                        break;
                }
            }

            // Consumes the closing Expression tag, leaving the reader on the next sibling for the
            // collection's loop.
            reader.ReadEndElement();
        }

		/// <summary>
		/// Write the current ControlExpression structure in its XML representation. The
		/// writer is presumed to capture a node parent.
		/// </summary>
		///
		/// <param name="writer">Settings for writing XML</param>
		///
		/// <exceptions>
		/// ArgumentNullException: The XmlWriter was null when passed into this
		/// method.
		/// </exceptions>
        internal void WriteXml(XmlWriter writer)
		// --------------------------------------------------------------------
        {
            if (writer == null)
                throw new ArgumentNullException("writer", SR.GetString("ErrorArgumentNull", "writer"));
            
			// Attributes come before elements, as XmlWriter requires, and the wrapped expression
			// is written last. This is the same order ReadXml accepts, although it takes children
			// in any order.
			writer.WriteAttributeString("ID", this._guid.ToString());

			if (!String.IsNullOrEmpty(this._name))
                writer.WriteElementString("Name", this._name);

            if (!String.IsNullOrEmpty(this._displayName))
                writer.WriteElementString("DisplayName", this._displayName);

            // Empty display values are omitted just like null ones, so they read back as null.
            if (!String.IsNullOrEmpty(this._displayValue))
                writer.WriteElementString("DisplayValue", this._displayValue);

            if (this._expression != null)
                this._expression.ToXml(writer);
        }

        internal void Translate(Func<string, string> translationMethod)
        {
            _expression.Translate(translationMethod);
        }

        /// <summary>
        /// An expression built from a template is translated by its template, any other by its text.
        /// </summary>
        internal void Translate(Func<string, string> translationMethod, Func<string, string> templateTranslationMethod)
        {
            // For example, a ValueExpression with a non-empty SourceTemplateId uses
            // templateTranslationMethod. A ValueExpression with an empty one, or any other
            // expression type, uses translationMethod.
            Translate(GetSourceTemplateId() != null ? templateTranslationMethod : translationMethod);
        }

        /// <summary>
        /// The key of the template the expression's value was built from, or null when it has none.
        /// </summary>
        internal string GetSourceTemplateId()
        {
            var value = _expression as ValueExpression;
            return value == null || value.SourceTemplateId == Guid.Empty ? null : value.SourceTemplateId.ToString();
        }
    }

    /// <summary>
    /// An ordered list with no key, so duplicate ids are kept, unlike ControlCollection.
    /// </summary>
    internal sealed class ControlExpressionCollection : Collection<ControlExpression>
    {
        internal ControlExpressionCollection()
        {
        }

        internal void Save(ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			// The count comes first, so a reader knows how many expression records follow.
			ax.AddInt32(Count);

			foreach (var item in Items)
				item.Save(ax);
		}

        /// <summary>
        /// Builds an XML string. By default the items are wrapped in an Expressions element;
        /// passing false gives only the bare Expression elements.
        /// </summary>
        public String ToXml(Boolean writeCollectionNode = true)
        {
            var sb = new StringBuilder();

            using (var writer = XmlHelper.CreateXmlWriter(sb))
            {
                if (writeCollectionNode)
                    writer.WriteStartElement(ControlExpression.COLLECTION_NODE_NAME);

                this.WriteXml(writer);

                if (writeCollectionNode)
                    writer.WriteEndElement();
            }

            return sb.ToString();
        }

        internal static ControlExpressionCollection FromXml(String definition)
        {
            // Null or empty input returns null, while text containing no Expression element
            // returns an empty collection.
            if (String.IsNullOrEmpty(definition))
                return null;

            var result = new ControlExpressionCollection();

            using (var sr = new StringReader(definition))
            {
                using (var reader = XmlHelper.CreateXmlReader((TextReader)sr))
                {
                    // Look for expression node
                    if (reader.ReadToFollowing(ControlExpression.ITEM_NODE_NAME))
                    {
                        // Then walks the siblings until the enclosing end tag or, for unwrapped
                        // input, the end of the text, where NodeType is None.
                        while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
                        {
                            if (reader.Name.Equals(ControlExpression.ITEM_NODE_NAME))
                            {
                                var item = new ControlExpression();
                                item.ReadXml(reader);
                                result.Add(item);
                            }
                            else
                            {
                                reader.Skip();
                            }
                        }
                    }
                }
            }

            return result;
        }
                
        internal void ReadXml(XmlReader reader) 
        {
            if (reader == null)
                throw new ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", "reader"));

            // Reading replaces the contents rather than merging with them.
            Clear();

            Boolean isEmptyElement = reader.IsEmptyElement;

            reader.ReadStartElement();

            if (isEmptyElement)
                return;

            // Stops at the wrapper's end tag. Elements other than Expression, and whitespace, are
            // skipped.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                if (reader.Name.Equals(ControlExpression.ITEM_NODE_NAME))
                {
                    var item = new ControlExpression();
                    item.ReadXml(reader);
                    Add(item);
                }
                else
                {
                    reader.Skip();
                }
            }
            reader.ReadEndElement();
        }

        internal void WriteXml(XmlWriter writer)
        {
            // No wrapper element is written here; ToXml or the caller supplies the Expressions
            // node.
            if (writer == null)
                throw new ArgumentNullException("writer", SR.GetString("ErrorArgumentNull", "writer"));

            foreach (ControlExpression item in this)
            {
                writer.WriteStartElement(ControlExpression.ITEM_NODE_NAME);
                item.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

    }
}
