/*
 * Converts management WorkTypes into client WorkTypes and gathers a sequence of management
 * WorkType items into a management WorkTypes collection. The per-item converter copies the name
 * and converts criteria, destinations and exceptions, the exceptions through the
 * WorkTypeExceptionExtensions converters.
 */
#region Using Directives

using SourceCode.Workflow.Client;

using System.Collections.Generic;

#endregion

namespace SourceCode.SmartObjects.Services.K2Management.Extensions
{
    public static class WorkTypeExtensions
    {
        #region Internal Methods

        internal static WorkTypes ConvertToClient(this SourceCode.Workflow.Management.WorkTypes values)
        {
            var worklistItems = new WorkTypes();
            // Order is kept, and an empty source yields an empty client WorkTypes.
            foreach (var value in values)
            {
                worklistItems.Add(value.ConvertToClient());
            }

            return worklistItems;
        }

        internal static WorkType ConvertToClient(this SourceCode.Workflow.Management.WorkType value)
        {
            return new WorkType
            {
                Name = value.Name,
                WorklistCriteria = value.WorklistCriteria.ConvertToClient(),
                Destinations = value.Destinations.ConvertToClient(),
                WorkTypeExceptions = value.WorkTypeExceptions.ConvertToClient()
            };
        }

        internal static SourceCode.Workflow.Management.WorkTypes ConvertToWorkTypes(this IEnumerable<SourceCode.Workflow.Management.WorkType> values)
        {
            var workTypes = new SourceCode.Workflow.Management.WorkTypes();
            // Items are added unconverted, in enumeration order, after EmptyIfNull.
            foreach (var worklistItem in values.EmptyIfNull())
            {
                workTypes.Add(worklistItem);
            }

            return workTypes;
        }

        #endregion
    }
}
