namespace SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes
{
    /// <summary>
    /// Script types a generated getter returns.
    /// </summary>
    public enum TypeScriptTypes
    {
        @string,
        @Array
    }
}
