namespace SourceCode.ComponentModel
{
    /// <summary>
    /// None, zero, is what items get when a set detaches them.
    /// </summary>
    public enum AssociationType
    {
        None,
        Declaration,
        Reference,
        Parameter,
        ReturnType,
        Value,
        BaseType,
        TargetReference
    }
}
