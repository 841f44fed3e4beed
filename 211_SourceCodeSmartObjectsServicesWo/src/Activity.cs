/*
 * Holds one workflow activity's descriptive values and runs report queries about it against two
 * databases. GetActivityInstances loads the AllActivityInstances query template from an embedded
 * XML resource and turns it into a text DacCommand on the workflow log settings. It runs that
 * command and maps each row to an ActivityInstance along with its process data and XML fields.
 * GetActivityInstancesSQL builds the same query and parameters into a SqlExecute without running
 * it. GetEvents calls a stored procedure through the workflow settings and stamps each Event with
 * this activity's ProcessFullName, WorkflowName, Active and Version, so set those before calling
 * it.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Xml;
using SourceCode.Data.DacClient;
using SourceCode.Data;
using SourceCode.Xml;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    /// <summary>
    /// Summary description for Activity.
    /// </summary>
    public class Activity
    {
        #region Database Settings

        /// <summary>
        /// Used for the report queries, and handed on to every ActivityInstance, ProcessInstance,
        /// Events and Event created here.
        /// </summary>
        DacSettings _workflowLogDacSettings;
        /// <summary>
        /// Used only by GetEvents, to run the stored procedure.
        /// </summary>
        DacSettings _workflowDacSettings;
        #endregion

        #region Class Properties
        /// <summary>
        /// HelperFunctions.CreateDacSettings turns each connection string into its own DacSettings
        /// before the other constructor stores them.
        /// </summary>
        public Activity(string workflowLogConnectionString, string workflowConnectionString) : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString), HelperFunctions.CreateDacSettings(workflowConnectionString))
        {
        }
        public Activity(DacSettings workflowLogDacSettings, DacSettings workflowDacSettings)
        {
            _workflowLogDacSettings = workflowLogDacSettings;
            _workflowDacSettings = workflowDacSettings;
        }

        private string _name;

        private int _procSetID;

        private string _activityDisplayName;


        private string _workflowName;
        /// <summary>
        /// Only stored through the Events property; GetEvents returns a new collection and does not
        /// assign it here.
        /// </summary>
        private Events _events;
        private int _version;

        private bool _active;
        private int _activityID;
        /// <summary>
        /// Backs ProcessFullName and forms the first part of every event name built in GetEvents.
        /// </summary>
        private string _fullName;

        /// <summary>
        /// Process Full Name.
        /// </summary>
        public string ProcessFullName
        {
            get
            {
                return _fullName;
            }
            set
            {
                _fullName = value;
            }
        }
        /// <summary>
        /// Activity ID.
        /// </summary>
        public int ActivityID
        {
            get
            {
                return _activityID;
            }
            set
            {
                _activityID = value;
            }
        }
        /// <summary>
        /// Specifies whether the Activity is active.
        /// </summary>
        public bool Active
        {
            get
            {
                return _active;
            }
            set
            {
                _active = value;
            }
        }
        /// <summary>
        /// Verion.
        /// </summary>
        public int Version
        {
            get
            {
                return _version;
            }
            set
            {
                _version = value;
            }
        }
        /// <summary>
        /// Events.
        /// </summary>
        public Events Events
        {
            get
            {
                return _events;
            }
            set
            {
                _events = value;
            }
        }
        /// <summary>
        /// Workflow Name.
        /// </summary>
        public string WorkflowName
        {
            get
            {
                return _workflowName;
            }
            set
            {
                _workflowName = value;
            }
        }
        /// <summary>
        /// Activity Display Name.
        /// </summary>
        public string ActivityDisplayName
        {
            get
            {
                return _activityDisplayName;
            }
            set
            {
                _activityDisplayName = value;
            }
        }
        /// <summary>
        /// Process Set ID.
        /// </summary>
        public int ProcessSetID
        {
            get
            {
                return _procSetID;
            }
            set
            {
                _procSetID = value;
            }
        }
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }
        public int ProcID
        {
            get;
            set;
        }
        #endregion

        #region Class Methods
        /// <summary>
        /// Retrieves a list of activity instances.
        /// </summary>
        /// <param name="user">The currently logged in user.</param>
        /// <param name="filter">Filter dictionary.</param>
        /// <param name="filterString">The filter string.</param>
        /// <returns>A list of activity instances.</returns>
        public ActivityInstances GetActivityInstances(string user, System.Collections.Generic.Dictionary<string, string> filter, string filterString, string containers)
        {
            // Returns a new ActivityInstances built from the query result; when no row comes back,
            // the returned collection is empty rather than null.
            ActivityInstances actInst = new ActivityInstances(_workflowLogDacSettings);
            // The query template is read from the assembly's embedded resources, so this resource
            // name must match the embedded file exactly.
            XmlDocument document = GetType().Assembly.GetManifestResourceStream(@"SourceCode.SmartObjects.Services.WorkflowReporting.Reports.AllActivityInstances.xml").CreateXmlDocument();

            // Query the database.
            DataTable result = new DataTable("result");
            DacCommand cmd = null;

            // A non-empty filterString selects the four-argument GetReportQuery overload; null or
            // empty uses the overload that builds the query from the filter dictionary alone.
            if (!string.IsNullOrEmpty(filterString))
            {
                cmd = _workflowLogDacSettings.CreateCommand(HelperFunctions.GetReportQuery(document, null, filter, filterString), CommandType.Text);
            }
            else
            {
                cmd = _workflowLogDacSettings.CreateCommand(HelperFunctions.GetReportQuery(document, null, filter), CommandType.Text);
            }
			
            // Adds the parameters that the template and filter dictionary call for; the fixed
            // @User, @Proc and @Containers parameters follow.
            HelperFunctions.AddCommandParameters(ref cmd, document, filter);

            cmd.Parameters.AddWithValue("@User", user);

            // @Proc is passed as the literal None in this report.
            cmd.Parameters.AddWithValue("@Proc", "None");
            cmd.Parameters.AddWithValue("@Containers", containers);

            // The template holds a {0} slot for a server and catalog prefix, which the SQL variant
            // fills. Removing it here makes the names resolve in the database of the command's own
            // connection.
            cmd.CommandText = cmd.CommandText.Replace("{0}", "");

            // The using block disposes the command once the DataTable has been read.
            using (cmd)
            {
                result = cmd.ExecuteDataTable();
            }

            if (result.Rows.Count > 0)
            {
                foreach (DataRow row in result.Rows)
                {
                    ActivityInstance item = new ActivityInstance(_workflowLogDacSettings);
                    // These columns must hold integers: a DBNull becomes an empty string and
                    // int.Parse throws FormatException.
                    item.ProcessInstanceID = int.Parse(row["ProcessInstanceID"].ToString());
                    item.ActivityInstanceID = int.Parse(row["ActivityInstanceID"].ToString());
                    item.Duration = int.Parse(row["Duration"].ToString());
                    item.ExpectedDuration = int.Parse(row["ExpectedDuration"].ToString());
                    item.ActivityDisplayName = row["ActivityDisplayName"].ToString();
                    // StartDate must be a non-null DateTime for the cast to succeed.
                    item.StartDate = HelperFunctions.CorrectMilliseconds((DateTime)row["StartDate"]);
                    // A DBNull FinishDate, as for a running instance, is left unset.
                    if (row["FinishDate"] != DBNull.Value)
                        item.FinishDate = HelperFunctions.CorrectMilliseconds((DateTime)row["FinishDate"]);
                    item.ActivityName = row["ActivityName"].ToString();
                    item.Priority = row["Priority"].ToString();
                    item.Status = row["Status"].ToString();

                    // Each row makes two further calls keyed by ProcessInstanceID, so the work
                    // grows with the number of rows returned.
                    ProcessInstance procInst = new ProcessInstance(_workflowLogDacSettings);

                    item.ProcessDataFields = procInst.GetProcessInstanceDataFields(item.ProcessInstanceID);
                    item.ProcessXMLFields = procInst.GetProcessInstanceXMLFields(item.ProcessInstanceID);

                    actInst.Add(item);
                }
            }
            return actInst;
        }
        /// <summary>
        /// Returns the SQL query string to retrieve the Activity Instances entities.
        /// </summary>
        public string GetActivityInstancesSQL(string user, System.Collections.Generic.Dictionary<string, string> filter, string filterString, SourceCode.SmartObjects.Services.ServiceSDK.Objects.SqlExecute se, string containers)
        {
            // Unlike GetActivityInstances, this runs nothing. It fills se with parameters and
            // query text and returns the same text it stores in se.SqlQuery; filterString is
            // passed on even when it is empty.
            XmlDocument document = GetType().Assembly.GetManifestResourceStream(@"SourceCode.SmartObjects.Services.WorkflowReporting.Reports.AllActivityInstances.xml").CreateXmlDocument();
            // A null user is sent as DBNull.Value so the parameter is still supplied.
            se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@User", (object)user ?? DBNull.Value));
            se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Proc", "None"));
            se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Containers", containers));

            string serverSchema = string.Empty;
            // The prefix replaces {0} in the template. With ServerName S and InitialCatalog K it
            // is [S].[K].[dbo]. for a different server, and otherwise [K].[dbo]., with ServerName
            // unused.
            if (se.DifferentSQLServer)
                serverSchema = string.Format("[{0}].[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");
            else
                serverSchema = string.Format("[{1}].[{2}].", se.ServerName, se.InitialCatalog, "dbo");
            string sqlQuery = HelperFunctions.GetReportQuery(document, null, filter, filterString);

            // Parameters from the template and filter are added after the fixed ones above.
            HelperFunctions.AddSqlQueryParameters(ref se, document, filter);
            se.SqlQuery = string.Format(sqlQuery, serverSchema);
            return se.SqlQuery;
        }
        /// <summary>
        /// Schema validation handler: warnings write the text WARNING: to the console and
        /// processing continues, while errors throw an Exception carrying the validation message.
        /// </summary>
        private void ValidationCallback(object sender, System.Xml.Schema.ValidationEventArgs args)
        {
            if (args.Severity == System.Xml.Schema.XmlSeverityType.Warning)
                System.Console.Write("WARNING: ");
            else if (args.Severity == System.Xml.Schema.XmlSeverityType.Error)
                throw new Exception(args.Message);
        }
        /// <summary>
        /// Returns a collection of events.
        /// </summary>
        public Events GetEvents(int procID, int actID)
        {
            // Builds a new Events collection from the stored procedure rows for the given process
            // and activity IDs. The command runs on the workflow settings, while each Event
            // receives the workflow log settings.
            Events events = new Events(_workflowLogDacSettings);
            DataTable result = new DataTable("result");

            DacCommand cmd = _workflowDacSettings.CreateCommand();
            cmd.CommandType = CommandType.StoredProcedure;
            // Because CommandType.StoredProcedure is set above, this text is sent as a procedure
            // name rather than as query text.
            cmd.CommandText = "[Server].[soGetEvents]";

            cmd.Parameters.AddWithValue("@ProcID", procID);
            cmd.Parameters.AddWithValue("@ActID", actID);

            using (cmd)
            {
                result = cmd.ExecuteDataTable();
            }

            if (result.Rows.Count > 0)
            {
                foreach (DataRow row in result.Rows)
                {
                    Event evt = new Event(_workflowLogDacSettings);
                    // The raw name joins ProcessFullName, WorkflowName and the event name with
                    // underscores before FormatObjectName is applied; for example P, W and E give
                    // P_W_E.
                    evt.Name = HelperFunctions.FormatObjectName(_fullName + "_" + _workflowName + "_" + row["EventName"].ToString());
                    // The EventType column must come back as a byte, or the unboxing cast throws
                    // InvalidCastException; the number is then cast to Event.EventType.
                    evt.Type = (Event.EventType)(Convert.ToInt32((byte)row["EventType"]));
                    // The event's WorkflowName takes the event's own name, not this activity's
                    // WorkflowName.
                    evt.WorkflowName = row["EventName"].ToString();
                    // Active and Version are copied from this activity, so the events reflect its
                    // state at the time of the call.
                    evt.Active = _active;
                    evt.Version = _version;
                    events.Add(evt);
                }
            }
            return events;
        }
        #endregion
    }
}
