/*
 * Copies management worklist users into a flat object, storing the status as its enum name.
 * GetEnumerable converts a sequence lazily.
 */
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Management
{
    using Management = SourceCode.Workflow.Management;

    public class WorklistUser
    {
        #region Property Setter(s) and Getter(s)

        public int ActInstID { get; set; }
        public int ProcInstID { get; set; }
        public string Status { get; set; }
        public string UserName { get; set; }
        public int WorklistItemID { get; set; }

        #endregion

        #region Internal member(s)

        /// <summary>
        /// All five fields are copied. Status becomes its enum member's name through ToString.
        /// </summary>
        internal static WorklistUser Convert(Management.WorklistUser worklistUser)
        {
            return new WorklistUser()
            {
                ActInstID = worklistUser.ActInstID,
                ProcInstID = worklistUser.ProcInstID,
                Status = worklistUser.Status.ToString(),
                UserName = worklistUser.UserName,
                WorklistItemID = worklistUser.WorklistItemID
            };
        }

        /// <summary>
        /// Deferred: each user is converted only when reached. A null sequence throws once
        /// enumeration begins.
        /// </summary>
        internal static IEnumerable<WorklistUser> GetEnumerable(IEnumerable<Management.WorklistUser> worklistUsers)
        {
            foreach (var worklistUser in worklistUsers)
            {
                yield return Convert(worklistUser);
            }
        }

        #endregion

    }
}
