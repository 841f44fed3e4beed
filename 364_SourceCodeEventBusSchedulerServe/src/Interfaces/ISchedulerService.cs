namespace SourceCode.EventBus.Scheduler.Server.Interfaces
{
    /// <summary>
    /// A scheduler event recorder: listed under schedulereventrecorders in the event bus
    /// configuration, created by type name when the scheduler starts and then started, after
    /// which it hears SchedulerEvents.ScheduleExecute for every schedule that runs.
    /// </summary>
    public interface ISchedulerService
    {
        void Start();
    }
}
