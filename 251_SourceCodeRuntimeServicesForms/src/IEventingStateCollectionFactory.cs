namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="EventingStateCollectionFactory"/> exports: generates model items from a StateCollection and applies changes back.</summary>
    public interface IEventingStateCollectionFactory : IBaseFactory<SourceCode.Forms.Authoring.Eventing.StateCollection>
    {
    }
}
