/*
 * Supplies the column layout for each reporting method's result table, as pairs of a column name
 * and a CLR type-name string. GetDataTableReturnProps builds a new DataTableProperties on every
 * call and fills it through one string switch with a case per method name; three escalation names
 * share a single case. A name that matches no case, including null, gets the empty collection
 * back. The method reads and writes no fields, so its calls can come in any order and give the
 * same answer for the same name.
 */
using System;

using SourceCode.Hosting.Server.Interfaces;
using SourceCode.HostServerInterfaces;
using SourceCode.Data;
using SourceCode.Data.ExecuteSchemaCommand;
using SourceCode.Data.SecurityLabel;
using SourceCode.Diagnostics;
using SourceCode.Workflow.Client;

using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Server;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Host;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{ 
    public sealed partial class WorkflowReportingService : ServiceAssemblyBase, IHostableType
    {
        /// <summary>
        /// Maps a method name to the column layout of its result table. The result depends only on
        /// methodName. Each call builds a new collection, so a caller may add to or change what it
        /// gets back without affecting later calls. Example: "ListWorkflowStatus" yields two
        /// entries, StatusID (System.Int32) then Status (System.String), while an unlisted name
        /// yields zero entries.
        /// </summary>
        private DataTableProperties GetDataTableReturnProps(string methodName)
        {
            // Created empty before the switch so every path returns a non-null collection,
            // including a name that no case matches. There is no default case, so the unmatched
            // path skips straight to the return.
            var dtProps = new DataTableProperties();

            // C# string switches compare ordinally and case-sensitively, so "listprocesses" or a
            // name with trailing spaces matches nothing and returns an empty list. A null
            // methodName also matches no case rather than throwing.
            switch (methodName)
            {
                // Ten columns per process definition. Within each case, the order of the Add calls
                // is the order of the entries in the returned collection, so inserting a line
                // shifts every later entry by one position. ChangeDate is the only date here.
                // Priority is text, while ExpectedDuration, LogLevel and Version are whole
                // numbers.
                case "ListProcessDefinitions":
                    dtProps.Add(new DataTableProperty("ProcessSetID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ProcessID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("FullName", "System.String"));
                    dtProps.Add(new DataTableProperty("Priority", "System.String"));
                    dtProps.Add(new DataTableProperty("ExpectedDuration", "System.Int32"));
                    dtProps.Add(new DataTableProperty("LogLevel", "System.Int32"));
                    dtProps.Add(new DataTableProperty("BusinessOwner", "System.String"));
                    dtProps.Add(new DataTableProperty("TechnicalOwner", "System.String"));
                    dtProps.Add(new DataTableProperty("Version", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ChangeDate", "System.DateTime"));
                    break;
                // Four columns. The set identifier is spelled ProcSetID here but ProcessSetID in
                // ListProcessDefinitions and ListProcesses. Each case spells out its own names and
                // none are shared, so renaming a column in one case leaves the others unchanged.
                case "ListProcessSets":
                    dtProps.Add(new DataTableProperty("ProcSetID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("FullName", "System.String"));
                    dtProps.Add(new DataTableProperty("ProcessName", "System.String"));
                    dtProps.Add(new DataTableProperty("Folder", "System.String"));
                    break;
                // Five columns. NumberOfInstances and AverageDuration are both declared as
                // System.Int32, so both are described as whole numbers.
                case "ListProcesses":
                    dtProps.Add(new DataTableProperty("ProcessSetID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ProcessName", "System.String"));
                    dtProps.Add(new DataTableProperty("Folder", "System.String"));
                    dtProps.Add(new DataTableProperty("NumberOfInstances", "System.Int32"));
                    dtProps.Add(new DataTableProperty("AverageDuration", "System.Int32"));
                    break;
                // Ten columns that put process identity (ProcID, ProcInstID, ProcName,
                // ProcFullName, Folio) and activity naming (ActName, ActivityDisplayName) on the
                // same entry. StartDate is the only date column.
                case "ListProcessActivityInstances":
                    dtProps.Add(new DataTableProperty("ProcID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ProcInstID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ProcName", "System.String"));
                    dtProps.Add(new DataTableProperty("ProcFullName", "System.String"));
                    dtProps.Add(new DataTableProperty("Folio", "System.String"));
                    dtProps.Add(new DataTableProperty("StartDate", "System.DateTime"));
                    dtProps.Add(new DataTableProperty("Status", "System.String"));
                    dtProps.Add(new DataTableProperty("Duration", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ActName", "System.String"));
                    dtProps.Add(new DataTableProperty("ActivityDisplayName", "System.String"));
                    break;
                // Four columns: two text labels first, then Duration and InstanceCount as
                // System.Int32. The two graph cases that follow end with the same numeric pair in
                // the same positions, so the three lists differ only in their leading text
                // columns.
                case "ListProcessGraph":
                    dtProps.Add(new DataTableProperty("ProcName", "System.String"));
                    dtProps.Add(new DataTableProperty("ProcFullName", "System.String"));
                    dtProps.Add(new DataTableProperty("Duration", "System.Int32"));
                    dtProps.Add(new DataTableProperty("InstanceCount", "System.Int32"));
                    break;
                // Period1 and Period2 are declared as System.String rather than System.DateTime,
                // so the period values in these columns are described as text.
                case "ListIntervalGraph":
                    dtProps.Add(new DataTableProperty("Period1", "System.String"));
                    dtProps.Add(new DataTableProperty("Period2", "System.String"));
                    dtProps.Add(new DataTableProperty("Duration", "System.Int32"));
                    dtProps.Add(new DataTableProperty("InstanceCount", "System.Int32"));
                    break;
                // Ends with the same Duration and InstanceCount pair as the two graph cases above.
                // Its leading text columns are ActivityName and ProcessFullName.
                case "ListActivityGraph":
                    dtProps.Add(new DataTableProperty("ActivityName", "System.String"));
                    dtProps.Add(new DataTableProperty("ProcessFullName", "System.String"));
                    dtProps.Add(new DataTableProperty("Duration", "System.Int32"));
                    dtProps.Add(new DataTableProperty("InstanceCount", "System.Int32"));
                    break;

                #region LISTS and ITEMS

                // Twelve columns, the widest process-instance list. StartDate and FinishDate are
                // both System.DateTime. Status, Priority and ViewFlow are declared as
                // System.String.
                case "ListProcessInstances":
                    dtProps.Add(new DataTableProperty("ProcessSetID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ProcessInstanceID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ProcessName", "System.String"));
                    dtProps.Add(new DataTableProperty("Folder", "System.String"));
                    dtProps.Add(new DataTableProperty("Folio", "System.String"));
                    dtProps.Add(new DataTableProperty("StartDate", "System.DateTime"));
                    dtProps.Add(new DataTableProperty("FinishDate", "System.DateTime"));
                    dtProps.Add(new DataTableProperty("Originator", "System.String"));
                    dtProps.Add(new DataTableProperty("Status", "System.String"));
                    dtProps.Add(new DataTableProperty("Duration", "System.Int32"));
                    dtProps.Add(new DataTableProperty("Priority", "System.String"));
                    dtProps.Add(new DataTableProperty("ViewFlow", "System.String"));
                    break;
                // Ten columns per activity instance. ExpectedDuration and Duration sit side by
                // side as System.Int32. ActivityDisplayName comes last, while ActivityName stays
                // in third position.
                case "ListActivityInstances":
                    dtProps.Add(new DataTableProperty("ProcessInstanceID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ActivityInstanceID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ActivityName", "System.String"));
                    dtProps.Add(new DataTableProperty("StartDate", "System.DateTime"));
                    dtProps.Add(new DataTableProperty("FinishDate", "System.DateTime"));
                    dtProps.Add(new DataTableProperty("Priority", "System.String"));
                    dtProps.Add(new DataTableProperty("Status", "System.String"));
                    dtProps.Add(new DataTableProperty("ExpectedDuration", "System.Int32"));
                    dtProps.Add(new DataTableProperty("Duration", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ActivityDisplayName", "System.String"));
                    break;
                // Eleven columns per event instance. ActivityName and ActivityDisplayName are
                // appended after Duration as the last two entries, rather than placed next to
                // EventName.
                case "ListEventInstances":
                    dtProps.Add(new DataTableProperty("ProcessInstanceID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ActivityInstanceID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("EventName", "System.String"));
                    dtProps.Add(new DataTableProperty("StartDate", "System.DateTime"));
                    dtProps.Add(new DataTableProperty("FinishDate", "System.DateTime"));
                    dtProps.Add(new DataTableProperty("Destination", "System.String"));
                    dtProps.Add(new DataTableProperty("Priority", "System.String"));
                    dtProps.Add(new DataTableProperty("Status", "System.String"));
                    dtProps.Add(new DataTableProperty("Duration", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ActivityName", "System.String"));
                    dtProps.Add(new DataTableProperty("ActivityDisplayName", "System.String"));
                    break;
                // Four columns: ProcessName, ProcessInstanceID, then a DataName/DataValue pair.
                // Both members of the pair are text, so values of any kind are described as
                // strings.
                case "ListProcessData":
                    dtProps.Add(new DataTableProperty("ProcessName", "System.String"));
                    dtProps.Add(new DataTableProperty("ProcessInstanceID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("DataName", "System.String"));
                    dtProps.Add(new DataTableProperty("DataValue", "System.String"));
                    break;
                // Same layout as ListProcessData, with the pair renamed to XMLName and XMLValue.
                // The two cases are written out separately, so a change to one is not carried over
                // to the other.
                case "ListProcessXML":
                    dtProps.Add(new DataTableProperty("ProcessName", "System.String"));
                    dtProps.Add(new DataTableProperty("ProcessInstanceID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("XMLName", "System.String"));
                    dtProps.Add(new DataTableProperty("XMLValue", "System.String"));
                    break;
                // Six columns. The first identifier is ActivityInstanceDestinationID.
                // ListActivitySlotData below is identical except that its first column is
                // ActivityInstanceSlotID.
                case "ListActivityData":
                    dtProps.Add(new DataTableProperty("ActivityInstanceDestinationID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ActivityInstanceID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ProcessInstanceID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("Destination", "System.String"));
                    dtProps.Add(new DataTableProperty("DataName", "System.String"));
                    dtProps.Add(new DataTableProperty("DataValue", "System.String"));
                    break;
                // Slot variant of ListActivityData: the same six columns in the same order, with
                // only the first name changed.
                case "ListActivitySlotData":
                    dtProps.Add(new DataTableProperty("ActivityInstanceSlotID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ActivityInstanceID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ProcessInstanceID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("Destination", "System.String"));
                    dtProps.Add(new DataTableProperty("DataName", "System.String"));
                    dtProps.Add(new DataTableProperty("DataValue", "System.String"));
                    break;
                // The first four entries match ListActivityData, and the last two are XMLName and
                // XMLValue in place of DataName and DataValue.
                case "ListActivityXML":
                    dtProps.Add(new DataTableProperty("ActivityInstanceDestinationID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ActivityInstanceID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ProcessInstanceID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("Destination", "System.String"));
                    dtProps.Add(new DataTableProperty("XMLName", "System.String"));
                    dtProps.Add(new DataTableProperty("XMLValue", "System.String"));
                    break;
                // Combines the slot and XML variants. It starts with ActivityInstanceSlotID like
                // ListActivitySlotData and ends with XMLName and XMLValue like ListActivityXML.
                case "ListActivitySlotXML":
                    dtProps.Add(new DataTableProperty("ActivityInstanceSlotID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ActivityInstanceID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ProcessInstanceID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("Destination", "System.String"));
                    dtProps.Add(new DataTableProperty("XMLName", "System.String"));
                    dtProps.Add(new DataTableProperty("XMLValue", "System.String"));
                    break;
                // Sixteen columns, the longest list in the method. It mixes the destination's own
                // timing (StartDate, FinishDate, Duration, ExpectedDuration) with process context
                // (ProcessName, ProcessFolder, Folio). It ends with ActivityID, FinalAction and
                // ActivityDisplayName.
                case "ListActivityInstanceDestinations":
                    dtProps.Add(new DataTableProperty("ActivityInstanceDestinationID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ActivityName", "System.String"));
                    dtProps.Add(new DataTableProperty("ActivityInstanceID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ProcessInstanceID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("Destination", "System.String"));
                    dtProps.Add(new DataTableProperty("StartDate", "System.DateTime"));
                    dtProps.Add(new DataTableProperty("FinishDate", "System.DateTime"));
                    dtProps.Add(new DataTableProperty("Status", "System.String"));
                    dtProps.Add(new DataTableProperty("Duration", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ProcessName", "System.String"));
                    dtProps.Add(new DataTableProperty("ProcessFolder", "System.String"));
                    dtProps.Add(new DataTableProperty("Folio", "System.String"));
                    dtProps.Add(new DataTableProperty("ExpectedDuration", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ActivityID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("FinalAction", "System.String"));
                    dtProps.Add(new DataTableProperty("ActivityDisplayName", "System.String"));
                    break;
                // Six audit columns. This case uses the short name ProcInstID where
                // ListProcessData uses ProcessInstanceID, so the two lists name the instance
                // identifier differently. DateChanged is the only date.
                case "ListProcessDataAudit":
                    dtProps.Add(new DataTableProperty("ProcessName", "System.String"));
                    dtProps.Add(new DataTableProperty("ProcInstID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("DataName", "System.String"));
                    dtProps.Add(new DataTableProperty("Destination", "System.String"));
                    dtProps.Add(new DataTableProperty("CurrentValue", "System.String"));
                    dtProps.Add(new DataTableProperty("DateChanged", "System.DateTime"));
                    break;
                // Seven columns. The list starts with the short identifiers ActDestID, ActInstID
                // and ProcInstID. It then repeats the last four columns of ListProcessDataAudit in
                // the same order.
                case "ListActivityDataAudit":
                    dtProps.Add(new DataTableProperty("ActDestID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ActInstID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ProcInstID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("DataName", "System.String"));
                    dtProps.Add(new DataTableProperty("Destination", "System.String"));
                    dtProps.Add(new DataTableProperty("CurrentValue", "System.String"));
                    dtProps.Add(new DataTableProperty("DateChanged", "System.DateTime"));
                    break;
                // Six columns. UserName, Date and AuditDescription describe one audit entry, and
                // Date is the only System.DateTime.
                case "ListProcessInstanceAudit":
                    dtProps.Add(new DataTableProperty("ProcName", "System.String"));
                    dtProps.Add(new DataTableProperty("ProcInstID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("Folio", "System.String"));
                    dtProps.Add(new DataTableProperty("UserName", "System.String"));
                    dtProps.Add(new DataTableProperty("Date", "System.DateTime"));
                    dtProps.Add(new DataTableProperty("AuditDescription", "System.String"));
                    break;
                // Eight columns. This is the ListProcessInstanceAudit set reordered to lead with
                // ProcInstID and extended with ActInstID and ActName.
                case "ListActivityInstanceAudit":
                    dtProps.Add(new DataTableProperty("ProcInstID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ActInstID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ProcName", "System.String"));
                    dtProps.Add(new DataTableProperty("ActName", "System.String"));
                    dtProps.Add(new DataTableProperty("Folio", "System.String"));
                    dtProps.Add(new DataTableProperty("UserName", "System.String"));
                    dtProps.Add(new DataTableProperty("Date", "System.DateTime"));
                    dtProps.Add(new DataTableProperty("AuditDescription", "System.String"));
                    break;
                // Eight columns. Name, Location and Value are all text. Date is placed last here,
                // unlike the audit lists above, where AuditDescription follows it.
                case "ListProcessInstanceXMLAudit":
                    dtProps.Add(new DataTableProperty("ProcName", "System.String"));
                    dtProps.Add(new DataTableProperty("ProcInstID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("Name", "System.String"));
                    dtProps.Add(new DataTableProperty("Folio", "System.String"));
                    dtProps.Add(new DataTableProperty("UserName", "System.String"));
                    dtProps.Add(new DataTableProperty("Location", "System.String"));
                    dtProps.Add(new DataTableProperty("Value", "System.String"));
                    dtProps.Add(new DataTableProperty("Date", "System.DateTime"));
                    break;
                // Nine columns. This is the ListProcessInstanceXMLAudit layout with ActInstID
                // inserted as the third entry, so every later entry sits one position further
                // along.
                case "ListActivityInstanceXMLAudit":
                    dtProps.Add(new DataTableProperty("ProcName", "System.String"));
                    dtProps.Add(new DataTableProperty("ProcInstID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ActInstID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("Name", "System.String"));
                    dtProps.Add(new DataTableProperty("Folio", "System.String"));
                    dtProps.Add(new DataTableProperty("UserName", "System.String"));
                    dtProps.Add(new DataTableProperty("Location", "System.String"));
                    dtProps.Add(new DataTableProperty("Value", "System.String"));
                    dtProps.Add(new DataTableProperty("Date", "System.DateTime"));
                    break;
                // Three method names share this one list through stacked case labels, so any
                // column added here appears in the results for all three escalation names. To give
                // one of them a different layout, its label must move to its own case with its own
                // break.
                case "ListActivityEscalationData":
                case "ListEventEscalationData":
                case "ListProcessEscalationData":
                    // ExecutionDate comes first. The ten entries include both instance identifiers
                    // (ProcInstID, ActInstID) and definition identifiers (ProcID, ActID).
                    dtProps.Add(new DataTableProperty("ExecutionDate", "System.DateTime"));
                    dtProps.Add(new DataTableProperty("ProcInstID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ActInstID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("EscalationName", "System.String"));
                    dtProps.Add(new DataTableProperty("ProcID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ActID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ProcName", "System.String"));
                    dtProps.Add(new DataTableProperty("ActName", "System.String"));
                    dtProps.Add(new DataTableProperty("Folio", "System.String"));
                    dtProps.Add(new DataTableProperty("ActivityDisplayName", "System.String"));
                    break;
                // Eight columns. Compared with the shared escalation list above, this one leaves
                // out ProcID and ActivityDisplayName, uses ProcessName and ActivityName instead of
                // ProcName and ActName, and moves EscalationName to the end.
                case "ListEscalationData":
                    dtProps.Add(new DataTableProperty("ExecutionDate", "System.DateTime"));
                    dtProps.Add(new DataTableProperty("ProcInstID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ActInstID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ActID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ProcessName", "System.String"));
                    dtProps.Add(new DataTableProperty("ActivityName", "System.String"));
                    dtProps.Add(new DataTableProperty("Folio", "System.String"));
                    dtProps.Add(new DataTableProperty("EscalationName", "System.String"));
                    break;
                // Nine columns summarising one process. They hold a count and a Duration, then
                // best and worst entries each as a name plus a System.Int32 time, with AvgTime
                // last.
                case "ListProcessStatistics":
                    dtProps.Add(new DataTableProperty("ProcessName", "System.String"));
                    dtProps.Add(new DataTableProperty("Instances", "System.Int32"));
                    dtProps.Add(new DataTableProperty("Duration", "System.Int32"));
                    dtProps.Add(new DataTableProperty("Folder", "System.String"));
                    dtProps.Add(new DataTableProperty("BestName", "System.String"));
                    dtProps.Add(new DataTableProperty("BestTime", "System.Int32"));
                    dtProps.Add(new DataTableProperty("WorstName", "System.String"));
                    dtProps.Add(new DataTableProperty("WorstTime", "System.Int32"));
                    dtProps.Add(new DataTableProperty("AvgTime", "System.Int32"));
                    break;
                // Five columns. Status is declared as System.Int32 in this case, while the other
                // cases with a Status column declare it as System.String. The returned entry
                // carries the type given here.
                case "ListProcessStatisticGraph":
                    dtProps.Add(new DataTableProperty("DateValue", "System.String"));
                    dtProps.Add(new DataTableProperty("Duration", "System.Int32"));
                    dtProps.Add(new DataTableProperty("Instances", "System.Int32"));
                    dtProps.Add(new DataTableProperty("MaxValue", "System.Int32"));
                    dtProps.Add(new DataTableProperty("Status", "System.Int32"));
                    break;
                // Eleven columns, added in alphabetical order of name, unlike
                // ListProcessStatistics, which groups them by meaning. It adds BestFolder and
                // WorstFolder to the best and worst name/time pairs.
                case "ListActivityStatistics":
                    dtProps.Add(new DataTableProperty("AvgTime", "System.Int32"));
                    dtProps.Add(new DataTableProperty("BestFolder", "System.String"));
                    dtProps.Add(new DataTableProperty("BestName", "System.String"));
                    dtProps.Add(new DataTableProperty("BestTime", "System.Int32"));
                    dtProps.Add(new DataTableProperty("Duration", "System.Int32"));
                    dtProps.Add(new DataTableProperty("Folder", "System.String"));
                    dtProps.Add(new DataTableProperty("Instances", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ProcessName", "System.String"));
                    dtProps.Add(new DataTableProperty("WorstFolder", "System.String"));
                    dtProps.Add(new DataTableProperty("WorstName", "System.String"));
                    dtProps.Add(new DataTableProperty("WorstTime", "System.Int32"));
                    break;
                // Five columns. FullName and ActivityDisplayName follow the numeric pair Duration
                // and Instances.
                case "ListActivityStatisticsGraph":
                    dtProps.Add(new DataTableProperty("ActivityName", "System.String"));
                    dtProps.Add(new DataTableProperty("Duration", "System.Int32"));
                    dtProps.Add(new DataTableProperty("Instances", "System.Int32"));
                    dtProps.Add(new DataTableProperty("FullName", "System.String"));
                    dtProps.Add(new DataTableProperty("ActivityDisplayName", "System.String"));
                    break;
                // Eleven columns with the same names and types as ListActivityStatistics. Here
                // they are grouped by meaning rather than sorted, so entry positions differ
                // between the two lists even though the set of names is the same.
                case "ListUserPerformance":
                    dtProps.Add(new DataTableProperty("ProcessName", "System.String"));
                    dtProps.Add(new DataTableProperty("Instances", "System.Int32"));
                    dtProps.Add(new DataTableProperty("Duration", "System.Int32"));
                    dtProps.Add(new DataTableProperty("Folder", "System.String"));
                    dtProps.Add(new DataTableProperty("BestName", "System.String"));
                    dtProps.Add(new DataTableProperty("BestFolder", "System.String"));
                    dtProps.Add(new DataTableProperty("BestTime", "System.Int32"));
                    dtProps.Add(new DataTableProperty("WorstName", "System.String"));
                    dtProps.Add(new DataTableProperty("WorstFolder", "System.String"));
                    dtProps.Add(new DataTableProperty("WorstTime", "System.Int32"));
                    dtProps.Add(new DataTableProperty("AvgTime", "System.Int32"));
                    break;
                // Five columns. DestUser is the text label, followed by Duration, Instances and
                // MaxValue as System.Int32. This is the same numeric trio that
                // ListProcessStatisticGraph places after its DateValue.
                case "ListUserPerformanceGraph":
                    dtProps.Add(new DataTableProperty("DestUser", "System.String"));
                    dtProps.Add(new DataTableProperty("Duration", "System.Int32"));
                    dtProps.Add(new DataTableProperty("Instances", "System.Int32"));
                    dtProps.Add(new DataTableProperty("MaxValue", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ActivityDisplayName", "System.String"));
                    break;
                // Five columns: ProcessName, then Duration and Instances, then Folder and FullName
                // as text.
                case "ListProcessInformation":
                    dtProps.Add(new DataTableProperty("ProcessName", "System.String"));
                    dtProps.Add(new DataTableProperty("Duration", "System.Int32"));
                    dtProps.Add(new DataTableProperty("Instances", "System.Int32"));
                    dtProps.Add(new DataTableProperty("Folder", "System.String"));
                    dtProps.Add(new DataTableProperty("FullName", "System.String"));
                    break;
                // Three columns per activity: the ProcID it belongs to, its ActivityName and its
                // ActivityDisplayName.
                case "ListProcessActivities":
                    dtProps.Add(new DataTableProperty("ProcID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ActivityName", "System.String"));
                    dtProps.Add(new DataTableProperty("ActivityDisplayName", "System.String"));
                    break;
                // A single System.Int32 column, ProcCount, so the returned collection holds
                // exactly one entry for this name.
                case "ListProcessVersionCount":
                    dtProps.Add(new DataTableProperty("ProcCount", "System.Int32"));
                    break;
                // Five columns grouping workload by user, process and activity. InstanceCount is
                // the only count.
                case "ListUserWorkload":
                    dtProps.Add(new DataTableProperty("UserName", "System.String"));
                    dtProps.Add(new DataTableProperty("ProcessName", "System.String"));
                    dtProps.Add(new DataTableProperty("ActID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ActivityName", "System.String"));
                    dtProps.Add(new DataTableProperty("InstanceCount", "System.Int32"));
                    break;
                // Eight columns per work item. DateDiff is declared as System.Decimal, the only
                // decimal in this list, while WorklistItem is a System.Int32 identifier.
                case "ListUserWorkloadDetail":
                    dtProps.Add(new DataTableProperty("ProcInstID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("UserName", "System.String"));
                    dtProps.Add(new DataTableProperty("WorklistItem", "System.Int32"));
                    dtProps.Add(new DataTableProperty("Folio", "System.String"));
                    dtProps.Add(new DataTableProperty("Status", "System.String"));
                    dtProps.Add(new DataTableProperty("StartDate", "System.DateTime"));
                    dtProps.Add(new DataTableProperty("FinishDate", "System.DateTime"));
                    dtProps.Add(new DataTableProperty("DateDiff", "System.Decimal"));
                    break;
                // Three columns. Direction is a System.Int32 and Destination is text, followed by
                // InstanceCount.
                case "ListUserWorkloadMeasure":
                    dtProps.Add(new DataTableProperty("Direction", "System.Int32"));
                    dtProps.Add(new DataTableProperty("Destination", "System.String"));
                    dtProps.Add(new DataTableProperty("InstanceCount", "System.Int32"));
                    break;
                // Nine columns for the daily performance view, with Day as a System.DateTime. The
                // Week, Month and Year variants below keep the same nine-entry layout but declare
                // the period column differently: Week as System.String, Month and Year as
                // System.Int32. Only the fourth entry changes between them.
                case "ListProcessPerformanceDayOnDay":
                    dtProps.Add(new DataTableProperty("ProcSetID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("Folder", "System.String"));
                    dtProps.Add(new DataTableProperty("ProcessName", "System.String"));
                    dtProps.Add(new DataTableProperty("Day", "System.DateTime"));
                    dtProps.Add(new DataTableProperty("ExpectedDuration", "System.Int32"));
                    dtProps.Add(new DataTableProperty("MinDuration", "System.Int32"));
                    dtProps.Add(new DataTableProperty("MaxDuration", "System.Int32"));
                    dtProps.Add(new DataTableProperty("AvgDuration", "System.Int32"));
                    dtProps.Add(new DataTableProperty("Status", "System.String"));
                    break;
                // Eleven columns per activity destination. The four duration columns are
                // System.Decimal here, whereas the process-level DayOnDay list declares them
                // System.Int32. The same column names therefore carry different types depending on
                // the case.
                case "ListProcessPerformanceDayOnDayActivity":
                    dtProps.Add(new DataTableProperty("ProcSetID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ProcessName", "System.String"));
                    dtProps.Add(new DataTableProperty("ActID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ActivityName", "System.String"));
                    dtProps.Add(new DataTableProperty("ActInstDestID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("Destination", "System.String"));
                    dtProps.Add(new DataTableProperty("ExpectedDuration", "System.Decimal"));
                    dtProps.Add(new DataTableProperty("MinDuration", "System.Decimal"));
                    dtProps.Add(new DataTableProperty("MaxDuration", "System.Decimal"));
                    dtProps.Add(new DataTableProperty("AvgDuration", "System.Decimal"));
                    dtProps.Add(new DataTableProperty("ActivityDisplayName", "System.String"));
                    break;
                // Weekly process view. It is identical to ListProcessPerformanceDayOnDay except
                // that the fourth entry is Week, declared as System.String.
                case "ListProcessPerformanceWeekOnWeek":
                    dtProps.Add(new DataTableProperty("ProcSetID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("Folder", "System.String"));
                    dtProps.Add(new DataTableProperty("ProcessName", "System.String"));
                    dtProps.Add(new DataTableProperty("Week", "System.String"));
                    dtProps.Add(new DataTableProperty("ExpectedDuration", "System.Int32"));
                    dtProps.Add(new DataTableProperty("MinDuration", "System.Int32"));
                    dtProps.Add(new DataTableProperty("MaxDuration", "System.Int32"));
                    dtProps.Add(new DataTableProperty("AvgDuration", "System.Int32"));
                    dtProps.Add(new DataTableProperty("Status", "System.String"));
                    break;
                // Weekly activity view with the same eleven entries and types as
                // ListProcessPerformanceDayOnDayActivity. The activity variants have no period
                // column.
                case "ListProcessPerformanceWeekOnWeekActivity":
                    dtProps.Add(new DataTableProperty("ProcSetID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ProcessName", "System.String"));
                    dtProps.Add(new DataTableProperty("ActID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ActivityName", "System.String"));
                    dtProps.Add(new DataTableProperty("ActInstDestID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("Destination", "System.String"));
                    dtProps.Add(new DataTableProperty("ExpectedDuration", "System.Decimal"));
                    dtProps.Add(new DataTableProperty("MinDuration", "System.Decimal"));
                    dtProps.Add(new DataTableProperty("MaxDuration", "System.Decimal"));
                    dtProps.Add(new DataTableProperty("AvgDuration", "System.Decimal"));
                    dtProps.Add(new DataTableProperty("ActivityDisplayName", "System.String"));
                    break;
                // Monthly process view. Month is a System.Int32 in fourth position, surrounded by
                // the same entries as the daily and weekly views.
                case "ListProcessPerformanceMonthOnMonth":
                    dtProps.Add(new DataTableProperty("ProcSetID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("Folder", "System.String"));
                    dtProps.Add(new DataTableProperty("ProcessName", "System.String"));
                    dtProps.Add(new DataTableProperty("Month", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ExpectedDuration", "System.Int32"));
                    dtProps.Add(new DataTableProperty("MinDuration", "System.Int32"));
                    dtProps.Add(new DataTableProperty("MaxDuration", "System.Int32"));
                    dtProps.Add(new DataTableProperty("AvgDuration", "System.Int32"));
                    dtProps.Add(new DataTableProperty("Status", "System.String"));
                    break;
                // Monthly activity view with the same eleven entries as the daily and weekly
                // activity lists, decimal duration types included.
                case "ListProcessPerformanceMonthOnMonthActivity":
                    dtProps.Add(new DataTableProperty("ProcSetID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ProcessName", "System.String"));
                    dtProps.Add(new DataTableProperty("ActID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ActivityName", "System.String"));
                    dtProps.Add(new DataTableProperty("ActInstDestID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("Destination", "System.String"));
                    dtProps.Add(new DataTableProperty("ExpectedDuration", "System.Decimal"));
                    dtProps.Add(new DataTableProperty("MinDuration", "System.Decimal"));
                    dtProps.Add(new DataTableProperty("MaxDuration", "System.Decimal"));
                    dtProps.Add(new DataTableProperty("AvgDuration", "System.Decimal"));
                    dtProps.Add(new DataTableProperty("ActivityDisplayName", "System.String"));
                    break;
                // Nine detail columns. Its first seven entries match the daily and weekly detail
                // lists below. It also carries a Week column as System.String just before
                // Duration, which those two lists do not have.
                case "ListProcessPerformanceMonthOnMonthDetail":
                    dtProps.Add(new DataTableProperty("Folio", "System.String"));
                    dtProps.Add(new DataTableProperty("EventName", "System.String"));
                    dtProps.Add(new DataTableProperty("Status", "System.String"));
                    dtProps.Add(new DataTableProperty("StartDate", "System.DateTime"));
                    dtProps.Add(new DataTableProperty("FinishDate", "System.DateTime"));
                    dtProps.Add(new DataTableProperty("ProcInstID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("WorklistID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("Week", "System.String"));
                    dtProps.Add(new DataTableProperty("Duration", "System.Int32"));
                    break;
                // Yearly process view. Year is a System.Int32 in fourth position, and the other
                // eight entries match the other process performance views.
                case "ListProcessPerformanceYearOnYear":
                    dtProps.Add(new DataTableProperty("ProcSetID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("Folder", "System.String"));
                    dtProps.Add(new DataTableProperty("ProcessName", "System.String"));
                    dtProps.Add(new DataTableProperty("Year", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ExpectedDuration", "System.Int32"));
                    dtProps.Add(new DataTableProperty("MinDuration", "System.Int32"));
                    dtProps.Add(new DataTableProperty("MaxDuration", "System.Int32"));
                    dtProps.Add(new DataTableProperty("AvgDuration", "System.Int32"));
                    dtProps.Add(new DataTableProperty("Status", "System.String"));
                    break;
                // Ten entries, matching the first ten of the other activity performance lists. It
                // ends at AvgDuration, so ActivityDisplayName, which closes the daily, weekly and
                // monthly activity lists, is not part of this one.
                case "ListProcessPerformanceYearOnYearActivity":
                    dtProps.Add(new DataTableProperty("ProcSetID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ProcessName", "System.String"));
                    dtProps.Add(new DataTableProperty("ActID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("ActivityName", "System.String"));
                    dtProps.Add(new DataTableProperty("ActInstDestID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("Destination", "System.String"));
                    dtProps.Add(new DataTableProperty("ExpectedDuration", "System.Decimal"));
                    dtProps.Add(new DataTableProperty("MinDuration", "System.Decimal"));
                    dtProps.Add(new DataTableProperty("MaxDuration", "System.Decimal"));
                    dtProps.Add(new DataTableProperty("AvgDuration", "System.Decimal"));
                    break;
                // Eight detail columns: the common seven (Folio through WorklistID) followed by
                // Duration, with no period column.
                case "ListProcessPerformanceDayOnDayDetail":
                    dtProps.Add(new DataTableProperty("Folio", "System.String"));
                    dtProps.Add(new DataTableProperty("EventName", "System.String"));
                    dtProps.Add(new DataTableProperty("Status", "System.String"));
                    dtProps.Add(new DataTableProperty("StartDate", "System.DateTime"));
                    dtProps.Add(new DataTableProperty("FinishDate", "System.DateTime"));
                    dtProps.Add(new DataTableProperty("ProcInstID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("WorklistID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("Duration", "System.Int32"));
                    break;
                // Same eight entries in the same order as ListProcessPerformanceDayOnDayDetail. It
                // is a separate case, so editing one list leaves the other as it is.
                case "ListProcessPerformanceWeekOnWeekDetail":
                    dtProps.Add(new DataTableProperty("Folio", "System.String"));
                    dtProps.Add(new DataTableProperty("EventName", "System.String"));
                    dtProps.Add(new DataTableProperty("Status", "System.String"));
                    dtProps.Add(new DataTableProperty("StartDate", "System.DateTime"));
                    dtProps.Add(new DataTableProperty("FinishDate", "System.DateTime"));
                    dtProps.Add(new DataTableProperty("ProcInstID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("WorklistID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("Duration", "System.Int32"));
                    break;
                // Nine entries: the common seven, then Month as System.Int32, then Duration. The
                // monthly detail list places Week in that same eighth position.
                case "ListProcessPerformanceYearOnYearDetail":
                    dtProps.Add(new DataTableProperty("Folio", "System.String"));
                    dtProps.Add(new DataTableProperty("EventName", "System.String"));
                    dtProps.Add(new DataTableProperty("Status", "System.String"));
                    dtProps.Add(new DataTableProperty("StartDate", "System.DateTime"));
                    dtProps.Add(new DataTableProperty("FinishDate", "System.DateTime"));
                    dtProps.Add(new DataTableProperty("ProcInstID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("WorklistID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("Month", "System.Int32"));
                    dtProps.Add(new DataTableProperty("Duration", "System.Int32"));
                    break;
                // Five generic columns. Column1ID and Column2ID are declared as System.String, not
                // as integers, and Count is System.Decimal.
                case "ListWorklistStatistics":
                    dtProps.Add(new DataTableProperty("Column1", "System.String"));
                    dtProps.Add(new DataTableProperty("Column1ID", "System.String"));
                    dtProps.Add(new DataTableProperty("Column2", "System.String"));
                    dtProps.Add(new DataTableProperty("Column2ID", "System.String"));
                    dtProps.Add(new DataTableProperty("Count", "System.Decimal"));
                    break;
                // Seven columns: three text grouping levels, then Folio, StartDate and EndDate,
                // and Duration as System.Decimal. The closing date is named EndDate here, while
                // the other cases name it FinishDate.
                case "ListWorklistStatisticsItems":
                    dtProps.Add(new DataTableProperty("Grouping1", "System.String"));
                    dtProps.Add(new DataTableProperty("Grouping2", "System.String"));
                    dtProps.Add(new DataTableProperty("Grouping3", "System.String"));
                    dtProps.Add(new DataTableProperty("Folio", "System.String"));
                    dtProps.Add(new DataTableProperty("StartDate", "System.DateTime"));
                    dtProps.Add(new DataTableProperty("EndDate", "System.DateTime"));
                    dtProps.Add(new DataTableProperty("Duration", "System.Decimal"));
                    break;
                // Lookup list of two columns: a System.Int32 StatusID and its Status text.
                case "ListWorkflowStatus":
                    dtProps.Add(new DataTableProperty("StatusID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("Status", "System.String"));
                    break;
                // Lookup list pairing a System.Int32 key with a Priority label. The key column is
                // named plain ID, unlike StatusID in the case above.
                case "ListWorkflowPriority":
                    dtProps.Add(new DataTableProperty("ID", "System.Int32"));
                    dtProps.Add(new DataTableProperty("Priority", "System.String"));
                    break;
                #endregion
                // The region directives only fold code in an editor and do not affect matching, so
                // this case is reached like any other. It holds a single ProcInstID column of type
                // System.Int32.
                case "ListProcessInstanceIDs":
                    dtProps.Add(new DataTableProperty("ProcInstID", "System.Int32"));
                    break;
                // Same single ProcInstID entry as ListProcessInstanceIDs, but in a separate case.
                // The returned collections are equal in content, and each call still gets its own
                // instance.
                case "ListPrimaryProcessInstanceIDs":
                    dtProps.Add(new DataTableProperty("ProcInstID", "System.Int32"));
                    break;
                // One text column, ProcInstIDsString, so the result is described as a single
                // string column rather than one integer column per ID.
                case "ProcessInstanceIDsString":
                    dtProps.Add(new DataTableProperty("ProcInstIDsString", "System.String"));
                    break;
                // Same single text column as ProcessInstanceIDsString, under its own case label.
                case "PrimaryProcessInstanceIDsString":
                    dtProps.Add(new DataTableProperty("ProcInstIDsString", "System.String"));
                    break;
            }

            // Returns the filled collection, or the empty one created at the start when no case
            // matched. No exception is raised for an unknown name, so zero entries is the only
            // sign of one.
            return dtProps;
        }
    }
}
