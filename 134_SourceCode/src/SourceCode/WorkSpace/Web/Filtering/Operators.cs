using System;
using System.Collections.Generic;

namespace SourceCode.WorkSpace.Web.Filtering
{
    /// <summary>
    /// The operators of one column.
    /// </summary>
    [Serializable]
    public class Operators : List<Operator>
    {
    }
}
