namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="FieldFactory"/> exports: generates model items from a Field and applies changes back.</summary>
    public interface IFieldFactory : IBaseFactory<SourceCode.Forms.Authoring.Field>
    {
    }
}
