namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="StylingStyleCollectionFactory"/> exports: generates model items from a StyleCollection and applies changes back.</summary>
    public interface IStylingStyleCollectionFactory : IBaseFactory<SourceCode.Forms.Authoring.Styling.StyleCollection>
    {
    }
}
