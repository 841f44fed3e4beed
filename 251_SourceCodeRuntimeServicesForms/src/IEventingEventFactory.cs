namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="EventingEventFactory"/> exports: generates model items from a Event and applies changes back.</summary>
    public interface IEventingEventFactory : IBaseFactory<SourceCode.Forms.Authoring.Eventing.Event>
    {
    }
}
