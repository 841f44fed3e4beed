namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="ValidationGroupControlCollectionFactory"/> exports: generates model items from a ValidationGroupControlCollection and applies changes back.</summary>
    public interface IValidationGroupControlCollectionFactory : IBaseFactory<SourceCode.Forms.Authoring.ValidationGroupControlCollection>
    {
    }
}
