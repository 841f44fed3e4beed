/*
 * Builds the field list for the workflow reporting service: given an object-type key, it returns a
 * new WorkflowProperties collection holding one WorkflowProperty per field that object exposes.
 * Each entry pairs a spaced label, a compact identifier, a CLR type name and an SoType. The method
 * reads no fields of the partial class, so its result depends only on the key. A key that matches
 * no case, null included, yields an empty collection. Because the method is private, its callers
 * are other members of this partial service class.
 */
using System;
using System.Data.SqlClient;

using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

using SourceCode.Workflow.Client;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
	public sealed partial class WorkflowReportingService : ServiceSDK.ServiceAssemblyBase, IHostableType
	{
		/// <summary>
		/// Maps an object-type key to the fields of that object and returns a new collection on
		/// every call. Keys are compared exactly against the case labels below. Several labels
		/// share field lists or near-copies of them, so a change to one list often has a twin
		/// elsewhere in this switch.
		/// </summary>
		private WorkflowProperties GetProperties(string objectType)
		{
			// Creating the collection before the switch means every path, including an unmatched
			// key, returns a non-null collection. Because a new one is built per call, a caller
			// that edits the result does not affect what later calls return.
			WorkflowProperties props = new WorkflowProperties();

			// A C# switch on a string compares ordinally and case-sensitively, so
			// "ProcessDefinition" or a key with trailing spaces matches nothing and produces no
			// entries. There is no default branch to signal the miss.
			switch (objectType)
			{
				#region Process Definition

				case "processDefinition":
					// The arguments are a spaced label, a compact identifier, a CLR type name and
					// an SoType. In every entry of this method, System.Int32 goes with Number,
					// System.String with Text, System.DateTime with DateTime and System.Boolean
					// with YesNo. New entries should keep that pairing so the two type arguments
					// agree.
					props.Add(new WorkflowProperty("Process Set ID", "ProcessSetID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Process ID", "ProcessID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Full Name", "FullName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Priority", "Priority", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Expected Duration", "ExpectedDuration", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Log Level", "LogLevel", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Business Owner", "BusinessOwner", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Technical Owner", "TechnicalOwner", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Version", "Version", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Change Date", "ChangeDate", "System.DateTime", SoType.DateTime));
					break;

				#endregion

				#region Process Sets

				case "processSets":
					// Here the set identifier's compact name is ProcSetID, while
					// processDefinition, processOverview and processInstance spell the same label
					// ProcessSetID. Code that looks fields up by the second argument must use the
					// spelling from the case it asked for.
					props.Add(new WorkflowProperty("Process Set ID", "ProcSetID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Process Full Name", "FullName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Process Name", "ProcessName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Folder", "Folder", "System.String", SoType.Text));
					break;

				#endregion

				#region Process Overview

				case "processOverview":
					props.Add(new WorkflowProperty("Process Set ID", "ProcessSetID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Process Name", "ProcessName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Folder", "Folder", "System.String", SoType.Text));
					// NumberOfInstances and AverageDuration are both System.Int32, so neither
					// column can hold a fractional value.
					props.Add(new WorkflowProperty("Number Of Instances", "NumberOfInstances", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Average Duration", "AverageDuration", "System.Int32", SoType.Number));
					// The YesNo IncludeDeletedStatus entry also appears in processInstance and in
					// the statistics, graph and performance cases. A change to its name or type
					// must be repeated in each of them to keep the objects consistent.
					props.Add(new WorkflowProperty("Include Deleted Status", "IncludeDeletedStatus", "System.Boolean", SoType.YesNo));
					break;

				#endregion

				#region Process Instance

				case "processInstance":
					props.Add(new WorkflowProperty("Process Set ID", "ProcessSetID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Process Instance ID", "ProcessInstanceID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Process Name", "ProcessName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Folder", "Folder", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Folio", "Folio", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Start Date", "StartDate", "System.DateTime", SoType.DateTime));
					props.Add(new WorkflowProperty("Finish Date", "FinishDate", "System.DateTime", SoType.DateTime));
					props.Add(new WorkflowProperty("Originator", "Originator", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Status", "Status", "System.String", SoType.Text));
					// Duration here, and in the activity, event and destination cases, is declared
					// as System.Int32. This method sets no unit, so the code that fills the column
					// decides the scale.
					props.Add(new WorkflowProperty("Duration", "Duration", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Priority", "Priority", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Include Deleted Status", "IncludeDeletedStatus", "System.Boolean", SoType.YesNo));
					props.Add(new WorkflowProperty("View Flow", "ViewFlow", "System.String", SoType.Text));
					break;

				#endregion

				#region Activities
					
				// Activity rows carry the owning ProcessInstanceID next to their own
				// ActivityInstanceID. That gives them a column in common with the processInstance
				// list.
				case "activityInstance":
					props.Add(new WorkflowProperty("Process Instance ID", "ProcessInstanceID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Activity Instance ID", "ActivityInstanceID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Activity Name", "ActivityName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Activity Display Name", "ActivityDisplayName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Start Date", "StartDate", "System.DateTime", SoType.DateTime));
					props.Add(new WorkflowProperty("Finish Date", "FinishDate", "System.DateTime", SoType.DateTime));
					props.Add(new WorkflowProperty("Priority", "Priority", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Status", "Status", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Expected Duration", "ExpectedDuration", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Duration", "Duration", "System.Int32", SoType.Number));
					break;
					
				#endregion

				#region Events

				// Event rows repeat both instance identifiers and also carry ActivityName and
				// ActivityDisplayName, so these columns overlap with the activityInstance list.
				case "eventInstance":
					props.Add(new WorkflowProperty("Process Instance ID", "ProcessInstanceID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Activity Instance ID", "ActivityInstanceID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Event Name", "EventName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Start Date", "StartDate", "System.DateTime", SoType.DateTime));
					props.Add(new WorkflowProperty("Finish Date", "FinishDate", "System.DateTime", SoType.DateTime));
					props.Add(new WorkflowProperty("Destination", "Destination", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Priority", "Priority", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Status", "Status", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Duration", "Duration", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Activity Name", "ActivityName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Activity Display Name", "ActivityDisplayName", "System.String", SoType.Text));
					break;

				#endregion

				#region XML

				// Unlike the activity XML cases below, these rows are identified only by process
				// name and process instance identifier. Both the XML field's name and its value
				// are plain text.
				case "processXML":
					props.Add(new WorkflowProperty("Process Name", "ProcessName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Process Instance ID", "ProcessInstanceID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("XML Name", "XMLName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("XML Value", "XMLValue", "System.String", SoType.Text));
					break;

				#endregion

				#region Data

				// activityData and activitySlotData differ only in their first entry, a
				// destination identifier versus a slot identifier. The other five entries are
				// identical, so a change to those five must be made in both lists to keep them
				// alike.
				case "activityData":
					props.Add(new WorkflowProperty("Activity Instance Destination ID", "ActivityInstanceDestinationID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Activity Instance ID", "ActivityInstanceID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Process Instance ID", "ProcessInstanceID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Destination", "Destination", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Data Name", "DataName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Data Value", "DataValue", "System.String", SoType.Text));
					break;

				case "activitySlotData":
					props.Add(new WorkflowProperty("Activity Instance Slot ID", "ActivityInstanceSlotID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Activity Instance ID", "ActivityInstanceID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Process Instance ID", "ProcessInstanceID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Destination", "Destination", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Data Name", "DataName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Data Value", "DataValue", "System.String", SoType.Text));
					break;

				#endregion

				#region Activity XML

				// activityXML and activitySlotXML follow the same split as the data pair above.
				// They replace DataName and DataValue with XMLName and XMLValue and keep the first
				// four entries in the same order.
				case "activityXML":
					props.Add(new WorkflowProperty("Activity Instance Destination ID", "ActivityInstanceDestinationID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Activity Instance ID", "ActivityInstanceID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Process Instance ID", "ProcessInstanceID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Destination", "Destination", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("XML Name", "XMLName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("XML Value", "XMLValue", "System.String", SoType.Text));
					break;

				#endregion

				#region Activity Slot XML

				case "activitySlotXML":
					props.Add(new WorkflowProperty("Activity Instance Slot ID", "ActivityInstanceSlotID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Activity Instance ID", "ActivityInstanceID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Process Instance ID", "ProcessInstanceID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Destination", "Destination", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("XML Name", "XMLName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("XML Value", "XMLValue", "System.String", SoType.Text));
					break;

				#endregion

				#region Activity Instance Destination

				// With sixteen entries this is the longest list. It combines destination-level
				// columns such as Destination and FinalAction with process-level ones such as
				// ProcessName, ProcessFolder and Folio, plus ActivityID.
				case "activityInstanceDestination":
					props.Add(new WorkflowProperty("Activity Instance Destination ID", "ActivityInstanceDestinationID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Activity Name", "ActivityName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Activity Instance ID", "ActivityInstanceID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Process Instance ID", "ProcessInstanceID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Destination", "Destination", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Start Date", "StartDate", "System.DateTime", SoType.DateTime));
					props.Add(new WorkflowProperty("Finish Date", "FinishDate", "System.DateTime", SoType.DateTime));
					props.Add(new WorkflowProperty("Status", "Status", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Duration", "Duration", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Process Name", "ProcessName", "System.String", SoType.Text));
					// The folder column is called ProcessFolder here, while the process-level
					// cases call it Folder. Lookups by compact name must use the spelling for this
					// object.
					props.Add(new WorkflowProperty("Process Folder", "ProcessFolder", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Folio", "Folio", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Expected Duration", "ExpectedDuration", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Activity ID", "ActivityID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Final Action", "FinalAction", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Activity Display Name", "ActivityDisplayName", "System.String", SoType.Text));
					break;

				#endregion

				#region Audit

				// From here the audit cases use abbreviated compact names such as ProcName,
				// ProcInstID and ActInstID instead of the ProcessName and ProcessInstanceID used
				// above. Lookups across case families cannot assume a single spelling.
				case "processInstanceAudit":
					props.Add(new WorkflowProperty("Process Name", "ProcName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Process Instance ID", "ProcInstID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Folio", "Folio", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("User Name", "UserName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Date", "Date", "System.DateTime", SoType.DateTime));
					props.Add(new WorkflowProperty("Audit Description", "AuditDescription", "System.String", SoType.Text));
					break;

				// This list contains all six process-audit entries, in a different order, and adds
				// ActInstID, ActName and ActivityDisplayName. Consumers should therefore find
				// columns by name, not by position.
				case "activityInstanceAudit":
					props.Add(new WorkflowProperty("Process Instance ID", "ProcInstID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Activity Instance ID", "ActInstID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Process Name", "ProcName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Activity Name", "ActName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Folio", "Folio", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("User Name", "UserName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Date", "Date", "System.DateTime", SoType.DateTime));
					props.Add(new WorkflowProperty("Audit Description", "AuditDescription", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Activity Display Name", "ActivityDisplayName", "System.String", SoType.Text));
					break;

				// Both XML audit cases use Name, Value, Location and Date as compact names. The
				// activity variant gives several of them different labels, so matching between the
				// two must go by the second argument rather than by the label.
				case "processInstanceXMLAudit":
					props.Add(new WorkflowProperty("Process Name", "ProcName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Process Instance ID", "ProcInstID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Name", "Name", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Folio", "Folio", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("User Name", "UserName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Location", "Location", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Value", "Value", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Date", "Date", "System.DateTime", SoType.DateTime));
					break;

				case "activityInstanceXMLAudit":
					props.Add(new WorkflowProperty("Process Name", "ProcName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Process Instance ID", "ProcInstID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Activity Instance ID", "ActInstID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Data Name", "Name", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Folio", "Folio", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Destination", "UserName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Location", "Location", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Current Value", "Value", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Date Changed", "Date", "System.DateTime", SoType.DateTime));
					break;

				#endregion

				#region Escalation Audit

				// These three keys fall through to one shared list, so all three escalation
				// objects return identical fields. Adding an entry here changes all three; to give
				// one of them its own fields, its label must first be split out into a separate
				// case.
				case "activityEscalationData":
				case "eventEscalationData":
				case "processEscalationData":
					props.Add(new WorkflowProperty("Execution Date", "ExecutionDate", "System.DateTime", SoType.DateTime));
					props.Add(new WorkflowProperty("Process Instance ID", "ProcInstID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Activity Instance ID", "ActInstID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Escalation Name", "EscalationName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Process ID", "ProcID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Activity ID", "ActID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Process Name", "ProcName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Activity Name", "ActName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Folio", "Folio", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Activity Display Name", "ActivityDisplayName", "System.String", SoType.Text));
					break;

				#endregion

				#region Data Changes Audit

				// processDataAudit pairs the full ProcessName with the abbreviated ProcInstID.
				// activityDataAudit, below, adds ActDestID and ActInstID and has no process-name
				// column.
				case "processDataAudit":
					props.Add(new WorkflowProperty("Process Name", "ProcessName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Process Instance ID", "ProcInstID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Data Name", "DataName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Destination", "Destination", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Current Value", "CurrentValue", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Date Changed", "DateChanged", "System.DateTime", SoType.DateTime));
					break;

				case "activityDataAudit":
					props.Add(new WorkflowProperty("Activity Instance Destination ID", "ActDestID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Activity Instance ID", "ActInstID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Process Instance ID", "ProcInstID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Destination", "Destination", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Data Name", "DataName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Current Value", "CurrentValue", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Date Changed", "DateChanged", "System.DateTime", SoType.DateTime));
					break;

				#endregion

				#region escalationData

				// escalationData overlaps the shared escalation list above but leaves out ProcID
				// and ActivityDisplayName. It also names its process and activity columns
				// ProcessName and ActivityName instead of ProcName and ActName.
				case "escalationData":
					props.Add(new WorkflowProperty("Execution Date", "ExecutionDate", "System.DateTime", SoType.DateTime));
					props.Add(new WorkflowProperty("Process Instance ID", "ProcInstID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Activity Instance ID", "ActInstID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Activity ID", "ActID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Process Name", "ProcessName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Activity Name", "ActivityName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Folio", "Folio", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Escalation Name", "EscalationName", "System.String", SoType.Text));
					break;

				#endregion

				#region Statistics

				// The statistics lists pair each Best and Worst name column with a time column,
				// and every time column, AvgTime included, is System.Int32. IncludeDeletedStatus
				// sits among these result columns as a YesNo entry.
				case "processStatistics":
					props.Add(new WorkflowProperty("Process Name", "ProcessName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Number of Instances", "Instances", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Duration", "Duration", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Folder", "Folder", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Best Name", "BestName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Best Time", "BestTime", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Worst Name", "WorstName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Worst Time", "WorstTime", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Average Time", "AvgTime", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Include Deleted Status", "IncludeDeletedStatus", "System.Boolean", SoType.YesNo));
					break;

				case "processStatisticsGraph":
					props.Add(new WorkflowProperty("Date Value", "DateValue", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Duration", "Duration", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Instances", "Instances", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Max Value", "MaxValue", "System.Int32", SoType.Number));
					// In this graph list, Status is System.Int32 with SoType.Number. Every other
					// Status in the method is System.String with Text, so consumers cannot treat
					// Status as one type across objects.
					props.Add(new WorkflowProperty("Status", "Status", "System.Int32", SoType.Number));
					break;

				// activityStatistics and userPerformance contain the same twelve entries in the
				// same order: the processStatistics set plus BestFolder and WorstFolder. A change
				// to one usually has to be copied to the other to keep them identical.
				case "activityStatistics":
					props.Add(new WorkflowProperty("Process Name", "ProcessName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Number of Instances", "Instances", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Duration", "Duration", "System.Int32", SoType.Number));

					props.Add(new WorkflowProperty("Folder", "Folder", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Best Name", "BestName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Best Folder", "BestFolder", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Best Time", "BestTime", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Worst Name", "WorstName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Worst Folder", "WorstFolder", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Worst Time", "WorstTime", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Average Time", "AvgTime", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Include Deleted Status", "IncludeDeletedStatus", "System.Boolean", SoType.YesNo));
					break; 

				// activityStatisticsGraph identifies rows by ActivityName and FullName and adds
				// ActivityDisplayName as a separate text column. It has no MaxValue, unlike the
				// other two graph cases.
				case "activityStatisticsGraph":
					props.Add(new WorkflowProperty("Activity Name", "ActivityName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Duration", "Duration", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Instances", "Instances", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Full Name", "FullName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Include Deleted Status", "IncludeDeletedStatus", "System.Boolean", SoType.YesNo));
					props.Add(new WorkflowProperty("Activity Display Name", "ActivityDisplayName", "System.String", SoType.Text));
					break;


				case "userPerformance":
					props.Add(new WorkflowProperty("Process Name", "ProcessName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Number of Instances", "Instances", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Duration", "Duration", "System.Int32", SoType.Number));

					props.Add(new WorkflowProperty("Folder", "Folder", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Best Name", "BestName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Best Folder", "BestFolder", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Best Time", "BestTime", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Worst Name", "WorstName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Worst Folder", "WorstFolder", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Worst Time", "WorstTime", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Average Time", "AvgTime", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Include Deleted Status", "IncludeDeletedStatus", "System.Boolean", SoType.YesNo));
					break;

				// userPerformanceGraph identifies rows by DestUser and, like
				// processStatisticsGraph, carries Duration, Instances and MaxValue as System.Int32
				// numbers.
				case "userPerformanceGraph":
					props.Add(new WorkflowProperty("Destination User", "DestUser", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Duration", "Duration", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Instances", "Instances", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Max Value", "MaxValue", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Include Deleted Status", "IncludeDeletedStatus", "System.Boolean", SoType.YesNo));
					props.Add(new WorkflowProperty("Activity Name", "ActivityDisplayName", "System.String", SoType.Text));
					break;

				#endregion

				#region Process Activities

				// This list identifies rows by the abbreviated ProcID, paired with the activity's
				// name and display name.
				case "processActivities":
					props.Add(new WorkflowProperty("Process ID", "ProcID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Activity Name", "ActivityName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Activity Display Name", "ActivityDisplayName", "System.String", SoType.Text));
					break;

				#endregion

				#region Process Version Count

				// It holds only two entries: the set identifier, spelled ProcSetID as in
				// processSets, and a numeric ProcCount.
				case "processVersionCount":
					props.Add(new WorkflowProperty("Process Set ID", "ProcSetID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Process Count", "ProcCount", "System.Int32", SoType.Number));
					break;

				#endregion

				#region Item Reference

				// The process instance identifier appears twice in this list, as the System.Int32
				// ProcInstID and as the text ProcInstIDsString. Code matching the text form must
				// use that exact spelling.
				case "itemReference":
					props.Add(new WorkflowProperty("System Name", "SystemName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Method Name", "MethodName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Input Name", "InputName", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Input Value", "InputValue", "System.String", SoType.Text));
					props.Add(new WorkflowProperty("Process Instance ID", "ProcInstID", "System.Int32", SoType.Number));
					props.Add(new WorkflowProperty("Process Instance ID String", "ProcInstIDsString", "System.String", SoType.Text));
					break;
				#endregion
			}

			// Every path ends here, whether or not a case matched. Each case adds at least two
			// entries, so an empty result always means the key matched no case.
			return props;
		}
	}
}
