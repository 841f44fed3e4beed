namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="ValidationGroupControlFactory"/> exports: generates model items from a ValidationGroupControl and applies changes back.</summary>
    public interface IValidationGroupControlFactory : IBaseFactory<SourceCode.Forms.Authoring.ValidationGroupControl>
    {
    }
}
