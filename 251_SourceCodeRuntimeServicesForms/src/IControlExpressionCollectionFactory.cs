namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="ControlExpressionCollectionFactory"/> exports: generates model items from a ControlExpressionCollection and applies changes back.</summary>
    public interface IControlExpressionCollectionFactory : IBaseFactory<SourceCode.Forms.Authoring.ControlExpressionCollection>
    {
    }
}
