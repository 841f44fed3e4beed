/*
 * Keeps a double-buffered in-memory queue of schedule instances for the processing loop, which
 * pulls them one at a time through GetNext. Two ScheduleQueueBuffer objects load rows from
 * ServerDAL.FillBuffer, and each row becomes a ScheduleInstance with its Schedule rebuilt from the
 * same row. One buffer is flagged as processing and the other as reserve. Reading an item removes
 * it, and when the processing buffer runs dry it refills itself and GetNext hands the processing
 * role to the other buffer. InitializeBuffers must run before FillBuffers or GetNext, because both
 * read the two static buffers without null checks.
 */
using System;
using System.Threading;
using System.Collections;
using System.Data;
using SourceCode.EventBus.Utils.Reflection;
using SourceCode.EventBus.Scheduler.Authoring;

namespace SourceCode.EventBus.Scheduler.Server
{
    public static class ScheduleQueue
    {
        #region Class : ScheduleQueueBuffer
        /// <summary>
        /// Holds ScheduleInstance objects in the CollectionBase inner list, together with role
        /// flags that the static queue methods read and write without locks.
        /// </summary>
        private class ScheduleQueueBuffer : CollectionBase
        {
            /// <summary>
            /// IsProcessingBuffer marks the buffer GetNext reads from and IsReserveBuffer the
            /// standby one. IsBusyFilling is passed by reference to ServerDAL.FillBuffer, and
            /// FillBuffers and GetNext wait for it to clear before they switch roles.
            /// </summary>
            internal bool IsProcessingBuffer;
            internal bool IsReserveBuffer;
            internal bool IsBusyFilling;
            internal Thread fillThread;
            private static string className = "ScheduleQueueBuffer";

            /// <summary>
            /// Constructing a buffer queries the data layer straight away.
            /// </summary>
            internal ScheduleQueueBuffer()
            {
                FillBuffer();
            }

            #region Internal Methods
            /// <summary>
            /// Reading an entry consumes it, because the item is removed before it is returned. If
            /// that removal empties the list, the buffer drops the processing role, becomes reserve
            /// and refills itself synchronously on the reading thread. Any failure, such as an
            /// index past the end, is logged and yields an empty ScheduleInstance with zero ids and
            /// a null Schedule.
            /// </summary>
            internal ScheduleInstance this[int index]
            {
                get
                {
                    try
                    {
                        ScheduleInstance scheduleInstance = (ScheduleInstance)InnerList[index];

                        InnerList.RemoveAt(index);

                        if (InnerList.Count == 0)
                        {
                            IsProcessingBuffer = false;
                            IsReserveBuffer = true;
                            IsBusyFilling = true;
                            FillBuffer();
                        }

                        return scheduleInstance;
                    }
                    catch (Exception ex)
                    {
                        ServerImplimentation.logMessage(className + ".Index", 7998, ex.ToString());
                        return new ScheduleInstance();
                    }
                }
            }
            #endregion

            #region Internal Methods
            /// <summary>
            /// Appends to whatever the list already holds. A null table leaves the buffer
            /// unchanged. An exception part way through keeps the rows added so far and is only
            /// logged, so callers see a failed fill only through Count.
            /// </summary>
            internal void FillBuffer()
            {
                DataTable tblScheds = null;
                ScheduleInstance scheduleInstance = null;

                try
                {
                    tblScheds = ServerDAL.FillBuffer(ref IsBusyFilling);
                    if (tblScheds == null) { return; }
                    
                    foreach (DataRow row in tblScheds.Rows)
                    {
                        scheduleInstance = new ScheduleInstance((int)row["ScheduleInstanceID"], (int)row["ScheduleID"],
                            (int)row["ServiceID"], (DateTime)row["ExecutionDate"]);
                        // Each row must carry the schedule, range and pattern columns as well as
                        // the instance columns.
                        scheduleInstance.Schedule = GetSchedule(row);

                        InnerList.Add(scheduleInstance);
                    }

                }
                catch (Exception ex)
                {
                    ServerImplimentation.logMessage(className + ".FillBuffer", 7998, ex.ToString());
                }
                finally
                {
                    scheduleInstance = null;
                    if (tblScheds != null)
                    {
                        tblScheds.Dispose();
                        tblScheds = null;
                    }
                }
            }
            #endregion

