using System.Collections;

namespace SourceCode.Workflow.Common.Xml
{
    /// <summary>
    /// The facets of a schema type: Flags tells which of the others are given.
    /// </summary>
    class CompiledFacets
    {
        public RestrictionFlags Flags { get; set; }
        public int Length { get; set; }
        public int MinLength { get; set; }
        public int MaxLength { get; set; }
        public ArrayList Enumeration { get; set; }
    }
}
