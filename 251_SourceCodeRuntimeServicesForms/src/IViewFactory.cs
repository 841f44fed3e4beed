namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="ViewFactory"/> exports: generates model items from a View and applies changes back.</summary>
    public interface IViewFactory : IBaseFactory<SourceCode.Forms.Authoring.View>
    {
    }
}
