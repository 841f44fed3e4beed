namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="EventingEventCollectionFactory"/> exports: generates model items from a EventCollection and applies changes back.</summary>
    public interface IEventingEventCollectionFactory : IBaseFactory<SourceCode.Forms.Authoring.Eventing.EventCollection>
    {
    }
}