            #region Public Methods
            /// <summary>
            /// Maps one joined row onto a Schedule. Every cast is direct, so a DBNull in any column
            /// not given a default below throws, and FillBuffer's catch turns that into a partial
            /// fill.
            /// </summary>
            public static Schedule GetSchedule(DataRow dataRow)
            {
                Schedule schedule = null;
                schedule = new Schedule((int)dataRow["RecurenceTypeID"]);
                schedule.ID = (int)dataRow["ScheduleID"];
                schedule.Name = (string)dataRow["Name"];
                schedule.RecurrencePatternID = (int)dataRow["RecurencePatternID"];
                schedule.RecurrenceRangeID = (int)dataRow["RecurenceRangeID"];
            
                // DBNull.Value.ToString() is empty, so a database null becomes DateTime.MinValue
                // here.
                schedule.LastRunDate = dataRow["LastRunDate"] == null || dataRow["LastRunDate"].ToString() == "" ?   DateTime.MinValue : (DateTime)dataRow["LastRunDate"];

                schedule.SuccessfulCount = (int)dataRow["SuccessfulCount"];

                schedule.FailedCount = (int)dataRow["FailedCount"];
                schedule.Disabled = (bool)dataRow["Disabled"];

                schedule.RecurrenceRange.ID = (int)dataRow["RecurenceRangeID"];

                if (dataRow["StartDate"] == null || dataRow["StartDate"].ToString() == "")
                {
                    schedule.RecurrenceRange.StartDate = DateTime.MinValue;
                }
                else
                {
                    schedule.RecurrenceRange.StartDate = (DateTime)dataRow["StartDate"];
                }

                // A missing end date becomes DateTime.MaxValue, so the processing loop's
                // EndDate-after-now test always passes.
                if (dataRow["EndDate"] == null || dataRow["EndDate"].ToString() == "")
                {
                    schedule.RecurrenceRange.EndDate = DateTime.MaxValue;
                }
                else
                {
                    schedule.RecurrenceRange.EndDate = (DateTime)dataRow["EndDate"];
                }

                // The processing loop treats zero or less as no occurrence limit.
                schedule.RecurrenceRange.Occurrences = (int)dataRow["Occurences"];

                // Only the pattern matching the type id is filled in. For an id outside 0 to 4,
                // only the common fields set above are filled in.
                switch (schedule.RecurrenceTypeID)
                {
                    case 0://Interval
                        schedule.RecurrencePatternInterval.ID = (int)dataRow["RecurencePatternID"];
                        schedule.RecurrencePatternInterval.Years = (int)dataRow["Years"];
                        schedule.RecurrencePatternInterval.Months = (int)dataRow["Months"];
                        schedule.RecurrencePatternInterval.Weeks = (int)dataRow["Weeks"];
                        schedule.RecurrencePatternInterval.Days = (int)dataRow["Days"];
                        schedule.RecurrencePatternInterval.Hours = (int)dataRow["Hours"];
                        schedule.RecurrencePatternInterval.Minutes = (int)dataRow["Minutes"];
                        break;

                    case 1: //daily
                        schedule.RecurrencePatternDaily.ID = (int)dataRow["RecurencePatternID"];
                        schedule.RecurrencePatternDaily.EveryXDays = (int)dataRow["EveryXDays"];
                        schedule.RecurrencePatternDaily.EveryWeekDay = (bool)dataRow["EveryWeekDay"];
                        // A null start time defaults to Time(0, 0).
                        schedule.RecurrencePatternDaily.StartTime = dataRow["StartTime"] == DBNull.Value ? new Time(0, 0) : new Time((string)dataRow["StartTime"]);
                        break;

                    case 2://weekly
                        schedule.RecurrencePatternWeekly.ID = (int)dataRow["RecurencePatternID"];
                        schedule.RecurrencePatternWeekly.EveryXWeeks = (int)dataRow["EveryXWeeks"];
                        schedule.RecurrencePatternWeekly.Sunday = (bool)dataRow["Sunday"];
                        schedule.RecurrencePatternWeekly.Monday = (bool)dataRow["Monday"];
                        schedule.RecurrencePatternWeekly.Tuesday = (bool)dataRow["Tuesday"];
                        schedule.RecurrencePatternWeekly.Wednesday = (bool)dataRow["Wednesday"];
                        schedule.RecurrencePatternWeekly.Thursday = (bool)dataRow["Thursday"];
                        schedule.RecurrencePatternWeekly.Friday = (bool)dataRow["Friday"];
                        schedule.RecurrencePatternWeekly.Saturday = (bool)dataRow["Saterday"];
                        schedule.RecurrencePatternWeekly.StartTime = dataRow["StartTime"] == DBNull.Value ? new Time(0, 0) : new Time((string)dataRow["StartTime"]);
                        break;

                    case 3://monthly
                        schedule.RecurrencePatternMonthly.ID = (int)dataRow["RecurencePatternID"];
                        schedule.RecurrencePatternMonthly.DayX = (int)dataRow["DayX"];
                        schedule.RecurrencePatternMonthly.EveryXMonth = (int)dataRow["EveryXMonth"];
                        schedule.RecurrencePatternMonthly.WeekX = (int)dataRow["WeekX"];
                        schedule.RecurrencePatternMonthly.DayType = (int)dataRow["DayType"];
                        schedule.RecurrencePatternMonthly.StartTime = dataRow["StartTime"] == DBNull.Value ? new Time(0, 0) : new Time((string)dataRow["StartTime"]);
                        break;

                    case 4://yearly
                        schedule.RecurrencePatternYearly.ID = (int)dataRow["RecurencePatternID"];
                        // Yearly values come from Year-prefixed columns, separate from the DayX,
                        // WeekX and DayType columns read for monthly schedules.
                        schedule.RecurrencePatternYearly.EveryXMonth = (int)dataRow["YearEveryXMonth"];
                        schedule.RecurrencePatternYearly.DayX = (int)dataRow["YearDayX"];
                        schedule.RecurrencePatternYearly.WeekX = (int)dataRow["YearWeekX"];
                        schedule.RecurrencePatternYearly.DayType = (int)dataRow["YearDayType"];
                        schedule.RecurrencePatternYearly.StartTime = dataRow["StartTime"] == DBNull.Value ? new Time(0, 0) : new Time((string)dataRow["StartTime"]);
                        break;

                }

                return schedule;
            }

