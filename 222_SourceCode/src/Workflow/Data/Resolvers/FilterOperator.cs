// ReSharper disable CheckNamespace
namespace SourceCode.Workflow.Data.Resolvers
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// Filter item that carries a FilterOp; neither constructor sets the Level it inherits from
    /// FilterItem.
    /// </summary>
    internal class FilterOperator : FilterItem
    {
        public FilterOperator() { }

        public FilterOperator(FilterOp op)
        {
            Operator = op;
        }

        public FilterOp Operator { get; set; }
    }
}
