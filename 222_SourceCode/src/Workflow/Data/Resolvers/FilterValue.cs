/*
 * Holds one filter comparison: Left and Right operands joined by a FilterOperation.
 */
namespace SourceCode.Workflow.Data.Resolvers
{
    internal class FilterValue : FilterItem
    {
        public object Left { get; set; }

        public FilterOperation Operation { get; set; }

        public object Right { get; set; }
    }
}
