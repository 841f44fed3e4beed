namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="EventingHandlerFactory"/> exports: generates model items from a Handler and applies changes back.</summary>
    public interface IEventingHandlerFactory : IBaseFactory<SourceCode.Forms.Authoring.Eventing.Handler>
    {
    }
}
