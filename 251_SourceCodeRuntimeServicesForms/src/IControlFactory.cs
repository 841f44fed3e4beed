namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="ControlFactory"/> exports: generates model items from a Control and applies changes back.</summary>
    public interface IControlFactory : IBaseFactory<SourceCode.Forms.Authoring.Control>
    {
    }
}
