namespace SourceCode.Install.Common.Classes.ProductConfig
{
    /// <summary>
    /// The kind of a database script; the type attribute is lower-cased before it is parsed.
    /// </summary>
    public enum ScriptType
    {
        create,
        upgrade,
        data
    }
}
