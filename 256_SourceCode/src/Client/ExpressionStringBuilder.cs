using System.Linq.Expressions;
using System.Text;

namespace SourceCode.Client
{
    /// <summary>
    /// Writes the text of the expression it visits, as the framework's own expression text shows it.
    /// </summary>
    internal sealed class ExpressionStringBuilder : ExpressionVisitor
    {
        private readonly StringBuilder _text = new StringBuilder();

        public override Expression Visit(Expression node)
        {
            if (node != null)
                _text.Append(node);
            return node;
        }

        public override string ToString()
        {
            return _text.ToString();
        }
    }
}
