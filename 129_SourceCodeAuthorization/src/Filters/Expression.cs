/*
 * Defines the abstract base for filter expression trees and the two formats used to rebuild and
 * write them: a binary archive and XML. Create reads a leading integer tag from the archive to
 * choose a value, property or operator node, and that node's Load reads the rest. FromXml
 * dispatches on the current element name and recurses through Left and Right wrappers. ToXml
 * writes operators under their class name, and leaves under an Item element whose TreeType
 * attribute tells a value from a property. Both readers dispose a partly built node before
 * rethrowing, and disposal follows the finalizer pattern of Dispose(bool).
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Authorization.Filters
{
    /// <summary>
    /// Expression
    /// </summary>
    public abstract class Expression : IDisposable
    {
        /// <summary>
        /// Tags written first in the binary archive to say which node kind follows. Create switches
        /// on these values, so changing one stops archives already written from loading.
        /// </summary>
        internal const int VALUE_EXPRESSION = 1;
        internal const int PROPERTY_EXPRESSION = 2;
        internal const int OPERATOR_EXPRESSION = 3;

        /// <summary>
        /// Result type of the node. OperatorExpression.Load overwrites it from the archive, and
        /// there its bits are tested against the parent's allowed operand flags.
        /// </summary>
        private ExpressionType _expressionType;

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected abstract void Dispose(bool disposing);

        /// <summary>
        /// Load reads only the body of a node, because Create or OperatorExpression.Create has
        /// already consumed the tags that chose the subclass. OperatorExpression.Save writes those
        /// tags itself before the body, so its output can be passed straight back to Create.
        /// </summary>
        internal abstract void Load(ArchiveX ax);
        internal abstract void Save(ArchiveX ax);
        /// <summary>
        /// ReadXml is called with the reader on the node's own element. For operators, WriteXml
        /// writes only the children, because ToXml(XmlWriter) writes the enclosing element.
        /// </summary>
        internal abstract void ReadXml(XmlReader reader);
        internal abstract void WriteXml(XmlWriter writer);

        /// <summary>
        /// Initializes a new instance of the <see cref="Expression" /> class.
        /// </summary>
        protected Expression()
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="Expression" /> class.
        /// </summary>
        /// <param name="type">The type.</param>
        protected Expression(ExpressionType type)
        {
            _expressionType = type;
        }

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the <see cref="Expression" /> is reclaimed by garbage collection.
        /// </summary>
        ~Expression()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put clean-up code in Dispose(bool disposing) above.
            Dispose(true);
            // The finalizer is suppressed because Dispose(true) has already cleaned up. Without
            // this, the finalizer would later call Dispose(false) on an object that is already
            // disposed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Flags enumeration for ExpressionType.
        /// </summary>
        [Flags]
        internal enum ExpressionTypes
        {
            None = 0,
            Boolean = 0x1,
            Text = 0x2,
            Number = 0x4,
            DateTime = 0x8,
            Guid = 0x10,
            /// <summary>
            /// Each kind has its own bit, so a set of allowed operand kinds fits in one value.
            /// Ordinal is 0x2|0x4|0x8 = 0xE, and All is 0x1|0xE|0x10 = 0x1F.
            /// </summary>
            Ordinal = Text | Number | DateTime,
            All = Boolean | Ordinal | Guid
        }

        /// <summary>
        /// Reads one complete node. Value and property nodes are constructed and then load their
        /// body. Operator nodes go to OperatorExpression.Create, which reads a second integer
        /// naming the operator. Any other tag throws NotSupportedException.
        /// </summary>
        internal static Expression Create(ArchiveX ax)
        {
            if (ax == null)
                throw new System.ArgumentNullException("ax");

            Expression item = null;
            try
            {
                switch (ax.GetInt32())
                {
                    case VALUE_EXPRESSION:
                        item = new ValueExpression();
                        item.Load(ax);
                        break;
                    case PROPERTY_EXPRESSION:
                        item = new PropertyExpression();
                        item.Load(ax);
                        break;
                    case OPERATOR_EXPRESSION:
                        item = OperatorExpression.Create(ax);
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }
            catch
            {
                // A node that fails while loading is disposed so that any operands it already read
                // are released. The bare throw keeps the original exception and stack trace.
                if (item != null) item.Dispose();
                throw;
            }
            return item;
        }

        /// <summary>
        /// XML Deserialize
        /// </summary>
        /// <param name="xml">The XML text.</param>
        public static Expression FromXml(string xml)
        {
            // Returns null when the reader finds no node at all, for example when given an empty
            // string.
            Expression item = null;
            using (var stringReader = new StringReader(xml))
            {
                using (XmlTextReader reader = new XmlTextReader(stringReader))
                {
                    // Turns off resolution of external entities and DTD references for the
                    // supplied text.
                    reader.XmlResolver = null;
                    // Read moves to the first node, which should be the root element whose name
                    // the reader-based overload switches on.
                    if (reader.Read())
                    {
                        item = Expression.FromXml(reader);
                    }
                }
            }
            return item;
        }

        /// <summary>
        /// Accepts both a short element name and the class name. Output from ToXml, which writes
        /// operator class names such as AndExpression, therefore reads back through the second
        /// alias of each case.
        /// </summary>
        internal static Expression FromXml(XmlReader reader)
        {
            if (reader == null)
                throw new System.ArgumentNullException("reader");

            Expression item = null;
            try
            {
                switch (reader.Name)
                {
                    // Left and Right each wrap one child. The start tag is consumed, the child is
                    // parsed recursively, then the end tag is consumed. An empty wrapper yields
                    // null.
                    case "Left":
                    case "Right":
                        if (reader.IsEmptyElement)
                            break;
                        reader.ReadStartElement();
                        item = Expression.FromXml(reader);
                        reader.ReadEndElement();
                        break;
                    case "Item":
                        // Item is the leaf element that ToXml writes. A TreeType of Value,
                        // compared ignoring case, selects a value node; any other value, such as
                        // Context, selects a property node.
                        if (reader.GetAttribute("TreeType").Equals("Value", StringComparison.OrdinalIgnoreCase))
                        {
                            item = new ValueExpression();
                        }
                        else
                        {
                            item = new PropertyExpression();
                        }
                        item.ReadXml(reader);
                        break;
                    case "Value":
                    case "ValueExpression":
                        item = new ValueExpression();
                        item.ReadXml(reader);
                        break;
                    case "Property":
                    case "PropertyExpression":
                        item = new PropertyExpression();
                        item.ReadXml(reader);
                        break;
                    case "And":
                    case "AndExpression":
                        item = new AndExpression();
                        item.ReadXml(reader);
                        break;
                    case "Or":
                    case "OrExpression":
                        item = new OrExpression();
                        item.ReadXml(reader);
                        break;
                    case "Not":
                    case "NotExpression":
                        item = new NotExpression();
                        item.ReadXml(reader);
                        break;
                    case "IsNull":
                    case "IsNullExpression":
                        item = new IsNullExpression();
                        item.ReadXml(reader);
                        break;
                    case "IsNotNull":
                    case "IsNotNullExpression":
                        item = new IsNotNullExpression();
                        item.ReadXml(reader);
                        break;
                    case "IsBlank":
                    case "IsBlankExpression":
                        item = new IsBlankExpression();
                        item.ReadXml(reader);
                        break;
                    case "IsNotBlank":
                    case "IsNotBlankExpression":
                        item = new IsNotBlankExpression();
                        item.ReadXml(reader);
                        break;
                    case "Equal":
                    case "EqualsExpression":
                        item = new EqualsExpression();
                        item.ReadXml(reader);
                        break;
                    case "NotEqual":
                    case "NotEqualsExpression":
                        item = new NotEqualsExpression();
                        item.ReadXml(reader);
                        break;
                    case "LessThan":
                    case "LessThanExpression":
                        item = new LessThanExpression();
                        item.ReadXml(reader);
                        break;
                    case "GreaterThan":
                    case "GreaterThanExpression":
                        item = new GreaterThanExpression();
                        item.ReadXml(reader);
                        break;
                    case "LessThanEquals":
                    case "LessThanEqualsExpression":
                        item = new LessThanEqualsExpression();
                        item.ReadXml(reader);
                        break;
                    case "GreaterThanEquals":
                    case "GreaterThanEqualsExpression":
                        item = new GreaterThanEqualsExpression();
                        item.ReadXml(reader);
                        break;
                    case "StartsWith":
                    case "StartsWithExpression":
                        item = new StartsWithExpression();
                        item.ReadXml(reader);
                        break;
                    case "EndsWith":
                    case "EndsWithExpression":
                        item = new EndsWithExpression();
                        item.ReadXml(reader);
                        break;
                    case "Contains":
                    case "ContainsExpression":
                        item = new ContainsExpression();
                        item.ReadXml(reader);
                        break;
                    case "Plus":
                    case "PlusExpression":
                        item = new PlusExpression();
                        item.ReadXml(reader);
                        break;
                    case "Minus":
                    case "MinusExpression":
                        item = new MinusExpression();
                        item.ReadXml(reader);
                        break;
                    case "Multiply":
                    case "MultiplyExpression":
                        item = new MultiplyExpression();
                        item.ReadXml(reader);
                        break;
                    case "Divide":
                    case "DivideExpression":
                        item = new DivideExpression();
                        item.ReadXml(reader);
                        break;
                    case "Matches":
                    case "MatchesExpression":
                        item = new MatchesExpression();
                        item.ReadXml(reader);
                        break;
                    default:
                        // Unknown elements are skipped whole and null is returned. Callers such as
                        // ExpressionCollection.ReadXml and OperatorExpression.ReadXml drop the
                        // null and move on to the next element.
                        reader.ReadOuterXml();
                        break;
                }
            }
            catch
            {
                // Same cleanup as Create: dispose the half-read node, then rethrow the original
                // exception.
                if (item != null) item.Dispose();
                throw;
            }
            return item;
        }

        /// <summary>
        /// XML Serialize
        /// </summary>
        public string ToXml()
        {
            // Produces a fragment with no XML declaration. Entitize writes line breaks as
            // character references, so they survive the line-break normalisation applied when the
            // text is read back.
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            settings.NewLineHandling = NewLineHandling.Entitize;
            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                this.ToXml(writer);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Operators are written as an element named after their runtime class, wrapping their
        /// operands. Property and value leaves share the Item element and differ only in TreeType,
        /// which FromXml reads back. A node that is none of these three kinds writes nothing.
        /// </summary>
        internal void ToXml(XmlWriter writer)
        {
            OperatorExpression op = this as OperatorExpression;
            if (op != null)
            {
                writer.WriteStartElement(op.GetType().Name);
                op.WriteXml(writer);
                writer.WriteEndElement();
            }
            else
            {
                PropertyExpression prop = this as PropertyExpression;
                if (prop != null)
                {
                    writer.WriteStartElement("Item");
                    writer.WriteAttributeString("TreeType", "Context");
                    prop.WriteXml(writer);
                    writer.WriteEndElement();
                }
                else
                {
                    ValueExpression value = this as ValueExpression;
                    if (value != null)
                    {
                        writer.WriteStartElement("Item");
                        writer.WriteAttributeString("TreeType", "Value");
                        value.WriteXml(writer);
                        writer.WriteEndElement();
                    }
                }
            }
        }

        /// <summary>
        /// Expression ReturnType 
        /// </summary>
        /// <value>The type of the expression.</value>
        public ExpressionType ExpressionType
        {
            get { return this._expressionType; }
            // Settable so that OperatorExpression.Load and the operator constructors can assign
            // the result type after construction.
            set { this._expressionType = value; }
        }
    }
}
