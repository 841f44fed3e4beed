using System;
using SourceCode.EventBus.Scheduler.Authoring;
using SourceCode.EventBus.Scheduler.Eventing;
using SourceCode.EventBus.Scheduler.Server.Interfaces;
using System.Threading;
using System.Collections.Generic;
using SourceCode.EventBus.Scheduler.ScheduleAdmin;
using SourceCode.EventBus.Utils;
using SourceCode.EventBus.Configuration;
using System.Data;


namespace SourceCode.EventBus.Scheduler.Server
{
    /// <summary>
    /// This class processes all available schedules from the schedule monitor queue. 
    /// Based upon a schedule's execution date, the class will note the RecurrenceType of 
    /// a given schedule and carry out the schedule at the right time.
    /// 
    /// When a schedule gets to the process loop, the excution date will be examined and wait the 
    /// required time before excuting.  For example, if a schedule could never be executed, (if the schedule was invalid), 
    /// the schedule will never be processed from the queue, nor will other future schedule passed that schedule 
    /// in the queue.  This is why the excution date of the schedule must be examined to execute the required schedule 
    /// at the right time.  
    /// </summary>
    public static class ScheduleProcessing
    {
        #region Fields

        internal static System.Timers.Timer _getSchedulesTimer = null;
        private static string _scheduleConnectionString = "";
        /// <summary>
        /// Milliseconds. The default is 30000 and is replaced by the configured seconds times 1000,
        /// e.g. 30 becomes 30000.
        /// </summary>
        private static int _getSchedulesInterval = 30000;
        private static int _serviceID = 0;
        private static bool _processingSchedules = false;
        private static string _executingPath = "";
        private static string className = "ScheduleProcessing";
        /// <summary>
        /// Schedule IDs, as strings, whose next run could not be computed. They are passed to the
        /// missing-instance query so those schedules are not returned every cycle. The timer thread
        /// and UpdateSchedule both touch the set, so every access locks it.
        /// </summary>
        private static HashSet<string> missingToIgnore = new HashSet<string>();

        #endregion

        #region Internal Properties
        /// <summary>
        /// Gets or sets the schedule connection string.
        /// </summary>
        /// <value>
        /// The schedule connection string.
        /// </value>
        internal static string ScheduleConnectionString
        {
            set { _scheduleConnectionString = value; }
            get { return _scheduleConnectionString; }
        }

        /// <summary>
        /// Gets or sets the schedules interval.
        /// </summary>
        /// <value>
        /// The schedules interval.
        /// </value>
        internal static int GetSchedulesInterval
        {
            set { _getSchedulesInterval = value; }
            get { return _getSchedulesInterval; }
        }

        /// <summary>
        /// Gets or sets the executing path.
        /// </summary>
        /// <value>
        /// The executing path.
        /// </value>
        internal static string ExecutingPath
        {
            set { _executingPath = value; }
            get { return _executingPath; }
        }

