using System;
using System.Collections.Generic;

namespace SourceCode.WorkSpace.Web.Filtering
{
    /// <summary>
    /// The look-up values of one column.
    /// </summary>
    [Serializable]
    public class LookUpValues : List<LookUpValue>
    {
    }
}
