namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="FieldCollectionFactory"/> exports: generates model items from a FieldCollection and applies changes back.</summary>
    public interface IFieldCollectionFactory : IBaseFactory<SourceCode.Forms.Authoring.FieldCollection>
    {
    }
}