            #endregion
        }
        #endregion

        #region Fields
        /// <summary>
        /// Both stay null until InitializeBuffers assigns them.
        /// </summary>
        private static ScheduleQueueBuffer _Buffer1;
        private static ScheduleQueueBuffer _Buffer2;
        private static string className = "ScheduleQueue";
        #endregion

        #region Public Methods

        /// <summary>
        /// Each constructor loads rows, and then the first buffer is set to processing and the
        /// second to reserve. An exception is only logged, so one or both buffers can stay null.
        /// </summary>
        internal static void InitializeBuffers()
        {
            const string MethodName = ".InitializeBuffers";
            #region Variables
            #endregion

            try
            {
                _Buffer1 = new ScheduleQueueBuffer();
                _Buffer2 = new ScheduleQueueBuffer();
                _Buffer1.IsProcessingBuffer = true;
                _Buffer2.IsReserveBuffer = true;
                ServerImplimentation.logMessage(className + MethodName, 7514);
            }
            catch (Exception ex)
            {
                ServerImplimentation.logMessage(className + MethodName, 7998, ex.ToString());
            }
        }

        /// <summary>
        /// Tops up empty buffers and picks the buffer GetNext reads from, returning true when
        /// either holds items. count starts at -1, so Buffer2 is still checked when Buffer1 was not
        /// refilled. Buffer2 is skipped only when a refill of Buffer1 returned zero rows. For
        /// example, an empty Buffer1 refilled with 4 rows gives count 4, so an empty Buffer2 is
        /// filled as well.
        /// </summary>
        internal static bool FillBuffers()
        {
            #region Variables

            int count = -1;
            #endregion    

            if (_Buffer1.Count == 0 && !_Buffer1.IsBusyFilling)
            {
                _Buffer1.FillBuffer();
                count = _Buffer1.Count;
            }

            if (count != 0)
            {
                if (_Buffer2.Count == 0 && !_Buffer2.IsBusyFilling)
                {
                    _Buffer2.FillBuffer();
                }
            }

            // Thread.Sleep(0) yields the time slice until neither buffer is flagged as filling, so
            // roles are compared only on settled counts.
            while (_Buffer1.IsBusyFilling || _Buffer2.IsBusyFilling)
            {
                Thread.Sleep(0);
            }

            if ((_Buffer1.Count > 0) || (_Buffer2.Count > 0))
            {
                // A lone non-empty buffer takes the processing role from an empty one, and Buffer1
                // processes first when both hold items. For example, if Buffer1 has 0 items,
                // Buffer2 has 3 and Buffer1 is processing, the next test moves the role to
                // Buffer2. IsReserveBuffer is left as it was.
                if (_Buffer1.Count > 0 && _Buffer2.Count == 0 && _Buffer2.IsProcessingBuffer)
                {
                    _Buffer2.IsProcessingBuffer = false;
                    _Buffer1.IsProcessingBuffer = true;
                }
                if (_Buffer2.Count > 0 && _Buffer1.Count == 0 && _Buffer1.IsProcessingBuffer)
                {
                    _Buffer1.IsProcessingBuffer = false;
                    _Buffer2.IsProcessingBuffer = true;
                }
                if ((_Buffer1.Count > 0) && (_Buffer2.Count > 0))
                {
                    _Buffer2.IsProcessingBuffer = false;
                    _Buffer1.IsProcessingBuffer = true;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the next instance through the ref parameter with true, or returns false and
        /// leaves the argument untouched. Only the buffer flagged as processing is read. If that
        /// buffer is empty, the call returns false without looking at the other buffer.
        /// </summary>
        internal static bool GetNext(ref ScheduleInstance nextScheduleInstance)
        {
            if (_Buffer1.IsProcessingBuffer)
            {
                if (_Buffer1.Count > 0)
                {
                    // Index 0 is taken, so instances come out in the row order the data layer
                    // returned.
                    nextScheduleInstance = _Buffer1[0];
                    // The flag is clear only if this read emptied the buffer. For example, if
                    // Buffer1 holds one item and Buffer2 three, this read returns the item, and
                    // Buffer1 refills and becomes reserve. After Buffer2 finishes any fill, it
                    // becomes processing, so the next call reads from Buffer2.
                    if (!_Buffer1.IsProcessingBuffer)
                    {
                        // This wait spins without sleeping.
                        while (_Buffer2.IsBusyFilling) 
                            {}
                        
                        _Buffer2.IsProcessingBuffer = true;
                        _Buffer2.IsReserveBuffer = false;
                    }

                    return true;
                }

                return false;
            }

            // Mirrors the Buffer1 branch with the roles swapped. It is reached only when Buffer1
            // is not processing.
            if (_Buffer2.IsProcessingBuffer)
            {
                if (_Buffer2.Count > 0)
                {
                    nextScheduleInstance = _Buffer2[0];
                    if (!_Buffer2.IsProcessingBuffer)
                    {
                        while (_Buffer1.IsBusyFilling) 
                            {}
                        
                        _Buffer1.IsProcessingBuffer = true;
                        _Buffer1.IsReserveBuffer = false;
                    }

                    return true;
                }
                return false;
            }

            return false;
        }
        
        #endregion
    }
}
