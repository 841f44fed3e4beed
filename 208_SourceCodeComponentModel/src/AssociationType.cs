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
        TargetReference,
        // The management controls (part 113): a type reference that only names its type for display.
        Friendly,
        // The names the deployment service (part 174) uses, each with its own value.
        Builtin,
        Unassociated
    }
}
