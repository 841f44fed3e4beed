namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="FormParameterFactory"/> exports: generates model items from a FormParameter and applies changes back.</summary>
    public interface IFormParameterFactory : IBaseFactory<SourceCode.Forms.Authoring.FormParameter>
    {
    }
}
