namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="EventingActionFactory"/> exports: generates model items from a Action and applies changes back.</summary>
    public interface IEventingActionFactory : IBaseFactory<SourceCode.Forms.Authoring.Eventing.Action>
    {
    }
}
