namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="ValidationPatternFactory"/> exports: generates model items from a ValidationPattern and applies changes back.</summary>
    public interface IValidationPatternFactory : IBaseFactory<SourceCode.Forms.Management.ValidationPattern>
    {
    }
}
