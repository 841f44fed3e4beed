namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="PanelFactory"/> exports: generates model items from a Panel and applies changes back.</summary>
    public interface IPanelFactory : IBaseFactory<SourceCode.Forms.Authoring.Panel>
    {
    }
}
