/*
 * Works with worklist shares in both the management and the client workflow models: converts a
 * management share to a client share, picks the out-of-office (OOF) share from a list, copies the
 * first work type's routing and the dates from one share to another, and checks that no work-type
 * destination also appears as an exception destination. Nested work types are converted through
 * WorkTypeExtensions.
 */
#region Using Directives

using SourceCode.Workflow.Client;

using System;
using System.Linq;

#endregion

namespace SourceCode.SmartObjects.Services.K2Management.Extensions
{
    public static class WorklistShareExtensions
    {
        #region Internal Methods

        internal static WorklistShare ConvertToClient(this SourceCode.Workflow.Management.WorklistShare value)
        {
            // ShareType is mapped by its name with Enum.Parse, so a management value whose name
            // the client enum lacks throws ArgumentException.
            return new WorklistShare
            {
                EndDate = value.EndDate,
                ShareType = (ShareType) Enum.Parse(typeof (ShareType), value.ShareType.ToString()),
                StartDate = value.StartDate,
                WorkTypes = value.WorkTypes.ConvertToClient()
            };
        }

        internal static WorklistShare GetUserOutOfOfficeSettings(this WorklistShares values)
        {
            for (var i = 0; i < values.Count; i++)
            {
                var item = values[i];

                // Only an OOF share with at least one work type qualifies; the first in index
                // order wins, otherwise null.
                if (item.WorkTypes != null && item.WorkTypes.Count > 0 && item.ShareType == ShareType.OOF)
                {
                    return item;
                }
            }

            return null;
        }

        internal static SourceCode.Workflow.Management.WorklistShare GetUserOutOfOfficeSettings(this SourceCode.Workflow.Management.WorklistShares values, string userName)
        {
            // Unlike the client overload, the first OOF share is returned whether or not it has
            // work types; null if there is none.
            return values.Where(a => a.ShareType == SourceCode.Workflow.Management.ShareType.OOF).FirstOrDefault();
        }

        internal static void Merge(this SourceCode.Workflow.Management.WorklistShare value, SourceCode.Workflow.Management.WorklistShare worklistShare)
        {
            // Destinations and exceptions are copied only between the first work types, and only
            // when both shares have one; dates are always overwritten, while names, criteria and
            // share type stay as they were.
            if (value.WorkTypes.Count > 0 && worklistShare.WorkTypes.Count > 0)
            {
                value.WorkTypes[0].Destinations = worklistShare.WorkTypes[0].Destinations;
                value.WorkTypes[0].WorkTypeExceptions = worklistShare.WorkTypes[0].WorkTypeExceptions;
            }

            value.StartDate = worklistShare.StartDate;
            value.EndDate = worklistShare.EndDate;
        }

        internal static void Merge(this WorklistShare value, WorklistShare worklistShare)
        {
            // Same merge rules for client shares.
            if (value.WorkTypes.Count > 0 && worklistShare.WorkTypes.Count > 0)
            {
                value.WorkTypes[0].Destinations = worklistShare.WorkTypes[0].Destinations;
                value.WorkTypes[0].WorkTypeExceptions = worklistShare.WorkTypes[0].WorkTypeExceptions;
            }

            value.StartDate = worklistShare.StartDate;
            value.EndDate = worklistShare.EndDate;
        }

        /// <summary>
        /// Checks if any Worklist Share Destinations are also set in the Exceptions list.
        /// </summary>
        internal static bool HasValidateWorklistShareDestinations(Workflow.Management.WorklistShare worklistShare)
        {
            // No work types, or null exceptions on the first one, count as valid and return true.
            if (worklistShare.WorkTypes != null && worklistShare.WorkTypes.Length > 0 && worklistShare.WorkTypes[0].WorkTypeExceptions != null)
            {
                foreach (var destination in worklistShare.WorkTypes[0].Destinations)
                {
                    foreach (var workTypeException in worklistShare.WorkTypes[0].WorkTypeExceptions)
                    {
                        if (workTypeException.Destinations != null)
                        {
                            // Names match with case-sensitive Equals, so "Sales" against "sales"
                            // is no clash; any exact match returns false.
                            if (workTypeException.Destinations.Where(x => x.Name.Equals(destination.Name)).Count() > 0)
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            return true;
        }

        #endregion
    }
}
