namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="FormFactory"/> exports: generates model items from a Form and applies changes back.</summary>
    public interface IFormFactory : IBaseFactory<SourceCode.Forms.Authoring.Form>
    {
    }
}
