namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="EventingHandlerCollectionFactory"/> exports: generates model items from a HandlerCollection and applies changes back.</summary>
    public interface IEventingHandlerCollectionFactory : IBaseFactory<SourceCode.Forms.Authoring.Eventing.HandlerCollection>
    {
    }
}
