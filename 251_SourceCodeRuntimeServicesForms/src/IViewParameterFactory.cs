namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="ViewParameterFactory"/> exports: generates model items from a ViewParameter and applies changes back.</summary>
    public interface IViewParameterFactory : IBaseFactory<SourceCode.Forms.Authoring.ViewParameter>
    {
    }
}
