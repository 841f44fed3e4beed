using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Management.Filters
{
    /// <summary>Base class for the logical operators.</summary>
    public abstract class LogicalExpression :
        OperatorExpression
    {
        /// <summary>Constructs a new LogicalExpression.</summary>
        protected LogicalExpression() {}

        /// <summary>Constructs a new LogicalExpression.</summary>
        /// <param name="logicalOperator">The <see cref="OperatorType"/> of the LogicalExpression.</param>
        /// <param name="operatorArity">The <see cref="OperatorArity"/> of the LogicalExpression.</param>
        /// <param name="operandTypes">The <see cref="ExpressionTypes"/> of the operands of the LogicalExpression.</param>
        /// <param name="operands">The <see cref="Expression"/> operands for the LogicalExpression.</param>
        protected LogicalExpression(OperatorType logicalOperator, OperatorArity operatorArity, ExpressionTypes operandTypes, params Expression[] operands) :
            base(logicalOperator, operatorArity, ExpressionType.Boolean, operandTypes, operands) {}
    } // class LogicalExpression

    /// <summary>LogicalExpression collection.</summary>
    public class LogicalExpressionCollection :
        Collection<LogicalExpression>
    {
        /// <summary>
        /// Each entry is cast to LogicalExpression, so any other stored expression type throws an
        /// InvalidCastException.
        /// </summary>
        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            this.Items.Clear();

            int num = ax.GetInt32();
            for (int i = 0; i < num; i++)
            {
                var be = (LogicalExpression) Expression.Create(ax);
                this.Items.Add(be);
            } // for
        }

        internal void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            // Writes the count first so Load knows how many expressions follow.
            ax.AddInt32(this.Count);
            foreach (LogicalExpression be in this.Items) { be.Save(ax); }
        }

        /// <summary>Creates a new LogicalExpressionCollection from the specified XML fragment</summary>
        /// <param name="xml">An XML fragment to create a new LogicalExpressionCollection from.</param>
        /// <returns>A new LogicalExpressionCollection object.</returns>
        public static LogicalExpressionCollection FromXml(string xml)
        {
            // Returns null, not an empty collection, for null or empty input.
            if (string.IsNullOrEmpty(xml)) { return null; }

            var result = new LogicalExpressionCollection();

            using (var input = new StringReader(xml))
            {
                using (var reader = XmlHelper.CreateXmlReader(input))
                {
                    // Move to the root element
                    if (reader.Read())
                    {
                        LogicalExpression expression;
                        // Reads top-level expressions until the factory returns null, which ends
                        // the fragment.
                        do
                        {
                            expression = (LogicalExpression) Expression.FromXml(reader);
                            if (expression != null) { result.Add(expression); }
                        } while (expression != null);
                    }
                }
            }

            return result;
        }

        /// <summary>Converts a LogicalExpressionCollection to XML string.</summary>
        /// <returns>An XML fragment representing the LogicalExpressionCollection.</returns>
        public string ToXml()
        {
            var builder = new StringBuilder();
            using (var writer = XmlHelper.CreateXmlWriter(builder)) { this.WriteXml(writer); }
            return builder.ToString();
        }

        internal void ReadXml(XmlReader reader)
        {
            this.Clear();

            string nodeName = reader.Name;
            bool isEmpty = reader.IsEmptyElement;

            reader.ReadStartElement();

            if (!isEmpty)
            {
                while (reader.NodeType != XmlNodeType.EndElement || reader.Name != nodeName)
                {
                    var be = (LogicalExpression) Expression.FromXml(reader);
                    if (be != null) { this.Add(be); }
                }

                reader.ReadEndElement();
            }
        }

        /// <summary>
        /// Writes the expressions with no wrapping element; the caller supplies any outer element.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            if (this.Count > 0)
            {
                foreach (var e in this)
                {
                    if (e != null) { e.ToXml(writer); }
                }
            }
        }
    } // LogicalExpressionCollection
}
