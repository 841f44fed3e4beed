using System;

namespace SourceCode.EventBus.Scheduler.Server
{
    using SourceCode.EventBus.Scheduler.Authoring;
    /// <summary>
    /// Represents a instance of a schedule
    /// </summary>
    public class ScheduleInstance
    {
        /// <summary>
        /// One due run of a schedule: ID is the instance row, ScheduleID the owning schedule,
        /// ServiceID the service that holds it and ExecutionDate when it is due.
        /// </summary>
        private int _id;
        private int _scheduleID;
        private int _serviceID;
        private DateTime _executionDate;
        /// <summary>
        /// Stays null until a caller attaches a schedule; the processing loop dereferences it, so
        /// queued instances must carry one.
        /// </summary>
        private Schedule _schedule;
        /// <summary>
        /// Gets or sets the schedule.
        /// </summary>
        /// <value>
        /// The schedule.
        /// </value>
        public Schedule Schedule
        {
            set { _schedule = value; }
            get { return _schedule; }
        }

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>
        /// The id.
        /// </value>
        public int ID
        {
            set { _id = value; }
            get { return _id; }
        }

        /// <summary>
        /// Gets or sets the schedule ID.
        /// </summary>
        /// <value>
        /// The schedule ID.
        /// </value>
        public int ScheduleID
        {
            set { _scheduleID = value; }
            get { return _scheduleID; }
        }

        /// <summary>
        /// Gets or sets the service ID.
        /// </summary>
        /// <value>
        /// The service ID.
        /// </value>
        public int ServiceID
        {
            set { _serviceID = value; }
            get { return _serviceID; }
        }

        /// <summary>
        /// Gets or sets the execution date.
        /// </summary>
        /// <value>
        /// The execution date.
        /// </value>
        public DateTime ExecutionDate
        {
            set { _executionDate = value; }
            get { return _executionDate; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScheduleInstance"/> class.
        /// </summary>
        public ScheduleInstance()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScheduleInstance"/> class.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="scheduleID">The schedule ID.</param>
        /// <param name="serviceID">The service ID.</param>
        /// <param name="executionDate">The execution date.</param>
        public ScheduleInstance(int id, int scheduleID, int serviceID, DateTime executionDate)
        {
            // This constructor leaves Schedule null; callers set it afterwards.
            _id = id;
            _scheduleID = scheduleID;
            _serviceID = serviceID;
            _executionDate = executionDate;
        }
    }
}
