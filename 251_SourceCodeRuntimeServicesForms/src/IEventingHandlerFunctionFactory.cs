namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="EventingHandlerFunctionFactory"/> exports: generates model items from a HandlerFunction and applies changes back.</summary>
    public interface IEventingHandlerFunctionFactory : IBaseFactory<SourceCode.Forms.Authoring.Eventing.HandlerFunction>
    {
    }
}
