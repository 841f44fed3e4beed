namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="ValidationGroupCollectionFactory"/> exports: generates model items from a ValidationGroupCollection and applies changes back.</summary>
    public interface IValidationGroupCollectionFactory : IBaseFactory<SourceCode.Forms.Authoring.ValidationGroupCollection>
    {
    }
}
