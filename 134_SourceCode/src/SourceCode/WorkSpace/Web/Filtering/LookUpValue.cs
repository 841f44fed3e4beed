using System;

namespace SourceCode.WorkSpace.Web.Filtering
{
    /// <summary>
    /// A value the filter bar offers for a column, such as "Today" for a date.
    /// </summary>
    [Serializable]
    public class LookUpValue
    {
        public string Name { get; set; }
    }
}
