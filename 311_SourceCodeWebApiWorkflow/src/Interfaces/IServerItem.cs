namespace SourceCode.Web.Api.Workflow.Interfaces
{

    /// <summary>
    /// A server item, which IConnection opens by serial number, exposing its event, activity
    /// destination and process instance; it is finished or updated with an optional sync flag.
    /// </summary>
    public interface IServerItem
    {
        string SerialNumber
        { get; }

        IEventInstance EventInstance
        { get; }

        IActivityInstanceDestination ActivityInstanceDestination
        { get; }

        IProcessInstance ProcessInstance
        { get; }

        void Finish(bool Sync);
        void Finish();
        void Update(bool Sync);
        void Update();
    }
}
