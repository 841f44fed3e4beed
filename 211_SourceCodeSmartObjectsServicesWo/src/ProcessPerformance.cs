/*
 * Runs process-performance reports against a workflow log database and turns each result row into
 * an in-memory record. Each report method follows the same steps. It loads a query definition
 * embedded in the assembly as XML and swaps placeholder tokens through
 * HelperFunctions.GetReportQuery. It then creates a text command from the DacSettings held by the
 * collection, binds the caller's user, containers and filter values, and reads the rows into a
 * fresh collection that it returns. The activity reports fill ProcessPerformanceActivity items
 * with duration figures per activity, and the detail reports fill ProcessPerformanceDetail items
 * with dates and a duration per row. A collection must be built from a connection string or
 * DacSettings before a report method is called, because the default constructor leaves the
 * settings unset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SourceCode.Data;
using SourceCode.Data.DacClient;
using System.Data;
using System.Xml;
using System.IO;
using SourceCode.Xml;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    /// <summary>
    /// class that represents process performance activity
    /// </summary>
    public class ProcessPerformanceActivities : IEnumerable, IDisposable
    {
        /// <summary>
        /// Every report method on this instance creates its command from these settings. Only the
        /// DacSettings constructor sets them, and the connection-string constructor reaches it by
        /// chaining. The default constructor leaves the field null, which includes the collections
        /// that the report methods return, so report methods must be called on a configured
        /// instance.
        /// </summary>
        private DacSettings _workflowLogDacSettings;

        /// <summary>
        /// Represent collection for ProcessPerformanceActivity
        /// </summary>
        List<ProcessPerformanceActivity> _list = new List<ProcessPerformanceActivity>();

        /// <summary>
        /// defaulr cons
        /// </summary>
        public ProcessPerformanceActivities()
        {
        }

        /// <summary>
        /// cons
        /// </summary>
        /// <param name="workflowLogConnectionString"></param>
        public ProcessPerformanceActivities(string workflowLogConnectionString)
            :
            this(HelperFunctions.CreateDacSettings(workflowLogConnectionString))
        {
        }

        /// <summary>
        /// param cons
        /// </summary>
        /// <param name="workflowLogDacSettings"></param>
        public ProcessPerformanceActivities(DacSettings workflowLogDacSettings)
            :
            this()
        {
            // Stores the settings that every later report call on this instance uses. When the
            // string constructor is used, they were first built by
            // HelperFunctions.CreateDacSettings from the connection string.
            _workflowLogDacSettings = workflowLogDacSettings;
        }

        /// <summary>
        /// indexer
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public ProcessPerformanceActivity this[int i]
        {
            // Reads straight from the backing list. An index below zero, or at or past the item
            // count, throws ArgumentOutOfRangeException from List<T>. The cast is to the type the
            // list already holds.
            get { return (ProcessPerformanceActivity)_list[i]; }
        }

        /// <summary>
        /// add an item to the collection
        /// </summary>
        /// <param name="item"></param>
        public void Add(ProcessPerformanceActivity item)
        {
            // Appends without any check, so nulls and duplicates are kept. The indexer and the
            // enumerator see items in insertion order, and the report methods add rows in the
            // order the reader returns them.
            _list.Add(item);
        }

        /// <summary>
        /// remove item from the collection based on reference
        /// </summary>
        /// <param name="item"></param>
        public void Remove(ProcessPerformanceActivity item)
        {
            // List<T>.Remove drops only the first matching item and does nothing when there is no
            // match. Matching uses the element type's Equals.
            _list.Remove(item);
        }

        /// <summary>
        /// Get Enumerator
        /// </summary>
        /// <returns></returns>
        public IEnumerator GetEnumerator()
        {
            // Returns the list's own enumerator boxed as the non-generic IEnumerator, so a foreach
            // over this collection yields object items that callers must cast. Adding or removing
            // items during enumeration makes that enumerator throw InvalidOperationException on
            // its next move.
            return (IEnumerator)_list.GetEnumerator();
        }

        /// <summary>
        /// Process Performance: Day Activity
        /// </summary>
        /// <param name="user"></param>
        /// <param name="filter"></param>
        /// <param name="filterString"></param>
        /// <param name="containers"></param>
        /// <returns></returns>
        public ProcessPerformanceActivities GetProcessPerformanceDayOnDayActivity(string user,
                                                                                  Dictionary<string, string> filter,
                                                                                  string filterString,
                                                                                  string containers)
        {
            // Rows go into this new collection, not into the current instance, so repeated calls
            // never pile rows onto the caller's object. The new collection has no DacSettings, so
            // it can hold results but cannot run reports itself.
            ProcessPerformanceActivities procCounts = new ProcessPerformanceActivities();
            try
            {
                // Manifest resource name of the embedded day-on-day query definition. It must
                // match the embedded resource name exactly, including namespace and folder, or
                // GetManifestResourceStream returns null.
                string xmlLocation =
                    "SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ProcessPerformanceDayOnDayActivity.xml";

                // Load the Process Count XML stored as binary
                Stream xmlFile = this.GetType().Assembly.GetManifestResourceStream(xmlLocation);
                // Parses the resource stream into the document that both GetReportQuery and
                // AddCommandParameters read later in this method.
                XmlDocument xmlDoc = xmlFile.CreateXmlDocument(false);
                // Token table in which column 0 holds a placeholder and column 1 the text
                // GetReportQuery puts in its place. Row 0 carries the caller's filterString. The
                // other rows map parameter placeholders to @Input names, and those names are the
                // ones bound with AddWithValue below, so adding or renaming a token means doing
                // the same to its parameter. Example: [pDay] becomes @InputDay, which is bound to
                // filter["Day"] or to "0".
                string[,] xmlTokens = new string[7, 2];
                xmlTokens[0, 0] = "[XWHERE CLAUSE]";
                xmlTokens[0, 1] = filterString;
                xmlTokens[1, 0] = "[pDataLevel]";
                xmlTokens[1, 1] = "@InputDataLevel";
                xmlTokens[2, 0] = "[pProcSetID]";
                xmlTokens[2, 1] = "@InputProcSetID";
                xmlTokens[3, 0] = "[pYear]";
                xmlTokens[3, 1] = "@InputYear";
                xmlTokens[4, 0] = "[pFolder]";
                xmlTokens[4, 1] = "@InputFolder";
                xmlTokens[5, 0] = "[pMonth]";
                xmlTokens[5, 1] = "@InputMonth";
                xmlTokens[6, 0] = "[pDay]";
                xmlTokens[6, 1] = "@InputDay";

                // Retrieve the Query from the Report XML
                DacCommand procCmd = null;
                // Chooses the GetReportQuery overload. A non-empty filterString is also passed to
                // the four-argument form, and a null or empty one selects the three-argument form.
                // Either way the returned text becomes a CommandType.Text command.
                if (!string.IsNullOrEmpty(filterString))
                {
                    procCmd = _workflowLogDacSettings.CreateCommand(
                        HelperFunctions.GetReportQuery(xmlDoc, xmlTokens, filter, filterString), CommandType.Text);
                }
                else
                {
                    procCmd = _workflowLogDacSettings.CreateCommand(HelperFunctions.GetReportQuery(xmlDoc, xmlTokens, filter),
                                                                    CommandType.Text);
                }
                // @User and @Containers are bound exactly as received, so a null user or
                // containers reaches AddWithValue unchanged.
                procCmd.Parameters.AddWithValue("@User", user);
                procCmd.Parameters.AddWithValue("@Containers", containers);
                // Each @Input parameter takes the filter value when its key is present and a
                // default otherwise. DataLevel defaults to "1"; ProcSetID, Year, Month and Day
                // default to "0"; Folder defaults to an empty string. All values are bound as
                // strings. Keys are compared case-sensitively for a default Dictionary, and a null
                // filter throws here and is rewrapped by the catch. Example: with a filter holding
                // only Month "3", @InputMonth is "3", @InputYear is "0" and @InputDataLevel is
                // "1".
                procCmd.Parameters.AddWithValue("@InputDataLevel", filter.ContainsKey("DataLevel") ? filter["DataLevel"].ToString() : "1");
                procCmd.Parameters.AddWithValue("@InputProcSetID", filter.ContainsKey("ProcSetID") ? filter["ProcSetID"].ToString() : "0");
                procCmd.Parameters.AddWithValue("@InputYear", filter.ContainsKey("Year") ? filter["Year"] : "0");
                procCmd.Parameters.AddWithValue("@InputFolder", filter.ContainsKey("Folder") ? filter["Folder"] : string.Empty);
                procCmd.Parameters.AddWithValue("@InputMonth", filter.ContainsKey("Month") ? filter["Month"] : "0");
                procCmd.Parameters.AddWithValue("@InputDay", filter.ContainsKey("Day") ? filter["Day"] : "0");

                // Runs after the fixed parameters are bound and takes the command by ref, so the
                // helper can add parameters drawn from the report XML and the filter, or replace
                // procCmd itself. The using block below wraps whichever command procCmd refers to
                // after this call.
                HelperFunctions.AddCommandParameters(ref procCmd, xmlDoc, filter);
                // Removes every literal {0} left in the command text, so a placeholder the query
                // still holds reaches the database as nothing. Example: "... WHERE 1=1 {0}"
                // becomes "... WHERE 1=1 ".
                procCmd.CommandText = procCmd.CommandText.Replace("{0}", "");
                // Disposes the command once reading finishes or throws. The inner using disposes
                // the reader before the command.
                using (procCmd)
                {
                    using (IDataReader dr = procCmd.ExecuteReader())
                    {
                        // Builds one item per row, in reader order. Columns are read by name, so
                        // the day query must return ProcSetID, ProcessName, ID, Name,
                        // ActInstDestId, UserName and the four duration columns, and a missing
                        // name makes the reader's indexer throw.
                        while (dr.Read())
                        {
                            ProcessPerformanceActivity  procCount = new ProcessPerformanceActivity();
                            // Each value goes through ToString and then Parse under the current
                            // culture. A database NULL becomes an empty string through
                            // DBNull.ToString, which int.Parse and decimal.Parse reject, so a
                            // single NULL in any parsed column ends the whole report with an
                            // exception.
                            procCount.ProcSetID = int.Parse(dr["ProcSetID"].ToString());
                            procCount.ProcessName = dr["ProcessName"].ToString();
                            procCount.ActID = int.Parse(dr["ID"].ToString());
                            procCount.ActivityName = dr["Name"].ToString();
                            procCount.ActInstDestID = int.Parse(dr["ActInstDestId"].ToString());
                            procCount.Destination = dr["UserName"].ToString();
                            // Unlike the other three activity reports, this one reads
                            // ExpectedDuration before the other durations. Each item still ends
                            // with all four duration values set.
                            procCount.ExpectedDuration = decimal.Parse(dr["ExpectedDuration"].ToString());
                            procCount.MaxDuration = decimal.Parse(dr["MaxDuration"].ToString());
                            procCount.MinDuration = decimal.Parse(dr["MinDuration"].ToString());
                            procCount.AvgDuration = decimal.Parse(dr["AvgDuration"].ToString());
                            procCounts.Add(procCount);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing resource, a query error or a parse error,
                // surfaces to the caller as a plain Exception carrying only the original message.
                // The original exception type is not passed on, so callers can only catch
                // Exception.
                throw new Exception(ex.Message);
            }
            // Reached only when every row parsed. An empty result set returns an empty collection,
            // never null.
            return procCounts;
        }

        /// <summary>
        /// Process Performance - Week On Week Activity
        /// </summary>
        /// <param name="user"></param>
        /// <param name="filter"></param>
        /// <param name="filterString"></param>
        /// <param name="containers"></param>
        /// <returns></returns>
        public ProcessPerformanceActivities GetProcessPerformanceWeekOnWeekActivity(string user,
                                                                                    Dictionary<string, string> filter,
                                                                                    string filterString,
                                                                                    string containers)
        {
            // Follows the same steps as the day-on-day report, but the last token and parameter
            // are for the week instead of the day, and the column names differ. The comments below
            // cover only those differences.
            ProcessPerformanceActivities procCounts = new ProcessPerformanceActivities();
            try
            {
                // Resource name of the week-on-week query definition, which must match the
                // embedded name exactly.
                string xmlLocation = "SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ProcessPerformanceWeekOnWeekActivity.xml";

                // Load the Process Count XML stored as binary
                Stream xmlFile = this.GetType().Assembly.GetManifestResourceStream(xmlLocation);
                XmlDocument xmlDoc = xmlFile.CreateXmlDocument(false);
                // Seven tokens, like the day report. The last row maps [pWeek] to @InputWeek
                // instead of mapping a day placeholder.
                string[,] xmlTokens = new string[7, 2];
                xmlTokens[0, 0] = "[XWHERE CLAUSE]";
                xmlTokens[0, 1] = filterString;
                xmlTokens[1, 0] = "[pDataLevel]";
                xmlTokens[1, 1] = "@InputDataLevel";
                xmlTokens[2, 0] = "[pProcSetID]";
                xmlTokens[2, 1] = "@InputProcSetID";
                xmlTokens[3, 0] = "[pYear]";
                xmlTokens[3, 1] = "@InputYear";
                xmlTokens[4, 0] = "[pFolder]";
                xmlTokens[4, 1] = "@InputFolder";
                xmlTokens[5, 0] = "[pMonth]";
                xmlTokens[5, 1] = "@InputMonth";
                // [pWeek] becomes @InputWeek, which is bound below to filter["Week"] or to "0".
                xmlTokens[6, 0] = "[pWeek]";
                xmlTokens[6, 1] = "@InputWeek";

                // Retrieve the Query from the Report XML
                DacCommand procCmd = null;
                // Same overload choice as in the day report: a non-empty filterString selects the
                // four-argument GetReportQuery.
                if (!string.IsNullOrEmpty(filterString))
                {
                    procCmd = _workflowLogDacSettings.CreateCommand(
                        HelperFunctions.GetReportQuery(xmlDoc, xmlTokens, filter, filterString), CommandType.Text);
                }
                else
                {
                    procCmd = _workflowLogDacSettings.CreateCommand(HelperFunctions.GetReportQuery(xmlDoc, xmlTokens, filter),
                    CommandType.Text);
                }
                procCmd.Parameters.AddWithValue("@User", user);
                procCmd.Parameters.AddWithValue("@Containers", containers);
                procCmd.Parameters.AddWithValue("@InputDataLevel", filter.ContainsKey("DataLevel") ? filter["DataLevel"].ToString() : "1");
                procCmd.Parameters.AddWithValue("@InputProcSetID", filter.ContainsKey("ProcSetID") ? filter["ProcSetID"].ToString() : "0");
                procCmd.Parameters.AddWithValue("@InputYear", filter.ContainsKey("Year") ? filter["Year"] : "0");
                procCmd.Parameters.AddWithValue("@InputFolder", filter.ContainsKey("Folder") ? filter["Folder"] : string.Empty);
                procCmd.Parameters.AddWithValue("@InputMonth", filter.ContainsKey("Month") ? filter["Month"] : "0");
                // This report binds @InputWeek and never binds @InputDay, so a Day entry in the
                // filter reaches the command only if AddCommandParameters adds it.
                procCmd.Parameters.AddWithValue("@InputWeek", filter.ContainsKey("Week") ? filter["Week"].ToString() : "0");

                HelperFunctions.AddCommandParameters(ref procCmd, xmlDoc, filter);
                // Blanks any {0} still left in the text after the helper has added its parameters.
                procCmd.CommandText = procCmd.CommandText.Replace("{0}", "");
                using (procCmd)
                {
                    using (IDataReader dr = procCmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // The week query must name its columns ActID, ActivityName and
                            // Destination, where the day, month and year queries use other names
                            // for the same three fields.
                            ProcessPerformanceActivity procCount = new ProcessPerformanceActivity();
                            // A NULL or non-numeric value in any parsed column throws, and the
                            // catch below turns it into a plain Exception.
                            procCount.ProcSetID = int.Parse(dr["ProcSetID"].ToString());
                            procCount.ProcessName = dr["ProcessName"].ToString();
                            procCount.ActID = int.Parse(dr["ActID"].ToString());
                            procCount.ActivityName = dr["ActivityName"].ToString();
                            procCount.ActInstDestID = int.Parse(dr["ActInstDestId"].ToString());
                            procCount.Destination = dr["Destination"].ToString();
                            procCount.MaxDuration = decimal.Parse(dr["MaxDuration"].ToString());
                            procCount.MinDuration = decimal.Parse(dr["MinDuration"].ToString());
                            procCount.AvgDuration = decimal.Parse(dr["AvgDuration"].ToString());
                            procCount.ExpectedDuration = decimal.Parse(dr["ExpectedDuration"].ToString());
                            procCounts.Add(procCount);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Rewraps the failure as a plain Exception that carries only the message.
                throw new Exception(ex.Message);
            }
            return procCounts;
        }

        /// <summary>
        /// Process Performance: Month On Month Activity
        /// </summary>
        /// <param name="user"></param>
        /// <param name="filter"></param>
        /// <param name="filterString"></param>
        /// <param name="containers"></param>
        /// <returns></returns>
        public ProcessPerformanceActivities GetProcessPerformanceMonthOnMonthActivity(string user,
                                                                                      Dictionary<string, string> filter,
                                                                                      string filterString,
                                                                                      string containers)
        {
            // Month-on-month activity report. It has no day or week token and binds only five
            // @Input parameters.
            ProcessPerformanceActivities procCounts = new ProcessPerformanceActivities();
            try
            {
                // Resource name of the month-on-month query definition.
                string xmlLocation = "SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ProcessPerformanceMonthOnMonthActivity.xml";

                // Load the Process Count XML stored as binary
                Stream xmlFile = this.GetType().Assembly.GetManifestResourceStream(xmlLocation);
                XmlDocument xmlDoc = xmlFile.CreateXmlDocument(false);
                // Six tokens. The process-set placeholder is spelled [pProcId] here, not
                // [pProcSetID], yet it still maps to @InputProcSetID, so the month XML has to use
                // that spelling for the replacement to happen.
                string[,] xmlTokens = new string[6, 2];
                xmlTokens[0, 0] = "[XWHERE CLAUSE]";
                xmlTokens[0, 1] = filterString;
                xmlTokens[1, 0] = "[pDataLevel]";
                xmlTokens[1, 1] = "@InputDataLevel";
                xmlTokens[2, 0] = "[pProcId]";
                xmlTokens[2, 1] = "@InputProcSetID";
                xmlTokens[3, 0] = "[pYear]";
                xmlTokens[3, 1] = "@InputYear";
                xmlTokens[4, 0] = "[pMonth]";
                xmlTokens[4, 1] = "@InputMonth";
                xmlTokens[5, 0] = "[pFolder]";
                xmlTokens[5, 1] = "@InputFolder";
                
                // Retrieve the Query from the Report XML
                DacCommand procCmd = null;
                // Same filterString test as the other reports for choosing the GetReportQuery
                // overload.
                if (!string.IsNullOrEmpty(filterString))
                {
                    procCmd = _workflowLogDacSettings.CreateCommand(
                        HelperFunctions.GetReportQuery(xmlDoc, xmlTokens, filter, filterString), CommandType.Text);
                }
                else
                {
                    procCmd = _workflowLogDacSettings.CreateCommand(HelperFunctions.GetReportQuery(xmlDoc, xmlTokens, filter),
                                                                    CommandType.Text);
                }
                procCmd.Parameters.AddWithValue("@User", user);
                procCmd.Parameters.AddWithValue("@Containers", containers);
                procCmd.Parameters.AddWithValue("@InputDataLevel", filter.ContainsKey("DataLevel") ? filter["DataLevel"].ToString() : "1");
                procCmd.Parameters.AddWithValue("@InputProcSetID", filter.ContainsKey("ProcSetID") ? filter["ProcSetID"].ToString() : "0");
                procCmd.Parameters.AddWithValue("@InputYear", filter.ContainsKey("Year") ? filter["Year"] : "0");
                procCmd.Parameters.AddWithValue("@InputFolder", filter.ContainsKey("Folder") ? filter["Folder"] : string.Empty);
                // @InputMonth is the last fixed parameter; no Day or Week parameter is bound by
                // this method. Example: an empty filter binds DataLevel "1", ProcSetID "0", Year
                // "0", Folder "" and Month "0".
                procCmd.Parameters.AddWithValue("@InputMonth", filter.ContainsKey("Month") ? filter["Month"] : "0");

                HelperFunctions.AddCommandParameters(ref procCmd, xmlDoc, filter);
                // Blanks any leftover {0} before execution.
                procCmd.CommandText = procCmd.CommandText.Replace("{0}", "");
                using (procCmd)
                {
                    using (IDataReader dr = procCmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // The month query must return ActivityID for the activity number,
                            // along with Name and UserName like the day query.
                            ProcessPerformanceActivity procCount = new ProcessPerformanceActivity();
                            procCount.ProcSetID = int.Parse(dr["ProcSetID"].ToString());
                            procCount.ProcessName = dr["ProcessName"].ToString();
                            // int.Parse throws on an empty or fractional value, so the ActivityID
                            // column must hold whole numbers.
                            procCount.ActID = int.Parse(dr["ActivityID"].ToString());
                            procCount.ActivityName = dr["Name"].ToString();
                            procCount.ActInstDestID = int.Parse(dr["ActInstDestId"].ToString());
                            procCount.Destination = dr["UserName"].ToString();
                            procCount.MaxDuration = decimal.Parse(dr["MaxDuration"].ToString());
                            procCount.MinDuration = decimal.Parse(dr["MinDuration"].ToString());
                            procCount.AvgDuration = decimal.Parse(dr["AvgDuration"].ToString());
                            procCount.ExpectedDuration = decimal.Parse(dr["ExpectedDuration"].ToString());
                            procCounts.Add(procCount);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in this report reaches the caller as a plain Exception with the
                // original message.
                throw new Exception(ex.Message);
            }
            return procCounts;
        }

        /// <summary>
        /// Process Performance: Year On Year Activity
        /// </summary>
        /// <param name="user"></param>
        /// <param name="filter"></param>
        /// <param name="filterString"></param>
        /// <param name="containers"></param>
        /// <returns></returns>
        public ProcessPerformanceActivities GetProcessPerformanceYearOnYearActivity(string user,
                                                                                    Dictionary<string, string> filter,
                                                                                    string filterString,
                                                                                    string containers)
        {
            // Year-on-year activity report. It is the narrowest of the four, with only year,
            // folder, data level and process-set inputs.
            ProcessPerformanceActivities procCounts = new ProcessPerformanceActivities();
            try
            {
                // Resource name of the year-on-year query definition.
                string xmlLocation =
                    "SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ProcessPerformanceYearOnYearActivity.xml";

                // Load the Process Count XML stored as binary
                Stream xmlFile = this.GetType().Assembly.GetManifestResourceStream(xmlLocation);
                XmlDocument xmlDoc = xmlFile.CreateXmlDocument(false);
                // Five tokens. The folder placeholder is spelled [pFolderName] while still mapping
                // to @InputFolder, so the year XML must use that spelling.
                string[,] xmlTokens = new string[5, 2];
                xmlTokens[0, 0] = "[XWHERE CLAUSE]";
                xmlTokens[0, 1] = filterString;
                xmlTokens[1, 0] = "[pDataLevel]";
                xmlTokens[1, 1] = "@InputDataLevel";
                xmlTokens[2, 0] = "[pProcSetID]";
                xmlTokens[2, 1] = "@InputProcSetID";
                xmlTokens[3, 0] = "[pYear]";
                xmlTokens[3, 1] = "@InputYear";
                xmlTokens[4, 0] = "[pFolderName]";
                xmlTokens[4, 1] = "@InputFolder";
                
                // Retrieve the Query from the Report XML
                DacCommand procCmd = null;
                // A non-empty filterString selects the four-argument GetReportQuery, as in the
                // other reports.
                if (!string.IsNullOrEmpty(filterString))
                {
                    procCmd = _workflowLogDacSettings.CreateCommand(
                        HelperFunctions.GetReportQuery(xmlDoc, xmlTokens, filter, filterString), CommandType.Text);
                }
                else
                {
                    procCmd = _workflowLogDacSettings.CreateCommand(HelperFunctions.GetReportQuery(xmlDoc, xmlTokens, filter),
                                                                    CommandType.Text);
                }
                procCmd.Parameters.AddWithValue("@User", user);
                procCmd.Parameters.AddWithValue("@Containers", containers);
                procCmd.Parameters.AddWithValue("@InputDataLevel", filter.ContainsKey("DataLevel") ? filter["DataLevel"].ToString() : "1");
                procCmd.Parameters.AddWithValue("@InputProcSetID", filter.ContainsKey("ProcSetID") ? filter["ProcSetID"].ToString() : "0");
                procCmd.Parameters.AddWithValue("@InputYear", filter.ContainsKey("Year") ? filter["Year"] : "0");
                // Four @Input parameters only. Month, Week and Day entries in the filter are not
                // bound by this method; any use of them depends on AddCommandParameters and the
                // year XML.
                procCmd.Parameters.AddWithValue("@InputFolder", filter.ContainsKey("Folder") ? filter["Folder"] : string.Empty);

                HelperFunctions.AddCommandParameters(ref procCmd, xmlDoc, filter);
                // Removes leftover {0} markers from the final text.
                procCmd.CommandText = procCmd.CommandText.Replace("{0}", "");
                using (procCmd)
                {
                    using (IDataReader dr = procCmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // Uses the same column names as the day report: ID, Name and UserName.
                            ProcessPerformanceActivity procCount = new ProcessPerformanceActivity();
                            procCount.ProcSetID = int.Parse(dr["ProcSetID"].ToString());
                            procCount.ProcessName = dr["ProcessName"].ToString();
                            procCount.ActID = int.Parse(dr["ID"].ToString());
                            procCount.ActivityName = dr["Name"].ToString();
                            procCount.ActInstDestID = int.Parse(dr["ActInstDestId"].ToString());
                            procCount.Destination = dr["UserName"].ToString();
                            procCount.MaxDuration = decimal.Parse(dr["MaxDuration"].ToString());
                            procCount.MinDuration = decimal.Parse(dr["MinDuration"].ToString());
                            procCount.AvgDuration = decimal.Parse(dr["AvgDuration"].ToString());
                            procCount.ExpectedDuration = decimal.Parse(dr["ExpectedDuration"].ToString());
                            procCounts.Add(procCount);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Rewraps any failure as a plain Exception carrying only the message.
                throw new Exception(ex.Message);
            }
            // Returns the rows collected so far, in reader order; an empty result gives an empty
            // collection.
            return procCounts;
        }

        /// <summary>
        /// IDisposable implementation
        /// </summary>
        public void Dispose()
        {
            // Empties the list and then drops it. Afterwards Add, Remove, the indexer and
            // GetEnumerator all dereference a null list and throw NullReferenceException, and a
            // second Dispose call throws as well. The DacSettings field is left as it is.
            _list.Clear();
            _list = null;
        }
    }

    /// <summary>
    /// class that represents process performance detail
    /// </summary>
    public class ProcessPerformanceDetail
    {
        /// <summary>
        /// Set only by the connection-string and DacSettings constructors. The detail report
        /// methods create rows with the default constructor, so this field is null on every item
        /// they return.
        /// </summary>
        private DacSettings _workflowLogDacSettings;

        /// <summary>
        /// property that represents folio
        /// </summary>
        public string Folio { get; set; }

        /// <summary>
        /// property that represents event name
        /// </summary>
        public string EventName { get; set; }

        /// <summary>
        /// property that represents status
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// property that represents start date
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// property that represents finish date
        /// </summary>
        public DateTime FinishDate { get; set; }

        /// <summary>
        /// property that represents process instance id
        /// </summary>
        public int ProcInstID { get; set; }

        /// <summary>
        /// property that represents worklist id
        /// </summary>
        public int WorklistID { get; set; }

        /// <summary>
        /// property that represents week
        /// </summary>
        public int Week { get; set; }

        /// <summary>
        /// property that represents month
        /// </summary>
        public int Month { get; set; }

        /// <summary>
        /// property that represents duration
        /// </summary>
        public decimal Duration { get; set; }

        /// <summary>
        /// defaulr cons
        /// </summary>
        public ProcessPerformanceDetail()
        {
        }

        /// <summary>
        /// cons
        /// </summary>
        /// <param name="workflowLogConnectionString"></param>
        public ProcessPerformanceDetail(string workflowLogConnectionString)
            :
            this(HelperFunctions.CreateDacSettings(workflowLogConnectionString))
        {
        }

        /// <summary>
        /// param cons
        /// </summary>
        /// <param name="workflowLogDacSettings"></param>
        public ProcessPerformanceDetail(DacSettings workflowLogDacSettings)
            :
            this()
        {
            // The string constructor chains here with settings that
            // HelperFunctions.CreateDacSettings built from the connection string.
            _workflowLogDacSettings = workflowLogDacSettings;
        }
    }

    /// <summary>
    /// class that represents process performance details
    /// </summary>
    public class ProcessPerformanceDetails : IEnumerable, IDisposable
    {
        /// <summary>
        /// Settings the detail report methods use to create their commands. The default constructor
        /// leaves this null, and that includes the collections those methods return.
        /// </summary>
        private DacSettings _workflowLogDacSettings;

        /// <summary>
        /// Represent collection for ProcessPerformanceDetail
        /// </summary>
        List<ProcessPerformanceDetail> _list = new List<ProcessPerformanceDetail>();

        /// <summary>
        /// default cons
        /// </summary>
        public ProcessPerformanceDetails()
        {
        }

        /// <summary>
        /// cons
        /// </summary>
        /// <param name="workflowLogConnectionString"></param>
        public ProcessPerformanceDetails(string workflowLogConnectionString)
            :
            this(HelperFunctions.CreateDacSettings(workflowLogConnectionString))
        {
        }

        /// <summary>
        /// param cons
        /// </summary>
        /// <param name="workflowLogDacSettings"></param>
        public ProcessPerformanceDetails(DacSettings workflowLogDacSettings)
            :
            this()
        {
            // Stores the settings that every later detail report call on this instance uses.
            _workflowLogDacSettings = workflowLogDacSettings;
        }

        /// <summary>
        /// indexer
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public ProcessPerformanceDetail this[int i]
        {
            // Out-of-range indexes throw ArgumentOutOfRangeException from the backing List<T>.
            get { return (ProcessPerformanceDetail)_list[i]; }
        }

        /// <summary>
        /// add an item to the collection
        /// </summary>
        /// <param name="item"></param>
        public void Add(ProcessPerformanceDetail item)
        {
            // Keeps nulls and duplicates, and keeps insertion order, which for report results is
            // reader order.
            _list.Add(item);
        }

        /// <summary>
        /// remove item from the collection based on reference
        /// </summary>
        /// <param name="item"></param>
        public void Remove(ProcessPerformanceDetail item)
        {
            // Removes the first item that Equals matches. ProcessPerformanceDetail does not
            // override Equals here, so items match by reference.
            _list.Remove(item);
        }

        /// <summary>
        /// Get Enumerator
        /// </summary>
        /// <returns></returns>
        public IEnumerator GetEnumerator()
        {
            // Yields non-generic object items, which callers cast to ProcessPerformanceDetail.
            return (IEnumerator) _list.GetEnumerator();
        }

        /// <summary>
        /// Get Process Performance: Day Detail
        /// </summary>
        /// <param name="user"></param>
        /// <param name="filter"></param>
        /// <param name="filterString"></param>
        /// <param name="containers"></param>
        /// <returns></returns>
        public ProcessPerformanceDetails GetProcessPerformanceDayOnDayDetail(string user,
                                                                             Dictionary<string, string> filter,
                                                                             string filterString,
                                                                             string containers)
        {
            // The detail reports use the same steps as the activity reports, except that only
            // [XWHERE CLAUSE] is replaced and only @User and @Containers are bound directly. Any
            // other filter parameter must come from AddCommandParameters reading the report XML.
            ProcessPerformanceDetails procDetails = new ProcessPerformanceDetails();

            try
            {
                // Resource name of the day-on-day detail query definition.
                string xmlLocation = "SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ProcessPerformanceDayOnDayDetail.xml";

                //Load the Process Count XML stored as binary
                Stream xmlFile = this.GetType().Assembly.GetManifestResourceStream(xmlLocation);
                XmlDocument xmlDoc = xmlFile.CreateXmlDocument(false);
                // A single-row token table with no @Input mappings, unlike the activity reports.
                string[,] xmlTokens = new string[1, 2];
                xmlTokens[0, 0] = "[XWHERE CLAUSE]";
                xmlTokens[0, 1] = filterString;

                //Retrieve the Query from the Report XML
                DacCommand procCmd = null;
                // A non-empty filterString selects the four-argument GetReportQuery; a null or
                // empty one selects the three-argument form.
                if (!string.IsNullOrEmpty(filterString))
                {
                    procCmd = _workflowLogDacSettings.CreateCommand(
                        HelperFunctions.GetReportQuery(xmlDoc, xmlTokens, filter, filterString), CommandType.Text);
                }
                else
                {
                    procCmd = _workflowLogDacSettings.CreateCommand(HelperFunctions.GetReportQuery(xmlDoc, xmlTokens, filter),
                                                                    CommandType.Text);
                }

                // The only parameters bound directly, passed exactly as received.
                procCmd.Parameters.AddWithValue("@User", user);
                procCmd.Parameters.AddWithValue("@Containers", containers);

                // Must run before ExecuteReader so that any parameters defined in the report XML
                // exist on the command.
                HelperFunctions.AddCommandParameters(ref procCmd, xmlDoc, filter);
                // Blanks leftover {0} markers before execution.
                procCmd.CommandText = procCmd.CommandText.Replace("{0}", "");
                using (procCmd)
                {
                    using (IDataReader dr = procCmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // Each row must supply Folio, Name, Status, StartDate, FinishDate,
                            // ProcInstID, WorklistID and Duration. Week and Month are not read, so
                            // they stay 0 in this report.
                            ProcessPerformanceDetail procDetail = new ProcessPerformanceDetail();
                            procDetail.Folio = dr["Folio"].ToString();
                            procDetail.EventName = dr["Name"].ToString();
                            procDetail.Status = dr["Status"].ToString();
                            // DateTime.Parse uses the current culture. A NULL date becomes an
                            // empty string and throws FormatException, which ends the whole
                            // report.
                            procDetail.StartDate = DateTime.Parse(dr["StartDate"].ToString());
                            procDetail.FinishDate = DateTime.Parse(dr["FinishDate"].ToString());
                            procDetail.ProcInstID = int.Parse(dr["ProcInstID"].ToString());
                            procDetail.WorklistID = int.Parse(dr["WorklistID"].ToString());
                            // Duration is parsed with int.Parse and then widened to decimal, so
                            // the text must be a whole number. Example: "90" gives 90m, while
                            // "90.5" throws.
                            procDetail.Duration = int.Parse(dr["Duration"].ToString());
                            procDetails.Add(procDetail);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures reach the caller as a plain Exception carrying only the message.
                throw new Exception( ex.Message);
            }
            // Returns an empty collection, not null, when no rows match.
            return procDetails;
        }

        /// <summary>
        /// Get Process Performance: Week On Week Detail
        /// </summary>
        /// <param name="user"></param>
        /// <param name="filter"></param>
        /// <param name="filterString"></param>
        /// <param name="containers"></param>
        /// <returns></returns>
        public ProcessPerformanceDetails GetProcessPerformanceWeekOnWeekDetail(string user,
                                                                              Dictionary<string, string> filter,
                                                                              string filterString,
                                                                              string containers)
        {
            // Week-on-week detail follows the day detail report step for step; only the resource
            // name differs.
            ProcessPerformanceDetails procDetails = new ProcessPerformanceDetails();

            try
            {
                string xmlLocation = "SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ProcessPerformanceWeekOnWeekDetail.xml";

                //Load the Process Count XML stored as binary
                Stream xmlFile = this.GetType().Assembly.GetManifestResourceStream(xmlLocation);
                XmlDocument xmlDoc = xmlFile.CreateXmlDocument(false);
                // Only the filter string token is replaced; no @Input parameters are mapped.
                string[,] xmlTokens = new string[1, 2];
                xmlTokens[0, 0] = "[XWHERE CLAUSE]";
                xmlTokens[0, 1] = filterString;

                //Retrieve the Query from the Report XML
                DacCommand procCmd = null;
                // Chooses the GetReportQuery overload from whether filterString is null or empty.
                if (!string.IsNullOrEmpty(filterString))
                {
                    procCmd = _workflowLogDacSettings.CreateCommand(
                        HelperFunctions.GetReportQuery(xmlDoc, xmlTokens, filter, filterString), CommandType.Text);
                }
                else
                {
                    procCmd = _workflowLogDacSettings.CreateCommand(HelperFunctions.GetReportQuery(xmlDoc, xmlTokens, filter),
                                                                    CommandType.Text);
                }
                procCmd.Parameters.AddWithValue("@User", user);
                procCmd.Parameters.AddWithValue("@Containers", containers);

                // Adds any parameters defined in the week detail XML before the command runs.
                HelperFunctions.AddCommandParameters(ref procCmd, xmlDoc, filter);
                procCmd.CommandText = procCmd.CommandText.Replace("{0}", "");
                using (procCmd)
                {
                    using (IDataReader dr = procCmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // Reads the same columns as the day detail report. Week and Month stay
                            // 0.
                            ProcessPerformanceDetail procDetail = new ProcessPerformanceDetail();
                            procDetail.Folio = dr["Folio"].ToString();
                            procDetail.EventName = dr["Name"].ToString();
                            procDetail.Status = dr["Status"].ToString();
                            procDetail.StartDate = DateTime.Parse(dr["StartDate"].ToString());
                            procDetail.FinishDate = DateTime.Parse(dr["FinishDate"].ToString());
                            procDetail.ProcInstID = int.Parse(dr["ProcInstID"].ToString());
                            procDetail.WorklistID = int.Parse(dr["WorklistID"].ToString());
                            // Whole numbers only here: int.Parse rejects fractional or empty
                            // Duration text.
                            procDetail.Duration = int.Parse(dr["Duration"].ToString());
                            procDetails.Add(procDetail);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Rewraps any failure as a plain Exception with only the message.
                throw new Exception(ex.Message);
            }
            return procDetails;
        }

        /// <summary>
        /// Get Process Performance: Month On Month Detail
        /// </summary>
        /// <param name="user"></param>
        /// <param name="filter"></param>
        /// <param name="filterString"></param>
        /// <param name="containers"></param>
        /// <returns></returns>
        public ProcessPerformanceDetails GetProcessPerformanceMonthOnMonthDetail(string user,
                                                                                 Dictionary<string, string> filter,
                                                                                 string filterString,
                                                                                 string containers)
        {
            // Month-on-month detail is the only detail report that also fills Week.
            ProcessPerformanceDetails procDetails = new ProcessPerformanceDetails();

            try
            {
                string xmlLocation = "SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ProcessPerformanceMonthOnMonthDetail.xml";

                //Load the Process Count XML stored as binary
                Stream xmlFile = this.GetType().Assembly.GetManifestResourceStream(xmlLocation);
                XmlDocument xmlDoc = xmlFile.CreateXmlDocument(false);
                // Only [XWHERE CLAUSE] is replaced.
                string[,] xmlTokens = new string[1, 2];
                xmlTokens[0, 0] = "[XWHERE CLAUSE]";
                xmlTokens[0, 1] = filterString;

                //Retrieve the Query from the Report XML
                DacCommand procCmd = null;
                // Same overload choice on filterString as in every other report.
                if (!string.IsNullOrEmpty(filterString))
                {
                    procCmd = _workflowLogDacSettings.CreateCommand(
                        HelperFunctions.GetReportQuery(xmlDoc, xmlTokens, filter, filterString), CommandType.Text);
                }
                else
                {
                    procCmd = _workflowLogDacSettings.CreateCommand(HelperFunctions.GetReportQuery(xmlDoc, xmlTokens, filter),
                                                                    CommandType.Text);
                }
                procCmd.Parameters.AddWithValue("@User", user);
                procCmd.Parameters.AddWithValue("@Containers", containers);

                // Parameters from the month detail XML are added here, before execution.
                HelperFunctions.AddCommandParameters(ref procCmd, xmlDoc, filter);
                procCmd.CommandText = procCmd.CommandText.Replace("{0}", "");
                using (procCmd)
                {
                    using (IDataReader dr = procCmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // Besides the shared detail columns, the query must also return Week.
                            // Month stays 0.
                            ProcessPerformanceDetail procDetail = new ProcessPerformanceDetail();
                            procDetail.Folio = dr["Folio"].ToString();
                            procDetail.EventName = dr["Name"].ToString();
                            procDetail.Status = dr["Status"].ToString();
                            procDetail.StartDate = DateTime.Parse(dr["StartDate"].ToString());
                            procDetail.FinishDate = DateTime.Parse(dr["FinishDate"].ToString());
                            procDetail.ProcInstID = int.Parse(dr["ProcInstID"].ToString());
                            procDetail.WorklistID = int.Parse(dr["WorklistID"].ToString());
                            // Whole-number Duration text only, because int.Parse throws on "90.5".
                            procDetail.Duration = int.Parse(dr["Duration"].ToString());
                            // Week is read only by this report; in the other detail reports it
                            // keeps its default of 0.
                            procDetail.Week = int.Parse(dr["Week"].ToString());
                            procDetails.Add(procDetail);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures reach the caller as a plain Exception with only the message.
                throw new Exception(ex.Message);
            }
            return procDetails;
        }

        /// <summary>
        /// Get Process Performance: Year On Year Detail
        /// </summary>
        /// <param name="user"></param>
        /// <param name="filter"></param>
        /// <param name="filterString"></param>
        /// <param name="containers"></param>
        /// <returns></returns>
        public ProcessPerformanceDetails GetProcessPerformanceYearOnYearDetail(string user,
                                                                               Dictionary<string, string> filter,
                                                                               string filterString,
                                                                               string containers)
        {
            // Year-on-year detail is the only detail report that fills Month and accepts a
            // fractional Duration.
            ProcessPerformanceDetails procDetails = new ProcessPerformanceDetails();

            try
            {
                string xmlLocation = "SourceCode.SmartObjects.Services.WorkflowReporting.Reports.ProcessPerformanceYearOnYearDetail.xml";

                //Load the Process Count XML stored as binary
                Stream xmlFile = this.GetType().Assembly.GetManifestResourceStream(xmlLocation);
                XmlDocument xmlDoc = xmlFile.CreateXmlDocument(false);
                // Only [XWHERE CLAUSE] is replaced.
                string[,] xmlTokens = new string[1, 2];
                xmlTokens[0, 0] = "[XWHERE CLAUSE]";
                xmlTokens[0, 1] = filterString;

                //Retrieve the Query from the Report XML
                DacCommand procCmd = null;
                // A non-empty filterString selects the four-argument GetReportQuery.
                if (!string.IsNullOrEmpty(filterString))
                {
                    procCmd = _workflowLogDacSettings.CreateCommand(
                        HelperFunctions.GetReportQuery(xmlDoc, xmlTokens, filter, filterString), CommandType.Text);
                }
                else
                {
                    procCmd = _workflowLogDacSettings.CreateCommand(HelperFunctions.GetReportQuery(xmlDoc, xmlTokens, filter),
                                                                    CommandType.Text);
                }

                procCmd.Parameters.AddWithValue("@User", user);
                procCmd.Parameters.AddWithValue("@Containers", containers);

                // Adds any parameters defined in the year detail XML before the reader opens.
                HelperFunctions.AddCommandParameters(ref procCmd, xmlDoc, filter);
                procCmd.CommandText = procCmd.CommandText.Replace("{0}", "");
                using (procCmd)
                {
                    using (IDataReader dr = procCmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // Besides the shared detail columns, the query must return Month. Week
                            // stays 0.
                            ProcessPerformanceDetail procDetail = new ProcessPerformanceDetail();
                            procDetail.Folio = dr["Folio"].ToString();
                            procDetail.EventName = dr["Name"].ToString();
                            procDetail.Status = dr["Status"].ToString();
                            procDetail.StartDate = DateTime.Parse(dr["StartDate"].ToString());
                            procDetail.FinishDate = DateTime.Parse(dr["FinishDate"].ToString());
                            procDetail.ProcInstID = int.Parse(dr["ProcInstID"].ToString());
                            procDetail.WorklistID = int.Parse(dr["WorklistID"].ToString());
                            // Month is read only by this report.
                            procDetail.Month = int.Parse(dr["Month"].ToString());
                            // decimal.Parse accepts fractions here, so "90.5" gives 90.5m, which
                            // the other detail reports would reject.
                            procDetail.Duration = decimal.Parse(dr["Duration"].ToString());
                            procDetails.Add(procDetail);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Rewraps any failure as a plain Exception carrying only the message.
                throw new Exception(ex.Message);
            }
            // Returns the rows in reader order, or an empty collection when none match.
            return procDetails;
        }

        /// <summary>
        /// IDisposable implementation
        /// </summary>
        public void Dispose()
        {
            // After this call every member that touches the list throws NullReferenceException,
            // including a second Dispose.
            _list.Clear();
            _list = null;
        }
    }

    /// <summary>
    /// class that represents a process set
    /// </summary>
    public class ProcessSet
    {
        /// <summary>
        /// default cons
        /// </summary>
        public ProcessSet()
        {
        }

        /// <summary>
        /// Plain record with no query logic; nothing in this file creates or fills it.
        /// </summary>
        public int ProcSetID { get; set; }

        public string FullName { get; set; }

        public string ProcessName { get; set; }

        public string Folder { get; set; }
    }
}
