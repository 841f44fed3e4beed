namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="PanelCollectionFactory"/> exports: generates model items from a PanelCollection and applies changes back.</summary>
    public interface IPanelCollectionFactory : IBaseFactory<SourceCode.Forms.Authoring.PanelCollection>
    {
    }
}
