namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="SourceCollectionFactory"/> exports: generates model items from a SourceCollection and applies changes back.</summary>
    public interface ISourceCollectionFactory : IBaseFactory<SourceCode.Forms.Authoring.SourceCollection>
    {
    }
}
