namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="ValidationGroupFactory"/> exports: generates model items from a ValidationGroup and applies changes back.</summary>
    public interface IValidationGroupFactory : IBaseFactory<SourceCode.Forms.Authoring.ValidationGroup>
    {
    }
}
