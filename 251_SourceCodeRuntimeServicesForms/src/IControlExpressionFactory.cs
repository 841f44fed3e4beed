namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="ControlExpressionFactory"/> exports: generates model items from a ControlExpression and applies changes back.</summary>
    public interface IControlExpressionFactory : IBaseFactory<SourceCode.Forms.Authoring.ControlExpression>
    {
    }
}
