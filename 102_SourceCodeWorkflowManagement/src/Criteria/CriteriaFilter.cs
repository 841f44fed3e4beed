using System;

namespace SourceCode.Workflow.Management.Criteria
{
    /// <summary>
    /// A saved query without a typed column table: its regular and date filters are added as
    /// ready-made objects. CriteriaCollection keeps a user's saved queries, found again by GUID.
    /// </summary>
    [Serializable]
    public class CriteriaFilter : AbstractFilter
    {
        public CriteriaFilter()
        {
            SetLists();
        }
    }
}
