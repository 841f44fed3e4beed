/*
 * Loads a report query from the AllEventInstances.xml resource embedded in this assembly and fills
 * in its clause tokens and filters. It then either runs the query through the workflow log
 * DacSettings or returns it as SQL text for a caller-supplied SqlExecute. Both methods build the
 * same four token/value pairs. GetEventInstances executes the query, turns each row into an
 * EventInstance and also loads that row's process data and XML fields through ProcessInstance.
 * GetEventInstancesSQL adds parameters to the SqlExecute and qualifies table names with a server
 * or catalog prefix. Neither method reads the descriptive properties.
 */
using System;
using System.Data;
using SourceCode.SmartObjects.Services;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.Data;
using System.Xml;
using SourceCode.Xml;
using System.Collections.Generic;
using SourceCode.Data.DacClient;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    public class Event
    {
        #region Declarations

        /// <summary>
        /// Connection settings shared by every command and by each EventInstance and
        /// ProcessInstance created from this object.
        /// </summary>
        private SourceCode.Data.DacSettings _workflowLogDacSettings;
        private int _procSetID;
        private string _actName;
        private string _name;
        private Event.EventType _eventType;
        private string _workflowName;
        private int _version;
        private bool _active;

        /// <summary>
        /// Values start at 1, so a default Type of zero matches none of the named members.
        /// </summary>
        public enum EventType
        {
            ServerEvent = 1,
            ClientEvent = 2,
            IPCEvent = 3
        }

        #endregion Declarations

        /// <summary>
        /// Builds DacSettings from the connection string through HelperFunctions and passes them to
        /// the other constructor.
        /// </summary>
        public Event(string workflowLogConnectionString)
            : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString))
        {
        }

        public Event(SourceCode.Data.DacSettings workflowLogDacSettings)
        {
            _workflowLogDacSettings = workflowLogDacSettings;
        }

        #region Properties

        public bool Active
        {
            get { return _active; }
            set { _active = value; }
        }

        public int Version
        {
            get { return _version; }
            set { _version = value; }
        }

        public string WorkflowName
        {
            get { return _workflowName; }
            set { _workflowName = value; }
        }

        public Event.EventType Type
        {
            get { return _eventType; }
            set { _eventType = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string ActivityName
        {
            get { return _actName; }
            set { _actName = value; }
        }

        public int ProcessSetID
        {
            get { return _procSetID; }
            set { _procSetID = value; }
        }

        #endregion Properties

        /// <summary>
        /// Runs the all-event-instances report for the given user and containers and returns one
        /// EventInstance per row, or an empty collection when no rows match. filter must not be
        /// null because its Count is read, and each row also triggers two ProcessInstance lookups.
        /// </summary>
        public EventInstances GetEventInstances(string user, System.Collections.Generic.Dictionary<string, string> filter, string filterString, string containers)
        {
            EventInstances eis = new EventInstances(_workflowLogDacSettings);

            try
            {
                System.Xml.XmlDocument doc = XmlExtensions.CreateXmlDocument(GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.AllEventInstances.xml"), false);
                // Token/value pairs handed to GetReportQuery: rows 0 and 2 supply comparison
                // operators, row 1 supplies the free-text filter, and row 3 supplies the keyword
                // that joins the next condition.
                string[,] otherFilterInfo = new string[4, 2];
                otherFilterInfo[0, 0] = "[SMALLER THAN]";
                otherFilterInfo[0, 1] = "<";
                otherFilterInfo[1, 0] = "[XWHERE CLAUSE]";
                otherFilterInfo[1, 1] = filterString;
                otherFilterInfo[2, 0] = "[NOT EQUAL]";
                otherFilterInfo[2, 1] = "<>";
                otherFilterInfo[3, 0] = "[XCLAUSE]";
                // Picks AND when any filter exists and WHERE otherwise; for example, an empty
                // filterString with a filter of zero entries gives WHERE.
                if (filterString != String.Empty || filter.Count != 0)
                {
                    otherFilterInfo[3, 1] = " AND ";
                }
                else
                {
                    otherFilterInfo[3, 1] = " WHERE ";
                }

                SourceCode.Data.DacClient.DacCommand cmd = null;
                // The overload that takes filterString is used only when filterString is
                // non-empty.
                if (!String.IsNullOrEmpty(filterString))
                    cmd = _workflowLogDacSettings.CreateCommand(HelperFunctions.GetReportQuery(doc, otherFilterInfo, filter, filterString), CommandType.Text);
                else
                    cmd = _workflowLogDacSettings.CreateCommand(HelperFunctions.GetReportQuery(doc, otherFilterInfo, filter), CommandType.Text);

                HelperFunctions.AddCommandParameters(ref cmd, doc, filter);
                cmd.Parameters.AddWithValue("@User", user);
                cmd.Parameters.AddWithValue("@Containers", containers);

                // Removes the {0} placeholder so table names stay unqualified, whereas
                // GetEventInstancesSQL fills the same placeholder with a server or catalog prefix.
                cmd.CommandText = cmd.CommandText.Replace("{0}", "");

                using (cmd)
                {
                    using (IDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            EventInstance ei = new EventInstance(_workflowLogDacSettings);
                            // Integer columns are read through ToString and Int32.Parse, so a
                            // DBNull in ActivityInstanceID, Duration, IPCID or ProcessInstanceID
                            // throws and ends the whole call.
                            ei.ActivityInstanceID = Int32.Parse(dr["ActivityInstanceID"].ToString());
                            ei.ActivityName = dr["ActivityName"].ToString();
                            ei.ActivityDisplayName = dr["ActivityDisplayName"].ToString();
                            ei.Destination = dr["Destination"].ToString();
                            ei.Duration = Int32.Parse(dr["Duration"].ToString());
                            ei.EventName = dr["EventName"].ToString();
                            // A DBNull FinishDate, as for a running instance, is left unset.
                            if (dr["FinishDate"] != DBNull.Value)
                            {
                                var finishDate = (DateTime)dr["FinishDate"];
                                // At 500 milliseconds or more, one second is added and the
                                // milliseconds are kept: 10:00:00.600 becomes 10:00:01.600, while
                                // 10:00:00.400 is unchanged.
                                ei.FinishDate = finishDate.Millisecond > 499 ? finishDate.AddSeconds(1) : finishDate;
                            }
                            ei.IPCID = Int32.Parse(dr["IPCID"].ToString());
                            ei.Priority = dr["Priority"].ToString();
                            // StartDate is cast directly, so unlike FinishDate it must not be
                            // DBNull.
                            var startDate = (DateTime)dr["StartDate"];
                            ei.StartDate = startDate.Millisecond > 499 ? startDate.AddSeconds(1) : startDate;
                            ei.Status = dr["Status"].ToString();
                            ei.ProcessInstanceID = Int32.Parse(dr["ProcessInstanceID"].ToString());

                            ProcessInstance pi = new ProcessInstance(_workflowLogDacSettings);
                            ei.ProcessDataFields = pi.GetProcessInstanceDataFields(ei.ProcessInstanceID);
                            ei.ProcessXMLFields = pi.GetProcessInstanceXMLFields(ei.ProcessInstanceID);

                            eis.Add(ei);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception that carries only the message.
                throw new Exception(ex.Message);
            }

            return eis;
        }

        public string GetEventInstancesSQL(string user, Dictionary<string, string> filter, string filterString, SqlExecute se, string containers)
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();

            try
            {
                doc.LoadXmlDocument(GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.AllEventInstances.xml"), false);
                string[,] otherFilterInfo = new string[4, 2];
                otherFilterInfo[0, 0] = "[SMALLER THAN]";
                otherFilterInfo[0, 1] = "<";
                otherFilterInfo[1, 0] = "[XWHERE CLAUSE]";
                otherFilterInfo[1, 1] = filterString;
                otherFilterInfo[2, 0] = "[NOT EQUAL]";
                otherFilterInfo[2, 1] = "<>";
                otherFilterInfo[3, 0] = "[XCLAUSE]";
                if (filterString != String.Empty || filter.Count != 0)
                {
                    otherFilterInfo[3, 1] = " AND ";
                }
                else
                {
                    otherFilterInfo[3, 1] = " WHERE ";
                }

                String query = null;
                if (!String.IsNullOrEmpty(filterString))
                    query = HelperFunctions.GetReportQuery(doc, otherFilterInfo, filter, filterString);
                else
                    query = HelperFunctions.GetReportQuery(doc, otherFilterInfo, filter);

                // A null user is sent as DBNull.Value, while containers is passed as given.
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@User", (object)user ?? DBNull.Value));
                se.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Containers", containers));

                string serverName = string.Empty;

                // For example, ServerName SRV and InitialCatalog Log give [SRV].[Log].[dbo]. for a
                // different server and [Log].[dbo]. otherwise; this prefix replaces each {0} in
                // the query.
                if (se.DifferentSQLServer)
                {
                    serverName = "[" + se.ServerName + "].[" + se.InitialCatalog + "].[dbo].";
                }
                else
                {
                    serverName = "[" + se.InitialCatalog + "].[dbo].";
                }

                query = query.Replace("{0}", serverName);
                // Filter parameters are added through ref se only after the query text is built.
                HelperFunctions.AddSqlQueryParameters(ref se, doc, filter);

                return query;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                // Some clean up
                doc.RemoveAll();
                doc = null;
            }
        }
    }
}
