namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="SourceFactory"/> exports: generates model items from a Source and applies changes back.</summary>
    public interface ISourceFactory : IBaseFactory<SourceCode.Forms.Authoring.Source>
    {
    }
}
