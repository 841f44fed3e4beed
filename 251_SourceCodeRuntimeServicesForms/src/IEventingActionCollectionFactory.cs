namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="EventingActionCollectionFactory"/> exports: generates model items from a ActionCollection and applies changes back.</summary>
    public interface IEventingActionCollectionFactory : IBaseFactory<SourceCode.Forms.Authoring.Eventing.ActionCollection>
    {
    }
}
