namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="EventingConditionCollectionFactory"/> exports: generates model items from a ConditionCollection and applies changes back.</summary>
    public interface IEventingConditionCollectionFactory : IBaseFactory<SourceCode.Forms.Authoring.Eventing.ConditionCollection>
    {
    }
}
