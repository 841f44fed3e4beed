namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="FormParameterCollectionFactory"/> exports: generates model items from a FormParameterCollection and applies changes back.</summary>
    public interface IFormParameterCollectionFactory : IBaseFactory<SourceCode.Forms.Authoring.FormParameterCollection>
    {
    }
}
