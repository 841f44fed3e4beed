using System;

namespace SourceCode.Workflow.Common.Xml
{
    /// <summary>
    /// The facets a schema type restricts.
    /// </summary>
    [Flags]
    enum RestrictionFlags
    {
        Length = 1,
        MinLength = 2,
        MaxLength = 4,
        Enumeration = 8
    }
}
