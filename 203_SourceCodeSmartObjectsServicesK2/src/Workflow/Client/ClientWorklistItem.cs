/*
 * Copies workflow client worklist items into a flat object whose event and process-instance
 * details are lifted out of the nested EventInstance and ProcessInstance objects. The
 * process-instance status becomes display text looked up in the resource file, with the status
 * enum's name as the key. GetEnumerable wraps Convert, so a whole sequence is converted one item
 * at a time.
 */
using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.K2Management.Properties;

namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Client
{
    public class ClientWorklistItem
    {
        #region Property Setter(s) and Getter(s)

        public string AllocatedUser { get; set; }
        public string EventInstanceName { get; set; }
        public int ID { get; set; }
        public string ProcessInstanceFolio { get; set; }
        public string SerialNumber { get; set; }
        public DateTime EventInstanceStartDate { get; set; }
        public string ProcessInstanceStatus { get; set; }

        #endregion

        #region Internal member(s)

        /// <summary>
        /// The source's EventInstance and ProcessInstance must be non-null because they are
        /// dereferenced directly. ResourceManager.GetString returns null when no resource exists
        /// for the status name, so ProcessInstanceStatus can be null.
        /// </summary>
        internal static ClientWorklistItem Convert(SourceCode.Workflow.Client.WorklistItem worklistItem)
        {
            return new ClientWorklistItem()
            {
                ID = worklistItem.ID,
                AllocatedUser = worklistItem.AllocatedUser,
                SerialNumber = worklistItem.SerialNumber,
                EventInstanceName = worklistItem.EventInstance.Name,
                ProcessInstanceFolio = worklistItem.ProcessInstance.Folio,
                EventInstanceStartDate = worklistItem.EventInstance.StartDate,
                ProcessInstanceStatus = Resources.ResourceManager.GetString(worklistItem.ProcessInstance.Status1.ToString())
            };
        }

        /// <summary>
        /// Deferred: nothing is converted until the caller enumerates. A null sequence throws only
        /// when enumeration starts, not at this call.
        /// </summary>
        internal static IEnumerable<ClientWorklistItem> GetEnumerable(IEnumerable<SourceCode.Workflow.Client.WorklistItem> worklistItems)
        {
            foreach (var worklistItem in worklistItems)
            {
                yield return Convert(worklistItem);
            }
        }
        #endregion
    }
}
