namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="EventingStateFactory"/> exports: generates model items from a State and applies changes back.</summary>
    public interface IEventingStateFactory : IBaseFactory<SourceCode.Forms.Authoring.Eventing.State>
    {
    }
}
