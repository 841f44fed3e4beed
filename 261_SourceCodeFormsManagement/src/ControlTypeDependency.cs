namespace SourceCode.Forms.Management
{
    /// <summary>
    /// An object that depends on a control type. No caller in these parts reads or fills its
    /// members.
    /// </summary>
    public sealed class ControlTypeDependency
    {
    }
}
