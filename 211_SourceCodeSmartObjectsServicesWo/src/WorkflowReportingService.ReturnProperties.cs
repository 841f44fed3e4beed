/*
 * Supplies return-column metadata for the workflow reporting service, keyed by method name.
 * GetReturnProps maps each reporting method name it knows to a fixed list of return property
 * names, built fresh on every call, so callers get their own collection. GetDataTableReturnProps
 * starts from the data table properties for a method name and keeps only those whose names the
 * matching method on a given ServiceObject also exposes as parameters. Both methods take only
 * their arguments as input and share no state with each other or the class.
 */
using System;
using System.Data;
using System.Linq;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    /// <summary>
    /// Service Class
    /// </summary>
    public sealed partial class WorkflowReportingService : ServiceAssemblyBase, IHostableType
    {
        /// <summary>
        /// Builds a new ReturnProperties holding the column names for methodName by walking one
        /// switch. Each case adds its names and breaks, so exactly one list, or none, is produced.
        /// Example: "ListWorkflowStatus" yields StatusID and Status, while "listworkflowstatus"
        /// yields nothing, because string cases match exactly, letter case included.
        /// </summary>
        private ReturnProperties GetReturnProps(string methodName)
        {
            // Created before the switch so that a name with no matching case still returns this
            // empty, non-null collection instead of null.
            ReturnProperties ret = new ReturnProperties();
            // There is no default branch, so an unknown name falls through and returns the empty
            // collection; no exception is thrown. A null methodName matches no constant case in
            // C#, so it also returns empty. Neighbouring methods often spell the same idea
            // differently (ProcInstID, ProcessInstanceID; ActName, ActivityName), so names must be
            // copied exactly when adding a case.
            switch (methodName)
            {
                // Ten names, using the short spellings ProcID, ProcInstID and ActName, unlike the
                // "All" variant that follows.
                case "ListProcessActivityInstances":
                    ret.Add("ProcID");
                    ret.Add("ProcInstID");
                    ret.Add("ProcName");
                    ret.Add("ProcFullName");
                    ret.Add("Folio");
                    ret.Add("StartDate");
                    ret.Add("Status");
                    ret.Add("ActName");
                    ret.Add("Duration");
                    ret.Add("ActivityDisplayName");
                    break;
                // Twelve names; unlike the case above it uses ProcessInstanceID and ActivityName,
                // has no ProcID, and adds Priority, Originator and ViewFlow.
                case "ListProcessActivityInstancesAll":
                    ret.Add("ProcessInstanceID");
                    ret.Add("ProcName");
                    ret.Add("ProcFullName");
                    ret.Add("Folio");
                    ret.Add("StartDate");
                    ret.Add("Status");
                    ret.Add("Priority");
                    ret.Add("ActivityName");
                    ret.Add("Duration");
                    ret.Add("Originator");
                    ret.Add("ViewFlow");
                    ret.Add("ActivityDisplayName");
                    break;
                // The same four names, in the same order, as the ListProcessGraph case: ProcName,
                // ProcFullName, Duration, InstanceCount.
                case "ListProcessActivityInstancesAllGraph":
                    ret.Add("ProcName");
                    ret.Add("ProcFullName");
                    ret.Add("Duration");
                    ret.Add("InstanceCount");
                    break;
                // Same shape as ListActivityGraph, except this case spells the activity column
                // ActivityName where that one uses ActName.
                case "ListActivityInstancesAllGraph":
                    ret.Add("ActivityName");
                    ret.Add("ProcFullName");
                    ret.Add("Duration");
                    ret.Add("InstanceCount");
                    ret.Add("ActivityDisplayName");
                    break;
                // Extends the four process graph names with Measure and seven time-part names from
                // Hour to Year, twelve names in all.
                case "ListProcessActivityInstancesAllGraphDuration":
                    ret.Add("ProcName");
                    ret.Add("ProcFullName");
                    ret.Add("Duration");
                    ret.Add("InstanceCount");
                    ret.Add("Measure");
                    ret.Add("Hour");
                    ret.Add("Day");
                    ret.Add("DayYear");
                    ret.Add("Week");
                    ret.Add("Month");
                    ret.Add("Quarter");
                    ret.Add("Year");
                    break;
                case "ListProcessGraph":
                    ret.Add("ProcName");
                    ret.Add("ProcFullName");
                    ret.Add("Duration");
                    ret.Add("InstanceCount");
                    break;
                // Replaces the process name columns of the other graph cases with Period1 and
                // Period2, keeping Duration and InstanceCount.
                case "ListIntervalGraph":
                    ret.Add("Period1");
                    ret.Add("Period2");
                    ret.Add("Duration");
                    ret.Add("InstanceCount");
                    break;
                case "ListActivityGraph":
                    ret.Add("ActName");
                    ret.Add("ProcFullName");
                    ret.Add("Duration");
                    ret.Add("InstanceCount");
                    ret.Add("ActivityDisplayName");
                    break;
                // Ten definition columns; note the spelling ProcessSetID here versus ProcSetID in
                // ListProcessSets.
                case "ListProcessDefinitions":
                    ret.Add("ProcessSetID");
                    ret.Add("ProcessID");
                    ret.Add("FullName");
                    ret.Add("Priority");
                    ret.Add("ExpectedDuration");
                    ret.Add("LogLevel");
                    ret.Add("BusinessOwner");
                    ret.Add("TechnicalOwner");
                    ret.Add("Version");
                    ret.Add("ChangeDate");
                    break;
                // Uses ProcSetID, while ListProcesses and ListProcessInstances use ProcessSetID
                // for what is named the same way.
                case "ListProcessSets":
                    ret.Add("ProcSetID");
                    ret.Add("FullName");
                    ret.Add("ProcessName");
                    ret.Add("Folder");
                    break;
                case "ListProcesses":
                    ret.Add("ProcessSetID");
                    ret.Add("ProcessName");
                    ret.Add("Folder");
                    ret.Add("NumberOfInstances");
                    ret.Add("AverageDuration");
                    break;
                // Twelve names, including both StartDate and FinishDate as well as Originator and
                // ViewFlow.
                case "ListProcessInstances":
                    ret.Add("ProcessSetID");
                    ret.Add("ProcessInstanceID");
                    ret.Add("ProcessName");
                    ret.Add("Folder");
                    ret.Add("Folio");
                    ret.Add("StartDate");
                    ret.Add("FinishDate");
                    ret.Add("Originator");
                    ret.Add("Status");
                    ret.Add("Duration");
                    ret.Add("Priority");
                    ret.Add("ViewFlow");
                    break;
                // Ten names with ActivityDisplayName placed fourth; the "All" variant below moves
                // it last and adds three process columns.
                case "ListActivityInstances":
                    ret.Add("ProcessInstanceID");
                    ret.Add("ActivityInstanceID");
                    ret.Add("ActivityName");
                    ret.Add("ActivityDisplayName");
                    ret.Add("StartDate");
                    ret.Add("FinishDate");
                    ret.Add("Priority");
                    ret.Add("Status");
                    ret.Add("ExpectedDuration");
                    ret.Add("Duration");
                    break;
                // Thirteen names: the ten of ListActivityInstances plus ProcFullName, Folder and
                // ProcName.
                case "ListActivityInstancesAll":
                    ret.Add("ProcessInstanceID");
                    ret.Add("ActivityInstanceID");
                    ret.Add("ActivityName");
                    ret.Add("StartDate");
                    ret.Add("FinishDate");
                    ret.Add("Priority");
                    ret.Add("Status");
                    ret.Add("ExpectedDuration");
                    ret.Add("Duration");
                    ret.Add("ProcFullName");
                    ret.Add("Folder");
                    ret.Add("ProcName");
                    ret.Add("ActivityDisplayName");
                    break;
                // Eleven names keyed by both ProcessInstanceID and ActivityInstanceID, with
                // EventName and Destination as the event-specific columns.
                case "ListEventInstances":
                    ret.Add("ProcessInstanceID");
                    ret.Add("ActivityInstanceID");
                    ret.Add("EventName");
                    ret.Add("StartDate");
                    ret.Add("FinishDate");
                    ret.Add("Destination");
                    ret.Add("Priority");
                    ret.Add("Status");
                    ret.Add("Duration");
                    ret.Add("ActivityName");
                    ret.Add("ActivityDisplayName");
                    break;
                // This case and ListProcessXML differ only in the value pair: DataName and
                // DataValue here, XMLName and XMLValue there.
                case "ListProcessData":
                    ret.Add("ProcessName");
                    ret.Add("ProcessInstanceID");
                    ret.Add("DataName");
                    ret.Add("DataValue");
                    break;
                case "ListProcessXML":
                    ret.Add("ProcessName");
                    ret.Add("ProcessInstanceID");
                    ret.Add("XMLName");
                    ret.Add("XMLValue");
                    break;
                // This and ListActivitySlotData differ only in the first identifier:
                // ActivityInstanceDestinationID here, ActivityInstanceSlotID there.
                case "ListActivityData":
                    ret.Add("ActivityInstanceDestinationID");
                    ret.Add("ActivityInstanceID");
                    ret.Add("ProcessInstanceID");
                    ret.Add("Destination");
                    ret.Add("DataName");
                    ret.Add("DataValue");
                    break;
                case "ListActivitySlotData":
                    ret.Add("ActivityInstanceSlotID");
                    ret.Add("ActivityInstanceID");
                    ret.Add("ProcessInstanceID");
                    ret.Add("Destination");
                    ret.Add("DataName");
                    ret.Add("DataValue");
                    break;
                // Mirrors ListActivityData with XMLName and XMLValue in place of DataName and
                // DataValue; the slot variant below changes only the first identifier.
                case "ListActivityXML":
                    ret.Add("ActivityInstanceDestinationID");
                    ret.Add("ActivityInstanceID");
                    ret.Add("ProcessInstanceID");
                    ret.Add("Destination");
                    ret.Add("XMLName");
                    ret.Add("XMLValue");
                    break;
                case "ListActivitySlotXML":
                    ret.Add("ActivityInstanceSlotID");
                    ret.Add("ActivityInstanceID");
                    ret.Add("ProcessInstanceID");
                    ret.Add("Destination");
                    ret.Add("XMLName");
                    ret.Add("XMLValue");
                    break;
                // Sixteen names, the longest list in the switch, combining destination, process
                // and activity columns plus FinalAction.
                case "ListActivityInstanceDestinations":
                    ret.Add("ActivityInstanceDestinationID");
                    ret.Add("ActivityName");
                    ret.Add("ActivityInstanceID");
                    ret.Add("ProcessInstanceID");
                    ret.Add("Destination");
                    ret.Add("StartDate");
                    ret.Add("FinishDate");
                    ret.Add("Status");
                    ret.Add("Duration");
                    ret.Add("ProcessName");
                    ret.Add("ProcessFolder");
                    ret.Add("Folio");
                    ret.Add("ExpectedDuration");
                    ret.Add("ActivityID");
                    ret.Add("FinalAction");
                    ret.Add("ActivityDisplayName");
                    break;
                // Six names; the activity audit case below adds ActDestID and ActInstID and drops
                // ProcessName.
                case "ListProcessDataAudit":
                    ret.Add("ProcessName");
                    ret.Add("ProcInstID");
                    ret.Add("DataName");
                    ret.Add("Destination");
                    ret.Add("CurrentValue");
                    ret.Add("DateChanged");
                    break;
                case "ListActivityDataAudit":
                    ret.Add("ActDestID");
                    ret.Add("ActInstID");
                    ret.Add("ProcInstID");
                    ret.Add("DataName");
                    ret.Add("Destination");
                    ret.Add("CurrentValue");
                    ret.Add("DateChanged");
                    break;
                // Process-level audit with six names; the activity-level case that follows adds
                // ActInstID, ActName and ActivityDisplayName.
                case "ListProcessInstanceAudit":
                    ret.Add("ProcName");
                    ret.Add("ProcInstID");
                    ret.Add("Folio");
                    ret.Add("UserName");
                    ret.Add("Date");
                    ret.Add("AuditDescription");
                    break;
                case "ListActivityInstanceAudit":
                    ret.Add("ProcInstID");
                    ret.Add("ActInstID");
                    ret.Add("ProcName");
                    ret.Add("ActName");
                    ret.Add("Folio");
                    ret.Add("UserName");
                    ret.Add("Date");
                    ret.Add("AuditDescription");
                    ret.Add("ActivityDisplayName");
                    break;
                // Eight names; the activity XML audit case below is identical except for an added
                // ActInstID after ProcInstID.
                case "ListProcessInstanceXMLAudit":
                    ret.Add("ProcName");
                    ret.Add("ProcInstID");
                    ret.Add("Name");
                    ret.Add("Folio");
                    ret.Add("UserName");
                    ret.Add("Location");
                    ret.Add("Value");
                    ret.Add("Date");
                    break;
                case "ListActivityInstanceXMLAudit":
                    ret.Add("ProcName");
                    ret.Add("ProcInstID");
                    ret.Add("ActInstID");
                    ret.Add("Name");
                    ret.Add("Folio");
                    ret.Add("UserName");
                    ret.Add("Location");
                    ret.Add("Value");
                    ret.Add("Date");
                    break;
                // The activity, event and process escalation cases all add the same ten names in
                // the same order.
                case "ListActivityEscalationData":
                    ret.Add("ExecutionDate");
                    ret.Add("ProcInstID");
                    ret.Add("ActInstID");
                    ret.Add("EscalationName");
                    ret.Add("ProcID");
                    ret.Add("ActID");
                    ret.Add("ProcName");
                    ret.Add("ActName");
                    ret.Add("Folio");
                    ret.Add("ActivityDisplayName");
                    break;
                case "ListEventEscalationData":
                    ret.Add("ExecutionDate");
                    ret.Add("ProcInstID");
                    ret.Add("ActInstID");
                    ret.Add("EscalationName");
                    ret.Add("ProcID");
                    ret.Add("ActID");
                    ret.Add("ProcName");
                    ret.Add("ActName");
                    ret.Add("Folio");
                    ret.Add("ActivityDisplayName");
                    break;
                case "ListProcessEscalationData":
                    ret.Add("ExecutionDate");
                    ret.Add("ProcInstID");
                    ret.Add("ActInstID");
                    ret.Add("EscalationName");
                    ret.Add("ProcID");
                    ret.Add("ActID");
                    ret.Add("ProcName");
                    ret.Add("ActName");
                    ret.Add("Folio");
                    ret.Add("ActivityDisplayName");
                    break;
                // Eight names; unlike the three escalation cases above it uses ProcessName and
                // ActivityName and has no ProcID or ActivityDisplayName.
                case "ListEscalationData":
                    ret.Add("ExecutionDate");
                    ret.Add("ProcInstID");
                    ret.Add("ActInstID");
                    ret.Add("ActID");
                    ret.Add("ProcessName");
                    ret.Add("ActivityName");
                    ret.Add("Folio");
                    ret.Add("EscalationName");
                    break;
                // Nine names; ListActivityStatistics adds BestFolder and WorstFolder and lists
                // everything in a different order.
                case "ListProcessStatistics":
                    ret.Add("ProcessName");
                    ret.Add("Instances");
                    ret.Add("Duration");
                    ret.Add("Folder");
                    ret.Add("BestName");
                    ret.Add("BestTime");
                    ret.Add("WorstName");
                    ret.Add("WorstTime");
                    ret.Add("AvgTime");
                    break;
                case "ListProcessStatisticGraph":
                    ret.Add("DateValue");
                    ret.Add("Duration");
                    ret.Add("MaxValue");
                    ret.Add("Status");
                    break;
                // Eleven names, the same set as ListUserPerformance but in a different order.
                case "ListActivityStatistics":
                    ret.Add("AvgTime");
                    ret.Add("BestFolder");
                    ret.Add("BestName");
                    ret.Add("BestTime");
                    ret.Add("Duration");
                    ret.Add("Folder");
                    ret.Add("Instances");
                    ret.Add("ProcessName");
                    ret.Add("WorstFolder");
                    ret.Add("WorstName");
                    ret.Add("WorstTime");
                    break;
                case "ListActivityStatisticsGraph":
                    ret.Add("ActivityName");
                    ret.Add("Duration");
                    ret.Add("Instances");
                    ret.Add("FullName");
                    ret.Add("ActivityDisplayName");
                    break;
                // Same eleven names as ListActivityStatistics, ordered with ProcessName first and
                // AvgTime last.
                case "ListUserPerformance":
                    ret.Add("ProcessName");
                    ret.Add("Instances");
                    ret.Add("Duration");
                    ret.Add("Folder");
                    ret.Add("BestName");
                    ret.Add("BestFolder");
                    ret.Add("BestTime");
                    ret.Add("WorstName");
                    ret.Add("WorstFolder");
                    ret.Add("WorstTime");
                    ret.Add("AvgTime");
                    break;
                // Keyed by DestUser rather than a process or activity name, with MaxValue
                // alongside Duration and Instances.
                case "ListUserPerformanceGraph":
                    ret.Add("DestUser");
                    ret.Add("Duration");
                    ret.Add("Instances");
                    ret.Add("MaxValue");
                    ret.Add("ActivityDisplayName");
                    break;
                case "ListProcessInformation":
                    ret.Add("ProcessName");
                    ret.Add("Duration");
                    ret.Add("Instances");
                    ret.Add("Folder");
                    ret.Add("FullName");
                    break;
                case "ListProcessActivities":
                    ret.Add("ProcID");
                    ret.Add("ActivityName");
                    ret.Add("ActivityDisplayName");
                    break;
                // A single-column result holding only ProcCount.
                case "ListProcessVersionCount":
                    ret.Add("ProcCount");
                    break;
                // The four period cases share nine names and differ only in the fourth, which is
                // Day, Week, Month or Year.
                case "ListProcessPerformanceDayOnDay":
                    ret.Add("ProcSetID");
                    ret.Add("Folder");
                    ret.Add("ProcessName");
                    ret.Add("Day");
                    ret.Add("ExpectedDuration");
                    ret.Add("MinDuration");
                    ret.Add("MaxDuration");
                    ret.Add("AvgDuration");
                    ret.Add("Status");
                    break;
                case "ListProcessPerformanceWeekOnWeek":
                    ret.Add("ProcSetID");
                    ret.Add("Folder");
                    ret.Add("ProcessName");
                    ret.Add("Week");
                    ret.Add("ExpectedDuration");
                    ret.Add("MinDuration");
                    ret.Add("MaxDuration");
                    ret.Add("AvgDuration");
                    ret.Add("Status");
                    break;
                case "ListProcessPerformanceMonthOnMonth":
                    ret.Add("ProcSetID");
                    ret.Add("Folder");
                    ret.Add("ProcessName");
                    ret.Add("Month");
                    ret.Add("ExpectedDuration");
                    ret.Add("MinDuration");
                    ret.Add("MaxDuration");
                    ret.Add("AvgDuration");
                    ret.Add("Status");
                    break;
                case "ListProcessPerformanceYearOnYear":
                    ret.Add("ProcSetID");
                    ret.Add("Folder");
                    ret.Add("ProcessName");
                    ret.Add("Year");
                    ret.Add("ExpectedDuration");
                    ret.Add("MinDuration");
                    ret.Add("MaxDuration");
                    ret.Add("AvgDuration");
                    ret.Add("Status");
                    break;
                // The four activity period cases add identical eleven-name lists; none of them
                // carries a period column.
                case "ListProcessPerformanceDayOnDayActivity":
                    ret.Add("ProcSetID");
                    ret.Add("ProcessName");
                    ret.Add("ActID");
                    ret.Add("ActivityName");
                    ret.Add("ActInstDestID");
                    ret.Add("Destination");
                    ret.Add("ExpectedDuration");
                    ret.Add("MinDuration");
                    ret.Add("MaxDuration");
                    ret.Add("AvgDuration");
                    ret.Add("ActivityDisplayName");
                    break;
                case "ListProcessPerformanceWeekOnWeekActivity":
                    ret.Add("ProcSetID");
                    ret.Add("ProcessName");
                    ret.Add("ActID");
                    ret.Add("ActivityName");
                    ret.Add("ActInstDestID");
                    ret.Add("Destination");
                    ret.Add("ExpectedDuration");
                    ret.Add("MinDuration");
                    ret.Add("MaxDuration");
                    ret.Add("AvgDuration");
                    ret.Add("ActivityDisplayName");
                    break;
                case "ListProcessPerformanceMonthOnMonthActivity":
                    ret.Add("ProcSetID");
                    ret.Add("ProcessName");
                    ret.Add("ActID");
                    ret.Add("ActivityName");
                    ret.Add("ActInstDestID");
                    ret.Add("Destination");
                    ret.Add("ExpectedDuration");
                    ret.Add("MinDuration");
                    ret.Add("MaxDuration");
                    ret.Add("AvgDuration");
                    ret.Add("ActivityDisplayName");
                    break;
                case "ListProcessPerformanceYearOnYearActivity":
                    ret.Add("ProcSetID");
                    ret.Add("ProcessName");
                    ret.Add("ActID");
                    ret.Add("ActivityName");
                    ret.Add("ActInstDestID");
                    ret.Add("Destination");
                    ret.Add("ExpectedDuration");
                    ret.Add("MinDuration");
                    ret.Add("MaxDuration");
                    ret.Add("AvgDuration");
                    ret.Add("ActivityDisplayName");
                    break;
                // The Day and Week detail cases have eight names; the Month case inserts Week and
                // the Year case inserts Month before Duration, giving nine.
                case "ListProcessPerformanceDayOnDayDetail":
                    ret.Add("Folio");
                    ret.Add("EventName");
                    ret.Add("Status");
                    ret.Add("StartDate");
                    ret.Add("FinishDate");
                    ret.Add("ProcInstID");
                    ret.Add("WorklistID");
                    ret.Add("Duration");
                    break;
                case "ListProcessPerformanceWeekOnWeekDetail":
                    ret.Add("Folio");
                    ret.Add("EventName");
                    ret.Add("Status");
                    ret.Add("StartDate");
                    ret.Add("FinishDate");
                    ret.Add("ProcInstID");
                    ret.Add("WorklistID");
                    ret.Add("Duration");
                    break;
                case "ListProcessPerformanceMonthOnMonthDetail":
                    ret.Add("Folio");
                    ret.Add("EventName");
                    ret.Add("Status");
                    ret.Add("StartDate");
                    ret.Add("FinishDate");
                    ret.Add("ProcInstID");
                    ret.Add("WorklistID");
                    ret.Add("Week");
                    ret.Add("Duration");
                    break;
                case "ListProcessPerformanceYearOnYearDetail":
                    ret.Add("Folio");
                    ret.Add("EventName");
                    ret.Add("Status");
                    ret.Add("StartDate");
                    ret.Add("FinishDate");
                    ret.Add("ProcInstID");
                    ret.Add("WorklistID");
                    ret.Add("Month");
                    ret.Add("Duration");
                    break;
                // Generic grouped counts: two Column/ColumnID pairs plus Count.
                case "ListWorklistStatistics":
                    ret.Add("Column1");
                    ret.Add("Column1ID");
                    ret.Add("Column2");
                    ret.Add("Column2ID");
                    ret.Add("Count");
                    break;
                // Three grouping columns followed by item-level Folio, dates and Duration; note
                // EndDate here where most cases use FinishDate.
                case "ListWorklistStatisticsItems":
                    ret.Add("Grouping1");
                    ret.Add("Grouping2");
                    ret.Add("Grouping3");
                    ret.Add("Folio");
                    ret.Add("StartDate");
                    ret.Add("EndDate");
                    ret.Add("Duration");
                    break;
                // Five names; the detail case below switches to per-item columns including
                // DateDiff.
                case "ListUserWorkload":
                    ret.Add("UserName");
                    ret.Add("ProcessName");
                    ret.Add("ActID");
                    ret.Add("ActivityName");
                    ret.Add("InstanceCount");
                    break;
                case "ListUserWorkloadDetail":
                    ret.Add("ProcInstID");
                    ret.Add("UserName");
                    ret.Add("WorklistItem");
                    ret.Add("Folio");
                    ret.Add("Status");
                    ret.Add("StartDate");
                    ret.Add("FinishDate");
                    ret.Add("DateDiff");
                    break;
                // Three names: Direction, Destination and InstanceCount.
                case "ListUserWorkloadMeasure":
                    ret.Add("Direction");
                    ret.Add("Destination");
                    ret.Add("InstanceCount");
                    break;
                // Lookup-style results with two columns each: StatusID and Status, or ID and
                // Priority.
                case "ListWorkflowStatus":
                    ret.Add("StatusID");
                    ret.Add("Status");
                    break;
                case "ListWorkflowPriority":
                    ret.Add("ID");
                    ret.Add("Priority");
                    break;
                // The List variants return one ProcInstID column, while the String variants return
                // one ProcInstIDsString column; the Primary pair repeats this split.
                case "ListProcessInstanceIDs":
                    ret.Add("ProcInstID");
                    break;
                case "ProcessInstanceIDsString":
                    ret.Add("ProcInstIDsString");
                    break;
                case "ListPrimaryProcessInstanceIDs":
                    ret.Add("ProcInstID");
                    break;
                case "PrimaryProcessInstanceIDsString":
                    ret.Add("ProcInstIDsString");
                    break;

            }
            // Returned as built; for an unknown or null name this is the empty collection from the
            // start of the method.
            return ret;
        }   

        /// <summary>
        /// Returns a new DataTableProperties holding the subset of the name-only overload's
        /// properties that the matching method on serviceObject also defines as parameters, in the
        /// overload's order. The source collection is only read. Precondition: whenever the
        /// overload yields any property, serviceObject must contain a method whose display name
        /// equals methodName, because the filter dereferences that lookup's result. Example: if the
        /// overload yields A, B and C and the method has parameters A and C, the result holds A and
        /// C.
        /// </summary>
        private DataTableProperties GetDataTableReturnProps(string methodName, ServiceObject serviceObject)
        {
            // Matches on MetaData.DisplayName with string.Equals, an exact, case-sensitive
            // comparison, and takes the first such method in collection order; FirstOrDefault
            // returns null when none matches.
            Method soReturnProperties = serviceObject.Methods.FirstOrDefault(met => met.MetaData.DisplayName.Equals(methodName));

            // A fresh collection, so nothing returned by the overload is changed by the filtering.
            DataTableProperties ret = new DataTableProperties();

            // The single-argument call binds to the one-parameter overload, not to this method, so
            // there is no recursion. Cast throws InvalidCastException if any element is not a
            // DataTableProperty. The Where lambda runs lazily, once per element, and keeps a
            // property only when the method's Parameters indexer returns non-null for its name;
            // when the overload yields nothing, the lookup result is never touched.
            foreach (DataTableProperty prop in GetDataTableReturnProps(methodName).Cast<DataTableProperty>().Where(pr => soReturnProperties.Parameters[pr.Name] != null))
            {
                // Adds the same property object yielded by the overload, so the kept entries keep
                // the overload's order.
                ret.Add(prop);
            }
            // May be empty, either when the overload yields nothing or when none of its names
            // appear among the method's parameters.
            return ret;
        }  
    }
}
