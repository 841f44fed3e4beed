/*
 * A flat worklist item for the management worklist. The management SDK item is turned into
 * primitives and strings: the Actioner is also split into ActionerName and ActionerType, enums
 * become their names, and users become WorklistUser objects. The copy constructor makes new
 * Actioner and WorklistUser objects rather than sharing them. PropertyToColumnMappings pairs
 * property names with bracketed, alias-qualified SQL column expressions. AssemblyName and
 * FilterXML are static, so every instance shares one value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Management
{
    using Management = SourceCode.Workflow.Management;

    public class WorklistItem
    {
        #region Constructor(s)

        /// <summary>
        /// The parameterless constructor lets Convert build items with an object initializer.
        /// </summary>
        public WorklistItem()
        {
        }

        /// <summary>
        /// Scalars and strings are copied as they are. Actioner and each user get new objects, so
        /// later changes to the copy's nested objects leave the source alone. A null item throws
        /// NullReferenceException.
        /// </summary>
        public WorklistItem(WorklistItem item)
        {
            ActID = item.ActID;
            ActInstDestID = item.ActInstDestID;
            ActInstID = item.ActInstID;
            // With no Actioner on the source, the copy's Actioner stays null.
            if (item.Actioner != null)
                Actioner = new Actioner()
                {
                    ActionerType = item.Actioner.ActionerType,
                    Name = item.Actioner.Name
                };
            ActionerName = item.ActionerName;
            ActionerType = item.ActionerType;
            ActionName = item.ActionName;
            ActivityDisplayName = item.ActivityDisplayName;
            ActivityName = item.ActivityName;
            Destination = item.Destination;
            EventID = item.EventID;
            EventName = item.EventName;
            Folio = item.Folio;
            ID = item.ID;
            ProcessInstanceStatus = item.ProcessInstanceStatus;
            ProcInstID = item.ProcInstID;
            ProcName = item.ProcName;
            StartDate = item.StartDate;
            Status = item.Status;
            // The null-conditional keeps a null user list null. Otherwise ToArray produces a new
            // array of new WorklistUser objects.
            Users = item.Users?.Select(
                u =>
                    new WorklistUser
                    {
                        ActInstID = u.ActInstID,
                        ProcInstID = u.ProcInstID,
                        Status = u.Status,
                        UserName = u.UserName,
                        WorklistItemID = u.WorklistItemID
                    }).ToArray();
        }

        #endregion

        #region Property Setter(s) and Getter(s)

        public int ActID { get; set; }
        public int ActInstDestID { get; set; }
        public int ActInstID { get; set; }
        public Actioner Actioner { get; set; }
        public string ActionerName { get; set; }
        public string ActionerType { get; set; }
        public string ActionName { get; set; }
        public string ActivityName { get; set; }
        public string ActivityDisplayName { get; set; }
        /// <summary>
        /// Static, so it is shared by every instance and not copied by the copy constructor.
        /// </summary>
        public static string AssemblyName { get; set; }
        public string Destination { get; set; }
        public int EventID { get; set; }
        public string EventName { get; set; }
        /// <summary>
        /// Static and shared like AssemblyName. It is not set by Convert or copied.
        /// </summary>
        public static string FilterXML { get; set; }
        public string Folio { get; set; }
        public int ID { get; set; }
        public string ProcessInstanceStatus { get; set; }
        public int ProcInstID { get; set; }
        public string ProcName { get; set; }
        public DateTime StartDate { get; set; }
        public string Status { get; set; }
        public WorklistUser[] Users { get; set; }

        #endregion

        #region Internal member(s)

        /// <summary>
        /// The source's Actioner must be non-null, because ActionerName and ActionerType read it
        /// directly. A null Users list stays null, and otherwise each user is cast to the
        /// management WorklistUser type.
        /// </summary>
        internal static WorklistItem Convert(Management.WorklistItem worklistItem)
        {
            return new WorklistItem()
            {
                ActID = worklistItem.ActID,
                ActInstDestID = worklistItem.ActInstDestID,
                ActInstID = worklistItem.ActInstID,
                Actioner = Actioner.Convert(worklistItem.Actioner),
                ActionerName = worklistItem.Actioner.Name,
                ActionerType = worklistItem.Actioner.ActionerType.ToString(),
                ActionName = worklistItem.ActionName,
                ActivityName = worklistItem.ActivityName,
                ActivityDisplayName = worklistItem.ActivityDisplayName,
                Destination = worklistItem.Destination,
                EventID = worklistItem.EventID,
                EventName = worklistItem.EventName,
                Folio = worklistItem.Folio,
                ID = worklistItem.ID,
                ProcessInstanceStatus = worklistItem.ProcessInstanceStatus.ToString(),
                ProcInstID = worklistItem.ProcInstID,
                ProcName = worklistItem.ProcName,
                StartDate = worklistItem.StartDate,
                Status = worklistItem.Status.ToString(),
                Users = worklistItem.Users == null ? null : WorklistUser.GetEnumerable(worklistItem.Users.Cast<Management.WorklistUser>()).ToArray()
            };
        }

        /// <summary>
        /// Deferred: items are converted only as the caller enumerates. A null sequence throws once
        /// enumeration starts.
        /// </summary>
        internal static IEnumerable<WorklistItem> GetEnumerable(IEnumerable<Management.WorklistItem> worklistItems)
        {
            foreach (var worklistItem in worklistItems)
            {
                yield return Convert(worklistItem);
            }
        }

        /// <summary>
        /// The dictionary uses the default comparer, so keys are case-sensitive: "Folio" gives
        /// [PI].[Folio] and "folio" finds nothing. "ID" maps to the worklist SlotID column and
        /// "Destination" to the actioner-name column. Actioner, ActionerName, ActionName and Users
        /// have no entry.
        /// </summary>
        internal static readonly IDictionary<string, string> PropertyToColumnMappings = new Dictionary<string, string>
        {
            {"ActID", "[A].[ID]"},
            {"ActInstDestID", "[WLH].[ActInstDestID]"},
            {"ActInstID", "[WLH].[ActInstID]"},
            {"ActionerType", "[AS].[ActionerType]"},
            {"ActivityName", "[A].[Name]"},
            {"ActivityDisplayName", "[A].[DisplayName]"},
            {"Destination", "[AS].[ActionerName]"},
            {"EventID", "[E].[ID]"},
            {"EventName", "[E].[Name]"},
            {"Folio", "[PI].[Folio]"},
            {"ID", "[WL].[SlotID]"},
            {"ProcessInstanceStatus", "[PI].[Status]"},
            {"ProcInstID", "[PI].[ID]"},
            {"ProcName", "[PS].[FullName]"},
            {"StartDate", "[WLH].[EIStartDate]"},
            {"Status", "[WL].[Status]"}
        };

        #endregion
    }
}
