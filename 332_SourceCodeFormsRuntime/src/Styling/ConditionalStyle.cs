/*
 * Pairs an identifier and a name with a filter expression and the StyleCollection that goes with
 * it, and serializes them to a binary archive and to XML. Load and Save share the field order
 * identifier, name, expression, styles, with a presence flag before each of the two optional
 * parts. MergeStyles overlays another conditional style onto this one and merges its styles
 * against a default collection.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime.Styling
{
    internal sealed class ConditionalStyle
    {
        /// <summary>
        /// These are the element names for the whole collection and for each item.
        /// ConditionalStyleCollection uses them to wrap the items and to find them again when
        /// reading.
        /// </summary>
        internal const string COLLECTION_NODE_NAME = "ConditionalStyles";
        internal const string ITEM_NODE_NAME = "ConditionalStyle";

        private Guid _guid;
        private string _name;
        private Filters.Expression _expression;
        private StyleCollection _styles;

        internal ConditionalStyle()
        { }

        internal Guid Guid
        {
            get { return _guid; }
        }

        /// <summary>
        /// Gets the name associated with the conditional style definition.
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Gets the conditional expression that is used to determine if the conditional style should be applied to theme item.
        /// </summary>
        [Obsolete("Use SourceCode.Forms.Client.Styling.Expression instead")]
        public Filters.LogicalExpression Condition
        {
            // Returns null when the stored expression is not a LogicalExpression.
            get { return _expression as Filters.LogicalExpression; }
        }

        /// <summary>
        /// Gets the conditional expression that is used to determine if the conditional style definition should be applied to a control.
        /// </summary>
        public Filters.Expression Expression
        {
            get { return _expression; }
        }

        /// <summary>
        /// Gets the collection of theme styles that are used to style a theme item in accordance to its current condition.
        /// </summary>
        public StyleCollection Styles
        {
            // Creates an empty collection on first access, so this getter never returns null. The
            // field itself stays null until then, and Save and WriteXml rely on that to omit
            // styles.
            get
            {
                if (_styles == null)
                    _styles = new StyleCollection();
                return _styles;
            }
        }

        #region [ Serialization ]

        internal void Load(ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");

            // The read order must mirror Save: identifier, name, then each optional part after its
            // presence flag.
            _guid = ax.GetGuid();
            _name = ax.GetString();

            if (ax.GetBool())
                _expression = SourceCode.Forms.Runtime.Filters.Expression.Create(ax);
            else
                _expression = null;

            if (ax.GetBool())
            {
                _styles = new StyleCollection();
                _styles.Load(ax);
            }
            else
                _styles = null;
        }

        internal void Save(ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");

            ax.AddGuid(_guid);
            ax.AddString(_name);

            ax.AddBool(_expression != null);
            if (_expression != null)
                _expression.Save(ax);

            ax.AddBool(_styles != null);
            if (_styles != null)
                _styles.Save(ax);
        }

        #endregion

        #region [ Style Inheritance ]

        /// <summary>
        /// Does nothing for a null conditionalStyle. Name and expression are overwritten only when
        /// the other style has them, so otherwise this instance keeps its own. Reading
        /// conditionalStyle.Styles creates an empty collection on that source object if it had
        /// none.
        /// </summary>
        internal void MergeStyles(StyleCollection defaultStyleCollection, ConditionalStyle conditionalStyle)
        {
            if (conditionalStyle == null)
                return;

            if (conditionalStyle.Name != null)
                _name = conditionalStyle.Name;

            if (conditionalStyle.Expression != null)
                _expression = conditionalStyle.Expression;

            // merge the style collection
            Styles.MergeStyles(defaultStyleCollection, conditionalStyle.Styles);
        }

        #endregion

        #region [ XML Serialization ]

        internal void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    string attributeName = reader.Name;
                    // Only the ID attribute is used, and other attributes are ignored. A malformed
                    // ID value makes the Guid constructor throw FormatException.
                    if (attributeName == "ID")
                        _guid = new Guid(reader.Value);
                }
                while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }
            string name = reader.Name;
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
                return;

            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != name)
            {
                switch (reader.Name)
                {
                    case "Name":
                        _name = reader.ReadElementString();
                        break;

                    // Condition wraps the expression. The reader steps into it, Expression.FromXml
                    // reads the content, and then the Condition end tag is consumed, so that tag
                    // must follow the expression directly.
                    case "Condition":
                        reader.ReadStartElement();
                        _expression = SourceCode.Forms.Runtime.Filters.Expression.FromXml(reader);
                        reader.ReadEndElement();
                        break;

                    case "Styles":
                        _styles = new StyleCollection();
                        _styles.ReadXml(reader);
                        break;

                    default:
                        reader.Skip();
                        break;
                }
            }

            reader.ReadEndElement();
        }

        internal void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            
            // The ID attribute is written before anything else because an XmlWriter requires
            // attributes to come before any child element written below.
            writer.WriteAttributeString("ID", _guid.ToString());

            if (!string.IsNullOrEmpty(_name))
                writer.WriteElementString("Name", _name);

            if (_expression != null)
            {
                writer.WriteStartElement("Condition");
                _expression.ToXml(writer);
                writer.WriteEndElement();
            }

            // An empty style collection is not written. After a round trip the field is therefore
            // null, and Styles supplies a fresh empty collection.
            if (_styles != null && _styles.Count > 0)
            {
                writer.WriteStartElement("Styles");
                _styles.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        #endregion
    }
}
