/*
 * Controls the SQL Server Agent service behind a "host" or "host\instance" name, and manages Agent
 * jobs in msdb. The service methods take the host from the text before the backslash and the
 * service name from the text after it, then call the Services helper. The job methods build T-SQL
 * batches for msdb's stored procedures. Each batch runs on its own connection through
 * RunAgentScript, which logs failures and turns them into false. A caller creates a job, adds its
 * step, optionally schedules it, starts it, then polls QueryJobStatus.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.ServiceProcess;
using System.Threading;
using SourceCode.Install.Common.Helpers;

namespace SourceCode.Install.Common.Classes
{
    /// <summary>
    /// Information about the SQL agent.
    /// </summary>
    public static class SqlAgent
    {
        /// <summary>
        /// For "HOST\INST" this asks machine HOST about service SQLAgent$INST. Unlike Start and
        /// Exists, exceptions from parsing or the helper are not caught here.
        /// </summary>
        public static bool IsRunning(string dbNameAndInstance)
        {
            string serviceName = GetServiceName(dbNameAndInstance);
            string hostName = GetHostName(dbNameAndInstance);

            SC_Trace.Write("Check SQL Agent {0} status on machine: {1}", serviceName, hostName);
            bool ret = Services.IsServiceRunning(hostName, serviceName);
            SC_Trace.Write("SQL Agent {0} is running: {1}", serviceName, ret.ToString());

            return ret;
        }

        public static bool Start(string dbNameAndInstance)
        {
            bool ret;
            try
            {
                string serviceName = GetServiceName(dbNameAndInstance);
                string hostName = GetHostName(dbNameAndInstance);

                SC_Trace.Write("Start SQL Agent {0} on machine: {1}", serviceName, hostName);
                // The helper is given 180 seconds for the start request.
                ret = Services.StartService(hostName, serviceName, new TimeSpan(0, 0, 180));
                SC_Trace.Write("SQL Agent {0} is running: {1}", serviceName, ret.ToString());

                // waiting for the service to start ~ change status
                if (ret)
                {
                    int passedFrameCount = 0;
                    // Polls every 5 seconds while the service reports StartPending. The counter
                    // reaches 11 after the eleventh wait, about 55 seconds, and the loop gives up.
                    while (Services.ServiceStatus(hostName, serviceName) == ServiceControllerStatus.StartPending)
                    {
                        passedFrameCount++;
                        SC_Trace.Write("Service is starting, waiting 5 seconds");
                        Thread.Sleep(5000);

                        if (passedFrameCount > 10)
                        {
                            SC_Trace.Write("Timeout reached while waiting for the service to start.");
                            break;
                        }
                    }

                    // A further fixed 10-second pause comes before the final status read. That
                    // read alone decides the result, so anything but Running returns false even if
                    // StartService reported success.
                    Thread.Sleep(10000);

                    ret = Services.ServiceStatus(hostName, serviceName) == ServiceControllerStatus.Running;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from parsing the name, yields false instead of
                // propagating.
                SC_Trace.Write("Could not start SQL agent: {0}, Exception: {1}", dbNameAndInstance, ex.ToString());
                ret = false;
            }
            return ret;
        }

        public static bool Exists(string dbNameAndInstance)
        {
            bool ret;
            try
            {
                string serviceName = GetServiceName(dbNameAndInstance);
                string hostName = GetHostName(dbNameAndInstance);

                SC_Trace.Write("Check if SQL Agent {0} on machine: {1}", serviceName, hostName);
                ret = Services.Exists(hostName, serviceName);
                SC_Trace.Write("SQL Agent {0} exists: {1}", serviceName, ret.ToString());
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Could not check SQL agent: {0}, Exists: {1}", dbNameAndInstance, ex.ToString());
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Connects to msdb on the agent server with Windows authentication. It creates the job,
        /// then a single step named "&lt;name&gt; Step 1", which is only attempted if the job was
        /// created. A job whose step fails stays in msdb. No schedule is added and nothing is
        /// started.
        /// </summary>
        public static bool CreateJobSimple(string name, string agent, string script, string database)
        {
            string connection =
                string.Format(
                    @"Data Source={0};Initial Catalog=msdb;integrated security=sspi;Pooling=True",
                    agent);

            bool ret = false;
            bool jobCreated = CreateJob(name, connection, agent);
            bool stepAdded = false;
            if (jobCreated)
            {
                stepAdded = AddJobStep(name, name + " Step 1", script, database, connection);
            }

            if (jobCreated && stepAdded)
            {
                SC_Trace.Write("Done");
                ret = true;
            }
            return ret;
        }

        public static bool CreateJob(string name, string connection, string agent)
        {
            SC_Trace.WriteIndent("Start Create Job: {0}", name);
            SC_Trace.WriteIndent("Connection: {0}", SafeConnection(connection));
            SC_Trace.WriteIndent("Agent: {0}", agent);
            string script =
                string.Format(
                    @"DECLARE @jobId BINARY(16) EXEC  msdb.dbo.sp_add_job @job_name=N'{0}', @enabled=1, @notify_level_eventlog=0, @notify_level_email=2, @notify_level_netsend=2, @notify_level_page=2, @delete_level=0, @category_name=N'[Uncategorized (Local)]', @owner_login_name=N'{1}', @job_id = @jobId OUTPUT select @jobId ",
                    EscapeSql(name), EscapeSql(Environment.UserDomainName + "\\" + Environment.UserName));

            string scriptJobServer =
                string.Format(
                    @"EXEC  msdb.dbo.sp_add_jobserver @job_name=N'{0}', @server_name = N'{1}'",
                    EscapeSql(name), EscapeSql(agent));


            bool ret = true;
            if (RunAgentScript(script, connection))
            {
                if (RunAgentScript(scriptJobServer, connection))
                {
                    SC_Trace.Write("Job {0} created successfully.");
                }
                else
                {
                    ret = false;
                }
            }
            else
            {
                ret = false;
            }
            SC_Trace.WriteUnindent("End Create Job: {0}", name);
            return ret;
        }

        /// <summary>
        /// Adds step 1 with the TSQL subsystem, no retries, and quit-with-success or
        /// quit-with-failure on completion. The script text goes into the N'...' literal without
        /// its quotes being doubled, so any single quote in it must already be doubled by the
        /// caller.
        /// </summary>
        public static bool AddJobStep(string jobName, string stepName, string script, string database, string connection)
        {
            SC_Trace.WriteIndent("Start Add JobStep: {0}", jobName);
            SC_Trace.WriteIndent("jobName: {0}", jobName);
            SC_Trace.WriteIndent("stepName: {0}", stepName);
            SC_Trace.WriteIndent("script: {0}", script);
            SC_Trace.WriteIndent("database: {0}", database);
            SC_Trace.WriteIndent("connection: {0}", SafeConnection(connection));
            string scriptAddJobStep =
                string.Format(
                    @"EXEC msdb.dbo.sp_add_jobstep @job_name=N'{0}', @step_name=N'{1}', @step_id=1, @cmdexec_success_code=0, @on_success_action=1, @on_fail_action=2, @retry_attempts=0, @retry_interval=0, @os_run_priority=0, @subsystem=N'TSQL', @command=N'{2}', @database_name=N'{3}', @flags=0",
                    EscapeSql(jobName), EscapeSql(stepName), script, EscapeSql(database));

            bool blnAdded = true;
            if (RunAgentScript(scriptAddJobStep, connection))
            {
                SC_Trace.Write("JobStep added successfully.");
            }
            else
            {
                SC_Trace.Write("JobStep add failed.");
                blnAdded = false;
            }
            SC_Trace.WriteUnindent("End Add JobStep. Result: {0}", blnAdded);
            return blnAdded;
        }

        public static bool SetSchedule(string jobName, string scheduleName, DateTime excecutionStartTime, DateTime excecutionEndTime, string connection)
        {
            // freq_type 1 is a one-time schedule, running at the active start date and time. Times
            // are written as HHmmss, so 14:30:05 becomes 143005, and dates as yyyyMMdd.
            string scriptAddJobSchedule =
                string.Format(
                    @"DECLARE @schedule_id int EXEC msdb.dbo.sp_add_jobschedule @job_name=N'{0}', @name=N'{1}', @enabled=1, @freq_type=1, @freq_interval=1, @freq_subday_type=0, @freq_subday_interval=0, @freq_relative_interval=0, @freq_recurrence_factor=1, @active_start_date={2}, @active_end_date={3}, @active_start_time={4}, @active_end_time={5}, @schedule_id = @schedule_id OUTPUT select @schedule_id ",
                    EscapeSql(jobName), EscapeSql(scheduleName), excecutionStartTime.ToString("yyyyMMdd"), excecutionEndTime.ToString("yyyyMMdd"),
                    excecutionStartTime.ToString("HHmmss"), excecutionEndTime.ToString("HHmmss"));

            bool blnScheduleAdded = true;
            if (RunAgentScript(scriptAddJobSchedule, connection))
            {
                SC_Trace.Write("JobStep added successfully.");
            }
            else
            {
                SC_Trace.Write("JobStep add failed.");
                blnScheduleAdded = false;
            }

            return blnScheduleAdded;
        }

        /// <summary>
        /// sp_start_job only requests a run and returns without waiting. True means the request was
        /// accepted, not that the job finished; QueryJobStatus reports progress.
        /// </summary>
        public static bool StartJob(string jobName, string connection)
        {
            SC_Trace.WriteIndent("Start Job: {0}", jobName);

            string script = string.Format("exec msdb.dbo.sp_start_job @job_name = '{0}'", EscapeSql(jobName));

            bool ret = RunAgentScript(script, connection);

            SC_Trace.WriteUnindent("Start Job, Result: {0}", ret.ToString());
            return ret;
        }

        /// <summary>
        /// NotExist covers both a missing job and a failed existence query. Exist means the job is
        /// present but has no requested runs.
        /// </summary>
        public enum JobStatus
        {
            NotExist,
            Exist,
            NotStarted,
            Running,
            Done
        }

        /// <summary>
        /// Works in two phases on one connection object, reopened for each. The outputs start at
        /// zero duration and DateTime(0), and stay there if the job never ran. Activity rows are
        /// read oldest first, so the most recent request decides the status and lastRequested.
        /// </summary>
        public static JobStatus QueryJobStatus(string connection, string jobName, out TimeSpan duration,
                                               out DateTime lastRequested)
        {
            SC_Trace.Write("Check job status for: {0}", jobName);
            SC_Trace.Write("Connection: {0}", SafeConnection(connection));
            string scriptExistanceCheck =
                "SELECT name FROM msdb.dbo.sysjobs WHERE name = @jobName";
            string scriptStatusCheck =
                @"SELECT
	sj.name ProcName,
	sja.run_requested_date RequestedDate,
	sja.start_execution_date StartDate,
	sja.stop_execution_date StopDate
FROM
	msdb.dbo.sysjobactivity sja
INNER JOIN
	msdb.dbo.sysjobs sj
ON
	sja.job_id = sj.job_id
WHERE
	sja.run_requested_date IS NOT NULL
AND
	sj.name = @jobName
ORDER BY
	sja.run_requested_date asc";

            SqlConnection myConnection = new SqlConnection(connection);
            JobStatus ret = JobStatus.NotExist;
            duration = new TimeSpan(0, 0, 0);
            lastRequested = new DateTime(0);
            try
            {
                SqlCommand cmdDb = new SqlCommand(scriptExistanceCheck, myConnection);
                cmdDb.CommandType = CommandType.Text;
                // A null job name becomes DBNull, which matches no row, so the result is NotExist.
                cmdDb.Parameters.AddWithValue("@jobName", (object)jobName ?? DBNull.Value);

                myConnection.Open();

                SqlDataReader drDb = cmdDb.ExecuteReader();

                bool jobExist = drDb.HasRows;
                if (jobExist)
                {
                    SC_Trace.Write("Job exists.");
                    ret = JobStatus.Exist;
                }
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Exception occurred while running script: {0}", ex.ToString());
            }
            finally
            {
                myConnection.Close();
            }

            // The activity query runs only once existence is confirmed. An error in the existence
            // query therefore leaves NotExist.
            if (ret == JobStatus.Exist)
            {
                try
                {
                    SqlCommand cmd = new SqlCommand(scriptStatusCheck, myConnection);
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.AddWithValue("@jobName", (object)jobName ?? DBNull.Value);

                    myConnection.Open();

                    SqlDataReader dr = cmd.ExecuteReader();

                    while (dr.Read())
                    {
                        string requestedDate = dr["RequestedDate"].ToString();
                        string stopDate = dr["StopDate"].ToString();
                        string requestDateTime = dr["RequestedDate"].ToString();
                        if (!string.IsNullOrEmpty(requestDateTime))
                        {
                            // The dates are turned into text and parsed back with the same culture
                            // settings, which round-trips them.
                            lastRequested = DateTime.Parse(requestDateTime);
                        }

                        if (!string.IsNullOrEmpty(requestedDate))
                        {
                            if (!string.IsNullOrEmpty(stopDate))
                            {
                                ret = JobStatus.Done;
                                // Duration is measured from the request time, not the execution
                                // start, so it includes any wait before the job began. A request
                                // at 10:00:00 stopped at 10:02:30 gives Done with 2m30s.
                                duration = DateTime.Parse(stopDate) - DateTime.Parse(requestedDate);
                            }
                            else
                            {
                                ret = JobStatus.Running;
                            }
                        }
                        else
                        {
                            ret = JobStatus.NotStarted;
                        }
                    }
                }
                catch (Exception ex)
                {
                    SC_Trace.Write("Exception occurred while running script: {0}", ex.ToString());
                }
                finally
                {
                    myConnection.Close();
                }
            }
            else
            {
                SC_Trace.Write("Job does not exist.");
            }

            SC_Trace.Write("Done checking job status, status: {0}", ret.ToString());
            return ret;
        }

        #region private methods

        /// <summary>
        /// Returns the text before the first backslash: "HOST\INST" gives HOST, and a plain "HOST"
        /// is returned whole. A null name throws.
        /// </summary>
        private static string GetHostName(string dbnameAndInstance)
        {
            string[] split = dbnameAndInstance.Split(new[] { '\\' });

            return split[0];
        }

        /// <summary>
        /// A default instance maps to SQLSERVERAGENT and a named instance INST maps to
        /// SQLAgent$INST. Null, empty or "HOST\" input falls back to SQLSERVERAGENT.
        /// </summary>
        private static string GetServiceName(string dbNameAndInstance)
        {
            string instanceName = string.Empty;
            if (!string.IsNullOrEmpty(dbNameAndInstance))
            {
                string[] split = dbNameAndInstance.Split(new[] { '\\' });
                if (split.Length > 1)
                {
                    instanceName = split[1];
                }
            }

            string ret = "SQLSERVERAGENT";

            if (!string.IsNullOrEmpty(instanceName))
            {
                ret = "SQLAgent$" + instanceName;
            }
            return ret;
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, so O'Brien becomes
        /// O''Brien. Null stays null, which string.Format renders as empty.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Masks any password before a connection string is logged. A string the builder cannot
        /// parse is logged as empty rather than as given.
        /// </summary>
        private static string SafeConnection(string connection)
        {
            try
            {
                var builder = new SqlConnectionStringBuilder(connection);
                if (!string.IsNullOrEmpty(builder.Password))
                {
                    builder.Password = "*****";
                }
                return builder.ConnectionString;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Success means only that the batch ran without throwing. The row count from
        /// ExecuteNonQuery is logged but plays no part in the result.
        /// </summary>
        private static bool RunAgentScript(string script, string connection)
        {
            SC_Trace.WriteIndent("Start Run Script");
            SC_Trace.Write("Script: {0}", script);
            SC_Trace.Write("Connection: {0}", SafeConnection(connection));
            var myConnection = new SqlConnection(connection);
            bool ret = true;
            try
            {
                SqlCommand cmd = new SqlCommand(script, myConnection);

                cmd.CommandType = CommandType.Text;

                myConnection.Open();

                int value = cmd.ExecuteNonQuery();
                SC_Trace.Write("Query return value: {0}", value);
            }
            catch (Exception ex)
            {
                ret = false;
                SC_Trace.Write("Exception occurred while running script: {0}", ex.ToString());
            }
            finally
            {
                myConnection.Close();
            }

            SC_Trace.WriteIndent("End Run Script. Passed: {0}", ret.ToString());
            return ret;
        }
        #endregion
    }
}
