namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="EventingSourceMappingCollectionFactory"/> exports: generates model items from a SourceMappingCollection and applies changes back.</summary>
    internal interface IEventingSourceMappingCollectionFactory : IBaseFactory<SourceCode.Forms.Authoring.Eventing.SourceMappingCollection>
    {
    }
}
