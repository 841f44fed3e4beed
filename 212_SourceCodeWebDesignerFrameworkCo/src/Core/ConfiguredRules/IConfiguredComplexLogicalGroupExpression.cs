namespace SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredRules
{
    /// <summary>
    /// Contract of the object model's ConfiguredComplexLogicalGroupExpression.
    /// </summary>
    public interface IConfiguredComplexLogicalGroupExpression : IConfiguredExpression
    {
    }
}
