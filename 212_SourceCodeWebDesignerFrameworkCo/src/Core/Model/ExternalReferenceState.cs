namespace SourceCode.WebDesigner.Framework.CodeGen.Core.Model
{
    /// <summary>
    /// Whether an external reference still resolves; the object model's enum of the same name.
    /// </summary>
    public enum ExternalReferenceState
    {
        Valid = 1,
        Missing = 2
    }
}
