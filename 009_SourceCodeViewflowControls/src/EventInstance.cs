/*
 * Models one run of an Event inside an activity instance: its dates, status, and the IPC details
 * for the inter-process call it makes. RunningTime works like ActivityInstance.RunningTime, but
 * here EndDate counts only for status 2 or 3.
 */
using System;

namespace SourceCode.Viewflow.Controls
{
    public class EventInstance
    {
        public int ActivityInstanceID
        {
            get;
            set;
        }

        public int ID
        {
            get;
            set;
        }

        public DateTime StartDate
        {
            get;
            set;
        }

        public DateTime EndDate
        {
            get;
            set;
        }

        public int Status
        {
            get;
            set;
        }

        public TimeSpan RunningTime
        {
            get
            {
                long ticks;

                // With Status 3, a start at 09:00 and an end at 09:20, the result is 20 minutes.
                // With Status 4, or with no EndDate, the result is measured up to DateTime.Now.
                if (EndDate == DateTime.MinValue ||
                    Status < 2 ||
                    Status > 3)
                {
                    ticks = DateTime.Now.Subtract(StartDate).Ticks;
                }
                else
                {
                    ticks = EndDate.Subtract(StartDate).Ticks;
                }

                return TimeSpan.FromTicks(ticks);
            }
        }

        /// <summary>
        /// Inter-Process Call Instance
        /// </summary>
        public IPC IPC
        {
            get;
            set;
        }
    }
}
