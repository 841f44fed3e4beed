namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="StylingConditionalStyleCollectionFactory"/> exports: generates model items from a ConditionalStyleCollection and applies changes back.</summary>
    public interface IStylingConditionalStyleCollectionFactory : IBaseFactory<SourceCode.Forms.Authoring.Styling.ConditionalStyleCollection>
    {
    }
}
