namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="StyleProfileFactory"/> exports: generates model items from a StyleProfile and applies changes back.</summary>
    public interface IStyleProfileFactory : IBaseFactory<SourceCode.Forms.Authoring.StyleProfile>
    {
    }
}
