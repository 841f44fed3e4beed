/*
 * Loads per-user workload rows, each naming a user, a process, an activity ID and name, and an
 * instance count, from the embedded UserWorkload.xml report definition.
 * UserWorkloads.GetUserWorkloads builds the query with HelperFunctions.GetReportQuery and no token
 * replacements. It removes the "{0}" placeholder, binds @User, @Containers and the filter-derived
 * parameters, and reads the rows into a new collection. GetUserWorkloadsSQL builds the same query
 * text and returns it without binding anything. In both methods any exception is rethrown as a
 * plain Exception carrying only the original message.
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
    /// The UserWorkload object
    /// </summary>
    public class UserWorkload
    {
        /// <summary>
        /// Set only by the constructors that take settings or a connection string; the
        /// parameterless constructor, which GetUserWorkloads uses for each row, leaves it null.
        /// </summary>
        private DacSettings _workflowLogDacSettings;

        /// <summary>
        /// Gets the ProcSetID property
        /// </summary>
        public int ProcSetID
        {
            // GetUserWorkloads never sets this, so it stays 0 on loaded items.
            get;
            set;
        }

        /// <summary>
        /// Gets the Username property
        /// </summary>
        public string UserName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the ProcessName property
        /// </summary>
        public string ProcessName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the ActID property
        /// </summary>
        public int ActID
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the ActName property
        /// </summary>
        public string ActivityName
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
        /// UserWorkload default constructor
        /// </summary>
        public UserWorkload()
        {
        }

        /// <summary>
        /// UserWorkload constructor
        /// </summary>
        /// <param name="workflowLogConnectionString">Logs connection string</param>
        public UserWorkload(String workflowLogConnectionString) : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString))
        {
        }

        /// <summary>
        /// UserWorkload constructor
        /// </summary>
        /// <param name="workflowLogDacSettings">Logs Dac Settings</param>
        public UserWorkload(DacSettings workflowLogDacSettings)
        {
            _workflowLogDacSettings = workflowLogDacSettings;
        }
    }

    /// <summary>
    /// Collection class that contains UserWorkload instances.
    /// </summary>
    public class UserWorkloads : IEnumerable
    {
        /// <summary>
        /// GetUserWorkloads creates its command from these settings, so an instance built with the
        /// parameterless constructor has null here and that call fails.
        /// </summary>
        private DacSettings _workflowLogDacSettings;
        private List<UserWorkload> _list = new List<UserWorkload>();

        /// <summary>
        /// UserWorkloads constructor
        /// </summary>
        public UserWorkloads()
        {
        }

        /// <summary>
        /// UserWorkloads constructor
        /// </summary>
        /// <param name="workflowLogConnectionString">Logs connection string</param>
        public UserWorkloads(String workflowLogConnectionString) : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString))
        {
        }

        /// <summary>
        /// UserWorkloads constructor
        /// </summary>
        /// <param name="workflowLogDacSettings">Logs Dac Settings</param>
        public UserWorkloads(DacSettings workflowLogDacSettings)
        {
            _workflowLogDacSettings = workflowLogDacSettings;
        }

        /// <summary>
        /// this method from Indexer
        /// </summary>
        public UserWorkload this[int i]
        {
            get
            {
                // Indexes the list directly, so an index outside 0 to Count-1 throws
                // ArgumentOutOfRangeException.
                return _list[i];
            }
        }
      
        /// <summary>
        /// Add item to the collection
        /// </summary>
        public void Add(UserWorkload item)
        {
            _list.Add(item);
        }

        /// <summary>
        /// Remove item from the collection
        /// </summary>
        public void Remove(UserWorkload item)
        {
            _list.Remove(item);
        }

        /// <summary>
        /// Gets the user's workloads
        /// </summary>
        public UserWorkloads GetUserWorkloads(string user, Dictionary<string, string> filter, string filterString, string containers)
        {
            // The result is built with the parameterless constructor, so it carries no settings
            // and cannot itself run GetUserWorkloads.
            UserWorkloads u = new UserWorkloads();

            try
            {
                XmlDocument doc = XmlExtensions.CreateXmlDocument(GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.UserWorkload.xml"), false);

                DacCommand Command = null;
                // A non-empty filterString selects the four-argument GetReportQuery overload; null
                // or empty uses the filter dictionary alone.
                if (!string.IsNullOrEmpty(filterString))
                {
                    // Null replacements means no tokens in the definition are swapped before the
                    // query is built.
                    Command = _workflowLogDacSettings.CreateCommand(HelperFunctions.GetReportQuery(doc, null, filter, filterString), CommandType.Text);
                }
                else
                {
                    Command = _workflowLogDacSettings.CreateCommand(HelperFunctions.GetReportQuery(doc, null, filter), CommandType.Text);
                }
                Command.Parameters.AddWithValue("@User", user);
                Command.Parameters.AddWithValue("@Containers", containers);
                // Removing "{0}" leaves table names without a server or catalog prefix, so they
                // resolve in the database of the log connection.
                Command.CommandText = Command.CommandText.Replace("{0}", "");

                // The filter parameters are added after @User and @Containers, so names that
                // HelperFunctions derives from the filter must not repeat those two.
                HelperFunctions.AddCommandParameters(ref Command, doc, filter);
                using (Command)
                {
                    using (IDataReader reader = Command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            UserWorkload s = new UserWorkload();
                            s.UserName = reader["UserName"].ToString();
                            s.ProcessName = reader["ProcessName"].ToString();
                            // int.Parse needs a whole-number string: a null column gives "" and
                            // throws FormatException, which reaches the catch block below.
                            s.ActID = int.Parse(reader["ActID"].ToString());
                            s.ActivityName = reader["ActivityName"].ToString();
                            s.InstanceCount = int.Parse(reader["InstanceCount"].ToString());
                            u.Add(s);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception whose message matches the original, not the
                // original exception type.
                throw new Exception(ex.Message);
            }
            return u;
        }

        /// <summary>
        /// Gets the user's workloads
        /// </summary>
        public string GetUserWorkloadsSQL(string user, Dictionary<string, string> filter, string filterString, string containers)
        {
            // Unlike GetUserWorkloads, this returns the text with any "{0}" placeholder still in
            // place and binds no parameters.
            try
            {
                XmlDocument doc = XmlExtensions.CreateXmlDocument(GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.UserWorkload.xml"), false);

                string query = string.Empty;
                if (!string.IsNullOrEmpty(filterString))
                {
                    query = HelperFunctions.GetReportQuery(doc, null, filter, filterString);
                }
                else
                {
                    query = HelperFunctions.GetReportQuery(doc, null, filter);
                }
                return query;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Gets enumerator object
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            // Items are enumerated in the order they were added, which for a loaded collection is
            // the order of the reader rows.
            return _list.GetEnumerator();
        }
    }
}
