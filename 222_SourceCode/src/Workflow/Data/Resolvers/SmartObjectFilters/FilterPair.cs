/*
 * Couples a FilterItem with a Level of its own, kept separate from the item's inherited Level
 * property.
 */
namespace SourceCode.Workflow.Data.Resolvers.SmartObjectFilters
{
    internal class FilterPair
    {
        public FilterPair()
        {
        }

        public FilterPair(FilterItem exp, int level)
        {
            Exp = exp;
            Level = level;
        }

        public int Level { get; set; }

        public FilterItem Exp { get; set; }
    }
}
