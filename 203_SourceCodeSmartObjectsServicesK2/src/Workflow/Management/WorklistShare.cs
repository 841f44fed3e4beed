/*
 * Converts worklist shares between this flat type and the management and client SDK shares. Each
 * share's WorkTypes array is converted through WorkType. ShareType is stored as the enum's name
 * and parsed back case-insensitively on the way out. The inbound overloads take UserName from
 * their parameter instead of the source share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.K2Management.Extensions;

namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Management
{
    using Management = SourceCode.Workflow.Management;
    using Client = SourceCode.Workflow.Client;

    public class WorklistShare
    {
        public DateTime EndDate { get; set; }
        public int ID { get; set; }
        public string ShareType { get; set; }
        public DateTime StartDate { get; set; }
        public string UserName { get; set; }
        public WorkType[] WorkTypes { get; set; }

        /// <summary>
        /// Null when WorkTypes is null. First throws InvalidOperationException when WorkTypes is an
        /// empty array.
        /// </summary>
        public WorkType FirstWorkType
        {
            get
            {
                return WorkTypes != null ? WorkTypes.First() : null;
            }
        }

        #region Internal member(s)

        /// <summary>
        /// Null in gives null out. An unrecognized ShareType string throws ArgumentException from
        /// Enum.Parse.
        /// </summary>
        internal static SourceCode.Workflow.Management.WorklistShare Convert(WorklistShare worklistshare)
        {
            if (worklistshare == null)
            {
                return null;
            }
            return new SourceCode.Workflow.Management.WorklistShare()
                       {
                           ID = worklistshare.ID,
                           EndDate = worklistshare.EndDate,
                           StartDate = worklistshare.StartDate,
                           UserName = worklistshare.UserName,
                           ShareType = (Management.ShareType)Enum.Parse(typeof(Management.ShareType), worklistshare.ShareType, true),
                           WorkTypes = WorkType.GetEnumarable(worklistshare.WorkTypes).ConvertToWorkTypes()
                       };
        }

        /// <summary>
        /// Null in gives null out. ID goes through Convert.ToInt32 and the dates through
        /// Convert.ToDateTime, each of which throws on a value it cannot convert. Every element of
        /// WorkTypes must be a client WorkType for the Cast to succeed.
        /// </summary>
        internal static WorklistShare Convert(Client.WorklistShare worklistshare, string userName, Model.Cache.UserRoleManagerCache userRoleManagerCache)
        {
            if (worklistshare == null)
            {
                return null;
            }
            return new WorklistShare()
                       {
                           ID = System.Convert.ToInt32(worklistshare.ID),
                           UserName = userName,
                           EndDate = System.Convert.ToDateTime(worklistshare.EndDate),
                           StartDate = System.Convert.ToDateTime(worklistshare.StartDate),
                           ShareType = worklistshare.ShareType.ToString(),
                           WorkTypes = WorkType.GetEnumarable(worklistshare.WorkTypes.Cast<Client.WorkType>(), userRoleManagerCache).ToArray()
                       };
        }

        /// <summary>
        /// There is no null check here, so the share must be non-null. ToArray converts the work
        /// types immediately, and that conversion does the cache lookups.
        /// </summary>
        internal static WorklistShare Convert(Management.WorklistShare worklistshare, string userName, Model.Cache.UserRoleManagerCache userRoleManagerCache)
        {
            return new WorklistShare()
                       {
                           ID = worklistshare.ID,
                           EndDate = worklistshare.EndDate,
                           StartDate = worklistshare.StartDate,
                           UserName = userName,
                           ShareType = worklistshare.ShareType.ToString(),
                           WorkTypes = WorkType.GetEnumarable(worklistshare.WorkTypes.Cast<Management.WorkType>(), userRoleManagerCache).ToArray()
                       };
        }

        /// <summary>
        /// A null sequence yields nothing. A null element yields null through Convert.
        /// </summary>
        internal static IEnumerable<SourceCode.Workflow.Management.WorklistShare> GetEnumarable(IEnumerable<WorklistShare> worklistshares)
        {
            if (worklistshares == null)
            {
                yield break;
            }
            foreach (var worklistshare in worklistshares)
            {
                yield return Convert(worklistshare);
            }
        }

        /// <summary>
        /// There is no null check on the sequence. A null one throws once enumeration starts. Every
        /// element gets the same userName.
        /// </summary>
        internal static IEnumerable<WorklistShare> GetEnumarable(IEnumerable<SourceCode.Workflow.Management.WorklistShare> worklistshares, string userName, Model.Cache.UserRoleManagerCache userRoleManagerCache)
        {
            foreach (var worklistshare in worklistshares)
            {
                yield return Convert(worklistshare, userName, userRoleManagerCache);
            }
        }

        #endregion
    }
}
