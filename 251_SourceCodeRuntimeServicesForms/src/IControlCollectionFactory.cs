namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="ControlCollectionFactory"/> exports: generates model items from a ControlCollection and applies changes back.</summary>
    public interface IControlCollectionFactory : IBaseFactory<SourceCode.Forms.Authoring.ControlCollection>
    {
    }
}
