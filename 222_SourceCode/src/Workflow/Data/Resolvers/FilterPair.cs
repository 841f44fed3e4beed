/*
 * Pairs a FilterItem with an integer level; the parameterless constructor leaves Exp null and
 * Level zero.
 */
namespace SourceCode.Workflow.Data.Resolvers
{ 
    using SourceCode.KO;

    class FilterPair
    {
        public FilterPair()
        {
        }

        public FilterPair(FilterItem exp, int level)
        {
            this.Exp = exp;
            this.Level = level;
        }

        public int Level { get; set; }

        public FilterItem Exp { get; set; }
    }
}
