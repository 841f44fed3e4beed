namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="ViewParameterCollectionFactory"/> exports: generates model items from a ViewParameterCollection and applies changes back.</summary>
    public interface IViewParameterCollectionFactory : IBaseFactory<SourceCode.Forms.Authoring.ViewParameterCollection>
    {
    }
}
