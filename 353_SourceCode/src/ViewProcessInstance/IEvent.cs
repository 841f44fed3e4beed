using System;

namespace ViewProcessInstance
{
    /// <summary>
    /// An event of an activity instance as the status map shows it.
    /// </summary>
    public interface IEvent : IItem, IHitTest, IDisposable
    {
        int ID { get; }
        int InstanceID { get; }
        string Name { get; }
        string Description { get; }
        string MetaData { get; }
        int Type { get; }
        int ExpectedDuration { get; }
        IActions Actions { get; }
    }
}
