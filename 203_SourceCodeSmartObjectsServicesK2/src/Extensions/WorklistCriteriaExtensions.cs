/*
 * Copies the filters of a workflow management worklist criteria into a new client
 * WorklistCriteria, in order. Only the Filters collection is read.
 */
using System;
using SourceCode.Workflow.Client;
using ManagementWorklistCriteria = SourceCode.Workflow.Management.WorklistCriteria;
using WCFilter = SourceCode.Workflow.Management.WCFilter;

namespace SourceCode.SmartObjects.Services.K2Management.Extensions
{
    public static class WorklistCriteriaExtensions
    {
        internal static void AddFilterField(this WorklistCriteria value, WCFilter filter)
        {
            // Field and comparison are mapped by enum name, with case counting. A name missing
            // from the client enum makes Enum.Parse throw ArgumentException, and the conversion
            // stops.
            var field = (WCField)Enum.Parse(typeof(WCField), filter.Field.ToString());
            var compare = (WCCompare)Enum.Parse(typeof(WCCompare), filter.Compare.ToString());
            value.AddFilterField(field, compare, filter.Value);
        }

        internal static WorklistCriteria ConvertToClient(this ManagementWorklistCriteria value)
        {
            var criteria = new WorklistCriteria();
            foreach (WCFilter filter in value.Filters)
            {
                criteria.AddFilterField(filter);
            }

            return criteria;
        }
    }
}
