namespace SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredRules
{
    /// <summary>
    /// Contract of the object model's ConfiguredConditionalRule.
    /// </summary>
    public interface IConfiguredConditionalRule : IConfiguredRule
    {
    }
}