        /// <summary>
        /// Gets or sets the service ID.
        /// </summary>
        /// <value>
        /// The service ID.
        /// </value>
        internal static int ServiceID
        {
            set { _serviceID = value; }
            get { return _serviceID; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [processing schedules].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [processing schedules]; otherwise, <c>false</c>.
        /// </value>
        internal static bool ProcessingSchedules
        {
            set { _processingSchedules = value; }
            get { return _processingSchedules; }
        }
        #endregion

        #region Main
        /// <summary>
        /// This examines a schedule's RecurrenceType and SchdeulePattern accordingly and 
        /// process the schedule at the desired time.
        /// </summary>
        internal static void Main()
        {
            const string MethodName = ".Main";

            #region Variables
            #endregion

            // Run on its own, no host has called Init: log as Init does when the host has none.
            if (ServerImplimentation._logger == null)
            {
                ServerImplimentation._logger = new SourceCode.Logging.Logger();
            }

            try
            {
                ServerImplimentation.logMessage(className + MethodName, 7523);

                InitializeConfigSettings();

                ServerImplimentation.logMessage(className + MethodName, 7532);

                // -1 means registration failed; returning here skips timer setup, so the finally
                // block finds no timer and nothing runs later.
                _serviceID = ServerDAL.RegisterService();
                if (_serviceID == -1)
                {
                    return;
                }

                // Order matters: recorders are started before any event can fire, the timer exists
                // before the buffers fill, and the buffers are filled before the first pass.
                LoadEventRecorders();
                SetupTimer();

                ScheduleQueue.InitializeBuffers();

                ServerImplimentation.logMessage(className + MethodName, 7522);

                Process();

            }
            catch (Exception ex)
            {
                ServerImplimentation.logMessage(className + MethodName, 7998, ex.ToString());
            }
            finally
            {
                // The timer is enabled only after the first pass ends, whether it succeeded or
                // threw, so ticks never overlap that pass.
                if (_getSchedulesTimer != null)
                {
                    _getSchedulesTimer.Enabled = true;
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Processes the schedules from a queue.
        /// </summary>
        internal static void Process()
        {
            const string MethodName = ".Process";

            #region Variables
            #endregion

            try
            {
                ScheduleInstance scheduleInstance = new ScheduleInstance();
                SchedulerEvents schedulerEvents = new SchedulerEvents();
                _processingSchedules = true;

                // GetNext returns false once the processing buffer is empty, which ends this pass.
                while (ScheduleQueue.GetNext(ref scheduleInstance))
                {
                    // An instance due more than two intervals ahead is reset and skipped rather
                    // than waited for, since it would block every later instance in the buffer.
                    // With an interval of 30000 ms, a run due in 61 s is reset and a run due in 59
                    // s is waited for.
                    if ((scheduleInstance.ExecutionDate - DateTime.Now).TotalMilliseconds > _getSchedulesInterval * 2)
                    {
                        ServerDAL.ResetScheduleInstance(scheduleInstance.ID);
                        continue;
                    }

                    // Polls every 500 ms, so an event can fire up to half a second after its due
                    // time.
                    while (scheduleInstance.ExecutionDate > DateTime.Now)
                    {
                        Thread.Sleep(500);
                    }

                    ServerImplimentation.logMessage(className + MethodName, 7519, scheduleInstance.ID.ToString());

                    // The event fires when the schedule has no occurrence limit (zero or less) or
                    // its runs so far are below the limit, and its end date is still after now.
                    try
                    {
                        //check the end date time stamp
                        if ((scheduleInstance.Schedule.RecurrenceRange.Occurrences <= 0 ||
                            (scheduleInstance.Schedule.SuccessfulCount + scheduleInstance.Schedule.FailedCount) < scheduleInstance.Schedule.RecurrenceRange.Occurrences) &&
                            scheduleInstance.Schedule.RecurrenceRange.EndDate > DateTime.Now)
                        {
                            schedulerEvents.RaiseScheduleExecute(new ScheduleEventArgs(scheduleInstance.ScheduleID.ToString(), scheduleInstance.Schedule.Name));

                            // The counters change only on the in-memory schedule; the log row with
                            // status 1 records the success, and status 2 in the catch records a
                            // failure.
                            scheduleInstance.Schedule.LastRunDate = DateTime.Now;
                            scheduleInstance.Schedule.SuccessfulCount++;
                            ServerDAL.InsertLogScheduleInstance(scheduleInstance.ScheduleID, scheduleInstance.ID, scheduleInstance.Schedule.LastRunDate, 1);
                        }
                    }
                    catch (Exception ex)
                    {
                        ServerImplimentation.logMessage(className + MethodName, 7998, ex.ToString());
                        ServerDAL.InsertLogScheduleInstance(scheduleInstance.ScheduleID, scheduleInstance.ID, DateTime.Now, 2);
                    }
                    finally
                    {
                        // The next run is booked whether the event fired, failed or was skipped.
                        // MinValue means no further date, and only dates still in the future are
                        // booked.
                        scheduleInstance.Schedule.LastExecutionDate = scheduleInstance.ExecutionDate;
                        DateTime nextExecution = scheduleInstance.Schedule.GetNextExecutionDate();
                        if (nextExecution != DateTime.MinValue && !scheduleInstance.Schedule.Disabled && nextExecution > DateTime.Now)
                        {
                            ServerDAL.CreateScheduleInstance(scheduleInstance.ScheduleID, nextExecution);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception outside the per-instance try ends the pass; remaining instances
                // wait for the next timer tick.
                ServerImplimentation.logMessage(className + MethodName, 7998, ex.ToString());
            }
        }

        #endregion

        #region Private

        /// <summary>
        /// Init processes to look for stuck schedule instances when service start
        /// </summary>
        internal static void CheckScheduleInstances()
        {
            // Stuck runs are handled first, so the missing check sees the instances recreated for
            // them.
            CheckStuckInstances();
            CheckMissingInstances();
        }

        /// <summary>
        /// Find schedule instance stuck in progress
        /// </summary>
        internal static void CheckStuckInstances()
        {
            const string MethodName = ".CheckStuckInstances";

            #region Variables
           
            DataTable table = null;
            ScheduleInstance scheduleInstance = null;
            #endregion

            try
            {
                // Each stuck row is logged with status 2, as a failed run, before any rebooking is
                // tried.
                table = ServerDAL.CheckStuckInstance();
                foreach (DataRow row in table.Rows)
                {
                    scheduleInstance = new ScheduleInstance((int)row["ID"], (int)row["ScheduleID"],
                        (int)row["ServiceID"], (DateTime)row["ExecutionDate"]);
                    ServerImplimentation.logMessage(className + MethodName, 7998, (String.Format("Clearing stuck instance for ScheduleInstanceID:{0} ScheduleID:{1} ServiceID:{2} on {3}", scheduleInstance.ID, scheduleInstance.ScheduleID, scheduleInstance.ServiceID, scheduleInstance.ExecutionDate)));
                    ServerDAL.InsertLogScheduleInstance(scheduleInstance.ScheduleID, scheduleInstance.ID, DateTime.Now, 2);

                    try
                    {
                        // If the schedule cannot be loaded, Schedule stays null and no new run is
                        // booked; the failure row is still logged.
                        scheduleInstance.Schedule = Admin.GetSchedule(scheduleInstance.ScheduleID);
                    }
                    catch (Exception ex)
                    {
                        ServerImplimentation.logMessage(className + MethodName, 7998, (String.Format("Cannot find schedule {0} - {1}", scheduleInstance.ScheduleID, ex.Message)));
                    }

                    if (scheduleInstance.Schedule != null)
                    {
                        // The next date is computed from the stuck run's due time, so the new run
                        // falls after it.
                        scheduleInstance.Schedule.LastExecutionDate = scheduleInstance.ExecutionDate;
                        DateTime nextExecution = scheduleInstance.Schedule.GetNextExecutionDate();
                        if (nextExecution != DateTime.MinValue && !scheduleInstance.Schedule.Disabled && nextExecution > DateTime.Now)
                        {
                            ServerImplimentation.logMessage(className + MethodName, 7998, String.Format("Recreating instance for ScheduleInstanceID:{0} ScheduleID:{1} ServiceID:{2} from {3} to {4}", scheduleInstance.ID, scheduleInstance.ScheduleID, scheduleInstance.ServiceID, scheduleInstance.ExecutionDate, nextExecution));
                            ServerDAL.CreateScheduleInstance(scheduleInstance.ScheduleID, nextExecution);
                        }
                        else
                        {
                            ServerImplimentation.logMessage(className + MethodName, 7998, String.Format("Cannot restore stuck ScheduleInstanceID:{0} due to invalid timestamp: {1}", scheduleInstance.ID , nextExecution));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ServerImplimentation.logMessage(className + MethodName, 7998, ex.ToString());
            }
            finally
            {
                scheduleInstance = null;
                if (table != null)
                {
                    table.Dispose();
                    table = null;
                }
            }
        }

        /// <summary>
        /// Find schedules without instances and restore them
        /// </summary>
        internal static void CheckMissingInstances()
        {
            const string MethodName = ".CheckMissingInstances";

            #region Variables
            DataTable table = null;
            HashSet<string> temp = null;
            #endregion

            try
            {
                // Pass in the list of missing instances we know we cant recreate so storedproc doesnt return them to us over and over
                lock (missingToIgnore)
                {
                    // A copy is taken so the database call runs without holding the lock.
                    temp = new HashSet<string>(missingToIgnore);
                }
                table = ServerDAL.CheckMissingInstance(temp);
                foreach (DataRow row in table.Rows)
                {
                    int id = (int)row["ScheduleID"];
                    // An exception here ends the loop through the outer catch, leaving later rows
                    // for the next check.
                    Schedule schedule = Admin.GetSchedule(id);
                    // The next date is based on the last actual run.
                    schedule.LastExecutionDate = schedule.LastRunDate;
                    DateTime nextExecution = schedule.GetNextExecutionDate();
                    if (nextExecution != DateTime.MinValue && !schedule.Disabled && nextExecution > DateTime.Now)
                    {
                        ServerImplimentation.logMessage(className + MethodName, 7998, (String.Format("Restoring missing instance from schedule {0} for {1}", id, nextExecution)));
                        ServerDAL.CreateScheduleInstance(id, nextExecution);
                    }
                    else
                    {
                        ServerImplimentation.logMessage(className + MethodName, 7998, (String.Format("Cannot restore schedule {0} due to invalid timestamp: {1}", id, nextExecution)));
                        
                        lock (missingToIgnore)
                        {
                            // The schedule stays ignored until an update of it while enabled
                            // removes it.
                            missingToIgnore.Add(id.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ServerImplimentation.logMessage(className + MethodName, 7998, ex.ToString());
            }
            finally
            {
                if (temp != null)
                {
                    temp = null;
                }
                if (table != null)
                {
                    table.Dispose();
                    table = null;
                }
            }
        }

        /// <summary>
        /// Remove a schedule from our ignore list because it is being updated
        /// </summary>
        /// <param name="id"></param>
        internal static void RemoveMissingIgnore(int id)
        {
            lock (missingToIgnore)
            {
                missingToIgnore.Remove(id.ToString());
            }
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Initializes the config settings.
        /// </summary>
        private static void InitializeConfigSettings()
        {
            const string MethodName = ".InitializeConfigSettings";

            #region Variables
            #endregion

            try
            {
                _scheduleConnectionString = Config.GetConnectionString(Config.ConnectionStringType.EventBusSchedulerDB);
                // The configured value is in seconds; the timer and the look-ahead test use
                // milliseconds.
                _getSchedulesInterval = Config.EventBusConfiguration.GetSchedulesInterval * 1000;
                ServerImplimentation.logMessage(className + MethodName, 7505);
            }
            catch (Exception ex)
            {
                ServerImplimentation.logMessage(className + MethodName, 7506, ex.ToString());
                // Rethrown so Main stops before registering the service.
                throw;
            }
        }

        /// <summary>
        /// Loads the event recorders.
        /// </summary>
        private static void LoadEventRecorders()
        {
            const string MethodName = ".LoadEventRecorders";

            #region Variables
            #endregion

            object recorder;
            foreach (EventRecorderConfigurationElement elem in Config.EventBusConfiguration.SchedulerEventRecorders)
            {
                ServerImplimentation.logMessage(className + MethodName, 7503, elem.Name);
                // Recorder types are loaded by assembly and type name. A null result is skipped; a
                // type that is not an ISchedulerService throws and aborts Main.
                recorder = SourceCode.EventBus.Utils.Reflection.ReflectionUtils.GetAssemblyTypeInstance(elem.Assembly, elem.Type);
                if (recorder != null)
                {
                    ((ISchedulerService)recorder).Start();
                    recorder = null;
                }
            }
            ServerImplimentation.logMessage(className + MethodName, 7504);
        }

        /// <summary>
        /// Setups the timer.
        /// </summary>
        private static void SetupTimer()
        {
            _getSchedulesTimer = new System.Timers.Timer(_getSchedulesInterval);
            _getSchedulesTimer.Elapsed += new System.Timers.ElapsedEventHandler(GetSchedulesFromQueue);
            // AutoReset stays on, but the handler disables the timer while it runs, so ticks do
            // not overlap.
            _getSchedulesTimer.AutoReset = true;
        }

        /// <summary>
        /// Gets the schedules from queue.
        /// </summary>
        internal static void GetSchedulesFromQueue(Object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                _getSchedulesTimer.Enabled = false;

                CheckScheduleInstances();

                // Process runs only when at least one buffer holds instances.
                if (ScheduleQueue.FillBuffers())
                {
                    Process();
                }
            }
            finally
            {
                _getSchedulesTimer.Enabled = true;
            }
        }
        #endregion
    }
}
