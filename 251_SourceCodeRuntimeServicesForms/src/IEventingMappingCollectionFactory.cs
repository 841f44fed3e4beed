namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="EventingMappingCollectionFactory"/> exports: generates model items from a MappingCollection and applies changes back.</summary>
    public interface IEventingMappingCollectionFactory : IBaseFactory<SourceCode.Forms.Authoring.Eventing.MappingCollection>
    {
    }
}
