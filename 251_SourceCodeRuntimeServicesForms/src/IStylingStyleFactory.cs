namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="StylingStyleFactory"/> exports: generates model items from a Style and applies changes back.</summary>
    public interface IStylingStyleFactory : IBaseFactory<SourceCode.Forms.Authoring.Styling.Style>
    {
    }
}
