namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="StylingConditionalStyleFactory"/> exports: generates model items from a ConditionalStyle and applies changes back.</summary>
    public interface IStylingConditionalStyleFactory : IBaseFactory<SourceCode.Forms.Authoring.Styling.ConditionalStyle>
    {
    }
}
