/*
 * Loads workload measures, each holding a direction, a destination and an instance count, from the
 * embedded UserWorkloadMeasure.xml report definition. GetUserWorkloadMeasures takes "ActInstID"
 * out of the caller's filter dictionary and binds it as @InputActInstID. That parameter name also
 * replaces the [pActInstID] token in the definition. The method then builds the query with
 * HelperFunctions, runs it against the workflow log settings, and fills a new collection that
 * shares those settings. Dispose clears and drops the list, so the collection must not be
 * enumerated, indexed or added to afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SourceCode.Data;


using System.Xml;
using SourceCode.Data.DacClient;
using System.Data;
using SourceCode.Xml;
using System.Data.SqlClient;
using System.Reflection;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    /// <summary>
    /// The UserWorkloadMeasure object
    /// </summary>
    public class UserWorkloadMeasure
    {
        /// <summary>
        /// Set only by the constructors that take settings or a connection string; each row object
        /// that GetUserWorkloadMeasures creates uses the parameterless constructor and leaves it
        /// null.
        /// </summary>
        private DacSettings _workflowLogDacSettings;

        /// <summary>
        /// Gets the Direction property
        /// </summary>
        public int Direction
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the Destination property
        /// </summary>
        public string Destination
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the InstanceCount property
        /// </summary>
        public int InstanceCount
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the ActInstID property
        /// </summary>
        public int ActInstID
        {
            // GetUserWorkloadMeasures never sets this, so it stays 0 on loaded items.
            get;
            set;
        }

        /// <summary>
        /// UserWorkloadMeasure default Constructor
        /// </summary>
        public UserWorkloadMeasure()
        {
        }

        /// <summary>
        /// UserWorkloadMeasure constructor
        /// </summary>
        /// <param name="workflowLogConnectionString">Logs connection string</param>
        public UserWorkloadMeasure(String workflowLogConnectionString) : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString))
        {
        }

        /// <summary>
        /// UserWorkloadMeasure constructor
        /// </summary>
        /// <param name="workflowLogDacSettings">Logs Dac Settings</param>
        public UserWorkloadMeasure(DacSettings workflowLogDacSettings) : this()
        {
            // Chains to the parameterless constructor first, then stores the settings.
            _workflowLogDacSettings = workflowLogDacSettings;
        }
    }

    /// <summary>
    /// Collection class that contains UserWorkloadMeasure instances.
    /// </summary>
    public class UserWorkloadMeasures : IEnumerable, IDisposable
    {
        private DacSettings _workflowLogDacSettings;
        private List<UserWorkloadMeasure> _list = new List<UserWorkloadMeasure>();

        /// <summary>
        /// This method from Indexer
        /// </summary>
        public UserWorkloadMeasure this[int index]
        {
            get
            {
                // Indexes the list directly, so an index outside 0 to Count-1 throws
                // ArgumentOutOfRangeException, and after Dispose the null list throws
                // NullReferenceException.
                return _list[index];
            }
        }

        /// <summary>
        /// UserWorkloadMeasures constructor
        /// </summary>
        /// <param name="workflowLogConnectionString">Logs connection string</param>
        public UserWorkloadMeasures(String workflowLogConnectionString) : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString))
        {
        }

        /// <summary>
        /// UserWorkloadMeasure constructor
        /// </summary>
        /// <param name="workflowLogDacSettings">Logs Dac Settings</param>
        public UserWorkloadMeasures(DacSettings workflowLogDacSettings)
        {
            _workflowLogDacSettings = workflowLogDacSettings;
        }

        /// <summary>
        /// Gets the user's workloads
        /// </summary>
        public UserWorkloadMeasures GetUserWorkloadMeasures(string user, Dictionary<string, string> filter, string filterString, string containers)
        {
            // The result shares this instance's settings, so it can run the same query again.
            UserWorkloadMeasures u = new UserWorkloadMeasures(_workflowLogDacSettings);

            try
            {
                XmlDocument doc = XmlExtensions.CreateXmlDocument(GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.UserWorkloadMeasure.xml"), false);
                string[,] replacements = new string[1, 2];
                // Every "[pActInstID]" token in the definition becomes the parameter name
                // @InputActInstID, which is bound below.
                replacements[0, 0] = "[pActInstID]"; replacements[0, 1] = "@InputActInstID";
                // When the key is missing the parameter defaults to "0"; a null filter dictionary
                // throws here and the error is rethrown as a plain Exception.
                string _actInstID = filter.ContainsKey("ActInstID") ? filter["ActInstID"].ToString() : "0";
                // The key is removed from the caller's dictionary itself, so it stays gone after
                // the call. GetReportQuery and AddCommandParameters never see it, and it reaches
                // the query only through @InputActInstID.
                filter.Remove("ActInstID");

                DacCommand Command = null;

                // A non-empty filterString selects the four-argument GetReportQuery overload; null
                // or empty uses the filter dictionary alone.
                if (!string.IsNullOrEmpty(filterString))
                {
                    Command = _workflowLogDacSettings.CreateCommand(HelperFunctions.GetReportQuery(doc, replacements, filter, filterString), CommandType.Text);
                }
                else
                {
                    Command = _workflowLogDacSettings.CreateCommand(HelperFunctions.GetReportQuery(doc, replacements, filter), CommandType.Text);
                }

                Command.Parameters.AddWithValue("@User", user);
                Command.Parameters.AddWithValue("@Containers", containers);
                // The ID is bound as the string taken from the filter, or "0", not as a number.
                Command.Parameters.AddWithValue("@InputActInstID", _actInstID);
                HelperFunctions.AddCommandParameters(ref Command, doc, filter);
                // Removing "{0}" leaves table names without a server or catalog prefix, so they
                // resolve in the database of the log connection.
                Command.CommandText = Command.CommandText.Replace("{0}", "");
                using (Command)
                {
                    using (IDataReader reader = Command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            UserWorkloadMeasure m = new UserWorkloadMeasure();
                            // int.Parse needs a whole-number string: a null column gives "" and
                            // throws FormatException, which the catch block rethrows as a plain
                            // Exception.
                            m.Direction = int.Parse(reader["Direction"].ToString());
                            m.Destination = reader["Destination"].ToString();
                            m.InstanceCount = int.Parse(reader["InstanceCount"].ToString());
                            u.Add(m);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return u;
        }

        /// <summary>
        /// Add item to the collection
        /// </summary>
        public void Add(UserWorkloadMeasure item)
        {
            _list.Add(item);
        }
        /// <summary>
        /// Remove item from the collection
        /// </summary>
        public void Remove(UserWorkloadMeasure item)
        {
            _list.Remove(item);
        }

        /// <summary>
        /// Dispose member variable to de-allocate memory
        /// </summary>
        public void Dispose()
        {
            // After clearing, the list reference is set to null, so Add, Remove, the indexer and
            // GetEnumerator all throw NullReferenceException on a disposed instance, and a second
            // Dispose does too.
            _list.Clear();
            _list = null;
        }

        /// <summary>
        /// Gets enumerator object
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return _list.GetEnumerator();
        }
    }
}
