namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="EventingConditionFactory"/> exports: generates model items from a Condition and applies changes back.</summary>
    public interface IEventingConditionFactory : IBaseFactory<SourceCode.Forms.Authoring.Eventing.Condition>
    {
    }
}
