namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="AreaCollectionFactory"/> exports: generates model items from a AreaCollection and applies changes back.</summary>
    public interface IAreaCollectionFactory : IBaseFactory<SourceCode.Forms.Authoring.AreaCollection>
    {
    }
}
