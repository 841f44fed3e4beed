/*
 * Builds the column schemas and service metadata objects used by the workflow reporting service.
 * One group of private builders each create a fresh WorkflowProperties list, one entry per report
 * column, giving a display name, a column key, a .NET type name and a matching SoType. Several
 * builders take a type string and pick one of a few fixed lists, returning an empty list when
 * nothing matches. A second group wraps service SDK objects: properties tagged with
 * WorkflowFieldType and WorkflowName service properties, folders, and methods with optional
 * validation, inputs, returns and parameters. No state is kept between calls.
 */
using System;
using System.Xml.Schema;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Exceptions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System.Data.SqlClient;
using SourceCode.Workflow.Client;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    /// <summary>
    /// HostableType implementation.
    /// </summary>
    public sealed partial class WorkflowReportingService : ServiceAssemblyBase, IHostableType
    {
        #region Methods

        #region PullProperties

        /// <summary>
        /// Returns the columns for per-instance activity rows. Each entry gives the display name,
        /// the key, the .NET type name and the SoType, and every entry pairs the two types the same
        /// way: Int32 with Number, String with Text, DateTime with DateTime.
        /// </summary>
        private WorkflowProperties GetWorkflowPropertiesProcessActivityInstances()
        {
            // A new list is built on each call, so a caller that adds to or edits the result does
            // not affect later calls.
            WorkflowProperties Properties = new WorkflowProperties();

            // This list uses the short keys ProcID and ProcInstID. The All list further down uses
            // ProcessInstanceID for the same display name, so a key change here does not carry
            // over.
            Properties.Add(new WorkflowProperty("Process ID", "ProcID","System.Int32",SoType.Number));
            Properties.Add(new WorkflowProperty("Process Instance ID", "ProcInstID", "System.Int32", SoType.Number));
            Properties.Add(new WorkflowProperty("Process Name", "ProcName","System.String",SoType.Text));
            Properties.Add(new WorkflowProperty("Full Name", "ProcFullName", "System.String",SoType.Text));
            Properties.Add(new WorkflowProperty("Folio", "Folio", "System.String",SoType.Text));
            Properties.Add(new WorkflowProperty("Duration", "Duration", "System.Int32",SoType.Number));
            Properties.Add(new WorkflowProperty("Folder", "Folder", "System.String",SoType.Text));
            Properties.Add(new WorkflowProperty("Start Date", "StartDate", "System.DateTime",SoType.DateTime));
            Properties.Add(new WorkflowProperty("Status", "Status", "System.String",SoType.Text));
            // The key here is ActName, while the All list uses ActivityName for the same display
            // name. Each list names its own keys and they are not shared.
            Properties.Add(new WorkflowProperty("Activity Name", "ActName", "System.String",SoType.Text));
            Properties.Add(new WorkflowProperty("Activity Display Name", "ActivityDisplayName", "System.String", SoType.Text));

            return Properties;
        }

        /// <summary>
        /// A wider column set for activity instance rows. Compared with the per-instance list it
        /// adds activity instance and event type IDs, a finish date, priority, originator, grouping
        /// and measure entries, and a run of time-bucket columns.
        /// </summary>
        private WorkflowProperties GetWorkflowPropertiesProcessActivityInstancesAll()
        {
            WorkflowProperties Properties = new WorkflowProperties();

            Properties.Add(new WorkflowProperty("Process Instance ID", "ProcessInstanceID", "System.Int32", SoType.Number));
            Properties.Add(new WorkflowProperty("Activity Instance ID", "ActivityInstanceID", "System.Int32", SoType.Number));
            Properties.Add(new WorkflowProperty("Event Type", "EventType", "System.Int32", SoType.Number));
            Properties.Add(new WorkflowProperty("Process Name", "ProcName", "System.String", SoType.Text));
            Properties.Add(new WorkflowProperty("Full Name", "ProcFullName", "System.String",SoType.Text));
            Properties.Add(new WorkflowProperty("Folio", "Folio", "System.String", SoType.Text));
            Properties.Add(new WorkflowProperty("Duration", "Duration", "System.Int32", SoType.Number));
            // This display name is written without a space ("InstanceCount"), unlike the graph
            // lists, which use "Instance Count" for the same key.
            Properties.Add(new WorkflowProperty("InstanceCount", "InstanceCount", "System.Int32", SoType.Number));
            Properties.Add(new WorkflowProperty("Folder", "Folder", "System.String",SoType.Text));
            // Priority is carried as text here. The priority lookup list in GetWorkflowProperties
            // returns a numeric ID next to a text Priority.
            Properties.Add(new WorkflowProperty("Priority", "Priority", "System.String",SoType.Text));
            Properties.Add(new WorkflowProperty("Start Date", "StartDate", "System.DateTime", SoType.DateTime));
            Properties.Add(new WorkflowProperty("Finish Date", "FinishDate", "System.DateTime", SoType.DateTime));
            Properties.Add(new WorkflowProperty("Status", "Status", "System.String", SoType.Text));
            Properties.Add(new WorkflowProperty("Activity Name", "ActivityName", "System.String",SoType.Text));
            Properties.Add(new WorkflowProperty("Selected User", "SelectedUser", "System.String",SoType.Text));
            Properties.Add(new WorkflowProperty("Participate All", "ParticipateAll", "System.String", SoType.Text));
            Properties.Add(new WorkflowProperty("Statuses", "Statuses", "System.String", SoType.Text));
            Properties.Add(new WorkflowProperty("Group By", "GroupBy", "System.String",SoType.Text));
            Properties.Add(new WorkflowProperty("Originator", "Originator", "System.String", SoType.Text));
            Properties.Add(new WorkflowProperty("Measure", "Measure", "System.String", SoType.Text));
            
            // Every time-bucket column from Hour to Year is typed as System.String/Text, so the
            // values come back as strings even where they look numeric.
            Properties.Add(new WorkflowProperty("Hour", "Hour", "System.String", SoType.Text));
            Properties.Add(new WorkflowProperty("Day", "Day", "System.String", SoType.Text));
            Properties.Add(new WorkflowProperty("DayYear", "DayYear", "System.String", SoType.Text));
            Properties.Add(new WorkflowProperty("Week", "Week", "System.String", SoType.Text));
            Properties.Add(new WorkflowProperty("Month", "Month", "System.String", SoType.Text));
            Properties.Add(new WorkflowProperty("Quarter", "Quarter", "System.String", SoType.Text));
            Properties.Add(new WorkflowProperty("Year", "Year", "System.String", SoType.Text));
            Properties.Add(new WorkflowProperty("ViewFlow", "ViewFlow", "System.String", SoType.Text));
            Properties.Add(new WorkflowProperty("Activity Display Name", "ActivityDisplayName", "System.String", SoType.Text));

            return Properties;
        }

        /// <summary>
        /// Columns for the process graph: name, full name, then the two numbers Duration and
        /// InstanceCount that the graph plots.
        /// </summary>
        private WorkflowProperties GetWorkflowPropertiesProcessGraph()
        {
            WorkflowProperties Properties = new WorkflowProperties();

            Properties.Add(new WorkflowProperty("Process Name", "ProcName","System.String",SoType.Text));
            Properties.Add(new WorkflowProperty("Full Name", "ProcFullName", "System.String",SoType.Text));
            Properties.Add(new WorkflowProperty("Duration", "Duration", "System.Int32", SoType.Number));
            Properties.Add(new WorkflowProperty("Instance Count", "InstanceCount", "System.Int32", SoType.Number));
            // The display name "Activity Name" is bound to the key ActivityDisplayName, not
            // ActName, so this list has one activity column where the other lists have two.
            Properties.Add(new WorkflowProperty("Activity Name", "ActivityDisplayName","System.String",SoType.Text));
           
            return Properties;
        }
        /// <summary>
        /// Columns for the interval graph: two text period labels followed by the same Duration and
        /// InstanceCount numbers that the process graph uses.
        /// </summary>
        private WorkflowProperties GetWorkflowPropertiesIntervalGraph()
        {
            WorkflowProperties Properties = new WorkflowProperties();

            Properties.Add(new WorkflowProperty("Period1", "Period1", "System.String",SoType.Text));
            Properties.Add(new WorkflowProperty("Period2", "Period2", "System.String",SoType.Text));            
            Properties.Add(new WorkflowProperty("Duration", "Duration", "System.Int32", SoType.Number));
            Properties.Add(new WorkflowProperty("Instance Count", "InstanceCount", "System.Int32", SoType.Number));
          
            return Properties;
        }
        /// <summary>
        /// Columns for the activity graph. The activity is keyed by ActName, with
        /// ActivityDisplayName added next to it, and the numbers are Duration and InstanceCount.
        /// </summary>
        private WorkflowProperties GetWorkflowPropertiesActivityGraph()
        {
            WorkflowProperties Properties = new WorkflowProperties();

            Properties.Add(new WorkflowProperty("Activity Name", "ActName", "System.String", SoType.Text));
            Properties.Add(new WorkflowProperty("Process Full Name", "ProcFullName", "System.String", SoType.Text));
            Properties.Add(new WorkflowProperty("Duration", "Duration", "System.Int32", SoType.Number));
            Properties.Add(new WorkflowProperty("Instance Count", "InstanceCount", "System.Int32", SoType.Number));            
            Properties.Add(new WorkflowProperty("Activity Display Name", "ActivityDisplayName", "System.String", SoType.Text));


            return Properties;
        }

        /// <summary>
        /// Columns for process information. It uses the keys ProcessName and FullName, not the
        /// ProcName and ProcFullName used by the lists above.
        /// </summary>
        private WorkflowProperties GetWorkflowPropertiesProcessInfo()
        {
            WorkflowProperties Properties = new WorkflowProperties();

            Properties.Add(new WorkflowProperty("Process Name", "ProcessName","System.String",SoType.Text));
            Properties.Add(new WorkflowProperty("Duration", "Duration", "System.Int32", SoType.Number));
            Properties.Add(new WorkflowProperty("Instances", "Instances", "System.Int32", SoType.Number));    
            Properties.Add(new WorkflowProperty("Folder", "Folder", "System.String",SoType.Text));
            Properties.Add(new WorkflowProperty("Full Name", "FullName", "System.String",SoType.Text));
            
            return Properties;
        }

        /// <summary>
        /// Picks a column list by exact, case-sensitive string equality with ==. For example,
        /// "userworkload" or a null type matches no branch and gets an empty list, not an
        /// exception.
        /// </summary>
        private WorkflowProperties GetUserWorkloadProperties(string type)
        {
            WorkflowProperties Properties = new WorkflowProperties();

            if (type == "UserWorkload")
            {
                // For "UserWorkload" the rows are per user and activity, carrying the process set
                // ID, activity ID and an instance count.
                Properties.Add(new WorkflowProperty("ProcSetID", "ProcSetID", "System.Int32", SoType.Number));
                Properties.Add(new WorkflowProperty("User Name", "UserName","System.String",SoType.Text));
                Properties.Add(new WorkflowProperty("Process Full Name", "ProcessName", "System.String",SoType.Text));
                Properties.Add(new WorkflowProperty("Folder", "Folder", "System.String", SoType.Text));
                Properties.Add(new WorkflowProperty("Activity ID", "ActID", "System.Int32", SoType.Number));
                Properties.Add(new WorkflowProperty("Activity Name", "ActivityName", "System.String",SoType.Text));
                Properties.Add(new WorkflowProperty("Process Instance Count", "InstanceCount", "System.Int32", SoType.Number));                
            }
            else if (type == "UserWorkloadDetail")
            {
                // For "UserWorkloadDetail" the rows are single worklist items. ActID here matches
                // the ActID key in the UserWorkload list.
                Properties.Add(new WorkflowProperty("Activity ID", "ActID", "System.Int32", SoType.Number));
                Properties.Add(new WorkflowProperty("Process Instance ID", "ProcInstID", "System.Int32", SoType.Number));
                Properties.Add(new WorkflowProperty("User Name", "UserName", "System.String",SoType.Text));
                Properties.Add(new WorkflowProperty("Worklist Item", "WorklistItem", "System.Int32", SoType.Number));
                Properties.Add(new WorkflowProperty("Folio", "Folio", "System.String",SoType.Text));
                Properties.Add(new WorkflowProperty("Status", "Status", "System.String",SoType.Text));
                Properties.Add(new WorkflowProperty("Start Date", "StartDate", "System.DateTime", SoType.DateTime));
                Properties.Add(new WorkflowProperty("Finish Date", "FinishDate", "System.DateTime", SoType.DateTime));
                // DateDiff is the only decimal column in this method. It is paired with
                // System.Decimal and SoType.Decimal, like the other decimal columns in this file.
                Properties.Add(new WorkflowProperty("Date Diff", "DateDiff", "System.Decimal", SoType.Decimal));                
            }
            else if (type == "UserWorkloadMeasure")
            {
                // For "UserWorkloadMeasure" the rows carry an activity instance ID, a numeric
                // direction, a text destination and a count.
                Properties.Add(new WorkflowProperty("Activity Instance ID", "ActInstID", "System.Int32", SoType.Number));
                Properties.Add(new WorkflowProperty("Direction", "Direction", "System.Int32", SoType.Number));
                Properties.Add(new WorkflowProperty("Destination", "Destination","System.String",SoType.Text));
                Properties.Add(new WorkflowProperty("Instance Count", "InstanceCount", "System.Int32", SoType.Number));
                
            }

            // The method returns the list even when no branch matched, so callers get an empty
            // list rather than null.
            return Properties;
        }

        /// <summary>
        /// Unlike the other selectors, this one compares with InvariantCultureIgnoreCase. For
        /// example, "processperformance" and "PROCESSPERFORMANCE" both take the first branch. A
        /// null type equals none of the literals, so it yields an empty list.
        /// </summary>
        private WorkflowProperties GetProcessPerformanceProperties(string type)
        {
            WorkflowProperties Properties = new WorkflowProperties();

            if (string.Equals(type,"ProcessPerformance", StringComparison.InvariantCultureIgnoreCase))
            {
                // For "ProcessPerformance" the rows hold per-process duration statistics
                // (expected, minimum, maximum, average) together with period columns and a
                // DataLevel.
                Properties.Add(new WorkflowProperty("Process Set ID", "ProcSetID", "System.Int32", SoType.Number));
                Properties.Add(new WorkflowProperty("Proc", "Proc", "System.Int32", SoType.Number));
                Properties.Add(new WorkflowProperty("Folder", "Folder", "System.String",SoType.Text));
                Properties.Add(new WorkflowProperty("Process Full Name", "ProcessName", "System.String",SoType.Text));
                // Day is typed as DateTime in this branch but as text in the activity branch, so
                // the two lists return this column in different forms.
                Properties.Add(new WorkflowProperty("Day", "Day", "System.DateTime", SoType.DateTime));
                Properties.Add(new WorkflowProperty("Week", "Week", "System.String", SoType.Text));
                Properties.Add(new WorkflowProperty("Month", "Month", "System.String", SoType.Text));
                Properties.Add(new WorkflowProperty("Year", "Year", "System.String", SoType.Text));
                Properties.Add(new WorkflowProperty("Expected Duration", "ExpectedDuration", "System.Decimal", SoType.Decimal));
                Properties.Add(new WorkflowProperty("Minimum Duration", "MinDuration", "System.Decimal", SoType.Decimal));
                Properties.Add(new WorkflowProperty("Maximum Duration", "MaxDuration", "System.Decimal", SoType.Decimal));
                Properties.Add(new WorkflowProperty("Avgerage Duration", "AvgDuration", "System.Decimal", SoType.Decimal));
                Properties.Add(new WorkflowProperty("Status", "Status", "System.String",SoType.Text));
                Properties.Add(new WorkflowProperty("Start Date", "StartDate", "System.DateTime", SoType.DateTime));
                Properties.Add(new WorkflowProperty("Finish Date", "FinishDate", "System.DateTime", SoType.DateTime));
                Properties.Add(new WorkflowProperty("DataLevel", "DataLevel", "System.Int32", SoType.Number));
            }
            else if (string.Equals(type,"ProcessPerformanceActivity", StringComparison.InvariantCultureIgnoreCase))
            {
                // For "ProcessPerformanceActivity" the rows break the statistics down by activity
                // and destination, using the key ActInstDestID.
                Properties.Add(new WorkflowProperty("Process Set ID", "ProcSetID", "System.Int32", SoType.Number));
                Properties.Add(new WorkflowProperty("Process Name", "ProcessName","System.String",SoType.Text));
                Properties.Add(new WorkflowProperty("Activity ID", "ActID", "System.Int32", SoType.Number));
                Properties.Add(new WorkflowProperty("Activity Name", "ActivityName", "System.String",SoType.Text));
                Properties.Add(new WorkflowProperty("Activity Instance Destination ID", "ActInstDestID", "System.Int32", SoType.Number));
                Properties.Add(new WorkflowProperty("Destination", "Destination", "System.String", SoType.Text));
                Properties.Add(new WorkflowProperty("Expected Duration", "ExpectedDuration", "System.Decimal", SoType.Decimal));
                Properties.Add(new WorkflowProperty("Minimum Duration", "MinDuration", "System.Decimal", SoType.Decimal));
                Properties.Add(new WorkflowProperty("Maximum Duration", "MaxDuration", "System.Decimal", SoType.Decimal));
                Properties.Add(new WorkflowProperty("Average Duration", "AvgDuration", "System.Decimal", SoType.Decimal));
                Properties.Add(new WorkflowProperty("Folder", "Folder", "System.String",SoType.Text));
                Properties.Add(new WorkflowProperty("Day", "Day", "System.String", SoType.Text));
                Properties.Add(new WorkflowProperty("Week", "Week", "System.String", SoType.Text));
                Properties.Add(new WorkflowProperty("Month", "Month", "System.String", SoType.Text));
                Properties.Add(new WorkflowProperty("Year", "Year", "System.String", SoType.Text));
                // DataLevel appears in all three performance lists with the same key and type.
                Properties.Add(new WorkflowProperty("DataLevel", "DataLevel", "System.Int32", SoType.Number));
                Properties.Add(new WorkflowProperty("Activity Display Name", "ActivityDisplayName", "System.String", SoType.Text));
            }
            else if (string.Equals(type,"ProcessPerformanceDetail", StringComparison.InvariantCultureIgnoreCase))
            {
                // For "ProcessPerformanceDetail" the rows are individual events. They carry
                // worklist and instance IDs next to the same ActID and ActInstDestID keys as the
                // activity list.
                Properties.Add(new WorkflowProperty("Folio", "Folio", "System.String",SoType.Text));
                Properties.Add(new WorkflowProperty("Event Name", "EventName", "System.String",SoType.Text));
                Properties.Add(new WorkflowProperty("Status", "Status", "System.String",SoType.Text));
                Properties.Add(new WorkflowProperty("StartDate", "StartDate", "System.DateTime", SoType.DateTime));
                Properties.Add(new WorkflowProperty("FinishDate", "FinishDate", "System.DateTime", SoType.DateTime));
                Properties.Add(new WorkflowProperty("Week", "Week", "System.String", SoType.Text));
                Properties.Add(new WorkflowProperty("Month", "Month", "System.String", SoType.Text));
                Properties.Add(new WorkflowProperty("Year", "Year", "System.String", SoType.Text));
                Properties.Add(new WorkflowProperty("Duration", "Duration", "System.Int32", SoType.Number));
                Properties.Add(new WorkflowProperty("Activity ID", "ActID", "System.Int32", SoType.Number));
                Properties.Add(new WorkflowProperty("Activity Instance Destination ID", "ActInstDestID", "System.Int32", SoType.Number));
                Properties.Add(new WorkflowProperty("Process Set ID", "ProcSetID", "System.Int32", SoType.Number));
                Properties.Add(new WorkflowProperty("Process Instance ID", "ProcInstID", "System.Int32", SoType.Number));
                Properties.Add(new WorkflowProperty("Worklist ID", "WorklistID", "System.Int32", SoType.Number));
                Properties.Add(new WorkflowProperty("Destination", "Destination", "System.String", SoType.Text));
                Properties.Add(new WorkflowProperty("DataLevel", "DataLevel", "System.Int32", SoType.Number));
                // The display name "User" is bound to the key ActInstDestUser.
                Properties.Add(new WorkflowProperty("User", "ActInstDestUser", "System.String",SoType.Text));
            }

            return Properties;
        }

        /// <summary>
        /// Selects by case-sensitive == like GetUserWorkloadProperties. An unmatched or null type
        /// gives an empty list.
        /// </summary>
        private WorkflowProperties GetWorklistStatisticsProperties(string type)
        {
            WorkflowProperties Properties = new WorkflowProperties();

            if (type == "WorklistStatistics")
            {
                // In the statistics list, each grouping column is paired with an ID column, and
                // both are text.
                Properties.Add(new WorkflowProperty("Column1", "Column1","System.String",SoType.Text));
                Properties.Add(new WorkflowProperty("Column1 ID", "Column1ID", "System.String",SoType.Text));
                Properties.Add(new WorkflowProperty("Column2", "Column2", "System.String",SoType.Text));
                Properties.Add(new WorkflowProperty("Column2 ID", "Column2ID", "System.String",SoType.Text));
                // Count is typed as decimal, not as an integer, in this list.
                Properties.Add(new WorkflowProperty("Count", "Count", "System.Decimal", SoType.Decimal));
                Properties.Add(new WorkflowProperty("Compare", "Compare", "System.String", SoType.Text));
                Properties.Add(new WorkflowProperty("GroupBy", "GroupBy", "System.String",SoType.Text));
                Properties.Add(new WorkflowProperty("Measure", "Measure", "System.String",SoType.Text));
                Properties.Add(new WorkflowProperty("Folder", "Folder", "System.String",SoType.Text));
            }
            else if (type == "WorklistStatisticsItems")
            {
                // The items list has three text grouping columns and a decimal Duration.
                Properties.Add(new WorkflowProperty("Grouping1", "Grouping1", "System.String", SoType.Text));
                Properties.Add(new WorkflowProperty("Grouping2", "Grouping2", "System.String", SoType.Text));
                Properties.Add(new WorkflowProperty("Grouping3", "Grouping3", "System.String", SoType.Text));
                Properties.Add(new WorkflowProperty("Folio", "Folio", "System.String", SoType.Text));
                Properties.Add(new WorkflowProperty("Start Date", "StartDate", "System.DateTime", SoType.DateTime));
                Properties.Add(new WorkflowProperty("End Date", "EndDate", "System.DateTime", SoType.DateTime));
                Properties.Add(new WorkflowProperty("Duration", "Duration", "System.Decimal", SoType.Decimal));
                Properties.Add(new WorkflowProperty("Compare", "Compare", "System.String", SoType.Text));
                // The key is spelled GroupBY here and GroupBy in the statistics branch. These are
                // separate keys and are kept as they are.
                Properties.Add(new WorkflowProperty("GroupBY", "GroupBY", "System.String", SoType.Text));
                Properties.Add(new WorkflowProperty("Param1", "Param1", "System.String", SoType.Text));
                Properties.Add(new WorkflowProperty("Param2", "Param2", "System.String", SoType.Text));
            }
            return Properties;
        }

        /// <summary>
        /// Returns small lookup lists chosen by case-sensitive ==: status groups, priorities or
        /// lookup dates. Any other type yields an empty list.
        /// </summary>
        private WorkflowProperties GetWorkflowProperties(string type)
        {
            WorkflowProperties Properties = new WorkflowProperties();

            if (type == "WorkflowStatus")
            {
                Properties.Add(new WorkflowProperty("GroupName", "GroupName", "System.String", SoType.Text));
                Properties.Add(new WorkflowProperty("StatusID", "StatusID", "System.Int32", SoType.Number));
                Properties.Add(new WorkflowProperty("Status", "Status","System.String",SoType.Text));                             
            }
            else if (type == "WorkflowPriority")
            {
                Properties.Add(new WorkflowProperty("ID", "ID", "System.Int32", SoType.Number));
                Properties.Add(new WorkflowProperty("Priority", "Priority", "System.String", SoType.Text));
            }
            else if (type == "WorkflowLookupDate")
            {
                // The date lookup pairs a numeric ID with a Date held as text, not as DateTime.
                Properties.Add(new WorkflowProperty("ID", "ID", "System.Int32", SoType.Number));
                Properties.Add(new WorkflowProperty("Date", "Date", "System.String", SoType.Text));
            }

            return Properties;
        }

        #endregion

        #region SmartAPI

        /// <summary>
        /// Wraps a column as an SDK Property. The MetaData gets the display name and two service
        /// properties: WorkflowFieldType set to source and WorkflowName set to workflowName. A
        /// fresh MetaData is built on each call, so the two keys are added only once per object.
        /// </summary>
        private Property GetProperty(string displayName, string systemName, string workflowName, string type, SoType soType, string source)
        {
            MetaData temp = new MetaData();
            temp.ServiceProperties.Add("WorkflowFieldType", source);
            temp.ServiceProperties.Add("WorkflowName", workflowName);
            temp.DisplayName = displayName;
            // The MetaData is fully filled in before it is passed to the constructor. The system
            // name, type string and SoType are passed straight through.
            Property tempProp = new Property(systemName, type, soType, temp);
            // ExtendType is set to "default" on every property built here and in GetXMLProperty.
            tempProp.ExtendType = "default";

            return tempProp;
        }

        /// <summary>
        /// Same metadata as GetProperty, but it builds an XmlProperty from a schema instead of a
        /// type string and SoType. It is returned as its Property base type, so callers can mix
        /// both kinds in one collection.
        /// </summary>
        private Property GetXMLProperty(string displayName, string systemName, string workflowName, XmlSchema schema, string source)
        {
            MetaData temp = new MetaData();
            temp.ServiceProperties.Add("WorkflowFieldType", source);
            temp.ServiceProperties.Add("WorkflowName", workflowName);
            temp.DisplayName = displayName;
            XmlProperty tempProp = new XmlProperty(systemName, temp, schema);
            tempProp.ExtendType = "default";

            return tempProp;
        }

        /// <summary>
        /// Builds a service folder whose metadata holds only the display name. No WorkflowFieldType
        /// or WorkflowName service properties are added here.
        /// </summary>
        private ServiceFolder GetFolder(string displayName, string systemName)
        {
            MetaData temp = new MetaData();
            temp.DisplayName = displayName;
            ServiceFolder folder = new ServiceFolder(systemName, temp);

            return folder;
        }

        /// <summary>
        /// Builds a Method from a name, display name and method type. Each optional argument is
        /// applied only when it is non-null, so passing null leaves the Method's own value for that
        /// member untouched.
        /// </summary>
        private Method GetMethod(string displayName, string systemName, MethodType type, RequiredProperties reqProps, InputProperties InputProperties, ReturnProperties ReturnProperties)
        {
            Method tempMethod = new Method();

            tempMethod.Name = systemName;
            tempMethod.MetaData.DisplayName = displayName;
            tempMethod.Type = type;
            if (reqProps != null)
            {
                // The required properties are not stored directly. They are wrapped in a new
                // Validation, which becomes the method's Validation.
                tempMethod.Validation = new Validation(reqProps);
            }
            if (InputProperties != null)
            {
                tempMethod.InputProperties = InputProperties;
            }
            if (ReturnProperties != null)
            {
                tempMethod.ReturnProperties = ReturnProperties;
            }
            return tempMethod;
        }

        /// <summary>
        /// Same as the six-argument overload, plus MethodParameters. Any change to how name,
        /// validation, inputs or returns are set must be made in both overloads to keep them
        /// consistent.
        /// </summary>
        private Method GetMethod(string displayName, string systemName, MethodType type, RequiredProperties reqProps, InputProperties InputProperties, ReturnProperties ReturnProperties, MethodParameters methodParams)
        {
            Method tempMethod = new Method();

            tempMethod.Name = systemName;
            tempMethod.MetaData.DisplayName = displayName;
            tempMethod.Type = type;
            if (reqProps != null)
            {
                tempMethod.Validation = new Validation(reqProps);
            }
            if (InputProperties != null)
            {
                tempMethod.InputProperties = InputProperties;
            }
            if (ReturnProperties != null)
            {
                tempMethod.ReturnProperties = ReturnProperties;
            }
            // MethodParameters is assigned only when non-null, following the same rule as the
            // other optional arguments.
            if (methodParams != null) 
            {
                tempMethod.MethodParameters = methodParams;
            }


            return tempMethod;
        }

        #endregion

        #endregion
    }
}
