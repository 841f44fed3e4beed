using System;
using System.Collections.Generic;

namespace SourceCode.WorkSpace.Web.Filtering
{
    /// <summary>
    /// A query of a list grid as the filter bar keeps it: its conditions and paging, and, once saved,
    /// its name and whether it is the user's default for the list.
    /// </summary>
    [Serializable]
    public class CriteriaFilter
    {
        public string QueryName { get; set; }

        public bool DefaultFilter { get; set; }

        public int PageSize { get; set; }

        public int PageIndex { get; set; }

        public List<RegularFilter> RegularFilterCollection { get; set; }
    }
}
