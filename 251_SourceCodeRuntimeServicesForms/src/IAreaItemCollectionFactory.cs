namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="AreaItemCollectionFactory"/> exports: generates model items from a AreaItemCollection and applies changes back.</summary>
    public interface IAreaItemCollectionFactory : IBaseFactory<SourceCode.Forms.Authoring.AreaItemCollection>
    {
    }
}
