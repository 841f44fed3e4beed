/*
 * Converts workflow management work-type exceptions into their client counterparts, gathers a
 * sequence of management exceptions into a WorkTypeExceptions collection, and reads one
 * worklist-criteria field value from an exception in either model. The collection converter calls
 * the single-item converter, which converts destinations and criteria through their own
 * ConvertToClient extensions.
 */
#region Using Directives

using SourceCode.Workflow.Client;
using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace SourceCode.SmartObjects.Services.K2Management.Extensions
{
    public static class WorkTypeExceptionExtensions
    {
        #region Internal Methods

        internal static WorkTypeExceptions ConvertToClient(this SourceCode.Workflow.Management.WorkTypeExceptions values)
        {
            var workTypeExceptions = new WorkTypeExceptions();
            // Client items are added in source order, one per management exception.
            foreach (var value in values)
            {
                workTypeExceptions.Add(value.ConvertToClient());
            }
            return workTypeExceptions;
        }

        internal static WorkTypeException ConvertToClient(this SourceCode.Workflow.Management.WorkTypeException value)
        {
            return new WorkTypeException
            {
                Name = value.Name,
                Destinations = value.Destinations.ConvertToClient(),
                WorklistCriteria = value.WorklistCriteria.ConvertToClient()
            };
        }

        internal static SourceCode.Workflow.Management.WorkTypeExceptions ConvertToWorkTypeExceptions(this IEnumerable<SourceCode.Workflow.Management.WorkTypeException> values)
        {
            var workTypes = new SourceCode.Workflow.Management.WorkTypeExceptions();
            // Items are added as they are, not converted, after the sequence passes through
            // EmptyIfNull.
            foreach (var worklistItem in values.EmptyIfNull())
            {
                workTypes.Add(worklistItem);
            }

            return workTypes;
        }

        internal static string GetWCFieldValue(this WorkTypeException value, WCField wcField)
        {
            var wcFilter = value.WorklistCriteria.Filters.FirstOrDefault(x => x.Field == wcField);
            // Only the first filter on the field counts; no matching filter gives null, while a
            // filter whose Value is null gives an empty string from Convert.ToString.
            return wcFilter == null ? null : Convert.ToString(wcFilter.Value);
        }

        internal static string GetWCFieldValue(this SourceCode.Workflow.Management.WorkTypeException value, SourceCode.Workflow.Management.WCField wcField)
        {
            var wcFilter = value.WorklistCriteria.Filters.FirstOrDefault(x => x.Field == wcField);
            // Same lookup for the management model, with the same null versus empty-string
            // outcome.
            return wcFilter == null ? null : Convert.ToString(wcFilter.Value);
        }

        #endregion
    }
}
