// ReSharper disable CheckNamespace
namespace SourceCode.Workflow.Data.Resolvers.SmartObjectFilters
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// Filter item holding one comparison: untyped Left and Right operands joined by a
    /// FilterOperation.
    /// </summary>
    internal class FilterValue : FilterItem
    {
        public object Left { get; set; }

        public FilterOperation Operation { get; set; }

        public object Right { get; set; }
    }
}
