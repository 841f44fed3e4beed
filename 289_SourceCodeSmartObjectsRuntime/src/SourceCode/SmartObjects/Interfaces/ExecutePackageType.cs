namespace SourceCode.SmartObjects.Interfaces
{
    /// <summary>
    /// The direction of a broker package that an execute event reports.
    /// </summary>
    public enum ExecutePackageType
    {
        In,
        Out
    }
}
